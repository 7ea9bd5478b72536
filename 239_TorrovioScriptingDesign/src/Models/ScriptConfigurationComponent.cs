/*
 * Holds the script editor's display settings as bindable properties. Each setter stores the value
 * and raises a change notification carrying the property's name, so bound views pick up the new
 * value. Implementing IComponent lets the object be sited in a designer, and Dispose only raises
 * Disposed.
 */
using System;
using System.ComponentModel;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Scripting.Design.Models
{
    /// <summary>
    /// This class represents the component for capturing the Scripting configurations.
    /// </summary>
    [DesignerCategory("Code")]
    public class ScriptConfigurationComponent : BindableBase, IComponent
    {
        #region Private Member Variables
        /// <summary>
        /// These values are what a new instance starts with: font size 14, with line numbers,
        /// modification markers, outlining and scrollbar annotation on, and word wrap off.
        /// </summary>
        private int mFontSize = 14;
        private bool mLineNumbers = true;
        private bool mLineModifications = true;
        private bool mOutlining = true;
        private bool mWordWrap = false;
        private bool mScrollbarAnnotation = true;
        #endregion

        #region Properties

        /// <summary>
        /// Hidden from property browsers, so only the editor settings appear there.
        /// </summary>
        [Browsable(false)]
        public ISite Site { get; set; }
        
        public event EventHandler Disposed;

        /// <summary>
        /// Nothing is released here; subscribers are only notified. The method is virtual, so
        /// derived classes can add cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Font size.
        /// </summary>
        [Description("Font size.")]
        public int FontSize
        {
            get { return mFontSize; }
            // The value is stored without any range check, so zero or negative sizes are kept. The
            // notification fires even when the value is unchanged.
            set
            {
                mFontSize = value;
                // The string passed must match the property name exactly, or bindings to FontSize
                // will not see the change; the other setters follow the same rule.
                RaisePropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// Line numbers.
        /// </summary>
        [Description("Line numbers.")]
        public bool LineNumbers
        {
            get { return mLineNumbers; }
            set
            {
                mLineNumbers = value;
                RaisePropertyChanged("LineNumbers");
            }
        }

        /// <summary>
        /// Modified code indicator.
        /// </summary>
        [Description("Modified code indicator.")]
        public bool LineModifications
        {
            get { return mLineModifications; }
            set
            {
                mLineModifications = value;
                RaisePropertyChanged("LineModifications");
            }
        }

        /// <summary>
        /// Well known code constructs outlining.
        /// </summary>
        [Description("Well known code constructs outlining.")]
        public bool Outlining
        {
            get { return mOutlining; }
            set
            {
                mOutlining = value;
                RaisePropertyChanged("Outlining");
            }
        }

        /// <summary>
        /// Wrap long lines.
        /// </summary>
        [Description("Wrap long lines.")]
        public bool WordWrap
        {
            get { return mWordWrap; }
            set
            {
                mWordWrap = value;
                RaisePropertyChanged("WordWrap");
            }
        }

        /// <summary>
        /// Scrollbar modified code indicator.
        /// </summary>
        [Description("Scrollbar modified code indicator.")]
        public bool ScrollbarAnnotation
        {
            get { return mScrollbarAnnotation; }
            set
            {
                mScrollbarAnnotation = value;
                RaisePropertyChanged("ScrollbarAnnotation");
            }
        }
        #endregion
    }
}
