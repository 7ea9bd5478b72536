/*
 * Keeps a TestFailed host's "Failed" header fitting in step with its known-issue state: each time
 * that state changes, the fitting takes the host's display name and the header fitting list is
 * refreshed.
 */
using RaltaRix.Automation;
using RaltaRix.Automation.Design.ConnectionBlocks;
using System;
using System.ComponentModel;

namespace RaltaRix.UnitTesting.Design
{
    public class TestFailedBlock : ConnectionBlock
    {
        private TestFailed mTestFailed = null;

        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(connectableHost, serviceProvider, initialCreate);
            // The cast throws if the host is not a TestFailed.
            mTestFailed = (TestFailed)ConnectableHost;
            mTestFailed.KnownIssueChanged += new EventHandler(mTestFailed_KnownIssueChanged);
        }

        private void mTestFailed_KnownIssueChanged(object sender, EventArgs e)
        {
            BaseFitting testFailedFitting = ConnectableHost.HeaderFittings.GetFitting("Failed");
            // Without a "Failed" fitting, neither the rename nor the list refresh happens.
            if (testFailedFitting is null)
            {
                return;
            }
            testFailedFitting.DisplayName = ConnectableHost.DisplayName;
            IFittingProvider fittingProvider = ConnectableHost;
            UpdateFittingList(fittingProvider.HeaderFittings);
        }
    }
}
