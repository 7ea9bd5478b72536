namespace RaltaRix.Adapters.Text.NativeClasses
{
    /// <summary>
    /// The kind of data a field of a terminal screen takes.
    /// </summary>
    public enum TextFieldType
    {
        Protected,
        InputCharacter,
        InputNumeric
    }

    /// <summary>
    /// A field of a terminal screen: its 1-based position, its length, and what its attribute data
    /// says of it (protected, numeric, intensity, visibility, modified).
    /// </summary>
    public class NativeField
    {
        protected int mPosition;
        protected int mLength;
        protected NativeScreen mScreen;
        protected object mRawAttributeData;
        protected TextFieldType mFieldType = TextFieldType.InputCharacter;
        protected bool mProtected;
        protected bool mModified;
        protected bool mHighIntensity;
        protected bool mVisible = true;

        public NativeField(int position, int length)
            : this(position, length, null, null)
        {
        }

        /// <summary>
        /// The attributes are parsed when the screen and its attribute data are given.
        /// </summary>
        public NativeField(int position, int length, NativeScreen screen, object rawAttributeData)
        {
            mPosition = position;
            mLength = length;
            mScreen = screen;
            mRawAttributeData = rawAttributeData;

            if (mScreen != null && mRawAttributeData != null)
                ParseAttributes();
        }

        public int Position
        {
            get { return mPosition; }
        }

        public int Length
        {
            get { return mLength; }
        }

        public bool Protected
        {
            get { return mProtected; }
        }

        public bool Modified
        {
            get { return mModified; }
        }

        public bool HighIntensity
        {
            get { return mHighIntensity; }
        }

        public bool Visible
        {
            get { return mVisible; }
        }

        public TextFieldType FieldType
        {
            get { return mFieldType; }
        }

        public NativeScreen Screen
        {
            get { return mScreen; }
        }

        /// <summary>
        /// The field's text as it stands on the screen.
        /// </summary>
        public string Text
        {
            get
            {
                string text = mScreen == null ? null : mScreen.Text;
                if (text == null || mPosition < 1 || mPosition - 1 >= text.Length)
                    return string.Empty;
                int length = System.Math.Min(mLength, text.Length - (mPosition - 1));
                return text.Substring(mPosition - 1, length);
            }
        }

        /// <summary>
        /// Each emulator family reads its own attribute data; the base takes none.
        /// </summary>
        protected virtual void ParseAttributes()
        {
        }

        /// <summary>
        /// A 3270 field attribute byte: bit 5 (0x20) protected, bit 4 (0x10) numeric, bits 2-3
        /// (0x0C) display (10 intensified, 11 not shown), bit 0 (0x01) modified.
        /// </summary>
        protected virtual void Parse3270Attributes()
        {
            int attribute = System.Convert.ToInt32(mRawAttributeData);

            mProtected = (attribute & 0x20) != 0;
            mModified = (attribute & 0x01) != 0;

            int display = (attribute & 0x0C) >> 2;
            mHighIntensity = display == 2;
            mVisible = display != 3;

            if (mProtected)
                mFieldType = TextFieldType.Protected;
            else if ((attribute & 0x10) != 0)
                mFieldType = TextFieldType.InputNumeric;
            else
                mFieldType = TextFieldType.InputCharacter;
        }

        /// <summary>
        /// A 5250 field attribute as the HLLAPI field query gives it: in the layout of a 3270
        /// attribute byte.
        /// </summary>
        protected virtual void Parse5250Attributes()
        {
            Parse3270Attributes();
        }
    }
}
