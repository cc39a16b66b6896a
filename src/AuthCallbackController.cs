/*
 * Handles the OAuth authorization-code callback: it exchanges the returned code for tokens for the
 * current user, then sends the browser on to the address kept in the state value. Flow and user id
 * both come from the static flow metadata in AuthResources, which GSuiteController creates before
 * it starts authorization. A callback without a code is turned into a TokenResponseException
 * instead of a page.
 */
using System;
using System.Threading;
using System.Web.Mvc;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Mvc;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Auth.OAuth2.Mvc.Filters;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Web;

namespace ServiceCensusCore.Controllers
{
    [AuthorizationCodeActionFilter]
    public class AuthCallbackController : Controller
    {
        protected static readonly Google.Apis.Logging.ILogger Logger =
            Google.ApplicationContext.Logger.ForType<AuthCallbackController>();

        protected IAuthorizationCodeFlow Flow
        {
            get { return FlowData.Flow; }
        }

        protected string UserId
        {
            get { return FlowData.GetUserId(this); }
        }

        protected FlowMetadata FlowData
        {
            // Reads the shared static metadata rather than holding its own, so this callback and
            // the action that began authorization use the same flow and data store.
            get { return AuthResources.AppFlowMetadata; }
        }

        protected ActionResult OnTokenError(TokenErrorResponse errorResponse)
        {
            // Always throws, so the error path never returns a result to the browser.
            throw new TokenResponseException(errorResponse);
        }

        [AsyncTimeout(10000)]
        public async Task<ActionResult> IndexAsync(AuthorizationCodeResponseUrl authorizationCode, CancellationToken taskCancellationToken)
        {
            try
            {
                // Check response for errors
                if (string.IsNullOrEmpty(authorizationCode.Code))
                {
                    var error = new TokenErrorResponse(authorizationCode);
                    Logger.Info("Received an error. The response is: {0}", error);
                    return OnTokenError(error);
                }

                Logger.Debug("Received \"{0}\" code", authorizationCode.Code);

                var url = Request.Url.ToString(); url = url.Substring(0, url.IndexOf("?"));

                //Exchange Code for Access token and ID token
                var token = await Flow.ExchangeCodeForTokenAsync(UserId, authorizationCode.Code, url, CancellationToken.None)
                .ConfigureAwait(false);

                // The state value names the page saved when authorization began; it is looked up
                // in this user's data store.
                var redirectUrl = await AuthWebUtility.ExtracRedirectFromState(Flow.DataStore, UserId, authorizationCode.State).ConfigureAwait(false);
                return new RedirectResult(redirectUrl);
            }
            catch (Exception es)
            {
                throw es;
            }
        }
    }
}
