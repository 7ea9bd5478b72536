/*
 * Assembly-level marker naming a type and method; the broker loader looks both up by name and
 * invokes the method statically without arguments, expecting an IFrameworkBroker.
 */
using System;

namespace Torrovio.Brokers.Platform.DotNet
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class DotNetFrameworkBrokerAttribute : Attribute
	{
		public DotNetFrameworkBrokerAttribute(string typeName, string methodName)
		{
			mTypeName = typeName;
			mMethodName = methodName;
		}

		public string TypeName { get { return mTypeName; } }
		public string MethodName { get { return mMethodName; } } 

		private string mTypeName;
		private string mMethodName;
	}
}
