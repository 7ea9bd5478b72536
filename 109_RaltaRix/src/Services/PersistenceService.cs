using System;
using VeracodeAttributes;
using System.IO;
using RaltaRix.Services;
using Torrovio.RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using System.Net.Http;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Configuration;
using Torrovio.Exceptions;


namespace RaltaRix.Services
{
	/// <summary>
	/// Defines a basic file I/O service that transparently supports
	/// file-system and http protocolls.
	/// </summary>
	[Service(typeof (IPersistenceService), ServiceType.Programmatic,
		SupportedContainers.Development | SupportedContainers.StandAloneDesign)]
	public class PersistenceService : IPersistenceService
	{
		#region Protected Internal Instance methods

		/// <summary>
		/// Internal method for determining IF the path points to a file-based resource.
		/// </summary>
		/// <param name="path">string. The location of the resource.</param>
		/// <returns>true or false</returns>
		/// <remarks>Currently this method only looks for the http prefix but it
		/// could be made to look for each individual resource Uri prefix (pack, file, mailto, etc)
		/// and based on that setting the return value.  Anything not explicitly understood can simply
		/// be set to return false by default.
		/// </remarks>
		private bool IsFileBasedPath(string path)
		{
			// Anything that does not start with http counts as a file path, including other URI
			// schemes.
			if (IsHttpBasedPath(path))
				return false;
			return true;
		}

		/// <summary>
		/// Determines if the supplied path is http-based.
		/// </summary>
		/// <param name="path">string.  The location of the file.</param>
		/// <returns>true or false</returns>
		private bool IsHttpBasedPath(string path)
		{
			const string http = "http";
			// A case-insensitive test on the first four characters, so https matches too. A null
			// path throws NullReferenceException.
			if ((path.Length >= http.Length) && String.Compare(http, path.Substring(0, http.Length), true) == 0)
				return true;
			return false;
		}

		/// <summary>
		/// Return the normalized path for http resource
		/// </summary>
		/// <param name="path">string</param>
		/// <returns>string</returns>
		private string GetHttpPath(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			return path.Replace(@"\", @"/"); //IMPORTANT:  Must not be fully qualified path since fails in XmlDocument cases!
		}

		#endregion

		#region Protected Internal Instance methods - GetWebResponseString

		/// <summary>
		/// Private helper class for getting the response string from a web-based location.
		/// </summary>
		/// <param name="path">string.  The location of the resource.</param>
		/// <returns>string</returns>
		private string GetWebResponseString(string path)
		{
			// Sends the current user's Windows credentials. The body is returned for any status
			// code. Transport failures surface from .Result as AggregateException.
			HttpClientHandler handler = new HttpClientHandler()
			{
				UseDefaultCredentials = true
			};

			var client = new HttpClient(handler);
			var resp = client.GetAsync(path).Result;

			return resp.Content.ReadAsStringAsync().Result;
		}

		private Stream GetWebResponseStream(string path)
		{
			const int HTTP_BUFFER_SIZE = 4096;
			const int rHTTP_BUFFER_SIZE = 4096;

			HttpClientHandler handler = new HttpClientHandler()
			{
				UseDefaultCredentials = true
			};

			var client = new HttpClient(handler);
			var resp = client.GetAsync(path).Result;

			// The body is copied into a MemoryStream and rewound, so the caller gets a seekable
			// stream that outlives the response stream disposed here. The caller owns the returned
			// stream.
			using (Stream rs = resp.Content.ReadAsStreamAsync().Result)
			{
				MemoryStream stream = new MemoryStream(HTTP_BUFFER_SIZE);
				byte[] buffer = new byte[rHTTP_BUFFER_SIZE];

				// Fill the buffer from the stream
				int length;
				while ((length = rs.Read(buffer, 0, buffer.Length)) != 0)
				{
					// Write from the buffer to the output stream
					stream.Write(buffer, 0, length);
				}
				stream.Position = 0;
				return stream;
			}
		}

		#endregion

		#region Protected Internal Instance methods - Read[File]XmlDocument

		/// <summary>
		/// Reads a file-based xml document using the IXPathNavigable return object for faster performance
		/// when not requiring write-fidelity.
		/// </summary>
		/// <param name="path">string.  The location of the xml file.</param>
		/// <param name="doc">XPathDocument. The document output param.</param>
		[VcAdded]
		private void ReadFileXmlDocument(string path, out XPathDocument doc)
		{
			doc = XmlHelper.LoadXPathDocumentFromFilePre452(path);
		}

		/// <summary>
		/// Reads a file-based xml document using the full xml dom document for
		/// feautred dom rich reading.
		/// </summary>
		/// <param name="path">string.  The location of the xml file.</param>
		/// <param name="doc">XmlDocument.  The xml document output param.</param>
		[VcAdded]
		private void ReadFileXmlDocument(string path, out XmlDocument doc)
		{
			// A null XmlResolver stops external DTDs and entities from being fetched during Load.
			doc = new XmlDocument {XmlResolver = null};
			doc.Load(path);
		}

		/// <summary>
		/// Reads a web-based xml document using the IXPathNavigable return object for faster performance
		/// when not requiring write-fidelity.
		/// </summary>
		/// <param name="path">string.  The location of the xml file.</param>
		/// <param name="doc">XPathDocument. The document output param.</param>
		[VcAdded]
		private void ReadHttpXmlDocument(string path, out XPathDocument doc)
		{
			string response = GetWebResponseString(path); //Make sure there's a response
			doc = XmlHelper.LoadXPathDocumentFromFilePre452(path);
		}

		/// <summary>
		/// Reads a web-based xml document using the full xml dom document for
		/// feautred dom rich reading.
		/// </summary>
		/// <param name="path">string.  The location of the xml file.</param>
		/// <param name="doc">XmlDocument.  The xml document output param.</param>
		[VcAdded]
		private void ReadHttpXmlDocument(string path, out XmlDocument doc)
		{
			string response = GetWebResponseString(path);
			doc = new XmlDocument {XmlResolver = null};
			// A malformed body throws XmlException, which ReadXmlDocumentEx does not catch.
			doc.LoadXml(response);
		}


		#endregion

		#region Protected Internal Instance methods - Read/Write[File]Stream

		/// <summary>
		/// Reads the file using the ReadFile method transparently, returning a forward seek stream
		/// for the document found at the path.
		/// </summary>
		/// <param name="path">string.  The location of the file.</param>
		/// <param name="stream">Stream.  The stream containing the file contents.</param>
		[VcAdded]
		public void ReadFileStream(string path, out Stream stream)
		{
			// An empty or rejected name yields a null stream rather than an exception. The caller
			// owns any opened stream.
			string securePath = SecurityUtils.GetSecureFileName(path, true);
			if (!String.IsNullOrEmpty(securePath))
			{
				stream = File.OpenRead(securePath);
			}
			else
			{
				stream = null;
			}
		}

		/// <summary>
		/// Reads the file using the ReadFile method transparently, returning a forward seek stream
		/// for the document found at the path.
		/// </summary>
		/// <param name="path">string.  The location of the file.</param>
		/// <param name="stream">Stream.  The stream containing the file contents.</param>
		[VcAdded]
		public void ReadHttpStream(string path, out Stream stream)
		{
			stream = GetWebResponseStream(path);
		}

		/// <summary>
		/// Writes the supplied stream contents to the path transparently using the WriteFile
		/// method.  Only creates a directory structure of the path if it does not already exist.
		/// </summary>
		/// <param name="path">string.  The location to write the file.</param>
		/// <param name="stream">Stream.  The contents of the file to write.</param>
		/// <remarks>Overwrites file if already exists in destination path.</remarks>
		[VcAdded]
		public void WriteFileStream(string path, Stream stream)
		{
			// Creates missing parent folders. A bare file name is written to the current
			// directory.
			string directoryName = Path.GetDirectoryName(path);
			if (!String.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
				Directory.CreateDirectory(directoryName);

			const int FILE_BUFFER_SIZE = 32768;
			// FileMode.Create truncates an existing file. FileShare.None keeps other readers and
			// writers out until the copy ends.
			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			{
				byte[] buffer = new byte[FILE_BUFFER_SIZE];

				// The source is rewound first, so it must be seekable and is always written whole.
				stream.Position = 0;

				// Fill the buffer from the stream
				int length;
				while ((length = stream.Read(buffer, 0, buffer.Length)) != 0)
				{
					// Write from the buffer to the output stream
                    fs.Write(buffer, 0, length);

                }
			}
		}
		#endregion

		#region Public Instance methods

		/// <summary>
		/// Determines the type of persistence mechanism based on the supplied type and
		/// internally dispatches the handler.
		/// </summary>
		/// <param name="path">string. The location of the file.</param>
		/// <param name="doc">XmlDocument.  The output xml document param.</param>
		bool IPersistenceService.ReadXmlDocumentEx(bool handleErrors, string path, out XmlDocument doc)
		{
			// Only IOException is handled. XmlException, web failures and other errors always
			// propagate.
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			try
			{

				if (IsHttpBasedPath(path))
				{

					ReadHttpXmlDocument(path, out doc);
				}
				else
				{
					ReadFileXmlDocument(path, out doc);
				}
			}
			catch (IOException exc)
			{
				// With handleErrors, the error is traced, published and shown through
				// IExtendedUIService when one is available, and false is returned with doc set to
				// null. Otherwise the exception is rethrown with its original stack.
				if (handleErrors)
				{
					Diagnostic.TraceError(TraceCategory.SERVICE,
						"PersistenceService.ReadXmlDocumentEx:  IO Exception: " + exc.Message);
					Diagnostic.PublishException(exc);

					// Display error message to user
					if (mServiceProvider != null)
					{
						RaltaRix.Services.IExtendedUIService serviceUI =
							mServiceProvider.GetService(typeof (RaltaRix.Services.IExtendedUIService)) as
							RaltaRix.Services.IExtendedUIService;

						if (serviceUI != null)
						{
							Exception displayException =
								new Exception(String.Format(FILE_READ_IO_ERROR_MESSAGE, path),
									exc);
							serviceUI.ShowException(displayException, FILE_READ_ERROR_CAPTION);
						}
					}

					// since this function returns bool
					doc = null;
					return false;
				}
			    throw;
			}

			return true;
		}

		/// <summary>
		/// Read xml document
		/// </summary>
		/// <param name="path">string</param>
		/// <param name="doc">XmlDocument</param>
		/// <returns>bool</returns>
		void IPersistenceService.ReadXmlDocument(string path,out XPathDocument doc)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			// http and https paths are fetched over the web; everything else is read from disk.
			if (IsHttpBasedPath(path))
			{
				ReadHttpXmlDocument(path,out doc);
				return;
			}
			ReadFileXmlDocument(path, out doc);
		}

        bool IPersistenceService.WriteXmlDocumentEx(bool handleErrors, string path, XmlDocument doc)
        {
	        // Goes through the interface to reach the explicit implementation. An IOException is
	        // traced once inside WriteXmlDocument and again here.
	        try
	        {
		        ((IPersistenceService) this).WriteXmlDocument(path, doc);
	        }
	        catch (IOException exc)
	        {
		        if (handleErrors)
		        {
			        Diagnostic.TraceError(TraceCategory.SERVICE,
				        "PersistenceService.WriteXmlDocument:  IO Exception: " + exc.Message);
			        Diagnostic.PublishException(exc);

			        // Display error message to user
			        if (mServiceProvider != null)
			        {
				        RaltaRix.Services.IExtendedUIService serviceUI =
					        mServiceProvider.GetService(typeof (RaltaRix.Services.IExtendedUIService)) as
					        RaltaRix.Services.IExtendedUIService;
				        if (serviceUI != null)
				        {
					        Exception displayException =
						        new Exception(String.Format(FILE_WRITE_IO_ERROR_MESSAGE, path),
							        exc);
					        serviceUI.ShowException(displayException, FILE_WRITE_ERROR_CAPTION);
				        }
			        }

			        return false;
		        }
		        throw;
            }

	        return true;
        }

		/// <summary>
		/// Write xml document
		/// </summary>
		/// <param name="path">string</param>
		/// <param name="doc">XmlDocument</param>
		/// <returns>bool</returns>
		void IPersistenceService.WriteXmlDocument(string path, XmlDocument doc)
		{
			if (string.IsNullOrEmpty(path))
				throw new System.ArgumentNullException("path");

			if (doc == null)
				throw new System.ArgumentNullException("doc");

			// zero out the attributes
			if (IsFileBasedPath(path) && File.Exists(path))
				File.SetAttributes(path, FileAttributes.Normal);

			// A document without a root element would otherwise be written
			// as a zero byte file.
			if (doc.DocumentElement == null)
			{
				throw new XmlException("Document root node is not set.");
			}

			try
			{
				// Output is indented only when whitespace is not preserved; otherwise the
				// document's own whitespace nodes set the layout.
				using (ShortEndTagXmlTextWriter writer = new ShortEndTagXmlTextWriter(path))
				{
					// check if write with whitepspaces
					if (!doc.PreserveWhitespace)
						writer.Formatting = Formatting.Indented;

					// write
					doc.WriteTo(writer);
				}
			}
			catch (Exception exc)
			{
				Diagnostic.TraceError(TraceCategory.SERVICE,
					"PersistenceService.WriteXmlDocument:  Exception: " + exc.Message);
				Diagnostic.PublishException(exc);
				throw;
			}
		}

		/// <summary>
		/// Reads the file document at the path into the stream.
		/// </summary>
		/// <param name="path">string.  The location of the file.</param>
		/// <param name="stream">Stream. The located document.</param>
		void IPersistenceService.ReadFile(string path, out Stream stream)
		{
			// Follows the same http prefix rule as the XML reads.
			if (IsHttpBasedPath(path))
			{
				ReadHttpStream(path,out stream);
				return;
			}
			ReadFileStream(path,out stream);
		}

		/// <summary>
		/// Writes the supplied stream contends to the destination path.
		/// </summary>
		/// <param name="path">string. The location to write to.</param>
		/// <param name="stream">Stream.  The document data.</param>
		void IPersistenceService.WriteFile(string path, Stream stream)
		{
			// Writing only supports file paths; http targets throw NotSupportedException.
			if (IsFileBasedPath(path))
			{
				WriteFileStream(path, stream);
				return;
			}
			throw new NotSupportedException();
		}
        bool IPersistenceService.IsValidXml(string path)
        {
            return XmlHelper.IsValidXmlFile(path);
            
        }
		#endregion

		#region Ctor

		public PersistenceService()
			: this(null)
		{
		}
		/// <summary>
		/// serviceProvider may be null, in which case errors are only traced and no dialog is
		/// shown.
		/// </summary>
		public PersistenceService(System.IServiceProvider serviceProvider)
		{
			this.mServiceProvider = serviceProvider;
		}

		#endregion

		#region Private members

		// Exception message
		const string FILE_WRITE_ERROR_CAPTION = "Error saving RaltaRix file";
		const string FILE_WRITE_IO_ERROR_MESSAGE =
			"Error saving file '{0}'. Please free up disk space and try to save the file again.";
		const string FILE_READ_ERROR_CAPTION = "Error reading RaltaRix file";
		const string FILE_READ_IO_ERROR_MESSAGE =
			"Error reading file '{0}'. Please free up disk space and try to save the file again.";

		System.IServiceProvider mServiceProvider;

		#endregion
	}
}
