/*
 * Redirects the home index to the logon page at /connect/logon.asp.
 */
using System.Web.Mvc;

namespace ServiceCensusCore.Controllers
{
    public class HomeController : Controller
    {
        // GET: /Home/
        public RedirectResult Index()
        {
            return Redirect("/connect/logon.asp");
        }
    }
}
