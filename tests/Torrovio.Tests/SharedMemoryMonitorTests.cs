using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharedMemoryMonitor;
using Torrovio.Interop;
using Xunit;

namespace Torrovio.Tests
{
    public class SharedMemoryMonitorTests
    {
        private static IntPtr Allocate(uint size)
        {
            IntPtr handle;
            SharedMemoryInterop.AllocateSharedMemory(out handle, size, 0, 0, "test");
            return handle;
        }

        private static bool Listed(MainForm form, IntPtr handle) =>
            form.PageList.Items.Cast<ListViewItem>().Any(i => i.Text == handle.ToInt64().ToString());

        private static int Alerts(MainForm form) => form.OwnedForms.OfType<LeakAlertForm>().Count();


        [Fact]
        public void PageHeldShorterThanTheTimeoutRaisesNoAlert()
        {
            var handle = Allocate(8);
            try
            {
                using (var form = new MainForm())
                {
                    form.LeakAlertTimeout.Value = 3600;
                    form.RefreshDisplay();
                    form.RefreshDisplay();
                    Assert.True(Listed(form, handle));
                    Assert.Equal(0, Alerts(form));
                }
            }
            finally
            {
                SharedMemoryInterop.FreeSharedMemory(handle);
            }
        }

        [Fact]
        public void UncheckingContinueAlertsInTheAlertStopsFurtherAlerts()
        {
            var first = Allocate(8);
            IntPtr second = IntPtr.Zero;
            try
            {
                using (var form = new MainForm())
                {
                    form.LeakAlertTimeout.Value = 0;
                    System.Threading.Thread.Sleep(20);
                    form.RefreshDisplay();
                    System.Threading.Thread.Sleep(20);
                    form.RefreshDisplay();
                    var alert = form.OwnedForms.OfType<LeakAlertForm>().First();
                    var alerts = Alerts(form);
                    var box = (CheckBox)typeof(LeakAlertForm).GetField("cbContinueAlerts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(alert);
                    box.Checked = false;
                    Assert.False(form.ContinueAlerts.Checked);

                    second = Allocate(8);
                    form.RefreshDisplay();
                    System.Threading.Thread.Sleep(20);
                    form.RefreshDisplay();
                    Assert.True(Listed(form, second));
                    Assert.Equal(alerts, Alerts(form));
                }
            }
            finally
            {
                SharedMemoryInterop.FreeSharedMemory(first);
                SharedMemoryInterop.FreeSharedMemory(second);
            }
        }
    }
}
