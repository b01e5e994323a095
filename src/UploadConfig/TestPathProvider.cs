/*
 * Ignores the requested path and always returns a fixed relative JSON path.
 */
namespace Ixvera.Ctlrsvc.FileExchanger.UploadConfig
{
    public class TestPathProvider : IPathProvider
    {
        public string MapPath(string path)
        {
            return "config/UploadConfigurations.json";
        }
    }
}
