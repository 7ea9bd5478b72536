/*
 * Wraps a reflected method or property together with how it is used and a label for display. The
 * constructor checks that the usage fits the member kind. Property labels get a "Set " or "Get "
 * prefix, so one property can appear as two separate entries.
 */
using System;
using System.Reflection;

namespace Torrovio.Recording.Shared.Models
{
    public class MemberData
    {
        public MemberData(MemberInfo memberInfo, MemberUsage memberUsage, string displayName)
        {
            if (memberInfo == null)
            {
                throw new ArgumentNullException(nameof(memberInfo));
            }

            if (!(memberInfo is MethodInfo || memberInfo is PropertyInfo))
            {
                throw new ArgumentException(nameof(memberInfo));
            }

            // Special-name methods such as property accessors are refused, so a property must
            // arrive as its PropertyInfo, not as its getter or setter.
            if (memberInfo is MethodInfo methodInfo && methodInfo.IsSpecialName)
            {
                throw new ArgumentException(nameof(memberInfo));
            }

            // A MethodInfo accepts only Method, and a PropertyInfo accepts only PropertySet or
            // PropertyGet.
            if (memberInfo is MethodInfo && memberUsage != MemberUsage.Method)
            {
                throw new ArgumentException(nameof(memberInfo));
            }

            if (memberInfo is PropertyInfo && memberUsage != MemberUsage.PropertySet && memberUsage != MemberUsage.PropertyGet)
            {
                throw new ArgumentException(nameof(memberInfo));
            }

            MemberInfo = memberInfo;
            MemberUsage = memberUsage;

            // With displayName "Text", PropertySet gives "Set Text" and Method keeps "Text". A
            // null name becomes "Set " or "Get " for a property, or stays null for a method.
            switch (MemberUsage)
            {
                case MemberUsage.PropertySet:
                {
                    DisplayName = $"Set {displayName}";
                    break;
                }
                case MemberUsage.PropertyGet:
                {
                    DisplayName = $"Get {displayName}";
                    break;
                }
                default:
                {
                    DisplayName = displayName;
                    break;
                }
            }
        }

        public MemberInfo MemberInfo { get; }

        public string DisplayName { get; }

        public MemberUsage MemberUsage { get; }        
    }
}
