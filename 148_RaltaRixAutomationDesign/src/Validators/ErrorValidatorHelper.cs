/*
 * Creates the error validator for a component from the ErrorValidatorTypeAttribute on the
 * component's type. Returns null when there is no component, no attribute, an empty type name or a
 * type that cannot be loaded.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

using RaltaRix;
using RaltaRix.Reflection;

namespace RaltaRix.Automation.Design.Validators
{
	public class ErrorValidatorHelper
	{
		public static IErrorValidator CreateValidator(IComponent component)
		{
			if(component == null)
				return null;

			Type instanceType = Reflector.GetTypeFromInstance(component, false);
			string validatorTypeStr = GetErrorValidatorTypeString(instanceType);

			if(!string.IsNullOrEmpty(validatorTypeStr))
			{
				// A type name without an assembly is resolved only in the calling assembly and
				// mscorlib.
				Type validatorType = Type.GetType(validatorTypeStr);
				if(validatorType != null)
				{
					// The validator type needs a public constructor taking the component; the
					// result is null if the created object does not implement IErrorValidator.
					object createdObject = Activator.CreateInstance(validatorType, new object[] {component});
					if(createdObject != null)
					  return createdObject as IErrorValidator;
				}
			}
			return null;
		}

		private static string GetErrorValidatorTypeString(Type componentType)
		{
			string queueTypeStr = string.Empty;

			if(componentType != null)
			{
				// Inherited attributes count too; only the first one found is used.
				object[] attributes = componentType.GetCustomAttributes(typeof(ErrorValidatorTypeAttribute), true);
				if(attributes != null && attributes.Length > 0)
				{
					object attribute = attributes[0];
					if(attribute is ErrorValidatorTypeAttribute)
					{
						ErrorValidatorTypeAttribute errorValAttrib = attribute as ErrorValidatorTypeAttribute;
						queueTypeStr = errorValAttrib.ErrorValidatorTypeName;
					}
				}
			}
			return queueTypeStr;
		}		
	}
}
