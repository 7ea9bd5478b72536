using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Targets
{
    /// <summary>
    /// The target a text control matches and attaches to: a screen of the session, the offset
    /// (in characters) at which the control's positions start, and the control it is matched for.
    /// </summary>
    public class TextTarget : Target
    {
        public TextTarget()
        {
        }

        public TextTarget(NativeScreen nativeScreen, int offset, IControl attachedControl)
        {
            NativeScreen = nativeScreen;
            Offset = offset;
            AttachedControl = attachedControl;
        }

        public NativeScreen NativeScreen { get; set; }

        public int Offset { get; set; }

        public IControl AttachedControl { get; set; }

        /// <summary>A screen has no parent target.</summary>
        public override ITarget ParentTarget
        {
            get { return null; }
        }

        public override string Text
        {
            get { return NativeScreen == null ? null : NativeScreen.Text; }
        }

        public override string ToString()
        {
            return string.Format("TextTarget (offset {0})", Offset);
        }
    }
}
