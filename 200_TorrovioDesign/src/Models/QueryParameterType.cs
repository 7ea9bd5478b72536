/*
 * Query parameter data types numbered implicitly from 0; only SensitiveData carries a Display
 * name, "Sensitive Data".
 */
using System.ComponentModel.DataAnnotations;

namespace Torrovio.Design.Models
{
    /// <summary>The data type for a query parameter.</summary>
    public enum QueryParameterType
    {
        String,
        Boolean,
        Integer,
        Float,
        DateTime,
        [Display(Name = "Sensitive Data")]
        SensitiveData,
        BrowsedType
    }
}
