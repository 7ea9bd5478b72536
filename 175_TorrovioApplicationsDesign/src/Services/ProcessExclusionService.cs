/*
 * Adds a process to a Windows exclusion list and reports whether a process can still be excluded.
 * ExcludeProcess takes the list from the request's component, which must be a WindowsTargetFactory
 * or a WindowsAdapterBase. It raises a component change notification through the adapter's site,
 * then excludes the process by name or by command line. A request without a process or component,
 * or with a component of another type, changes nothing.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{

    /// <inheritdoc cref="IProcessExclusionService"/>
    [Service(typeof(IProcessExclusionService))]
    public class ProcessExclusionService : IProcessExclusionService
    {
        public void ExcludeProcess(ProcessExclusionRequest request, IWindowsAdapter adapter)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }

            if (request.Process == null || request.Component == null)
            {
                return;
            }

            ExcludedProcessList excluded = null;

            // The change service comes from the adapter argument's site, not the component's.
            // Without a site no notification is raised, but the exclusion still happens.
            IComponentChangeService changeService =
                ((IComponent) adapter).Site?.GetService(typeof(IComponentChangeService)) as
                    IComponentChangeService;

            if (request.Component is WindowsTargetFactory target)
            {
                excluded = target.ExcludedProcesses;
                // The notification carries no member or values, so listeners only learn that the
                // component changed, and it is raised before the list is modified.
                changeService?.OnComponentChanged(target, null, null, null);
            }
            else if (request.Component is global::RaltaRix.Adapters.Windows.WindowsAdapterBase windowsAdapter)
            {
                excluded = windowsAdapter.ExcludedProcesses;
                changeService?.OnComponentChanged(windowsAdapter, null, null, null);
            }
            
            if(excluded == null)
            {
                return;
            }
            
            switch (request.Mode)
            {
                case ExcludeProcessMode.Name:
                    excluded.ExcludeProcessByName(request.Process);
                    break;
                // Every mode other than Name falls through to exclusion by command line.
                default:
                    excluded.ExcludeProcessByCommandLine(request.Process);
                    break;
            }
            
        }

        public bool CanExcludeProcess(ProcessExclusionRequest request, IWindowsAdapter windowsAdapter)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            
            if (windowsAdapter == null)
            {
                throw new ArgumentNullException(nameof(windowsAdapter));
            }

            if (request.Process == null)
            {
                return false;
            }
            
            // Only a null process, or a process the adapter already excludes, gives false.
            return !windowsAdapter.ExcludesProcess(request.Process);
        }
    }


}
