using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Torrovio.Core.Extensions;

namespace Torrovio.Core.ComponentServices
{
    public interface IDesignComponentHelperService
    {
        global::RaltaRix.Design.ComponentIdentity GetFileComponentId(string uri);
        bool TryParseFileComponentId(string designComponentXml, out global::RaltaRix.Design.ComponentIdentity id, out string errorMessage);
        void UpdateDesignComponentName(string uri, string name);
        void UpdateDesignComponentIsExternal(string uri, bool value);
        void UpdateMethodParamValue(string uri, string instanceUniqueId, string methodName, string paramName, string oldValue, string newValue);
        bool AddDependencies(string uri, IEnumerable<global::RaltaRix.DesignComponentDependency> dependencies);
        bool RemoveDependencies(string uri, IEnumerable<global::RaltaRix.DesignComponentDependency> dependencies);
        string GetDesignComponentValues(string fileName, string propertyName);
        IEnumerable<global::RaltaRix.Design.ComponentIdentity> GetComponentIds(global::RaltaRix.Design.ComponentIdentity designCompId, string designCompFile);
        IEnumerable<string> GetDesignComponentPropertyValues(string uri, string propertyName);
        string GetDesignComponentTypeName(global::RaltaRix.Design.ComponentIdentity designComponentId);
        string GetDesignComponentFullTypeName(global::RaltaRix.Design.ComponentIdentity designComponentId);
        Type GetDesignComponentType(global::RaltaRix.Design.ComponentIdentity designComponentId, bool throwOnError = true);
        Version GetDesignComponentVersion(string uri);
        void UpdateDesignComponentVersion(string uri, Version version);
        int GetNodeCount(string uri, string nodeName);
        string GetDesignComponentInfoPropertyValue(string uri, string propertyName);
    }
}
