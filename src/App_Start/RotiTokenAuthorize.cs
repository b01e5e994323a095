using Ixvera.Ctlrsvc.RotiTokenValidator;
using Ixvera.Proglibs.Dus;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Ixvera.Ctlrsvc.FileExchanger.App_Start
{
    /// <summary>
    /// Custom authorization filter that checks the roti token header for validity.
    /// </summary>
    public class RotiTokenAuthorize : AuthorizeAttribute
    {
        /// <summary>
        /// Returning false makes the base attribute send a 401 response.
        /// </summary>
        protected override bool IsAuthorized(HttpActionContext context)
        {
            return GetAuthorizationManager().CheckAccess(context);
        }

        private IAuthorizationManager GetAuthorizationManager()
        {
            // A new manager is created on every check, so it holds no state between requests.
            return new AuthorizationManager();
        }
    }
}
