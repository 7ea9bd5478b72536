/*
 * Delegate type for handlers that receive a sender and VisibilityChangedEventArgs.
 */
using System;

namespace Torrovio.Design.Services
{
    public delegate void VisibilityChangedEventHandler(Object sender, VisibilityChangedEventArgs e); 
}
