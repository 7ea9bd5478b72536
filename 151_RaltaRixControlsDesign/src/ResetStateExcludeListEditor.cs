/*
 * Modal editor for a DesignForm's list of components excluded from reset. It turns stored
 * ComponentIdentity values into site names, and lets the user move names between two lists in
 * ResetStateExcludeListForm. On OK it maps the chosen names back to identities and returns them as
 * a new ComponentIdentityCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

using RaltaRix.Design;

namespace RaltaRix.Controls.Design
{
	public class ResetStateExcludeListEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, 
                                         object value)
        {
			if(context == null)
				return value;

			// The direct cast throws if the edited instance is not a DesignForm.
			DesignForm form = (DesignForm)context.Instance;

			System.ComponentModel.IContainer container = form.Site.Container;
			if(container == null)
				return value;

			List<string> components  = new List<string>();
			List<string> excluded = new List<string>();
			
			foreach(IComponent c in container.Components)
			{
				components.Add(c.Site.Name);
			}
			// Each stored identity is compared with every component's id from
			// ExtendedProperty.GetId. An identity that matches no component in the container is
			// dropped from the list shown to the user.
			foreach(ComponentIdentity id in form.ResetExcludeList)
			{
				foreach(IComponent c in container.Components)
				{
                    if (id.Equals(ExtendedProperty.GetId(c)))
						excluded.Add(c.Site.Name);
				}
			}

			ResetStateExcludeListForm slForm = new ResetStateExcludeListForm(components, excluded);
			DialogResult result = slForm.ShowDialog(form);
			// If the dialog is cancelled or closed in any other way, the existing collection is
			// returned untouched.
			if(result != DialogResult.OK)
				return value;

            List<ComponentIdentity> ids = new List<ComponentIdentity>();
			foreach(string s in slForm.ExcludedComponentCollection)
			{
			    foreach(IComponent c in container.Components)
				{
				    // Names are matched ordinally and exactly, and the loop stops at the first
				    // component with that name. A name with no matching component adds no
				    // identity.
				    if(String.Compare(s, c.Site.Name, StringComparison.Ordinal) == 0)
					{
					    ids.Add(ExtendedProperty.GetId(c));
					    break;
					}
				}
			}
			
            // A new collection object replaces the old value instead of changing it in place.
            value = new ComponentIdentityCollection(ids.ToArray());
			return value;
		}
	}
}
