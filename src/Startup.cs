/*
 * Configures sign-in as cookie authentication plus OpenID Connect, reading the client id, secret,
 * authority and redirect URI from app settings. The assembly attribute names this class as the
 * startup type, and the host uses it to find Configuration.
 */
using System.Web.Configuration;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;
using Owin;

[assembly: OwinStartup(typeof(ServiceCensusCore.Startup))]

namespace ServiceCensusCore
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var settings = WebConfigurationManager.AppSettings;
            app.UseCookieAuthentication(new CookieAuthenticationOptions());
            app.UseOpenIdConnectAuthentication(new OpenIdConnectAuthenticationOptions
            {
                ClientId = settings["ClientId"],
                ClientSecret = settings["ClientSecret"],
                Authority = settings["Authority"],
                RedirectUri = settings["RedirectUri"]
            });
        }
    }
}
