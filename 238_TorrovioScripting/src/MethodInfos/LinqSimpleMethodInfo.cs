/*
 * Describes a LINQ call with no arguments on an input list. GetMethodBodyCode gives a single
 * "<input type> list" parameter, the given return type, and the body "return list.<name>();".
 * There are no parameters, the script parameter name is empty, and no types are included.
 */
namespace Torrovio.Scripting.MethodInfos
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Torrovio.RaltaRix.Query;
    using Torrovio.Shared;

    public class LinqSimpleMethodInfo
        : BaseScriptMethodInfo, ILinqMethodInfo
    {
        private readonly string mQueryName;
        private readonly Type mInputType;
        private readonly Type mReturnType;

        public LinqSimpleMethodInfo(string queryName, Type inputType, Type returnType, IDIProvider diProvider)
            : base(diProvider)
        {
            this.mQueryName = queryName;
            this.mInputType = inputType;
            this.mReturnType = returnType;
        }

        public override string Name => this.mQueryName;

        public override Type ReturnType => this.mReturnType;

        public override ParameterInfo[] GetParameters() => Array.Empty<ParameterInfo>();

        protected internal override string GetMethodBodyCode(string codeFragment, out string returnTypeName, out string parameterCode)
        {
            string inputTypeName = this.GetCodeSafeTypeName(this.mInputType);
            parameterCode = inputTypeName + " list";
            returnTypeName = this.GetCodeSafeTypeName(this.mReturnType);
            // The name "First" gives "return list.First();"; no lambda is generated because there
            // is no query text.
            return "return list." + this.mQueryName + "();";
        }

        protected internal override string ScriptParamName => string.Empty;

        protected internal override bool RequiresLinqCompatibility { get { return true; } }

        protected internal override IEnumerable<Type> GetIncludedTypes()
        {
            return Enumerable.Empty<Type>();
        }
    }
}
