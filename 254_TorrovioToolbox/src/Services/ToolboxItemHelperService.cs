/*
 * Converts between the stored ToolboxSettingsItem and the displayed ToolboxItemModel, decides when
 * two such items count as the same, and fills in item images through the image service. The copy
 * methods carry the same set of fields in both directions. The IsMatch overloads compare a subset
 * of those fields, which the favorites services use for duplicate checks and lookups. Image
 * loading differs between the two item types, and ShouldLoadImage decides for each filter whether
 * it happens at all.
 */
using System;
using System.Linq;
using System.ComponentModel.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services
{
    /// <summary>
    /// The toolbox item helper service.
    /// </summary>
    [Service(typeof(IToolboxItemHelperService), ServiceType.Transient, SupportedContainers.Browser)]
    public class ToolboxItemHelperService : IToolboxItemHelperService
    {
        private readonly IImageService mImageService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxItemHelperService"/> class.
        /// </summary>
        public ToolboxItemHelperService(IImageService imageService)
        {
            mImageService = imageService;
        }

        /// <summary>
        /// Clones the <see cref="ToolboxItemModel"/>.
        /// </summary>
        /// <param name="model">The <see cref="ToolboxItemModel"/> to clone.</param>
        /// <returns>A clone of <see cref="ToolboxItemModel"/></returns>
        public ToolboxItemModel CloneToolboxItemModel(ToolboxItemModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Copies field for field. The RequiredReferences array is cloned, so replacing an
            // element on one object does not affect the other, and a null array stays null. Parent
            // is not copied, so callers set it themselves.
            return new ToolboxItemModel
            {
                DisplayName = model.DisplayName,
                Assembly = model.Assembly,
                Type = model.Type,
                MemberName = model.MemberName,
                MemberType = model.MemberType,
                ToolTip = model.ToolTip,
                CustomItemType = model.CustomItemType,
                Image = model.Image,
                ShouldLoad = model.ShouldLoad,
                IsStatic = model.IsStatic,
                BlockTitle = model.BlockTitle,
                RequiredReferences = (string[])model.RequiredReferences?.Clone()
            };
        }

        /// <summary>
        /// Creates a <see cref="ToolboxItemModel"/>.
        /// </summary>
        /// <param name="item">The settings item.</param>
        /// <returns>A <see cref="ToolboxItemModel"/>.</returns>
        public ToolboxItemModel CreateToolboxItemModel(ToolboxSettingsItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Same fields as the model clone. The settings item's Enabled flag is not copied, and
            // Parent is left for the caller.
            return new ToolboxItemModel
            {
                DisplayName = item.DisplayName,
                Assembly = item.Assembly,
                Type = item.Type,
                MemberName = item.MemberName,
                MemberType = item.MemberType,
                CustomItemType = item.CustomItemType,
                ToolTip = item.ToolTip,
                Image = item.Image,
                ShouldLoad = item.ShouldLoad,
                IsStatic = item.IsStatic,
                BlockTitle = item.BlockTitle,
                RequiredReferences = (string[])item.RequiredReferences?.Clone()
            };
        }

        /// <summary>
        /// Creates a <see cref="ToolboxSettingsItem"/>.
        /// </summary>
        /// <param name="item">The model item.</param>
        /// <returns>A <see cref="ToolboxSettingsItem"/>.</returns>
        public ToolboxSettingsItem CreateToolboxSettingsItem(ToolboxItemModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Inverse of CreateToolboxItemModel with the same fields, so a round trip keeps every
            // field that IsMatch compares.
            return new ToolboxSettingsItem
            {
                DisplayName = item.DisplayName,
                Assembly = item.Assembly,
                Type = item.Type,
                MemberName = item.MemberName,
                MemberType = item.MemberType,
                CustomItemType = item.CustomItemType,
                ToolTip = item.ToolTip,
                Image = item.Image,
                ShouldLoad = item.ShouldLoad,
                IsStatic = item.IsStatic,
                BlockTitle = item.BlockTitle,
                RequiredReferences = (string[])item.RequiredReferences?.Clone()
            };
        }

        /// <summary>
        /// Determines whether the <paramref name="settingsItem"/> matches <paramref name="modelItem"/>.
        /// </summary>
        /// <param name="settingsItem">Settings item.</param>
        /// <param name="modelItem">Toolbox model item.</param>
        /// <returns><c>true</c> if the <see cref="ToolboxSettingsItem"/> matches <see cref="ToolboxItemModel"/>.</returns>
        public bool IsMatch(ToolboxSettingsItem settingsItem, ToolboxItemModel modelItem)
        {
            if (settingsItem == null)
                throw new ArgumentNullException(nameof(settingsItem));
            if (modelItem == null)
                throw new ArgumentNullException(nameof(modelItem));

            // ToolTip, Image and Enabled are left out, so items that differ only in those still
            // match. Every other copied field must be equal, with RequiredReferences compared by
            // content.
            return settingsItem.DisplayName == modelItem.DisplayName &&
                   settingsItem.Assembly == modelItem.Assembly &&
                   settingsItem.Type == modelItem.Type &&
                   settingsItem.MemberName == modelItem.MemberName &&
                   settingsItem.MemberType == modelItem.MemberType &&
                   settingsItem.CustomItemType == modelItem.CustomItemType &&
                   settingsItem.ShouldLoad == modelItem.ShouldLoad &&
                   settingsItem.IsStatic == modelItem.IsStatic &&
                   settingsItem.BlockTitle == modelItem.BlockTitle &&
                   StringArrayEqual(settingsItem.RequiredReferences, modelItem.RequiredReferences);
        }

        /// <summary>
        /// Determines whether the <see cref="ToolboxItemModel"/> matches other <see cref="ToolboxItemModel"/>.
        /// </summary>
        /// <param name="item">Toolbox model item.</param>
        /// <param name="targetItem">Toolbox model item to compare.</param>
        /// <returns>
        ///   <c>true</c> if the <see cref="ToolboxItemModel"/> matches other <see cref="ToolboxItemModel"/>; otherwise, <c>false</c>.
        /// </returns>
        public bool IsMatch(ToolboxItemModel item, ToolboxItemModel targetItem)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (targetItem == null)
                throw new ArgumentNullException(nameof(targetItem));

            // Same field list as the overload above, so a model built from a settings item matches
            // both that settings item and any clone of itself.
            return item.DisplayName == targetItem.DisplayName &&
                   item.Assembly == targetItem.Assembly &&
                   item.Type == targetItem.Type &&
                   item.MemberName == targetItem.MemberName &&
                   item.MemberType == targetItem.MemberType &&
                   item.CustomItemType == targetItem.CustomItemType &&
                   item.ShouldLoad == targetItem.ShouldLoad &&
                   item.IsStatic == targetItem.IsStatic &&
                   item.BlockTitle == targetItem.BlockTitle &&
                   StringArrayEqual(item.RequiredReferences, targetItem.RequiredReferences);
        }

        /// <summary>
        /// Loads the item image from <see cref="ToolboxSettingsItem"/>.
        /// </summary>
        /// <param name="item">Settings item.</param>
        public void LoadItemImage(ToolboxSettingsItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            // Disabled entries keep whatever image they already had.
            if (!item.Enabled)
                return;
            // Entries with a custom item type get the image of that type, with no assembly. For
            // example, a static member entry whose CustomItemType is the connectable item name
            // gets that type's image instead of its declaring type's.
            if (string.IsNullOrWhiteSpace(item.CustomItemType))
                item.Image = mImageService.GetImage(item.Assembly, item.Type);
            else
                item.Image = mImageService.GetImage(null, item.CustomItemType);
        }

        /// <summary>
        /// Loads the item image from <see cref="ToolboxItemModel"/>.
        /// </summary>
        /// <param name="item">Toolbox model item.</param>
        public void LoadItemImage(ToolboxItemModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            // Unlike the settings overload, an image already set is kept and Enabled is not
            // checked.
            if (item.Image != null)
                return;
            if (string.IsNullOrWhiteSpace(item.CustomItemType))
                item.Image = mImageService.GetImage(item.Assembly, item.Type);
            else
                item.Image = mImageService.GetImage(null, item.CustomItemType);
        }

        /// <summary>
        /// Determines whether the image should be loaded from the <see cref="ToolboxCategoryFilter"/>.
        /// </summary>
        /// <param name="filter">Filter.</param>
        /// <returns><c>true</c> if image should be loaded; otherwise, <c>false</c>.</returns>
        public bool ShouldLoadImage(ToolboxCategoryFilter filter)
        {
            // HasFlag is true when every bit of Forms is set, so combined filter values that
            // include Forms also load images.
            return filter.HasFlag(ToolboxCategoryFilter.Forms);
        }

        /// <summary>
        /// Determines whether [is string array equal] [the specified string array 1] to [the specified string array 2].
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <returns>
        ///     <see langword="true" /> if it is string array equal, otherwise, <see langword="false" />.
        /// </returns>
        protected internal bool StringArrayEqual(string[] value1, string[] value2)
        {
            // The same reference, including both being null, counts as equal.
            if (value1 == value2)
                return true;
            // Exactly one null counts as unequal, so null and an empty array do not match.
            if (value1 == null || value2 == null)
                return false;
            // Compared element by element in order: {"a","b"} and {"b","a"} are unequal.
            return value1.SequenceEqual(value2);
        }
    }
}
