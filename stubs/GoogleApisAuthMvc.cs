// Stand-in for Google.Apis.Auth.Mvc (not served here): the members the controllers call, on the served Google.Apis.Auth.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Auth.OAuth2.Web;

namespace Google.Apis.Auth.OAuth2.Mvc
{
    public abstract class FlowMetadata
    {
        public abstract IAuthorizationCodeFlow Flow { get; }

        public abstract string GetUserId(Controller controller);
    }

    public class AuthorizationCodeMvcApp : AuthorizationCodeWebApp
    {
        private string _userId;

        /// <summary>
        /// The callback path is fixed here, while the library takes it from
        /// FlowMetadata.AuthCallback.
        /// </summary>
        public AuthorizationCodeMvcApp(Controller controller, FlowMetadata flowData)
            : base(flowData.Flow, new Uri(controller.Request.Url, "/AuthCallback/IndexAsync").ToString(), controller.Request.Url.ToString())
        {
            _userId = flowData.GetUserId(controller);
        }

        public Task<AuthResult> AuthorizeAsync(CancellationToken taskCancellationToken)
        {
            return AuthorizeAsync(_userId, taskCancellationToken);
        }
    }
}

namespace Google.Apis.Auth.OAuth2.Mvc.Filters
{
    public class AuthorizationCodeActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var query = filterContext.HttpContext.Request.QueryString;
            filterContext.ActionParameters["authorizationCode"] = new AuthorizationCodeResponseUrl(query.AllKeys.ToDictionary(key => key, key => query[key]));
        }
    }
}
