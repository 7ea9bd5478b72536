using System.Linq;
using Moq;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.ViewModels;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The legacy unit tests update window (232's CommandBindingService → 180's LegacyUnitTestsUpdateWindowService.Show()) and
    /// the studio message service's confirmation with buttons of its own (232's MessageService, the IEnhancedMessageService the
    /// window's view model takes), which opens 195's MessageBoxWindow. Neither the message service nor the view model's UI bridge
    /// loads under Mono (they name WPF): the view model's constructor is read from the library's metadata, and the message box's
    /// view model is driven as the dialog service drives it.
    /// </summary>
    public class LegacyServicesTests
    {
        [Fact]
        public void StudioContainerServesEveryServiceTheLegacyUnitTestsUpdateViewModelTakes()
        {
            var taken = ApplicationDesignerOpenTests.LargestConstructor("Torrovio.Automation.Design.ViewModels.LegacyUnitTestsUpdateViewModel");
            Assert.Equal(13, taken.Count);
            var served = ApplicationDesignerOpenTests.StudioServices();
            Assert.Equal("", string.Join(", ", taken.Where(t => !served.Contains(t))));
        }

        // the message service's confirmation: the window's view model, made by the container, given the header, message and two
        // buttons; the one clicked closes the dialog with its index
        [Fact]
        public void ConfirmationWithTwoButtonsGivesTheIndexOfTheOneClicked()
        {
            using (var container = new DIContainer())
            {
                container.AddSingleton<ICommandFactory>(() => new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>()));
                var buttons = new[] { new MessageButtonInfo { Content = "Stop" }, new MessageButtonInfo { Content = "Go on", IsDefault = true } };
                var dialog = container.GetInstance<MessageBoxViewModel>();
                dialog.InitializeDialog(new MessageBoxOptions { Header = "Torrovio Robot Studio", Message = "Stop the update?", Buttons = buttons, Type = MessageType.Question });

                dialog.ClickCommand.Execute(buttons[1]);

                Assert.True(dialog.CloseWindow);
                Assert.Equal(1, dialog.Result);
            }
        }
    }
}
