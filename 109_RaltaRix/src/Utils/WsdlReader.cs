/*
 * Returns WSDL text from whatever source the string names: an http address fetched through the
 * caller's prepared WebRequest, an existing local file, or otherwise the string itself, taken as
 * WSDL already. During the web request, the process-wide certificate callback is swapped for one
 * that accepts only error-free certificates. The previous callback is put back even if the request
 * throws.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace RaltaRix.Utils
{
  /// <summary>
  /// Helper class to extract and retrieve WSDL from an assembly
  /// </summary>
  public class WsdlReader
  {
    #region Constructor
    //- constructor is private, class is static
    private WsdlReader()
    {

    }

    #endregion
    #region Public Methods

    public static string GetWsdl(string source, WebRequest webRequest)
    {
      if (string.IsNullOrEmpty(source))
      {
        return source;
      }

      // Any string starting with http, in any case, goes to the network, but only webRequest is
      // used for the fetch, so it must already target that address.
      if (source.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
      {
        return GetWsdlFromUri(webRequest);
      }

      // Strings over 260 characters, such as inline WSDL, skip the file lookup.
      if (source.Length <= 260 && File.Exists(source))
      {
        return GetWsdlFromFile(source);
      }

      return source;
    }

    #endregion
    #region Private Methods

    ///<exception cref="ArgumentNullException">Thrown when webRequest is null.</exception>
    private static string GetWsdlFromUri(WebRequest webRequest)
    {
      if (webRequest == null)
      {
        throw new ArgumentNullException(nameof(webRequest));
      }

      WebResponse webResponse;

      RemoteCertificateValidationCallback old =  ServicePointManager.ServerCertificateValidationCallback;
      ServicePointManager.ServerCertificateValidationCallback =
        new RemoteCertificateValidationCallback(ValidateServerCertificate);

      try
      {
        webResponse = webRequest.GetResponse();
      }
      finally
      {
        ServicePointManager.ServerCertificateValidationCallback = old;



      }
      // get wsdl from response stream
      Stream stream = webResponse.GetResponseStream();

      string wsdl;
      using (StreamReader streamReader = new StreamReader(stream))
      {
        wsdl = streamReader.ReadToEnd();
      }

      return wsdl;
    }

    private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // Any policy error rejects the certificate.
      return sslPolicyErrors == SslPolicyErrors.None;
    }

    ///<exception cref="ArgumentNullException">Thrown when fileName is null.</exception>
    private static string GetWsdlFromFile(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
      {
        throw new ArgumentNullException(nameof(fileName));
      }
      char[] wsdl;
      int count;
      using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
      {
        StreamReader streamReader = new StreamReader(stream);
        // The buffer is sized in bytes, which is never fewer than the decoded chars, so the count
        // from ReadBlock trims the unused tail.
        wsdl = new char[stream.Length];
        count = streamReader.ReadBlock(wsdl, 0, (int)stream.Length);
      }

      return new string(wsdl, 0, count);
    }

    #endregion

  }

}
