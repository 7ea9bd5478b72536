/*
 * Maps a component, or only its type, to a CategoryType, with separate overloads for WinForms
 * components and for adapters.
 */
using System.ComponentModel;
using Torrovio.ObjectExplorer.Models;

namespace Torrovio.ObjectExplorer.Services;

public interface IObjectExplorerCategoryResolver
{
    CategoryType GetWinFormCategoryType(IComponent component);
    CategoryType GetWinFormCategoryType(Type componentType);
    CategoryType GetAdapterCategoryType(IComponent component);
    CategoryType GetAdapterCategoryType(Type componentType);
}
