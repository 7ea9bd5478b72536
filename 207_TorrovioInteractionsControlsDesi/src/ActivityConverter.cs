/*
 * Supplies the design-time value list for a string property of a BaseActivity, with each override
 * first casting the context instance to BaseActivity. Whether a list is offered, and whether the
 * value must come from it, both follow the activity's UsesInteractionXml flag. The list itself
 * holds activity names looked up through InteractionHelper.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Interactions;
using RaltaRix.Interactions.Controls;

namespace Torrovio.Interactions.Controls.Design
{
    [ExcludeFromCodeCoverage]
    class ActivityConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            BaseActivity ActivityObject = context.Instance as BaseActivity;
            if (ActivityObject == null)
                return false;
            // Supported and exclusive share this flag, so free text is accepted only while no list
            // is offered.
            return ActivityObject.UsesInteractionXml;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            BaseActivity ActivityObject = context.Instance as BaseActivity;
            if (ActivityObject == null)
                return false;
            return ActivityObject.UsesInteractionXml;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            BaseActivity ActivityObject = context.Instance as BaseActivity;
            if (ActivityObject == null)
                return new TypeConverter.StandardValuesCollection(mDefaultRelations);

            // Both aliases come from the activity itself and are passed unchanged to
            // InteractionHelper.GetActivityNames, which builds the names shown.
            return new TypeConverter.StandardValuesCollection(InteractionHelper.GetActivityNames(ActivityObject, ActivityObject.GetActivitiesAlias(), ActivityObject.GetActivityAlias()));
           
        }
        /// <summary>
        /// Shared fallback list with the single entry "None", built once and returned when the
        /// instance is not a BaseActivity.
        /// </summary>
        private static readonly TypeConverter.StandardValuesCollection mDefaultRelations = new TypeConverter.StandardValuesCollection(new string[] { "None" });
    }
}
