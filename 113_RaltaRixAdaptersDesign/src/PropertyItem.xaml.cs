/*
 * Shows one row with a name and a value editor, either for a property of an object or for a
 * standalone typed value. SetProperty binds a PropertyDescriptor and an object, picks an editor
 * and loads the current value. After that, each ValueChanged writes back through the descriptor,
 * and activating the owner window reloads the value through RefreshNameAndValue. SetType sets only
 * a type and a default value and stores no object or descriptor, so edits stay in the editor until
 * a caller reads Value. Values are read through SafeGetPropertyDescriptorValue, which skips
 * blocked objects and turns failures into a displayed exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Represents a PropertyItem within a list of Properties.
    /// </summary>
    public partial class PropertyItem : UserControl
    {
        private object mCurrentObject;
        private PropertyDescriptor mPropertyDescriptor;
        private string mPropertyName;
        
        // Used for making the name more descriptive for specific cases
        private string PropertyName
        {
            get 
            {
                if (this.mCurrentObject == null)
                    return this.mPropertyName;

                if (this.mPropertyName.Equals("UseKeys"))
                {
                    // Only a true UseKeys value on a MatchControl changes the label. With 2
                    // clones, Count + 1 gives 3 and the label reads "UseKeys (Clones: 3)". With no
                    // clones, 1 is not above 1, and any other object gives null, which compares
                    // false.
                    if ((mEditor.Value as Nullable<bool>).GetValueOrDefault())
                    {
                        int? clones = (mCurrentObject as MatchControl)?.Clones.Count + 1;
                        if (clones > 1)
                            return $"{this.mPropertyName} (Clones: {clones})";
                    }
                }
                return this.mPropertyName; 
            }
        }

        #region Constructors        
        public PropertyItem() : this(null)
        {
        }
        public PropertyItem(Window owner)
        {
            InitializeComponent();
            this.mEditor.ValueChanged += new EventHandler(MEditor_ValueChanged);

            // Without an owner, window activation never refreshes this row.
            if (owner != null)
                owner.Activated += new EventHandler(Owner_Activated);

            this.mEditor.Window = owner;
        }
        #endregion

        /// <summary>
        /// Form is activated, update our values
        /// </summary>
        private void Owner_Activated(object sender, EventArgs e)
        {
            RefreshNameAndValue();
        }

        public Boolean EditorHasFocus 
        {
            // True while any part of the editor holds focus, including its text box, or while the
            // editor button is pressed.
            get { return this.mEditor.IsFocused || this.mEditor.TextBox.IsFocused || this.mEditor.TextBox.IsKeyboardFocused || this.mEditor.EditorButton.IsFocused || this.mEditor.EditorButton.IsPushed; }
        }

        public Object Value
        {
            get { return this.mEditor.Value; }
            set { this.mEditor.Value = value; }
        }

        public void SetType(Type type, string name, object obj, IServiceProvider serviceProvider, bool isReadOnly)
        {
            txtName.Text = name;         
            // Concrete value types start at their default, so an int parameter shows 0. Reference
            // types and everything else start at null.
            object value = (type.IsValueType && !type.IsAbstract && !type.IsInterface && type != typeof(void)) 
                ? Activator.CreateInstance(type) 
                : null;
            var context = new RaltaRix.Design.BasicTypeDescriptorContext(obj, name, serviceProvider);
            this.mEditor.Initialize(type, value, context, serviceProvider);
            this.mEditor.ReadOnly = isReadOnly;
            this.mEditor.UpdateEditorButtonVisible();
        }

        public void SetProperty(PropertyDescriptor descriptor, object obj, IServiceProvider serviceProvider, bool isSensitive)
        {
            this.mPropertyName = descriptor.DisplayName;
            this.mCurrentObject = obj;
            this.mPropertyDescriptor = descriptor;          
            RaltaRix.Design.BasicTypeDescriptorContext context = new RaltaRix.Design.BasicTypeDescriptorContext(obj, descriptor.Name, serviceProvider);   
            
            this.mEditor.ReadOnly = descriptor.IsReadOnly;

            var editorAttribs = descriptor.Attributes.OfType<EditorAttribute>();
            if(editorAttribs.Any())
            {
                // The editor type comes from the first EditorAttribute's base type name and is
                // then resolved through the descriptor. Writable strings without such an attribute
                // get the long-text dialog editor, and all other properties use the editor's own
                // default.
                var editorType = Type.GetType(editorAttribs.First().EditorBaseTypeName);
                UITypeEditor editor = descriptor.GetEditor(editorType) as UITypeEditor;
                this.mEditor.Initialize(descriptor, this.SafeGetPropertyDescriptorValue(descriptor, obj), isSensitive, context, serviceProvider, editor);
            }
            else if(descriptor.PropertyType==typeof(string) && !descriptor.IsReadOnly)
            {
                this.mEditor.Initialize(descriptor, this.SafeGetPropertyDescriptorValue(descriptor, obj), isSensitive, context, serviceProvider, new LongTextValueUIEditor());
                
            }
            else
            {
                this.mEditor.Initialize(descriptor, this.SafeGetPropertyDescriptorValue(descriptor, obj), isSensitive, context, serviceProvider);
            }

            this.mEditor.UpdateEditorButtonVisible();
            txtName.Text = PropertyName;
     
        }

        public void ForceValidation()
        {
            this.mEditor.ForceValidation();
        }

        public void RefreshNameAndValue()
        {
            if (this.mCurrentObject == null || this.mPropertyDescriptor == null)
                return;

            //In case it's a Target being refreshed after we are disposed (for example, if UI is re-rendered)
            if (this.mCurrentObject is Target target && target.IsDisposed)
                return;

            object value = this.SafeGetPropertyDescriptorValue(mPropertyDescriptor, mCurrentObject);
            // This compares references, so boxed values such as ints always count as different and
            // are reloaded.
            if (value != this.mEditor.Value)
                this.mEditor.SetValueNoEvents(value);

            txtName.Text = PropertyName;
        }

        private void MEditor_ValueChanged(object sender, EventArgs e)
        {
            // Rows set up through SetType have no object or descriptor, so their edits are never
            // written back.
            if (this.mCurrentObject == null || this.mPropertyDescriptor == null)
                return;

            this.mPropertyDescriptor.SetValue(this.mCurrentObject, mEditor.Value);
            txtName.Text = PropertyName;
        }

        private object SafeGetPropertyDescriptorValue(PropertyDescriptor descriptor, object obj)
        {
            try
            {
                //Never interrogate a blocked item...
                if (obj is IBlockable block)
                {
                    if (block.IsBlocked) return null;
                }

                return descriptor.GetValue(obj);
            }
            catch (Exception ex)
            {
                // The exception object itself is returned as the value, so the editor shows it in
                // place of the property value.
                Diagnostic.TraceError($"Error getting '{this.txtName?.Text}' property value for {obj?.GetType()}.");
                Diagnostic.PublishException(ex);
                return ex;
            }
        }
    }

    class LongTextValueUIEditor : UITypeEditor
    {
        /// <summary>
        /// Modal style marks this editor as one that opens a dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider serviceProvider, object value)
        {
            string name = context?.PropertyDescriptor?.DisplayName;
            // A non-string value arrives as null. Because ShowEditor returns the original text
            // when cancelled, cancelling leaves the property unchanged.
            return LongTextValueEditor.ShowEditor(name, value as string);
        }
    }
}
