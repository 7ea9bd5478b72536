/*
 * Wraps the framework stopwatch as a component so a designer can site it; Dispose only raises
 * Disposed and leaves the timer running or stopped as it was.
 */
using System;
using System.ComponentModel;
using RaltaRix.TypeManagement;

namespace Torrovio.Controls
{
     public class Stopwatch : System.Diagnostics.Stopwatch, IComponent
    {
        [MemberVisibility(MemberVisibilityLevel.Framework)]
        public ISite Site
        {
            get; set;
        }

        [MemberVisibility(MemberVisibilityLevel.Framework)]
        public event EventHandler Disposed;

        [MemberVisibility(MemberVisibilityLevel.Framework)]
        public void Dispose()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
