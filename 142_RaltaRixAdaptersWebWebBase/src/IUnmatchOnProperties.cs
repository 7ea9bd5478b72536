/*
 * Lets a caller turn on or off the unmatching of DOM element targets whose location and size are
 * both zero.
 */
namespace RaltaRix.Adapters.Web.WebBase
{
    public interface IUnmatchOnProperties
    {
        /// <summary>
        /// Gets or sets a value indicating if a target DOM element should be unmatched 
        /// if its location and size is zero.
        /// </summary>
        bool UnmatchOnZeroLocationAndSize { get; set; }
    }
}
