/*
 * Wraps the case-attachment endpoints of a REST API: uploading a file, linking an upload to a
 * case, listing attachments and categories, downloading, deleting and renaming them. Each public
 * method checks its arguments and throws on blanks, resets its out values, calls
 * PrepareAuthenticatedClient, builds a URL from FormattedServerUrl, sets the Accept header on the
 * shared mClient, and turns any exception into a logged false. Overloads taking workPool and
 * caseId join them into one case handler and delegate. Bulk operations first call
 * GetAttachmentList and then loop over the returned entries. Downloads and deletes pick an
 * endpoint from the attachment ID's prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience;
using Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience.Models;
using Torrovio.Core;
using Torrovio.Core.Models;
using Torrovio.Core.Services;
using Torrovio.Shared;

namespace Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience
{
    /// <summary>Attachment API methods.</summary>
    public partial class TorrovioApiAttachments : TorrovioApiBaseV2Dx
    {
        /// <summary>
        /// IDs starting with this prefix (compared ignoring case) are downloaded from
        /// /documents/{ID} through DownloadDocument and deleted through
        /// /cases/{handler}/documents/{ID}, which needs a case handler.
        /// </summary>
        protected internal const string DOC_ID_PREFIX = "PEGASOCIAL-DOCUMENT";
        /// <summary>
        /// IDs starting with this prefix are downloaded and deleted through /attachments/{ID}. IDs
        /// matching neither prefix are rejected by DownloadAttachment and DeleteAttachment.
        /// </summary>
        protected internal const string FILE_ID_PREFIX = "LINK-ATTACHMENT";

        /// <summary>
        /// Sends the file as a multipart POST to /attachments/upload and reads the "ID" field from
        /// the JSON reply into uploadId. That ID is what AddAttachment later links to a case.
        /// </summary>
        [Description("Uploads a file to be used as an attachment in a subsequent call.\r\nUploads file to torrovio database or third party storage as configured in application.")]
        public bool UploadAttachment(string filePath, string fileName, out string uploadId, out int statusCode, out string response)
        {
            // Argument checks run before the out values are assigned; throwing is the only exit on
            // which C# allows them to stay unset.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException("filePath");

            if (!File.Exists(filePath))
                throw new FileNotFoundException("File filePath does not exist.");

            // A blank fileName falls back to the last segment of the path, so "C:\in\scan.pdf" is
            // sent as "scan.pdf".
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = Path.GetFileName(filePath);

            // Resetting the outs first means a false return from PrepareAuthenticatedClient leaves
            // statusCode 0 and null texts, which callers can tell apart from an HTTP failure.
            statusCode = 0;
            response = null;
            uploadId = null;

            if (!PrepareAuthenticatedClient())
                return false;

            string uploadUrl = UrlCombine(FormattedServerUrl, "/attachments/upload");
            
            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Uploading file with specified name '{fileName}' and path '{filePath}' as attachment using API {ApiName}. Url: {uploadUrl}");
            
            try
            {
                // Every request in this class sets the Accept list on the shared mClient right
                // before sending, so no call relies on what another method set earlier.
                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_JSON });

                // The form field is named "file" and carries the file's content under fileName.
                var fileInfo = new MultipartContentInfoFile("file", fileName, filePath);
                bool ok = mClient.PostMultipart(uploadUrl, new[] { fileInfo }, out var status, out response);
                statusCode = (int)status;

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished uploading file '{fileName}' with path '{filePath}' using API {ApiName}. Success: '{ok}'. Status: '{statusCode}'.");

                if (ok)
                {
                    // The body is parsed only on success. If it is not a JSON object, Parse throws
                    // and the catch returns false, even though statusCode and response already
                    // hold the server's values.
                    JObject jsonResponse = JObject.Parse(response);

                    // A reply without an "ID" field leaves uploadId null while the method still
                    // returns true.
                    uploadId = jsonResponse.GetValue("ID")?.ToString();

                    mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - New attachment ID '{uploadId}' received for uploaded file '{filePath}'.");
                }

                return ok;
            }
            catch (Exception ex)
            {
                // Outs keep whatever was assigned before the exception, so statusCode may already
                // hold a real HTTP status here.
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, $"{Site.Name} - Exception thrown while uploading file '{filePath}'.");
                return false;
            }
        }

        /// <summary>
        /// Builds the case handler by trimming both parts and joining them with one space, so "
        /// POOL-A " and "C-7" become "POOL-A C-7". Then it delegates to the handler overload.
        /// </summary>
        [Description("Adds uploaded file attachment to case.")]
        public bool AddAttachment(string workPool, string caseId, string uploadId, bool delete, string name, string category, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return AddAttachment(workPool.Trim() + " " + caseId.Trim(), uploadId, delete, name, category, out statusCode, out response);
        }

        /// <summary>
        /// Links an uploaded ID to a case by POSTing a one-element "attachments" array to
        /// /cases/{HANDLER}/attachments. The server's reply body and status are returned unchanged.
        /// </summary>
        [Description("Adds uploaded file attachment to case.")]
        public bool AddAttachment(string caseHandler, string uploadId, bool delete, string name, string category, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(caseHandler))
                throw new ArgumentNullException("caseHandler");

            if (string.IsNullOrWhiteSpace(uploadId))
                throw new ArgumentNullException("uploadId");

            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;

            // The handler is upper-cased before it goes into the path, so "pool-a c-7" and "POOL-A
            // C-7" produce the same URL.
            caseHandler = caseHandler.ToUpper();

            string uploadUrl = UrlCombine(FormattedServerUrl, "/cases/" + caseHandler + "/attachments");
            
            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Adding attachment '{uploadId}' to case '{caseHandler}' using API {ApiName}. Url: {uploadUrl}");
            
            try
            {
                // "type" is always File. "name" and "category" are added only when not null, so an
                // empty string is still sent as an empty value.
                var attachment = new Dictionary<string, object>();
                attachment.Add("ID", uploadId);
                attachment.Add("delete", delete);
                attachment.Add("type", AttachmentCategoryType.File.ToString());

                if (name != null)
                    attachment.Add("name", name);

                if (category != null)
                    attachment.Add("category", category);

                // Serialized, this has the shape
                // {"attachments":[{"ID":"...","delete":false,"type":"File"}]}, plus any optional
                // keys.
                var payload = new Dictionary<string, List<Dictionary<string, object>>>()
                {
                    { "attachments", new List<Dictionary<string, object>>() { attachment } }
                };

                string jsonPayload = JsonConvert.SerializeObject(payload);
                // StringContent built with only an encoding is labelled text/plain with a UTF-8
                // charset, even though the body is JSON text.
                HttpContent httpContent = new StringContent(jsonPayload, Encoding.UTF8);

                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_JSON });
                HttpResponseMessage responseMessage = mClient.Post(uploadUrl, httpContent);
                statusCode = (int)(responseMessage.StatusCode);
                // The body is read synchronously through .Result for success and error statuses
                // alike, so the caller receives the server's message either way.
                response = responseMessage.Content.ReadAsStringAsync().Result;
                
                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished Adding attachment '{uploadId}' to case '{caseHandler}'. Success: '{responseMessage.IsSuccessStatusCode}'. Status: '{statusCode}'.");

                // The result is the HTTP success flag (2xx). The body is not inspected.
                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, $"{Site.Name} - Exception thrown while adding attachment '{uploadId}' to case '{caseHandler}'.");
                return false;
            }
        }

        /// <summary>
        /// Joins workPool and caseId into one trimmed, space-separated handler and delegates to the
        /// handler overload.
        /// </summary>
        [Description("Uploads file attachment and add to case.")]
        public bool UploadAndAddAttachment(string workPool, string caseId, string filePath, string fileName, string attachmentName, string attachmentCategory)
        {
            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return UploadAndAddAttachment(workPool.Trim() + " " + caseId.Trim(), filePath, fileName, attachmentName, attachmentCategory);
        }

        /// <summary>
        /// Uploads and then links in one call, always with delete set to false. The intermediate
        /// status codes and bodies are discarded, so only the boolean reaches the caller.
        /// </summary>
        [Description("Uploads file attachment and add to case.")]
        public bool UploadAndAddAttachment(string caseHandler, string filePath, string fileName, string attachmentName, string attachmentCategory)
        {
            if (string.IsNullOrWhiteSpace(caseHandler))
                throw new ArgumentNullException("caseHandler");

            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException("filePath");

            // && skips the link step when the upload fails. If the upload succeeds but its reply
            // has no "ID", uploadId is null and AddAttachment throws ArgumentNullException, which
            // leaves this method because there is no try here.
            return UploadAttachment(filePath, fileName, out string uploadId, out _, out _)
                && AddAttachment(caseHandler, uploadId, false, attachmentName, attachmentCategory, out _, out _);
        }

        /// <summary>
        /// GETs /attachments/{ID} and returns the body as a string when the reply is not marked
        /// with a transfer-encoding header. useStream adds "?mode=stream".
        /// </summary>
        [Description("Gets URL attachment from case.")]
        public bool GetUrl(string attachmentId, bool useStream, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
                throw new ArgumentNullException("attachmentId");

            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;

            attachmentId = attachmentId.ToUpper();

            string downloadUrl = UrlCombine(FormattedServerUrl, "/attachments/" + attachmentId);

            // The query string is appended after UrlCombine, so it is never joined as a path
            // segment.
            if (useStream)
                downloadUrl += "?mode=stream";
            
            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Downloading attachment '{attachmentId}' as string using API {ApiName}. Use Stream: {useStream}. Url: {downloadUrl}");
            
            try
            {
                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_TEXT, HTTP_CONTENT_JSON });
                HttpResponseMessage responseMessage = mClient.Get(downloadUrl);
                statusCode = (int)(responseMessage.StatusCode);
                
                // Any value of this response header makes the method return false. statusCode is
                // already set, but response stays null because the body is never read.
                if (responseMessage.Headers.Contains(HEADER_CONTENT_TRANSFER_ENCODING))
                {
                    mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, Site.Name + " - Attachment '" + attachmentId + "' type is not URL.");
                    return false;
                }

                // The body is read even for error statuses, so a failed call still hands back the
                // server's message.
                response = responseMessage.Content.ReadAsStringAsync().Result;

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished downloading attachment '{attachmentId}'. Success: '{responseMessage.IsSuccessStatusCode}'. Status: '{statusCode}'.");
                
                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, Site.Name + " - Exception thrown while downloading attachment '" + attachmentId + "'.");
                return false;
            }
        }

        /// <summary>
        /// Downloads by attachment ID into an explicit file path. The ID's prefix picks between
        /// DownloadFile (raw or base64 stream) and DownloadDocument (whole-body base64), and each
        /// of these fills statusCode and response.
        /// </summary>
        [Description("Downloads attachment and saves to file path with file name and extension).")]
        public bool DownloadAttachment(string attachmentId, string filePath, bool useStream, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
                throw new ArgumentNullException("attachmentId");

            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException("filePath");

            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;

            // The prefix tests ignore case anyway; upper-casing matters for the ID placed into the
            // URL.
            attachmentId = attachmentId.ToUpper();

            if (attachmentId.StartsWith(FILE_ID_PREFIX, StringComparison.InvariantCultureIgnoreCase))
            {
                string downloadUrl = UrlCombine(FormattedServerUrl, "/attachments/" + attachmentId);
                
                // useStream only affects the file branch; document downloads never add the query.
                if (useStream)
                    downloadUrl += "?mode=stream";

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Downloading attachment '{attachmentId} using API {ApiName}. Use Stream: '{useStream}'. Url: '{downloadUrl}'.");
                
                bool ok = DownloadFile(downloadUrl, filePath, out statusCode, out response);

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished downloading attachment '{attachmentId}'. Success: '{ok}'.");
                
                return ok;
            }
            else if (attachmentId.StartsWith(DOC_ID_PREFIX, StringComparison.InvariantCultureIgnoreCase))
            {
                // The document download URL does not include the case, while document deletion
                // does.
                string downloadUrl = UrlCombine(FormattedServerUrl, "/documents/" + attachmentId);

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Downloading document '{attachmentId}' using API {ApiName}. Url: {downloadUrl}");
                
                bool ok = DownloadDocument(downloadUrl, filePath, out statusCode, out response);

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished downloading document '{attachmentId}'. Success: '{ok}'.");
                
                return ok;
            }

            // Unknown prefixes return false with statusCode 0 and a null response, since no
            // request was sent.
            mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, Site.Name + " - Attachment ID '" + attachmentId + "' is not supported. Cannot download.");
            return false;
        }

        /// <summary>
        /// Joins workPool and caseId into a handler. attachmentId and directory are validated by
        /// the overload it calls.
        /// </summary>
        [Description("Downloads attachment and saves to directory using default file name.")]
        public bool DownloadAttachment(string attachmentId, string workPool, string caseId, string directory, bool useStream, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return DownloadAttachment(attachmentId, workPool.Trim() + " " + caseId.Trim(), directory, useStream, out statusCode, out response);
        }

        /// <summary>
        /// Downloads one attachment under its server-side file name. It lists the case's
        /// attachments to find the entry's FileName and Extension, then builds the path in the
        /// private overload.
        /// </summary>
        [Description("Downloads attachment and saves to directory using default file name.")]
        public bool DownloadAttachment(string attachmentId, string caseHandler, string directory, bool useStream, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
                throw new ArgumentNullException("attachmentId");

            if (string.IsNullOrWhiteSpace(caseHandler))
                throw new ArgumentNullException("caseHandler");

            if (string.IsNullOrWhiteSpace(directory))
                throw new ArgumentNullException("directory");

            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;

            caseHandler = caseHandler.ToUpper();
            attachmentId = attachmentId.ToUpper();

            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - downloading attachment '{attachmentId}' from case '{caseHandler}'.");
            
            // When listing fails, the list call's status and body become this method's outputs. On
            // success they are later replaced by the download's own values.
            if (!GetAttachmentList(caseHandler, out List<Attachment> attachments, out statusCode, out response))
                return false;

            // Matches ignoring case. If the list holds the same ID twice, the first entry in list
            // order is used.
            Attachment attachment = attachments.FirstOrDefault(attachment => attachmentId.Equals(attachment.Id, StringComparison.InvariantCultureIgnoreCase));

            // A missing ID returns false while statusCode and response still hold the successful
            // list call's values, e.g. 200 and the list JSON.
            if (attachment == null)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Failed to find attachment '{attachmentId}' on case '{caseHandler}'.");
                return false;
            }

            return DownloadAttachment(attachment, directory, useStream, out statusCode, out response);
        }

        [Description("Downloads all attachment from case and saves to directory using default file names.")]
        public bool DownloadAllAttachments(string workPool, string caseId, string directory, bool useStream, out int downloadCount)
        {
            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return DownloadAllAttachments(workPool.Trim() + " " + caseId.Trim(), directory, useStream, out downloadCount);
        }

        /// <summary>
        /// Downloads every listed attachment of a case into one directory. It keeps going past
        /// individual failures and counts only the successful downloads.
        /// </summary>
        [Description("Downloads all attachment from case and saves to directory using default file names.")]
        public bool DownloadAllAttachments(string caseHandler, string directory, bool useStream, out int downloadCount)
        {
            if (string.IsNullOrWhiteSpace(caseHandler))
                throw new ArgumentNullException("caseHandler");

            if (string.IsNullOrWhiteSpace(directory))
                throw new ArgumentNullException("directory");

            // The count is zeroed before listing, so it is defined even when the method returns
            // false early.
            downloadCount = 0;
            caseHandler = caseHandler.ToUpper();

            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, Site.Name + " - downloading all attachments from case '" + caseHandler + "'.");

            // Authentication is prepared inside GetAttachmentList, so this method does not call
            // PrepareAuthenticatedClient itself.
            if (!GetAttachmentList(caseHandler, out List<Attachment> attachments, out _, out _))
                return false;

            // ok starts true, so a case with no attachments returns true with a count of 0. With 3
            // attachments and 1 failure, the result is downloadCount 2 and false.
            bool ok = true;

            foreach (Attachment attachment in attachments)
            {
                if (DownloadAttachment(attachment, directory, useStream, out _, out _))
                    downloadCount++;
                else
                    ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Joins workPool and caseId into a handler. A handler is only needed for document IDs, but
        /// this overload always requires both parts.
        /// </summary>
        [Description("Deletes attachment link to work object and attachment content if there are no other references.")]
        public bool DeleteAttachment(string attachmentId, string workPool, string caseId, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
                throw new ArgumentNullException("attachmentId");

            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return DeleteAttachment(attachmentId, workPool.Trim() + " " + caseId.Trim(), out statusCode, out response);
        }

        /// <summary>
        /// Deletes by ID, choosing the endpoint from its prefix. caseHandler may be null or blank
        /// for file-prefixed IDs, because only the document branch reads it.
        /// </summary>
        [Description("Deletes attachment link to work object and attachment content if there are no other references.")]
        public bool DeleteAttachment(string attachmentId, string caseHandler, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
                throw new ArgumentNullException("attachmentId");

            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;

            attachmentId = attachmentId.ToUpper();

            try
            {
                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_JSON });

                // file type attachment
                if (attachmentId.StartsWith(FILE_ID_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The file branch ignores caseHandler entirely and DELETEs /attachments/{ID}.
                    string deleteUrl = UrlCombine(FormattedServerUrl, "/attachments/" + attachmentId);

                    mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Deleting attachment '{attachmentId}' using API {ApiName}. Url: {deleteUrl}");
                    
                    HttpResponseMessage responseMessage = mClient.Delete(deleteUrl);
                    statusCode = (int)(responseMessage.StatusCode);
                    // The body is read before the status check, so the failure log and the out
                    // value both carry the server's message.
                    response = responseMessage.Content.ReadAsStringAsync().Result;

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Failed to delete attachment '{attachmentId}'. Status: '{statusCode}'. response: '{response}'.");
                        return false;
                    }

                    mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Successfully deleted attachment '{attachmentId}'. Status: '{statusCode}'.");
                    return true;
                }
                // document type attachment
                else if (attachmentId.StartsWith(DOC_ID_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                {
                    // This is the only place caseHandler is checked. A blank value returns false
                    // with statusCode 0, because no request is sent.
                    if (string.IsNullOrWhiteSpace(caseHandler))
                    {
                        mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - {nameof(caseHandler)} is required for deleting document type attachment '{attachmentId}'.");
                        return false;
                    }

                    caseHandler = caseHandler.ToUpper();

                    // Document deletion is scoped to the case: /cases/{HANDLER}/documents/{ID}.
                    string deleteUrl = UrlCombine(FormattedServerUrl, "/cases/" + caseHandler + "/documents/" + attachmentId);

                    mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Deleting document '{attachmentId}' using API {ApiName}. Url: {deleteUrl}");
                    
                    HttpResponseMessage responseMessage = mClient.Delete(deleteUrl);
                    statusCode = (int)(responseMessage.StatusCode);
                    response = responseMessage.Content.ReadAsStringAsync().Result;

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Failed to delete document '{attachmentId}'. Status: '{statusCode}'. response: '{response}'.");
                        return false;
                    }

                    mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Successfully deleted document '{attachmentId}'. Status: '{statusCode}'.");
                    return true;
                }

                // IDs matching neither prefix return false without a request; statusCode stays 0.
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, Site.Name + " - Attachment ID '" + attachmentId + "' is not supported. Cannot delete.");
                return false;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, Site.Name + " - Exception thrown while deleting attachment '" + attachmentId + "'.");
                return false;
            }
        }

        /// <summary>
        /// Joins workPool and caseId into a trimmed, space-separated handler and delegates.
        /// </summary>
        [Description("Deletes all attachments from case.")]
        public bool DeleteAllAttachments(string workPool, string caseId, out int deleteCount)
        {
            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return DeleteAllAttachments(workPool.Trim() + " " + caseId.Trim(), out deleteCount);
        }

        /// <summary>
        /// Lists the case's attachments and deletes each one. The handler is passed along so that
        /// document-prefixed entries can use the case-scoped delete URL.
        /// </summary>
        [Description("Deletes all attachments from case.")]
        public bool DeleteAllAttachments(string caseHandler, out int deleteCount)
        {
            if (string.IsNullOrWhiteSpace(caseHandler))
                throw new ArgumentNullException("caseHandler");

            deleteCount = 0;

            // The handler is passed as given; GetAttachmentList and DeleteAttachment's document
            // branch upper-case it themselves.
            if (!GetAttachmentList(caseHandler, out List<Attachment> attachments, out _, out _))
                return false;

            foreach (Attachment attachment in attachments)
            {
                // Failed deletes are logged only inside DeleteAttachment; here they simply leave
                // the count unchanged.
                if (DeleteAttachment(attachment.Id, caseHandler, out _, out _))
                    deleteCount++;
            }

            // Success means every listed entry was deleted. With 4 listed and 3 deleted the result
            // is false, and the log reports 1 of 4. An empty list gives 0 == 0, so the result is
            // true.
            var ok = deleteCount == attachments.Count;

            if (ok)
                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Successfully deleted all '{deleteCount}' attachment from case '{caseHandler}'.");
            else
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Failed to delete '{attachments.Count - deleteCount}' of '{attachments.Count}' attachments from Case '{caseHandler}'.");

            return ok;
        }

        /// <summary>
        /// PATCHes /attachments/{ID} with only the fields that are not null. With both arguments
        /// null, the body sent is "{}".
        /// </summary>
        [Description("Edit the attachment name and category.")]
        public bool EditAttachmentInfo(string attachmentId, string name, string category, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
                throw new ArgumentNullException("attachmentId");

            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;
            
            attachmentId = attachmentId.ToUpper();

            string updateUrl = UrlCombine(FormattedServerUrl, "/attachments/" + attachmentId);

            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Updating attachment '{attachmentId}' using API {ApiName}. Request Url: {updateUrl}");

            // A string-valued dictionary keeps every JSON value a string. The indexer is used, so
            // each key appears at most once.
            var payload = new Dictionary<string, string>();

            if (name != null)
                payload["name"] = name;

            if (category != null)
                payload["category"] = category;

            try
            {
                string jsonPayload = JsonConvert.SerializeObject(payload);
                HttpContent httpContent = new StringContent(jsonPayload, Encoding.UTF8);

                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_JSON });
                // The status and body are returned whatever the outcome; no field of the reply is
                // parsed.
                HttpResponseMessage responseMessage = mClient.Patch(updateUrl, httpContent);
                statusCode = (int)(responseMessage.StatusCode);
                response = responseMessage.Content.ReadAsStringAsync().Result;

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished updating attachment '{attachmentId}'. Success: '{responseMessage.IsSuccessStatusCode}'. Status: '{statusCode}'.");

                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, Site.Name + " - Exception thrown while updating attachment '" + attachmentId + "'.");
                return false;
            }
        }

        /// <summary>
        /// Joins workPool and caseId into a trimmed, space-separated handler and delegates.
        /// </summary>
        [Description("Retrieves list of attachment categories of a case.")]
        public bool GetAttachmentCategories(string workPool, string caseId, AttachmentCategoryType? type, out List<AttachmentCategory> categories, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return GetAttachmentCategories(workPool.Trim() + " " + caseId.Trim(), type, out categories, out statusCode, out response);
        }

        /// <summary>
        /// GETs /cases/{HANDLER}/attachment_categories and deserializes the "attachment_categories"
        /// array. type optionally filters the results.
        /// </summary>
        [Description("Retrieves list of attachment categories of a case.")]
        public bool GetAttachmentCategories(string caseHandler, AttachmentCategoryType? type, out List<AttachmentCategory> categories, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(caseHandler))
                throw new ArgumentNullException("caseHandler");

            categories = null;
            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;

            caseHandler = caseHandler.ToUpper();

            string url = UrlCombine(FormattedServerUrl, "/cases/" + caseHandler + "/attachment_categories");

            // The enum's name is used as the query value, so AttachmentCategoryType.File yields
            // "?type=File". A null type sends no filter.
            if (type != null)
                url = $"{url}?type={type}";

            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Getting attachment categories for case '{caseHandler}' using API {ApiName}. Request Url: {url}");

            try
            {
                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_JSON });
                var responseMessage = mClient.Get(url);

                statusCode = (int)responseMessage.StatusCode;
                response = responseMessage.Content.ReadAsStringAsync().Result;

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished getting attachment categories for case '{caseHandler}'. Success: '{responseMessage.IsSuccessStatusCode}'. Status: '{statusCode}'.");
                
                if (responseMessage.IsSuccessStatusCode)
                {
                    // A successful reply always yields a non-null list, empty when the array is
                    // missing or has no items. A failed reply leaves categories null.
                    categories = new List<AttachmentCategory>();
                    
                    JObject jsonResponse = JObject.Parse(response);

                    JToken attachmentCategoryList = jsonResponse.GetValue("attachment_categories");

                    if (attachmentCategoryList != null && attachmentCategoryList.Any())
                        categories = JsonConvert.DeserializeObject<List<AttachmentCategory>>(attachmentCategoryList.ToString());

                    // The null-conditional count covers a reply with no "attachment_categories"
                    // key, which logs 0.
                    mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Case '{caseHandler}' attachment category count: '{attachmentCategoryList?.Count() ?? 0}'.");
                }
                
                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, Site.Name + " - Exception thrown while getting attachment categories for case '" + caseHandler + "'.");
                return false;
            }
        }

        /// <summary>
        /// Joins workPool and caseId into a trimmed, space-separated handler and delegates.
        /// </summary>
        [Description("Retrieves list of attachments of a case.")]
        public bool GetAttachmentList(string workPool, string caseId, out List<Attachment> attachments, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(workPool))
                throw new ArgumentNullException("workPool");

            if (string.IsNullOrWhiteSpace(caseId))
                throw new ArgumentNullException("caseId");

            return GetAttachmentList(workPool.Trim() + " " + caseId.Trim(), out attachments, out statusCode, out response);
        }

        /// <summary>
        /// GETs /cases/{HANDLER}/attachments and deserializes the "attachments" array into
        /// Attachment models. The download-by-case, download-all and delete-all methods rely on
        /// this method to list entries.
        /// </summary>
        [Description("Retrieves list of attachments of a case.")]
        public bool GetAttachmentList(string caseHandler, out List<Attachment> attachments, out int statusCode, out string response)
        {
            if (string.IsNullOrWhiteSpace(caseHandler))
                throw new ArgumentNullException("caseHandler");

            attachments = null;
            statusCode = 0;
            response = null;

            if (!PrepareAuthenticatedClient())
                return false;

            caseHandler = caseHandler.ToUpper();

            string url = UrlCombine(FormattedServerUrl, "/cases/" + caseHandler + "/attachments");

            mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Getting attachments of case '{caseHandler}' using API {ApiName}. Request Url: {url}");

            try
            {
                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_JSON });
                var responseMessage = mClient.Get(url);

                statusCode = (int)responseMessage.StatusCode;
                response = responseMessage.Content.ReadAsStringAsync().Result;

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished getting attachments of case '{caseHandler}'. Success: '{responseMessage.IsSuccessStatusCode}'. Status: '{statusCode}'.");

                if (responseMessage.IsSuccessStatusCode)
                {
                    // Starting from an empty list guarantees a non-null result whenever true is
                    // returned, which the callers' foreach and FirstOrDefault depend on.
                    attachments = new List<Attachment>();

                    JObject jsonResponse = JObject.Parse(response);

                    JToken attachmentList = jsonResponse.GetValue("attachments");

                    if (attachmentList != null && attachmentList.Any())
                        attachments = JsonConvert.DeserializeObject<List<Attachment>>(attachmentList.ToString());

                    // Count is safe to read here because both paths above leave attachments
                    // assigned.
                    mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Case '{caseHandler}' attachment count: '{attachments.Count}'.");
                }

                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, Site.Name + " - Exception thrown while getting attachments of case '" + caseHandler + "'.");
                return false;
            }
        }

        /// <summary>
        /// GETs a file-type attachment and streams it into filePath. The body is decoded from
        /// base64 while copying when the response's transfer-encoding header says "base64".
        /// </summary>
        private bool DownloadFile(string url, string filePath, out int statusCode, out string response)
        {
            statusCode = 0;
            response = null;

            try
            {
                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_TEXT, HTTP_CONTENT_JSON });
                HttpResponseMessage responseMessage = mClient.Get(url);
                statusCode = (int)responseMessage.StatusCode;

                // The header is read from the response headers, not the content headers, and
                // "base64" matches in any case. An absent header or any other value leads to a raw
                // copy.
                bool isBase64Encoded = responseMessage.Headers.Contains(HEADER_CONTENT_TRANSFER_ENCODING) && responseMessage.Headers.GetValues(HEADER_CONTENT_TRANSFER_ENCODING).Contains("base64", StringComparer.InvariantCultureIgnoreCase);

                // On an error status the body is returned as text and no file is created.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    response = responseMessage.Content.ReadAsStringAsync().Result;
                    mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Failed downloading file from '{url}'. Status code: '{responseMessage.StatusCode}'.");
                    return false;
                }

                // A bare name such as "scan.pdf" has an empty directory part and is rejected. A
                // relative path like "out\scan.pdf" yields "out" and is accepted.
                string directory = Path.GetDirectoryName(filePath);

                if (string.IsNullOrEmpty(directory))
                {
                    mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, Site.Name + " - Invalid file path '" + filePath +"'.");
                    return false;
                }

                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                Stream contentStream = responseMessage.Content.ReadAsStreamAsync().Result;

                // FileMode.Create makes a new file or truncates an existing one, so an earlier
                // download to the same path is replaced.
                Stream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);

                if (isBase64Encoded)
                {
                    // CryptoStream applies the transform as it reads, so base64 text is decoded in
                    // chunks instead of being buffered in full.
                    CryptoStream cryptoStream = new CryptoStream(contentStream, new FromBase64Transform(), CryptoStreamMode.Read);
                    cryptoStream.CopyTo(fileStream);
                    cryptoStream.Dispose();
                }
                else
                {
                    contentStream.CopyTo(fileStream);
                }

                // The file stream is closed before the success log; neither stream is used
                // afterwards.
                fileStream.Dispose();
                contentStream.Dispose();
                
                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished downloading file '{filePath}'. Success: '{responseMessage.IsSuccessStatusCode}'.");

                // The status was checked above, so this always returns true at this point.
                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, Site.Name + " - Exception thrown while downloading file from '" + url + "'.");
                return false;
            }
        }

        /// <summary>
        /// GETs a document, reads the whole body as bytes, drops its first and last byte, decodes
        /// the rest as base64 ASCII text, and writes the decoded bytes to filePath.
        /// </summary>
        private bool DownloadDocument(string url, string filePath, out int statusCode, out string response)
        {
            statusCode = 0;
            response = null;

            try
            {
                mClient.SetAcceptHeader(new[] { HTTP_CONTENT_TEXT, HTTP_CONTENT_JSON });
                HttpResponseMessage responseMessage = mClient.Get(url);
                statusCode = (int)responseMessage.StatusCode;

                if (!responseMessage.IsSuccessStatusCode)
                {
                    response = responseMessage.Content.ReadAsStringAsync().Result;
                    mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Failed downloading document from '{url}'. Status code: '{responseMessage.StatusCode}'.");
                    return false;
                }

                string directory = Path.GetDirectoryName(filePath);

                if (string.IsNullOrEmpty(directory))
                {
                    mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, Site.Name + " - Invalid file path '" + filePath + "'.");
                    return false;
                }

                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Unlike DownloadFile, the whole body is held in memory before decoding.
                var contentByteList = responseMessage.Content.ReadAsByteArrayAsync().Result;

                // remove first and last byte
                var inputCharList = Encoding.ASCII.GetChars(contentByteList, 1, contentByteList.Length - 2);

                // convert encoded base64 text to actual content then save to file
                var outputByteList = Convert.FromBase64CharArray(inputCharList, 0, inputCharList.Length);

                // WriteAllBytes creates the file or overwrites an existing one at the same path.
                File.WriteAllBytes(filePath, outputByteList);

                // The raw, character and decoded copies of the content are zeroed once the file
                // has been written.
                Array.Clear(contentByteList, 0, contentByteList.Length);
                Array.Clear(inputCharList, 0, inputCharList.Length);
                Array.Clear(outputByteList, 0, outputByteList.Length);

                mLogger.LogInformation<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, $"{Site.Name} - Finished downloading document '{filePath}'. Success: '{responseMessage.IsSuccessStatusCode}'.");

                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, ex, Site.Name + " - Exception thrown while downloading document from '" + url + "'.");
                return false;
            }
        }

        /// <summary>
        /// Turns an attachment entry into a target path inside directory, then downloads by ID
        /// through the path overload.
        /// </summary>
        private bool DownloadAttachment(Attachment attachment, string directory, bool useStream, out int statusCode, out string response)
        {
            statusCode = 0;
            response = null;

            // Entries with no FileName are refused. DownloadAllAttachments counts such an entry as
            // a failure.
            if (string.IsNullOrWhiteSpace(attachment.FileName))
            {
                mLogger.LogError<TorrovioApiAttachments>(RuntimeLoggerConsts.CONTROLS, Site.Name + " - Attachment '" + attachment.Id + "' doesn't have default file name.");
                return false;
            }

            // Only the last segment of FileName is kept, so "a/b/report" becomes "report".
            string filePath = Path.GetFileName(attachment.FileName);

            // The extension is appended only when the name doesn't already end with it. "report"
            // with ".pdf" gives "report.pdf", while "report.pdf" with "pdf" stays unchanged.
            if (!string.IsNullOrWhiteSpace(attachment.Extension) && !filePath.EndsWith(attachment.Extension, StringComparison.InvariantCultureIgnoreCase))
                filePath = filePath + "." + attachment.Extension.TrimStart('.');

            // The public callers reject a blank directory, so the name is always combined with it,
            // e.g. "C:\out" and "report.pdf" give "C:\out\report.pdf".
            if (!string.IsNullOrWhiteSpace(directory))
                filePath = Path.Combine(directory, filePath);

            // The path overload prepares the client again, upper-cases the ID, and routes by its
            // prefix, so entries with unsupported IDs fail there.
            return DownloadAttachment(attachment.Id, filePath, useStream, out statusCode, out response);
        }
    }
}
