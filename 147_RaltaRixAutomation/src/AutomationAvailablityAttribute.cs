/*
 * Defines an attribute that carries a single AutomationAvailability value, fixed by its
 * constructor and read back through the Availability property.
 */
using System;

namespace RaltaRix.Automation
{
    public class AutomationAvailablityAttribute : Attribute
    {
        public AutomationAvailablityAttribute(AutomationAvailability automationAvailability)
        {
            mAvailability = automationAvailability;
        }
        public AutomationAvailability Availability
        {
            get { return mAvailability; }
        }
        private AutomationAvailability mAvailability;
    }
}
