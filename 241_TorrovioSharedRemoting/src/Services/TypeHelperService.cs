using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Shared.Remoting.Services
{
	/// <summary>
	/// Tells how remoting sends values of a type: as a simple value, as a struct by its members, as JSON or as a
	/// reference to an object that stays in the server.
	/// </summary>
	public class TypeHelperService : ITypeHelperService
	{
		public object GetDefaultValue(Type type)
		{
			return type.GetDefaultValue();
		}

		public Type GetFundamentalType(Type type, bool resolveArrayType = false)
		{
			return type.GetFundamentalType(resolveArrayType);
		}

		public bool IsByRefParameterType(Type type)
		{
			return type.IsByRefParameterType();
		}

		public bool IsComplex(Type type)
		{
			return type.IsComplex();
		}

		public bool IsSimple(Type type)
		{
			return type.IsSimple();
		}

		public bool IsStruct(Type type)
		{
			return type.IsStruct();
		}

		/// <summary>
		/// A struct whose public properties and fields are all simple.
		/// </summary>
		public bool IsSimpleStruct(Type type)
		{
			return type.IsStruct()
			       && type.GetProperties(BindingFlags.Public | BindingFlags.Instance).All(p => p.PropertyType.IsSimple())
			       && type.GetFields(BindingFlags.Public | BindingFlags.Instance).All(f => f.FieldType.IsSimple());
		}

		public Type GetBuiltinType(string typeName)
		{
			return BuiltinTypeHelper.GetBuiltinType(typeName);
		}

		public int GetInheritanceDepth(Type type)
		{
			return type.GetInheritanceDepth();
		}

		/// <summary>
		/// A type that declares a data contract travels as its serialized data, not as a reference.
		/// </summary>
		public bool ShouldMarshalAsValue(Type type)
		{
			return type.GetCustomAttributes(typeof(DataContractAttribute), false).Length > 0;
		}

		/// <summary>
		/// A sequence (not a string) of simple values.
		/// </summary>
		public bool IsSimpleIEnumerable(Type type)
		{
			if (type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type))
			{
				return false;
			}
			if (type.IsArray)
			{
				return type.GetElementType().IsSimple();
			}
			Type enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
				? type
				: type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			return enumerable != null && enumerable.GetGenericArguments()[0].IsSimple();
		}
	}
}
