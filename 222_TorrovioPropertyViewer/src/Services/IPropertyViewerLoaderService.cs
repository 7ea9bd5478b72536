/*
 * Contract for building a fresh viewer model from one root component.
 */
using System.ComponentModel;
using Torrovio.PropertyViewer.Models;

namespace Torrovio.PropertyViewer.Services
{
    public interface IPropertyViewerLoaderService
    {
        PropertyViewerData GetModel(IComponent component);
    }
}
