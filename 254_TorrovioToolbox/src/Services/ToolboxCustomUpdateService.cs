/*
 * Turns user-chosen components or static members into stored toolbox settings entries, and removes
 * them again. Storage is left to the custom loader service, and each change is announced through
 * events. Both bulk methods find the item kind by casting the whole sequence, pick a fixed
 * category name from it, and build or look up ToolboxSettingsItem records. They then call the
 * loader's add or remove, then Save, and last raise the event, so subscribers only hear about
 * changes already saved. RemoveToolboxItem does the same for one item in a known category, and
 * IsCustomToolboxItem tells whether an item sits in one of these categories.
 */
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

namespace Torrovio.Toolbox.Services
{
    /// <summary>
    /// Describes the populating of the custom toolbox items.
    /// </summary>
    [Service(typeof(IToolboxCustomUpdateService), ServiceType.Singleton, SupportedContainers.Browser)]
    public class ToolboxCustomUpdateService : IToolboxCustomUpdateService
    {
        /// <summary>
        /// Holds the stored settings; every add or remove through it here is followed by its Save.
        /// </summary>
        private readonly IToolboxCustomLoaderService mToolboxCustomLoaderService;

        /// <summary>
        /// Assembly-qualified type name set as CustomItemType on every static member entry. When
        /// CustomItemType is not blank, the helper's image loading looks up this type instead of
        /// the entry's own Type.
        /// </summary>
        private const string CONNECTABLE_TOOLBOX_ITEM = "RaltaRix.Automation.Design.ConnectableToolboxItem, RaltaRix.Automation.Design";

        /// <summary>
        /// The category names this class writes to. IsCustomToolboxItem checks membership here, so
        /// any new category name used in AddItems must also be added here for its items to be
        /// recognised.
        /// </summary>
        private readonly string[] mCustomCategories = new string[]
        {
            "User components", "User controls", "Static members"
        };

        /// <summary>
        /// Customize toolbox service initialization. 
        /// </summary>
        public ToolboxCustomUpdateService(IToolboxCustomLoaderService toolboxCustomLoaderService)
        {
            mToolboxCustomLoaderService = toolboxCustomLoaderService;
        }

        /// <summary>
        /// Gets a flag that indicates that custom toolbox should be disabled
        /// </summary>
        public bool ToolboxCustomDisabled
        {
            get { return mToolboxCustomLoaderService.ToolboxCustomDisabled; }
        }

        /// <summary>
        /// Occurs when some custom toolbox items are added.
        /// </summary>
        public event EventHandler<ToolboxCustomEventArgs> CustomToolboxItemsAdded;

        /// <summary>
        /// Occurs when some custom toolbox items are removed.
        /// </summary>
        public event EventHandler<ToolboxCustomEventArgs> CustomToolboxItemsRemoved;

        /// <summary>
        /// Add collection of toolbox custom items to settings.
        /// </summary>
        /// <param name="items">Toolbox custom items</param>
        /// <param name="filter">Toolbox category filter</param>
        public void AddItems(System.Collections.Generic.IEnumerable<ToolboxCustomBaseItemModel> items, ToolboxCategoryFilter filter)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            string categoryName;
            var settingsItems = new System.Collections.Generic.List<ToolboxSettingsItem>();
            // Kind detection relies on generic covariance. A List<StaticMemberItemModel> passes
            // this cast, but a sequence typed as the base model fails both casts even when every
            // element is a component, and then throws ApplicationException below.
            var staticMembers = items as System.Collections.Generic.IEnumerable<StaticMemberItemModel>;
            if (staticMembers != null)
            {
                // Static members always go to this one category; the filter plays no part.
                categoryName = "Static members";
                foreach (var member in staticMembers)
                {
                    // MemberName serves as the display name as well. The tooltip joins type and
                    // member: type X.Y with member Run gives the tooltip "X.Y Run".
                    var settingsItem = new ToolboxSettingsItem
                    {
                        DisplayName = member.MemberName,
                        Assembly = member.Assembly,
                        Type = member.Type.FullName,
                        MemberName = member.MemberName,
                        MemberType = ToMemberType(member.MemberType),
                        CustomItemType = CONNECTABLE_TOOLBOX_ITEM,
                        ToolTip = member.Type.FullName + " " + member.MemberName,
                        IsStatic = true
                    };
                    settingsItems.Add(settingsItem);
                }
            }
            else
            {
                var components = items as System.Collections.Generic.IEnumerable<ComponentItemModel>;
                if (components != null)
                {
                    // Components go to "User controls" only when the filter equals Forms exactly;
                    // any other value, including combined values, sends them to "User components".
                    categoryName = filter != ToolboxCategoryFilter.Forms ? "User components" : "User controls";
                    foreach (var component in components)
                    {
                        // Component entries leave MemberName, MemberType, CustomItemType and
                        // IsStatic unset.
                        var settingsItem = new ToolboxSettingsItem
                        {
                            DisplayName = component.ComponentName,
                            Assembly = component.Assembly,
                            Type = component.Type.FullName,
                            ToolTip = component.Type.FullName
                        };
                        settingsItems.Add(settingsItem);
                    }
                }
                else
                {
                    throw new ApplicationException("Custom toolbox items must be components or static members");
                }
            }

            // An empty input sequence ends here, with nothing saved and no event raised.
            if (settingsItems.Count == 0)
                return;

            // Add, then Save, then notify: the event is raised only after Save returns, and an
            // exception from either call prevents it.
            mToolboxCustomLoaderService.AddItems(settingsItems, categoryName);
            mToolboxCustomLoaderService.Save();

            CustomToolboxItemsAdded?.Invoke(this,
                new ToolboxCustomEventArgs(settingsItems, categoryName));
        }


        /// <summary>
        /// Remove collection of toolbox custom items from settings.
        /// </summary>
        /// <param name="items">Toolbox custom items to remove</param>
        /// <param name="filter">Toolbox category filter</param>
        public void RemoveItems(System.Collections.Generic.IEnumerable<ToolboxCustomBaseItemModel> items, ToolboxCategoryFilter filter)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            string categoryName;
            var itemsToRemove = new System.Collections.Generic.List<ToolboxSettingsItem>();
            var staticMembers = items as System.Collections.Generic.IEnumerable<StaticMemberItemModel>;
            if (staticMembers != null)
            {
                categoryName = "Static members";
                // Existing entries are read once for the category. Each requested member is
                // matched on type, assembly and member name, and members with no stored entry are
                // skipped.
                var existingItems = mToolboxCustomLoaderService.GetItems(categoryName);
                foreach (var staticMember in staticMembers)
                {
                    var item = existingItems.FirstOrDefault(s =>
                        s.Type == staticMember.Type.FullName &&
                        s.Assembly == staticMember.Assembly &&
                        s.MemberName == staticMember.MemberName);
                    if (item != null)
                        itemsToRemove.Add(item);
                }
            }
            else
            {
                var components = items as System.Collections.Generic.IEnumerable<ComponentItemModel>;
                if (components != null)
                {
                    // Same category choice as AddItems, so removing with a filter other than the
                    // one used when adding looks in the other category and finds nothing.
                    categoryName = filter != ToolboxCategoryFilter.Forms ? "User components" : "User controls";
                    var existingItems = mToolboxCustomLoaderService.GetItems(categoryName);
                    foreach (var component in components)
                    {
                        // Components match on type and assembly only, and FirstOrDefault takes the
                        // first stored entry with that pair. A component repeated in the input
                        // yields the same entry again.
                        var item = existingItems.FirstOrDefault(s =>
                            s.Type == component.Type.FullName &&
                            s.Assembly == component.Assembly);
                        if (item != null)
                            itemsToRemove.Add(item);
                    }
                }
                else
                {
                    throw new ApplicationException("Custom toolbox items must be components or static members");
                }
            }

            // Nothing matched: no Save and no event.
            if (itemsToRemove.Count == 0)
                return;
            mToolboxCustomLoaderService.RemoveItems(itemsToRemove, categoryName);
            mToolboxCustomLoaderService.Save();

            CustomToolboxItemsRemoved?.Invoke(this,
                                              new ToolboxCustomEventArgs(itemsToRemove, categoryName));
        }

        /// <summary>
        /// Removes toolbox item from custom toolbox settings. If item cannot be found
        /// then an exception is thrown.
        /// </summary>
        /// <param name="item">The toolbox item.</param>
        /// <param name="categoryName">The category name.</param>
        public void RemoveToolboxItem(ToolboxItemModel item, string categoryName)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // An empty category name is rejected with the same ArgumentNullException as a null
            // one.
            if (string.IsNullOrEmpty(categoryName))
                throw new ArgumentNullException(nameof(categoryName));

            var existingItems = mToolboxCustomLoaderService.GetItems(categoryName);
            // Unlike the bulk removal, matching here always includes MemberName, for components as
            // well as static members.
            var existingItem = existingItems.FirstOrDefault(s => s.Type == item.Type && s.Assembly == item.Assembly && s.MemberName == item.MemberName);

            // A missing entry is an error here, whereas RemoveItems ignores items it cannot find.
            if (existingItem == null)
                throw new ApplicationException("Toolbox item " + item.Name + " not found.");

            mToolboxCustomLoaderService.RemoveItems(new[] { existingItem }, categoryName);
            mToolboxCustomLoaderService.Save();

            CustomToolboxItemsRemoved?.Invoke(this,
                                              new ToolboxCustomEventArgs(new System.Collections.Generic.List<ToolboxSettingsItem> { existingItem }, categoryName));
        }

        /// <summary>
        /// Check that specified item belongs to some custom toolbox category
        /// </summary>
        /// <param name="item">The toolbox item.</param>
        /// <returns>Returns true if specified item belongs to custom toolbox</returns>
        public bool IsCustomToolboxItem(ToolboxItemModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // An item with no parent category is never treated as custom.
            if (item.Parent == null)
                return false;

            // Decided by the parent's Name alone, compared exactly against the three category
            // names.
            return mCustomCategories.Contains(item.Parent.Name);
        }

        /// <summary>
        /// Converts reflection member type into a toolbox member type.
        /// </summary>
        protected internal ToolboxMemberType ToMemberType(MemberTypes memberType)
        {
            // Only methods, events and properties have their own toolbox member type; anything
            // else, for example MemberTypes.Field, maps to Component.
            switch (memberType)
            {
                case MemberTypes.Method:
                    return ToolboxMemberType.Method;
                case MemberTypes.Event:
                    return ToolboxMemberType.Event;
                case MemberTypes.Property:
                    return ToolboxMemberType.Property;
                default:
                    return ToolboxMemberType.Component;
            }
        }
    }
}
