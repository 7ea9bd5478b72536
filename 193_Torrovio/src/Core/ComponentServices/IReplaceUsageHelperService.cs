using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.ComponentServices
{
    public interface IReplaceUsageHelperService
    {
        IDictionary<ComponentIdentity, bool> Replace(string uri, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId, IEnumerable<ComponentIdentity> connectableHostIds);
    }
}
