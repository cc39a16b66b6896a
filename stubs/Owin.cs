// Stand-in for Owin and Microsoft.Owin.* (not served here): called members, and a module that signs in by OpenID Connect.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Compilation;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;

namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Ignores the options and registers nothing, unlike Microsoft.Owin, which adds cookie
        /// middleware; the module below reads and writes the cookie itself.
        /// </summary>
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            return app;
        }

        public static IAppBuilder UseOpenIdConnectAuthentication(this IAppBuilder app, OpenIdConnectAuthenticationOptions options)
        {
            OwinHttpModule.Options = options;
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    public class OwinStartupAttribute : Attribute
    {
        public readonly Type StartupType;

        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }
    }

    public class OwinContext : HttpContextWrapper
    {
        public OwinContext(HttpContext context) : base(context)
        {
        }

        public OwinContext Authentication { get { return this; } }

        public IEnumerable<AuthenticationDescription> GetAuthenticationTypes()
        {
            return new[] { "Cookies", "OpenIdConnect" }.Select(type => new AuthenticationDescription { AuthenticationType = type });
        }

        /// <summary>
        /// Ignores the given types and only expires one cookie, unlike the real authentication
        /// manager, which records a sign-out for the middleware to act on.
        /// </summary>
        public void SignOut(params string[] authenticationTypes)
        {
            Response.Cookies.Add(new HttpCookie(".AspNet.Cookies") { Expires = DateTime.UtcNow.AddDays(-1) });
        }
    }

    public class OwinHttpModule : IHttpModule
    {
        public static OpenIdConnectAuthenticationOptions Options;

        static OwinHttpModule()
        {
            var startup = BuildManager.GetGlobalAsaxType().BaseType.Assembly.GetCustomAttribute<OwinStartupAttribute>().StartupType;
            // Calls Configuration with a null app, whereas an OWIN host passes a real IAppBuilder.
            startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { null });
        }

        public void Init(HttpApplication application)
        {
            // Validates tokens with a key made from the client secret and no issuer check. The
            // real OpenID Connect middleware takes signing keys and the issuer from the
            // authority's metadata.
            var validation = new TokenValidationParameters { ValidAudience = Options.ClientId, ValidateIssuer = false,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Options.ClientSecret)) };
            application.AuthenticateRequest += (sender, e) =>
            {
                var posted = application.Request.Url.AbsoluteUri == Options.RedirectUri ? application.Request.Form["id_token"] : null;
                try
                {
                    SecurityToken token;
                    application.Context.User = new JwtSecurityTokenHandler().ValidateToken(posted ?? application.Request.Cookies[".AspNet.Cookies"]?.Value, validation, out token);
                }
                catch (Exception)
                {
                    return;
                }
                if (posted != null)
                {
                    application.Response.Cookies.Add(new HttpCookie(".AspNet.Cookies", posted) { HttpOnly = true });
                    application.Response.Redirect(application.Request.Form["state"], false);
                    application.CompleteRequest();
                }
            };
            application.EndRequest += (sender, e) =>
            {
                if (application.Response.StatusCode == 401)
                {
                    application.Response.Redirect(Options.Authority + "/oauth2/v2.0/authorize?response_type=id_token&response_mode=form_post&client_id=" + Options.ClientId
                        + "&redirect_uri=" + HttpUtility.UrlEncode(Options.RedirectUri) + "&state=" + HttpUtility.UrlEncode(application.Request.RawUrl), false);
                }
            };
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationDescription
    {
        public string AuthenticationType { get; set; }
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
    }
}

namespace Microsoft.Owin.Security.OpenIdConnect
{
    public class OpenIdConnectAuthenticationOptions
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Authority { get; set; }
        public string RedirectUri { get; set; }
    }
}

namespace System.Web
{
    public static class OwinHttpContextExtensions
    {
        public static OwinContext GetOwinContext(this HttpContextBase context)
        {
            return new OwinContext(context.ApplicationInstance.Context);
        }

        public static OwinContext GetOwinContext(this HttpRequestBase request)
        {
            return request.RequestContext.HttpContext.GetOwinContext();
        }
    }
}
