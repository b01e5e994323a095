/*
 * Maps app-relative paths to disk paths through the current request's server context.
 */
using System.Web;

namespace Ixvera.Ctlrsvc.FileExchanger.UploadConfig
{
    public class ServerPathProvider : IPathProvider
    { 
        public string MapPath(string path)
        {
            return HttpContext.Current.Server.MapPath(path);
        }
    }
}
