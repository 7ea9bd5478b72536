/*
 * Carries the lookup mode and the extra inputs that the credential stores use to pick and build a
 * credential.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.Net.Http;
using System.Net.NetworkInformation;

using System.Security;
using System.Security.Cryptography;

using Newtonsoft.Json;

namespace RaltaRix.Security
{
    public class CredentialParameter
    {
        /// <summary>
        /// Keys compare case-insensitively, so workgroup and robotindex find the Workgroup and
        /// RobotIndex entries.
        /// </summary>
        private readonly Dictionary<string, string> mExtraData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> ExtraData { get { return mExtraData; } }

        public CredentialParameterType ParameterType { get; private set; }

        public string Value { get; private set; }

        public string UniqueId { get; private set; }

        public string Args { get; private set; }

        /// <summary>
        /// Optional values default to empty strings, not null, so Args is attached to backend
        /// requests unless null is passed explicitly.
        /// </summary>
        public CredentialParameter(CredentialParameterType parameterType, string value = "", string uniqueId = "", string args = "")
        {
            ParameterType = parameterType;
            Value = value;
            UniqueId = uniqueId;
            Args = args;
        }
    }
}
