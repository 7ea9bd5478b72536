namespace SessionLib
{
    using System;
    using System.Threading;

    internal sealed partial class _DSessionEvents_EventProvider
    {
        /// <summary>
        /// Unadvises every sink helper still advised on the connection point and releases the point.
        /// Dispose calls it; the finalizer calls it when Dispose was never called.
        /// </summary>
        private void Cleanup()
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (_DSessionEvents_SinkHelper helper in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    m_aEventSinkHelpers.Clear();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        ~_DSessionEvents_EventProvider()
        {
            Cleanup();
        }
    }
}
