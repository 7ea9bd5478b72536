/*
 * Component creator that returns type-info objects describing the requested classes instead of
 * instantiating them. Design components become DesignComponentTypeInfo and all others
 * ComponentTypeInfo, each sharing the creator's service provider. Only classes implementing
 * IDynamicMember are really created, through their parameterless constructor.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Reflection;

using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
namespace RaltaRix.Serialization.Wrappers
{
	public class TypeInfoCreator : BaseComponentCreator
	{
		public TypeInfoCreator(ITypeResolutionService typeResolutionService, IDesignComponentContainer container, IServiceProvider serviceProvider) : base(typeResolutionService, container, serviceProvider)
		{
		}

		public override object CreateObject(Type objectClass)
		{
			if (typeof(IDynamicMember).IsAssignableFrom(objectClass))
			{
				return Activator.CreateInstance(objectClass);
			}
			return new ComponentTypeInfo(objectClass, string.Empty, this.ServiceProvider);
		}

		/// <summary>
		/// Constructor arguments are ignored.
		/// </summary>
		public override object CreateObject(Type objectClass, object[] args)
		{
			return this.CreateObject(objectClass);
		}

		/// <summary>
		/// The member, arguments and completeness flag are ignored; the result always describes
		/// objectClass.
		/// </summary>
		public override object CreateInstanceDescriptor(Type objectClass, MemberInfo member, object[] args, bool isComplete)
		{
			return new ComponentTypeInfo(objectClass, string.Empty, this.ServiceProvider);
		}

		public override IComponent CreateDesignComponent(Type type, string name)
		{
			return new DesignComponentTypeInfo(type, name, this.ServiceProvider);
		}
		
		protected override IComponent InternalCreateComponent(Type componentClass, string name)
		{
			if (typeof(IDesignComponent).IsAssignableFrom(componentClass))
			{
				IComponent result = this.CreateDesignComponent(componentClass, name);
				return result;
			}
			ComponentTypeInfo componentTypeInfo = new ComponentTypeInfo(componentClass, name, this.ServiceProvider);
			// The parent is read from the container when the component is created and is not
			// updated later.
			componentTypeInfo.DesignComponentParent = this.Container.DesignComponent;
			return componentTypeInfo;
		}
	}
}
