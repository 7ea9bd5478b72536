/*
 * Keeps one integer count property for each child table section in a dynamic member collection and
 * answers reads of those properties. Registration names the property after the section's schema
 * Id, stores that Id as its source and renames it to an alias built from the section name.
 * GetPropertyValue later parses the source back into a Guid to find the matching
 * TableSectionTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RaltaRix.DynamicMembers;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Helps to manage dynamic property activity associated with the TableSection Target library.
	/// </summary>
	public class TableSectionDynamicPropertyHelper
	{
		DynamicMemberCollection mDynamicMembers;

		/// <summary>
		///  Creates an instance of the dynamic property helper.
		/// </summary>
		/// <param name="dynamicMembers">The dynamic member collection of a class implementing IDynamic.</param>
		public TableSectionDynamicPropertyHelper(DynamicMemberCollection dynamicMembers)
		{
			mDynamicMembers = dynamicMembers;
		}

		/// <summary>
		/// Returns the value of a table section property.
		/// </summary>
		/// <returns>true if the property name was recognized, else false.</returns>
		public bool GetPropertyValue(string propertyName, string sourceString, IList targets, out object result)
		{

			// Any name ending in _Count is handled here; sourceString must parse as a Guid, or the
			// Guid constructor throws.
			if (propertyName.EndsWith("_Count"))
			{
				Guid tableSectionSchemaId = new Guid(sourceString);
				foreach (ITarget target in targets)
				{
					TableSectionTarget tableSectionTarget = target as TableSectionTarget;
					if (tableSectionTarget != null)
					{
						if (tableSectionTarget.Schema.Id == tableSectionSchemaId)
						{
							Controls.TableSection tableSection = tableSectionTarget.Control as Controls.TableSection;
							if (tableSection != null)
							{
								// The first target whose schema Id matches and whose control is a
								// TableSection supplies the count, and any later matches are
								// ignored.
								result = tableSection.Count;
								return true;
							}
						}
					}
				}
				// A recognised count property with no matching live target reads as 0 rather than
				// failing.
				result = 0;
				return true;
			}
			result = null;
			return false;
		}

		/// <summary>
		///  When a table section is created, this method should be called
		///  to create the count property for it.
		/// </summary>
		/// <param name="tableSection">The new table section.</param>
		public void RegisterChildTableSection(TableSection tableSection)
		{
			// For a section whose SchemaId prints as Guid G, the property is named "G_Count", and
			// G itself becomes the Source that GetPropertyValue parses.
			string propertyName = GetTableSectionCountPropertyName(tableSection);

			DynamicPropertyInfo dynamicProperty = mDynamicMembers.AddProperty(propertyName, typeof(Int32), true, false, false, MemberVisibilityLevel.Basic);
			dynamicProperty.Source = tableSection.SchemaId .ToString();

			// set the alias
			this.UpdateChildTableSectionName(tableSection);
		}

		/// <summary>
		///  Call this to remove a table section count from the dynamic property collection.
		/// </summary>
		/// <param name="tableSection">The table section</param>
		public void UnregisterChildTableSection(TableSection tableSection)
		{
			// The name is rebuilt from SchemaId, so it matches the registered property only while
			// SchemaId is unchanged.
			string propertyName = GetTableSectionCountPropertyName(tableSection);
			mDynamicMembers.RemoveProperty(propertyName);
		}

		public void UpdateChildTableSectionName(TableSection tableSection)
		{
			string propertyName = GetTableSectionCountPropertyName(tableSection);
			string alias = GetTableSectionCountPropertyAlias(tableSection);

			// The Guid-based name stays the lookup key while the alias follows the section name,
			// so a section named Orders shows as Orders_Count.
			mDynamicMembers.RenameProperty(propertyName, alias, false);
		}
		
		private static string GetTableSectionCountPropertyName(TableSection tableSection)
		{
			return tableSection.SchemaId + "_Count";
		}

		private static string GetTableSectionCountPropertyAlias(TableSection tableSection)
		{
			return tableSection.Name + "_Count";
		}
	}



}
