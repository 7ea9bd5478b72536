/*
 * Provides property-grid editing and a designer for data query components. Connection strings are
 * created or edited through the COM Data Links dialog, which is driven by late-bound calls on an
 * ADODB connection object. The parameter collection editor reaches into the private fields of the
 * framework's collection form. It hooks that form's grid and list, and it hides the add, remove
 * and move buttons unless the query is a stored procedure. Warnings are sent through the component
 * site's IExtendedUIService. The query designer runs a confirmed test execution, and the table
 * provider editor drops down a picker for ITableProvider components.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Reflection;
using RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Services;
using RaltaRix.Reflection;
using RaltaRix.Controls;
using RaltaRix.Controls.Data;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using RaltaRix.Design;

namespace RaltaRix.Controls.Design.Data
{
    public partial class ConnectionStringEditor: System.Drawing.Design.UITypeEditor{
        
        /// <summary>
        /// Modal makes the grid show an ellipsis button that calls EditValue.
        /// </summary>
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
        return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) { 
                 string connectionString = value as string;
      try{
           // The instance is cast through object to the dispatch-only interface declared below, so
           // both prompt calls are late-bound.
           IDataLinks links = (IDataLinks)(object)new DataLinksClass();
    
      // With no current string, the new-connection wizard runs instead. If it returns null, the
      // user cancelled and the property is set to null.
      if (string.IsNullOrEmpty(connectionString)){
            object newConnection = links.PromptNew();
            if (newConnection == null)
                return null;
            return ((dynamic)newConnection).ConnectionString;
        }

                    // PromptEdit needs a connection object to edit. An ADODB.Connection is created
                    // from its ProgID and loaded with the current string.
                    Type adoDbConnectionType = Type.GetTypeFromProgID("ADODB.Connection");
                    object adoDbConnection = Activator.CreateInstance(adoDbConnectionType);
                    ((dynamic)adoDbConnection).ConnectionString = connectionString;
                    object connection = adoDbConnection;
                    bool linkEditSuccessResult;
                    // Any exception from the first prompt causes one retry with the SQLOLEDB
                    // provider prefixed. For example, "Data Source=srv" becomes
                    // "Provider=SQLOLEDB.1;Data Source=srv". If the retry also throws, the outer
                    // catch handles it.
                    try{
                        linkEditSuccessResult = links.PromptEdit(ref connection);
                    }
                    catch{
                       ((dynamic)adoDbConnection).ConnectionString = "Provider=SQLOLEDB.1;" + connectionString;
                       connection = adoDbConnection;
                       linkEditSuccessResult = links.PromptEdit(ref connection);
                    }
                  // False means the dialog was cancelled, so the original string is kept.
                  if (!linkEditSuccessResult)
                    return connectionString;
               // The connection is passed by ref, so the string is read from whatever object the
               // dialog left there.
               return ((dynamic)connection).ConnectionString;
      }
              catch(Exception ex){
                    // Any failure, including an unregistered ProgID, leaves the property unchanged
                    // after warning the user.
                    MessageBox.Show("Unable to edit the connection string.  Error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return value;
              }
      }

    [ComImport, Guid("2206CCB2-19C1-11D1-89E0-00C04FD7A829"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
      private interface IDataLinks
      {
       [return: MarshalAs(UnmanagedType.IDispatch)]
        object PromptNew();
        /// <summary>
        /// The parameter is by ref because the dialog may replace the connection object it edits.
        /// </summary>
        bool PromptEdit([MarshalAs(UnmanagedType.IDispatch)] ref object connection);
      }
    }

 

     public class DBParametersEditor : System.ComponentModel.Design.CollectionEditor
	{
		/// <summary>
		/// The grid labels are upper-cased before they are compared, so "Value" and "ParameterName"
		/// match these.
		/// </summary>
		private const string VALUE_PROPERTY_LABEL = "VALUE";
		private const string NAME_PROPERTY_LABEL = "PARAMETERNAME";

		/// <summary>
		/// This is set on every EditValue call and used to look up the selected list item by name.
		/// </summary>
		private IDataParameterCollection mParameters;
		/// <summary>
		/// This holds the last parameter picked in the list. It stays null until a selection
		/// matches a name, and it feeds the size check.
		/// </summary>
		private IDataParameter mParameter;
		private bool mAllowItemsEdit;
		/// <summary>
		/// Any grid change sets this flag. Closing the form clears it after the test reminder.
		/// </summary>
		private bool mParameterModified;
		private BaseQuery mBaseQuery;

		public DBParametersEditor(System.Type type) : base(type)
		{
			mParameters = null;
		}

		protected override bool CanSelectMultipleInstances()
		{
			return false;
		}

		protected override object CreateInstance(System.Type itemType)
		{
			object o = base.CreateInstance(itemType);
			IDataParameter dataParameter = o as IDataParameter;
			return o;
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			// When the instance is not a BaseQuery, the two fields keep whatever values an earlier
			// call left.
			BaseQuery query = context.Instance as BaseQuery;
			if(query != null)
			{
				// Only stored procedures allow adding, removing and reordering parameters. For
				// other command types those buttons are hidden.
				if(query.CommandType == CommandType.StoredProcedure)
					mAllowItemsEdit = true;
				else
					mAllowItemsEdit = false;

				mBaseQuery = query;
			}

			mParameters = value as IDataParameterCollection;
			// The fields above must be set before this call. The form it shows, and the handlers
			// wired in CreateCollectionForm, read them.
			object returnValue = base.EditValue (context, provider, value);

			// The query is notified after every edit session, whether or not anything changed.
			if(query != null)
                query.OnParametersChanged();

			return returnValue;
		}

		protected override string HelpTopic
		{
			get
			{
				return "vs.data.collectioneditor.parameter";
			}
		}

		protected override CollectionEditor.CollectionForm CreateCollectionForm()
		{
			CollectionEditor.CollectionForm form = base.CreateCollectionForm();

			Type formType = form.GetType();
			// The private field is looked up by name. If the framework's form lacks it, GetField
			// returns null and the hook is skipped.
			FieldInfo pg = formType.GetField("_propertyGrid", BindingFlags.NonPublic | BindingFlags.Instance);
			if(pg != null)
			{
				PropertyGrid grid = (PropertyGrid)pg.GetValue(form);
				if(grid != null)
				{
					grid.ToolbarVisible = true;
					grid.HelpVisible = true;
					grid.PropertyValueChanged += new PropertyValueChangedEventHandler(PropertyBrowser_PropertyValueChanged);
				}
			}

			pg = formType.GetField("_listbox", BindingFlags.NonPublic | BindingFlags.Instance);
			if(pg != null)
			{
				ListBox listBox = (ListBox)pg.GetValue(form);
				if(listBox != null)
				{
					listBox.SelectedIndexChanged += new EventHandler(listBox_SelectedIndexChanged);
				}
			}

			// Each button is both disabled and hidden when editing is not allowed. A field that
			// does not exist is ignored.
			SetFieldEditProperties(form, formType, "_addButton", mAllowItemsEdit);
			SetFieldEditProperties(form, formType, "_removeButton", mAllowItemsEdit);
			SetFieldEditProperties(form, formType, "_upButton", mAllowItemsEdit);
			SetFieldEditProperties(form, formType, "_downButton", mAllowItemsEdit);

			form.FormClosing +=new FormClosingEventHandler(CollectionForm_Closing);

			return form;
		}

		private void listBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			ListBox listBox = sender as ListBox;
			if(listBox != null && listBox.SelectedItem != null)
			{
				// The list item's text is used as the parameter name. Contains guards the indexer,
				// and a miss keeps the previous mParameter.
				if(mParameters.Contains(listBox.SelectedItem.ToString()))
				{
					mParameter = mParameters[listBox.SelectedItem.ToString()] as IDataParameter;
				}
			}
		}

		private void PropertyBrowser_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			GridItem changedItem = e.ChangedItem;
			if(changedItem != null)
			{
				mParameterModified = true;

				// A Value change runs the size check and returns early, so the name warning
				// appears only for ParameterName changes.
				if(changedItem.Label.ToUpperInvariant().Equals(VALUE_PROPERTY_LABEL))
				{
					CheckParameterValueSize(changedItem);
					return;
				}

				if(changedItem.Label.ToUpperInvariant().Equals(NAME_PROPERTY_LABEL))
				{
					DisplayParameterChangeWarning();
				}
			}
		}

		private void CollectionForm_Closing(object sender, FormClosingEventArgs e)
		{
			if(mParameterModified && mBaseQuery != null)
			{
				// The flag is cleared before the service lookup, so the reminder appears at most
				// once per batch of changes even when the service is absent.
				mParameterModified = false;
				IExtendedUIService uiService = mBaseQuery.Site.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
				if(uiService == null)
					return;

				string message = "Be sure to run 'Test Query' before deployment.";
				uiService.ShowMessage(message, "Attention", MessageBoxButtons.OK);
			}
		}

		private void SetFieldEditProperties(object collectionEditorForm, Type formType, string fieldName, bool enable)
		{
			FieldInfo fi = formType.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
			if(fi != null)
			{
				Button button = fi.GetValue(collectionEditorForm) as Button;

				if(button != null)
				{
					button.Enabled = enable;
					button.Visible = enable;
				}
			}
		}

		private void DisplayParameterChangeWarning()
		{
			if(mBaseQuery != null)
			{
				IExtendedUIService uiService = mBaseQuery.Site.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
				if(uiService == null)
					return;

				string message = "Make sure to update the parameter name listed in the command text string as well." + 
					System.Environment.NewLine + System.Environment.NewLine + "Not Updating the parameter name in the command text string may result in query failure." + System.Environment.NewLine;

				uiService.ShowMessage(message, "Attention", MessageBoxButtons.OK);
			}
		}
		/// <summary>
		/// The size check uses the parameter last selected in the list, not the item passed in.
		/// Unlike the other handlers, it throws when IExtendedUIService is missing.
		/// </summary>
		private void CheckParameterValueSize(GridItem item)
		{
			//length value that can be assigned to the parameter
			//is dictated by the size property
			if(item.GridItemType == GridItemType.Property && mParameter != null)
			{
				IDbDataParameter sqlParameter = mParameter as IDbDataParameter;
				// A Size of 0 or less skips the check. For Size 10, the value "abcdefghij" has
				// length 10 and triggers the warning because the comparison is >=.
				if(sqlParameter != null && sqlParameter.Size > 0 && sqlParameter.Value != null)
				{
					int valueSize = sqlParameter.Value.ToString().Length;
					if(valueSize >= sqlParameter.Size && mBaseQuery != null)
					{
						IExtendedUIService uiService = mBaseQuery.Site.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
						if(uiService == null)
							throw new ServiceNotAvailableException(typeof(IExtendedUIService));

						string message = "Setting the Value property of a database parameter will also update" + Environment.NewLine 
							+ "the Size property of the parameter if it was not explicitly set." + Environment.NewLine + "Please ensure that the Size property is set to a sufficient length" +
							Environment.NewLine + "to prevent truncation of values assigned to the parameter.";
						uiService.ShowMessage(message, "Attention", MessageBoxButtons.OK);
					}
				}
			}
		}
	}

	public class QueryDesigner : IDesigner
	{
		private BaseQuery mQuery;
		private DesignerVerbCollection mVerbs;
		private DesignerVerb mTestVerb;
		private IComponentChangeService mCompChangeService;

		private void TestQuery(System.Object sender, System.EventArgs e)
		{
			// A failed validation stops the test before the user is asked for confirmation.
			if(!mQuery.ValidateQuery())
			{
				MessageBox.Show("Please specify all input parameters to the query.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			DialogResult messageResult = MessageBox.Show("Testing the query will execute the SQL command against the connected database.  Do you wish to continue?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

			if(messageResult == DialogResult.No)
				return;

			try
			{
				// The command runs against the live database. Any exception is shown in a message
				// box rather than rethrown.
				mQuery.ExecuteQuery();

				MessageBox.Show("Query executed successfully!", "Information");
			}
			catch(Exception ex)
			{
				MessageBox.Show("Query failed.  Error: " + ex.Message);
			}
		}

		/// <summary>
		/// The designer needs a BaseQuery whose site offers IComponentChangeService, and it throws
		/// otherwise.
		/// </summary>
		public void Initialize(IComponent component)
		{
			if(component == null)
				throw new ArgumentNullException("component");

			mQuery = component as BaseQuery;
			if(mQuery == null)
				throw new ArgumentException("component must be of type BaseQuery.");

			mCompChangeService = component.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if(mCompChangeService == null)
				throw new ServiceNotAvailableException(typeof(IComponentChangeService));
		}

		/// <summary>
		/// Double-clicking takes the same path as the verb, including validation and confirmation.
		/// </summary>
		public void DoDefaultAction()
		{
			TestQuery(this, new EventArgs());
		}

		public IComponent Component
		{
			get
			{
				return mQuery;
			}
		}

		public DesignerVerbCollection Verbs
		{
			get
			{
				// The verb collection is built once on first access and reused after that.
				if(mVerbs == null)
				{
					mVerbs = new DesignerVerbCollection();
					mTestVerb = new DesignerVerb("&Test Query", new EventHandler(TestQuery));
					mVerbs.Add(mTestVerb);
				}

				return mVerbs;
			}
		}

		public void Dispose()
		{
		}
	}

		public class TableProviderSelectionEditor : System.Drawing.Design.UITypeEditor
	{
		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			//Check if it is able to get editor service 
			if (provider == null)
			{
				// Without a provider or an editor service, no drop-down can be shown, so the value
				// is returned unchanged.
				return value;
			}

			IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (editorService == null)
			{
				return value;
			}

			IComponent component = context.Instance as IComponent;
			if (component == null){
			// The picker needs the owning component to find its design component.
			throw new ApplicationException("TableProviderSelectionEditor must be used with an IComponent.");
			}

			RaltaRix.Design.IDesignComponent designComponent = RaltaRix.Utils.HierarchyHelper.GetDesignComponentForInstance(component);

			// The control lists components implementing ITableProvider, with the current value
			// passed in. DropDownControl blocks until the drop-down closes, and then
			// SelectedComponent becomes the new value.
			ImplementsInterfaceSelectionControl ctrl = new ImplementsInterfaceSelectionControl(typeof(RaltaRix.Design.ITableProvider), null, editorService, designComponent, provider, value);

			ctrl.Width = 300;
			ctrl.Height = 300;
			editorService.DropDownControl(ctrl);

			return ctrl.SelectedComponent;
		}
	}
}
