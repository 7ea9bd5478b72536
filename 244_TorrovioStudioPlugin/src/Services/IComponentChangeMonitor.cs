/*
 * Contract for an object that starts and stops watching a given IComponentChangeService.
 */
using System.ComponentModel.Design;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.Services;

public interface IComponentChangeMonitor
{
   void StartMonitoring(IComponentChangeService changeService);

    void StopMonitoring(IComponentChangeService changeService);
}
