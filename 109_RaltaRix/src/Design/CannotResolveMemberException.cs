/*
 * Serializable exception for a failed member lookup. It keeps either the target Type or only its
 * name, plus the MemberPrototype array that was looked for. Each form has a twin that also passes
 * a message to the base.
 */
using System;
using RaltaRix.Automation;
using Torrovio.Exceptions;

namespace RaltaRix.Design
{
	[Serializable()]
	public class CannotResolveMemberException : BaseApplicationException
	{
		private Type mType;
		private MemberPrototype[] mMemberPrototypes;
		private string mTypeName;

		public CannotResolveMemberException(Type type,
			MemberPrototype[] prototypes)
		{
			mType=type;
			// TypeName is read from the given Type, so a null type raises a NullReferenceException
			// before the exception is built.
			mTypeName=type.FullName;
			// The array reference is stored as given, not copied, so later changes by the caller
			// show through MemberPrototypes.
			mMemberPrototypes=prototypes;
		}

		public CannotResolveMemberException(Type type,
			MemberPrototype[] prototypes, string message)
			:base(message)
		{
			mType=type;
			mTypeName=type.FullName;
			mMemberPrototypes=prototypes;
		}

		/// <summary>
		/// The name-only constructors leave Type null, so consumers must fall back to TypeName.
		/// </summary>
		public CannotResolveMemberException(string typeName,
			MemberPrototype[] prototypes)
		{
			mTypeName=typeName;
			mMemberPrototypes=prototypes;
		}

		public CannotResolveMemberException(string typeName,
			MemberPrototype[] prototypes, string message)
			:base(message)
		{
			mTypeName=typeName;
			mMemberPrototypes=prototypes;
		}

		public Type Type
		{	
			get
			{	return mType;	}
		}

		public string TypeName
		{	
			get
			{	return mTypeName;	}
		}

		public MemberPrototype[] MemberPrototypes
		{
			get
			{	return mMemberPrototypes;	}
		}
	}
}
