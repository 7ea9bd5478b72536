/*
 * Turns a recently used method, read from the inherited Member, into display text. DisplayName
 * uses the alias or method name and adds a parameter count unless IsUniqueName is set, so
 * overloads can be told apart. UniqueName builds a signature-like string from parameter types and
 * names. Both yield an empty string when Member is not a MethodInfo.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Torrovio.Core;
using RaltaRix.DynamicMembers;

namespace Torrovio.Automation.Design.Models
{
    public class RecentMethodItemModel : RecentMemberItemModel
    {
        /// <summary>
        /// Gets the method name like:
        /// SendKeysToControl (2 parameters)
        /// Also, if the methods has multiple overloads then it adds parameters count for disambiguation.
        /// </summary>
        public override string DisplayName => GetSimpleName(!IsUniqueName);

        public string UniqueName => GetUniqueName();

        public bool IsUniqueName { get; set; }

        private string GetSimpleName(bool showParamsCount)
        {
            MethodInfo methodInfo = Member as MethodInfo;
            if (methodInfo == null)
                return string.Empty;

            var parameterInfos = methodInfo.GetParameters();
            string name = string.IsNullOrWhiteSpace(AliasName) ? methodInfo.Name : AliasName;
            if (!showParamsCount)
                return name;

            // Zero parameters reads as "no", e.g. Click (no parameters); two give Click (2
            // parameters).
            string noOfParams = parameterInfos.Length == 0 ? "no" : parameterInfos.Length.ToString();
            return name + " (" + noOfParams + " parameters)";
        }

        private string GetUniqueName()
        {
            MethodInfo methodInfo = Member as MethodInfo;
            if (methodInfo == null)
                return string.Empty;

            var parameterInfos = methodInfo.GetParameters();
            var isExtensionMethod = methodInfo.IsDefined(typeof(ExtensionAttribute), false);

            // Aliases here come from DynamicMethodInfo, not from the inherited AliasName that
            // DisplayName uses.
            var name = methodInfo is DynamicMethodInfo methodInfoAlt ? methodInfoAlt.AliasName : methodInfo.Name;
            StringBuilder columnsInfo = new StringBuilder();
            for (int i = 0; i < parameterInfos.Length; i++)
            {
                // For extension methods the first parameter gets a "this " prefix, as in C#
                // declaration syntax.
                if (isExtensionMethod && i == 0)
                    columnsInfo.Append("this ");

                columnsInfo.Append(parameterInfos[i].ParameterType.Name);
                columnsInfo.Append(" ");
                columnsInfo.Append(parameterInfos[i] is DynamicParameterInfo paramInfo ? paramInfo.AliasName : parameterInfos[i].Name);
                // Example: a method Send taking string text and int count gives Send (String text,
                // Int32 count); a method with no parameters gives Send ().
                if (i < parameterInfos.Length - 1)
                    columnsInfo.Append(", ");
            }

            return $"{name} ({columnsInfo})";
        }
    }
}
