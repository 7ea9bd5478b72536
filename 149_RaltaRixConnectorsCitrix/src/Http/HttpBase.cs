/*
 * Builds raw HTTP/1.0 GET and POST requests as text, sends each over a new TCP connection, reads
 * until the client raises its exception, and parses the reply into a status code, header lines and
 * a body. HttpCommand keeps the host, port, added cookies and the path of the last GET. That path
 * becomes the Referer of the next GET, so the order of GET calls changes what is sent.
 * HttpCommandResponse splits the reply at the first blank line, and its Is properties are
 * substring tests on the whole reply text. Log events report each request and each parsed
 * response.
 */
using System;
using System.Collections;
using System.Text;

namespace RaltaRix.Connectors.Citrix.Http
{
	public class HttpBase
	{
		// Logging
		public delegate void LogEventDelegate(string logText);
		public event LogEventDelegate Log;
		/// <summary>
		/// Log is raised only when a handler is attached; with none, the text is dropped.
		/// </summary>
		protected void FireLogEvent(string logText)
		{
			if(Log != null)
				Log(logText);
		}
	}

	/// <summary>
	/// Sender object carrying HTTP commands to a webserver, and receiving responses.
	/// </summary>
	public class HttpCommand : HttpBase
	{
		private Hashtable mCookies;
		private string mHost;
		private int mPort;
		/// <summary>
		/// BuildGet reads this for the Referer header and then overwrites it, while POSTs leave it
		/// unchanged.
		/// </summary>
		private string mLastUrl;

		public HttpCommand(string host, int port)
		{
			mHost = host;
			mPort = port;
			mCookies = new Hashtable();
		}

		/// <summary>
		/// Adding the same name again replaces the earlier value, and every later request carries
		/// these cookies after the fixed ones.
		/// </summary>
		public void AddCookie(string name, string value)
		{
			mCookies[name] = value;
		}

		public HttpCommandResponse Send(HttpCommandCode command, string url)
		{
			return Send(command, url, String.Empty);
		}

		/// <summary>
		/// Each call opens its own connection and closes it after reading. Any command other than
		/// Get is sent as a POST, and message becomes the request body.
		/// </summary>
		public HttpCommandResponse Send(HttpCommandCode command, string url, string message)
		{
			Tcp.TcpOpClient socket = Tcp.TcpOpClient.Connect(mHost, mPort);
			
			if(command == HttpCommandCode.Get)
				SendGet(socket, url, mHost, message);
			else
				SendPost(socket, url, mHost, message);

			HttpCommandResponse response = Receive(socket);

			socket.Close();
			return response;
		}

		/// <summary>
		/// The buffer grows by copying, so reads of 2048 and then 500 bytes give a 2548-byte array.
		/// The loop ends only when ReadUnknown throws TcpOpClientException, which is treated as the
		/// end of the reply, while other exceptions propagate. When nothing is read, the empty
		/// string parses to no headers and leaves ResponseCode at its default.
		/// </summary>
		private HttpCommandResponse Receive(Tcp.TcpOpClient socket)
		{
			string recvData = String.Empty;

			byte[] arrData = new byte[2048];
			byte[] recData = null;
			int    iTotal	   = 0;

			while(true)
			{
				try
				{
					int    recd     = socket.ReadUnknown(arrData, 0, 2048);
					byte[] tmpBytes = new byte[iTotal + recd];

					if(iTotal > 0) 
						Array.Copy( recData, 0, tmpBytes, 0, iTotal );

					Array.Copy( arrData, 0, tmpBytes, iTotal, recd );

					recData = tmpBytes;
					iTotal += recd;
				}
				catch(Tcp.TcpOpClientException)
				{
					break;
				}
			}				

			if(iTotal > 0)
				recvData = Encoding.ASCII.GetString(recData, 0, iTotal);  

			HttpCommandResponse response = new HttpCommandResponse(recvData);
			FireLogEvent(String.Format("Got HTTP message of type {0}", response.ResponseCode));			
			return response;
		}

		private string BuildGet(string resourceName, string host, string message)
		{
			string lastUrl = String.Empty;
			string cookies = "icaClientAvailable=true; icaIsPassThrough=3; icaScreenResolution=1680x1050";
			if(!String.IsNullOrEmpty(mLastUrl))
				lastUrl = "Referer: http://" +host + mLastUrl + "\r\n";

			foreach(string key in mCookies.Keys)
				cookies += "; " + key + "=" + (mCookies[key] as string);

			mLastUrl = resourceName;

			string msg = 
				String.Format("GET {0} HTTP/1.0\r\n", resourceName) +		// GET
				String.Format("Host: {0}\r\n", host) +						// HOST
				"User-Agent: Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8.1.3) Gecko/20070309 Firefox/2.0.0.3\r\n" +  // USER-AGENT
				lastUrl + 													// Last URL
				"Cookie: " + cookies + "\r\n";								// COOKIE

			// Content-Length is the character count of message, and the body follows the blank
			// line with a trailing CRLF that is not counted.
			if (message != string.Empty) 
			{
				msg += String.Format("Content-Length: {0}\r\n\r\n{1}\r\n", message.Length, message);
			}
			else
				msg += "\r\n";

			return msg;
		}

		/// <summary>
		/// Uses the same layout as BuildGet, plus a form Content-Type header and one extra fixed
		/// cookie, with no Referer header and mLastUrl left as it was.
		/// </summary>
		private string BuildPost(string resourceName, string host, string message)
		{
			string cookies = "Cookies_On=true; icaClientAvailable=true; icaIsPassThrough=3; icaScreenResolution=1680x1050";

			foreach(string key in mCookies.Keys)
				cookies += "; " + key + "=" + (mCookies[key] as string);

			string msg = 
				String.Format("POST {0} HTTP/1.0\r\n", resourceName) +		// POST
				String.Format("Host: {0}\r\n", host) +						// HOST
				"User-Agent: Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8.1.3) Gecko/20070309 Firefox/2.0.0.3\r\n" +	// USER-AGENT
				"Content-Type: application/x-www-form-urlencoded\r\n" +		// CONTENT-TYPE
				"Cookie: " + cookies + "\r\n";								// COOKIE

			if (message != string.Empty) 
			{
				msg += String.Format("Content-Length: {0}\r\n\r\n{1}\r\n", message.Length, message);
			}
			else
				msg += "\r\n";


			return msg;
		}

		private void SendGet(Tcp.TcpOpClient socket, string resourceName, string host, string message)
		{
			string msg = BuildGet(resourceName, host, message);
			FireLogEvent("Sending HTTP GET to web server:\n" + msg);
			socket.Send(msg, false);
		}

		private void SendPost(Tcp.TcpOpClient socket, string resourceName, string host, string message)
		{
			string msg = BuildPost(resourceName, host, message);
			// The logged text is rebuilt without the message, so the body never reaches the log
			// and the logged header has no Content-Length.
			FireLogEvent("Sending HTTP POST to web server:\n" + BuildPost(resourceName, host, String.Empty));
			socket.Send(msg, false);
		}
	}

	/// <summary>
	/// Response from the web server after sending a message.
	/// </summary>
	public class HttpCommandResponse
	{		
		private HttpCode  mResponseCode;
		private ArrayList mHeaders;
		private string    mMessage;
		private string	  mHttpStream;
		private string[]  mLines;

		public HttpCommandResponse(string httpStream)
		{
			mHttpStream = httpStream;
			ParseResponse();
		}

		#region Properties
		public HttpCode ResponseCode
		{
			get{ return mResponseCode; }
		}
		public ArrayList Headers
		{
			get{ return mHeaders; }
		}
		public string Message
		{
			get{ return mMessage; }
		}
		public string HttpStream
		{
			get{ return mHttpStream; }
		}
		/// <summary>
		/// Returns true only when the reply contains user-name, password and domain wording, each
		/// in one of the listed capitalizations, anywhere in its headers or body.
		/// </summary>
		public bool IsLogin
		{
			get
			{
				if(		(mHttpStream.IndexOf("User Name") >= 0 
					  || mHttpStream.IndexOf("User name") >= 0
					  || mHttpStream.IndexOf("user name") >= 0)
					  &&(mHttpStream.IndexOf("Password") >= 0 
					  || mHttpStream.IndexOf("password") >= 0)
					  &&(mHttpStream.IndexOf("Domain") >= 0
					  || mHttpStream.IndexOf("domain") >= 0))
					return true;
				else
					return false;
			}
		}
		/// <summary>
		/// Like the other Is properties, this is a plain substring test over the full reply, so a
		/// match anywhere counts.
		/// </summary>
		public bool IsClientDetect
		{
			get
			{
				if(mHttpStream.IndexOf("clientDetect") >= 0
					  || mHttpStream.IndexOf("ClientDetect") >= 0)
					return true;
				else
					return false;
			}
		}
		public bool IsApplicationsPage
		{
			get
			{
				if(mHttpStream.IndexOf("Applications") >= 0
				  || mHttpStream.IndexOf("applications") >= 0)
					return true;
				else
					return false;
			}
		}
		public bool IsFrameset
		{
			get
			{
				if(mHttpStream.IndexOf("frameset") >= 0
				  || mHttpStream.IndexOf("Frameset") >= 0)
					return true;
				else
					return false;
			}
		}
		#endregion

		/// <summary>
		/// Tags are compared case-insensitively, and the first matching header's value is returned,
		/// or null when none matches.
		/// </summary>
		public string GetHeaderByTag(string tag)
		{
			foreach(HttpHeaderLine line in mHeaders)
			{
				if(String.Compare(line.Tag, tag, true) == 0)
					return line.Value;
			}

			return null;
		}

		/// <summary>
		/// Each header with a matching tag is split at ';' and '&amp;', then each piece at '='. For
		/// example, a value of "A=1; path=/" searched for "path" gives "/". When the method returns
		/// false, value stays empty.
		/// </summary>
		public bool	GetValueForHeaderNVP(string tag, string name, out string value)
		{
			value = String.Empty;

			foreach(HttpHeaderLine line in mHeaders)
			{
				if(String.Compare(line.Tag, tag, true) == 0)
				{
					string[] nvps = line.Value.Split( new char[] { ';', '&' } );
					foreach(string nvp in nvps)
					{
						string[] parts = nvp.Split( new char[] { '=' } );

						if(String.Compare(parts[0].Trim(), name, true) == 0)
						{
							value = parts[1].Trim();
							return true;
						}
					}				
				}
			}

			return false;
		}

		/// <summary>
		/// Carriage returns are removed before splitting on newlines. A line starting with
		/// "HTTP/1." sets the code, and the first blank line ends the headers. Body lines are
		/// joined with their line breaks removed.
		/// </summary>
		private void ParseResponse()
		{
			bool doneHeaders = false;
			mMessage = String.Empty;
			mHeaders = new ArrayList();
			mLines = mHttpStream.Replace("\r", "").Split('\n');

			foreach(string line in mLines)			
			{
				if(!doneHeaders)
				{
					if(line.StartsWith("HTTP/1."))
						mResponseCode = GetHttpCode(line);
					else if(line.Trim() == String.Empty)
						doneHeaders = true;
					else
						mHeaders.Add(new HttpHeaderLine(line));			
				}
				else
					mMessage += line;
			}
		}
	
		/// <summary>
		/// The status line needs at least three space-separated parts, so "HTTP/1.1 302 Found"
		/// gives 302 cast to HttpCode. Fewer parts give Unknown, and a non-numeric second part
		/// makes int.Parse throw.
		/// </summary>
		private static HttpCode GetHttpCode(string response)
		{
			HttpCode code = HttpCode.Unknown;
			string[] sections = response.Split(' ');

			if(sections.Length >= 3)
				return (HttpCode)int.Parse(sections[1]);

			return code;
		}
	}

	/// <summary>
	/// Represents a simple name/value pair attached to the header of a command.
	/// </summary>
	public struct HttpHeaderLine
	{
		public string Tag;
		public string Value;

		public HttpHeaderLine(string lineText)
		{
			int pos = lineText.IndexOf(':');			
			Tag = lineText.Substring(0, pos).Trim();
			Value = lineText.Substring(pos + 1, lineText.Length - pos - 1).Trim();
		}
	}
}
