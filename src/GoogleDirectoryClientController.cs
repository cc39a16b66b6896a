/*
 * Serves Web API endpoints that read Google Admin Directory data (users and Chrome OS devices)
 * and, for Chrome OS devices, write them to an XML file and run an import. Every action calls
 * initialize, which reuses or creates the census session held in SessionResources, opens a project
 * on it, loads the G Suite settings and then builds the Manager, Converter and ImportTool fields.
 * Those fields start out null and are only usable after initialize has run, so an action must call
 * it before touching them.
 */
using XMLImporter;
using System;
using Google.Apis.Admin.Directory.directory_v1.Data;
using System.Collections.Generic;
using System.Web.Http;
using Entities;
using Entities.Common;
using MqCenCore;
using System.Threading.Tasks;

namespace ServiceCensusCore.Controllers
{
    public class GoogleDirectoryClientController : ApiController
    {
        private Manager _manager;
        private Converter _converter;
        private ImportTool _importTool;
        /// <summary>
        /// Base folder for generated XML; ChomeOSDevicesToXML appends a subfolder and file name
        /// directly, so the trailing backslash must stay.
        /// </summary>
        private string _strPath = @"C:\Program Files (x86)\Fabrikam\ConnectServer\Import\ExternalData\";
        private SettingsManager _settingsManager;

        #region Displaying

        /// <summary>
        /// Creates the session for userName only when none exists; an existing session is reused
        /// whichever user it was made for. Returns true unless construction throws, and that
        /// exception propagates unchanged to initialize and the action.
        /// </summary>
        private bool GetSession(string userName)
        {
            bool result = false;
            try
            {
                if (SessionResources.CensusSession == null)
                {
                    SessionResources.CensusSession = new MqCensusSessionCore(userName);
                }
                result = true;
            }
            catch (Exception)
            {
                throw;
            }


            return result;
        }

        private void initialize(string vizorUser)
        {
            if (GetSession(vizorUser))
            {
                // The project is opened before the settings and converter are built, since the
                // Converter takes CurrentProject from this session.
                SessionResources.CensusSession.OpenProjectWithAPISession("Users&Contacts");
                _settingsManager = new SettingsManager(SessionResources.CensusSession.CenSessionApp);
                _settingsManager.GetGSuiteSettings();

                // Credentials are read from SessionResources after GetGSuiteSettings has run, so
                // that call has to stay before the Manager is constructed.
                _manager = new Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);
                _converter = new Converter(SessionResources.CensusSession.CurrentProject, XMLConverterSpecialCondition.ContactsConvert);
                _importTool = new ImportTool();
            }
        }

        /// <summary>
        /// Initializes as "admin" whatever the caller is, and returns the directory users in Data.
        /// </summary>
        [HttpGet]
        [Route("GoogleDirectory/Users")]
        public OperationResult<IList<User>> GetUsers()
        {
            OperationResult<IList<User>> _result = new OperationResult<IList<User>>();
            initialize("admin");

            IList<User> users = _manager.GetUsers();
            _result.Data = users;

            return _result;
        }

        /// <summary>
        /// The posted body is the user name used to get the session; the device list is awaited
        /// from the Manager and returned in Data.
        /// </summary>
        [HttpPost]
        [Route("GoogleDirectory/ChomeOSDevices")]
        public async Task<OperationResult<IList<ChromeOsDevice>>> GetChomeOSDevices([FromBody] string vizorUser)
        {
            OperationResult<IList<ChromeOsDevice>> result = new OperationResult<IList<ChromeOsDevice>>();
            initialize(vizorUser);
            result.Data = await _manager.GetChromeOsDevices();
            return result;
        }

        [HttpPost]
        [Route("GoogleDirectory/MobileDevicesToXML")]
        public OperationResult MobileDevicesToXML([FromBody] string vizorUser)
        {
            OperationResult _result = new OperationResult();
            try
            {
                // The posted name is overwritten with "admin" before the check, so the non-empty
                // branch is the one that runs.
                vizorUser = "admin";
                // getting session and converter
                if (!string.IsNullOrEmpty(vizorUser))
                {
                    initialize(vizorUser);
                    _manager = new Manager(SessionResources.GSuiteCredentials.API_DirectoryCustomerId, SessionResources.GSuiteCredentials.API_DirectoryKEY);
                    _result.Result = true;

                }
                else
                {
                    _result.Result = false;
                    _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.ParameterError, "The User Name is required");
                }
            }
            catch (Exception ex)
            {
                _result.Result = false;
                // The inner exception's message is appended directly after the outer one when
                // present; a null InnerException adds nothing.
                _result.ErrorCodes = HelpersTools.GetErrorCode(ErrorId.ParameterError, ex.Message + ex.InnerException?.Message);
            }

            return _result;

        }

        /// <summary>
        /// Fetches the devices, writes them as XML under _strPath, then awaits the import tool;
        /// each step runs only after the previous one finishes. Nothing is caught here, so any
        /// failure surfaces as a framework error response instead of an OperationResult.
        /// </summary>
        [HttpPost]
        [Route("GoogleDirectory/ChomeOSDevicesToXML")]
        public async Task<OperationResult> ChomeOSDevicesToXML([FromBody] string vizorUser)
        {
            OperationResult result = new OperationResult();
            // getting session and converter
            initialize(vizorUser);
            // get chromeosDevices
            var chomeOSDevices = await _manager.GetChromeOsDevices();
            _converter.ConvertToVNXML(_strPath + @"ChromeOsDevices\ChomeOSDevices.xml", chomeOSDevices);
            // Importer and pass the xml file
            await _importTool.Run("46");
            result.Result = true;
            return result;

        }


        #endregion
    }
}
