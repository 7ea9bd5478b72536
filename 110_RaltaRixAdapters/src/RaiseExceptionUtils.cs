/*
 * Reports an adapter exception. Depending on configuration, it either hands the exception to a
 * raising delegate or only traces it. In both cases the exception is published to diagnostics, and
 * any failure in reporting is swallowed.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System;

namespace RaltaRix.Adapters
{
    public static class RaiseExceptionUtils
    {
        public static void RaiseException(IAdapter adapter, Exception ex, RaiseExceptionInternalDelegate raiseExceptionDelegate)
        {
            try
            {
                if (SuppressAdapterExceptions(adapter))
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, adapter, null, "SuppressAdapterExceptions is enabled.  Suppressing the following exception:");
                }
                else
                {
                    // The delegate is queued through BeginInvoke on SafeInvokeHelper.InvokeControl
                    // and not called directly.
                    SafeInvokeHelper.InvokeControl.BeginInvoke(raiseExceptionDelegate, ex);
                }

                Diagnostic.PublishException(ex);
            }
            catch
            {
            }
        }

        private static bool SuppressAdapterExceptions(IAdapter adapter) 
        {
            // At design time the flag comes from the per-user configuration model. At run time it
            // comes from the runtime configuration service.
            if (adapter.DesignTime)
            {
                var service = adapter.Site.GetService<Torrovio.Shared.IConfigurationService>(true);
                service.Load<NotificationConfigModel>(NotificationConfigModel.NOTIFICATION_CONFIG, out var model);
                return model.SuppressAdapterExceptions;
            }

            var runtimeService = adapter.Site.GetService<Torrovio.RaltaRix.Configuration.IRuntimeConfigService>(true);
            return runtimeService.GetRuntimeConfigModel().Notification.SuppressAdapterExceptions;

        }

        public delegate void RaiseExceptionInternalDelegate(Exception ex);
    }
}
