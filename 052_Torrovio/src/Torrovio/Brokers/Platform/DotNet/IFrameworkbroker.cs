/*
 * Declares what each per-framework broker exposes: its name and configured translators,
 * recognising its windows, untracking controls, top-level hwnd lookup by object id, and
 * registering hosted controls under a parent IpcUri.
 */
using System;
using Torrovio.Remoting;
using RaltaRix.Translators;

namespace Torrovio.Brokers.Platform.DotNet
{
  public interface IFrameworkBroker : IFrameworkEvents
  {
    string Name { get; }

    DotNetTranslator[] ConfiguredTranslators { get; }

    bool IsFrameworkWindow(IntPtr hwnd, string className);

    bool UntrackControl(object o);

    IntPtr GetTopLevelHwndForObject(UInt64 objectId);


    bool AddHostedControls(object host, IpcUri parentUri, IntPtr hwnd);

    void RemoveHostedControls(object host);
  }
}
