using System;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Siebel;
using RaltaRix.Adapters.Siebel.MatchRules;
using RaltaRix.Adapters.Siebel.SiebelCommon;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.MatchRules;
using RaltaRix.Virtual.Interfaces;
using Xunit;

namespace Torrovio.Tests
{
    public class SiebelTests
    {
        private static IWindowsModule Module(string name)
        {
            var module = new Mock<IWindowsModule>();
            module.Setup(m => m.Name).Returns(name);
            return module.Object;
        }

        [Fact]
        public void SiebelFactoryIsCreatedFromItsRegistrationAndTakesTheHighInteractivityClientsOnly()
        {
            var data = new TargetFactoryConfigurationData(typeof(SiebelCommonFactory));
            Assert.Equal("Siebel 7.7, 7.8, 8.0 Factory", data.Description);
            Assert.IsType<SiebelCommonFactory>(Activator.CreateInstance(Type.GetType(data.Type, true)));

            var rule = new ModuleNameMatchRule { Control = new Mock<IMatchControl>().Object };
            rule.Initialize(null, Module("siebelax_hi_client_enu.dll"), data);
            Assert.True(rule.IsMatch(Module("siebelax_hi_client_enu.dll")));
            Assert.True(rule.IsMatch(Module("SIEBELAX_HI_CLIENT_DEU.DLL")));
            Assert.False(rule.IsMatch(Module("siebelax_lo_client.dll")));
            Assert.False(rule.IsMatch(Module("iexplore.exe")));
        }

        // An Open UI field whose translator (in the Siebel client, absent here) is played by the test.
        private class Field : SiebelOpenUIControlTarget
        {
            public Field(string applet, string name)
            {
                var translator = new Mock<IVirtualSiebelControl>();
                translator.Setup(t => t.GetAppletName(ref It.Ref<ObjectUri>.IsAny)).Returns(applet);
                translator.Setup(t => t.GetControlName(ref It.Ref<ObjectUri>.IsAny)).Returns(name);
                mVirtualInterface = translator.Object;
            }
        }

        [Fact]
        public void ControlRulesTakeTheFieldTheyWereMadeForAndItsTwinsOnly()
        {
            var control = new Mock<IMatchControl>().Object;
            var name = new SiebelControlNameMatchRule { Control = control };
            var applet = new SiebelOpenUIControlAppletMatchRule { Control = control };
            var accountName = new Field("Account Form Applet", "Name");
            name.Initialize(null, accountName);
            applet.Initialize(null, accountName);

            var sameInList = new Field("ACCOUNT FORM APPLET", "NAME");
            var site = new Field("Account Form Applet", "Site");
            var contactName = new Field("Contact Form Applet", "Name");
            Assert.True(name.IsMatch(sameInList) && applet.IsMatch(sameInList));
            Assert.True(applet.IsMatch(site));
            Assert.False(name.IsMatch(site));
            Assert.True(name.IsMatch(contactName));
            Assert.False(applet.IsMatch(contactName));
            Assert.False(name.IsMatch(new Mock<ITarget>().Object));
        }

        // The Open UI helper asks the page's script for the current view and takes the browser's target of the view
        // object the page reports; a page without Open UI (its script throws) gives no view.
        [Fact]
        public void CurrentViewIsTheBrowsersTargetOfTheViewThePageReports()
        {
            var view = new object();
            var viewTarget = new global::RaltaRix.Adapters.Web.SiebelOpenUI.Targets.SiebelOpenUIViewTarget();
            var browser = new Mock<global::RaltaRix.Adapters.Web.WebBase.Targets.VirtualBrowserTarget>();
            browser.Setup(b => b.GetVirtualTargetForVirtualInterface(view, false)).Returns(viewTarget);
            var native = new Mock<global::RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlDocument>();
            native.Setup(d => d.InvokeScript(ref It.Ref<ObjectUri>.IsAny, "raltarix_getOpenUIView", It.IsAny<object[]>())).Returns(view);
            var page = new global::RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlDocumentTarget();
            page.Initialize(new global::Torrovio.Remoting.IpcUri(1, 2, 3), new object[] { native.Object }, browser.Object);
            var site = new Mock<System.ComponentModel.ISite>();
            site.Setup(x => x.GetService(typeof(IWindowsAdapter))).Returns(new Mock<IWindowsAdapter>().Object);
            page.Site = site.Object;

            Assert.Same(viewTarget, global::RaltaRix.Adapters.Web.SiebelOpenUI.SiebelOpenUIHelper.GetTargetForCurrentView(page));

            native.Setup(d => d.InvokeScript(ref It.Ref<ObjectUri>.IsAny, "raltarix_getOpenUIView", It.IsAny<object[]>()))
                  .Throws(new InvalidOperationException("raltarix_getOpenUIView is not defined"));
            Assert.Null(global::RaltaRix.Adapters.Web.SiebelOpenUI.SiebelOpenUIHelper.GetTargetForCurrentView(page));
        }

        // A nav item of the view, told by its translator that the page is about to navigate to it.
        private sealed class NavItem : global::RaltaRix.Adapters.Web.SiebelOpenUI.Controls.SiebelNavItem
        {
            public bool PageNavigates(string data) => OnNavigating(data, data);
        }

        // A Navigating handler that sets Cancel stops the navigation: the page is told so and Navigated does not follow.
        [Fact]
        public void NavigationCancelledByANavigatingHandlerIsStopped()
        {
            var item = new NavItem { Data = "Accounts" };
            bool cancel = false;
            var navigated = new System.Threading.ManualResetEventSlim();
            item.Navigating += (sender, e) => e.Cancel = cancel;
            item.Navigated += (sender, e) => navigated.Set();

            Assert.False(item.PageNavigates("Accounts"));
            Assert.True(navigated.Wait(5000));

            navigated.Reset();
            cancel = true;
            Assert.True(item.PageNavigates("Accounts"));
            Assert.False(navigated.Wait(500));
        }

        [Fact]
        public void DateFormatsConvertBetweenSiebelAndDotNetBothWays()
        {
            Assert.Equal("MM/DD/YYYY hh:mm:ss p", SiebelDateHandler.GetSiebelFormat("MM/dd/yyyy hh:mm:ss tt"));
            Assert.Equal("dd.MM.yyyy HH:mm", SiebelDateHandler.GetDateTimeFormat(SiebelDateHandler.GetSiebelFormat("dd.MM.yyyy HH:mm")));
        }

        // A date picker on a Siebel field, whose element (in the Siebel client, absent here) keeps what is written to it.
        private class Picker : SiebelDateTimePicker
        {
            public ITarget Field;
            public override ITarget Target => Field;
        }

        [Fact]
        public void DatePickerReadsBackInItsFieldsDayFirstFormatTheDateItSet()
        {
            var element = new Mock<global::RaltaRix.Adapters.Web.HtmlElement>();
            var field = element.As<ISiebelControlElement>();
            field.SetupProperty(f => f.Format);
            field.SetupProperty(f => f.Value);
            var picker = new Picker { Field = element.Object };
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                picker.SetDate(new DateTime(2026, 3, 4), "dd/MM/yyyy");
                Assert.Equal("04/03/2026", picker.Text);

                Assert.True(picker.GetDate(out DateTime date));
                Assert.Equal(new DateTime(2026, 3, 4), date);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
