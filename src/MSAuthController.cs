/*
 * MVC controller limited to authenticated users by Authorize, reading the signed-in user's claims
 * through OWIN and offering a logon redirect, a sign-in check, the user name and sign-out.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Owin.Security.OpenIdConnect;
using Microsoft.Owin.Security.Cookies;
using System.Web;
using System.Web.Mvc;
using System.Net.Http;
using System.Security.Claims;
using Microsoft.Owin.Security;

namespace ServiceCensusCore.Controllers
{
    [Authorize]
    public class MSAuthController : Controller
    {
        /// <summary>
        /// Copies claims into ViewBag, then redirects to the logon page with LogonType=4 and the
        /// Name claim as UserName; a missing identity or claim leaves null, so the query becomes
        /// "UserName=&amp;".
        /// </summary>
        public RedirectResult GetIdentity()
        {
            // Get the claims identity from OWIN
            var claimsIdentity = User.Identity as ClaimsIdentity;

            // Set the name
            ViewBag.Name = claimsIdentity?.FindFirst("name")?.Value;

            MqUtilsNET.MqEventLog.LogWarning("userClaims:" + ViewBag.Name?.ToString());
            ViewBag.Username = claimsIdentity?.FindFirst(System.IdentityModel.Claims.ClaimTypes.Name)?.Value; // The 'preferred_username' claim can be used for showing the username
            ViewBag.Subject = claimsIdentity?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            ViewBag.TenantId = claimsIdentity?.FindFirst("http://schemas.microsoft.com/identity/claims/tenantid")?.Value;
            StringBuilder url = new StringBuilder();
            url.Append("LogonType=4" + "&");
            url.Append("UserName=" + ViewBag.Username + "&");
            return Redirect(@"/connect00/logon.asp?" + url.ToString());
        }

        public Boolean IsAuthenticated()
        {
            return Request.IsAuthenticated;

        }
        /// <summary>
        /// Collects every authentication type registered in the OWIN context and signs out of all
        /// of them at once.
        /// </summary>
        public void LogOut()
        {
            var authenticationTypes = HttpContext.GetOwinContext().Authentication.GetAuthenticationTypes().Select(o => o.AuthenticationType).ToArray();

            Request.GetOwinContext().Authentication.SignOut(authenticationTypes);

        }
        public string GetUser()
        {
            // Name of the OWIN user's identity, resolved from whichever claim that identity treats
            // as its name.
            return Request.GetOwinContext().Authentication.User.Identity.Name;
        }

    }
}
