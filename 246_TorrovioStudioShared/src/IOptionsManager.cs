using System;
using System.Collections.Generic;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Knows the options pages of the studio: their types (marked with <see cref="OptionsAttribute"/>) and display
    /// names, makes the control of one, and validates it.
    /// </summary>
    public interface IOptionsManager
    {
        /// <returns>each options type with its display name.</returns>
        IDictionary<Type, string> GetAllOptions();

        IOptionsControl GetContentControl(Type optionsType);

        /// <returns>true when the page's values are valid and may be kept.</returns>
        bool ValidateOption(IOptionsControl optionsControl);
    }
}
