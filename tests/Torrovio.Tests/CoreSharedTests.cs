using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Torrovio.Core.Shared.Validation;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Shared.Models;
using Xunit;

namespace Torrovio.Tests
{
    public class CoreSharedTests
    {
        public class Item : BindableBase
        {
            private string mName;
            public bool LastSet;
            public string Name { get => mName; set => LastSet = SetProperty(ref mName, value); }
        }

        public class Editor : ModelBindableBase
        {
            public string Name { get; set; }

            public override bool Validate()
            {
                ClearErrors();
                if (ContainsErrors)
                {
                    RaiseErrors();
                    return false;
                }
                if (string.IsNullOrWhiteSpace(Name))
                {
                    RaiseError(nameof(Name), "Field is empty");
                    return false;
                }
                return base.Validate();
            }
        }

        [Fact]
        public void SetPropertyNotifiesOnlyWhenTheValueChanges()
        {
            var item = new Item();
            var changed = new List<string>();
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            item.Name = "a";
            Assert.True(item.LastSet);
            item.Name = "a";
            Assert.False(item.LastSet);

            Assert.Equal(new[] { "Name" }, changed);
        }

        [Fact]
        public void ErrorsAreRaisedPerPropertyAndClearedByValidation()
        {
            var editor = new Editor();
            var changedProperties = new List<string>();
            var messages = new List<ValidationEventArgs>();
            editor.ErrorsChanged += (s, e) => changedProperties.Add(e.PropertyName);
            editor.MessageReceived += (s, e) => messages.Add(e);

            Assert.False(editor.Validate());
            Assert.True(editor.HasErrors);
            Assert.Equal(new[] { "Field is empty" }, editor.GetErrors("Name").Cast<string>());
            Assert.Empty(editor.GetErrors("Other").Cast<string>());
            Assert.Contains("Name", changedProperties);
            Assert.Contains(messages, m => m.EventType == ValidationEventType.Error && m.ActionType == ValidationEventActionType.Add && m.PropertyName == "Name");

            editor.Name = "Start";
            Assert.True(editor.Validate());
            Assert.False(editor.HasErrors);
            Assert.Empty(editor.GetErrors("Name").Cast<string>());
            Assert.Equal(ValidationEventActionType.Reset, messages.Last().ActionType);
        }

        [Fact]
        public void ClearingOnePropertyKeepsTheOthersAndAClearedMessageReplacesTheOld()
        {
            var editor = new Editor();
            editor.RaiseError("A", "first");
            editor.RaiseError("B", "other");
            editor.RaiseError("A", "second", true);
            Assert.Equal(new[] { "second" }, editor.GetErrors("A").Cast<string>());

            editor.ClearErrors("A");
            Assert.Empty(editor.GetErrors("A").Cast<string>());
            Assert.True(editor.HasErrors);
            Assert.Equal(new[] { "other" }, editor.GetErrors("B").Cast<string>());
        }

        [Fact]
        public void ErrorsReportedByInputControlsFailValidationUntilTheControlClearsThem()
        {
            var editor = new Editor { Name = "Start" };
            editor.NotifyError("Delay", "Not a number");

            Assert.False(editor.Validate());
            Assert.Equal(new[] { "Not a number" }, editor.GetErrors("Delay").Cast<string>());

            editor.ClearError("Delay");
            Assert.False(editor.ContainsErrors);
            Assert.False(editor.HasErrors);
            Assert.True(editor.Validate());
        }

        [Fact]
        public void HexColorsRoundTripAndBadTextIsRefused()
        {
            var converter = new HexColorTypeConverter();

            Assert.Equal(Color.FromArgb(255, 0x12, 0xAB, 0xEF).ToArgb(), ((Color)converter.ConvertFromInvariantString("#12ABEF")).ToArgb());
            Assert.Equal("#12ABEF", converter.ConvertTo(Color.FromArgb(255, 0x12, 0xAB, 0xEF), typeof(string)));
            Assert.Equal("#8012ABEF", converter.ConvertTo(Color.FromArgb(0x80, 0x12, 0xAB, 0xEF), typeof(string)));
            Assert.Equal(0x80, ((Color)converter.ConvertFromInvariantString("#8012ABEF")).A);
            Assert.Throws<FormatException>(() => converter.ConvertFromInvariantString("#12AB"));
            Assert.Throws<FormatException>(() => converter.ConvertFromInvariantString("red"));
        }

        [Fact]
        public void LocatorFindsNothingUntilItKnowsTheContainer()
        {
            Assert.Null(ViewModelLocator.GetService(typeof(IComparable)));

            var container = new DIContainer();
            container.AddSingleton<IComparable>(() => "x");
            ViewModelLocator.Initialize(container);

            Assert.Equal("x", ViewModelLocator.GetService(typeof(IComparable)));
            Assert.Null(ViewModelLocator.GetService(typeof(IFormattable)));
        }
    }
}
