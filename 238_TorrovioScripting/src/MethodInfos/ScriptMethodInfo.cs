/*
 * Describes a script method whose body is the user's code fragment, returned as it is. The method
 * takes one parameter named obj of the input type. Its name is SCRIPT_METHOD_NAME from the base
 * class, its script parameter is "script", and it does not need LINQ compatibility.
 */
namespace Torrovio.Scripting.MethodInfos
{
    using System;
    using System.Collections.Generic;

    using RaltaRix;

    using Torrovio.Shared;

    public class ScriptMethodInfo
        : BaseScriptMethodInfo
    {
        private readonly Type mReturnType;
        private readonly Type mInputType;

        public ScriptMethodInfo(Type inputType, Type returnType, IDIProvider diProvider)
            : base(diProvider)
        {
            this.mInputType = inputType;
            this.mReturnType = returnType;
        }

        public override string Name => SCRIPT_METHOD_NAME;

        public override Type ReturnType => this.mReturnType;

        protected internal override string ScriptParamName => "script";

        protected internal override bool RequiresLinqCompatibility => false;

        protected internal override string GetMethodBodyCode(string codeFragment, out string returnTypeName, out string parameterCode)
        {
            // void is written as the keyword directly; every other type goes through
            // GetCodeSafeTypeName.
            returnTypeName = this.mReturnType == typeof(void) ? "void" : this.GetCodeSafeTypeName(this.mReturnType);
            string inputTypeName = this.GetCodeSafeTypeName(this.mInputType);
            parameterCode = inputTypeName + " obj";

            return codeFragment;
        }

        protected internal override IEnumerable<Type> GetIncludedTypes()
        {
            // Both the return type and the input type are reported, because the generated
            // signature uses them.
            return new Type[] { this.mReturnType, this.mInputType };
        }
    }
}
