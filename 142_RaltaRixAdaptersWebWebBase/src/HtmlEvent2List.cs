/*
 * A list of HtmlEvent2 values that the designer can edit as a property, with a type converter and
 * an editor attached. It converts between lists and comma-separated text in two forms.
 * ToFormattedString writes field names that CreateFromString reads back, while ToString and
 * GetCustomTooltip use the enum descriptions for display. GetDefault supplies the default text for
 * the events-before and events-after properties, and GetTypeToEventsDictionary gives those
 * defaults to every concrete IHtmlEvent2 class.
 */
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Automation;
using RaltaRix.Utils.Extensions;
using EnumExtension = RaltaRix.Utils.Extensions.EnumExtension;
using StringExtension = RaltaRix.Utils.Extensions.StringExtension;

namespace RaltaRix.Adapters.Web.WebBase;

/// <summary>
/// A generic type of list of HtmlEvent2
/// </summary>
[TypeConverter(typeof(HtmlEvent2ListConverter))]
[Editor("RaltaRix.Adapters.Web.WebBase.Design.HtmlEvent2ListEditor, RaltaRix.Adapters.Web.WebBase.Design",
              typeof(UITypeEditor))]
public class HtmlEvent2List : List<HtmlEvent2>, ICustomDesignValue, ICustomTooltipProvider
{
    /// <summary>
    /// Property names; GetDefault compares them exactly and GetCustomDisplayValue ignoring case.
    /// </summary>
    public const string EVENTS_BEFORE = "eventsBefore";
    public const string EVENTS_AFTER = "eventsAfter";

    /// <summary>
    /// A friendly name to use within the designer for the 'eventsBefore' property.
    /// </summary>
    public const string EVENTS_BEFORE_DISPLAY_NAME = "events before";

    /// <summary>
    /// A friendly name to use within the designer for the 'eventsAfter' property.
    /// </summary>
    public const string EVENTS_AFTER_DISPLAY_NAME = "events after";

    /// <summary>
    /// Creates an HtmlEvent2List from a comma-separated string of event names.
    /// </summary>
    /// <returns>The HtmlEvent2List holding each event that could be parsed.</returns>
    public static HtmlEvent2List CreateFromString(string eventList)
    {
        // A null or empty input yields an empty list, never null.
        HtmlEvent2List eventListValue = new HtmlEvent2List();

        // Assure value exists
        if (!string.IsNullOrEmpty(eventList))
        {
            string[] events = eventList.Split(',');
            
            // Each piece is tried first as written, then without its first two characters, so
            // "onfocus" becomes "focus". The length check keeps Substring from throwing on a
            // one-character piece. A piece that fails both attempts is dropped without error.
            foreach (string eventValue in events)
            {
                // If straight parse work fine...
                if (Enum.TryParse(eventValue, out HtmlEvent2 parsedResult))
                {
                    eventListValue.Add((HtmlEvent2)parsedResult);
                }
                // Otherwise, try to chop off "on"...
                else if (eventValue.Length >= 2 && Enum.TryParse(eventValue.Substring(2), out parsedResult))
                {
                    eventListValue.Add((HtmlEvent2)parsedResult);
                }
            }
        }

        return eventListValue;
    }

    /// <summary>
    /// Creates and returns a default string for EventsBefore or EventsAfter for populating the HtmlEventPolicy.
    /// </summary>
    /// <param name="propertyName">The property name for which we are retrieving a default string</param>
    /// <returns>The default string for the specified property name</returns>
    public static string GetDefault(string propertyName)
    {
        // The lists are rebuilt on each call. They are returned through ToString, so the text
        // holds each event's description rather than its field name.
        HtmlEvent2List eventsBefore = new HtmlEvent2List { HtmlEvent2.focus, HtmlEvent2.focusin };

        HtmlEvent2List eventsAfter = new HtmlEvent2List
        {
            HtmlEvent2.input,
            HtmlEvent2.change,
            HtmlEvent2.keyup,
            HtmlEvent2.blur,
            HtmlEvent2.focusout
        };

        if (propertyName == EVENTS_BEFORE)
        {
            return eventsBefore.ToString();
        }

        if (propertyName == EVENTS_AFTER)
        {
            return eventsAfter.ToString();
        }

        // Any other property name, compared with case, returns null.
        return default;
    }

    /// <summary>
    /// Provides a dictionary of types keyed against an array of events to be intercepted before and after the fact
    /// </summary>
    /// <returns>A Dictionary of IHtmlEvent2 types keyed against an array of events to be intercepted before and after the fact.</returns>
    public static Dictionary<Type, string[]> GetTypeToEventsDictionary()
    {
        // Each entry's array holds the events-before text at index 0 and the events-after text at
        // index 1.
        Dictionary<Type, string[]> dictionary = new Dictionary<Type, string[]>();
        Type htmlEvent2Type = typeof(IHtmlEvent2);
        // Scans only the assembly that defines IHtmlEvent2, keeping the non-abstract classes that
        // implement it.
        List<Type> types = htmlEvent2Type.Assembly.GetTypes().Where(type => type.IsClass
                                                                            && htmlEvent2Type.IsAssignableFrom(type)
                                                                            && !type.IsAbstract)
                                                 .ToList();

        foreach (Type type in types)
        {
            // All IHtmlEvent2 types use the same default events.
            dictionary.Add(type, new string[] { GetDefault(EVENTS_BEFORE), GetDefault(EVENTS_AFTER) });
        }

        return dictionary;
    }

    /// <summary>
    /// Converts the elements in a list to a delimted string. HtmlEvent2List.CreateFromString can be called on the
    /// returned value to reconstruct HtmlEvent2 objects from a string.
    /// </summary>
    /// <returns>
    /// A comma-separated list of the event names.
    /// </returns>
    public string ToFormattedString()
    {
        // Uses the raw enum names, the form that CreateFromString parses on its first attempt.
        return string.Join(",", this.ToStringArray2());
    }

    /// <summary>
    /// Converts the elements in a list to a comma-separated string of their descriptions.
    /// </summary>
    /// <returns>
    /// A comma-separated list of the event descriptions.
    /// </returns>
    public override string ToString()
    {
        return string.Join(",", this.ToStringArray());
    }

    /// <summary>
    /// The field-name text of each entry, in list order.
    /// </summary>
    private string[] ToStringArray2()
    {
        string[] eventNames = new string[this.Count];

        for (int index = 0; index < this.Count; index++)
        {
            eventNames[index] = this[index].ToString();
        }

        return eventNames;
    }

    /// <summary>
    /// The description text of each entry, taken from EnumExtension.GetEnumDescription, in list
    /// order.
    /// </summary>
    private string[] ToStringArray()
    {
        string[] eventNames = new string[this.Count];

        for (int index = 0; index < this.Count; index++)
        {
            eventNames[index] = EnumExtension.GetEnumDescription(this[index]);
        }

        return eventNames;
    }

    /// <summary>
    /// Produces a custom formatted display value based upon some display-related value included within the class.
    ///  Note: this method should return a value fit for both the Value property as well as for it's tooltip, if one is defined.
    /// </summary>
    /// <returns>The display value.</returns>
    public string GetCustomDisplayValue(string aliasName)
    {
        // Example: three events with the alias "EventsBefore" give "3 events before". Any alias
        // that does not match EVENTS_BEFORE gets the events-after wording.
        return $"{this.Count} {(StringExtension.EqualsIgnoreCase(aliasName, EVENTS_BEFORE) ? EVENTS_BEFORE_DISPLAY_NAME : EVENTS_AFTER_DISPLAY_NAME)}";
    }

    /// <summary>
    /// Produces a custom formatted tooltip value based upon some display-related data included with the class.
    /// </summary>
    public string GetCustomTooltip()
    {
        // Uses the same descriptions as ToString, one per line for the tooltip; an empty list
        // gives an empty string.
        string[] eventNames = new string[this.Count];

        for (int index = 0; index < this.Count; index++)
        {
            eventNames[index] = EnumExtension.GetEnumDescription(this[index]);
        }

        return string.Join(Environment.NewLine, eventNames);
    }
}
