/*
 * At application start, registers attribute-routed Web API controllers, then the conventional MVC
 * route, which defaults to Home/Index with an optional id.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace ServiceCensusCore
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(c => c.MapHttpAttributeRoutes());
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
