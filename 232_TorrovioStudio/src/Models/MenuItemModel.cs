using Torrovio.Core.Shared.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Torrovio.Studio.Models
{
    /// <summary>Represents a menu item for the MRU project list.</summary>
    public class MenuItemModel : BindableBase, IComparable<MenuItemModel>
    {
        /// <summary>Gets the header.</summary>
        /// <value>The header.</value>
        public string Header { get; }

        /// <summary>Gets the file path.</summary>
        public string FilePath { get; }

        /// <summary>Gets the invoke command.</summary>
        /// <value>The invoke command.</value>
        public ICommand InvokeCommand { get; }

        /// <summary>Gets the menu items.</summary>
        /// <value>The menu items.</value>
        public ObservableCollection<MenuItemModel> Items { get; }

        /// <summary>Initializes a new instance of the Torrovio.Studio.Models.MenuItemModel class.</summary>
        /// <param name="header">The header.</param>
        /// <param name="filePath">The file path</param>
        /// <param name="command">The command.</param>
        /// <param name="items">The items.</param>
        public MenuItemModel(string header, string filePath, ICommand command = null, ObservableCollection<MenuItemModel> items = null)
        {
            Header = header;
            FilePath = filePath;
            InvokeCommand = command;
            // Command and Items may be null, for example for an entry with no submenu.
            Items = items;
        }

        public int CompareTo(MenuItemModel other)
        {
            // A null other or a null header compares as equal (0) rather than ordering nulls
            // first. Such items keep no defined place in a sort.
            if (other == null || Header == null || other.Header == null)
            {
                return 0;
            }

            // Ordinal and case-insensitive: "apple" ties with "Apple", and "a" sorts before "B".
            return string.Compare(Header, other.Header, StringComparison.OrdinalIgnoreCase);
        }
    }
}
