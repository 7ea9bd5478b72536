/*
 * Extends the standard collection editor so that editing can be restricted and the dialog
 * adjusted. Flags set before the editor opens decide whether items may be added or removed and
 * whether several may be selected. The dialog title can be replaced. Parts of the dialog are
 * changed by reaching its private fields by name through reflection.
 */
using System;
using System.Reflection;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing;


namespace RaltaRix.Design
{
    public class CustomCollectionEditor : CollectionEditor
    {
        private bool mAllowItemsEdit = false;
        private bool mAllowMultiSelect = false;
        private string mText = null;

        public CustomCollectionEditor(Type type) : base(type) { }

        public bool AllowItemsEdit
        {
            get { return mAllowItemsEdit; }
            set { mAllowItemsEdit = value; }
        }

        public bool AllowMultiSelect
        {
            get { return mAllowMultiSelect; }
            set { mAllowMultiSelect = value; }
        }

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        /// <summary>
        /// Fields are found by name on the form's runtime type; a name that doesn't exist there is
        /// skipped without error, so the form is returned unchanged in that respect.
        /// </summary>
        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm collectionForm = base.CreateCollectionForm();
            if (!string.IsNullOrEmpty(this.mText))
                collectionForm.Text = this.mText;

            // Both of these names are passed with enable set to true. The property grid gets its
            // toolbar and help pane shown, and the help button is disabled.
            string[] fieldsToMods = new[] { "propertyBrowser", "helpButton" };
            string[] fieldsToDisable = new[] { "addButton", "removeButton", "upButton", "downButton" };

            Type collectionType = collectionForm.GetType();
            foreach (string fieldName in fieldsToMods)
                this.ProcessMember(collectionForm, collectionType, fieldName, true);

            // With item editing off, the add, remove and reorder buttons are hidden rather than
            // disabled.
            if (!mAllowItemsEdit)
            {
                foreach (string fieldName in fieldsToDisable)
                    this.ProcessMember(collectionForm, collectionType, fieldName, false);
            }

            return collectionForm;
        }

        protected override bool CanSelectMultipleInstances()
        {
            if (!this.mAllowMultiSelect)
                return false;

            return base.CanSelectMultipleInstances();
        }

        /// <summary>
        /// Together with CreateInstance below, this blocks removing and creating items while
        /// editing is off, so the collection itself can't be changed.
        /// </summary>
        protected override bool CanRemoveInstance(object value)
        {
            if (this.mAllowItemsEdit == false)
                return false;

            return base.CanRemoveInstance(value);
        }

        protected override object CreateInstance(Type itemType)
        {
            // Returning null means no new item is produced.
            if (this.mAllowItemsEdit == false)
                return null;

            return base.CreateInstance(itemType);
        }

        /// <summary>
        /// Property grids are restyled whatever the value of enable. For buttons, enable true sets
        /// Enabled to false, and enable false sets Visible to false. Fields that are null, or of
        /// any other type, are left alone.
        /// </summary>
        private void ProcessMember(object obj, Type objType, string memberName, bool enable)
        {
            FieldInfo fInfo = objType.GetField(memberName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (fInfo != null)
            {
                if (typeof(PropertyGrid).IsAssignableFrom(fInfo.FieldType))
                {
                    PropertyGrid propGrid = (PropertyGrid)fInfo.GetValue(obj);
                    if (propGrid != null)
                    {
                        propGrid.ToolbarVisible = true;
                        propGrid.HelpVisible = true;
                        propGrid.BackColor = SystemColors.Control;
                    }
                }
                else if (typeof(Button).IsAssignableFrom(fInfo.FieldType))
                {
                    Button button = (Button)fInfo.GetValue(obj);
                    if (button != null)
                    {
                        if (enable)
                            button.Enabled = false;
                        else
                            button.Visible = false;
                    }
                }
            }
        }
    }
}
