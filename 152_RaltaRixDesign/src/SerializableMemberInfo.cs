/*
 * Flattens reflection members and parameters into plain string and enum properties, recording
 * types by assembly-qualified name so they can be stored and later resolved by name. The
 * parameterless constructors and settable properties let a serializer rebuild the objects. Only
 * methods, properties and events get a ReturnType, and only methods get a Parameters list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace RaltaRix.Design
{
    [DebuggerDisplay("{Name,nq}, {MemberType}")]
    public class SerializableMemberInfo
    {
        public SerializableMemberInfo() { }

        public SerializableMemberInfo(MemberInfo memberInfo)
        {
            if (memberInfo == null)
                throw new ArgumentNullException(nameof(memberInfo));

            Name = memberInfo.Name;
            // DeclaringType is null for members not declared on a type, and it is then stored as
            // null.
            DeclaringType = memberInfo.DeclaringType?.AssemblyQualifiedName;
            MemberType = memberInfo.MemberType;

            switch(memberInfo.MemberType)
            {
                case MemberTypes.Method:
                    var method = (MethodInfo)memberInfo;
                    // For a void method this records System.Void. Parameters stays null for all
                    // non-method members.
                    ReturnType = method.ReturnParameter?.ParameterType.AssemblyQualifiedName;
                    Parameters = new List<SerializableParameterInfo>(method.GetParameters().Select(p => new SerializableParameterInfo(p)));
                    break;
                case MemberTypes.Property:
                    var property = (PropertyInfo)memberInfo;
                    ReturnType = property.PropertyType?.AssemblyQualifiedName;
                    break;
                case MemberTypes.Event:
                    var eventInfo = (EventInfo)memberInfo;
                    // For events, ReturnType holds the handler delegate type.
                    ReturnType = eventInfo.EventHandlerType?.AssemblyQualifiedName;
                    break;
            }
        }

        public string Name { get; set; }
        public string DeclaringType { get; set; }
        public MemberTypes MemberType { get; set; }
        public string ReturnType { get; set; }
        public List<SerializableParameterInfo> Parameters { get; set; }
    }

    [DebuggerDisplay("{Name,nq}")]
    public class SerializableParameterInfo
    {
        public SerializableParameterInfo() { }
        public SerializableParameterInfo(ParameterInfo parameterInfo)
        {
            if (parameterInfo == null)
                throw new ArgumentNullException(nameof(parameterInfo));

            Name = parameterInfo.Name;
            // AssemblyQualifiedName is null for generic type parameters, so such parameters store
            // a null ParameterType.
            ParameterType = parameterInfo.ParameterType?.AssemblyQualifiedName;
        }

        public string Name { get; set; }
        public string ParameterType { get; set; }
    }
}
