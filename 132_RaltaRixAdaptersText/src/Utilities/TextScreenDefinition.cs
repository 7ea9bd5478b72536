/*
 * Holds the description of one text screen: its size, a type tag shown as its name, and flags for
 * field support, size editing and default status. The TypeConverter attributes let designer tools
 * convert the whole definition and its TypeTag to and from other forms. The parameterless
 * constructor yields a standard 24 by 80 default screen, and Clone produces an independent copy of
 * the settings.
 */
using RaltaRix.Adapters.Text.ComponentModel;
using System.ComponentModel;

namespace RaltaRix.Adapters.Text.Utilities
{
  /// <summary>
  /// Defines information about a specific text screen.
  /// </summary>
  [TypeConverter(typeof(TextScreenDefinitionTypeConverter))]
  public class TextScreenDefinition
  {
    /// <summary>
    /// ToString calls this tag's ToString, so a null tag makes ToString throw
    /// NullReferenceException.
    /// </summary>
    private object mTypeTag;
    /// <summary>
    /// Rows and Columns accept any int; neither the constructors nor the setters check the range.
    /// </summary>
    private int mRows;
    private int mColumns;
    private bool mSupportsFields;
    private bool mAllowSizeEdits;
    /// <summary>
    /// Only this instance's flag is stored; setting it does not clear IsDefault on other
    /// definitions.
    /// </summary>
    private bool mIsDefault;

    /// <summary>
    /// Gets or sets the <b>TypeTag</b> for the screen.
    /// </summary>
    [TypeConverter(typeof(TypeTagTypeConverter))]
    public object TypeTag
    {
      get { return mTypeTag; }
      set { mTypeTag = value; }
    }

    /// <summary>
    /// Gets or sets the number of rows in the screen.
    /// </summary>
    public int Rows
    {
      get { return mRows; }
      set { mRows = value; }
    }

    /// <summary>
    /// Gets or sets the number of columns in the screen.
    /// </summary>
    public int Columns
    {
      get { return mColumns; }
      set { mColumns = value; }
    }

    /// <summary>
    /// Indicates whether or not the screen supports fields.
    /// </summary>
    public bool SupportsFields
    {
      get { return mSupportsFields; }
      set { mSupportsFields = value; }
    }

    /// <summary>
    /// Indicates whether or not the screen size may be edited by a developer.
    /// </summary>
    public bool AllowSizeEdits
    {
      get { return mAllowSizeEdits; }
      set { mAllowSizeEdits = value; }
    }
    /// <summary>
    /// Indicates whether or not this is the default screen configuration for the GUI Adapter.
    /// </summary>
    /// <remarks>
    /// There can only be one default screen configuration per GUI Adapter instance.
    /// </remarks>
    public bool IsDefault
    {
      get { return mIsDefault; }
      set { mIsDefault = value; }
    }

    /// <summary>
    /// Initializes a new instance of this class.
    /// </summary>
    /// <param name="rows">The number of rows.</param>
    /// <param name="columns">The number of columns.</param>
    /// <param name="typeTag">The <see cref="TypeTag"/> name. This will be displayed in the host environment.</param>
    /// <param name="supportsFields">Indicates whether or not the screen supports fields.</param>
    /// <param name="allowSizeEdits">Indicates whether or not the screen size may be edited by a developer.</param>
    /// <param name="isDefault">Indicates whether or not this is the default screen configuration for the GUI Adapter.</param>
    public TextScreenDefinition(int rows, int columns, object typeTag, bool supportsFields, bool allowSizeEdits, bool isDefault)
    {
      mRows = rows;
      mColumns = columns;
      mTypeTag = typeTag;
      mSupportsFields = supportsFields;
      mAllowSizeEdits = allowSizeEdits;
      mIsDefault = isDefault;
    }

    /// <summary>
    /// Initializes a new instance of this class.
    /// </summary>
    public TextScreenDefinition()
    {
      // Defaults give a 24 by 80 screen tagged "Standard", without fields, resizable and marked as
      // the default.
      mRows = 24;
      mColumns = 80;
      mTypeTag = "Standard";
      mSupportsFields = false;
      mAllowSizeEdits = true;
      mIsDefault = true;
    }

    /// <summary>
    /// Returns the screen type tag name.
    /// </summary>
    /// <returns>The screen tag name.</returns>
    public override string ToString()
    {
      return mTypeTag.ToString();
    }

		/// <summary>
		/// Creates a new <see cref="TextScreenDefinition"/> that is a copy of the current instance.
		/// </summary>
		/// <returns>A new <see cref="TextScreenDefinition"/> that is a copy of this instance.</returns>
		public TextScreenDefinition Clone()
		{
			// MemberwiseClone is shallow: the size and flag values are copied, but TypeTag refers
			// to the same object as the original.
			return (TextScreenDefinition) this.MemberwiseClone();
		}
  }
}
