/*
 * Stands in for a method block whose real target cannot be used. RestoreMembers rebuilds a single
 * dynamic method from the stored member prototype, so the block keeps its name, parameters and
 * connections, but any attempt to run it throws a RuntimeTodoException that quotes Description.
 * Restoring needs a site that offers ITypeResolutionService and exactly one prototype. A parameter
 * type that does not resolve falls back to object and an unresolved return type falls back to
 * void, so a missing type never stops the restore. The identity getter always reports the block's
 * own UniqueId and discards assignments.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils.Extensions;

#endregion

namespace RaltaRix.Automation
{
    #region ConnectionBlockAttribute

    /// <summary>
    /// The connection block attribute.
    /// </summary>
    [Serializable]
    [Replacable(true)]
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.ToDoMethodBlock", "RaltaRix.Automation.Design")]
    [ConnectableType("RaltaRix.Automation.ConnectableToDoMethod", "RaltaRix.Automation")]
    public class ConnectableToDoMethod : ConnectableMethod
    {
    	/// <summary>
    	/// Free text placed between quotes in the message thrown by ExecuteInvoke.
    	/// </summary>
    	public string Description { get; set; }
        /// <summary>
        /// This implementation is supplied to handle automations that with current systems will fail to convert. Since <c>ConnectableToDoMethod</c> replaces an actual method this cannot be owned by a UniqueId.
        /// </summary>
        public override ComponentIdentity InstanceUniqueId
        {
            get { return UniqueId; }
            set
            {
                // do nothing.
            }
        }

        protected override void RestoreMembers()
        {
            // Both checks run before the prototype array is indexed, so an empty or multi-entry
            // array fails with a clear message instead of an index error or a silently dropped
            // member.
            if (mMemberPrototypes.Length == 0)
            {
                throw new ApplicationException("No member prototypes defined for ToDo block");
            }
            if (mMemberPrototypes.Length > 1)
            {
                throw new ApplicationException("ToDo block has more than one member prototype.");
            }

            MemberPrototype proto = mMemberPrototypes[0];

            mMemberInfos = new MemberInfo[1];

            ITypeResolutionService trs = Site.GetService<ITypeResolutionService>(true);

            List<DynamicParameterInfo> dynamicParameters = new List<DynamicParameterInfo>();
            List<Type> types = new List<Type>();
            foreach( ParameterPrototype parameter in proto.Signature.ParameterPrototype)
            {
                // Passing false returns null for an unknown type name instead of throwing; e.g. a
                // parameter whose type cannot be found becomes an object parameter.
                Type type = trs.GetType(parameter.TypeName, false);

                if(type == null)
                {
                    type = typeof(object);
                }

                types.Add(type);
                DynamicParameterInfo dynamicParameter = new DynamicParameterInfo(parameter.ParamName, type, parameter.CanWrite, parameter.CanRead, parameter.Position);
                dynamicParameters.Add(dynamicParameter);
            }

            Type returnParameterType = trs.GetType(proto.Signature.ReturnType, false);
            if( returnParameterType == null)
            {
                returnParameterType = typeof(void);
            }

            DynamicMethodInfo newMethod = new DynamicMethodInfo(proto.MemberName, dynamicParameters.ToArray(), returnParameterType);
            mMemberInfos[0] = newMethod;
            // Linking the prototype back to the rebuilt member keeps the prototype array and the
            // member array describing the same single method.
            mMemberPrototypes[0].MatchingMember = mMemberInfos[0];
        }

        protected override object ExecuteInvoke(object instance, object[] parameters, ExecutionEventArgs e)
        {
            throw new RuntimeTodoException("Your automation has a To Do item ( '" + Description + "') that must be addressed before execution.");
        }
    }

    #endregion
}
