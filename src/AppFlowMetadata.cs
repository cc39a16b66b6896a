/*
 * Supplies the Google OAuth authorization-code flow for the MVC app. One static flow, built from
 * app settings, asks for read-only directory scopes on Chrome OS devices, mobile devices and
 * users, and keeps tokens in a file store under App_Data. Each browser session is given a random
 * GUID as its user id, and that id keys the stored tokens.
 */
using System;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mvc;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Mvc;
using Google.Apis.Util.Store;

namespace Google.Apis.Sample.MVC4
{
    public class AppFlowMetadata : FlowMetadata
    {
        /// <summary>
        /// Static, so every request shares one flow and token store. The true argument makes
        /// FileDataStore use the mapped folder as a full path rather than placing it under the
        /// application data folder.
        /// </summary>
        private static readonly IAuthorizationCodeFlow flow = new AuthorizationCodeFlow(new AuthorizationCodeFlow.Initializer(
            WebConfigurationManager.AppSettings["GoogleAuthorizationUrl"], WebConfigurationManager.AppSettings["GoogleTokenUrl"])
        {
            ClientSecrets = new ClientSecrets
            {
                ClientId = WebConfigurationManager.AppSettings["GoogleClientId"],
                ClientSecret = WebConfigurationManager.AppSettings["GoogleClientSecret"]
            },
            Scopes = new[]
            {
                "https://www.googleapis.com/auth/admin.directory.device.chromeos.readonly",
                "https://www.googleapis.com/auth/admin.directory.device.mobile.readonly",
                "https://www.googleapis.com/auth/admin.directory.user.readonly"
            },
            DataStore = new FileDataStore(HostingEnvironment.MapPath("~/App_Data/GoogleTokens"), true)
        });

        public override IAuthorizationCodeFlow Flow
        {
            get { return flow; }
        }

        public override string GetUserId(Controller controller)
        {
            var user = controller.Session["user"];
            // The id lives only in session state, so a new session gets a new GUID and cannot find
            // tokens stored under the old one.
            if (user == null)
            {
                user = Guid.NewGuid();
                controller.Session["user"] = user;
            }
            return user.ToString();
        }
    }
}
