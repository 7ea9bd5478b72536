/*
 * Base prototype shared by the method, property and event prototypes, holding the member name, its
 * MemberTypes kind and an integer Tag. The MemberInfo constructor fills these from reflection,
 * while the parameterless one leaves them for a deserializer or subclass to set.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using Newtonsoft.Json;

namespace RaltaRix.CrossPlatform.Prototypes
{
    [Serializable]
    [DebuggerDisplay("{GetType()} - {Name}")]
    public class MemberPrototypeSlim
    {
        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// MemberType is hidden from both designer and JSON serialization, so it is not restored
        /// from JSON; EventPrototypeSlim sets it in its own parameterless constructor.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JsonIgnore]
        public MemberTypes MemberType { get; set; }

        public int Tag { get; set; }

        #endregion

        #region Ctors

        public MemberPrototypeSlim()
        { }

        protected MemberPrototypeSlim(MemberInfo memberInfo)
        {
            if (memberInfo == null)
                throw new ArgumentNullException("memberInfo");

            this.Name = memberInfo.Name;
            this.MemberType = memberInfo.MemberType;

            // Tag becomes 1 only when the declaring type's full name is exactly the IControlTarget
            // interface name; every other member keeps 0.
            if (memberInfo.DeclaringType.FullName.Equals("RaltaRix.Adapters.Targets.IControlTarget"))
                Tag = 1;
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Subclasses override this to add a signature, while the base returns only the name.
        /// </summary>
        public virtual string GetDescription()
        {
            return Name;
        }

        public int GetTag()
        {
            return Tag;
        }
    }   // class MemberPrototypeSlim

}   // namespace RaltaRix.CrossPlatform.Prototypes
