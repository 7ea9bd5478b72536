/*
 * Delegate type for handlers that receive a sender and ObjectExplorerEventArgs.
 */
using System;

namespace Torrovio.Design.Services
{
    public delegate void ObjectExplorerEventHandler(Object sender, ObjectExplorerEventArgs e); 
}
