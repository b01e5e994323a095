/*
 * Accepts one XML file per POST to uploadFile/{id}, behind the token filter, and stores it in the
 * folder configured for that upload type. Checks run in order: configuration for the type, a file
 * is present, extension, content type, size, and well-formed XML; any failure returns 400. A file
 * that passes is saved under a unique tick-based name, and that UID is written to the response
 * body.
 */
using Ixvera.Ctlrsvc.FileExchanger.App_Start;
using Ixvera.Ctlrsvc.FileExchanger.UploadConfig;
using Ixvera.Proglibs.Dus;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Xml;

namespace Ixvera.Ctlrsvc.FileExchanger.Controllers
{
    [RotiTokenAuthorize]
    public class FileUploadController : ApiController
    {
        private static readonly object fileUidLock = new object();
        /// <summary>
        /// Static, so every controller instance shares it and UIDs keep rising across concurrent
        /// requests in the process.
        /// </summary>
        private static long lastFileUid;
        private readonly IPathProvider pathProvider;
        private readonly HttpContextBase httpContext;

        /// <summary>
        /// Both dependencies come from the Unity registrations in UnityConfig: the server path
        /// provider and a wrapper over the current HttpContext.
        /// </summary>
        public FileUploadController(IPathProvider pathProvider, HttpContextBase httpContext)
        {
            this.pathProvider = pathProvider;
            this.httpContext = httpContext;

        }

        [HttpPost, Route("uploadFile/{id}")]
        public IHttpActionResult UploadFile(UploadType id)
        {
            // The reader is built on first use and reused afterwards; a type with no entry in the
            // JSON yields 400.
            if (!UploadConfigReader.GetInstance(pathProvider).GetUploadConfiguration(id, out UploadConfiguration uploadConfig))
            {
                Dus.Trace2("Invalid upload type or no configuration found");
                return BadRequest();
            }

            if (httpContext.Request.Files.Count == 0)
            {
                Dus.Trace2("No files sent in request, ignoring");
                return BadRequest();
            }

            // Only the first posted file is handled; any others in the request are ignored.
            var httpRequestFile = httpContext.Request.Files[0];
            var fileExtensions = uploadConfig.FileExtensions;

            // The extension is compared without its dot and in lower case, so "Ticket.JDF" matches
            // an entry "jdf"; only lower-case configured entries can match.
            if (!fileExtensions.Contains(Path.GetExtension(httpRequestFile.FileName).TrimStart('.').ToLower()))
            {
                Dus.Trace2("File extension is invalid");
                return BadRequest();
            }

            // Generates a unique UID for upload file: the current ticks, or one more than the last
            // UID when uploads arrive within the clock's resolution
            string fileUid;
            lock (fileUidLock)
            {
                // For example, if two uploads read the same tick value 1000, the first gets 1000
                // and the second gets 1001.
                lastFileUid = Math.Max(DateTime.UtcNow.Ticks, lastFileUid + 1);
                fileUid = lastFileUid.ToString();
            }
            // The saved name has no extension and does not depend on the client's file name.
            var fileName = $"JDFTicket_{fileUid}";
            var fileSaveName = Path.Combine(uploadConfig.UploadPath, fileName);

            Dus.Trace2($"Uploading file {httpRequestFile.FileName} of type {httpRequestFile.ContentType} ({httpRequestFile.ContentLength} bytes) to {fileSaveName}");

            // Checked after the target name is built and logged, so rejected uploads still show
            // their target path in the trace.
            if (!uploadConfig.ContentType.Contains(httpRequestFile.ContentType))
            {
                Dus.Trace2("Content type is invalid");
                return BadRequest();
            }

            // The limit is exclusive: a file of exactly MaxFileSize bytes is rejected.
            if (httpRequestFile.ContentLength >= uploadConfig.MaxFileSize)
            {
                Dus.Trace2("File size exceeds maximum allowed size");
                return BadRequest();
            }

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing.
            xmlDocument.XmlResolver = null;
            try
            {
                xmlDocument.Load(httpRequestFile.InputStream);
            }
            catch (XmlException)
            {
                Dus.Trace2("File is not a valid xml");
                return BadRequest();
            }

            try
            {
                httpRequestFile.SaveAs(fileSaveName);
            }
            catch (IOException ex)
            {
                // Only IOException is turned into a 500 here; other exceptions are not caught.
                Dus.Trace2($"{ex.Message} {ex.StackTrace}");
                return InternalServerError();
            }

            // Writes the file UID to the response content body
            httpContext.Response.Write(fileUid);
            return Ok();
        }
    }
}
