/*
 * Builds CodeDOM trees for generated classes and interfaces, renders them to C# source, and
 * prepares compiler settings for turning that source into in-memory .NET Framework class
 * libraries. Callers create a type with GenerateClass or GenerateInterface, then add constructors,
 * methods, properties, events and attributes through the member helpers, optionally wiring in
 * IDisposable or IComponent. They render the result with GenerateObjectCode and tidy the text with
 * UpdateGeneratedCode. Compilation goes through GetCodeDomProvider and GetCompilerParameters,
 * whose /lib search paths come from the reference-assembly folder and from registry-listed
 * assembly folders, cached per framework version in two static dictionaries. ConvertName is the
 * common step that turns arbitrary text into identifier-safe names for namespaces and parameters.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

namespace RaltaRix.Utils;

/// <summary>
/// Static helper with no instance state; the only shared state is the two per-version dictionaries
/// and the writable DYNAMIC_NAMESPACE_PREFIX.
/// </summary>
public static class CodeDomHelper
{
    #region Private Members

    private const string DISPOSE_METHOD = "Dispose";
    /// <summary>
    /// Registry path format under HKEY_LOCAL_MACHINE; {0} receives a framework folder name, which
    /// GetAssemblyFolders always sets to NET_40_VER.
    /// </summary>
    private const string ASSEMBLY_FOLDERS_EX_KEY = @"SOFTWARE\Microsoft\.NETFramework\{0}\AssemblyFoldersEx";
    /// <summary>
    /// Registry value read when a subkey's default value is missing or empty.
    /// </summary>
    private const string ALL_ASSEMBLIES_IN_VALUE = "All Assemblies In";
    private const string NET_40_VER = "v4.0.30319";
    private const string DOT_NET_BASE_ERROR = ".NET base is not found.";
    private const string DOT_NET_BASE_PATH_ERROR = ".NET base installation path is not found.";
    private const string INVALID_TYPE_ERROR = "Invalid CodeDom object type: {0}";
    /// <summary>
    /// Traced only when the compiler writes to a file rather than to memory; {0} receives the
    /// output assembly path.
    /// </summary>
    private const string FILE_COMPILE_ERROR = "Unable to generate '{0}' assembly (it's most likely already in-use).";
    private const string COMPILER_ERROR = "Compiler errors:\r\n";
    /// <summary>
    /// Per-entry formats for compiler messages (number, kind, line, text); the CR form is used for
    /// every entry except the last, so the report has no trailing line break.
    /// </summary>
    private const string COMPILER_ERROR_FORMAT_CR = "\t{0} - {1} - line # {2} - {3}\r\n";
    private const string COMPILER_ERROR_FORMAT = "\t{0} - {1} - line # {2} - {3}";
    private const string COMPILER_ERROR_ERROR = "error";
    private const string COMPILER_ERROR_WARNING = "warning";
    /// <summary>
    /// Replacement for every character that ConvertName rejects.
    /// </summary>
    private const char REPLACE_WITH_CHAR = '_';
    internal const string MARKER_PREFIX = "// ";
    internal const string MARKER_START = " marker start";
    internal const string MARKER_END = " marker end";
    internal const string MARKER_SEPARATOR = "::";
    /// <summary>
    /// Prepended to a property name to form its generated backing field, so a property Count is
    /// stored in mCount.
    /// </summary>
    public const string FIELD_PREFIX = "m";
    public const string NO_WARNING_67 = "CS0067";
    public const string WARNING_67_OFF = "#pragma warning disable 67";
    public const string WARNING_67_ON = "#pragma warning restore 67";

    /// <summary>
    /// Per-version caches consulted by GetDotNetPath and GetAssemblyFolders; being static, they are
    /// shared by every caller in the process.
    /// </summary>
    private static readonly Dictionary<FrameworkVersion, string> mDotNetPaths = new(6);
    private static readonly Dictionary<FrameworkVersion, List<string>> mAssemblyFolders = new(6);

    #region GetDotNetPath

    /// <summary>
    /// Returns the reference assembly directory for a framework version: Program Files (x86) when
    /// that variable is set, otherwise the plain Program Files folder, followed by the
    /// .NETFramework reference path and a folder such as v4.5. Only v4, v45 and v46 are accepted;
    /// any other value throws ArgumentException, which then also escapes from
    /// GetCompilerParameters. The directory is not checked for existence.
    /// </summary>
    private static string GetDotNetPath(FrameworkVersion frameworkVersion)
    {
        if (mDotNetPaths.ContainsKey(frameworkVersion))
        {
            return mDotNetPaths[frameworkVersion];
        }

        string name = frameworkVersion switch
        {
            FrameworkVersion.v4 => "v4.0",
            FrameworkVersion.v45 => "v4.5",
            FrameworkVersion.v46 => "v4.6",
            _ => throw new ArgumentException("Unknown framework version: " + frameworkVersion.ToString()),
        };
        // ProgramFiles(x86) exists only on 64-bit Windows; when it is absent the value is null or
        // empty and the regular Program Files folder is used instead.
        string refAssembliesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");

        if (string.IsNullOrEmpty(refAssembliesPath))
        {
            refAssembliesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }

        // GetFullPath normalizes the combined path before the version folder name is appended.
        refAssembliesPath = Path.GetFullPath(Path.Combine(refAssembliesPath, @"Reference Assemblies\Microsoft\Framework\.NETFramework"));
        refAssembliesPath = Path.Combine(refAssembliesPath, name);

        return refAssembliesPath;
    }

    #endregion

    #region GetAssemblyFolders

    /// <summary>
    /// Collects extra assembly directories registered under the AssemblyFoldersEx key so the
    /// compiler can resolve references outside the framework folder. Each subkey names one
    /// registered location, and its directory comes from the default value or, failing that, from
    /// the All Assemblies In value. Paths are normalized, de-duplicated and kept only if the
    /// directory exists. Failures opening a key are published through Diagnostic and then rethrown.
    /// </summary>
    private static List<string> GetAssemblyFolders(FrameworkVersion frameworkVersion)
    {
        if (mAssemblyFolders.ContainsKey(frameworkVersion))
        {
            return mAssemblyFolders[frameworkVersion];
        }

        // A version not listed in the switch leaves this list empty, so no registry key is read
        // and an empty result is cached.
        List<string> netVersions = new(4);

        switch (frameworkVersion)
        {
            case FrameworkVersion.v4:
            case FrameworkVersion.v45:
            case FrameworkVersion.v46:

                netVersions.Add(NET_40_VER);

                break;
        }

        List<string> assemblyFolders = new(4);

        foreach (string netVersionName in netVersions)
        {
            string keyName = string.Format(ASSEMBLY_FOLDERS_EX_KEY, netVersionName);

            RegistryKey assemblyFoldersExKey;

            try
            {
                // OpenSubKey returns null for a missing key, which is handled below; only
                // exceptions such as access failures reach the catch.
                assemblyFoldersExKey = Registry.LocalMachine.OpenSubKey(keyName);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                throw;
            }

            if (assemblyFoldersExKey != null)
            {
                string[] subKeys;

                try
                {
                    subKeys = assemblyFoldersExKey.GetSubKeyNames();
                }
                finally
                {
                    // The parent key is closed as soon as the names are read; each subkey is then
                    // reopened from the root by its full path.
                    assemblyFoldersExKey.Close();
                }

                if (subKeys != null && subKeys.Length > 0)
                {
                    foreach (string subKey in subKeys)
                    {
                        RegistryKey regSubKey;

                        try
                        {
                            regSubKey = Registry.LocalMachine.OpenSubKey(keyName + @"\" + subKey);
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.PublishException(ex);
                            throw;
                        }

                        if (regSubKey != null)
                        {
                            try
                            {
                                // string.Empty asks for the key's default value; a value that is
                                // not a string becomes null through the as cast and falls through
                                // to the next lookup.
                                string path = regSubKey.GetValue(string.Empty) as string;

                                if (string.IsNullOrEmpty(path))
                                {
                                    path = regSubKey.GetValue(ALL_ASSEMBLIES_IN_VALUE) as string;
                                }

                                if (!string.IsNullOrEmpty(path))
                                {
                                    // Doubled backslashes collapse to one and a single trailing
                                    // backslash is removed, so a stored value with and without a
                                    // trailing backslash ends up as the same string for the
                                    // Contains check.
                                    path = path.Replace(@"\\", @"\");

                                    if (path.EndsWith(@"\"))
                                    {
                                        path = path[0..^1];
                                    }

                                    // Contains compares exactly, so two paths that differ only in
                                    // letter case are both kept.
                                    if (!assemblyFolders.Contains(path) && Directory.Exists(path))
                                    {
                                        assemblyFolders.Add(path);
                                    }
                                }
                            }
                            finally
                            {
                                regSubKey.Close();
                            }
                        }
                    }
                }
            }
        }

        // The list is stored even when empty, so a missing registry key is not read again for this
        // version, and the same list object is handed to every later caller.
        mAssemblyFolders.Add(frameworkVersion, assemblyFolders);

        return assemblyFolders;
    }

    #endregion

    #endregion

    #region Name Space Helpers

    /// <summary>
    /// Public and writable; GetDynamicTypeNamespace reads it on every call, so a change affects
    /// only namespaces produced afterwards.
    /// </summary>
    public static string DYNAMIC_NAMESPACE_PREFIX = "Dynamic.";

    #region GenerateClass (private)

    /// <summary>
    /// Shared core of the two public GenerateClass overloads. When defaultConstructor is false and
    /// a base Type is given, it mirrors each non-private base constructor, copying its parameters
    /// and forwarding them to base(...); otherwise it adds one public parameterless constructor. A
    /// supplied base Type takes priority over the comma-separated name list. The declaration is
    /// added to codeNamespace when one is given and is returned either way; an empty name throws.
    /// </summary>
    private static CodeTypeDeclaration GenerateClass(CodeNamespace codeNamespace,
        string name, string baseTypeFullNames, Type baseType, bool defaultConstructor, bool sealedClass)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        CodeTypeDeclaration codeClass = new()
        {
            IsClass = true,
            Name = name,
            Attributes = MemberAttributes.Public
        };

        if (sealedClass)
        {
            codeClass.TypeAttributes |= TypeAttributes.Sealed;
        }

        bool addDefaultConstructor = false;
        // Mirroring needs a real Type to reflect over, so a class based only on type names never
        // gets inherited constructors.
        bool inheritConstructors = !defaultConstructor && (baseType != null);

        if (inheritConstructors)
        {
            // can't inherit base types from destination types if that destination type has to be sealed
            bool derivedTypeIsSealed = ((codeClass.TypeAttributes & TypeAttributes.Sealed) == TypeAttributes.Sealed);

            // NonPublic is included so protected and internal base constructors are mirrored too,
            // not only public ones.
            BindingFlags constructorFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            ConstructorInfo[] constructors = baseType.GetConstructors(constructorFlags);

            if (constructors != null)
            {
                foreach (ConstructorInfo constructor in constructors)
                {
                    // A private base constructor cannot be called from a derived class, so it is
                    // not mirrored.
                    if (constructor.IsPrivate)
                    {
                        continue;
                    }

                    CodeConstructor code = new();

                    // Public base constructors stay public even on a sealed class; non-public ones
                    // get a CodeDOM access level chosen below.
                    if (constructor.IsPublic)
                    {
                        code.Attributes = MemberAttributes.Public;
                    }
                    else
                    {
                        if (derivedTypeIsSealed)
                        {
                            // sealed types can't have families constructure
                            code.Attributes = MemberAttributes.Private;
                        }
                        else if (constructor.IsPrivate)
                        {
                            code.Attributes = MemberAttributes.Private;
                        }
                        else if (constructor.IsFamilyOrAssembly)
                        {
                            code.Attributes = MemberAttributes.FamilyOrAssembly;
                        }
                        else if (constructor.IsFamilyAndAssembly)
                        {
                            code.Attributes = MemberAttributes.FamilyAndAssembly;
                        }
                        else
                        {
                            code.Attributes = ((constructor.Attributes & MethodAttributes.Private) == MethodAttributes.Private && (constructor.Attributes & MethodAttributes.FamANDAssem) == MethodAttributes.FamANDAssem)
                                ? MemberAttributes.Family
                                : MemberAttributes.Family;
                        }
                    }

                    // GenerateMethodParameters appends the copied parameters to this constructor,
                    // with names passed through ConvertName, and returns them in declaration order
                    // so they can be forwarded by name.
                    CodeParameterDeclarationExpression[] constructorParameters = GenerateMethodParameters(code, constructor.GetParameters());

                    if (constructorParameters != null)
                    {
                        if (constructorParameters != null && constructorParameters.Length > 0)
                        {
                            foreach (CodeParameterDeclarationExpression param in constructorParameters)
                            {
                                // Each parameter is forwarded by its own name: a base constructor
                                // (int count, string name) yields a derived constructor with the
                                // same parameters calling base(count, name).
                                code.BaseConstructorArgs.Add(new CodeVariableReferenceExpression(param.Name));
                            }
                        }
                        else
                        {
                            // A parameterless base constructor gets one empty snippet argument, so
                            // the generated constructor still carries an explicit base() call.
                            code.BaseConstructorArgs.Add(new CodeSnippetExpression(string.Empty));
                        }
                    }

                    codeClass.Members.Add(code);

                    // Despite its name, this flag records that at least one constructor was
                    // mirrored; it stays false when the base has only private constructors.
                    addDefaultConstructor = true;
                }
            }
        }

        // Fallback for a base whose constructors are all private, which would otherwise leave the
        // class with no constructor at all: a public parameterless one is added instead.
        if (inheritConstructors && !addDefaultConstructor)
        {
            defaultConstructor = true;
        }

        // Also covers the name-only overload, which always passes defaultConstructor true, and the
        // Type overload called with a null base.
        if (defaultConstructor || (baseType == null))
        {
            // every class needs a constructor.
            CodeConstructor constructor = new()
            {
                Attributes = MemberAttributes.Public
            };

            codeClass.Members.Add(constructor);
        }

        // When a Type is given, the name list is ignored entirely.
        if (baseType != null)
        {
            codeClass.BaseTypes.Add(baseType);
        }
        else if (!string.IsNullOrEmpty(baseTypeFullNames))
        {
            // The list is split on commas and each part trimmed, so "BaseA, IFoo" adds BaseA and
            // IFoo as two separate base references.
            string[] baseTypes = baseTypeFullNames.Split(',');

            foreach (string baseTypeFullName in baseTypes)
            {
                codeClass.BaseTypes.Add(baseTypeFullName.Trim());
            }
        }

        // Without a namespace the declaration is only returned, not attached anywhere.
        if (codeNamespace != null)
        {
            codeNamespace.Types.Add(codeClass);
        }

        return codeClass;

    }

    #endregion

    #region GetIdFromUniqueId

    /// <summary>
    /// Keeps only the text after the last backslash of the identity, so Root\Sub\Item becomes a new
    /// identity Item. An identity without any backslash is returned as the same instance.
    /// </summary>
    private static ComponentIdentity GetIdFromUniqueId(ComponentIdentity compId)
    {
        int startIndexOfCompId = compId.ToString().LastIndexOf("\\");

        if (startIndexOfCompId == -1)
        {
            return compId;
        }

        ComponentIdentity tempId = new(compId.ToString().Substring(startIndexOfCompId + 1));

        return tempId;
    }

    #endregion

    #region GetDynamicTypeName

    /// <summary>
    /// Builds the namespace for a component's generated types from the prefix plus the last
    /// backslash-separated segment run through ConvertName. For example, Root\Sub\My Comp gives
    /// Dynamic.My_Comp, because a space is neither a letter nor a digit. A null or empty identity
    /// throws.
    /// </summary>
    public static string GetDynamicTypeNamespace(ComponentIdentity compId)
    {
        if (ComponentIdentity.IsNullOrEmpty(compId))
        {
            throw new ArgumentNullException(nameof(compId));
        }

        ComponentIdentity compTempId = GetIdFromUniqueId(compId);

        return DYNAMIC_NAMESPACE_PREFIX + ConvertName(compTempId.ToString());
    }

    #endregion

    #region IsPublic

    /// <summary>
    /// Type declarations keep their visibility in TypeAttributes while members use
    /// MemberAttributes, so each is tested against its own flag set. The member test compares
    /// against the whole Public value, so a member carrying only Final, with no access bits set,
    /// reads as not public.
    /// </summary>
    public static bool IsPublic(CodeTypeMember codeObject)
    {
        if (codeObject == null)
        {
            throw new ArgumentNullException(nameof(codeObject));
        }

        bool isPublic;

        if (codeObject is CodeTypeDeclaration classDeclaration)
        {
            isPublic = ((classDeclaration.TypeAttributes & TypeAttributes.Public) == TypeAttributes.Public);
        }
        else
        {
            isPublic = ((codeObject.Attributes & MemberAttributes.Public) == MemberAttributes.Public);
        }

        return isPublic;
    }

    #endregion

    #region GenerateClass

    /// <summary>
    /// Creates a class whose bases are given only by comma-separated names; it always gets a single
    /// public parameterless constructor, because there is no Type to reflect over.
    /// </summary>
    public static CodeTypeDeclaration GenerateClass(CodeNamespace codeNamespace, string name,
        string baseTypes, bool sealedClass)
    {
        return GenerateClass(codeNamespace, name, baseTypes, null, true, sealedClass);
    }

    #endregion

    #region GenerateClass

    /// <summary>
    /// Creates a class that derives from a real Type and mirrors its callable constructors; passing
    /// null for baseType yields a class with no base and a public parameterless constructor.
    /// </summary>
    public static CodeTypeDeclaration GenerateClass(CodeNamespace codeNamespace, string name,
        Type baseType, bool sealedClass)
    {
        return GenerateClass(codeNamespace, name, null, baseType, false, sealedClass);
    }

    #endregion

    #region GenerateInterface

    /// <summary>
    /// Adds a public interface to the namespace. Unlike GenerateClass, the namespace is required
    /// here, and baseType is taken as a single name with no comma splitting.
    /// </summary>
    public static CodeTypeDeclaration GenerateInterface(CodeNamespace codeNamespace, string name, string baseType)
    {
        if (codeNamespace == null)
        {
            throw new ArgumentNullException(nameof(codeNamespace));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        CodeTypeDeclaration codeInterface = new()
        {
            IsInterface = true,
            Name = name,
            Attributes = MemberAttributes.Public
        };

        if (!string.IsNullOrEmpty(baseType))
        {
            codeInterface.BaseTypes.Add(baseType);
        }

        codeNamespace.Types.Add(codeInterface);

        return codeInterface;
    }

    #endregion

    #endregion

    #region Code DOM Object Helpers

    #region GenerateConstructor

    /// <summary>
    /// Passes null for the params array, so the constructor is created without parameters.
    /// </summary>
    public static CodeConstructor GenerateConstructor(CodeTypeDeclaration codeDeclaration)
    {
        return GenerateConstructor(codeDeclaration, null);
    }

    /// <summary>
    /// Adds a public constructor to the declaration before its parameters are filled, so the
    /// returned object is already attached. Parameter types and names are copied from reflection as
    /// they are, without ConvertName and without any ref or out direction, unlike
    /// GenerateMethodParameters; the body is left empty for the caller to fill.
    /// </summary>
    public static CodeConstructor GenerateConstructor(CodeTypeDeclaration codeDeclaration, params ParameterInfo[] parameters)
    {
        if (codeDeclaration == null)
        {
            throw new ArgumentNullException(nameof(codeDeclaration));
        }

        CodeConstructor ctor = new()
        {
            Attributes = MemberAttributes.Public
        };

        codeDeclaration.Members.Add(ctor);

        if (parameters != null && parameters.Length > 0)
        {
            CodeParameterDeclarationExpressionCollection ctorParams = new();

            foreach (ParameterInfo param in parameters)
            {
                ctorParams.Add(new CodeParameterDeclarationExpression(param.ParameterType, param.Name));
            }

            ctor.Parameters.AddRange(ctorParams);
        }

        return ctor;
    }

    #endregion

    #region GenerateMethod

    /// <summary>
    /// Adds a public, final (non-overridable) method. A null or empty return type name, or one
    /// naming void by short or full name, leaves the method returning void; anything else, such as
    /// System.String, is used as a type name.
    /// </summary>
    public static CodeMemberMethod GenerateMethod(CodeTypeDeclaration codeDeclaration, string name, string returnType)
    {
        if (codeDeclaration == null)
        {
            throw new ArgumentNullException(nameof(codeDeclaration));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        CodeMemberMethod method = new()
        {
            Name = name,
            Attributes = MemberAttributes.Public | MemberAttributes.Final
        };

        if (!string.IsNullOrEmpty(returnType) &&
            returnType != typeof(void).Name &&
            returnType != typeof(void).FullName)
        {
            method.ReturnType = new CodeTypeReference(returnType);
        }

        codeDeclaration.Members.Add(method);

        return method;
    }

    /// <summary>
    /// Variant with a Type return and a choice of final. When isFinal is false only Public is set,
    /// so the method is emitted as overridable. A null Type or typeof(void) gives a void method.
    /// </summary>
    public static CodeMemberMethod GenerateMethod(CodeTypeDeclaration codeDeclaration, string name, Type returnType, bool isFinal)
    {
        if (codeDeclaration == null)
        {
            throw new ArgumentNullException(nameof(codeDeclaration));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        CodeMemberMethod method = new() { Name = name };

        if (isFinal)
        {
            method.Attributes = MemberAttributes.Public | MemberAttributes.Final;
        }
        else
        {
            method.Attributes = MemberAttributes.Public;
        }

        if (returnType != null && returnType != typeof(void))
        {
            method.ReturnType = new CodeTypeReference(returnType);
        }

        codeDeclaration.Members.Add(method);

        return method;
    }

    #endregion

    #region GenerateMethodParameters

    /// <summary>
    /// Converts reflected parameters to CodeDOM declarations and appends each to method.Parameters
    /// in order. It also returns them as an array of the same length, so callers can refer to them
    /// by name. Names come from ParamInfoHelper.GetName and then pass through ConvertName. A null
    /// array returns null and adds nothing; an empty array returns an empty array.
    /// </summary>
    public static CodeParameterDeclarationExpression[] GenerateMethodParameters(
        CodeMemberMethod method, ParameterInfo[] parameters)
    {
        if (method == null)
        {
            throw new ArgumentNullException(nameof(method));
        }

        if (parameters == null)
            return null;

        CodeParameterDeclarationExpression[] codeParameters =
            new CodeParameterDeclarationExpression[parameters.Length];

        for (int i = 0; i < parameters.Length; ++i)
        {
            ParameterInfo param = parameters[i];

            string paramName = ParamInfoHelper.GetName(param);

            paramName = ConvertName(paramName);

            CodeParameterDeclarationExpression codeParam =
                new(param.ParameterType, paramName);

            codeParameters[i] = codeParam;

            // Direction mapping: both in and out flags give ref, out alone gives out, and anything
            // else gives In, which C# writes with no modifier.
            if (param.IsIn && param.IsOut)
            {
                codeParam.Direction = FieldDirection.Ref;
            }
            else
            {
                if (param.IsOut)
                {
                    codeParam.Direction = FieldDirection.Out;
                }
                else
                {
                    codeParam.Direction = FieldDirection.In;
                }
            }

            method.Parameters.Add(codeParam);
        }

        return codeParameters;
    }

    /// <summary>
    /// Variant taking CodeDomParameterInfo descriptors, each converted by its own ToCodeExpression.
    /// A non-negative Position inserts at that index and shifts later parameters, so inserts take
    /// effect in array order; an index past the current count makes the collection throw. A
    /// negative Position appends.
    /// </summary>
    public static CodeParameterDeclarationExpression[] GenerateMethodParameters(
        CodeMemberMethod method, params CodeDomParameterInfo[] parameters)
    {
        if (method == null)
        {
            throw new ArgumentNullException(nameof(method));
        }

        if (parameters == null)
            return null;

        CodeParameterDeclarationExpression[] codeParameters = new CodeParameterDeclarationExpression[parameters.Length];
        for (int i = 0; i < parameters.Length; ++i)
        {
            CodeDomParameterInfo param = parameters[i];

            CodeParameterDeclarationExpression codeParam = param.ToCodeExpression();

            codeParameters[i] = codeParam;

            if (param.Position >= 0)
            {
                method.Parameters.Insert(param.Position, codeParam);
            }
            else
            {
                method.Parameters.Add(codeParam);
            }
        }

        return codeParameters;
    }

    #endregion

    #region GenerateProperty

    /// <summary>
    /// The return type is referenced by its assembly-qualified name, and a getter is always
    /// generated.
    /// </summary>
    public static CodeMemberProperty GenerateProperty(CodeTypeDeclaration codeDeclaration, string name, Type returnType, bool setter)
    {
        return GenerateProperty(codeDeclaration, name, returnType.AssemblyQualifiedName, true, setter);
    }

    /// <summary>
    /// String-typed variant that always generates a getter.
    /// </summary>
    public static CodeMemberProperty GenerateProperty(CodeTypeDeclaration codeDeclaration, string name, string returnType, bool setter)
    {
        return GenerateProperty(codeDeclaration, name, returnType, true, setter);
    }

    /// <summary>
    /// Adds a private backing field named FIELD_PREFIX plus the property name, then a public final
    /// property of the same type. Its getter returns this.field and its setter assigns value to it,
    /// so Count gets a field mCount. The field is added even when both flags are false, and no
    /// check is made for an existing member with either name. A null return type throws, while an
    /// empty string passes the check.
    /// </summary>
    public static CodeMemberProperty GenerateProperty(CodeTypeDeclaration codeDeclaration, string name, string returnType, bool getter, bool setter)
    {
        if (codeDeclaration == null)
        {
            throw new ArgumentNullException(nameof(codeDeclaration));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        if (returnType == null)
        {
            throw new ArgumentNullException(nameof(returnType));
        }

        CodeMemberField field = new()
        {
            Name = FIELD_PREFIX + name,
            Attributes = MemberAttributes.Private,
            Type = new CodeTypeReference(returnType)
        };
        // The field goes into Members before the property, which keeps it first in the output
        // because GenerateObjectCode renders with VerbatimOrder.
        codeDeclaration.Members.Add(field);

        CodeMemberProperty property = new()
        {
            Name = name,
            Attributes = MemberAttributes.Public | MemberAttributes.Final,
            Type = new CodeTypeReference(returnType)
        };

        if (getter)
        {
            property.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name)));
        }

        if (setter)
        {
            property.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name),
                                                        new CodePropertySetValueReferenceExpression()));
        }

        codeDeclaration.Members.Add(property);

        return property;
    }

    #endregion

    #region GenerateEvent

    /// <summary>
    /// Adds a public final event of the given delegate type, such as EventHandler. With
    /// serviceEnablement the event gets MemberVisibilityAttribute with the fully qualified
    /// AlwaysHidden member of MemberVisibilityLevel as its argument. That argument is written as a
    /// snippet, so the generated file needs no namespace import for it.
    /// </summary>
    public static CodeMemberEvent GenerateEvent(CodeTypeDeclaration codeDeclaration,
        string name, Type type, bool serviceEnablement)
    {
        if (codeDeclaration == null)
        {
            throw new ArgumentNullException(nameof(codeDeclaration));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        CodeMemberEvent evt = new()
        {
            Name = name,
            Type = new CodeTypeReference(type),
            Attributes = MemberAttributes.Public | MemberAttributes.Final
        };

        if (serviceEnablement)
        {
            CodeAttributeDeclaration attribDecl =
                new(typeof(MemberVisibilityAttribute).FullName,
                new CodeAttributeArgument(new CodeSnippetExpression(typeof(MemberVisibilityLevel).FullName + "." + MemberVisibilityLevel.AlwaysHidden.ToString())));

            evt.CustomAttributes.Add(attribDecl);
        }

        codeDeclaration.Members.Add(evt);

        return evt;
    }

    #endregion

    #region GenerateIDisposable

    /// <summary>
    /// Makes a declaration implement IDisposable and returns the Dispose method to fill. The
    /// interface is added to BaseTypes only if no existing reference has the full name
    /// System.IDisposable. For a class, an existing public, parameterless, void Dispose is reused;
    /// otherwise a final one is generated and, with serviceEnablement, hidden with
    /// MemberVisibilityAttribute. For an interface nothing else is added and null is returned.
    /// </summary>
    public static CodeMemberMethod GenerateIDisposable(CodeTypeDeclaration codeDeclaration, bool serviceEnablement)
    {
        if (codeDeclaration == null)
        {
            throw new ArgumentNullException(nameof(codeDeclaration));
        }

        #region Declaring class type for IDisposable

        bool hasDisposableType = false;

        foreach (CodeTypeReference typeRef in codeDeclaration.BaseTypes)
        {
            if (typeRef.BaseType == typeof(IDisposable).FullName)
            {
                hasDisposableType = true;
                break;
            }
        }

        if (!hasDisposableType)
        {
            codeDeclaration.BaseTypes.Add(typeof(IDisposable));
        }

        #endregion

        #region Generating Dispose method

        CodeMemberMethod dispose = null;

        if (codeDeclaration.IsClass)
        {
            foreach (CodeTypeMember member in codeDeclaration.Members)
            {
                if (member is CodeMemberMethod method)
                {
                    // A method created without an explicit return type reports System.Void as its
                    // return base type, so a Dispose method made earlier by GenerateMethod with no
                    // return type matches here.
                    if (method.Name == DISPOSE_METHOD &&
                        method.ReturnType.BaseType ==
                        typeof(void).FullName &&
                        IsPublic(method) &&
                        method.Parameters.Count == 0)
                    {
                        dispose = method;
                        break;
                    }
                }
            }

            if (dispose == null)
            {
                // Uses the Type overload with a null return and isFinal true. The attribute below
                // is applied only to a newly created method, never to a reused one.
                dispose = GenerateMethod(codeDeclaration, DISPOSE_METHOD, null, true);

                if (serviceEnablement)
                {
                    CodeAttributeDeclaration attribDecl =
                        new(typeof(MemberVisibilityAttribute).FullName,
                        new CodeAttributeArgument(new CodeSnippetExpression(typeof(MemberVisibilityLevel).FullName + "." + MemberVisibilityLevel.AlwaysHidden.ToString())));

                    dispose.CustomAttributes.Add(attribDecl);
                }
            }
        }
        #endregion

        return dispose;
    }

    #endregion

    #region GenerateIComponent

    /// <summary>
    /// Makes a declaration implement IComponent and, for a class, supplies its members: a private
    /// ISite field, a Site property, a Disposed event, and a Dispose method that raises that event.
    /// Returns the Site property, or null for an interface, which only gets the base type.
    /// serviceEnablement hides the property, the event and a newly made Dispose through
    /// MemberVisibilityAttribute.
    /// </summary>
    public static CodeMemberProperty GenerateIComponent(CodeTypeDeclaration codeDeclaration, bool serviceEnablement)
    {
        if (codeDeclaration == null)
        {
            throw new ArgumentNullException(nameof(codeDeclaration));
        }

        #region Declaring class type for IComponent

        bool hasComponentType = false;

        foreach (CodeTypeReference typeRef in codeDeclaration.BaseTypes)
        {
            if (typeRef.BaseType == typeof(IComponent).FullName)
            {
                hasComponentType = true;
                break;
            }
        }

        if (!hasComponentType)
        {
            codeDeclaration.BaseTypes.Add(typeof(IComponent));
        }

        #endregion

        #region Generating Site property for IComponent

        CodeMemberProperty site = null;

        if (codeDeclaration.IsClass)
        {
            // Probes for a free field name by appending underscores: if mSite exists, mSite_ is
            // tried, then mSite__. Only fields are checked, not properties or methods.
            string fieldName = "mSite";

            while (true)
            {
                bool found = false;

                foreach (CodeTypeMember member in codeDeclaration.Members)
                {
                    if (member is CodeMemberField && member.Name == fieldName)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    break;
                }

                fieldName += "_";
            }

            CodeMemberField field = new()
            {
                Name = fieldName,
                Type = new CodeTypeReference(typeof(ISite)),
                Attributes = MemberAttributes.Private
            };

            codeDeclaration.Members.Add(field);

            // The name System.ComponentModel.IComponent.Site has the shape of an explicit
            // interface member in C#. Attributes is Final with no access level set.
            site = new CodeMemberProperty
            {
                Name = typeof(IComponent).FullName + ".Site",
                Type = new CodeTypeReference(typeof(ISite)),
                Attributes = MemberAttributes.Final
            };

            site.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name)));
            site.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodePropertySetValueReferenceExpression()));
            // These attributes keep Site out of XML and SOAP serialization and out of the property
            // browser, and set its designer serialization visibility to Hidden.
            site.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(XmlIgnoreAttribute).FullName));

            site.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(SoapIgnoreAttribute).FullName));

            site.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(BrowsableAttribute).FullName,
                new CodeAttributeArgument(new CodePrimitiveExpression(false))));

            site.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DesignerSerializationVisibility).FullName,
                new CodeAttributeArgument(new CodeSnippetExpression(
                typeof(DesignerSerializationVisibility).FullName + "." +
                DesignerSerializationVisibility.Hidden.ToString()))));

            if (serviceEnablement)
            {
                CodeAttributeDeclaration attribDecl =
                    new(typeof(MemberVisibilityAttribute).FullName,
                    new CodeAttributeArgument(new CodeSnippetExpression(typeof(MemberVisibilityLevel).FullName + "." + MemberVisibilityLevel.AlwaysHidden.ToString())));

                site.CustomAttributes.Add(attribDecl);
            }

            codeDeclaration.Members.Add(site);

            #region Generating Disposed event

            // Disposed is generated before Dispose because the Dispose body added below refers to
            // it by name.
            GenerateEvent(codeDeclaration, "Disposed", typeof(EventHandler), serviceEnablement);

            #endregion

            #region Generating Dispose method

            // GenerateIDisposable also adds IDisposable to the base list alongside IComponent, and
            // reuses any existing public parameterless Dispose.
            CodeMemberMethod dispose = GenerateIDisposable(codeDeclaration, serviceEnablement);

            // Only an empty Dispose gets the statement that raises Disposed, so a body the caller
            // already wrote is left alone. Adding an expression wraps it in an expression
            // statement, which supplies the trailing semicolon.
            if (dispose != null && dispose.Statements.Count == 0)
            {
                dispose.Statements.Add(new CodeSnippetExpression("if (Disposed != null) Disposed(this, System.EventArgs.Empty)"));
            }

            #endregion
        }

        #endregion

        return site;
    }

    #endregion

    #region ApplyAttribute

    /// <summary>
    /// Appends one attribute by name with at most one positional argument; a null expression gives
    /// an attribute with no arguments. A null CustomAttributes collection is first replaced with an
    /// empty one. Duplicates are not checked, so repeated calls add repeated attributes.
    /// </summary>
    public static void ApplyAttribute(CodeTypeMember codeObject, string name, CodeExpression expression)
    {
        if (codeObject == null)
        {
            throw new ArgumentNullException(nameof(codeObject));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        if (codeObject.CustomAttributes == null)
        {
            codeObject.CustomAttributes = new CodeAttributeDeclarationCollection();
        }

        CodeAttributeDeclaration attrib;

        if (expression != null)
        {
            CodeAttributeArgument attribArg = new(expression);

            attrib = new CodeAttributeDeclaration(name, attribArg);
        }
        else
        {
            attrib = new CodeAttributeDeclaration(name);
        }

        codeObject.CustomAttributes.Add(attrib);
    }

    /// <summary>
    /// Checks that type derives from Attribute, then applies it by its FullName, such as
    /// System.ComponentModel.BrowsableAttribute.
    /// </summary>
    public static void ApplyAttribute(CodeTypeMember codeObject, Type type, CodeExpression expression)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        if (!typeof(Attribute).IsAssignableFrom(type))
        {
            throw new ArgumentException("Type must be of Attribute type.", nameof(type));
        }

        ApplyAttribute(codeObject, type.FullName, expression);
    }

    /// <summary>
    /// The string is emitted as raw code, not as a literal: passing "true" yields Attr(true), and
    /// text meant as a string must carry its own quotes. A null or empty string means no argument.
    /// </summary>
    public static void ApplyAttribute(CodeTypeMember codeObject, string name, string expression)
    {
        CodeSnippetExpression codeExpression;

        if (!string.IsNullOrEmpty(expression))
        {
            codeExpression = new CodeSnippetExpression(expression);
        }
        else
        {
            codeExpression = null;
        }

        ApplyAttribute(codeObject, name, codeExpression);
    }

    /// <summary>
    /// A call with a Type and a single string binds to this overload rather than the params one, so
    /// that string is emitted as raw code as well.
    /// </summary>
    public static void ApplyAttribute(CodeTypeMember codeObject, Type type, string expression)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (!typeof(Attribute).IsAssignableFrom(type))
        {
            throw new ArgumentException("Type must be of Attribute type.", nameof(type));
        }

        ApplyAttribute(codeObject, type.FullName, expression);
    }

    /// <summary>
    /// The cast selects the string overload, which passes a null expression and so yields an
    /// attribute with no arguments.
    /// </summary>
    public static void ApplyAttribute(CodeTypeMember codeObject, string name)
    {
        ApplyAttribute(codeObject, name, (string)null);
    }

    public static void ApplyAttribute(CodeTypeMember codeObject, Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (!typeof(Attribute).IsAssignableFrom(type))
        {
            throw new ArgumentException("Type must be of Attribute type.", nameof(type));
        }

        ApplyAttribute(codeObject, type.FullName);
    }

    /// <summary>
    /// Builds an attribute with any number of positional arguments, choosing a form for each value.
    /// Primitives and strings become literals, enum values become FullName.Member snippets, and
    /// CodeAttributeArgument values are used as given, which allows named arguments. Anything else
    /// is emitted through ToString as raw code. For example, (typeof(X), 3, "a") gives X(3, "a").
    /// Unlike the other Type overloads, this one does not check that type derives from Attribute.
    /// </summary>
    public static void ApplyAttribute(CodeTypeMember codeObject, Type type, params object[] expressions)
    {
        if (codeObject == null)
        {
            throw new ArgumentNullException(nameof(codeObject));
        }

        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (codeObject.CustomAttributes == null)
        {
            codeObject.CustomAttributes = new CodeAttributeDeclarationCollection();
        }

        CodeAttributeDeclaration attrib;

        if (expressions != null)
        {
            CodeAttributeArgument[] attrArgs = new CodeAttributeArgument[expressions.Length];

            for (int i = 0; i < expressions.Length; i++)
            {
                object expr = expressions[i];

                // IsPrimitive covers numeric types, bool and char but not decimal or DateTime, so
                // those reach the ToString branch.
                if (expr.GetType().IsPrimitive || expr is string)
                {
                    attrArgs[i] = new CodeAttributeArgument(new CodePrimitiveExpression(expr));
                }
                else if (expr.GetType().IsEnum)
                {
                    // An enum value such as DesignerSerializationVisibility.Hidden becomes
                    // System.ComponentModel.DesignerSerializationVisibility.Hidden.
                    attrArgs[i] = new CodeAttributeArgument(new CodeSnippetExpression(expr.GetType().FullName + "." + expr.ToString()));
                }
                else if (expr is CodeAttributeArgument)
                {
                    attrArgs[i] = (CodeAttributeArgument)expr;
                }
                else
                {
                    attrArgs[i] = new CodeAttributeArgument(new CodeSnippetExpression(expr.ToString()));
                }
            }

            attrib = new CodeAttributeDeclaration(new CodeTypeReference(type), attrArgs);
        }
        else
        {
            attrib = new CodeAttributeDeclaration(new CodeTypeReference(type));
        }

        codeObject.CustomAttributes.Add(attrib);
    }

    #endregion

    #region InsertComments

    /// <summary>
    /// Starting at index 0 places the comment lines before any statements already present.
    /// </summary>
    public static void InsertComments(CodeStatementCollection codeStatements, bool separators, params string[] comments)
    {
        int index = 0;

        AddComments(codeStatements, separators, ref index, comments);
    }

    #endregion

    #region AddComments

    /// <summary>
    /// A negative index selects appending at the end.
    /// </summary>
    public static void AddComments(CodeStatementCollection codeStatements, bool separators, params string[] comments)
    {
        int index = -1;

        AddComments(codeStatements, separators, ref index, comments);
    }

    /// <summary>
    /// Adds each text as a // comment statement, optionally framed by empty comment lines. A
    /// non-negative index inserts starting there and advances index past the added lines, so a
    /// caller can keep inserting after them: index 2 with separators and two comments fills
    /// positions 2 through 5 and leaves index at 6. A null or empty comments array throws
    /// ArgumentNullException, and an index past the current count makes Insert throw.
    /// </summary>
    public static void AddComments(CodeStatementCollection codeStatements, bool separators, ref int index, params string[] comments)
    {
        if (codeStatements == null)
        {
            throw new ArgumentNullException(nameof(codeStatements));
        }

        if (comments == null || comments.Length == 0)
        {
            throw new ArgumentNullException(nameof(comments));
        }

        if (index >= 0)
        {
            if (separators)
            {
                codeStatements.Insert(index, new CodeCommentStatement(string.Empty));
                ++index;
            }

            foreach (string comment in comments)
            {
                codeStatements.Insert(index, new CodeCommentStatement(comment));
                ++index;
            }

            if (separators)
            {
                codeStatements.Insert(index, new CodeCommentStatement(string.Empty));
                ++index;
            }
        }
        else
        {
            if (separators)
            {
                codeStatements.Add(new CodeCommentStatement(string.Empty));
            }

            foreach (string comment in comments)
            {
                codeStatements.Add(new CodeCommentStatement(comment));
            }

            if (separators)
            {
                codeStatements.Add(new CodeCommentStatement(string.Empty));
            }
        }
    }

    #endregion

    #region AddXmlDocComments

    /// <summary>
    /// Adds /// documentation comments to a member. Each text gets its own summary element, so two
    /// strings yield two summary blocks rather than two lines in one. A null or empty array throws.
    /// </summary>
    public static void AddXmlDocComments(CodeTypeMember codeObject, params string[] comments)
    {
        if (codeObject == null)
        {
            throw new ArgumentNullException(nameof(codeObject));
        }

        if (comments == null || comments.Length == 0)
        {
            throw new ArgumentNullException(nameof(comments));
        }

        foreach (string comment in comments)
        {
            codeObject.Comments.Add(new CodeCommentStatement("<summary>", true));
            codeObject.Comments.Add(new CodeCommentStatement(comment, true));
            codeObject.Comments.Add(new CodeCommentStatement("</summary>", true));
        }
    }

    #endregion

    #region GenerateAssemblyAttributes

    public static void GenerateAssemblyAttributes(CodeCompileUnit compileUnit)
    {
        if (compileUnit == null)
        {
            throw new ArgumentNullException(nameof(compileUnit));
        }

        CodeAttributeDeclaration attrib;

        Assembly sysAssem = typeof(CodeDomHelper).Assembly;

        attrib = new CodeAttributeDeclaration(typeof(AssemblyCompanyAttribute).FullName,
            new CodeAttributeArgument(new CodePrimitiveExpression(RuntimeHelper.GetAssemblyAttributeValue(sysAssem, typeof(AssemblyCompanyAttribute)))));

        compileUnit.AssemblyCustomAttributes.Add(attrib);

        attrib = new CodeAttributeDeclaration(typeof(AssemblyProductAttribute).FullName,
            new CodeAttributeArgument(new CodePrimitiveExpression(RuntimeHelper.GetAssemblyAttributeValue(sysAssem, typeof(AssemblyProductAttribute)))));

        compileUnit.AssemblyCustomAttributes.Add(attrib);

        attrib = new CodeAttributeDeclaration(typeof(AssemblyCopyrightAttribute).FullName,
            new CodeAttributeArgument(new CodePrimitiveExpression(RuntimeHelper.GetAssemblyAttributeValue(sysAssem, typeof(AssemblyCopyrightAttribute)))));

        compileUnit.AssemblyCustomAttributes.Add(attrib);

        attrib = new CodeAttributeDeclaration(typeof(AssemblyTrademarkAttribute).FullName,
            new CodeAttributeArgument(new CodePrimitiveExpression(RuntimeHelper.GetAssemblyAttributeValue(sysAssem, typeof(AssemblyTrademarkAttribute)))));

        compileUnit.AssemblyCustomAttributes.Add(attrib);

        // The version comes from the assembly name and is written with all four parts, for example
        // 1.2.0.0.
        attrib = new CodeAttributeDeclaration(typeof(AssemblyVersionAttribute).FullName,
            new CodeAttributeArgument(new CodePrimitiveExpression(sysAssem.GetName().Version.ToString())));

        compileUnit.AssemblyCustomAttributes.Add(attrib);
    }

    /// <summary>
    /// Adds the standard attributes, then a TargetFrameworkAttribute named by string, so no
    /// reference to its type is needed here. The moniker is .NETFramework,Version= followed by the
    /// argument, so v4.5 gives .NETFramework,Version=v4.5; the caller must supply the leading v.
    /// </summary>
    public static void GenerateAssemblyAttributes(CodeCompileUnit compileUnit, string targetFrameworkVersion)
    {
        if (compileUnit == null)
        {
            throw new ArgumentNullException(nameof(compileUnit));
        }

        if (targetFrameworkVersion == null)
        {
            throw new ArgumentNullException(nameof(targetFrameworkVersion));
        }

        GenerateAssemblyAttributes(compileUnit);

        CodeAttributeDeclaration attrib;

        attrib = new CodeAttributeDeclaration("System.Runtime.Versioning.TargetFrameworkAttribute",
            new CodeAttributeArgument(new CodePrimitiveExpression(string.Format(".NETFramework,Version={0}", targetFrameworkVersion))));

        compileUnit.AssemblyCustomAttributes.Add(attrib);
    }

    #endregion

    #region GetConstructor

    /// <summary>
    /// Returns the first instance constructor in member order, or null when there is none. Static
    /// constructors are CodeTypeConstructor objects, not CodeConstructor, so they never match.
    /// </summary>
    public static CodeConstructor GetConstructor(CodeTypeDeclaration classDeclaration)
    {
        if (classDeclaration == null)
        {
            throw new ArgumentNullException(nameof(classDeclaration));
        }

        foreach (CodeTypeMember member in classDeclaration.Members)
        {
            if (member is CodeConstructor constructor)
            {
                return constructor;
            }
        }

        return null;
    }

    #endregion

    #region AddNamespaceImport

    /// <summary>
    /// Adds a using entry to the namespace; both arguments are required.
    /// </summary>
    public static void AddNamespaceImport(CodeNamespace codeNamespace, string import)
    {
        if (codeNamespace == null)
        {
            throw new ArgumentNullException(nameof(codeNamespace));
        }

        if (string.IsNullOrEmpty(import))
        {
            throw new ArgumentNullException(nameof(import));
        }

        codeNamespace.Imports.Add(new CodeNamespaceImport(import));
    }

    #endregion

    #region AddReferencedAssembly

    /// <summary>
    /// Adds an assembly reference by file name or path unless the exact same string is already
    /// listed. The comparison is case-sensitive, so paths that differ only in case are both kept.
    /// </summary>
    public static void AddReferencedAssembly(CompilerParameters compilerParams, string assembly)
    {
        if (compilerParams == null)
        {
            throw new ArgumentNullException(nameof(compilerParams));
        }

        if (string.IsNullOrEmpty(assembly))
        {
            throw new ArgumentNullException(nameof(assembly));
        }

        if (!compilerParams.ReferencedAssemblies.Contains(assembly))
        {
            compilerParams.ReferencedAssemblies.Add(assembly);
        }
    }

    /// <summary>
    /// References a loaded assembly by its Location path, with the same duplicate check as the
    /// string overload.
    /// </summary>
    public static void AddReferencedAssembly(CompilerParameters compilerParams, Assembly assembly)
    {
        if (compilerParams == null)
        {
            throw new ArgumentNullException(nameof(compilerParams));
        }

        if (assembly == null)
        {
            throw new ArgumentNullException(nameof(assembly));
        }

        if (!compilerParams.ReferencedAssemblies.Contains(assembly.Location))
        {
            compilerParams.ReferencedAssemblies.Add(assembly.Location);
        }
    }

    #endregion

    #region GetCompilerParameters

    /// <summary>
    /// Release settings: no debug information, optimization on.
    /// </summary>
    public static CompilerParameters GetCompilerParameters(FrameworkVersion frameworkVersion)
    {
        return GetCompilerParameters(frameworkVersion, false);
    }

    /// <summary>
    /// Builds settings for an in-memory class library. CompilerOptions collects /lib search paths
    /// for the application folder, the framework reference folder and each registered assembly
    /// folder, and is then prefixed with the target and optimization switches. A release build
    /// therefore reads /target:library /optimize+ followed by the /lib entries. An unsupported
    /// framework version throws ArgumentException from GetDotNetPath.
    /// </summary>
    public static CompilerParameters GetCompilerParameters(FrameworkVersion frameworkVersion, bool debug)
    {
        CompilerParameters compilerParams = new()
        {
            CompilerOptions = string.Empty,
            GenerateExecutable = false,
            GenerateInMemory = true,
            IncludeDebugInformation = debug
        };

        string appPath = EnvironmentProperties.ApplicationPath;

        // A trailing backslash before the closing quote would be read by the command-line parser
        // as an escaped quote, so it is removed first.
        if (appPath.EndsWith(@"\"))
        {
            appPath = appPath[0..^1];
        }

        compilerParams.CompilerOptions += " /lib:\"" + appPath + "\"";

        string dotNetPath = GetDotNetPath(frameworkVersion);

        if (!string.IsNullOrEmpty(dotNetPath))
        {
            compilerParams.CompilerOptions += " /lib:\"" + dotNetPath + "\"";
        }

        // Registry-listed folders come from the per-version cache after the first call, so this
        // adds no registry reads on later builds.
        List<string> assemblyfolders = GetAssemblyFolders(frameworkVersion);

        foreach (string folder in assemblyfolders)
        {
            compilerParams.CompilerOptions += " /lib:\"" + folder + "\"";
        }

        string targetFramework = "/target:library ";
        if (debug)
        {
            targetFramework += "/optimize- /debug+ /debug:full ";
        }
        else
        {
            targetFramework += "/optimize+ ";
        }

        // The target switch must come first; each /lib entry above already starts with a space, so
        // the joined string stays well separated.
        compilerParams.CompilerOptions = targetFramework + compilerParams.CompilerOptions;

        return compilerParams;
    }

    #endregion

    #region GetCodeDomProvider

    public static CodeDomProvider GetCodeDomProvider(FrameworkVersion frameworkVersion)
    {
        return GetCodeDomProvider(frameworkVersion, false);
    }

    /// <summary>
    /// Maps the enum to a CompilerVersion string: underscores in the member name become dots, v45
    /// and v46 are replaced by v4, and a result without a dot gets .0 appended. So v4, v45 and v46
    /// all give v4.0.
    /// </summary>
    public static CodeDomProvider GetCodeDomProvider(FrameworkVersion frameworkVersion, bool vb)
    {
        string fullName = frameworkVersion.ToString().Replace('_', '.');
        if (frameworkVersion == FrameworkVersion.v45 || frameworkVersion == FrameworkVersion.v46)
        {
            fullName = FrameworkVersion.v4.ToString();
        }
        fullName = $"{fullName}{(fullName.Contains(".") ? string.Empty : ".0")}";

        return GetCodeDomProvider(fullName, vb);
    }

    public static CodeDomProvider GetCodeDomProvider(string frameworkVersion)
    {
        return GetCodeDomProvider(frameworkVersion, false);
    }

    /// <summary>
    /// Creates a C# provider, or a Visual Basic one when vb is true, passing the version through
    /// the CompilerVersion provider option. A null or empty version falls back to the enum overload
    /// with v4, which always supplies v4.0, so the recursion ends after one step.
    /// </summary>
    public static CodeDomProvider GetCodeDomProvider(string frameworkVersion, bool vb)
    {
        if (string.IsNullOrEmpty(frameworkVersion))
        {
            return GetCodeDomProvider(FrameworkVersion.v4, vb);
        }

        Dictionary<string, string> options = new();
        options.Add("CompilerVersion", frameworkVersion);

        CodeDomProvider provider;

        if (!vb)
        {
            provider = new Microsoft.CSharp.CSharpCodeProvider(options);
        }
        else
        {
            provider = new VBCodeProvider(options);
        }

        return provider;
    }

    #endregion

    #region PublishCompilerErrors

    /// <summary>
    /// Writes compiler results to the diagnostic trace under logCategory; nothing is traced when
    /// there are no results or no entries. Warnings are reported in the same list as errors. A
    /// build to a file adds a separate line naming OutputAssembly. Each entry reads as number,
    /// kind, line and text, for example CS0103 - error - line # 12 - followed by the message, one
    /// entry per line.
    /// </summary>
    public static void PublishCompilerErrors(CompilerParameters compilerParams,
        CompilerResults compilerResults, string logCategory)
    {
        if (compilerParams == null)
        {
            throw new ArgumentNullException(nameof(compilerParams));
        }

        if (string.IsNullOrEmpty(logCategory))
        {
            throw new ArgumentNullException(nameof(logCategory));
        }

        if (compilerResults == null || compilerResults.Errors == null || compilerResults.Errors.Count == 0)
            return;

        if (!compilerParams.GenerateInMemory)
        {
            Diagnostic.TraceError(logCategory, string.Format(FILE_COMPILE_ERROR, compilerParams.OutputAssembly));
        }

        string errorDescription = COMPILER_ERROR;

        for (int i = 0; i < compilerResults.Errors.Count; ++i)
        {
            CompilerError error = compilerResults.Errors[i];

            string warning;
            if (error.IsWarning)
            {
                warning = COMPILER_ERROR_WARNING;
            }
            else
            {
                warning = COMPILER_ERROR_ERROR;
            }

            if (i < compilerResults.Errors.Count - 1)
            {
                errorDescription += string.Format(COMPILER_ERROR_FORMAT_CR, error.ErrorNumber, warning, error.Line, error.ErrorText);
            }
            else
            {
                errorDescription += string.Format(COMPILER_ERROR_FORMAT, error.ErrorNumber, warning, error.Line, error.ErrorText);
            }
        }

        Diagnostic.TraceError(logCategory, errorDescription);
    }

    #endregion

    #region ConvertName

    public static string ConvertName(string name)
    {
        return ConvertName(name, null);
    }

    /// <summary>
    /// Makes text usable as an identifier. Every character that is not a letter or digit, or is
    /// punctuation, and is not in validChars, becomes an underscore, and a result that does not
    /// start with a letter or underscore gets a leading underscore. For example, my-name.1 becomes
    /// my_name_1, and 1st becomes _1st. Null or empty input is returned unchanged.
    /// </summary>
    public static string ConvertName(string name, params char[] validChars)
    {
        if (string.IsNullOrEmpty(name))
        {
            return name;
        }

        int nameLen = name.Length;

        // The loop runs over the original length; replacing one character with another keeps the
        // length the same, so indexes stay valid after each Replace.
        for (int i = 0; i < nameLen; ++i)
        {
            char ch = name[i];

            if (validChars != null)
            {
                bool isValid = false;

                foreach (char validCh in validChars)
                {
                    if (validCh == ch)
                    {
                        isValid = true;
                        break;
                    }
                }

                if (isValid)
                {
                    continue;
                }
            }

            // char.IsLetterOrDigit accepts letters and digits from any script, so they are kept.
            if (ch != REPLACE_WITH_CHAR &&
                (!char.IsLetterOrDigit(ch) || char.IsPunctuation(ch)))
            {
                // Replace changes every occurrence at once, so later copies of the same character
                // are already underscores when the loop reaches them.
                name = name.Replace(ch, REPLACE_WITH_CHAR);
            }
        }

        if (name.Length > 0 && name[0] != '_' && !char.IsLetter(name[0]))
        {
            name = "_" + name;
        }

        return name;
    }
    #endregion

    #region GenerateObjectCode

    /// <summary>
    /// Renders a type declaration, namespace or whole compile unit to C# source text; any other
    /// CodeObject throws BaseApplicationException naming its type. The provider comes from the
    /// string overload, so a null or empty version gives the v4.0 C# provider. The provider and the
    /// writer are disposed before the text is returned.
    /// </summary>
    public static string GenerateObjectCode(CodeObject codeDomObj, string targetFrameworkVersion)
    {
        using CodeDomProvider codeDomProvider = GetCodeDomProvider(targetFrameworkVersion);
        StringBuilder sb = new();

        using (StringWriter stringWriter = new(sb))
        {
            // C bracing puts each brace on its own line; VerbatimOrder keeps members in the order
            // they were added instead of grouping them by kind.
            CodeGeneratorOptions options = new()
            {
                BracingStyle = "C",
                IndentString = "\t",
                VerbatimOrder = true,
                BlankLinesBetweenMembers = true
            };

            IDictionary userData = codeDomObj.UserData;
            bool warning67 = (userData != null) && userData.Contains(NO_WARNING_67) && userData[NO_WARNING_67] != null;

            if (warning67)
            {
                stringWriter.WriteLine(WARNING_67_OFF);
                stringWriter.WriteLine();
            }

            ICodeGenerator gen = codeDomProvider.CreateGenerator(stringWriter);

            if (codeDomObj is CodeTypeDeclaration)
            {
                gen.GenerateCodeFromType((CodeTypeDeclaration)codeDomObj, stringWriter, options);
            }
            else if (codeDomObj is CodeNamespace)
            {
                gen.GenerateCodeFromNamespace((CodeNamespace)codeDomObj, stringWriter, options);
            }
            else if (codeDomObj is CodeCompileUnit)
            {
                gen.GenerateCodeFromCompileUnit((CodeCompileUnit)codeDomObj, stringWriter, options);
            }
            else
            {
                throw new BaseApplicationException(string.Format(INVALID_TYPE_ERROR, codeDomObj.GetType()));
            }

            if (warning67)
            {
                stringWriter.WriteLine();
                stringWriter.WriteLine(WARNING_67_ON);
            }
        }

        string codeStr = sb.ToString();

        return codeStr;
    }

    /// <summary>
    /// Tidies generated text. Leading blank lines and // lines, such as the generator's header
    /// comment, are dropped; runs of blank lines shrink to one; and blank lines right after an
    /// opening-brace line are removed. Kept lines are written unchanged, tabs included, each ending
    /// with the platform newline. For example, the lines {, blank, blank, x come out as {, x.
    /// </summary>
    public static string UpdateGeneratedCode(string sourceCode)
    {
        if (string.IsNullOrEmpty(sourceCode))
        {
            return sourceCode;
        }

        StringBuilder sb = new(sourceCode.Length);

        using (StringReader stringReader = new(sourceCode))
        {
            string line = null;
            bool headingOnly = true;

            bool prevLineIsEmpty = false;
            bool thisLineIsBrace = false;

            while ((line = stringReader.ReadLine()) != null)
            {
                // Skipping stops at the first line that is neither blank nor a comment; comments
                // further down are kept.
                if (headingOnly && (string.IsNullOrEmpty(line) || line.StartsWith("//", StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                headingOnly = false;

                // The tab-free copy is used only for the blank and brace tests below.
                string formattedLine = ((line == null) ? line : line.Replace('\t', ' '));

                bool currLineIsEmpty = ((line == null) || (formattedLine.Trim().Length == 0));

                // A blank line is dropped when the last kept line was blank or a lone brace.
                // Skipped lines leave both flags unchanged, so a whole run is removed.
                if ((prevLineIsEmpty || thisLineIsBrace) && currLineIsEmpty)
                {
                    continue;
                }

                prevLineIsEmpty = currLineIsEmpty;

                // Trim lets a brace line with surrounding whitespace still count as a lone brace.
                thisLineIsBrace = ((line != null) && formattedLine.Trim() == "{");

                sb.AppendLine(line);
            }
        }

        sourceCode = sb.ToString();

        return sourceCode;
    }

    #endregion

    #endregion
}
