/*
 * Contract for the viewer service: Initialize fills Model from a root component, and the events
 * report items later added or removed.
 */
using System.ComponentModel.Design;
using Torrovio.PropertyViewer.Models;

namespace Torrovio.PropertyViewer.Services
{
    public interface IPropertyViewerService
    {
        PropertyViewerData Model { get; }

        void Initialize(System.ComponentModel.IComponent component);
        
        event ComponentEventHandler ComponentAdded;
        
        event ComponentEventHandler ComponentRemoved;
    }
}
