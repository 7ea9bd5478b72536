/*
 * Delegate type for handlers that receive a sender and TestCompletionEventArgs.
 */
using System;

namespace Torrovio.Design.Services
{
    public delegate void TestCompletionHandler(Object sender, TestCompletionEventArgs e);
}
