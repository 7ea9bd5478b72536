/*
 * Lists the embedded legacy transformation versions, picks the current one, and applies a
 * transformation that yields a new document.
 */
using System.Xml;
using Torrovio.LegacyUpgrade.Shared.Models;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IXslTransformationService
    {
        IEnumerable<Version> GetLegacyTransformationVersions();
        Version GetLegacyTransformationVersion();
        XmlDocument ApplyTransformation(XmlDocument document, TransformationData transformData);
    }
}
