/*
 * Produces designer code for components that implement IDesignComponent. The serializer of their
 * first non-design base type generates the usual statements, and this class then rewrites that
 * statement list. Before that, it stores the component's compressed code-dom data in
 * ComponentInfo.CodeDomData. Afterwards it builds, once, a dictionary of create statements, which
 * are assignments of new objects to fields named after sited components. The tray step adds to
 * that dictionary and the id step emits a SetId call for every entry. The later steps insert at
 * the head of the list, so the layout calls end up ahead of the Initialize and id block.
 * Deserialization simply uses the base serializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

using System.CodeDom;
using System.Security.Cryptography ;
using System.Diagnostics;
using System.Windows.Forms;
using RaltaRix.Utils;


namespace RaltaRix.Serialization.CodeDom
{
	/// <summary>
	/// Code dom serializer for design components.
	/// </summary>
	public class DesignComponentCodeDomSerializer : CodeDomSerializer
	{
		#region CodeDomSerializer overrides

		/// <summary>
		/// Values that are not IDesignComponent skip the data and rewrite steps and get the base
		/// serializer's output unchanged.
		/// </summary>
		public override object Serialize(IDesignerSerializationManager manager, object value)
		{
            try
            {
                RaltaRix.Design.IDesignComponent dc = null;
                if (value is RaltaRix.Design.IDesignComponent)
                {
                    dc = (RaltaRix.Design.IDesignComponent)value;
                }

                if (dc != null)
                {
                    //before we serialize the component, we need to mofify the package info in such a way
                    //that the definition will be complete
                    string data = dc.ComponentInfo.SerializeCodeDomData();
                    

                    // Null or empty data is stored as it is; only non-empty text is compressed.
                    if (!string.IsNullOrEmpty(data))
                    {
                        data = RaltaRix.Utils.Compressor.CompressToXmlString(data);
                    }
                    // Assigned before the base serializer runs, so anything that serializer writes
                    // for ComponentInfo sees the compressed value.
                    dc.ComponentInfo.CodeDomData = data;
                }

                CodeDomSerializer cSerializer = GetBaseCodeDomSerializer(manager, value);
                object retVal = cSerializer.Serialize(manager, value);

                // Rewriting needs the base result to be a statement list and the component to be
                // sited in a container, because create statements are matched against that
                // container's components. Otherwise an error is traced and the output is returned
                // unmodified.
                if (dc != null && retVal is CodeStatementCollection)
                {
                    if (dc.Site != null && dc.Site.Container != null)
                    {
                        CodeStatementCollection cscStatements = (CodeStatementCollection)retVal;

                        ComponentCollection dcComps = dc.Site.Container.Components;

                        //scan for the components which have been created and assigned onto fields
                        Dictionary<CodeAssignStatement, string> createStatements = GetComponentCreateStatements(dcComps, cscStatements);

                        //serialize components which are not sited on the design component
                        SerializeTrayComponents(dc, dcComps, createStatements, manager, cscStatements);

                        //serialize the component id's in the ToR statements
                        SerializeComponentIds(dc, dcComps, createStatements, cscStatements);

                        //serialize the code for the SuspendLayout and ResumeLayout
                        SerializeControlLayoutMethods(dc, dcComps, manager, cscStatements);

                        //to add the modified statements (either add or replace statement)
                        CodeDomDataSerializer codeDataSerializer = new CodeDomDataSerializer();
                        codeDataSerializer.SerializeData(dc, cscStatements);
                    }
                    else
                    {
                        RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.DESIGNER,
							string.Format("Design component is not sited: {0}", value));
                    }
                }
                return retVal;
            }
            catch(Exception ex)
            {
                // Logs and publishes the failure, then rethrows the same exception with its stack
                // intact.
                Trace.WriteLine("CodeDom serializer error: " + ex.Message);
                RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                throw;
            }
		}

		public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
		{
            try
            {                
                // Uses the same base-type lookup as Serialize, so code written for the base type
                // is read back by that type's serializer.
                CodeDomSerializer serializer = GetBaseCodeDomSerializer(manager, codeObject);
                return serializer.Deserialize(manager, codeObject);
            }
            catch (Exception ex)
            {
                RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                throw;
            }
		}

		#endregion

        /// <summary>
        /// Starting from the value's direct base type, skips every type that still implements
        /// IDesignComponent. For example, with C deriving from B deriving from Form, where C and B
        /// implement IDesignComponent, serializing a C starts at B, moves to Form and returns
        /// Form's serializer. For a value that is not a design component, the loop never runs and
        /// the serializer of its direct base type is returned.
        /// </summary>
        protected CodeDomSerializer GetBaseCodeDomSerializer(IDesignerSerializationManager manager, object value)
        {
            // We can't simply put the base object to the manager.GetSerializer routine
            // because that method will return the serializer for the actual object
            // rather than the base type.
            
            //switch to the base type
            Type valueType = value.GetType().BaseType;

            //walk up the inheritance chain until we get to the first non Design component base type
            while (typeof(RaltaRix.Design.IDesignComponent).IsAssignableFrom(valueType))
            {
                valueType = valueType.BaseType;
            }
            
            // Find the serializer for the actual object.  This will probably
            // be a CodeDomSerializer.
            //
            CodeDomSerializer cSerializer = CodeDomSerializationHelper.GetSerializer(manager, valueType, false);
            return cSerializer;
        }

        /// <summary>
        /// Maps each create statement found in the base output to the field name it assigns; the 40
        /// is only an initial capacity.
        /// </summary>
        private Dictionary<CodeAssignStatement, string> GetComponentCreateStatements(ComponentCollection dcComps, 
            CodeStatementCollection codeStatements)
        {
            //create a dictionary to hold the create statements (statements that create design components
            //on fields) - these are not allowed to be removed
            Dictionary<CodeAssignStatement, string> createStatements = new Dictionary<CodeAssignStatement, string>(40);

            foreach (CodeStatement statement in codeStatements)
            {
                CodeAssignStatement createStatement;
                string compName;
                
                if (IsCreateStatement(dcComps, statement, out createStatement, out compName))
                {
                    createStatements.Add(createStatement, compName);
                }
            }

            return createStatements;
        }

        /// <summary>
        /// Recognises assignments whose left side is a field reference, on whatever object, and
        /// whose right side is an object creation. The field name must also match a component in
        /// the container, found through the ComponentCollection indexer, which yields null for
        /// unknown names. Any other statement returns false with both outputs null.
        /// </summary>
        private bool IsCreateStatement(ComponentCollection dcComps, CodeStatement codeStatement, out CodeAssignStatement createStatement, out string compName)
        {
            createStatement = null;
            compName = null;
            if (codeStatement is CodeAssignStatement)
            {
                CodeAssignStatement assignStatement = (CodeAssignStatement)codeStatement;
                if ((assignStatement.Left is CodeFieldReferenceExpression) &&
                 (assignStatement.Right is CodeObjectCreateExpression))
                {
                    //check for a match in the components
                    CodeFieldReferenceExpression leftExpression = (CodeFieldReferenceExpression)assignStatement.Left;
                    if (dcComps[leftExpression.FieldName] != null)
                    {
                        //store the create statement for use in later serialization
                        createStatement = assignStatement;

                        //store the object name for use in later serialization
                        compName = leftExpression.FieldName;
                        return true;
                    }
                }                
            }
            return false;
        }

        #region inserting additional lines into the initialize component method

        /// <summary>
        /// Finds components other than the design component that are sited, named and have no
        /// create statement in the base output. Each is serialized with its own serializer and its
        /// code is appended to the end of the statement list. Property initialisers marked for
        /// injection are inserted right after the first create statement in each component's
        /// output. Any create statements found there are added to createStatements, so the id step
        /// covers these components as well.
        /// </summary>
        private void SerializeTrayComponents(RaltaRix.Design.IDesignComponent dc, 
            ComponentCollection dcComps,
            Dictionary<CodeAssignStatement, string> createStatements, 
            IDesignerSerializationManager manager, 
            CodeStatementCollection codeStatements)
        {
            //if there are any other sited design components in the collection with no
            //corresponding create statemetns then those are ones that need to be added
            //into the initialize components before existing code
            List<IComponent> trayComponents = new List<IComponent>(10);

            //scan components to find any sited components which do not have a create statemetn
            foreach (IComponent comp in dcComps)
            {
                // Unsited or unnamed components are ignored, as is the design component itself.
                if (comp != dc && comp.Site != null && 
                    !string.IsNullOrEmpty(comp.Site.Name) && 
                    !createStatements.ContainsValue( comp.Site.Name))
                {
                    trayComponents.Add(comp);
                }
            }

            //use the serializer manager to serialize the additional components that we found
            foreach (IComponent trayComponent in trayComponents)
            {
                // Find the appropriate serializer for this component.  Often this
                // will be our component serializer.
                //
                CodeDomSerializer cSerializer = CodeDomSerializationHelper.GetSerializer(manager, trayComponent);

                // Components without a serializer, or whose serializer returns something other
                // than a statement list, contribute no code.
                if (cSerializer != null)
                {
                    // Once we have a serializer, we can just ask it to serialize the
                    // object.
                    //
                    object cSerializedValue = cSerializer.Serialize(manager, trayComponent);

                    //if the serializer created any code for us then add it to the code statements collection
                    if (cSerializedValue is CodeStatementCollection)
                    {
                        //scan the serialized code for any code that creates new object instances
                        CodeStatementCollection trayCodeStatements = (CodeStatementCollection)cSerializedValue;

                        //build a collection of properties from the component which require new instance creation (injections)
                        System.Reflection.PropertyInfo[] properties = trayComponent.GetType().GetProperties(
                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

                        if (properties == null)
                        {
                            properties = new System.Reflection.PropertyInfo[0];
                        }

                        // Collects the properties that need an instance created in code: public,
                        // instance, writable and carrying CodeDomInjectConstructorAttribute with
                        // Inject true. Only the first attribute returned is consulted.
                        List<System.Reflection.PropertyInfo> injectProperties = new List<System.Reflection.PropertyInfo>();

                        foreach (System.Reflection.PropertyInfo prop in properties)
                        {
                            //only process writable properties
                            if (prop.CanWrite)
                            {
                                //each property is decorated to identify what should happen with it
                                //we are only interested if the property is decorated for an injection
                                object[] attrs = prop.GetCustomAttributes(typeof(CodeDomInjectConstructorAttribute), true);
                                if (attrs != null && attrs.Length > 0)
                                {
                                    if (((CodeDomInjectConstructorAttribute)attrs[0]).Inject)
                                    {
                                        //we need an injection in this case, so flag it for later processing
                                        injectProperties.Add(prop);
                                    }
                                }
                            }
                        }

                        //check to see if there is an instance creation statement in the code
                        if (injectProperties.Count > 0)
                        {
                            //now scan the statements created by the code dom for component creation statements
                            int insertIndex = -1;
                            // Only the first create statement in the component's own output serves
                            // as the anchor; if none is found, no injection lines are written.
                            foreach (CodeStatement stmt in trayCodeStatements)
                            {
                                CodeAssignStatement createStatement;
                                string compName;
                                if (IsCreateStatement(dcComps, stmt, out createStatement, out compName))
                                {
                                    //log the index of this line so that we know where to insert the needed injection statements
                                    insertIndex = trayCodeStatements.IndexOf(stmt);
                                    break;
                                }
                            }

                            //check to see if we found an object create line to target
                            if (insertIndex >= 0)
                            {
                                //for each property to inject, get the instance value and add the needed line of code
                                foreach (System.Reflection.PropertyInfo prop in injectProperties)
                                {
                                    // Null values are skipped, and so are values whose type has no
                                    // public parameterless constructor, since the generated line
                                    // can only call new T().
                                    object val = prop.GetValue(trayComponent, new object[0]);
                                    if (val != null)
                                    {
                                        //make sure the property object has an accessible default constructor
                                        //we cannot know how to create an instance of an object without it
                                        if (val.GetType().GetConstructor(Type.EmptyTypes) != null)
                                        {
                                            //the expression represents ourselves, so use the this expression
                                            CodeAssignStatement assignStatement = new CodeAssignStatement();
                                            // The field name is the site name and the property
                                            // name joined by a dot, so the emitted line reads
                                            // this.site.property = new T(). T is the value's
                                            // actual runtime type, not the property's declared
                                            // type.
                                            assignStatement.Left = new CodeFieldReferenceExpression(
                                                new CodeThisReferenceExpression(),
                                                string.Format("{0}.{1}", trayComponent.Site.Name, prop.Name));
                                            assignStatement.Right = new CodeObjectCreateExpression(val.GetType());

                                            // Incrementing before inserting puts each line
                                            // directly after the previous one and keeps property
                                            // order. With the create statement at index 2 and
                                            // properties A and B, A goes to 3 and B to 4.
                                            insertIndex++;
                                            trayCodeStatements.Insert(insertIndex, assignStatement);
                                        }
                                    }
                                }
                            }
                        }
                        
                        //check to see if there are any create statement we need to log
                        foreach (CodeStatement stmt in trayCodeStatements)
                        {

                            CodeAssignStatement createStatement;
                            string compName;
                            // Every tray statement, injected ones included, is appended after the
                            // base output. Create statements among them are recorded first, so
                            // SerializeComponentIds gives these components ids too.
                            if (IsCreateStatement(dcComps, stmt, out createStatement, out compName))
                            {
                                createStatements.Add(createStatement, compName);
                            }

                            //copy the tray serialized code into the main code dom statement collection
                            codeStatements.Add(stmt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a block at the very start of the list. In order, it holds a comment,
        /// this.Initialize(), a comment, and this.Id = new ComponentIdentity("id") for the design
        /// component. When any create statements were recorded, it adds a comment followed by one
        /// this.SetId(this.field, new ComponentIdentity("id")) per entry. Ids travel as the string
        /// from ToString and are rebuilt through ComponentIdentity's string constructor, so that
        /// pair must round-trip.
        /// </summary>
        private void SerializeComponentIds(RaltaRix.Design.IDesignComponent dc,
            ComponentCollection dcComps,
            Dictionary<CodeAssignStatement, string> createStatements, 
            CodeStatementCollection codeStatements)
        {
            //use index based insertion in order to build the methods in the correct order
            int index = 0;
            
            //insert the call to initialize first
            RaltaRix.Utils.CodeDomHelper.AddComments(codeStatements, true, ref index,
                    "Initialize design component");

            //this.Initialize();
            CodeMethodReferenceExpression methodInitialize =
                new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "Initialize");
            
            // index already points past the inserted comment because AddComments takes it by ref;
            // the index++ after each Insert keeps the block in the order written.
            codeStatements.Insert(index++, new CodeExpressionStatement(
                new CodeMethodInvokeExpression(methodInitialize)));

            //insert the call to set design component id
            RaltaRix.Utils.CodeDomHelper.AddComments(codeStatements, true, ref index,
                    "Set design component Id");

            //this.Id = dcId;
            codeStatements.Insert(index++, new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Id"),
                    new CodeObjectCreateExpression(
                        new CodeTypeReference(typeof(RaltaRix.Design.ComponentIdentity).FullName),
                        new CodeExpression[] 
                        {
                            new CodePrimitiveExpression (dc.Id.ToString())
                        })));

            //we can go ahead and set the component ids for the create statements now
            if (createStatements.Count > 0)
            {
                //insert comment block for component id statements
                RaltaRix.Utils.CodeDomHelper.AddComments(codeStatements, true, ref index,
                    "Set component Ids");

                //object component ids are stored in serialized string form
                foreach (CodeAssignStatement cas in createStatements.Keys)
                {
                    // The key is a create statement, so its left side is known to be a field
                    // reference, and the field name doubles as the component's name in the
                    // container.
                    CodeFieldReferenceExpression cfr = (CodeFieldReferenceExpression)cas.Left;
                    string compName = cfr.FieldName;
                    
                    //use the name to look up the component in the component collection
                    IComponent comp = dcComps[compName];

                    //ask the design component api for the component id
                    RaltaRix.Design.ComponentIdentity compId = RaltaRix.Design.ExtendedProperty.GetId(comp);

                    //compute the required coded expressions to implement the serialized object
                    //and send it to the design component for deserialization
                    CodeMethodReferenceExpression setIdExpression =
                        new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "SetId");

                    CodeFieldReferenceExpression fieldExpression =
                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), compName);

                    CodeObjectCreateExpression idExpression =
                        new CodeObjectCreateExpression(
                        new CodeTypeReference(typeof(RaltaRix.Design.ComponentIdentity).FullName),
                        new CodeExpression[]
                            {
                                new CodePrimitiveExpression (compId.ToString())
                            });

                    //add the full method statement into the collection at the right position 
                    codeStatements.Insert(index++, new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(setIdExpression,
                                fieldExpression,
                                idExpression)));
                }
            }
        }

        /// <summary>
        /// Wraps the statement list in layout calls. For each qualifying child component, in
        /// container order, this.name.SuspendLayout() is inserted at the head and
        /// this.name.ResumeLayout(false) is appended at the tail. The design component's own pair
        /// follows the children's, and this.PerformLayout() is appended last when any direct child
        /// is auto sized. With qualifying children a and b, the list becomes a.SuspendLayout,
        /// b.SuspendLayout, this.SuspendLayout, the Initialize and id block, the rest,
        /// a.ResumeLayout(false), b.ResumeLayout(false), this.ResumeLayout(false),
        /// this.PerformLayout().
        /// </summary>
        private void SerializeControlLayoutMethods(RaltaRix.Design.IDesignComponent dc,
            ComponentCollection dcComps,
            IDesignerSerializationManager manager,
            CodeStatementCollection codeStatements)
        {
            int index = 0;

            foreach (IComponent comp in dcComps)
            {
                if (comp != dc && ShouldGenerateSuspendResumeLayout(comp))
                {
                    CodeFieldReferenceExpression codeRef =
                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), comp.Site.Name);

                    //SuspendLayout
                    CodeMethodReferenceExpression methodSuspend = new CodeMethodReferenceExpression(codeRef, "SuspendLayout");
                    CodeMethodInvokeExpression miSuspend = new CodeMethodInvokeExpression();
                    miSuspend.Method = methodSuspend;
                    // Inserting at index, and advancing it only after a match, keeps the suspend
                    // calls in the same order as the components.
                    codeStatements.Insert(index, new CodeExpressionStatement(miSuspend));

                    //ResumeLayout
                    CodeMethodReferenceExpression methodResume =
                        new CodeMethodReferenceExpression(codeRef, "ResumeLayout");
                    // Passing false resumes layout without forcing a pending layout pass; the
                    // explicit PerformLayout below runs one where auto sizing needs it.
                    CodeMethodInvokeExpression miResume = new CodeMethodInvokeExpression(methodResume, new CodeExpression[] 
                    { 
                        new CodePrimitiveExpression (false)
                    });
                    codeStatements.Add(new CodeExpressionStatement(miResume));
                    index++;
                }
            }

            // Checked separately because the loop above skips the design component itself.
            if (ShouldGenerateSuspendResumeLayout(dc))
            {
                //SuspendLayout
                CodeMethodReferenceExpression methodSuspend =
                    new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "SuspendLayout");
                CodeMethodInvokeExpression miSuspend = new CodeMethodInvokeExpression();
                miSuspend.Method = methodSuspend;
                codeStatements.Insert(index, new CodeExpressionStatement(miSuspend));

                //ResumeLayout
                CodeMethodReferenceExpression methodResume =
                    new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "ResumeLayout");
                CodeMethodInvokeExpression miResume = new CodeMethodInvokeExpression(methodResume, new CodeExpression[] 
                { 
                    new CodePrimitiveExpression (false)
                });
                codeStatements.Add(new CodeExpressionStatement(miResume));
            }

            if (ShouldGeneratePerformLayout(dc))
            {
                //PerformLayout when child controls are auto sized
                CodeMethodReferenceExpression methodPerformLayout =
                    new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "PerformLayout");
                CodeMethodInvokeExpression miPL = new CodeMethodInvokeExpression();
                miPL.Method = methodPerformLayout;

                codeStatements.Add(new CodeExpressionStatement(miPL));
            }            
        }

        /// <summary>
        /// True only for a Control with at least one sited child whose InheritanceAttribute is
        /// present and whose level is not InheritedReadOnly. Children without that attribute do not
        /// count, and only direct children are examined.
        /// </summary>
        private bool ShouldGenerateSuspendResumeLayout(IComponent comp)
        {
            //Suspend and resume layout only added if the control contains children controls
            //which are not inherited AND have their site set - this indicates that the 
            //child controls were placed in the form
            if (!(comp is Control))
            {
                return false;
            }

            Control ctl = (Control)comp;

            if (!ctl.HasChildren)
            {
                return false;
            }

            //check each child to see if it was added in designer (inheritance level != InheritedReadOnly)
            foreach (var child in ctl.Controls)
            {
                Control childControl = child as Control;

                //make sure the control is sited (added into the form from the reference page)
                //we are targeting the suspend resume layout for controls in the form
                if (childControl.Site != null)
                {
                    //check the child for an inheritance attribute
                    InheritanceAttribute ia =
                        TypeDescriptor.GetAttributes(childControl)[typeof(InheritanceAttribute)] as InheritanceAttribute;

                    if (ia != null && ia.InheritanceLevel != InheritanceLevel.InheritedReadOnly)
                    {
                        //this component contains children in the reference which were added to the form
                        //so suspend and resume is appropriate
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True for a Control with at least one direct child whose AutoSize is set; unlike the
        /// suspend check, site and inheritance are not considered.
        /// </summary>
        private bool ShouldGeneratePerformLayout(IComponent comp)
        {
            //Perform layout only added if the control contains children controls
            //which are AUTO SIZED
            if (!(comp is Control))
            {
                return false;
            }

            Control ctl = (Control)comp;

            if (!ctl.HasChildren)
            {
                return false;
            }

            //check each child to see if it was autosized
            foreach (Control child in ctl.Controls)
            {
                if (child.AutoSize)
                {
                    return true;
                }
            }

            return false;
        }
        

        #endregion
        
    }
}
