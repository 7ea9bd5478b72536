/*
 * Event data carrying a non-null EditEnvironmentOverrideResult to handlers; a null result throws
 * at construction, and the private setter means only this class can replace it.
 */
using System;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services
{
    public class EditOverrideResultReceivedEventArgs : EventArgs
    {
        public EditOverrideResultReceivedEventArgs(EditEnvironmentOverrideResult editOverrideResult)
        {
            if (editOverrideResult == null)
            {
                throw new ArgumentNullException(nameof(editOverrideResult));
            }

            EditOverrideResult = editOverrideResult;
        }

        public EditEnvironmentOverrideResult EditOverrideResult { get; private set; }
    }
}
