using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Moq;
using Torrovio.AI.Design.Models;
using Torrovio.AI.Design.Services;
using Torrovio.Controls.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Xunit;

namespace Torrovio.Tests
{
    public class AIBuddyTests
    {
        private static BuddyConfigSectionModel Config(string source, bool useHistory = false) => new BuddyConfigSectionModel
        {
            MaxHistoryRecords = 2,
            MaxDaysToRetainHistory = 30,
            DemoModeConfigModel = new BuddyDemoModeConfigModel { Enabled = true, Source = source, UseHistoryAsSource = useHistory }
        };

        private static BuddyHistoryLoaderService Loader(Mock<IConfigurationService> configuration = null)
        {
            var files = new Mock<Torrovio.Shared.IFileService>();
            files.Setup(f => f.FileExists(It.IsAny<string>())).Returns<string>(p => File.Exists(p));
            files.Setup(f => f.ReadAllText(It.IsAny<string>())).Returns<string>(p => File.ReadAllText(p));
            return new BuddyHistoryLoaderService((configuration ?? new Mock<IConfigurationService>()).Object, Mock.Of<ILogger>(), new SerializerService(), files.Object);
        }

        private static BuddyDemoModeService DemoService(BuddyConfigSectionModel config)
        {
            var configService = Mock.Of<IBuddyConfigService>(c => c.GetConfigModel() == config);
            var syncEvent = Mock.Of<ISyncEvent>(e => e.Wait(It.IsAny<int>()) == true);
            var factory = Mock.Of<ISyncEventFactory>(f => f.CreateManualResetEvent(false) == syncEvent);
            return new BuddyDemoModeService(configService, Loader(), factory);
        }

        [Fact]
        public void DemoMode_AnswersAQuestionFromTheSourceFile()
        {
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(source, "{\"Responses\":[{\"Question\":\"How do I log?\",\"Answer\":\"Use the Log block.\"},{\"Question\":\"What is a robot?\",\"Answer\":\"A program that automates work.\"}]}");
            try
            {
                var service = DemoService(Config(source));

                var known = service.GetResponseData("what is a ROBOT?", out string error);
                var unknown = service.GetResponseData("Who are you?", out string unknownError);

                Assert.Null(error);
                Assert.Equal("A program that automates work.", known.Answer);
                Assert.Null(unknownError);
                Assert.Equal("Who are you?", unknown.Question);
                Assert.Equal("I don't know the answer based on the available information.", unknown.Answer);
            }
            finally
            {
                File.Delete(source);
            }
        }

        [Fact]
        public void DemoMode_ReportsAMissingOrInvalidSource()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            string invalid = Path.GetTempFileName();
            File.WriteAllText(invalid, "not json");
            try
            {
                Assert.Null(DemoService(Config(missing)).GetResponseData("Q", out string missingError));
                Assert.Equal("Cannot find the source file at the location that you configured.", missingError);

                Assert.Null(DemoService(Config(invalid)).GetResponseData("Q", out string invalidError));
                Assert.Equal("Cannot load the source file because the content is invalid.", invalidError);

                Assert.Null(DemoService(Config(null)).GetResponseData("Q", out string noSourceError));
                Assert.Equal("Cannot find the source file at the location that you configured.", noSourceError);
            }
            finally
            {
                File.Delete(invalid);
            }
        }

        [Fact]
        public void History_KeepsTheNewestWithinTheLimitsAndSavesOnlySavableResponses()
        {
            var now = new DateTime(2026, 12, 13, 12, 0, 0);
            BuddyHistoryModel saved = null;
            var stored = new BuddyHistoryModel
            {
                Responses = new ObservableCollection<BuddyResponseDataModel>
                {
                    new BuddyResponseDataModel { Question = "recent", Timestamp = now.AddDays(-1) },
                    new BuddyResponseDataModel { Question = "too old", Timestamp = now.AddDays(-40) },
                }
            };
            var configuration = new Mock<IConfigurationService>();
            configuration.Setup(c => c.Load(out stored)).Returns(true);
            configuration.Setup(c => c.Save(It.IsAny<BuddyHistoryModel>())).Callback<object>(m => saved = (BuddyHistoryModel)m);
            var dates = new Mock<IDateTimeService>();
            dates.Setup(d => d.Now()).Returns(now);
            dates.Setup(d => d.Subtract(It.IsAny<DateTime>(), It.IsAny<DateTime>())).Returns<DateTime, DateTime>((a, b) => a - b);
            var connection = new BuddyConnectionService();
            var manager = new BuddyHistoryManagerService(dates.Object, Loader(configuration), Mock.Of<IBuddyConfigService>(c => c.GetConfigModel() == Config(null)), connection);

            Assert.Equal(new[] { "recent" }, manager.Model.Responses.Select(r => r.Question));

            manager.SaveResponse(new BuddyResponseDataModel { Question = "first", Answer = "1" });
            manager.SaveResponse(new BuddyResponseDataModel { Question = "private", Answer = "2", CanSaveResponse = false });

            Assert.Equal(new[] { "private", "first" }, manager.Model.Responses.Select(r => r.Question));
            Assert.Equal(now, manager.Model.Responses[0].Timestamp);
            Assert.Equal(new[] { "first" }, saved.Responses.Select(r => r.Question));

            saved = null;
            connection.NotifyConnectionModeChanged(BuddyConnectionMode.Demonstration);
            var demoManager = new BuddyHistoryManagerService(dates.Object, Loader(configuration), Mock.Of<IBuddyConfigService>(c => c.GetConfigModel() == Config(null, true)), connection);
            demoManager.SaveResponse(new BuddyResponseDataModel { Question = "demo" });
            Assert.Null(saved);
        }
    }
}
