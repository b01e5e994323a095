/*
 * Loads the upload settings from UploadConfigurations.json once, keyed by UploadType, and serves
 * them to the upload controller and to startup folder preparation. IPathProvider turns the
 * app-relative file path into a disk path, so a test provider can point at a fixed file instead.
 * Each UploadConfiguration holds the folder, size limit, allowed extensions and content types for
 * one type.
 */
using Newtonsoft.Json;
using Ixvera.Proglibs.Dus;
using System.Collections.Generic;
using System.IO;

namespace Ixvera.Ctlrsvc.FileExchanger.UploadConfig
{
    /// <summary>
    /// Interface for obtaining the system file path for the provided logical path.
    /// </summary>
    public interface IPathProvider
    {
        string MapPath(string path);
    }

    /// <summary>
    /// Keys in the JSON dictionary are converted to this enum when deserialized.
    /// </summary>
    public enum UploadType { JDFTicket = 1 }

    /// <summary>
    /// Reads Upload configurations loaded on UploadConfigurations.json file,
    /// and handling the retrieval of upload configurations by upload type.
    /// </summary>
    public class UploadConfigReader
    {
        private static UploadConfigReader instance = null;
        private Dictionary<UploadType, UploadConfiguration> uploadConfigurations;

        /// <summary>
        /// Private, so instances come only through GetInstance; a missing or malformed JSON file
        /// throws here.
        /// </summary>
        private UploadConfigReader(IPathProvider pathProvider)
        {
            Dus.Trace2("Initializing upload configurations based on UploadConfigurations.json");
            uploadConfigurations = JsonConvert.DeserializeObject<Dictionary<UploadType, UploadConfiguration>>(File.ReadAllText(pathProvider.MapPath("~/UploadConfigurations.json")));
        }

        /// <summary>
        /// Only the path provider passed on the first call decides which file is read; providers
        /// passed on later calls are ignored.
        /// </summary>
        public static UploadConfigReader GetInstance(IPathProvider pathProvider)
        {
            if (instance == null)
            {
                instance = new UploadConfigReader(pathProvider);
            }

            return instance;
        }

        public bool GetUploadConfiguration(UploadType type, out UploadConfiguration configuration)
        {
            if (uploadConfigurations.ContainsKey(type))
            {
                configuration = uploadConfigurations[type];
                return true;
            }

            configuration = null;
            return false;
        }

        /// <summary>
        /// Returns one path per configured type, in dictionary order, with no de-duplication.
        /// </summary>
        public List<string> GetUploadPaths()
        {
            List<string> uploadPaths = new List<string>();
            foreach (var uploadConfiguration in uploadConfigurations)
            {
                uploadPaths.Add(uploadConfiguration.Value.UploadPath);
            }
            return uploadPaths;
        }
    }

    public class UploadConfiguration
    {
        public string UploadPath { get; set; }
        /// <summary>
        /// Compared in bytes against the posted ContentLength; files must be strictly smaller.
        /// </summary>
        public long MaxFileSize { get; set; }
        /// <summary>
        /// Listed without the leading dot; compared against lower-cased extensions.
        /// </summary>
        public List<string> FileExtensions { get; set; }
        /// <summary>
        /// Matched by exact, case-sensitive string comparison against the posted file's content
        /// type.
        /// </summary>
        public List<string> ContentType { get; set; }
    }

}
