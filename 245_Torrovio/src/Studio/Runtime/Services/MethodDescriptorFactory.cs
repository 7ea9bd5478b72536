/*
 * Builds a MethodDescriptor from a method's reflection data. Each parameter becomes a
 * ParameterPropertyDescriptor, and out parameters are skipped unless includeOutParams is set. The
 * return value becomes a Result descriptor only when includeResult is true and the method is not
 * void. Caller-supplied attributes are looked up by parameter name, and the key "Result" is used
 * for the return value.
 */
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Torrovio.Studio.Runtime.Services;

[Service(typeof(IMethodDescriptorFactory), ServiceType.Transitory)]
public class MethodDescriptorFactory : IMethodDescriptorFactory
{
	public IMethodDescriptor? GetDescriptor(MethodInfo methodInfo, bool includeOutParams, bool includeResult, Dictionary<string, List<Attribute>>? parameterAttributes = null)
	{
		if (methodInfo == null)
		{
			throw new ArgumentNullException(nameof(methodInfo));
		}

		var paramDescriptors = new List<ParameterPropertyDescriptor>();

		foreach (var p in methodInfo.GetParameters())
		{
			// Only include out variables as input if the property has been marked.
			if (!p.IsOut || includeOutParams)
			{
				List<Attribute> attributesToAdd = new();

				// Check if the dictionary has custom attributes for this parameter
				if (parameterAttributes != null)
				{
					if (parameterAttributes.TryGetValue(p.Name!, out List<Attribute>? customAttrs))
					{
						attributesToAdd.AddRange(customAttrs!);
					}
				}

				// If the list doesn't have an EditorAttribute, use the attribute from the Parameter
				if (attributesToAdd.All(a => a is not EditorAttribute))
				{
					//Some code relies on the custom type editors, so we need to check those too
					//(example: RefType).
					//If a TypeConverterAttribute already exists, skip the editor fallback.
					if (attributesToAdd.All(a => a is not TypeConverterAttribute))
					{
						attributesToAdd.AddRange(p.GetCustomAttributes(false).OfType<EditorAttribute>());
						attributesToAdd.AddRange(p.ParameterType.GetCustomAttributes(false).OfType<EditorAttribute>());
					}
				}

				var propDescriptor = new ParameterPropertyDescriptor(p, attributesToAdd.ToArray());
				paramDescriptors.Add(propDescriptor);
			}
		}

		ResultPropertyDescriptor? resultDescriptor = null;

		if (includeResult && methodInfo.ReturnType != typeof(void))
		{
			// Without a "Result" entry, the result descriptor gets no extra attributes.
			if (parameterAttributes != null && parameterAttributes.TryGetValue("Result", out List<Attribute>? attrs))
			{
				resultDescriptor = new ResultPropertyDescriptor(methodInfo.ReturnType, attrs.ToArray());
			}
			else
			{
				resultDescriptor = new ResultPropertyDescriptor(methodInfo.ReturnType);
			}
		}

		return new MethodDescriptor(paramDescriptors, resultDescriptor);
	}
}
