/*
 * Resolves a dotted identifier such as Type.Member into a type and its matching members for static
 * member references. The text after the last dot is the member name. The rest is first resolved as
 * written and, when it contains no dot, through a fixed list of interface names built from it. The
 * members are then looked up through the member service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

using RaltaRix.Reflection;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IStaticMemberResolutionService), ServiceType.Design, SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class StaticMemberResolutionService : IStaticMemberResolutionService
    {
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly IMemberService mMemberService;
        
        public StaticMemberResolutionService(ITypeResolutionService typeResolutionService, IMemberService memberService)
        {
            mTypeResolutionService = typeResolutionService;
            mMemberService = memberService;
        }

        /// <summary>
        /// Returns false with all outputs null when there is no dot. memberName is set once a dot
        /// is found, and type stays set even when no member matches.
        /// </summary>
        public bool TryGetStaticMembers(string identifierName, MemberTypes memberType, out Type type,
            out IEnumerable<MemberInfo> memberInfos, out string memberName)
        {
            if (string.IsNullOrEmpty(identifierName))
                throw new ArgumentNullException("identifierName");

            type = null;
            memberInfos = null;
            memberName = null;

            // The type name and the member name are seperate by a dot in a code fitting
            int lastIndex = identifierName.LastIndexOf('.');
            if (lastIndex == -1)
                return false;

            // Get the type and the member name
            string typeName = identifierName.Substring(0, lastIndex);
            memberName = identifierName.Substring(lastIndex + 1);

            //  Doing a full type resolve here is slow, first we should try trusting the user to get it right
            type = mTypeResolutionService.GetType(typeName, false);
            //  If the first attempt doesn't work then maybe the use prefixed it with "IService"
            if (type == null && !typeName.Contains('.'))
            {
                type = mTypeResolutionService.GetType("Torrovio.Controls.Services.I" + typeName + "Service", false)
                       ?? mTypeResolutionService.GetType("Torrovio.Core.Services.I" + typeName + "Service", false)
                       ?? mTypeResolutionService.GetType("Torrovio.Core.Shared.Services.I" + typeName + "Service", false)
                       ?? mTypeResolutionService.GetType("Torrovio.Runtime.Core.Services.I" + typeName, false)
                       ?? mTypeResolutionService.GetType("Torrovio.RaltaRix.I" + typeName, false)
                       ?? mTypeResolutionService.GetType("RaltaRix.ApplicationFramework.AssistedSignOn.I" + typeName + "Service", false)
                       ?? mTypeResolutionService.GetType("RaltaRix.ApplicationFramework.StartMyDay.I" + typeName + "Service", false);
            }

            // No type == not a static type member
            if (type == null)
                return false;
            
            // Search the type for the member
            memberInfos = mMemberService.GetMember(memberName, memberType, type);
            return memberInfos.Any();
        }
    }
}
