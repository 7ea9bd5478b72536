/*
 * Lists the public events, properties and ordinary methods of a named interface and of its
 * inherited interfaces, and renders each member as a readable C#-like signature string.
 * GetAllMembers resolves the type through the designer's type resolution service.
 * GenerateSignature dispatches on the member kind to the three Generate methods, which share
 * GetTypeName to produce readable generic names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Text;
using Torrovio.Exceptions;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.ExpressTranslators
{
	public static class ExpressTranslatorMemberHelper
	{
		public static List<MemberInfo> GetAllMembers(IServiceProvider serviceProvider, string typeName, Type baseTargetInterface)
		{
			if (serviceProvider == null)
				throw new ArgumentNullException(nameof(serviceProvider));
			if (string.IsNullOrWhiteSpace(typeName))
				throw new ArgumentNullException(nameof(typeName));

			// The resolution service is required, and GetType is told to throw rather than return
			// null when the name cannot be resolved.
			var typeResolutionService = serviceProvider.GetService<ITypeResolutionService>(true);
			var type = typeResolutionService.GetType(typeName, true);
			if (!type.IsInterface)
				throw new BaseApplicationException(typeName + " must be an interface.");

			var candidateInterfaces = type.GetInterfaces();
			// Drops the base interface and every interface it inherits, so only members beyond the
			// base target contract are listed; the named interface is then put first, because
			// GetInterfaces returns only inherited interfaces.
			var typeInterfaces = candidateInterfaces.Where(t => t != baseTargetInterface && !t.IsAssignableFrom(baseTargetInterface)).ToList();
			if (type != baseTargetInterface && !typeInterfaces.Contains(type))
				typeInterfaces.Insert(0, type);

			var bindingFlags = BindingFlags.Instance | BindingFlags.Public;
			var members = new List<MemberInfo>();

			// Each interface is queried on its own because reflection on an interface returns only
			// the members that interface declares.
			foreach (var i in typeInterfaces)
			{
				var events = i.GetEvents(bindingFlags);
				members.AddRange(events);

				var properties = i.GetProperties(bindingFlags);
				members.AddRange(properties);

				var methods = i.GetMethods(bindingFlags);
				// IsSpecialName filters out accessor methods such as get_ and add_, which already
				// appear as properties and events.
				members.AddRange(methods.ToList().Where(m => !m.IsSpecialName));
			}

			return members;
		}

		public static string GenerateSignature(MemberInfo member)
		{
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			if (member is PropertyInfo)
				return GeneratePropertySignature((PropertyInfo)member, false);
			if (member is MethodInfo)
				return GenerateMethodSignature((MethodInfo)member, false);
			if (member is EventInfo)
				return GenerateEventSignature((EventInfo)member, false);

			// Fields, constructors and nested types are not supported.
			throw new ArgumentException(member.MemberType + " is not supported.");
		}

		public static string GeneratePropertySignature(PropertyInfo propertyInfo, bool modifier)
		{
			if (propertyInfo == null)
				throw new ArgumentNullException(nameof(propertyInfo));

			var s = new StringBuilder();
			if (modifier)
				s.Append("public ");
			s.Append(GetTypeName(propertyInfo.PropertyType));
			s.Append(" ");
			s.Append(propertyInfo.Name);
			return s.ToString();
		}

		public static string GenerateMethodSignature(MethodInfo methodInfo, bool modifier)
		{
			if (methodInfo == null)
				throw new ArgumentNullException(nameof(methodInfo));

			var s = new StringBuilder();
			if (modifier)
				s.Append("public ");
			// A void return is written as lowercase void rather than the CLR name Void; other
			// types go through GetTypeName, so int prints as Int32.
			if (methodInfo.ReturnType == null || methodInfo.ReturnType == typeof(void))
				s.Append(typeof(void).Name.ToLower());
			else
				s.Append(GetTypeName(methodInfo.ReturnType));

			s.Append(" ");
			s.Append(methodInfo.Name);
			s.Append("(");
			var parametersInfos = methodInfo.GetParameters();
			for (var i = 0; i < parametersInfos.Length; i++)
			{
				// A separator goes before every parameter after the first, so int Add(int a, int
				// b) with modifier true gives public Int32 Add(Int32 a, Int32 b).
				if (parametersInfos.Length > 1 && i > 0)
					s.Append(", ");

				var paramInfo = parametersInfos[i];
				s.Append(GetTypeName(paramInfo.ParameterType));
				s.Append(" ");
				s.Append(paramInfo.Name);
			}
			s.Append(")");
			return s.ToString();
		}

		public static string GenerateEventSignature(EventInfo eventInfo, bool modifier)
		{
			if (eventInfo == null)
				throw new ArgumentNullException(nameof(eventInfo));

			var s = new StringBuilder();
			if (modifier)
				s.Append("public ");
			s.Append("event ");
			s.Append(GetTypeName(eventInfo.EventHandlerType));
			s.Append(" ");
			s.Append(eventInfo.Name);
			return s.ToString();
		}

		private static string GetTypeName(Type type)
		{
			if (!type.IsGenericType)
				return type.Name;

			var s = new StringBuilder();

			// Generic names carry a backtick arity suffix, which is cut off here: List`1 of string
			// becomes List<String>. Type arguments are rendered recursively and joined with " ,".
			var index = type.Name.IndexOf('`');

			s.Append(type.Name.Substring(0, index));
			s.Append("<");

			var args = type.GetGenericArguments();
			if (args != null)
				for (var i = 0; i < args.Length; i++)
				{
					if (i > 0)
						s.Append(" ,");

					s.Append(GetTypeName(args[i]));
				}

			s.Append(">");

			return s.ToString();
		}
	}
}
