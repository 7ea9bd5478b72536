/*
 * Builds source text for a public class named Expression, marked with DynamicTypeAttribute and
 * placed in the global namespace. The class gets a read-only result property, a read/write
 * property for each identifier, and an evaluate method that assigns the raw expression text to the
 * result's backing field. The CodeDom graph is assembled in memory, then written through the
 * provider's generator into a StringBuilder, which is returned. Each property is paired with a
 * private field named by prefixing "m", so expression text can refer to identifiers by their
 * property names.
 */
using System;
using System.IO;
using System.CodeDom;
using System.Linq;
using System.CodeDom.Compiler;
using System.Text;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;
using RaltaRix.Script;
using RaltaRix.Script.Expression;
using RaltaRix.Utils;
using RaltaRix.TypeManagement;

namespace RaltaRix.Script.Design.Expression
{
    [Torrovio.RaltaRix.Service(typeof(IExpressionCodeGenerator), ServiceType.Local, SupportedContainers.AllContainers)]
    public class ExpressionCodeGenerator : IExpressionCodeGenerator
    {
        /// <summary>
        /// Every generated class gets this same name, with no surrounding namespace.
        /// </summary>
        public const string DEFAULT_EXPRESSION_CLASS_NAME = "Expression";        

        /// <summary>
        /// The prefix links each property to its backing field, e.g. property Now is stored in
        /// mNow. GenerateProperty rebuilds the field name from this prefix instead of reading the
        /// returned field, so both places must keep using it.
        /// </summary>
        private const string FIELD_PREFIX = "m";

        #region IExpressionCodeGenerator Members

        public string GenerateExpressionSource(string expression, System.Collections.Generic.IEnumerable<ExpressionIdentifier> identifiers, Type resultType)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                // Whitespace-only text is also rejected here, and is reported as
                // ArgumentNullException even though it is not null.
                throw new ArgumentNullException("expression");
            }

            StringBuilder builder = new StringBuilder();

            using (StringWriter writer = new StringWriter(builder))
            {
                using (CodeDomProvider generator = CodeDomHelper.GetCodeDomProvider(FrameworkVersion.v4, false))
                {
                    // The generator is bound to the same writer that is passed again to
                    // GenerateCodeFromCompileUnit below.
                    ICodeGenerator codeGenerator = generator.CreateGenerator(writer);
                    CodeGeneratorOptions codeGeneratorOptions = new CodeGeneratorOptions();

                    CodeCompileUnit compileUnit = new CodeCompileUnit();
                    
                    CodeNamespace codeNamespace = new CodeNamespace();
                    codeNamespace.Imports.Add(new CodeNamespaceImport("System"));
                    codeNamespace.Imports.Add(new CodeNamespaceImport(typeof(DynamicTypeAttribute).Namespace));
                    CodeTypeDeclaration classDeclaration = new CodeTypeDeclaration()
                    {
                        IsClass = true,
                        Name = DEFAULT_EXPRESSION_CLASS_NAME,
                        Attributes = MemberAttributes.Public,                        
                    };

                    classDeclaration.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DynamicTypeAttribute).FullName));
                    CodeConstructor constructor = new CodeConstructor();
                    constructor.Attributes = MemberAttributes.Public;

                    classDeclaration.Members.Add(constructor);
                    codeNamespace.Types.Add(classDeclaration);

                    CodeMemberField resultField;
                    // The result property has a getter only, so its value can change only when the
                    // evaluate method assigns the field.
                    GenerateProperty(classDeclaration, ExpressionNameHelper.RESULT_PROPERTY_NAME, resultType, /*readOnly*/ true, out resultField);
                    
                    CodeMemberMethod evaluateMethod = new CodeMemberMethod();
                    evaluateMethod.Name = ExpressionNameHelper.METHOD_NAME;
                    evaluateMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;

                    //Add result statmenet: m{RESULT} = <expression>; (ie. mResult = Order.DueDate < SysDate;);
                    CodeExpression left = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), resultField.Name);
                    // The expression is inserted verbatim as a snippet and is not parsed here.
                    // Syntax errors or unknown names only appear when the generated source is
                    // compiled. For example, "Order.DueDate < SysDate" needs identifiers Order and
                    // SysDate.
                    CodeExpression right = new CodeSnippetExpression(expression);
                    // The evaluate method takes no parameters and returns nothing; callers read
                    // the result through the result property afterwards.
                    evaluateMethod.Statements.Add(new CodeAssignStatement(left, right));

                    classDeclaration.Members.Add(evaluateMethod);                    

                    //Generate the properties for the identifiers
                    for (int i = 0; i < identifiers.Count(); i++)
                    {
                        ExpressionIdentifier identifier = identifiers.ElementAt(i);
                        CodeMemberField idField;
                        GenerateProperty(classDeclaration, identifier.ID, identifier.Type, /*readOnly*/ false, out idField);
                    }

                    compileUnit.Namespaces.Add(codeNamespace);
                    codeGenerator.GenerateCodeFromCompileUnit(compileUnit, writer, codeGeneratorOptions);
                    // The writer is flushed so the builder holds all generated text before it is
                    // read.
                    writer.Flush();                    
                }                
            }

            return builder.ToString();            
        }

        /// <summary>
        /// The field is passed back through out so the caller can reference it, as the evaluate
        /// method does for the result.
        /// </summary>
        private void GenerateProperty(CodeTypeDeclaration classDeclaration, string name, Type type, bool readOnly, out CodeMemberField field)
        {
            //Add the field to be our property setter/getter store
            field = GenerateField(classDeclaration, name, type);

            //Property named <name> of type <type> (ie. public DateTime Now   )
            CodeMemberProperty property = new CodeMemberProperty();
            property.Name = name;
            property.Type = new CodeTypeReference(type);
            property.Attributes = MemberAttributes.Public | MemberAttributes.Final;

            classDeclaration.Members.Add(property);
            
            //Add property getter that just returns the field value ie.(return this.mNow;)
            property.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), FIELD_PREFIX + name)));

            //If read/write property, add set statement. ie. this.mNow = value;
            if (!readOnly)
            {
                property.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), FIELD_PREFIX + name),
                    new CodePropertySetValueReferenceExpression()));
            }
        }

        private CodeMemberField GenerateField(CodeTypeDeclaration classDeclaration, string name, Type type)
        {
            // The field's type comes straight from the CLR type, and it stays private so it is
            // reached only through its property.
            CodeMemberField field = new CodeMemberField(type, FIELD_PREFIX + name);
            field.Attributes = MemberAttributes.Private;
            
            //Strings start out empty; all other types need no initialization.
            if (type == typeof(string))
            {
                field.InitExpression = new CodePrimitiveExpression(string.Empty);
            }
            classDeclaration.Members.Add(field);

            return field;
        }
        #endregion
    }
}
