/*
 * Turns an index fragment into a call of a named LINQ element method, such as ElementAt, on a
 * collection. The generated body takes the collection as list and returns
 * list.<query>(<fragment>). The target is converted for LINQ compatibility first, and no extra
 * assemblies are referenced beyond the defaults.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Scripting.MethodInfos
{
	public class LinqIndexMethodInfo : BaseScriptMethodInfo, Torrovio.RaltaRix.Query.ILinqMethodInfo
	{
		public LinqIndexMethodInfo(string queryName, Type inputType, Type returnType, IDIProvider diProvider)
			: base(diProvider)
		{
			mInputType = inputType;
			mQueryName = queryName;
			mReturnType = returnType;
		}

		public override string Name
		{
			get
			{
				return mQueryName;
			}
		}

		public override Type ReturnType
		{
			get
			{
				return mReturnType;
			}
		}

		/// <summary>
		/// For query ElementAt, input type List&lt;Ns.Foo&gt; and fragment 2, the parameter code
		/// becomes IEnumerable&lt;Ns.Foo&gt; list and the body becomes return list.ElementAt(2);.
		/// </summary>
		protected internal override string GetMethodBodyCode(string codeFragment, out string returnTypeName,
			out string parameterCode)
		{
			returnTypeName = GetCodeSafeTypeName(mReturnType);
			var parameterTypename = GetCodeSafeTypeName(mInputType);
			parameterCode = parameterTypename + " list";
			var result = "return list." + mQueryName + "(" + codeFragment + ");";
			return result;
		}

		protected internal override string ScriptParamName
		{
			get
			{
				return "index";
			}
		}

		protected internal override bool RequiresLinqCompatibility { get { return true; } }

		protected internal override IEnumerable<Type> GetIncludedTypes()
		{
			return Enumerable.Empty<Type>();
		}

		private readonly string mQueryName;
		private readonly Type mReturnType;
		private readonly Type mInputType;
	}
}
