/*
 * Turns the DataTable supplied by a referenced provider component into a JSON array with one
 * object per row, each keyed by column name. The reference is resolved afresh on every call, using
 * this component's Site.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Newtonsoft.Json;

namespace RaltaRix.Controls.Data
{
    public class TableSerializer : Component
    {
        /// <summary>
        /// Identifies the component that supplies the table; it is resolved on each JsonSerialize
        /// call, not cached.
        /// </summary>
        [Category("Data")]
		[Editor("RaltaRix.Controls.Design.Data.TableProviderSelectionEditor, RaltaRix.Controls.Design", typeof(System.Drawing.Design.UITypeEditor))]
		[ExtendedMetadata(true)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		[Description("Component that provides Table to serialize.")]
		public ReferenceIdentity TableProvider { get; set; }
		
		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Description("Serializes table into json.")]
		public string JsonSerialize()
		{	
			DataTable dataTable = TableView.GetTableFromProvider(TableProvider, this.Site);
			// When the table cannot be resolved the result is "{}", an empty object, whereas a
			// resolved table with no rows gives "[]".
			if (dataTable == null)
			{
				Diagnostic.TraceInfo(this.GetType().Name, this, "Unable to get resolve table.  ReferenceId: " + TableProvider?.ToString());
				return "{}";
			}
				
			List<Dictionary<string, object>> list = ConvertTableToDictionary(dataTable);
			// For example, columns Id and Name with rows (1, "x") and (2, "y") serialize as
			// [{"Id":1,"Name":"x"},{"Id":2,"Name":"y"}].
			return JsonConvert.SerializeObject(list);
		}
		
		private List<Dictionary<string, object>> ConvertTableToDictionary(DataTable table)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			foreach (DataRow row in table.Rows)
			{
				Dictionary<string, object> rowData = new Dictionary<string, object>();
				foreach (DataColumn col in table.Columns)
				{
					// Column names are unique within a table, so Add does not meet a duplicate
					// key. Cell values, including DBNull, go to the serializer exactly as stored.
					rowData.Add(col.ColumnName, row[col]);
				}
					
				list.Add(rowData);
			}
				
			return list;
		}
    }
}
