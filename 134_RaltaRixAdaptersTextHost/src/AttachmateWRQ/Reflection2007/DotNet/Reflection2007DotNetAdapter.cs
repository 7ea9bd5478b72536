using System;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.Common;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet
{
    /// <summary>
    /// Text adapter for the Reflection 2007 emulator, reached through its .NET API (Attachmate.Reflection):
    /// the session opens the Reflection session file SessionName in the workspace listening on PortNumber.
    /// </summary>
    public class Reflection2007DotNetAdapter : TextAdapter
    {
        #region Constructors
        public Reflection2007DotNetAdapter()
            : base()
        {
            mSupportsAsyncNotification = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the Reflection session file (*.rd3x) the adapter opens.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor(typeof(Reflection2007FileNameEditor), typeof(UITypeEditor))]
        public string SessionName
        {
            get { return mSessionName; }
            set { mSessionName = value; }
        }

        /// <summary>
        /// Gets or sets the port of the Reflection workspace the adapter starts or reaches.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int PortNumber
        {
            get { return mPortNumber; }
            set { mPortNumber = value; }
        }

        /// <summary>
        /// Gets or sets how long (milliseconds) to wait at most for the host screen to settle.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(3000)]
        public int ScreenSettleTimeout
        {
            get { return mScreenSettleTimeout; }
            set { mScreenSettleTimeout = value; }
        }

        /// <summary>
        /// Gets or sets how long (milliseconds) the host screen must stay unchanged to count as settled.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(100)]
        public int ScreenSettleTime
        {
            get { return mScreenSettleTime; }
            set { mScreenSettleTime = value; }
        }

        /// <summary>
        /// Gets whether the session raises screen change notifications itself.
        /// </summary>
        [Browsable(false)]
        public bool SupportsAsyncNotification
        {
            get { return mSupportsAsyncNotification; }
        }
        #endregion

        #region Methods
        public override bool ValidateProperties(out string errors)
        {
            if (mSessionName == null || mSessionName.Trim() == String.Empty)
            {
                errors = "SessionName cannot be blank";
                return false;
            }
            return base.ValidateProperties(out errors);
        }

        /// <summary>
        /// Builds the collection of screen definitions supported by this adapter
        /// </summary>
        protected internal override void BuildScreenDefinitions()
        {
            ScreenDefinitions.Add(Reflection2007DotNetHostType.TN3270m2, new TextScreenDefinition(24, 80, Reflection2007DotNetHostType.TN3270m2, true, false, true));
            ScreenDefinitions.Add(Reflection2007DotNetHostType.TN3270m3, new TextScreenDefinition(32, 80, Reflection2007DotNetHostType.TN3270m3, true, false, false));
            ScreenDefinitions.Add(Reflection2007DotNetHostType.TN3270m4, new TextScreenDefinition(43, 80, Reflection2007DotNetHostType.TN3270m4, true, false, false));
            ScreenDefinitions.Add(Reflection2007DotNetHostType.TN3270m5, new TextScreenDefinition(27, 132, Reflection2007DotNetHostType.TN3270m5, true, false, false));
            ScreenDefinitions.Add(Reflection2007DotNetHostType.TN5250m2, new TextScreenDefinition(24, 80, Reflection2007DotNetHostType.TN5250m2, true, false, false));
            ScreenDefinitions.Add(Reflection2007DotNetHostType.TN5250m5, new TextScreenDefinition(27, 132, Reflection2007DotNetHostType.TN5250m5, true, false, false));
            ScreenDefinitions.Add(Reflection2007DotNetHostType.UNIX, new TextScreenDefinition(24, 80, Reflection2007DotNetHostType.UNIX, false, true, false));
        }

        ///<inheritdoc/>
        protected override NativeSession CreateSession()
        {
            return new Reflection2007DotNetSession(this);
        }
        #endregion

        #region Data members
        protected string mSessionName;
        protected int mPortNumber;
        protected int mScreenSettleTimeout = 3000;
        protected int mScreenSettleTime = 100;
        #endregion
    }
}
