/*
 * Declares the main toolbox service: its model and category filter, initialization from a design
 * component, and getting a System.Drawing.Design ToolboxItem from an item model or from a tool
 * type.
 */
using System;
using Torrovio.Toolbox.Models;
using Torrovio.RaltaRix;
using global::RaltaRix.Design;
using System.Drawing.Design;

namespace Torrovio.Toolbox.Services
{
    public interface IToolboxService
    {
        ToolboxModel Model { get; }
        ToolboxCategoryFilter Filter { get; }
        void Initialize(IDesignComponent designComponent);

        ToolboxItem GetToolboxItem(ToolboxItemModel model);
        ToolboxItem GetToolboxItem(Type toolType);
    }
}
