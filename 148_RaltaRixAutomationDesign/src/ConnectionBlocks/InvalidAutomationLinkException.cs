using System;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Thrown when a saved link of an automation cannot be read (a part id, an end or its port is missing).
    /// </summary>
    [Serializable]
    public class InvalidAutomationLinkException : Exception
    {
        public InvalidAutomationLinkException(string message) : base(message) { }
    }
}
