/*
 * Power-of-two flags that combine, so Favorites | Custom is 5.
 */
using System;

namespace Torrovio.Design.Models
{
    /// <summary>The available tabs in TemplateCaseViewModel.</summary>
    [Flags]
    public enum TemplateTab
    {
        None = 0x0,
        Favorites = 0x1,
        Studio = 0x2,
        Custom = 0x4
    }
}
