/*
 * Resolves which CodeDomSerializer the designer serialization manager should use for a value or a
 * type. It throws ArgumentNullException for a null manager, value or type.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using RaltaRix.TypeManagement;

namespace RaltaRix.Serialization.CodeDom
{
	public static class CodeDomSerializationHelper
	{
		public static CodeDomSerializer GetSerializer(IDesignerSerializationManager manager, object value)
		{
			return CodeDomSerializationHelper.GetSerializer(manager, value, true);
		}

		public static CodeDomSerializer GetSerializer(IDesignerSerializationManager manager, object value, bool baseType)
		{
			if (manager == null)
			{
				throw new ArgumentNullException("manager");
			}
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			return CodeDomSerializationHelper.GetSerializer(manager, value.GetType(), baseType);
		}

		public static CodeDomSerializer GetSerializer(IDesignerSerializationManager manager, Type type)
		{
			return CodeDomSerializationHelper.GetSerializer(manager, type, true);
		}

		public static CodeDomSerializer GetSerializer(IDesignerSerializationManager manager, Type type, bool baseType)
		{
			if (manager == null)
			{
				throw new ArgumentNullException("manager");
			}
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			Type objType;
			// ToolStrip and its subclasses always take Control's serializer, whatever baseType
			// says.
			if (typeof(ToolStrip).IsAssignableFrom(type))
			{
				objType = typeof(Control);
			}
			else
			{
				// Only a DynamicTypeAttribute declared directly on the type counts; inherited ones
				// are not checked. Without it, baseType true asks for the base type's serializer,
				// so a class Panel2 deriving from Panel gets Panel's serializer. A type that
				// carries the attribute always uses its own.
				object[] customAttributes = type.GetCustomAttributes(typeof(DynamicTypeAttribute), false);
				if (customAttributes == null || customAttributes.Length == 0)
				{
					objType = (baseType ? type.BaseType : type);
				}
				else
				{
					objType = type;
				}
			}
			// Returns null when the manager's serializer is not a CodeDomSerializer.
			return manager.GetSerializer(objType, typeof(CodeDomSerializer)) as CodeDomSerializer;
		}
	}
}
