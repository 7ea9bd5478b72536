using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Torrovio.RaltaRix.Design
{
    /// <summary>
    /// Specifies the styles for the grid displayed on an automation designer.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AutomationDesignerGridStyle
    {
        /// <summary>
        /// The editor does not display a grid.
        /// </summary>
        None,
        /// <summary>
        /// The editor displays a grid with dots at each snap point.
        /// </summary>
        Dot,
        /// <summary>
        /// The editor displays a grid with a cross at each snap point.
        /// </summary>
        Cross,
        /// <summary>
        /// The editor displays a grid with lines.
        /// </summary>
        Line,
        /// <summary>
        /// The editor displays a grid with horizontal lines.
        /// </summary>
        HorizontalLine,
        /// <summary>
        /// The editor displays a grid with vertical lines.
        /// </summary>
        VerticalLine
    }
}
