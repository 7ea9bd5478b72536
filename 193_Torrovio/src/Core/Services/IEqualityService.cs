namespace Torrovio.Core.Services
{
    /// <summary>
    /// Compares two values for equality.
    /// </summary>
    public interface IEqualityService
    {
        /// <summary>
        /// Checks whether <paramref name="value1"/> and <paramref name="value2"/> are equal.
        /// </summary>
        bool CheckEquality(object value1, object value2, bool ignoreCase);
    }
}
