/*
 * Describes a generated script method that calls a named LINQ method on an input list, with an
 * optional lambda built from the query text. The constructors fix the input type and pick the
 * return type: the input type itself, a custom code string, or an explicit type. UpdateParameters
 * rebuilds the extra query parameters, GetParameters puts a string "query" parameter in front of
 * them, and Invoke writes QueryString into that first slot. GetMethodBodyCode turns all this into
 * a parameter list, a return type name and a one-line return statement, and GetIncludedTypes
 * reports the types that generated code touches.
 */
namespace Torrovio.Scripting.MethodInfos
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using RaltaRix;
    using global::RaltaRix.DynamicMembers;

    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Query;
    using Torrovio.Shared;

    public class LinqQueryMethodInfo
        : BaseScriptMethodInfo, ILinqQueryMethodInfo
    {
        private readonly Type mInputType;
        private readonly bool mDeriveReturnType;
        private readonly string mCustomReturnCode;

        public LinqQueryMethodInfo(string queryName, Type inputType, LinqMethodType methodType, IDIProvider diProvider)
            : this(queryName, inputType, inputType, methodType, diProvider)
        {
            // The chained constructor set this to false, so it is switched on here afterwards;
            // GetMethodBodyCode then uses the input type's name as the return type.
            this.mDeriveReturnType = true;
            this.MethodType = methodType;
        }

        public LinqQueryMethodInfo(string queryName, Type inputType, Type returnType, string customReturnCode, LinqMethodType methodType, IDIProvider diProvider)
            : this(queryName, inputType, returnType, methodType, diProvider)
        {
            // Used as the return type text in the generated code, but only when it is not null or
            // whitespace; otherwise ReturnType's code-safe name is used.
            this.mCustomReturnCode = customReturnCode;
            this.MethodType = methodType;
        }

        /// <summary>
        /// Parameters that follow the input list; their order numbers start at 1 because
        /// GetParameters puts the query parameter at 0.
        /// </summary>
        public List<DynamicParameterInfo> QueryParameters { get; set; } = new List<DynamicParameterInfo>();

        public LinqQueryMethodInfo(string queryName, Type inputType, Type returnType, LinqMethodType methodType, IDIProvider diProvider)
            : base(diProvider)
        {
            this.Name = queryName;
            this.mInputType = inputType;
            this.ReturnType = returnType;
            this.mDeriveReturnType = false;
            this.MethodType = methodType;
        }

        /// <summary>
        /// When not null, Invoke writes this into parameters[0], replacing whatever the caller
        /// passed there.
        /// </summary>
        public string QueryString { get; set; }

        public void UpdateParameters(ParameterCollection parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Cleared first, so each call replaces the previous parameters instead of adding to
            // them.
            this.QueryParameters.Clear();

            // Starts at 1, so two parameters get orders 1 and 2 after the query parameter at 0.
            int order = 1;
            var typeResolutionService = this.mDIProvider.GetInstance<System.ComponentModel.Design.ITypeResolutionService>();

            foreach (Parameter parameter in parameters)
            {
                // The parameter type is found from its type name through the
                // ITypeResolutionService taken from the DI provider.
                var dynamicParam = new DynamicParameterInfo(parameter.Name, typeResolutionService.GetType(parameter.TypeName), true, false, order++);
                this.QueryParameters.Add(dynamicParam);
            }
        }

        public override string Name { get; }

        public override Type ReturnType { get; }

        public LinqMethodType MethodType { get; }

        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // An empty argument array is passed on unchanged, because there is no index 0 to
            // overwrite.
            if (this.QueryString != null && parameters.Length > 0)
            {
                // LINQ methods expect the script in index 0
                parameters[0] = this.QueryString;
            }

            return base.Invoke(obj, invokeAttr, binder, parameters, culture);
        }

        // Codefragment is the LINQ string
        protected internal override string GetMethodBodyCode(string codeFragment, out string returnTypeName, out string parameterCode)
        {
            string inputTypeName = this.GetCodeSafeTypeName(this.mInputType);

            // The return type is chosen in this order: the derived input type, then non-blank
            // custom code, then ReturnType.
            if (this.mDeriveReturnType)
            {
                returnTypeName = inputTypeName;
            }
            else if (!string.IsNullOrWhiteSpace(this.mCustomReturnCode))
            {
                returnTypeName = this.mCustomReturnCode;
            }
            else
            {
                returnTypeName = this.GetCodeSafeTypeName(this.ReturnType);
            }

            var parameterCodes = new List<string>(this.QueryParameters.Select(param => this.GetParameterTypeName(param.ParameterType) + " " + param.Name));

            // The input list always comes first, so a query parameter "int max" gives "<input
            // type> list, int max".
            parameterCodes.Insert(0, inputTypeName + " list");
            parameterCode = string.Join(", ", parameterCodes);

            // With Name "Count" and no fragment this gives "return list.Count();"; with fragment
            // "item.X > 1" and Name "Where" it gives "return list.Where(item => item.X > 1);".
            if (string.IsNullOrEmpty(codeFragment))
            {
                return "return list." + this.Name + "();";
            }
            else
            {
                return $"return list.{this.Name}(item => {codeFragment});";
            }
        }

        protected internal override string ScriptParamName => "query";

        protected internal override bool RequiresLinqCompatibility { get { return true; } }

        protected internal override IEnumerable<Type> GetIncludedTypes()
        {
            var list = new List<Type>();
            // The generic arguments of the return and input types are added, and so are the types
            // themselves; the same type can appear more than once.
            if (this.ReturnType.GenericTypeArguments is { Length: > 0 })
            {
                list.AddRange(this.ReturnType.GenericTypeArguments);
            }

            if (this.mInputType.GenericTypeArguments is { Length: > 0 })
            {
                list.AddRange(this.mInputType.GenericTypeArguments);
            }

            // Skip(1) drops the string query parameter that GetParameters always puts first.
            list.AddRange(this.GetParameters().Skip(1).Select(parameter => parameter.ParameterType));

            list.Add(this.ReturnType);
            list.Add(this.mInputType);

            return list;
        }

        public override ParameterInfo[] GetParameters()
        {
            // ToList works on a copy, so inserting the query parameter leaves QueryParameters
            // unchanged; each call builds a new array.
            var parameters = this.QueryParameters.ToList();
            var lfParam = new DynamicParameterInfo(this.ScriptParamName, typeof(string), true, false, 0)
            {
                CustomEditorType = "Torrovio.Scripting.Design.UI.Editors.LinqEditor, Torrovio.Scripting.Design"
            };

            parameters.Insert(0, lfParam);

            return parameters.ToArray();
        }

        /// <summary>
        /// Maps int, float and bool to their keywords and string to "String"; every other type uses
        /// its FullName.
        /// </summary>
        private string GetParameterTypeName(Type type)
        {
            if (typeof(int) == type)
            {
                return "int";
            }

            if (typeof(float) == type)
            {
                return "float";
            }

            if (typeof(bool) == type)
            {
                return "bool";
            }

            if (typeof(string) == type)
            {
                return "String";
            }

            return type.FullName!;
        }
    }
}
