/*
 * Builds a new Style in XAML that inherits BasedOn and adds the setters and triggers of MergeStyle
 * together with its own BasedOn chain. ProvideValue returns null without BasedOn, returns BasedOn
 * itself when MergeStyle is missing, and otherwise returns a freshly created derived style.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Torrovio.Core.UI.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class MergeStylesExtension : DynamicResourceExtension
    {
        public Style BasedOn { get; set; }

        public Style MergeStyle { get; set; }

        /// <summary>
        /// The base is given an empty resource key, and ProvideValue is overridden, so no dynamic
        /// resource lookup takes place.
        /// </summary>
        public MergeStylesExtension() : base(string.Empty) { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (BasedOn == null)
            {
                return null;
            }

            if (MergeStyle == null)
            {
                return BasedOn;
            }

            // The new style takes BasedOn's TargetType, so MergeStyle's setters must apply to that
            // type.
            var result = new Style(BasedOn.TargetType, BasedOn);
                                  
            MergeWithStyle(result, MergeStyle);

            return result;
        }

        private void MergeWithStyle(Style style, Style mergeStyle)
        {
            // The ancestors of MergeStyle are copied before its own setters and triggers, so the
            // chain is added from root to leaf.
            if (mergeStyle.BasedOn != null)
            {
                MergeWithStyle(style, mergeStyle.BasedOn);
            }
            
            foreach (var setter in mergeStyle.Setters)
            {
                style.Setters.Add(setter);
            }

            foreach (var trigger in mergeStyle.Triggers)
            {
                style.Triggers.Add(trigger);
            }
        }
    }
}
