/*
 * Describes an event as a serializable prototype, built from an EventInfo or left empty for
 * deserialization. The handler delegate's type name is stored as Type, and the delegate's Invoke
 * method becomes a method prototype whose parameters GetDescription renders as a parenthesized
 * signature. The explicit IEqualityComparer implementation compares through Matches and hashes by
 * name plus type name.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using RaltaRix.TypeManagement;
using RaltaRix.DynamicMembers;

namespace RaltaRix.CrossPlatform.Prototypes
{
    [Serializable]
    public class EventPrototypeSlim : MemberPrototypeSlim, IEqualityComparer<EventPrototypeSlim>
    {
        /// <summary>
        /// Cached hash from the first GetHashCode call; zero means not yet computed, so a hash that
        /// really sums to zero is recomputed on every call.
        /// </summary>
        int mHashCode;

        public EventPrototypeSlim()
            : base()
        {
            this.MemberType = MemberTypes.Event;
        }

        public EventPrototypeSlim(EventInfo eventInfo)
            : base(eventInfo)
        {
            if (eventInfo == null)
                throw new ArgumentNullException("eventInfo");

            //	The handler type is the 'Type'
            Type handlerType;
            // A dynamic event info supplies its handler type through IDynamicEventInfo, which is
            // read instead of the reflected EventHandlerType property.
            if (eventInfo is IDynamicEventInfo)
                handlerType = ((IDynamicEventInfo)eventInfo).EventHandlerType;
            else
                handlerType = eventInfo.EventHandlerType;

            // Every delegate type exposes Invoke with the handler's signature, so its parameters
            // become the event's parameter list.
            MethodInfo invoke = handlerType.GetMethod("Invoke");
            if (invoke == null)
                throw new ApplicationException("eventInfo.EventHandlerType has no 'Invoke' method.");

            this.TypeName = BuiltinTypeHelper.GetBuiltinTypeName(handlerType);
            this.HandlerPrototype = new MethodPrototypeSlim(invoke);
        }

        #region Properties

        [JsonProperty("Type")]
        public string TypeName { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [JsonProperty("Handler")]
        public MethodPrototypeSlim HandlerPrototype { get; set; }

        #endregion

        public override string GetDescription()
        {
            string args = "(";
            // With no handler prototype the description is just "()"; two parameters sender and e
            // give "(T1 sender, T2 e)", where T1 and T2 are their ParamTypeName values.
            if (this.HandlerPrototype != null)
            {
                bool first = true;
                foreach (ParamPrototypeSlim p in this.HandlerPrototype.Parameters)
                {
                    // The first flag keeps the separator off the front, so a single parameter x
                    // gives "(T x)" with no comma.
                    if (!first)
                        args += ", ";
                    first = false;
                    args = args + p.ParamTypeName + " " + p.Name;
                }
            }
            args += ")";
            return args;
        }

        #region IEqualityComparer<EventPrototypeSlim> Members

        bool IEqualityComparer<EventPrototypeSlim>.Equals(EventPrototypeSlim x, EventPrototypeSlim y)
        {
            // Equality delegates to Matches on x, so a null x throws here.
            return x.Matches(y);
        }

        int IEqualityComparer<EventPrototypeSlim>.GetHashCode(EventPrototypeSlim obj)
        {
            if (this.mHashCode == 0)
                this.mHashCode = obj.Name.GetHashCode() + obj.TypeName.GetHashCode();
            return this.mHashCode;
        }

        #endregion
    }   // class EventPrototypeSlim
}   // namespace RaltaRix.CrossPlatform.Prototypes
