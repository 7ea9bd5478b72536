using System.ComponentModel;
using System.ComponentModel.Design;
using Torrovio.RaltaRix.Services;
using Moq;
using RaltaRix.Adapters.Siebel;
using RaltaRix.Adapters.Siebel.Design;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Virtual;
using Xunit;

namespace Torrovio.Tests
{
    public class FormsResourcesTests
    {
        // An Open UI navigation bar whose translator (in the Siebel client, absent here) is played by the test.
        private sealed class NavBar : SiebelOpenUINavTarget
        {
            public NavBar()
            {
                mVirtualInterface = Mock.Of<IVirtualSiebelNavElement>();
                mContainer = Mock.Of<IVirtualControlContainer>();
            }

            public override IWindowsProcess Process => Mock.Of<IWindowsProcess>(p => p.Pid == 4312);
        }

        private static SiebelNavControl ReadyNavControl()
        {
            var site = new Mock<ISite>();
            site.Setup(s => s.GetService(typeof(IDesignerHost))).Returns(Mock.Of<IDesignerHost>());
            site.Setup(s => s.GetService(typeof(INamingService))).Returns(Mock.Of<INamingService>());
            site.Setup(s => s.GetService(typeof(IComponentChangeService))).Returns(Mock.Of<IComponentChangeService>());
            var control = new SiebelNavControl { Site = site.Object, TagName = "div" };
            control.Initialize(new NavBar());
            return control;
        }

        [Fact]
        public void AddNavItemOpensTheNavigationItemsWindowWithItsInstructionsAndTheControlsDisposalClosesIt()
        {
            var control = ReadyNavControl();

            AddNavigationItemsForm.InitializeForm(control);

            var form = System.Windows.Forms.Application.OpenForms.OfType<AddNavigationItemsForm>().Single();
            Assert.StartsWith("Navigate", form.Controls.Find("lblInstructions", false).Single().Text);
            control.Dispose();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AddNavItemThatFailsToStartLeavesTheNextAddNavItemFreeToOpenTheWindow()
        {
            var partial = new Mock<ISite>();
            partial.Setup(s => s.GetService(typeof(IDesignerHost))).Returns(Mock.Of<IDesignerHost>());
            var unready = new SiebelNavControl { Site = partial.Object, TagName = "div" };
            unready.Initialize(new NavBar());

            Assert.Throws<global::RaltaRix.ServiceNotAvailableException>(() => AddNavigationItemsForm.InitializeForm(unready));

            var control = ReadyNavControl();

            AddNavigationItemsForm.InitializeForm(control);

            var form = System.Windows.Forms.Application.OpenForms.OfType<AddNavigationItemsForm>().Single();
            control.Dispose();
            Assert.True(form.IsDisposed);
        }
    }
}
