/*
 * Presents a C# code fragment as a reflection MethodInfo that callers can invoke like any other
 * method. Invoke wraps the fragment in a generated class through GetScriptCode, compiles it with
 * ValidateScript, creates an instance of that class and calls its method with the target object.
 * Subclasses supply the method body, the return and parameter declarations, the parameter name and
 * any extra types whose assemblies must be referenced. The reflection overrides return fixed or
 * empty answers, because no compiled method stands behind this object. Compilation services are
 * resolved from the DI provider on each call rather than held as fields.
 */
using RaltaRix.DynamicMembers;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrovio.Scripting.MethodInfos
{
	public abstract class BaseScriptMethodInfo : MethodInfo, IScriptMethodInfo, ITorrovioMember
	{
		/// <summary>
		/// Names of the generated class and of its method. GetScriptCode writes them into the
		/// template and Invoke later looks both up by these names, so the two sides must stay the
		/// same.
		/// </summary>
		protected internal const string SCRIPT_TYPE_NAME = "Script";
		protected internal const string SCRIPT_METHOD_NAME = "RunScript";

		/// <summary>
		/// Placeholders in mScriptTemplate, each replaced with real text by GetScriptCode.
		/// </summary>
		protected internal const string SCRIPT_METHOD_NAME_TAG = "[SCRIPT-METHOD-NAME]";
		protected internal const string SCRIPT_TYPE_TAG = "[SCRIPT-TYPE-NAME]";
		protected internal const string RETURN_TYPE_TAG = "[RETURN-TYPE]";
		protected internal const string PARAMETER_CODE_TAG = "[PARAMETER-CODE]";
		protected internal const string SCRIPT_CODE_TAG = "[SCRIPT-CODE]";

		protected internal const string ADDITIONAL_USINGS_START_REGION = "#region Additional Usings";
		protected internal const string ADDITIONAL_USINGS_COMMENT = "// Write your usings here";
		protected internal const string ADDITIONAL_USINGS_TAG = "[ADDITIONAL-USINGS]";
		protected internal const string ADDITIONAL_USINGS_END_REGION = "#endregion";

		/// <summary>
		/// Source of the generated unit: fixed usings, a region where AdditionalUsings is inserted,
		/// then a class holding one public method whose return type, parameters and body come from
		/// the subclass. The class is declared outside any namespace, so Invoke can find it by the
		/// bare name Script.
		/// </summary>
		private static readonly string mScriptTemplate = "\r\n" +
				"\t\t\tusing System;\r\n" +
				"\t\t\tusing System.Collections;\r\n" +
				"\t\t\tusing System.Collections.Specialized;\r\n" +
				"\t\t\tusing System.Collections.Generic;\r\n" +
				"\t\t\tusing System.ComponentModel;\r\n" +
				"\t\t\tusing System.Data;\r\n" +
				"\t\t\tusing System.Diagnostics;\r\n" +
				"\t\t\tusing System.Drawing;\r\n" +
				"\t\t\tusing System.Globalization;\r\n" +
				"\t\t\tusing System.IO;\r\n" +
				"\t\t\tusing System.Linq;\r\n" +
				"\t\t\tusing System.Reflection;\r\n" +
				"\t\t\tusing System.Security;\r\n" +
				"\t\t\tusing System.Web;\r\n" +
				"\t\t\tusing System.Windows.Forms;\r\n" +
				"\t\t\tusing System.Xml;\r\n" +
				"\t\t\t" + ADDITIONAL_USINGS_START_REGION + "\r\n" +
				"\t\t\t" + ADDITIONAL_USINGS_COMMENT + "\r\n" +
				"\t\t\t" + ADDITIONAL_USINGS_TAG + "\r\n" +
				"\t\t\t" + ADDITIONAL_USINGS_END_REGION + "\r\n" +
				"\t\t\tusing RaltaRix.Utils.Extensions;\r\n" +
				"\t\t\tusing Torrovio.RaltaRix;\r\n\r\n" +
				"\t\t\tpublic class " + SCRIPT_TYPE_TAG + "\r\n" +
				"\t\t\t{\r\n" +
				"\t\t\t\tpublic " + RETURN_TYPE_TAG + " " + SCRIPT_METHOD_NAME_TAG + "(" + PARAMETER_CODE_TAG + ")\r\n" +
				"\t\t\t\t{\r\n" +
				"\t\t\t\t\t" + SCRIPT_CODE_TAG + "\r\n" +
				"\t\t\t\t}\r\n" +
				"\t\t\t}";

		/// <summary>
		/// The constructor is internal, so subclasses can only be declared inside this assembly.
		/// </summary>
		internal BaseScriptMethodInfo(IDIProvider diProvider)
		{
			mDIProvider = diProvider;
		}

		/// <summary>
		/// Returns the text that replaces SCRIPT_CODE_TAG, and sets the texts for the method's
		/// return type and parameter list.
		/// </summary>
		protected internal abstract string GetMethodBodyCode(string codeFragment, out string returnTypeName, out string parameterCode);
		protected internal abstract string ScriptParamName { get; }
		protected internal abstract bool RequiresLinqCompatibility { get; }
		/// <summary>
		/// Types whose assemblies are added as compile references on top of the project references.
		/// </summary>
		protected internal abstract IEnumerable<Type> GetIncludedTypes();

		/// <summary>
		/// These are the template lines just above and just below the inserted usings: the comment
		/// line and the closing #endregion.
		/// </summary>
		public string AdditionalUsingsStart
		{
			get
			{
				return ADDITIONAL_USINGS_COMMENT;
			}
		}

		public string AdditionalUsingsEnd
		{
			get
			{
				return ADDITIONAL_USINGS_END_REGION;
			}
		}

		/// <summary>
		/// Raw using directives pasted in place of ADDITIONAL_USINGS_TAG; GetScriptCode turns a
		/// null value into an empty string.
		/// </summary>
		public string AdditionalUsings { get; set; }

		/// <summary>
		/// A generated method has no attributes, so both overloads return an empty array and
		/// IsDefined is always false.
		/// </summary>
		public override object[] GetCustomAttributes(bool inherit)
		{
			return new Attribute[] { };
		}

		public override object[] GetCustomAttributes(Type attributeType, bool inherit)
		{
			return new Attribute[] { };
		}

		public override bool IsDefined(Type attributeType, bool inherit)
		{
			return false;
		}

		public override MethodImplAttributes GetMethodImplementationFlags()
		{
			return MethodImplAttributes.IL;
		}

		public override MethodInfo GetBaseDefinition()
		{
			return null;
		}

		public override ICustomAttributeProvider ReturnTypeCustomAttributes
		{
			get { return null; }
		}

		/// <summary>
		/// Both properties report the runtime type of this object, such as LinqIndexMethodInfo,
		/// because there is no real declaring class.
		/// </summary>
		public override Type DeclaringType
		{
			get { return GetType(); }
		}

		public override Type ReflectedType
		{
			get { return GetType(); }
		}

		/// <summary>
		/// Returns a default handle; nothing here refers to a runtime method.
		/// </summary>
		public override RuntimeMethodHandle MethodHandle
		{
			get { return new RuntimeMethodHandle(); }
		}

		public override MethodAttributes Attributes
		{
			get { return MethodAttributes.PrivateScope; }
		}

		/// <summary>
		/// Callers see a single string parameter, the code fragment, named by the subclass.
		/// </summary>
		public override ParameterInfo[] GetParameters()
		{
			return new DynamicParameterInfo[] { new DynamicParameterInfo(ScriptParamName, typeof(string), true, false, 0) };
		}

		/// <summary>
		/// obj is the object the script works on and parameters[0] holds the code fragment. The
		/// fragment is compiled, and RunScript is then called with obj in place of the fragment, so
		/// the generated method's parameter receives the target. For example, with
		/// LinqIndexMethodInfo and parameters {"2"}, the body return list.ElementAt(2); runs
		/// against obj.
		/// </summary>
		public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters,
			System.Globalization.CultureInfo culture)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			// The count must equal that of GetParameters, so exactly one argument is accepted.
			var expectedParams = GetParameters();
			if (parameters.Length != expectedParams.Length)
			{
				throw new ArgumentException($"Script method is expecting a {expectedParams.Length} parameter(s), but parameter count is {parameters.Length}", "parameters");
			}

			var codeFragment = string.Empty;
			if (parameters.Length > 0)
			{
				// A null fragment becomes an empty string; any other value is used through its
				// ToString.
				codeFragment = parameters[0] == null ? "" : parameters[0].ToString();
			}

			IAssembly scriptAssembly;
			// Compiles the source, or reuses the assembly already compiled for identical source,
			// and reports errors according to the container type.
			ValidateScript(codeFragment, out scriptAssembly);

			var scriptType = scriptAssembly.GetType(BaseScriptMethodInfo.SCRIPT_TYPE_NAME);
			if (scriptType == null)
			{
				throw new ApplicationException("Could not find script type.");
			}

			var instance = Activator.CreateInstance(scriptType);
			var runScriptMethodInfo = instance.GetType().GetMethod(BaseScriptMethodInfo.SCRIPT_METHOD_NAME, BindingFlags.Instance | BindingFlags.Public);
			if (runScriptMethodInfo == null)
			{
				throw new ApplicationException("Could not find RunScript method.");
			}
			// For subclasses that ask for it, obj is replaced by the LINQ compatibility service's
			// conversion before it is passed on.
			if (RequiresLinqCompatibility)
			{
				var linqCompatibilityService = mDIProvider.GetInstance<ILinqCompatibilityService>();
				obj = linqCompatibilityService.ConvertToLinqCompatibleObject(obj);
			}
			// Swaps the fragment for obj at position 0. This keeps the argument count at one,
			// matching the single parameter of RunScript.
			var args = new List<object>(parameters);
			if (args.Count > 0)
			{
				args.RemoveAt(0);
			}
			args.Insert(0, obj);

			return runScriptMethodInfo.Invoke(instance, args.ToArray());
		}

		/// <summary>
		/// Checks that a fragment compiles without running it. Blank fragments are accepted without
		/// compiling, while null throws.
		/// </summary>
		public virtual void ValidateScript(string codeFragment)
		{
			if (codeFragment == null)
			{
				throw new ArgumentNullException("codeFragment");
			}
			if (string.IsNullOrWhiteSpace(codeFragment))
			{
				return;
			}
			IAssembly throwAwayAssembly;
			ValidateScript(codeFragment, out throwAwayAssembly);
		}

		/// <summary>
		/// Produces the full source for a fragment by filling every placeholder in mScriptTemplate.
		/// </summary>
		public string GetScriptCode(string codeFragment)
		{
			if (codeFragment == null)
			{
				throw new ArgumentNullException("codeFragment");
			}

			if (AdditionalUsings == null)
			{
				AdditionalUsings = string.Empty;
			}

			string innerCode, returnTypeName, parameterCode;

			innerCode = GetMethodBodyCode(codeFragment, out returnTypeName, out parameterCode);

			// The fragment body is substituted last, so placeholder-like text inside it stays as
			// written. Text from AdditionalUsings is substituted first, so it passes through all
			// the later replacements.
			var result = mScriptTemplate.Replace(ADDITIONAL_USINGS_TAG, AdditionalUsings)
					.Replace(SCRIPT_TYPE_TAG, SCRIPT_TYPE_NAME)
					.Replace(SCRIPT_METHOD_NAME_TAG, SCRIPT_METHOD_NAME)
					.Replace(RETURN_TYPE_TAG, returnTypeName)
					.Replace(PARAMETER_CODE_TAG, parameterCode)
					.Replace(SCRIPT_CODE_TAG, innerCode);

			return result;
		}

		/// <summary>
		/// Writes a type as C# source text. Nested-type '+' separators become '.', generic
		/// definitions lose their backtick arity suffix, and arrays get [] after their element
		/// name. Any generic type that implements IEnumerable is written as IEnumerable of its
		/// first type argument, so List&lt;int&gt; becomes IEnumerable&lt;System.Int32&gt;.
		/// </summary>
		protected internal string GetCodeSafeTypeName(Type type)
		{
			if (type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
			{
				return "IEnumerable<" + GetCodeSafeTypeName(type.GenericTypeArguments[0]) + ">";
			}
			if (type.IsGenericType)
			{
				return type.GetGenericTypeDefinition().FullName.Split('`')[0].Replace('+', '.') + "<" + string.Join(", ", type.GenericTypeArguments.Select(GetCodeSafeTypeName)) + ">";
			}
			if (type.IsArray)
			{
				return GetCodeSafeTypeName(type.GetElementType()) + "[]";
			}
			return type.FullName.Replace('+', '.');
		}

		/// <summary>
		/// Compiles the generated source against the project references plus the assemblies of
		/// GetIncludedTypes. In a Workflow container errors throw; in any other container they are
		/// shown to the user.
		/// </summary>
		private void ValidateScript(string innerCode, out IAssembly scriptAssembly)
		{
			var script = GetScriptCode(innerCode);

			var serviceManager = mDIProvider.GetInstance<IContainerTypeService>();
			var errorBehavior = serviceManager.GetContainerType() == ContainerType.Workflow ? ErrorBehavior.Throw : ErrorBehavior.Display;

			var assemblyHelperService = mDIProvider.GetInstance<IAssemblyHelperService>();
			var projectReferencesService = mDIProvider.GetInstance<IScriptProjectReferencesService>();
			var references = projectReferencesService.GetReferencedAssemblies().ToList();
			references.AddRange(GetIncludedTypes().Select(t => assemblyHelperService.CreateWrapper(t.Assembly)));
			var runtimeScriptService = mDIProvider.GetInstance<IRuntimeScriptService>();
			scriptAssembly = runtimeScriptService.GetScriptAssembly(script, references, errorBehavior);
		}

		/// <summary>
		/// Used for every service lookup in this class, resolved at the moment of each call.
		/// </summary>
		protected readonly IDIProvider mDIProvider;
	}
}
