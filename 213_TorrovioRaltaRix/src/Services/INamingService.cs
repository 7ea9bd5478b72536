/*
 * Extends the design-time name creation service. It adds stripping of invalid characters and
 * building names from a base name, optionally for a container and data type.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Torrovio.RaltaRix.Services
{
    public interface INamingService : INameCreationService
    {
        string StripInvalidChars(string name);
        string CreateName(IContainer container, string baseName);
        string CreateName(IContainer container, string baseName, Type dataType);
        string CreateName(string name);
    }
}
