using System;
using System.Linq;
using System.Windows.Forms;
using RaltaRix.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class TypeValueEditorTests
    {
        [Fact]
        public void TypedTextIsCommittedThroughTheConverterOrRefused()
        {
            using (var editor = new TypeValueEditor())
            {
                int changed = 0, left = 0;
                editor.ValueChanged += (s, e) => changed++;
                editor.LeaveEditor += (s, e) => left++;
                editor.Initialize(typeof(int), 5, "Count", null, null, null);
                TextBox text = editor.Controls.OfType<TextBox>().Single();
                Assert.Equal("5", text.Text);

                text.Text = "abc";
                Assert.False(editor.EndEdit());
                Assert.Equal(0, left);

                text.Text = "42";
                Assert.True(editor.EndEdit());
                Assert.Equal(42, editor.Value);
                Assert.Equal(1, changed);
                Assert.True(editor.EndEdit());
                Assert.Equal(1, left);
            }
        }

        [Fact]
        public void TypeWithOnlyStandardValuesIsPickedFromAList()
        {
            using (var editor = new TypeValueEditor())
            {
                editor.Initialize(typeof(DayOfWeek), DayOfWeek.Monday, "Day", null, null, null);

                Assert.NotNull(editor.Editor);
                Assert.Equal(7, editor.GetStandardValues().Length);
                Assert.True(editor.Controls.OfType<TextBox>().Single().ReadOnly);
                Assert.Equal("Monday", editor.ShortTextValue);
            }
        }
    }
}
