/*
 * Decides whether a Web API request may proceed by reading the authToken header and the caller's
 * address and passing both, with a fixed loopback address, to the shared validator from
 * RotiTokenInitializer. The caller's address comes from the hosting context first, then from the
 * remote endpoint property, then from HttpContext.Current.
 */
using Ixvera.Ctlrsvc.RotiTokenValidator;
using Ixvera.Proglibs.Dus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Web;
using System.Web.Http.Controllers;

namespace Ixvera.Ctlrsvc.FileExchanger.App_Start
{
    /// <summary>
    /// Checks whether the request made to access the methods can be allowed. So 
    /// this class helps in blocking the service methods from intruders.
    /// </summary>
    public interface IAuthorizationManager
    {
        bool CheckAccess(HttpActionContext context);
    }

    public class AuthorizationManager : IAuthorizationManager
    {
        private const String AUTH_HEADER_KEY = "authToken";

        public bool CheckAccess(HttpActionContext context)
        {
            IRotiTokenValidator validator = RotiTokenInitializer.Instance;
            IEnumerable<string> authTokenValues;
            // A request without the header is refused without calling the validator; when the
            // header repeats, only its first value is checked.
            if (context.Request.Headers.TryGetValues(AUTH_HEADER_KEY, out authTokenValues))
            {
                string clientIpAddress = GetClientIpAddress(context.Request);
                string guestAddress = "127.0.0.1";
                // Check if request is valid
                if (validator.IsValid(authTokenValues.First(), clientIpAddress, guestAddress))
                {
                    Dus.Trace2($"Authorization for {clientIpAddress} is allowed");
                    return true;
                }
            }

            // Reached both when the header is missing and when the validator rejects the token, so
            // this trace does not tell the two apart.
            Dus.Trace2("Authorization failed");
            return false;
        }

        /// <summary>
        /// Tries the sources in order: the MS_HttpContext wrapper, the remote endpoint property,
        /// then HttpContext.Current; returns an empty string when none is present.
        /// </summary>
        private string GetClientIpAddress(HttpRequestMessage request)
        {
            if (request.Properties.ContainsKey("MS_HttpContext"))
            {
                return ((HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.UserHostAddress;
            }
            else if (request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                return ((RemoteEndpointMessageProperty)request.Properties[RemoteEndpointMessageProperty.Name]).Address;
            }
            else if (System.Web.HttpContext.Current != null)
            {
                return System.Web.HttpContext.Current.Request.UserHostAddress;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
