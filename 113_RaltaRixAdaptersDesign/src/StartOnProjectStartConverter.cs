/*
 * Boolean converter for the property grid that, while an Adapter is in design mode and its
 * StartMyDay option is anything other than None, shows a not-applicable message naming that option
 * instead of the value and hides the true/false drop-down. Both overrides share one check that
 * also hands back the adapter; in every other case the base BooleanConverter behaviour applies.
 */
using System;

using ComponentType = System.ComponentModel.ITypeDescriptorContext;

namespace RaltaRix.Adapters.Design
{
  /// <summary>
  /// Converter that disables the boolean
  /// </summary>
  public class StartOnProjectStartConverter : System.ComponentModel.BooleanConverter
  {
    
    #region Constants
    /// <summary>
    /// The {0} placeholder receives the adapter's StartMyDay value.
    /// </summary>
    private const string NOT_APPLICABLE_MESSAGE = 
      "N/A. StartMyDay is set to '{0}'";
    #endregion

    #region Methods
    /// <summary>
    /// Intercepts the strings that are displayed in the designer properties pane
    /// </summary>
    public override object ConvertTo(
      ComponentType context, 
      System.Globalization.CultureInfo culture, 
      object value, 
      Type destinationType)
    {

      Adapter descriptor;

      if (!DisableStartOnProjectStart(context, out descriptor))
      {
        return base.ConvertTo(context, culture, value, destinationType);
      }

      return string.Format(
        NOT_APPLICABLE_MESSAGE,
        descriptor.StartMyDay
        );

    }

    /// <summary>
    /// Removes the drop down list on the properties window
    /// </summary>
    public override bool GetStandardValuesSupported(ComponentType context)
    {
      Adapter ignore;
      // The base check only runs when the property is not disabled.
      return !DisableStartOnProjectStart(context, out ignore) && 
        base.GetStandardValuesSupported(context);
    }

    /// <summary>
    /// Each early exit returns false, leaving the base converter behaviour in place: no context, an
    /// instance that is not an Adapter, an adapter outside design mode, or StartMyDay equal to
    /// None.
    /// </summary>
    private bool DisableStartOnProjectStart(
      ComponentType context, 
      out Adapter adapter)
    {
      adapter = null;

      if (context == null)
        return false;

      adapter = context.Instance as Adapter;
      if (adapter == null)
        return false;

      if (!RaltaRix.Design.ComponentSite.InDesignMode(adapter))
        return false;

      if (adapter.StartMyDay == RaltaRix.ApplicationFramework.StartMyDay.StartOptions.None)
        return false;

      return true;
    }
    #endregion
  }
}
