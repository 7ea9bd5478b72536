/*
 * Describes a method's return value as a read-only property, named and categorized "Result" and
 * typed by the return type given at construction.
 */
using System;

namespace Torrovio.Studio.Runtime.Services;

public class ResultPropertyDescriptor : TestValuePropertyDescriptor
{
	private readonly Type mResultType;

	public ResultPropertyDescriptor(Type resultType) : base("Result")
	{
		mResultType = resultType ?? throw new ArgumentNullException(nameof(resultType));
	}

	/// <summary>
	/// Applies the same null check as the other constructor and also passes the extra attributes to
	/// the base descriptor.
	/// </summary>
	public ResultPropertyDescriptor(Type resultType, Attribute[] attrs) : base("Result", attrs)
	{
		if (resultType == null)
		{
			throw new ArgumentNullException(nameof(resultType));
		}

		mResultType = resultType;
	}

	protected override string GetDisplayName()
	{
		return "Result";
	}

	protected override Type GetPropertyType()
	{
		return mResultType;
	}

	protected override bool GetReadOnly()
	{
		return true;
	}

	protected override string GetCategoryName()
	{
		return "Result";
	}
}
