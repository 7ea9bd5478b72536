/*
 * Date time picker target that reads and writes its value as a DateTime and raises ValueChanged.
 */
using System;

namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Date Time Picker")]
    public interface IDateTimePickerTarget : IControlTarget
    {
        DateTime ValueAsDateTime { get; set; }
        event EventHandler ValueChanged;
    }
}
