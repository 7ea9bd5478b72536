/*
 * Decides whether a string is a web URL or a bare domain, and if so returns the main domain label
 * and a display form of the address. Absolute http or https URIs are read with Uri. Input that Uri
 * rejects is matched against a domain regex instead. Both paths reduce the host to its registrable
 * label with the multi-part TLD table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services
{
  [Service(typeof(IUrlHelper))]
  public class UrlHelper : IUrlHelper
  {
    /// <summary>
    /// domainName and fullDomain are null whenever the method returns false. Absolute URIs with any
    /// other scheme, such as ftp or file, return false without trying the regex.
    /// </summary>
    public bool IsUrl(string input, out string domainName, out string fullDomain)
    {
      // Null or empty input throws ArgumentNullException rather than returning false.
      if (string.IsNullOrEmpty(input))
      {
        throw new ArgumentNullException(nameof(input));
      }

      domainName = null;
      fullDomain = null;

      try
      {
        // Try to parse as URI
        var uri = new Uri(input);
        // The scheme comparison is exact, which holds because Uri stores schemes in lowercase.
        if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
        {
          var host = uri.Host;

          // If it's an IP address, return the address itself
          if (Uri.CheckHostName(host) == UriHostNameType.IPv4 ||
              Uri.CheckHostName(host) == UriHostNameType.IPv6)
          {
            // An IP host is returned as it is, because splitting on dots would turn an IPv4
            // address into one of its numbers.
            domainName = host;
          }
          else
          {
            // Extract the main domain name from the host
            domainName = ExtractDomainName(host);
          }

          // Full domain is scheme + host + port (if non-standard)
          fullDomain = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped);
          return true;
        }
      }
      catch (UriFormatException)
      {
        // Not a valid URI with scheme, continue checking for domain patterns
        // Check if it matches a domain pattern with optional subdomain, TLD, optional port, and optional path
        var domainPattern = @"^(https?:\/\/)?([^\s.@]+\.)*([^\s.@]+)(\.(?!(exe|bat|cmd)$)[a-zA-Z]{2,}(?:\.[a-zA-Z]{2,})?)(:\d+)?(\/[^\s]*)?$";
        var regex = new Regex(domainPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        var match = regex.Match(input);

        if (match.Success)
        {
          // Reject if it looks like an email address
          if (input.Contains('@'))
          {
            // The labels can't contain '@', but the path can, so any '@' anywhere rejects the
            // input.
            return false;
          }

          var subdomain = string.Concat(match.Groups[2].Captures.Cast<Capture>().Select(c => c.Value));
          var domain = match.Groups[3].Value;
          var tld = match.Groups[4].Value;
          // Group 7 is the optional path. The port, group 6, is deliberately left out of both
          // outputs.
          var path = match.Groups[7].Success ? match.Groups[7].Value : string.Empty;

          // Full domain is subdomain + domain + TLD (excluding port for display purposes)
          var fullDomainWithoutPort = subdomain + domain + tld;
          
          // Use the helper to extract the main domain (second-level domain)
          domainName = ExtractDomainName(fullDomainWithoutPort);

          // Full domain is returned together with the path, without adding a scheme
          var matchedValue = fullDomainWithoutPort + path;
          // No scheme is added here, so for "example.com/docs" fullDomain is "example.com/docs",
          // unlike the absolute-URI branch.
          fullDomain = matchedValue;
          return true;
        }
      }

      // Reached for an absolute URI that isn't http or https, and for scheme-less input that
      // doesn't match the pattern or that contains '@'.
      return false;
    }

    /// <summary>
    /// Suffixes that take two labels; the lookup ignores case.
    /// </summary>
    private static readonly HashSet<string> MULTI_PART_TLDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "co.uk", "com.au", "co.za", "co.jp", "co.kr", "co.in", "co.nz", "co.il", "co.th", "co.id",
      "com.br", "com.ar", "com.mx", "com.co", "com.pe", "com.ve", "com.ec", "com.uy", "com.py",
      "com.my", "com.sg", "com.ph", "com.vn", "com.tw", "com.hk", "com.pk", "com.bd", "com.lk",
      "com.ng", "com.eg", "com.ma", "com.tn", "com.dz", "com.ly", "com.sd", "com.et", "com.ke", "com.gh",
      "com.ug", "com.tz", "com.mw", "com.zm", "com.zw", "com.bw", "com.na", "com.sz",
      "com.mv", "com.bt", "com.np", "com.af", "com.kh", "com.la", "com.mm", "com.mn", "com.kz",
      "gov.uk", "ac.uk", "edu.au", "gov.au", "org.uk", "net.uk", "sch.uk", "nhs.uk", "police.uk",
      "gov.in", "ac.in", "co.in", "net.in", "org.in", "nic.in", "res.in", "mil.in",
      "gov.za", "ac.za", "org.za", "net.za", "web.za", "alt.za", "nom.za",
      "edu.sg", "gov.sg", "org.sg", "net.sg", "per.sg",
      "gov.my", "edu.my", "org.my", "net.my", "mil.my",
      "ne.jp", "or.jp", "gr.jp", "ed.jp", "go.jp", "lg.jp", "ac.jp", "ad.jp",
      "com.de", "org.de", "net.de", "edu.de", "gov.de", "mil.de",
      "com.fr", "org.fr", "net.fr", "edu.fr", "gov.fr", "mil.fr",
      "com.es", "org.es", "net.es", "edu.es", "gov.es", "mil.es",
      "com.it", "org.it", "net.it", "edu.it", "gov.it", "mil.it",
      "com.ru", "org.ru", "net.ru", "edu.ru", "gov.ru", "mil.ru", "pp.ru",
      "com.pl", "org.pl", "net.pl", "edu.pl", "gov.pl", "mil.pl", "waw.pl", "krakow.pl",
      "com.cn", "org.cn", "net.cn", "edu.cn", "gov.cn", "mil.cn", "ac.cn", "ah.cn",
      "eu.com", "us.com", "uk.com", "de.com", "se.com", "hu.com", "no.com", "qc.com", "za.com",
    };

    private string ExtractDomainName(string host)
    {
      if (string.IsNullOrEmpty(host))
      {
        return host;
      }

      var labels = host.Split('.');

      // If there's only one label, return it as-is
      if (labels.Length < 2)
      {
        return host;
      }

      // If there are 3+ labels, check if the last two form a known TLD
      if (labels.Length >= 3)
      {
        // Check if last two labels form a known multi-part TLD
        var lastTwo = $"{labels[labels.Length - 2]}.{labels[labels.Length - 1]}";
        // The multi-part check needs three or more labels, so a host that is exactly "co.uk" falls
        // through and returns "co".
        if (MULTI_PART_TLDS.Contains(lastTwo) && labels.Length >= 3)
        {
          // Return the third-to-last label (second-level domain)
          return labels[labels.Length - 3];
        }
      }

      // Default: return second-to-last label (standard TLD assumption)
      return labels[labels.Length - 2];
    }
  }
}
