/*
 * Lightweight MemberInfo that carries only a name, a member kind and a MemberPrototypeSlim, so it
 * can be passed where reflection members are expected without a real member behind it. All other
 * reflection queries throw NotSupportedException. Callers may rely only on Name, MemberType and
 * MemberPrototype.
 */
using System;
using System.Reflection;
using RaltaRix.CrossPlatform.Prototypes;

namespace Torrovio.Design.Models
{
    public class EmptyMemberInfo : MemberInfo
    {
        private readonly string mName;
        private readonly MemberTypes mMemberType;
        private readonly MemberPrototypeSlim mPrototype;

        public EmptyMemberInfo(string name, MemberTypes memberType, MemberPrototypeSlim prototype)
        {
            mName = name;
            mMemberType = memberType;
            mPrototype = prototype;
        }

        /// <summary>
        /// A null name is reported as an empty string, so callers never see null.
        /// </summary>
        public override string Name => mName ?? string.Empty;

        public override MemberTypes MemberType => mMemberType;

        public MemberPrototypeSlim MemberPrototype => mPrototype;
        /// <summary>
        /// Throws because no declaring type is stored. ReflectedType and the attribute queries
        /// behave the same way.
        /// </summary>
        public override Type DeclaringType => throw new NotSupportedException();

        public override Type ReflectedType => throw new NotSupportedException();

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new NotSupportedException();
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            throw new NotSupportedException();
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            throw new NotSupportedException();
        }
    }
}
