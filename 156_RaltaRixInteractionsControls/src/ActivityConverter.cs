/*
 * Type converter for the activity name property shown in the property grid. When the edited
 * instance is a BaseActivity whose UsesInteractionXml is true, it offers an exclusive drop-down of
 * the activity names defined in the interaction. Otherwise the property is edited as free text.
 */
using System.ComponentModel;

namespace RaltaRix.Interactions.Controls
{
    internal class ActivityConverter : StringConverter
    {
        #region Member Data   
        /// <summary>
        /// Shared fallback list containing the single entry "None", returned when the edited
        /// instance is not a BaseActivity.
        /// </summary>
        private static readonly TypeConverter.StandardValuesCollection mDefaultRelations =
            new TypeConverter.StandardValuesCollection(new string[] { "None" });        
        #endregion

        #region Member Functions       
        /// <summary>
        /// Returns whether this object supports a standard set of values that can be
        /// picked from a list.
        /// </summary>
        /// <param name="context">
        /// An ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <returns>
        /// true if the instance being edited is an activity whose
        /// UsesInteractionXml property is true.
        /// </returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Anything that is not a BaseActivity gets no drop-down.
            BaseActivity activity = context.Instance as BaseActivity;

            if (null == activity)
            {
                return false;
            }

            // The list is offered only when the activity uses interaction XML.
            return activity.UsesInteractionXml;
        }

        /// <summary>
        /// Returns whether the collection of standard values returned from 
        /// GetStandardValues is an exclusive list of possible values, using the PropertyGrid.
        /// </summary>
        /// <param name="context">
        /// An ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <returns>
        /// true if the instance being edited is an activity whose
        /// UsesInteractionXml property is true.
        /// </returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            BaseActivity activity = context.Instance as BaseActivity;

            if (null == activity)
            {
                return false;
            }

            // When offered, the list is exclusive, so values outside it cannot be typed in.
            return activity.UsesInteractionXml;
        }

        /// <summary>
        /// Returns a collection of standard values for the object. A collection of
        /// standard values for an Activity is all activities defined in the current
        /// interaction.
        /// </summary>
        /// <param name="context">
        /// An ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <returns>
        /// A collection that holds a standard set of valid values,
        /// or "None" if the instance being edited is not an activity.
        /// </returns>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            BaseActivity activity = context.Instance as BaseActivity;

            if (null == activity)
            {
                return ActivityConverter.mDefaultRelations;
            }

            // Names come from InteractionHelper, which receives the activity and its two alias
            // values.
            return new TypeConverter.StandardValuesCollection(
                InteractionHelper.GetActivityNames(activity,
                activity.GetActivitiesAlias(), activity.GetActivityAlias()));
        }
        #endregion      
    }
}
