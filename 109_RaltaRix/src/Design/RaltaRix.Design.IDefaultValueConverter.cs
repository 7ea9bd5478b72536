namespace RaltaRix.Design;

/// <summary>
///  Converter interface for converting a string default property represenation into an
/// 	object value that can be associated with the default.
/// </summary>
public interface IDefaultValueConverter
{
    /// <summary>Convert string default property representation into an object.</summary>
    string GetDefault(string propertyName);
}
