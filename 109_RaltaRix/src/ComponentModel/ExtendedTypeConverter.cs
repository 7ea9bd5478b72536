using System.ComponentModel;

namespace RaltaRix.ComponentModel
{
    /// <summary>
    /// A type converter that also gives the text a value is shown by: in full, and short (for a cell or a caption).
    /// Both are its string conversion unless a converter of a type says otherwise.
    /// </summary>
    public class ExtendedTypeConverter : TypeConverter
    {
        public virtual string ConvertToDisplayString(object value)
        {
            return ConvertToString(value);
        }

        public virtual string ConvertToShortDisplayString(object value)
        {
            return ConvertToDisplayString(value);
        }
    }
}
