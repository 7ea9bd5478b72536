/*
 * Records a reflected member as a persistable description: its name, its member kind, the name and
 * simple assembly name of its value type, and, for methods and constructors, a MethodSignature. A
 * prototype built from a MemberInfo keeps that MemberInfo in MatchingMember, but that property and
 * Tag are kept out of JSON and designer output. A loaded prototype therefore carries only the
 * name, kind, type strings and signature. Matches later compares such a prototype against a live
 * MemberInfo, and ShouldSerializeTypeAssemblyName leaves the assembly name out for the few
 * assemblies it lists.
 */
using System;

using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization.Json;
using RaltaRix.DynamicMembers;
using RaltaRix.Extensions;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Automation;
using RaltaRix.Runtime;
using RaltaRix.Security;
using Newtonsoft.Json;
using System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Member prototype
	/// </summary>
	[ExtendedMetadata(true)]
	public class MemberPrototype
	{

        /// <summary>
        /// Get-only and created once; Content visibility makes the designer serialize the items
        /// into this list rather than assign a new list.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<ChildMemberCastInfo> ChildPropertyCastTypes { get; } = new List<ChildMemberCastInfo>();




		/// <summary>
		/// Starts with an empty MethodSignature so that Signature is not null unless someone later
		/// sets it to null; Matches calls into it for any method member.
		/// </summary>
		public MemberPrototype()
		{
            this.Signature = new MethodSignature();
		}

        public MemberPrototype(MemberInfo memberInfo) : this()
        {
            this.MemberName = memberInfo.Name;
            this.MemberType = memberInfo.MemberType;
            this.MatchingMember = memberInfo;

            // MethodBase covers methods and constructors, so constructors get a signature too.
            // Constructors still leave TypeName unset below, because only MethodInfo supplies a
            // return type; fields also leave it unset.
            if (memberInfo is MethodBase)
            {
                this.Signature = new MethodSignature((MethodBase)memberInfo);
            }

            //determine the type
            Type type = null;
            
            if (memberInfo is MethodInfo)
            {
                type = ((MethodInfo)memberInfo).ReturnType;
            }
            else if (memberInfo is PropertyInfo)
            {
                type = ((PropertyInfo)memberInfo).PropertyType;
            }
            else if (memberInfo is EventInfo)
            {
                // DynamicEventInfo is tested first so that its EventHandlerType is read through
                // that type rather than through EventInfo.
                if (memberInfo is DynamicEventInfo)
                {
                    DynamicEventInfo info = (DynamicEventInfo)memberInfo;
                    type = info.EventHandlerType;
                }
                else
                {
                    type = ((EventInfo)memberInfo).EventHandlerType;
                }
            }

            if (type != null)
            {
                this.TypeName = type.FullName;
                // Only the simple assembly name is kept, for example System.Drawing, without
                // version or key.
                this.TypeAssemblyName = type.Assembly.GetName().Name;
            }
        }
		
        /// <summary>
        /// Runtime-only link to the reflected member; neither JSON nor designer output carries it,
        /// so a loaded prototype does not get it back from that data.
        /// </summary>
        [JsonIgnore]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MemberInfo MatchingMember { get; set; }
        
        public string TypeName { get; set; }

        public string TypeAssemblyName { get; set; }

        public string CastTypeName { get; set; }

        [JsonIgnore]
        public string DefaultValue { get; set; }

        [JsonIgnore]
        [DefaultValue(false)]
        public bool DefaultSet { get; set; }

        public string MemberName { get; set; }

        public MemberTypes MemberType { get; set; }

        [ExtendedMetadata(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public MethodSignature Signature { get; set; }

        [JsonIgnore]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object Tag { get; set; }


        /// <summary>
        /// Compares the two members to determine if they refer to the same source member
        /// </summary>
        /// <param name="memberInfo"></param>
        /// <param name="matchSignature"></param>
        /// <returns></returns>
        public bool Matches(MemberInfo memberInfo, bool matchSignature)
        {
            // Same as the three-argument overload, with the member name required to match.
            return this.Matches(memberInfo, matchSignature, true);            
        }


        /// <summary>
        /// Compares the two members to determine if they refer to the same source member.
        /// </summary>
        /// <param name="memberInfo">The member to compare to this proto type</param>
        /// <param name="matchSignature">True if the signature should be compared</param>
        /// <param name="matchName">Determines if the class should match the name of the member
        /// to the given member name. False if simply the same member type and arguments 
        /// would suffice.</param>
        /// <returns></returns>
        public bool Matches(MemberInfo memberInfo, bool matchSignature, bool matchName)
        {
            // Checks run in this order: null member, then a case-sensitive name comparison when
            // matchName is true, then member kind, then the signature.
            if (memberInfo == null || (matchName && (string.Compare(memberInfo.Name, this.MemberName) != 0)))
            {
                return false;
            }

            if (memberInfo.MemberType != this.MemberType)
            {
                return false;
            }

            // Signatures are compared only for methods and constructors; for properties, events
            // and fields, matchSignature has no effect and name plus kind decide.
            if (memberInfo is MethodBase)
            {
                //check the transition signature
                if (matchSignature && !this.Signature.Matches((MethodBase)memberInfo))
                {
                    return false;
                }
            }

            

            return true;
        }

        [MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
        public bool ShouldSerializeTypeAssemblyName ()
        {
            // Follows the ShouldSerialize naming pattern that the designer and Json.NET honour. It
            // returns false for a null or empty name and for the three listed assembly names, so
            // the value is left out in those cases; for example, System.Drawing is written and
            // System is not.
            if (string.IsNullOrEmpty(TypeAssemblyName) || TypeAssemblyName == "mscorlib" || TypeAssemblyName == "System" || TypeAssemblyName == "RaltaRix")
            {
                return false;
            }

            return true;
        }

       
	}
}
