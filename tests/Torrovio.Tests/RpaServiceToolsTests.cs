using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Moq;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Tools;
using Torrovio.Shared;
using Xunit;
using NewApp = Torrovio.RpaService.Tools.AsoCredentialDialogAdd.AsoNewApp;

namespace Torrovio.Tests
{
    /// <summary>
    /// The assisted sign-on dialog that adds credentials. Show loads the dialog up to its first
    /// user32 call; the checks and the merge that Show runs once OK is clicked are called on the
    /// dialog itself, with the rows entered into its grid's list. The rows' passwords are read
    /// through CredentialHelper, whose secure data service needs CommonConfig.xml and the loggers.
    /// </summary>
    public class RpaServiceToolsTests : IClassFixture<SecurityConfigFixture>
    {
        private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;

        public RpaServiceToolsTests(SecurityConfigFixture fixture)
        {
            Loggers.Initialize(new Mock<ILogger>().Object);
        }

        [Fact]
        public void ShowLoadsTheDialogUpToTheWindowsScrollBarCall()
        {
            // Under Mono user32's ShowScrollBar (SizeFormToFit, from OnLoad and Shown) is missing.
            var errors = new List<Exception>();
            ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            try
            {
                var error = Assert.ThrowsAny<EntryPointNotFoundException>(() =>
                    AsoCredentialDialogAdd.Show(new Dictionary<string, AsoCredentials>(), out _, out _, m => { }));
                Assert.Contains("ShowScrollBar", error.Message);
            }
            finally
            {
                Application.ThreadException -= onError;
            }
            Assert.Contains("ShowScrollBar", Assert.Single(errors).Message);
        }

        [Fact]
        public void ChecksDropBlankRowsAndRejectMissingKeysDuplicatesAndUnmatchedGroups()
        {
            using (var dialog = NewDialog(null, out var rows))
            {
                rows.Add(new NewApp { AppKey = "Mail", UserName = "ann" });
                rows.Add(new NewApp { Group = " " });
                rows.Add(new NewApp { UserName = "bob" });
                object[] args = { null };
                Assert.False((bool)Call(dialog, "CheckUserInput", args));
                Assert.Equal(new[] { "AppKey - Row 3" }, (List<string>)args[0]);
                Assert.Equal(2, rows.Count);

                rows[1].AppKey = "Mail";
                rows.Add(new NewApp { AppKey = "Crm", Group = "Office", UserName = "ann", Password = "pw".ToSecureString() });
                rows.Add(new NewApp { AppKey = "Crm", Group = "Office", UserName = "ann", Password = "other".ToSecureString() });
                Assert.True((bool)Call(dialog, "CheckUserInput", args));
                args = new object[2];
                Assert.False((bool)Call(dialog, "CheckDuplicateAppKeys", args));
                Assert.Equal(new[] { "Crm" }, ((Dictionary<string, List<string>>)args[0])["Office"]);
                Assert.Equal(new[] { "Mail" }, (List<string>)args[1]);

                rows[3].AppKey = "Erp";
                rows.RemoveAt(1);
                Assert.True((bool)Call(dialog, "CheckDuplicateAppKeys", args));
                args = new object[1];
                Assert.False((bool)Call(dialog, "CheckGroupCredsConsistency", args));
                Assert.Equal(new[] { "Office" }, (List<string>)args[0]);
            }
        }

        [Fact]
        public void NewRowsJoinTheirExistingGroupOrMakeTheirOwn()
        {
            var office = new AsoCredentials { Name = "Office", UserName = "old" };
            office.Applications.Add(new CredentialApplication { Name = "Mail" });
            var existing = new Dictionary<string, AsoCredentials> { ["Office"] = office };
            using (var dialog = NewDialog(existing, out var rows))
            {
                rows.Add(new NewApp { AppKey = "Crm", Group = "Office", Domain = "corp", UserName = "ann", Password = "pw".ToSecureString() });
                rows.Add(new NewApp { AppKey = "Web", Category = "Portal", UserName = "bob" });

                var groups = (List<AsoCredentials>)dialog.GetType().GetProperty("UpdatedApplications", PRIVATE).GetValue(dialog);
                rows.ToList().ForEach(r => r.Dispose());

                Assert.Equal(new[] { "Office", "Web" }, groups.Select(g => g.Name));
                Assert.Same(office, groups[0]);
                Assert.Equal(new[] { "Mail", "Crm" }, office.Applications.Select(a => a.Name));
                Assert.True(office.Applications[1].RequiresDomain && office.Applications[1].Loaded);
                Assert.Equal("ann", office.UserName);
                Assert.Equal("pw", office.Password.ToStringExtension());
                var web = groups[1];
                Assert.Equal("Portal", Assert.Single(web.Applications).Category);
                Assert.False(web.Applications[0].RequiresDomain);
                Assert.Null(web.Password);
            }
        }

        [Fact]
        public void UngroupedRowNamedLikeAnExistingGroupJoinsIt()
        {
            var office = new AsoCredentials { Name = "Office", UserName = "old" };
            office.Applications.Add(new CredentialApplication { Name = "Mail" });
            var existing = new Dictionary<string, AsoCredentials> { ["Office"] = office };
            using (var dialog = NewDialog(existing, out var rows))
            {
                rows.Add(new NewApp { AppKey = "Office", UserName = "ann" });

                var groups = (List<AsoCredentials>)dialog.GetType().GetProperty("UpdatedApplications", PRIVATE).GetValue(dialog);

                Assert.Same(office, Assert.Single(groups));
                Assert.Equal(new[] { "Mail", "Office" }, office.Applications.Select(a => a.Name));
            }
        }

        private static AsoCredentialDialogAdd NewDialog(Dictionary<string, AsoCredentials> existing, out BindingList<NewApp> rows)
        {
            var dialog = (AsoCredentialDialogAdd)Activator.CreateInstance(typeof(AsoCredentialDialogAdd), PRIVATE, null, new object[] { existing }, null);
            rows = (BindingList<NewApp>)dialog.Controls.OfType<DataGridView>().Single().DataSource;
            // The grid of a dialog never shown trips over new rows under Mono: it is not told of them.
            rows.RaiseListChangedEvents = false;
            return dialog;
        }

        private static object Call(AsoCredentialDialogAdd dialog, string method, object[] args)
        {
            return typeof(AsoCredentialDialogAdd).GetMethod(method, PRIVATE).Invoke(dialog, args);
        }
    }
}
