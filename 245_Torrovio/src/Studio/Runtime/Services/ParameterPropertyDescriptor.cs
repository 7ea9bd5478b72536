/*
 * Describes one method parameter as a property, taking its type from the parameter and placing it
 * in the Inputs category, or in Outputs for out parameters.
 */
using RaltaRix.DynamicMembers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Torrovio.Studio.Runtime.Services;

public class ParameterPropertyDescriptor : TestValuePropertyDescriptor
{
	private readonly ParameterInfo mParamInfo;

	public ParameterPropertyDescriptor(ParameterInfo paramInfo) : base(paramInfo?.Name)
	{
		mParamInfo = paramInfo ?? throw new ArgumentNullException(nameof(paramInfo));
	}

	public ParameterPropertyDescriptor(ParameterInfo paramInfo, Attribute[] attrs) : base(paramInfo?.Name, attrs)
	{
		mParamInfo = paramInfo ?? throw new ArgumentNullException(nameof(paramInfo));
	}

	/// <summary>
	/// Dynamic parameters show their alias instead of the reflected name.
	/// </summary>
	protected override string GetDisplayName()
	{
		if (mParamInfo is DynamicParameterInfo info)
		{
			return info.AliasName;
		}

		return mParamInfo.Name;
	}

	protected override Type GetPropertyType()
	{
		return mParamInfo.ParameterType;
	}

	/// <summary>
	/// Out parameters are always read-only; other parameters are read-only only when a
	/// ReadOnlyAttribute with IsReadOnly true was supplied.
	/// </summary>
	protected override bool GetReadOnly()
	{
		// Always return true for out args.
		if (mParamInfo.IsOut)
		{
			return true;
		}

		return (Attributes.OfType<ReadOnlyAttribute>().Any(a => a.IsReadOnly));
	}

	protected override string GetCategoryName()
	{
		return !mParamInfo.IsOut ? "Inputs" : "Outputs";
	}
}
