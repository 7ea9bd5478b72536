/*
 * Starting from one type prototype, gathers prototypes for the types it references through generic
 * parameters, properties, non-generic method return and parameter types, generic constraints and
 * events. It then follows the members of each prototype it finds. A stack of type names acts as a
 * depth-first worklist. A cache keyed by type name ensures each name is examined once, which also
 * ends cycles between types. A prototype is requested from the express target only for names that
 * don't resolve to a CLR type, or that resolve to a complex type outside the core, RaltaRix and
 * framework assemblies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.ExpressTranslators
{
	/// <summary>
	/// Collects prototypes of complex types from member names.
	/// </summary>
	[Obsolete("We've chosen not to use complex types for UI Connector Intellisense - removed this class if that continues to be the case.")]
	public static class ComplexTypePrototypeHelper
	{
		/// <summary>
		/// Collects prototypes of complex types from member names.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		/// <param name="type">The type prototype to start from.</param>
		/// <param name="expressTarget">Express target.</param>
		/// <returns>A list of prototypes for complex types.</returns>
		/// <exception cref="System.ArgumentNullException">A parameter is null.</exception>
		public static List<TypePrototypeSlim> CollectComplexTypePrototypes(IServiceProvider serviceProvider, TypePrototypeSlim type, IExpressTarget expressTarget)
		{
			// All three arguments are checked before any lookup starts, so a null argument fails
			// before any member is enumerated.
			if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
			if (type == null) throw new ArgumentNullException("type");
			if (expressTarget == null) throw new ArgumentNullException("expressTarget");

			var typeResolutionService = serviceProvider.GetService<ITypeResolutionService>(true);

			var prototypes = CollectComplexTypePrototypesInternal(typeResolutionService, type, expressTarget);
			return prototypes;
		}

		/// <summary>
		/// Collects prototypes of complex types from member names.
		/// </summary>
		/// <param name="typeResolutionService">The type resolution service.</param>
		/// <param name="type">The type prototype to start from.</param>
		/// <param name="expressTarget">Express target.</param>
		/// <returns>A list of prototypes for complex types.</returns>
		static List<TypePrototypeSlim> CollectComplexTypePrototypesInternal(ITypeResolutionService typeResolutionService, TypePrototypeSlim type, IExpressTarget expressTarget)
		{
			var prototypes = new List<TypePrototypeSlim>();
			// Holds every name already examined, with null for names that were skipped or had no
			// prototype. If A has a property of type B and B has one of type A, A is not expanded
			// a second time.
			var prototypeCache = new Dictionary<string, TypePrototypeSlim>();

			// The starting prototype itself is never added to the result; only the types it
			// references are.
			var memberTypes = CollectMemberTypes(type);
			while (memberTypes.Count > 0)
			{
				// Pop takes the most recently pushed name, so a newly found prototype's members
				// are explored before its siblings.
				var memberType = memberTypes.Pop();

				if (!prototypeCache.ContainsKey(memberType))
				{
					var clrType = typeResolutionService.GetType(memberType, false);
					// A name that cannot be resolved locally is still sent to the express target,
					// while a resolvable type is sent only when it is complex and outside the
					// listed assemblies.
					if (clrType == null || (clrType.IsComplex()
						&& !RuntimeHelper.IsCoreAssembly(clrType.Assembly.GetName())
						&& !RuntimeHelper.IsRaltaRixAssembly(clrType.Assembly)
						&& !RuntimeHelper.IsFrameworkAssembly(clrType.Assembly)))
					{
						var typePrototype = expressTarget.GetMembers(
							memberType,
							true /*allowNonPublic*/,
							true /*parametersResolvable*/,
							true/*useCacheIfAvailable*/);
						// Cached even when null, so a name the target cannot describe is asked for
						// only once.
						prototypeCache.Add(memberType, typePrototype);

						if (typePrototype == null)
						{
							Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, "Type prototype is not available for '" + memberType + "'");
						}
						else if (!prototypes.Contains(typePrototype))
						{
							// Also guards against the same prototype object being returned under
							// two different names, which would otherwise be added and expanded
							// twice.
							prototypes.Add(typePrototype);

							CollectMemberTypes(typePrototype).ForEach(t =>
							{
								memberTypes.Push(t);
							}, false);
						}
					}
					else
					{
						// A null entry marks a name as settled without asking the express target.
						prototypeCache.Add(memberType, null);
					}
				}
			}

			return prototypes;
		}

		/// <summary>
		/// Collects fully-qualified type names of given type.
		/// </summary>
		/// <param name="type">The type prototype whose member types are collected.</param>
		/// <returns>Type names.</returns>
		private static Stack<string> CollectMemberTypes(TypePrototypeSlim type)
		{
			// Names are unique within one call but may repeat across calls; the caller's cache
			// absorbs those repeats.
			var memberTypes = new Stack<string>();

			// Generic parameter names are pushed without a duplicate check, ahead of the member
			// types.
			if (type.IsGeneric)
			{
				foreach (var genericParameter in type.GenericParameters)
				{
					memberTypes.Push(genericParameter.TypeName);
				}
			}

			foreach (var member in type.Members)
			{
				string memberType;

				if (member is PropertyPrototypeSlim)
				{
					var property = (PropertyPrototypeSlim)member;
					memberType = property.TypeName;
				}
				else if (member is MethodPrototypeSlim)
				{
					var method = (MethodPrototypeSlim)member;
					if (method.IsGeneric)
					{
						// A generic method is skipped entirely, so its return type and parameters
						// are not collected either.
						continue;
					}
					memberType = method.ReturnTypeName;
				}
				else if (member is EventPrototypeSlim)
				{
					var evt = (EventPrototypeSlim)member;
					memberType = evt.TypeName;
				}
				else
				{
					// Members other than properties, methods and events contribute no type names.
					continue;
				}

				if (!memberTypes.Contains(memberType))
				{
					memberTypes.Push(memberType);
				}

				if (member is MethodPrototypeSlim)
				{
					var methodMember = (MethodPrototypeSlim)member;

					foreach(var param in methodMember.Parameters)
					{
						// Generic parameters are skipped, so only concrete parameter type names
						// are collected.
						if (param.IsGeneric)
							continue;

						memberType = param.ParamTypeName;
						if (!memberTypes.Contains(memberType))
						{
							memberTypes.Push(memberType);
						}
					}

					// Reached only by methods whose IsGeneric is false, because generic methods
					// left the loop earlier.
					foreach (var param in methodMember.GenericArguments)
					{
						foreach (var constraint in param.ConstraintTypeNames)
						{
							memberType = constraint;
							if (!memberTypes.Contains(memberType))
							{
								memberTypes.Push(memberType);
							}
						}
					}
				}
			}

			return memberTypes;
		}
	}
}
