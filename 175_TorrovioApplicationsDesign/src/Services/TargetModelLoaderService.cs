/*
 * Lists the live targets of a match control as TargetModel rows for the designer. Each row records
 * the target, the name of its attached control, whether the control's rules match it, and up to
 * the TargetPropertyN slots the model has. Those slots are filled from property values picked by
 * the TargetDescriptionAttribute list and formatted per attribute. A target that fails to process
 * is logged and skipped. A failure while enumerating keeps the rows built so far.
 */
using System.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Applications.Design.Models;
using Torrovio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(ITargetModelLoaderService), ServiceType.Design, SupportedContainers.Designer | SupportedContainers.Studio)]
public class TargetModelLoaderService : ITargetModelLoaderService
{
    /// <summary>
    /// Stands in for the Text of a control marked as inherently sensitive, so the real text is not
    /// shown.
    /// </summary>
    private const string SENSITIVE_TEXT = "<Sensitive>";

    private readonly ILogger mLogger;

    public TargetModelLoaderService(ILogger logger)
    {
        mLogger = logger;
    }

    public IEnumerable<TargetModel> GetTargetModels(IMatchControl matchControl, TargetDescriptionAttribute[] attributes, in ComponentIdentity controlId, out bool processingAborted)
    {
        processingAborted = false;
        if (matchControl == null)
        {
            throw new ArgumentNullException(nameof(matchControl));
        }

        // Targets come from the parent's target when it is a target provider; otherwise from the
        // control's own adapter.
        var parentAdapter = (matchControl as IControl).Parent?.Target as ITargetProvider;
        var adapter = parentAdapter ?? (matchControl as IControl).Adapter;
        var results = new List<TargetModel>();
        // With a null controlId the loop never runs and an empty list is returned; otherwise the
        // body runs once, because the step sets the id to null.
        for (var previousControlId = controlId;
             previousControlId != null;
             previousControlId = null)
        {
            results.Clear();

            var coll = adapter?.GetTargets(matchControl);
            // An adapter that is missing or returns no collection gives an empty list.
            if (coll == null) return results;

            try
            {
                // The collection is copied to a list before iteration, so it is walked over a
                // fixed snapshot.
                foreach (var t in coll.Cast<ITarget>().ToList())
                {
                    // When the ids differ, processing stops, the flag is raised and all rows
                    // gathered so far are dropped.
                    if (controlId != previousControlId)
                    {
                        processingAborted = true;
                        results.Clear();
                        break;
                    }
                    // Disposed targets and windows being destroyed are skipped without a row.
                    if (t == null || t.IsDisposed) continue;
                    if ((t as IWindow)?.IsDestroying == true) continue;

                    try
                    {
                        var text = t.Text;
                        var matched = matchControl.GetMatchResults(t, out _);

                        var model = new TargetModel
                        {
                            Target = t, // Do not make ToString().  The user wants the target.
                            AttachedTo = t.Control?.Name,
                            Matched = matched
                        };

                        // Values arrive in attribute order, and the i-th goes to
                        // TargetProperty(i+1); for three values, TargetProperty1 to
                        // TargetProperty3 are set. Slots the model lacks are skipped.
                        var targetProperties = GetTargetDescriptionValues(attributes, t);
                        for (var i = 0; i < targetProperties.Count; i++)
                        {
                            var property = typeof(TargetModel).GetProperty($"TargetProperty{i + 1}", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            if (property == null) continue;
                            property.SetValue(model, targetProperties[i]);
                        }

                        results.Add(model);
                    }
                    catch (Exception ex)
                    {
                        // An error on one target is logged at debug level and only drops that
                        // target's row.
                        mLogger.LogDebug<TargetModelLoaderService>(ApplicationsLoggerConsts.MATCHING, $"Error occurred while trying to match target. This error will be ignored; Target : {t}\r\n{ex}");
                    }
                }
            }
            catch (Exception ex)
            {
                // An error while enumerating is logged as a warning and the rows built before it
                // are kept.
                mLogger.LogWarning<TargetModelLoaderService>(ApplicationsLoggerConsts.MATCHING, $"Exception while iterating over targets: {ex}");
            }

        }

        return results;
    }

    /// <summary>
    /// An attribute naming a property the target's type doesn't have adds no value, so later values
    /// move up one slot. If the second of three attributes is unknown, the third value fills
    /// TargetProperty2.
    /// </summary>
    private List<string> GetTargetDescriptionValues(TargetDescriptionAttribute[] attributes, ITarget target)
    {
        var propertyCollection = new List<string>();
        foreach (var attr in attributes)
        {
            var propertyDescriptorCollection = TypeDescriptor.GetProperties(target.GetType());
            if (propertyDescriptorCollection[attr.PropertyName] == null) continue;
            
            // Check for inherently sensitive control
            if (target is ISensitiveControl isc && attr.PropertyName == "Text" && isc.InherentlySensitive)
            {
                // Only the Text property is masked; other properties of a sensitive control are
                // read normally.
                propertyCollection.Add(SENSITIVE_TEXT);
            }
            else
            {
                // A null property value is shown as an empty string.
                var value = propertyDescriptorCollection[attr.PropertyName].GetValue(target) ?? string.Empty;
                // Handle-sized values are narrowed to int in a checked context, so a value beyond
                // int range throws OverflowException, and the caller drops that target.
                if (value is nint intPtr)
                {
                    value = checked((int)intPtr);
                }

                // A non-blank format specifier is applied with string.Format, such as "{0:X}" on
                // 255 giving "FF"; otherwise ToString is used.
                if (attr.FormatSpecifier != null && attr.FormatSpecifier.Trim() != string.Empty)
                {
                    propertyCollection.Add(string.Format(attr.FormatSpecifier, value));
                }
                else
                {
                    propertyCollection.Add(value.ToString()!);
                }
            }
        }

        return propertyCollection;
    }

    /// <summary>
    /// The explicit interface member forwards to the public method with the same arguments.
    /// </summary>
    IEnumerable<TargetModel> ITargetModelLoaderService.GetTargetModels(IMatchControl matchControl, TargetDescriptionAttribute[] attributes, in ComponentIdentity controlId, out bool processingAborted)
    {
        return GetTargetModels(matchControl, attributes, in controlId, out processingAborted);
    }
}
