/*
 * Reads device lists from the Google Admin Directory API and writes them as XML files under a
 * fixed import folder; the GET action then runs the import tool on them. Each action opens a
 * project on the shared census session, makes sure the shared OAuth flow metadata exists, and asks
 * AuthorizationCodeMvcApp for a credential. Without a credential it redirects the browser to
 * authorization, and AuthCallbackController later sends it back here. The session in
 * SessionResources is static and created only when null, so later calls reuse it whatever user
 * name they pass.
 */
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Mvc;
using Google.Apis.Sample.MVC4;
using Google.Apis.Services;
using MqCenCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Configuration;
using System.Web.Mvc;
using XMLImporter;

namespace ServiceCensusCore.Controllers
{
    public class GSuiteController : Controller
    {
        private const string ApplicationName = "Vizor ChromeBooks";
        private Converter _converter;
        private ImportTool _importTool;
        private Manager _manager;
        private SettingsManager _settingsManager;
        /// <summary>
        /// Base folder for generated files; each action appends a subfolder and file name per
        /// device type.
        /// </summary>
        private string _strPath = @"C:\Program Files (x86)\Fabrikam\ConnectServer\Import\ExternalData\";

        /// <summary>
        /// Runs for every request, since MVC builds a controller per request. It opens
        /// "Users&amp;Contacts", loads settings and creates the _importTool that
        /// ChomeOSDevicesToXML needs.
        /// </summary>
        public GSuiteController()
        {
            initialize("admin");
        }

        private void initialize(string vizorUser)
        {
            if (GetSession(vizorUser))
            {
                SessionResources.CensusSession.OpenProjectWithAPISession("Users&Contacts");
                _settingsManager = new SettingsManager(SessionResources.CensusSession.CenSessionApp);
                _settingsManager.GetGSuiteSettings();
                _importTool = new ImportTool();
            }
        }

        /// <summary>
        /// Opens the named project on the shared session and builds _converter against it;
        /// MobileDevicesToXML writes its XML through this converter.
        /// </summary>
        private void initialize(string vizorUser, string projectName)
        {
            if (GetSession(vizorUser))
            {
                SessionResources.CensusSession.OpenProjectWithAPISession(projectName);
                _converter = new Converter(SessionResources.CensusSession.CurrentProject, XMLConverterSpecialCondition.MqAssociation);
            }
        }

        /// <summary>
        /// Creates the session only when none exists, so userName matters only on the first call. A
        /// failing constructor throws rather than returning false.
        /// </summary>
        private bool GetSession(string userName)
        {
            var retVal = false;
            try
            {
                if (SessionResources.CensusSession == null)
                {
                    SessionResources.CensusSession = new MqCensusSessionCore(userName);
                }

                retVal = true;
            }
            catch (Exception)
            {
                throw;
            }
            return retVal;
        }

        [HttpPost]
        public async Task<ActionResult> MobileDevicesToXML(string userName)
        {
            IList<MobileDevice> mobileDevices = null;

            try
            {
                initialize(userName, "Roles");

                // Lazily creates the static flow metadata that AuthCallbackController also reads.
                if (AuthResources.AppFlowMetadata == null)
                {
                    AuthResources.AppFlowMetadata = new AppFlowMetadata();
                }

                // Gives a credential when a token is already stored for this user, otherwise a
                // redirect URI to the authorization page.
                var result = await new AuthorizationCodeMvcApp(this, AuthResources.AppFlowMetadata)
                .AuthorizeAsync(CancellationToken.None);

                if (result.Credential != null)
                {
                    var service = new DirectoryService(new BaseClientService.Initializer
                    {
                        HttpClientInitializer = result.Credential,
                        ApplicationName = ApplicationName,
                    });

                    // Built from the customer id and key held in
                    // SessionResources.GSuiteCredentials.
                    _manager = new Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);

                    mobileDevices = await _manager.GetMobileDevices(service);

                    // Written to MobileDevices\MobileDevices.xml under _strPath, through the
                    // converter built for "Roles" in initialize.
                    _converter.ConvertToVNXML(_strPath + "MobileDevices\\MobileDevices.xml", mobileDevices);

                    return Json(new { Result = true, Message = "Now you can close this window" }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    //redirect to authorize
                    return new RedirectResult(result.RedirectUri);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        [HttpGet]
        public async Task<ActionResult> ChomeOSDevicesToXML()
        {
            IList<MobileDevice> mobileDevices = null;

            try
            {
                // The user name comes from the query string. Without it the action returns JSON
                // with Result false and touches neither the session nor the API.
                if (!string.IsNullOrEmpty(Request.QueryString["username"]))
                {
                    initialize(Request.QueryString["username"], "Roles");

                    if (AuthResources.AppFlowMetadata == null)
                    {
                        AuthResources.AppFlowMetadata = new AppFlowMetadata();
                    }

                    var result = await new AuthorizationCodeMvcApp(this, AuthResources.AppFlowMetadata)
                    .AuthorizeAsync(CancellationToken.None);

                    if (result.Credential != null)
                    {
                        var service = new DirectoryService(new BaseClientService.Initializer
                        {
                            HttpClientInitializer = result.Credential,
                            ApplicationName = ApplicationName,
                        });

                        _manager = new Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);
                        var chromeOsDevices = await _manager.GetChromeOsDevices(service);
                        mobileDevices = await _manager.GetMobileDevices(service);

                        // Replaces the converter built in initialize with one for the session's
                        // current project, which initialize just set to "Roles".
                        _converter = new Converter(SessionResources.CensusSession.CurrentProject, XMLConverterSpecialCondition.MqAssociation);
                        _converter.ConvertToVNXML(_strPath + "ChromeOsDevices\\ChomeOSDevices.xml", chromeOsDevices);
                        _converter.ConvertToVNXML(_strPath + "MobileDevices\\MobileDevices.xml", mobileDevices);

                        // Both imports run in order and only after both XML files are written, so
                        // each reads freshly produced files.
                        await _importTool.Run("46");
                        await _importTool.Run("47");

                        // On success the browser lands on this controller's index view rather than
                        // getting JSON.
                        return RedirectToAction("IndexAsync", "GSuite");
                    }
                    else
                    {
                        //redirect to authorize
                        return new RedirectResult(result.RedirectUri);
                    }
                }
                else
                {
                    return Json(new { Result = false, IsValid = false, Message = "The User Name is required." }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        [HttpGet]
        public ActionResult IndexAsync(CancellationToken cancellationToken)
        {
            try
            {
                return View();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
