using System.Drawing;
using Moq;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using Xunit;
using WPFTextBoxTarget = RaltaRix.Adapters.DotNet.WPF.TextBox;

namespace Torrovio.Tests
{
    // The .NET adapter's WPF targets run in the studio and reach the control in the target
    // application through the translator's interface (IWPFTextBox here); the WPF side itself
    // does not load under Mono, so the translator is stood in for by a mock of that interface.
    public class RaltaRixAdaptersDotNetTests
    {
        private delegate void SetBoundsCallback(ref ObjectUri o, ref Rectangle value);

        private static readonly IpcUri sUri = new IpcUri(0x10, 2, 3, 42);

        private static (WPFTextBoxTarget target, Mock<IWPFTextBox> translator) CreateTextBox()
        {
            var translator = new Mock<IWPFTextBox>();
            translator.As<IVirtualTextBox>();
            var target = new WPFTextBoxTarget();
            target.Initialize(sUri, new object[] { translator.Object }, new Mock<IVirtualControlContainer>().Object);
            return (target, translator);
        }

        [Fact]
        public void AWpfTextBoxTargetReadsAndMovesItsBoundsInWpfUnitsThroughItsTranslator()
        {
            var (target, translator) = CreateTextBox();
            translator.Setup(t => t.GetWPFUnitsBounds(ref It.Ref<ObjectUri>.IsAny)).Returns(new Rectangle(10, 20, 120, 24));
            ulong setId = 0;
            Rectangle setBounds = Rectangle.Empty;
            translator.Setup(t => t.SetWPFUnitsBounds(ref It.Ref<ObjectUri>.IsAny, ref It.Ref<Rectangle>.IsAny))
                .Callback(new SetBoundsCallback((ref ObjectUri o, ref Rectangle value) => { setId = o.Id; setBounds = value; }));

            Assert.Equal(new Rectangle(10, 20, 120, 24), target.WPFUnitBounds);

            target.WPFUnitBounds = new Rectangle(15, 30, 200, 24);
            Assert.Equal(42UL, setId);
            Assert.Equal(new Rectangle(15, 30, 200, 24), setBounds);
        }

        [Fact]
        public void UserModifiedIsRaisedOnlyWhenTheTextChangedWhileTheControlHadTheFocus()
        {
            var (target, translator) = CreateTextBox();
            string text = "Smith";
            translator.Setup(t => t.GetText(ref It.Ref<ObjectUri>.IsAny)).Returns(() => text);
            int modified = 0;
            target.UserModified += (s, e) => modified++;

            translator.Raise(t => t.GotFocus += null);
            translator.Raise(t => t.LostFocus += null);
            Assert.Equal(0, modified);

            translator.Raise(t => t.GotFocus += null);
            text = "Smythe";
            translator.Raise(t => t.LostFocus += null);
            Assert.Equal(1, modified);

            // Leaving a control that never had the focus is no modification.
            text = "Smith";
            translator.Raise(t => t.LostFocus += null);
            Assert.Equal(1, modified);
        }
    }
}
