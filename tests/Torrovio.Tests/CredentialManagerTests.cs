using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Moq;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.CredentialManagerUI;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The RPA service's credential manager form, driven as a user drives it: fields filled, buttons and
    /// grid rows clicked, its questions answered. The credentials go to the machine store in the all-users
    /// folder (CommonConfig.xml from <see cref="SecurityConfigFixture"/>); the store and RpaService.config
    /// are put back as they were. The questions are Mono's message box forms, answered by a timer.
    /// </summary>
    public class CredentialManagerTests : IClassFixture<SecurityConfigFixture>, IDisposable
    {
        private readonly string mConfigFile;
        private readonly string mStoreFile;
        private readonly byte[] mOldConfig;
        private readonly byte[] mOldStore;
        private readonly bool mConfigFolderExisted;
        private readonly Queue<DialogResult> mAnswers = new Queue<DialogResult>();
        private readonly List<string> mQuestions = new List<string>();
        private readonly System.Windows.Forms.Timer mAnswerer = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly CredentialManagerForm mForm;

        public CredentialManagerTests(SecurityConfigFixture fixture)
        {
            // The host of the form sets up the RPA service's logger first, as the service's programs do.
            Loggers.Initialize(new Mock<ILogger>().Object);
            mConfigFile = Path.Combine(AppSettings.AllUsersPath, "RpaService", "RpaService.config");
            mStoreFile = Path.Combine(AppSettings.AllUsersPath, "SecureDataStore.dat");
            mConfigFolderExisted = Directory.Exists(Path.GetDirectoryName(mConfigFile));
            mOldConfig = File.Exists(mConfigFile) ? File.ReadAllBytes(mConfigFile) : null;
            mOldStore = File.Exists(mStoreFile) ? File.ReadAllBytes(mStoreFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(mConfigFile));
            File.WriteAllText(mConfigFile, "<configuration><appSettings><add key=\"Mode\" value=\"Started\" /></appSettings></configuration>");
            File.Delete(mStoreFile);

            mAnswerer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    mQuestions.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = mAnswers.Count > 0 ? mAnswers.Dequeue() : DialogResult.Cancel;
                }
            };
            mAnswerer.Start();
            mForm = new CredentialManagerForm();
            mForm.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            mAnswerer.Dispose();
            mForm.Dispose();
            Restore(mConfigFile, mOldConfig);
            Restore(mStoreFile, mOldStore);
            if (!mConfigFolderExisted)
                Directory.Delete(Path.GetDirectoryName(mConfigFile), true);
        }

        private static void Restore(string file, byte[] content)
        {
            if (content != null)
                File.WriteAllBytes(file, content);
            else if (File.Exists(file))
                File.Delete(file);
        }

        private T Control<T>(string name) =>
            (T)typeof(CredentialManagerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mForm);

        private void Click(string handler, params DialogResult[] answers)
        {
            mQuestions.Clear();
            foreach (var answer in answers)
                mAnswers.Enqueue(answer);
            typeof(CredentialManagerForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mForm, new object[] { null, EventArgs.Empty });
        }

        private void Add(string type, string user, string password, string domain, string workgroup, params DialogResult[] answers)
        {
            Control<ComboBox>("mComboBoxCredentialType").SelectedItem = type;
            Control<TextBox>("mTextboxUserName").Text = user;
            Control<TextBox>("mTextboxPassword").Text = password;
            Control<TextBox>("mTextboxDomain").Text = domain;
            Control<TextBox>("mTextboxWorkgroup").Text = workgroup;
            Click("ButtonAddCredential_Click", answers);
        }

        private void ClickRow(string workgroup)
        {
            var grid = Control<DataGridView>("mDataGridEntries");
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[3].Value.ToString() == workgroup).Cells[0];
            Click("DataGridEntries_Click");
        }

        private string Status => Control<Label>("mLabelSetOutputStatus").Text;

        private string[] Rows => Control<DataGridView>("mDataGridEntries").Rows.Cast<DataGridViewRow>()
            .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Take(4).Select(c => c.Value))).ToArray();

        private string Password(string workgroup)
        {
            CredentialHelper.GetCredentials("WindowsUser", workgroup, null, out _, out _, out var password, out _, useDpapi: true);
            return CredentialHelper.ToStringExtension(password);
        }

        [Fact]
        public void AddsListsAndRemovesCredentialsByWorkgroup()
        {
            Add("RegistrationOperator", "operator", "op-secret", "", "");
            Assert.Equal("RegistrationOperator added successfully.", Status);
            Add("WindowsUser", "robot-blue", "blue-pw", "CORP", "Blue");
            Add("WindowsUser", "robot-green", "green-pw", "", "Green, Night");
            Assert.Empty(mQuestions);
            Assert.Equal(new[] { "RegistrationOperator|operator||", "WindowsUser|robot-blue|CORP|Blue",
                "WindowsUser|robot-green|.|Green", "WindowsUser|robot-green|.|Night" }, Rows);
            var (user, password) = CredentialHelper.GetCredentials("RegistrationOperator");
            Assert.Equal(("operator", "op-secret"), (user, CredentialHelper.ToStringExtension(password)));

            ClickRow("Green");
            Assert.Equal(("WindowsUser", "robot-green", "Green"), ((string)Control<ComboBox>("mComboBoxCredentialType").SelectedItem,
                Control<TextBox>("mTextboxUserName").Text, Control<TextBox>("mTextboxWorkgroup").Text));
            Click("ButtonRemoveCredential_Click", DialogResult.OK);
            Assert.Equal(new[] { "Remove selected WindowsUser credentials?" }, mQuestions);
            Assert.Equal("Successfully removed WindowsUser credentials.", Status);
            Assert.Equal(new[] { "RegistrationOperator|operator||", "WindowsUser|robot-blue|CORP|Blue", "WindowsUser|robot-green|.|Night" }, Rows);

            Click("ButtonClear_Click", DialogResult.OK);
            Assert.Empty(Rows);
        }

        [Fact]
        public void AddChecksItsFieldsAndAsksBeforeReplacingOrUsingTheDefaultWorkgroup()
        {
            Click("ButtonRemoveCredential_Click");
            Assert.Equal("No credentials selected. Cannot remove.", Status);

            Add("WindowsUser", "", "pw", "", "Blue");
            Assert.Equal("Missing required fields.", Status);

            Add("WindowsUser", "robot", "robot-pw", "", "Blue");
            Add("WindowsUser", "robot", "robot-pw", "", "Blue", DialogResult.No);
            Assert.Equal(new[] { "Same WindowsUser credentials already exists. Update?" }, mQuestions);
            Add("RuntimeUser", "runner", "run-pw", "", "", DialogResult.Cancel);
            Assert.Equal(new[] { "No workgroup entered. Credentials will be used for default workgroup. Continue?" }, mQuestions);
            Assert.Equal(new[] { "WindowsUser|robot|.|Blue" }, Rows);

            // A new password of a user (of another length: Mono has no kernel32 to compare equal
            // lengths) is asked for, then holds in every workgroup of that user.
            Add("WindowsUser", "robot", "new-robot-pw", "", "Night", DialogResult.OK);
            Assert.StartsWith("Password does not match", mQuestions.Single());
            Assert.Equal(("new-robot-pw", "new-robot-pw"), (Password("Blue"), Password("Night")));
        }
    }
}
