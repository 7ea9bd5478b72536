using System.Collections.Generic;
using Torrovio.Applications.Shared.Design.Services;
using Torrovio.Applications.Text.Design.Wizard;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    public class ApplicationsDesignTests
    {
        /// <summary>
        /// The text application template's wizard step: the "dll_path" replacement (escaped for the template
        /// properties JSON object) comes back only when its escaped form changes; without it nothing is injected.
        /// </summary>
        [Fact]
        public void TextTemplateInjectsTheDllPathOnlyWhenItsEscapedFormChanges()
        {
            var container = new DIContainer();
            container.AddSingleton<ITemplatePropertiesPathEscapingService, TemplatePropertiesPathEscapingService>();
            var extension = new TextTemplateExtension(container);

            Assert.Null(extension.GetValues("TextAdapter", new Dictionary<string, string> { { "path", @"C:\\Hosts" } }));
            Assert.Empty(extension.GetValues("TextAdapter", new Dictionary<string, string> { { "dll_path", @"C:\\Hosts\\ehllapi.dll" } }));
            var values = extension.GetValues("TextAdapter", new Dictionary<string, string> { { "dll_path", @"C:\/Hosts\/ehllapi.dll" } });
            Assert.Equal("C:/Hosts/ehllapi.dll", values["dll_path"]);
        }
    }
}
