using System.Linq;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The legacy unit tests update window (the Studio's CommandBindingService → the automation designer's LegacyUnitTestsUpdateWindowService.Show()), whose
    /// view model takes the studio message service as the IEnhancedMessageService (the Studio's MessageService; its confirmation with
    /// buttons of its own opens the core UI's MessageBoxWindow, whose view model CoreSharedTests drives). Neither the message service nor
    /// the view model's UI bridge loads under Mono (they name WPF): the view model's constructor is read from the library's metadata.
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
    }
}
