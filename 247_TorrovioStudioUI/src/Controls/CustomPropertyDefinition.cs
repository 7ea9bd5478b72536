/*
 * Extends the Telerik property definition with observable UI state: a custom visibility, a
 * search-filter visibility, a custom expansion flag and a sensitivity flag, each raising a change
 * notification from its setter. It also serves as the ITypeDescriptorContext for its own property
 * by forwarding to the base members. A back-reference to the owning grid lets editors switch the
 * grid's scrolling off and on. Dispose tears down the nested definitions before dropping that
 * reference.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using Torrovio.Core.UI.Controls;
using Torrovio.Studio.Shared.Extensions;

using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Studio.UI.Controls
{
    public class CustomPropertyDefinition : PropertyDefinition, ITypeDescriptorContext, ICustomPropertyDefinition, IDisposable
    {
        public CustomPropertyDefinition(ItemPropertyInfo propertyInfo) : base(propertyInfo)
        {
        }

        /// <summary>
        /// When the instance is an IComponent, the container comes only from its Site, so a
        /// component with no Site yields null rather than the base Container; any other instance
        /// uses the base Container.
        /// </summary>
        IContainer ITypeDescriptorContext.Container => Instance is IComponent component ? component.Site?.Container : Container;

        /// <summary>
        /// These forwards let type converters use this definition as their context, as
        /// CustomPropertyGridField does when asking whether nested properties are supported.
        /// </summary>
        PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor => PropertyDescriptor;

        void ITypeDescriptorContext.OnComponentChanged() => OnComponentChanged();

        bool ITypeDescriptorContext.OnComponentChanging() => OnComponentChanging();

        /// <summary>
        /// Unlike the properties below, this auto-property raises no change notification.
        /// </summary>
        public bool ShowTooltip { get; set; } = true;
        /// <summary>
        /// Assigned by TelerikOrderedPropertyGrid when it builds the definition, and set to null
        /// again by Dispose.
        /// </summary>
        public TelerikPropertyGrid ParentPropertyGrid { get; set; }
        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value; the ordered grid collapses it for
        /// non-browsable properties.
        /// </summary>
        private Visibility mCustomVisibility;
        public Visibility CustomVisibility
        {
            get => mCustomVisibility;
            set
            {
                mCustomVisibility = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged(nameof(CustomVisibility));
            }
        }
        /// <summary>
        /// Written by CustomPropertyGridPresenter whenever the filter text changes.
        /// </summary>
        private Visibility mSearchVisibility;
        public Visibility SearchVisibility
        {
            get => mSearchVisibility;
            set
            {
                mSearchVisibility = value;
                OnPropertyChanged(nameof(SearchVisibility));
            }
        }
        private bool mIsCustomExpanded;
        public bool IsCustomExpanded
        {
            get => mIsCustomExpanded;
            set
            {
                mIsCustomExpanded = value;
                OnPropertyChanged(nameof(IsCustomExpanded));
            }
        }
        private bool mIsSensitive;
        public bool IsSensitive
        {
            get => mIsSensitive;
            set
            {
                mIsSensitive = value;
                OnPropertyChanged(nameof(IsSensitive));
            }
        }

        /// <summary>
        /// Does nothing without a parent grid, and keeps no count, so one Resume re-enables
        /// scrolling however many Suspend calls came before.
        /// </summary>
        public virtual void SuspendPropertyGridScrolling()
        {
            if (ParentPropertyGrid != null)
            {
                ParentPropertyGrid.Scrollable = false;
            }
        }

        public virtual void ResumePropertyGridScrolling()
        {
            if (ParentPropertyGrid != null)
            {
                ParentPropertyGrid.Scrollable = true;
            }
        }

        public void Dispose()
        {
            // Nested definitions are disposed before the collection is cleared, so the whole tree
            // is torn down depth-first.
            NestedProperties.ForEach<CustomPropertyDefinition>(p =>
            {
                p.Dispose();
            }, false);
            NestedProperties.Clear();
            ParentPropertyGrid = null;
        }
    }
}
