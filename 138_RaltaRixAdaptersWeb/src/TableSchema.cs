/*
 * Root of a table schema: Layout holds the top-level rows and sections, sections can nest further
 * rows and sections, and rows hold cells. The class searches that tree by Guid, flattens it into
 * an Id-to-part map, serialises it to a JSON string through each part's ToJavascript, and copies
 * it part by part. ParentSchemaPartId is fixed at Guid.Empty because the table is the top of the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using RaltaRix.Adapters;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// Represents a schema of a HTML table.
    /// </summary>
    public sealed class TableSchema : INameableTableSchemaPart, ICloneable, ITableSchemaContainer
    {
        /// <summary>
        /// The display name of the <b>Name</b> property.
        /// </summary>
        public const string NAME_PROPERTY_DISPLAY_NAME = @"(Name)";

        private string mName;
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public TableSchema()
        {
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="SchemaName">The name of the schema.</param>
        public TableSchema(string SchemaName)
        {
            mName = SchemaName;
        }

        // ITableSchemaPart
        [Browsable(false)]
        public Guid Id
        {
            // Each instance starts with a new Guid from the field initializer unless the setter or
            // Clone overwrites it.
            get { return mId; }
            set { mId = value; }
        }

        /// <summary>
        /// Content serialisation persists the list's items rather than the list reference; since
        /// the property has no setter, callers mutate this same list in place.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Internal)]
        [Browsable(false)]
        public List<ITableSchemaPart> Layout
        {
            get { return mLayout; }
        }

        // ITableSchemaPart.Name
        [DisplayName(NAME_PROPERTY_DISPLAY_NAME)]
        [Description("Name of this table control.")]
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid ParentSchemaPartId
        {
            // Always Guid.Empty, and the setter discards any value.
            get { return Guid.Empty; }
            set { }
        }

        /// <summary>
        /// Returns an empty string when Layout is empty. Otherwise it builds one JSON object
        /// holding type, id, the lookahead flag lowercased to true or false, and the parts' own
        /// JSON joined with commas. Example: a single part gives
        /// {"type":"table","id":"&lt;guid&gt;","lookAheadEnabled":true,"layout":[&lt;part&gt;]}.
        /// </summary>
        public string ToJavascript()
        {
            string json = string.Empty;
            if (Layout.Count > 0)
            {
                bool first = true;
                StringBuilder layoutBuilder = new StringBuilder();
                foreach (ITableSchemaPart part in Layout)
                {
                    if (!first)
                    {
                        layoutBuilder.Append(@",");
                    }

                    layoutBuilder.Append(part.ToJavascript());

                    first = false;
                }

                // Doubled braces are string.Format escapes for the literal braces of the JSON
                // object.
                json = string.Format("{{\"type\":\"table\"," +
                                            "\"id\":\"{0}\"," +
                                            "\"lookAheadEnabled\":{1}," +
                                            "\"layout\":[{2}]}}",
                                            this.Id,
                                            this.EnableLookaheadMatching.ToString().ToLower(),
                                            layoutBuilder);
            }

            return json;
        }

        /// <summary>
        /// The initial value matches the DefaultValue attribute, so the designer treats true as
        /// unchanged.
        /// </summary>
        private bool mEnableLookaheadMatching = true;
        [Description("Specifies whether lookahead matching is performed when matching the table schema.")]
        [DisplayName("Enable Lookahead Matching")]
        [DefaultValue(true)]
        public bool EnableLookaheadMatching 
        { 
            get { return mEnableLookaheadMatching; } 
            set { mEnableLookaheadMatching = value; } 
        }

        [Browsable(false)]
        public bool IsDefined
        {
            // True once the layout holds at least one part.
            get { return (Layout.Count > 0) ? true : false; }
        }

        #region ITableSchemaPart impl
        public ITableSchemaPart GetPartById(Guid id)
        {
            // Searches only the descendants, so the schema's own Id is never matched; null comes
            // back if nothing matches.
            return GetPartById(id, this);
        }
        #endregion

        #region Object impl

        /// <summary>
        /// Returns a string representation of the schema instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "TableSchema : " + mId.ToString();
        }

        /// <summary>
        /// Returns a mapping of schema Ids to their instance wrapper objects.
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, ITableSchemaPart> GenerateSchemaIdPartMap()
        {
            return GenerateSchemaIdPartMap(true);
        }

        /// <summary>
        /// Returns a mapping of schema Ids to their instance wrapper objects.
        /// </summary>
        /// <param name="includeTableSchemaPart"></param>
        /// <returns></returns>
        public Dictionary<Guid, ITableSchemaPart> GenerateSchemaIdPartMap(bool includeTableSchemaPart)
        {
            Dictionary<Guid, ITableSchemaPart> map = new Dictionary<Guid, ITableSchemaPart>();

            if (includeTableSchemaPart)
            {
                // The root is added first, so a caller can look up the table itself by Id.
                map.Add(Id, this);
            }

            GenerateSchemaIdPartMap(this, map);

            return map;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Depth-first search where the first match in Layout order wins. Rows are searched through
        /// their cells only. Every other part is cast to ITableSchemaContainer and searched
        /// recursively, so a non-row part that is not a container throws InvalidCastException.
        /// </summary>
        private static ITableSchemaPart GetPartById(Guid id, ITableSchemaContainer container)
        {
            foreach (ITableSchemaPart part in container.Layout)
            {
                if (part.Id == id)
                {
                    return part;
                }
                else if (part is TableSchemaRow)
                {
                    foreach (TableSchemaCell cell in ((TableSchemaRow)part).Cells)
                    {
                        if (cell.Id == id)
                        {
                            return cell;
                        }
                    }
                }
                else
                {
                    ITableSchemaPart foundPart = GetPartById(id, (ITableSchemaContainer)part);

                    if (foundPart != null)
                    {
                        return foundPart;
                    }
                }
            }

            return null;
        }

		/// <summary>
		/// Adds rows with their cells, and sections with everything beneath them; any non-row part
		/// is cast to TableSchemaSection. Dictionary.Add throws ArgumentException on a repeated Id,
		/// so every Id in the tree must be unique.
		/// </summary>
		private static void GenerateSchemaIdPartMap(ITableSchemaContainer schemaContainer, Dictionary<Guid, ITableSchemaPart> map)
		{
			foreach (ITableSchemaPart part in schemaContainer.Layout)
			{
				if (part is TableSchemaRow) 
				{
					TableSchemaRow row = (TableSchemaRow)part;

					map.Add(row.Id, row);

					foreach (TableSchemaCell cell in row.Cells)
					{
						map.Add(cell.Id, cell);
					}
				} 
				else 
				{
					TableSchemaSection section = (TableSchemaSection)part;

					map.Add(section.Id, section);

					GenerateSchemaIdPartMap(section, map);
				}
			}
		}
        #endregion

        #region ICloneable impl

        /// <summary>
        /// Constructs a copy.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The new instance first receives a fresh Guid and an empty layout from the field
            // initializers; the Id is then overwritten so the clone keeps the same identity.
            TableSchema clone = new TableSchema();
            clone.mId = this.mId;
            clone.mName = this.mName;

            #region Layout
            foreach (ITableSchemaPart part in mLayout)
            {
                // The copy's own list holds each part's Clone result rather than the original part
                // objects.
                ITableSchemaPart newPart = (ITableSchemaPart)part.Clone();
                clone.mLayout.Add(newPart);
            }
            #endregion

            #region EnableLookaheadMatching

            clone.mEnableLookaheadMatching = this.mEnableLookaheadMatching;

            #endregion

            return clone;
        }

        #endregion
        /// <summary>
        /// Field initializers run before either constructor body, so Layout is never null.
        /// </summary>
        private System.Collections.Generic.List<ITableSchemaPart> mLayout = new System.Collections.Generic.List<ITableSchemaPart>();
        private System.Guid mId = System.Guid.NewGuid();
    }
}
