using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Moq;
using Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience;
using Torrovio.Controls.Services;
using Torrovio.Controls.Variables;
using Torrovio.Core.Services;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class TorrovioControlsTests
    {
        [Fact]
        public void IntegerVariableComputesAndTellsEachChangeOnce()
        {
            var variable = new IntegerVariable();
            var changes = new List<string>();
            variable.ValueChanged += (s, e) => changes.Add(e.OldValue + ">" + e.NewValue);

            variable.Add(10);
            variable.Multiply(3);
            variable.Divide(4);
            variable.Add(0);

            Assert.Equal(7, variable.Value);
            Assert.Equal(new[] { "0>10", "10>30", "30>7" }, changes);
            Assert.Throws<ArithmeticException>(() => variable.Divide(0));
            Assert.Equal(7, variable.Value);
        }

        [Fact]
        public void RichTextVariableTurnsPlainTextIntoRtfAndBack()
        {
            var variable = new RichTextVariable();

            string rtf = variable.ConvertToRtf("Dear robot");
            variable.Value = new RichText(rtf);

            Assert.True(variable.IsRtf(rtf));
            Assert.False(variable.IsRtf("Dear robot"));
            Assert.Equal("Dear robot", variable.ConvertToString().TrimEnd());
            Assert.Equal(10, variable.Text.TrimEnd().Length);
            Assert.Throws<ArgumentNullException>(() => variable.ConvertToRtf(""));
        }

        [Fact]
        public void DateTimeVariableParsesByCultureAndComparesToOtherDates()
        {
            var variable = new DateTimeVariable();

            DateTime parsed = variable.ParseExact("13.12.2026 21:05", "dd.MM.yyyy HH:mm", "de-DE");

            Assert.Equal(new DateTime(2026, 12, 13, 21, 5, 0), variable.Value);
            Assert.Equal(parsed, variable.Value);
            Assert.Equal(DateTimeVariable.CompareResult.After, variable.CompareTo(parsed.AddDays(-1)));
            Assert.Equal(DateTimeVariable.CompareResult.Before, variable.CompareTo(parsed.AddSeconds(1)));
            Assert.Throws<ArgumentNullException>(() => variable.ParseExact("", "dd.MM.yyyy", "de-DE"));
            Assert.Throws<FormatException>(() => variable.ParseExact("2026-12-13", "dd.MM.yyyy", "de-DE"));
        }

        [Fact]
        public void TryParseOfAnEmptyTextReturnsFalse()
        {
            Assert.False(new DecimalVariable().TryParse("", out _));
            Assert.False(new DateTimeVariable().TryParse("", out _));
            Assert.False(new IntegerVariable().TryParse("", out _));
            Assert.False(new DoubleVariable().TryParse("", out _));
            Assert.False(new BooleanVariable().TryParse("", out _));
        }

        [Fact]
        public void MessageDetailsWithoutACodeAreReadBackAsSaved()
        {
            var converter = new MessageDetailsConverter();
            var details = new MessageDetails { Code = "", Caption = "Saved", Message = "Done", Buttons = System.Windows.Forms.MessageBoxButtons.YesNo };

            var text = converter.ConvertToString(details);
            var read = (MessageDetails)converter.ConvertFromString(text);

            Assert.Equal(("", "Saved", "Done", System.Windows.Forms.MessageBoxButtons.YesNo), (read.Code, read.Caption, read.Message, read.Buttons));
        }

        [Fact]
        public void LegacyDateAndTimeSpanServicesAnswerThroughTheServices()
        {
            var dates = new LegacyDateTimeService(new DateTimeService());
            var spans = new LegacyTimeSpanService(new TimeSpanService());
            var jan31 = new DateTime(2024, 1, 31);

            Assert.Equal(new DateTime(2024, 2, 29), dates.AddMonths(jan31, 1));
            Assert.Equal(LegacyDateTimeService.CompareResult.Before, dates.CompareTo(jan31, jan31.AddTicks(1)));
            Assert.Equal(TimeSpan.FromHours(36), dates.Subtract(jan31.AddDays(1.5), jan31));
            Assert.True(dates.TryParse("2024-01-31", out DateTime read));
            Assert.Equal(jan31, read);

            Assert.Equal(-1, spans.Compare(TimeSpan.FromMinutes(59), TimeSpan.FromHours(1)));
            Assert.Equal(0, spans.Compare(TimeSpan.FromMinutes(60), TimeSpan.FromHours(1)));
            Assert.Equal(1, spans.Compare(TimeSpan.FromHours(2), TimeSpan.FromHours(1)));
            Assert.Equal(TimeSpan.FromMinutes(90), spans.Parse("01:30:00"));
            Assert.Throws<ArgumentNullException>(() => spans.Parse(""));
        }

        [Fact]
        public void DateTimeServiceKeepsUnixAndIsoTimesAndExcelDates()
        {
            var service = new DateTimeService();
            var utc = new DateTime(2026, 12, 13, 20, 0, 0, 500, DateTimeKind.Utc);

            Assert.Equal(1797192000500L, service.DateTimeToUnixTimestampMilliseconds(utc));
            Assert.Equal(utc, service.UnixTimestampToDateTimeMilliseconds(1797192000500L));
            Assert.Equal(utc, service.DateTimeFromIso8601(service.DateTimeToIso8601(utc)));
            Assert.Equal(new DateTime(2026, 12, 13), service.FromExcelDate(service.ToExcelDate(new DateTime(2026, 12, 13))));
            Assert.Equal(DateTimeService.CompareResult.Equal, service.Compare(utc, utc));
            Assert.Throws<ArgumentNullException>(() => service.ParseExact("13.12.2026", "dd.MM.yyyy", (CultureInfo)null));
        }

        [Fact]
        public void GuidServiceMatchesAGuidWrittenInAnyFormatAndRefusesOtherText()
        {
            var service = new GuidService();

            string plain = service.NewGuid(GuidService.GuidFormat.N);
            Assert.Equal(32, plain.Length);
            Assert.True(plain.All(Uri.IsHexDigit));
            Assert.True(service.GuidEquals(plain, "{" + Guid.ParseExact(plain, "N").ToString("D").ToUpperInvariant() + "}"));
            Assert.False(service.GuidEquals(plain, service.NewGuid()));
            Assert.False(service.TryParse("not a guid", out _));
            Assert.Throws<FormatException>(() => service.GuidEquals(plain, "not a guid"));
        }

        [Fact]
        public void GeneratedPasswordsHoldEveryRequiredKindAndTooShortOnesAreRefused()
        {
            var service = new StringService();

            for (int i = 0; i < 20; i++)
            {
                string password = service.GeneratePassword(8, true, true, "#");
                Assert.Equal(8, password.Length);
                Assert.Contains(password, char.IsLower);
                Assert.Contains(password, char.IsUpper);
                Assert.Contains(password, char.IsDigit);
                Assert.Contains('#', password);
            }
            Assert.DoesNotContain(service.GeneratePassword(12, false, false, false), c => !char.IsLower(c));
            Assert.Throws<ArgumentException>(() => service.GeneratePassword(5));
        }
    
        /// <summary>
        /// A plain stand-in for the server's application API: answers "METHOD path" with the status and body
        /// the test gives (404 otherwise) and records each request with its Authorization header.
        /// </summary>
        private sealed class StandInApi : IDisposable
        {
            private readonly HttpListener mListener = new();
            public readonly Dictionary<string, (int Status, string Body)> Routes = new();
            public readonly List<string> Requests = new();
            public string Url { get; }

            public StandInApi()
            {
                var socket = new TcpListener(IPAddress.Loopback, 0);
                socket.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}";
                socket.Stop();
                mListener.Prefixes.Add(Url + "/");
                mListener.Start();
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await mListener.GetContextAsync(); } catch { return; }
                    using (var reader = new StreamReader(ctx.Request.InputStream)) reader.ReadToEnd();
                    string key = ctx.Request.HttpMethod + " " + Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
                    lock (Requests) Requests.Add(key + " " + ctx.Request.Headers["Authorization"]);
                    var (status, body) = Routes.TryGetValue(key, out var route) ? route : (404, "");
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.StatusCode = status;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }

            public void Dispose() => mListener.Close();
        }

        private static TorrovioApiAttachments SitedAttachmentsApi(string serverUrl)
        {
            var site = new Mock<ISite>();
            site.Setup(s => s.Name).Returns("attachments1");
            var logger = new Mock<ILogger>().Object;
            var client = new HttpClientService();
            site.Setup(s => s.GetService(typeof(ILogger))).Returns(logger);
            site.Setup(s => s.GetService(typeof(IHttpClientService))).Returns(client);
            var api = new TorrovioApiAttachments { Site = site.Object, ServerUrl = serverUrl + "/", UserName = "robot", Password = "secret" };
            api.OnInitializationComplete(api);
            return api;
        }

        [Fact]
        public void AttachmentsApiUploadsAddsListsAndDownloadsTheFilesOfACase()
        {
            string folder = Path.Combine(Path.GetTempPath(), "controls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string upload = Path.Combine(folder, "invoice.txt");
                File.WriteAllText(upload, "total 42");
                using var server = new StandInApi();
                const string v2 = "/api/application/v2";
                server.Routes["POST " + v2 + "/attachments/upload"] = (201, "{\"ID\":\"up-1\"}");
                server.Routes["POST " + v2 + "/cases/POOL C-1/attachments"] = (201, "{}");
                server.Routes["GET " + v2 + "/cases/POOL C-1/attachments"] = (200,
                    "{\"attachments\":[{\"ID\":\"LINK-ATTACHMENT A\",\"fileName\":\"a\",\"extension\":\"txt\"},"
                    + "{\"ID\":\"LINK-ATTACHMENT B\",\"fileName\":\"b.csv\",\"extension\":\"csv\"}]}");
                server.Routes["GET " + v2 + "/attachments/LINK-ATTACHMENT A"] = (200, "first");
                server.Routes["GET " + v2 + "/attachments/LINK-ATTACHMENT B"] = (200, "x;y");
                var api = SitedAttachmentsApi(server.Url);

                Assert.True(api.UploadAndAddAttachment("pool", "c-1", upload, null, "Invoice", "File"));
                Assert.True(api.GetAttachmentList("pool c-1", out var attachments, out int status, out _));
                Assert.Equal(200, status);
                Assert.Equal(new[] { "LINK-ATTACHMENT A", "LINK-ATTACHMENT B" }, attachments.Select(a => a.Id));
                string into = Path.Combine(folder, "out");
                Assert.True(api.DownloadAllAttachments("pool c-1", into, false, out int count));

                Assert.Equal(2, count);
                Assert.Equal("first", File.ReadAllText(Path.Combine(into, "a.txt")));
                Assert.Equal("x;y", File.ReadAllText(Path.Combine(into, "b.csv")));
                string basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("robot:secret"));
                Assert.All(server.Requests, r => Assert.EndsWith(basic, r));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AttachmentsApiRefusesMissingFilesUnknownIdsAndCountsFailedDeletes()
        {
            using var server = new StandInApi();
            const string v2 = "/api/application/v2";
            server.Routes["GET " + v2 + "/cases/C-2/attachments"] = (200,
                "{\"attachments\":[{\"ID\":\"LINK-ATTACHMENT A\"},{\"ID\":\"LINK-ATTACHMENT B\"}]}");
            server.Routes["DELETE " + v2 + "/attachments/LINK-ATTACHMENT A"] = (200, "");
            var api = SitedAttachmentsApi(server.Url);

            Assert.Throws<FileNotFoundException>(() => api.UploadAttachment(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt"), null, out _, out _, out _));
            Assert.False(api.DeleteAttachment("OTHER-1", "C-2", out _, out _));
            Assert.False(api.DeleteAllAttachments("c-2", out int deleted));
            Assert.Equal(1, deleted);
            Assert.False(SitedAttachmentsApi("").GetAttachmentList("C-2", out _, out _, out _));
        }
    }
}
