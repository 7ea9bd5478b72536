/*
 * Collection editor for the JSON keys of a JsonUtils instance. EditValue wraps the instance's
 * keys, gives the base editor a clone, and copies the edited list back unless CancelChanges ran,
 * with undo journaling turned off for the whole edit. It then refreshes the instance's dynamic
 * members and returns the original value, since the changes are applied in place.
 */
using System;
using System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Controls.Design
{
    public class JsonUtilsKeyEditor : CustomCollectionEditor
    {
        public JsonUtilsKeyEditor(Type type) : base(type)
        {
            // Items can be edited one at a time.
            AllowItemsEdit = true;
            AllowMultiSelect = false;
            Text = "JsonUtils JSON Key Editor";
        }

        /// <summary>
        /// Set by CancelChanges while the base editor is open, and checked once it returns.
        /// </summary>
        private bool mCancel;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Reset at the start of each edit so that an earlier cancel does not block this one.
            mCancel = false;
            var keys = new JsonKeyCollection(context.Instance as JsonUtils);
            // so the entire process doesn't clog up the undo journaling - start/end ignore
            UndoMonitor.BeginIgnoreChanges();
            // The finally block pairs EndIgnoreChanges with BeginIgnoreChanges even if the edit
            // throws.
            try
            {
                // create a clone of the sourceCollection
                var cloned = keys.Clone() as System.Collections.Generic.List<JSONKey>;
                //Pass this new list in for editing
                var result = base.EditValue(context, provider, cloned);
                // After a cancel the clone is discarded and the keys stay as they were.
                if (!mCancel)
                    //Apply the results (this copies the results back into the array in place)
                    keys.ReplaceItems(cloned);
            }
            finally
            {
                UndoMonitor.EndIgnoreChanges();
            }

            // apply the dynamic keys to the instance
            if (context.Instance is JsonUtils utils)
                utils.RefreshDynamicMembers();

            // The original object is returned because its keys were changed in place.
            return value;
        }

        protected override void CancelChanges()
        {
            // Records the cancel before the base editor discards its own changes.
            mCancel = true;
            base.CancelChanges();
        }
    }
}
