/*
 * Keeps local copies of server files current using ETag-based conditional GETs against the
 * RobotManager server. A download first checks the local file against its saved hash; the saved
 * ETag is sent as If-None-Match only when that hash matches, so an unverified or missing file is
 * fetched again. A 304 leaves everything as is. Any other 2xx response is written to disk, binary
 * packages after optional decryption and signature checks and XML after validation, and is
 * followed by a new hash and a new .etag file. Per-server web service wrappers are created lazily
 * and shared through a static dictionary.
 */
using Newtonsoft.Json;
using RaltaRix.Configuration;
using RaltaRix.Diagnostics;
using RaltaRix.Server.Client;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using global::System;
using global::System.Collections.Generic;
using global::System.Globalization;
using global::System.IO;
using global::System.Net;
using global::System.Security.Cryptography;
using global::System.Text;
using global::System.Xml;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace RaltaRix.Server.Client.Services
{
    /// <summary>
    /// Registered on demand for application, embedded application and client containers.
    /// </summary>
    [Service(typeof (IWebCacheService), ServiceType.OnDemand, SupportedContainers.Applications | SupportedContainers.EmbeddedApplications | SupportedContainers.Clients)]
    public class WebCacheService : IWebCacheService
    {
        /// <summary>
        /// Request header that carries the stored ETag for the conditional GET.
        /// </summary>
        private const string SERVER_CACHE_HEADER_TYPE = "If-None-Match";
        /// <summary>
        /// Response header carrying the base64 SHA256withRSA signature of the decrypted package.
        /// </summary>
        private const string SIGNATURE_HEADER_KEY = "signature";
        /// <summary>
        /// Response header carrying the base64 AES-GCM nonce; its presence selects GCM over ECB
        /// decryption.
        /// </summary>
        private const string INIT_VECTOR_KEY = "initvector";

        /// <summary>
        /// Locates, saves and checks the hash files kept beside each downloaded file.
        /// </summary>
        private readonly IHashService mHashService;

        /// <summary>
        /// Minimal WebServiceBase subclass bound to one server type that exposes only the
        /// conditional GET.
        /// </summary>
        private class InternalWebService : WebServiceBase
        {
            public InternalWebService(ServerType server) :
                base(server)
            {
            }

            /// <summary>
            /// Sends an authenticated GET accepting XML, with If-None-Match set to cacheValue. That
            /// value is empty when no verified ETag exists.
            /// </summary>
            public IHttpWebResponse GetEtag(string url, string cacheValue)
            {
                var headers = new CustomHeaders();
                headers.AddPlain(SERVER_CACHE_HEADER_TYPE, cacheValue);

                return InvokeServiceCallWithAuthHeader(url, "GET", RESTClient.ContentTypes.XML, headers);
            }
        }

        /// <summary>
        /// Static, so all instances share the wrappers; each constructor call replaces the
        /// dictionary with an empty one, dropping wrappers created earlier.
        /// </summary>
        private static Dictionary<ServerType, InternalWebService> mServiceDictionary;

        public WebCacheService(IHashService hashService)
        {
            mHashService = hashService;
            mServiceDictionary = new Dictionary<ServerType, InternalWebService>();
        }

        /// <summary>
        /// Returns false without throwing for an empty or relative path, an empty url, or an
        /// existing read-only file, so a read-only local copy is never overwritten. A server other
        /// than RobotManager throws. isNewFile is true only when fresh content was written.
        /// </summary>
        public bool DownloadFileIfNeeded(ServerType server, string fileLocation, string url, string contentType, IPackageSecurityInfo packageSecurityInfo, out bool isNewFile)
        {
            isNewFile = false;
            if (string.IsNullOrEmpty(fileLocation))
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Empty file parameter provided.");
                return false;
            }

            if (!Path.IsPathRooted(fileLocation))
            {
                Diagnostic.TraceError(TraceCategory.OSS, "File parameter provided is not rooted. " + fileLocation);
                return false;
            }

            if (string.IsNullOrEmpty(url))
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Empty url parameter provided.");
                return false;
            }

            if (ValidateIfFileReadOnly(fileLocation))
            {
                Diagnostic.TraceInfo(TraceCategory.OSS, "Local file '" + fileLocation + "' is marked read only.  Download not necessary.");
                return false;
            }

            if (server == ServerType.RobotManager)
            {
                return DownloadFileFromRobotManager(fileLocation, url, contentType, packageSecurityInfo, out isNewFile);
            }

            throw new ApplicationException($"Server {server} is not supported.");
        }

        /// <summary>
        /// Public form of the conditional GET for any server type. A blank url throws, while a
        /// failing request is logged and yields null.
        /// </summary>
        public IHttpWebResponse GetNewEtag(ServerType server, string url, string cacheValue)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException("url");
            }
            try
            {
                return GetInternalWebService(server).GetEtag(url, cacheValue);
            }
            catch (Exception exception)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Exception while sending Etag to server. Server Url: '" + url + "'.");
                Diagnostic.PublishException(exception);
            }
            return null;
        }

        /// <summary>
        /// Reads the ETag stored beside the file; for example, /data/a.xml reads /data/a.xml.etag.
        /// Returns false with an empty value when that file is absent or unreadable; a blank path
        /// throws.
        /// </summary>
        public bool ReadCacheFile(string fileLocation, out string cacheValue)
        {
            if (string.IsNullOrWhiteSpace(fileLocation))
            {
                throw new ArgumentNullException("fileLocation");
            }
            cacheValue = string.Empty;

            var cachedFileInfo = new FileInfo(Cache.GetCacheFileLocation(fileLocation));
            if (!cachedFileInfo.Exists)
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, "No local cache found for file '" + fileLocation + "'");
                return false;
            }

            try
            {
                cacheValue = File.ReadAllText(cachedFileInfo.FullName);
                return true;
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Unable to read cache from '" + cachedFileInfo.FullName + "'");
                Diagnostic.PublishException(e);
            }
            return false;
        }

        /// <summary>
        /// Each deletion happens only if the file exists, so the next download starts with no hash
        /// and no ETag and fetches full content.
        /// </summary>
        public void DeleteCachedFile(string fileLocation)
        {
            //Delete the cached files
            var cachedFileInfo = new FileInfo(Cache.GetCacheFileLocation(fileLocation));
            if (cachedFileInfo.Exists)
            {
                cachedFileInfo.Delete();
            }

            //Delete the hash files
            var hashFileInfo = new FileInfo(mHashService.GetHashFileLocation(fileLocation));
            if (hashFileInfo.Exists)
            {
                hashFileInfo.Delete();
            }

            // delete the file referenced by the cacheFile
            var fileInfo = new FileInfo(fileLocation);
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
        }

        /// <summary>
        /// Returns true only when a stored hash exists, is readable and the hash service accepts it
        /// for the file's current bytes. A missing or unreadable hash file returns false, but an
        /// unreadable data file rethrows after logging.
        /// </summary>
        public bool ValidateHash(string fileLocation)
        {
            var hashFileInfo = new FileInfo(mHashService.GetHashFileLocation(fileLocation));
            if (!hashFileInfo.Exists)
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, "No local hash found for file '" + fileLocation + "'.");
                return false;
            }

            byte[] existingHash;
            try
            {
                existingHash = File.ReadAllBytes(hashFileInfo.FullName);
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Unable to read hash from '" + hashFileInfo.FullName + "'.");
                Diagnostic.PublishException(e);
                return false;
            }

            byte[] fileBytes;
            try
            {
                fileBytes = File.ReadAllBytes(fileLocation);
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Unable to read file '" + fileLocation + "' to calculate hash.");
                Diagnostic.PublishException(e);
                throw;
            }

            if (mHashService.ValidateHash(fileBytes, existingHash))
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, "Hash matches local file '" + fileLocation + "'.");
                return true;
            }
            Diagnostic.TraceWarning(TraceCategory.OSS, "Hash does not match local file '" + fileLocation + "'.");
            return false;
        }

        /// <summary>
        /// Returns the cached wrapper for the server type, creating and storing one on first use.
        /// </summary>
        private InternalWebService GetInternalWebService(ServerType server)
        {
            if (!mServiceDictionary.ContainsKey(server))
            {
                return mServiceDictionary[server] = new InternalWebService(server);
            }
            else
            {
                return mServiceDictionary[server];
            }
        }

        private bool DownloadFileFromRobotManager(string fileLocation, string url, string contentType, IPackageSecurityInfo packageSecurityInfo, out bool isNewFile)
        {
            isNewFile = false;

            // Stays false when the local file is missing, so a stored ETag is never used for
            // content that could not be verified.
            var hashesMatch = false;

            if (File.Exists(fileLocation))
            {
                hashesMatch = ValidateHash(fileLocation);
                Diagnostic.TraceInfo(TraceCategory.OSS, ((hashesMatch) ? "Successfully verified" : "Failed to verify") + " local hash for file '" + fileLocation + "'.");
            }

            var cacheValue = string.Empty;
            if (hashesMatch)
            {
                // The read result is ignored; on failure cacheValue stays empty and the request
                // carries no usable ETag.
                ReadCacheFile(fileLocation, out cacheValue);
            }

            IHttpWebResponse response;
            try
            {
                response = GetInternalWebService(ServerType.RobotManager).GetEtag(url, cacheValue);
            }
            catch (Exception exception)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"Exception while sending Etag to server for file '{fileLocation}'. Server Url: '{url}'.");
                Diagnostic.PublishException(exception);
                // A throwing request returns false, leaves isNewFile false and does not touch the
                // local file.
                return false;
            }

            // An unsuccessful response returns false before its status code is examined.
            if (!response.Success)
            {
                Diagnostic.TraceInfo(TraceCategory.OSS, "Failed to download file from server to '" + fileLocation + "'.");
                return false;
            }

            // 304 lies outside 200–299, so it must be handled before the range check below. It
            // means the stored ETag still matches, so this returns true with isNewFile left false.
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                //There is no need to download anything
                Diagnostic.TraceInfo(TraceCategory.OSS, "Cache for file '" + fileLocation + "' matches server configuration.");
                return true;
            }

            // Any other successful status outside 2xx, such as 302, is rejected without touching
            // the local file.
            if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299)
            {
                Diagnostic.TraceInfo(TraceCategory.OSS, $"Unexpected server status code while getting etag from server. Status code: '{response.StatusCode}'. Server Url: '{url}'.");
                return false;
            }

            Diagnostic.TraceInfo(TraceCategory.OSS, "Cache for file '" + fileLocation + "' did not match server configuration. Downloaded file from the server.");

            // Binary content is saved as is, without XML validation.
            if (contentType == RESTClient.ContentTypes.BIN)
            {
                // Decryption or signature failures return false here, before any hash or ETag is
                // written.
                if (!SaveRobotManagerResponseBin(response, packageSecurityInfo, fileLocation))
                {
                    return false;
                }

                // reload the saved data for hash calculations
                var assignedFileBytes = File.ReadAllBytes(fileLocation);

                // save the new cache and hash
                mHashService.SaveHash(fileLocation, assignedFileBytes);
                // The hash just saved covers the bytes actually on disk, which for encrypted
                // packages are the decrypted content, so the next ValidateHash compares like with
                // like.
                Cache.SaveCache(fileLocation, response.Headers);
                isNewFile = true;

                return true;
            }

            try
            {
                var responseContent = ReadResponseContent(response);
                // Line-break characters used to split XML that lacks the platform newline.
                var torrovioChange7A09002 = new char[] { '\r', '\n' };
                // Only XML without the platform newline is rewritten: splitting on these
                // characters and joining with Environment.NewLine turns "a\nb" into "a\r\nb" on
                // Windows. Content that already contains the platform newline is left unchanged.
                if (RESTClient.ContentTypes.XML == contentType && !responseContent.Contains(Environment.NewLine))
                {
                    responseContent = string.Join(Environment.NewLine, responseContent.Split(torrovioChange7A09002));
                }

                string exception;
                // Invalid XML is rejected before anything is written, so the previous file, hash
                // and ETag all remain.
                if (!responseContent.IsValidXml(out exception))
                {
                    Diagnostic.TraceError(TraceCategory.OSS, "Error while parsing response xml content '" + exception + "'.");
                    return false;
                }

                // The file, its hash and its ETag are written in that order. An exception from any
                // of them is caught below and returns false with isNewFile still false, even if
                // the file was already replaced.
                File.WriteAllText(fileLocation, responseContent);

                Diagnostic.TraceInfo(TraceCategory.OSS, $"File '{fileLocation}' successfully downloaded from server at '{url}' on {ServerType.RobotManager} server.");

                //Save new hash
                mHashService.SaveHash(fileLocation, responseContent);
                Diagnostic.TraceInfo(TraceCategory.OSS, "Hash for '" + fileLocation + "' successfully saved locally.");

                // Save new cache
                Cache.SaveCache(fileLocation, response.Headers);
                Diagnostic.TraceInfo(TraceCategory.OSS, "Cache for '" + fileLocation + "' successfully saved locally.");
                isNewFile = true;

                return true;
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Error while writing to '" + fileLocation + "'.");
                Diagnostic.PublishException(e);
            }

            return false;
        }

        /// <summary>
        /// Writes a binary package to fileLocation. Without security info, the response stream is
        /// saved directly. Otherwise the content is decrypted when an encryption status is set and
        /// checked against the signature header when a signed status is set, and only then saved.
        /// Any exception, including a GCM tag mismatch or an unsupported security type, is logged
        /// and returns false.
        /// </summary>
        private bool SaveRobotManagerResponseBin(IHttpWebResponse response, IPackageSecurityInfo packageSecurityInfo, string fileLocation)
        {
            // Holds the decrypted or raw content; it is disposed in the finally block on every
            // path.
            MemoryStream packageFinalContent = null;

            try
            {
                if (packageSecurityInfo == null)
                {
                    // save content to disk
                    using (var memoryStream = response.Content)
                    {
                        memoryStream.SaveStreamToFile(fileLocation);
                    }

                    return true;
                }

                // No encryption status means the raw response stream is used, still subject to the
                // signature check below.
                if (packageSecurityInfo.PackageAssignment.PackageVersionEncryptionStatus.HasValue)
                {
                    switch (packageSecurityInfo.PackageAssignment.PackageVersionEncryptionStatus)
                    {
                        case PackageSecurityType.Generated:
                            var encryptedContent = response.ByteArrayContent;

                            // A nonce header selects AES-GCM; without it the package is decrypted
                            // with AES-ECB.
                            if (response.Headers.ContainsHeader(INIT_VECTOR_KEY))
                            {
                                packageFinalContent = DecryptDataAesGcm(encryptedContent, packageSecurityInfo, response.Headers[INIT_VECTOR_KEY]);
                            }
                            else
                            {
                                packageFinalContent = DecryptDataAesEcb(encryptedContent, packageSecurityInfo);
                            }

                            break;

                        default:
                            // Any status other than Generated throws, and the catch below turns
                            // that into a false result.
                            throw new NotSupportedException($"Package '{packageSecurityInfo.PackageAssignment.PackageName}' Encryption type '{packageSecurityInfo.PackageAssignment.PackageVersionEncryptionStatus}' is not supported.");
                    }
                }
                else
                {
                    packageFinalContent = response.Content;
                }

                if (packageSecurityInfo.PackageAssignment.PackageVersionSignedStatus.HasValue)
                {
                    switch (packageSecurityInfo.PackageAssignment.PackageVersionSignedStatus)
                    {
                        case PackageSecurityType.Generated:

                            // A missing or blank signature header rejects the package before
                            // anything is written.
                            if (!response.Headers.ContainsHeader(SIGNATURE_HEADER_KEY)
                                || string.IsNullOrWhiteSpace(response.Headers[SIGNATURE_HEADER_KEY]))
                            {
                                Diagnostic.TraceError(TraceCategory.OSS, "Package signature missing from server response. Package '" + packageSecurityInfo.PackageAssignment.PackageName + "' will not be saved.");
                                return false;
                            }

                            // The signature is checked over the decrypted bytes, not the encrypted
                            // payload.
                            if (!ValidateRsaSha256Signature(packageFinalContent.ToArray(), packageSecurityInfo.SignatureKey, response.Headers[SIGNATURE_HEADER_KEY]))
                            {
                                Diagnostic.TraceError(TraceCategory.OSS, "Package signature found, but verification failed. Package '" + packageSecurityInfo.PackageAssignment.PackageName + "' will not be saved.");
                                return false;
                            }

                            break;

                        default:
                            throw new NotSupportedException($"Package '{packageSecurityInfo.PackageAssignment.PackageName}' Signature type '{packageSecurityInfo.PackageAssignment.PackageVersionSignedStatus}' is not supported.");
                    }
                }

                // save content to disk
                packageFinalContent.SaveStreamToFile(fileLocation);
                return true;
            }
            catch (Exception exception)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Could not write package download server response to disk at '" + fileLocation + "'.");
                Diagnostic.PublishException(exception);
                return false;
            }
            finally
            {
                // For unencrypted packages this also disposes the raw response stream.
                packageFinalContent?.Dispose();
            }
        }

        /// <summary>
        /// Decrypts with AES in ECB mode and PKCS7 padding using the base64-decoded key. The result
        /// stream is left open when the CryptoStream is disposed and is rewound to position 0, so
        /// the caller reads it from its first byte and owns its disposal. The key bytes are zeroed
        /// in finally even if decryption throws.
        /// </summary>
        private MemoryStream DecryptDataAesEcb(byte[] encryptedData, IPackageSecurityInfo packageSecurityInfo)
        {
            var decryptionKeyBase64Data = Convert.FromBase64String(packageSecurityInfo.DecryptionKey);

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.KeySize = 128;
                    aes.Key = decryptionKeyBase64Data;

                    using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    {
                        // Create memory stream
                        var memoryStreamResult = new MemoryStream();

                        // Create Aes decryption stream
                        using (var cryptoStream = new CryptoStream(memoryStreamResult, decryptor, CryptoStreamMode.Write, true))
                        {
                            cryptoStream.Write(encryptedData, 0, encryptedData.Length);
                            // Processes the last block and strips the padding; invalid padding can
                            // make this throw.
                            cryptoStream.FlushFinalBlock();
                            memoryStreamResult.Position = 0;
                        }

                        return memoryStreamResult;
                    }
                }
            }
            finally
            {
                Array.Clear(decryptionKeyBase64Data, 0, decryptionKeyBase64Data.Length);
            }
        }

        /// <summary>
        /// Decrypts AES-GCM with the base64 key, the base64 nonce from the response header and a
        /// 128-bit authentication tag. DoFinal checks the tag and throws if ciphertext or tag do
        /// not match, which the caller turns into a false result. Key and nonce bytes are zeroed
        /// afterwards.
        /// </summary>
        private MemoryStream DecryptDataAesGcm(byte[] encryptedData, IPackageSecurityInfo packageSecurityInfo, string initVector)
        {
            var decryptionKeyBase64Data = Convert.FromBase64String(packageSecurityInfo.DecryptionKey);
            var initVectorBase64Data = Convert.FromBase64String(initVector);

            try
            {
                var cipher = CipherUtilities.GetCipher("AES/GCM/NoPadding");
                cipher.Init(false, new AeadParameters(
                    new KeyParameter(decryptionKeyBase64Data),
                    128,
                    initVectorBase64Data)
                );
                var decryptedBytes = cipher.DoFinal(encryptedData);
                cipher.Reset();

                return new MemoryStream(decryptedBytes);
            }
            finally
            {
                Array.Clear(decryptionKeyBase64Data, 0, decryptionKeyBase64Data.Length);
                Array.Clear(initVectorBase64Data, 0, initVectorBase64Data.Length);
            }
        }

        /// <summary>
        /// Verifies a base64 SHA256withRSA signature against a public key supplied as the bare
        /// base64 body of a PEM block. The header and footer are added here before parsing.
        /// </summary>
        private bool ValidateRsaSha256Signature(byte[] dataForSignAsBytes, string signatureKey, string signature)
        {
            // The signature key is wrapped in PEM format
            var signatureKeyPem = $"-----BEGIN PUBLIC KEY-----\n{signatureKey}\n-----END PUBLIC KEY-----";

            RsaKeyParameters publicKey;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(signatureKeyPem)))
            using (var reader = new StreamReader(stream))
            {
                var pemReader = new PemReader(reader);
                // The cast yields null when the PEM holds something other than an RSA public key.
                publicKey = pemReader.ReadObject() as RsaKeyParameters;
            }

            // Base64 decode to get the binary signature
            var signatureAsByte = Convert.FromBase64String(signature);

            // Initialize the signer for verification
            var signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(false, publicKey);

            // Update the signer with the data
            signer.BlockUpdate(dataForSignAsBytes, 0, dataForSignAsBytes.Length);

            // Verify the signature
            return signer.VerifySignature(signatureAsByte);
        }

        /// <summary>
        /// True only for an existing read-only file. A missing file, or an error reading its
        /// attributes, returns false and lets the download go ahead.
        /// </summary>
        private bool ValidateIfFileReadOnly(string fileLocation)
        {
            try
            {
                if (File.Exists(fileLocation))
                {
                    var fileInfo = new FileInfo(fileLocation);
                    return fileInfo.IsReadOnly;
                }
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Error while reading the file information for '" + fileLocation + "'.");
                Diagnostic.PublishException(ex);
            }
            return false;
        }

        /// <summary>
        /// Reads the whole response body as text; disposing the reader also disposes the response
        /// stream.
        /// </summary>
        private string ReadResponseContent(IHttpWebResponse response)
        {
            using (var reader = new StreamReader(response.Content))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Stores each file's ETag as plain text in a sibling file named by appending .etag to the
        /// file path.
        /// </summary>
        public static class Cache
        {
            private const string SERVER_CACHE_EXTENSION = ".etag";

            public static void SaveCache(string fileLocation, CustomHeaders responseHeaders)
            {
                // Looks up the ETag by the header name taken from HttpResponseHeader.ETag.
                var cachedFileValue = responseHeaders[HttpResponseHeader.ETag.ToString()];
                // Save the cached file
                var cachedFileInfo = new FileInfo(GetCacheFileLocation(fileLocation));
                // A write failure is only logged, so the caller still reports success and any
                // earlier .etag file stays in place.
                try
                {
                    File.WriteAllText(cachedFileInfo.FullName, cachedFileValue);
                }
                catch (Exception e)
                {
                    Diagnostic.TraceError(TraceCategory.OSS, "Error while writing '" + cachedFileInfo.FullName + "' out to disk.");
                    Diagnostic.PublishException(e);
                }
            }

            public static string GetCacheFileLocation(string fileLocation)
            {
                return fileLocation + SERVER_CACHE_EXTENSION;
            }
        }
    }
}
