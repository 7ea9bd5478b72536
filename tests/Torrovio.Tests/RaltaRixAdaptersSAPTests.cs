using System;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.SAP;
using RaltaRix.Adapters.SAP.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersSAPTests
    {
        [Fact]
        public void SapFactoryIsFoundInTheFactoryCacheByTheSapGuiModuleAndCreatedFromItsType()
        {
            // What the cache generator keeps of the factory's attribute, written as the cache file holds it.
            var data = new TargetFactoryConfigurationData(typeof(SapTargetFactory));
            Assert.Equal("SAPfront.dll", data.Module);
            Assert.Contains("RaltaRix.Translators.SAP.x64.dll", data.DeployedFiles);
            File.WriteAllText(TargetFactoryConfigurationCache.CachePath,
                "<Cache version='1.0'><Factories>" +
                $"<Factory file='{data.File}' type='{data.Type}' description='{data.Description}' module='{data.Module}' moduleMatchMode='{data.ModuleMatchMode}' allowManualAssociation='False' invokeAfterAll='False' />" +
                "<Factory file='b.dll' type='B.Calc,b' description='Calc' module='calc.exe' moduleMatchMode='Simple' allowManualAssociation='False' invokeAfterAll='False' />" +
                "</Factories><Translators /></Cache>");
            try
            {
                Assert.True(TargetFactoryConfigurationCache.Initialize(null, null));
                Assert.Empty(TargetFactoryConfigurationCache.SearchFactories("saplogon.exe", null));
                var found = TargetFactoryConfigurationCache.SearchFactories("sapfront.dll", new Version(7, 70)).Single();
                Assert.Equal("SAP Target Factory", found.Description);

                object factory = Activator.CreateInstance(Type.GetType(found.Type, true));
                Assert.IsType<SapTargetFactory>(factory);
                Assert.IsAssignableFrom<ITargetFactory>(factory);
                Assert.IsAssignableFrom<IWindowCloser>(factory);
            }
            finally
            {
                File.Delete(TargetFactoryConfigurationCache.CachePath);
            }
        }

        [Fact]
        public void SapComboBoxSelectsTheFirstItemItsWildcardMatchesAndTakesNoOtherKindOfTarget()
        {
            Assert.Throws<NotSupportedException>(() => new SapComboBox().Initialize(new Mock<IButtonTarget>().Object));
            Assert.Throws<NotSupportedException>(() => new SapButton().Initialize(new Mock<ILabelTarget>().Object));

            var target = new Mock<IComboBoxTarget>();
            target.Setup(t => t.GetItems(false)).Returns(new[] { "Vendor 100", "Vendor 200", "Customer 300" });
            target.SetupProperty(t => t.SelectedIndex, 0);
            var combo = new SapComboBox();
            combo.Initialize(target.Object);

            Assert.Equal(0, combo.FindItem("Vendor*"));
            Assert.True(combo.SelectItem("Customer*"));
            Assert.Equal(2, target.Object.SelectedIndex);
            Assert.False(combo.SelectItem("customer*"));
            Assert.Equal(2, target.Object.SelectedIndex);

            // A SAP control outside a SAP form has no session to wait for, and reads its keys only.
            Assert.Null(combo.SapForm);
            Assert.Equal(Torrovio.RaltaRix.UseKeysOrQuery.UseKeys, combo.UseKeysOrQuery);
            Assert.False(combo.CanMatch);
        }
    }
}
