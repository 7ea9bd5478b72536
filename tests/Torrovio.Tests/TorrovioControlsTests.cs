using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torrovio.Controls.Services;
using Torrovio.Controls.Variables;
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
    }
}
