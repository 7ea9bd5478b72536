/*
 * Hosts an ActiveX session control on a hidden form and passes calls through to it. OnLoad
 * reparents the form to the message-only window, creates the control, wires its three events to
 * the container's handlers, adds it to the form and tells the container the form has started.
 * CloseForm clears the ready flag, tells the container the form has ended and closes the form.
 * Each access method first calls ValidateAxControl, which reports through the container while the
 * flag is off. It throws only when the control has never been created.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using AxSessionLib;
using SessionLib;
using RaltaRix;
using RaltaRix.Adapters.Text;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.Common
{
	/// <summary>
	/// Each instance owns one control. Calls must come after OnLoad has run and before CloseForm.
	/// </summary>
	public class AxSessionForm : Form
	{
        /// <summary>
        /// This field is set with an "as" cast, so it is null when the constructor gets any other
        /// type. OnLoad and the error paths all use it.
        /// </summary>
        AxSessionFormContainer mAxSessionFormContainer;
        /// <summary>
        /// This flag is true only between the end of OnLoad and the start of CloseForm.
        /// </summary>
        bool mInitialized;
        AxSessionLib.AxSession mAxControl;
        private IContainer components;

        public AxSessionForm(Object parentContainer)
            : base()
		{
			InitializeComponent();
            //hold a reference to the controlling session form
            mAxSessionFormContainer = parentContainer as AxSessionFormContainer;
		}

        protected override void OnLoad(EventArgs e)
        {
            // A window parented to HWND_MESSAGE is message-only. It is never shown but still
            // receives messages, so the ActiveX control can run without visible UI.
            RaltaRix.Interop.External.Windows.User.SetParent(this.Handle, RaltaRix.Interop.External.Windows.User.HWND_MESSAGE);
            mAxControl = new AxSessionLib.AxSession();
            mAxControl.GotData += new _DSessionEvents_GotDataEventHandler(mAxSessionFormContainer.OnGotData);
            mAxControl.GotDRIFTMessage += new _DSessionEvents_GotDRIFTMessageEventHandler(mAxSessionFormContainer.OnGotDRIFTMessage);
            mAxControl.GotResponse += new _DSessionEvents_GotResponseEventHandler(mAxSessionFormContainer.OnGotResponse);
            this.Controls.Add(mAxControl);
            // At this point mInitialized is still false. Any control call the container makes here
            // reports an error but does not throw, because mAxControl already exists.
            mAxSessionFormContainer.MonitorFormStarted();
            mInitialized = true;
            Diagnostic.TraceInfo(TraceCategory.TEXT, mAxSessionFormContainer.Session.Adapter,null,
                "OnLoad: Drift ActiveX started and initialized");
        }

        /// <summary>
        /// The flag is cleared first, so later calls report an error. Because mAxControl stays
        /// non-null, those calls do not throw.
        /// </summary>
        public void CloseForm()
        {
            mInitialized = false;
            mAxSessionFormContainer.MonitorFormEnded();
            this.Close();
        }

        /// <summary>
        /// Each member names one control property that SetAxProperty handles.
        /// </summary>
        public enum enumProperty
        {
            PROP_CFG,
            PROP_MODE,
            PROP_WAIT_FOR,
            PROP_MONITOR_TYPE,
            PROP_MONITOR_STRING,
            PROP_NEED_RESPONSE,
            PROP_ACK,
            PROP_TIME_OUT,
            PROP_ATTACH,
            PROP_CONNECT,
            PROP_LAUNCH_DRIFT,
            PROP_SCREEN_HEIGHT,
            PROP_SCREEN_WIDTH,
            PROP_CURSOR_ROW,
            PROP_CURSOR_COLUMN,
            PROP_SEND_KEY,
            PROP_SEND_TO,
            PROP_SEND_FUNCTION,
            PROP_SESSION,
            PROP_SESSION_HANDLE,
            PROP_CLOSE_SESSION
        }


        /// <summary>
        /// Returns the property's value as read before any write. A null value means read only, so
        /// no property can be set to null this way. The value must be boxed as the exact type cast
        /// below: passing 30 as an int for PROP_TIME_OUT throws InvalidCastException, while
        /// (short)30 works. Passing a value to a read-only property does nothing.
        /// </summary>
        public object SetAxProperty(enumProperty axProperty, object value)
        {
            ValidateAxControl();
            object returnValue = null;
            bool isSet = (value != null);
            switch (axProperty)
            {
                case enumProperty.PROP_CFG: returnValue = mAxControl.CFG; if (isSet) mAxControl.CFG = (string)value; break;
                case enumProperty.PROP_MODE: returnValue = mAxControl.Mode; /* is readonly */ break;
                case enumProperty.PROP_WAIT_FOR: returnValue = mAxControl.WaitFor; if (isSet) mAxControl.WaitFor = (enumXmitType)value; break;
                case enumProperty.PROP_MONITOR_TYPE: returnValue = mAxControl.MonitorType; if (isSet) mAxControl.MonitorType = (enumMonitorType)value; break;
                case enumProperty.PROP_MONITOR_STRING: returnValue = mAxControl.MonitorString; if (isSet) mAxControl.MonitorString = (string)value; break;
                case enumProperty.PROP_NEED_RESPONSE: returnValue = mAxControl.NeedResponse; if (isSet) mAxControl.NeedResponse = (bool)value; break;
                case enumProperty.PROP_ACK: returnValue = mAxControl.Ack; if (isSet) mAxControl.Ack = (short)value; break;
                case enumProperty.PROP_TIME_OUT: returnValue = mAxControl.TimeOut; if (isSet) mAxControl.TimeOut = (short)value; break;
                case enumProperty.PROP_ATTACH: returnValue = mAxControl.Attach; if (isSet) mAxControl.Attach = (bool)value; break;
                case enumProperty.PROP_CONNECT: returnValue = mAxControl.Connect; if (isSet) mAxControl.Connect = (enumConnectType)value; break;
                case enumProperty.PROP_LAUNCH_DRIFT: returnValue = mAxControl.LaunchDrift; if (isSet) mAxControl.LaunchDrift = (enumLaunchStates)value; break;
                case enumProperty.PROP_SCREEN_HEIGHT: returnValue = mAxControl.ScreenHeight; /* is readonly */ break;
                case enumProperty.PROP_SCREEN_WIDTH: returnValue = mAxControl.ScreenWidth;  /*is readonly*/ break;
                case enumProperty.PROP_CURSOR_ROW: returnValue = mAxControl.CursorRow; if (isSet) mAxControl.CursorRow = (short)value; break;
                case enumProperty.PROP_CURSOR_COLUMN: returnValue = mAxControl.CursorColumn; if (isSet) mAxControl.CursorColumn = (short)value; break;
                case enumProperty.PROP_SEND_KEY: returnValue = mAxControl.SendKey; if (isSet) mAxControl.SendKey = (enumSpecialKey)value; break;
                case enumProperty.PROP_SEND_TO: returnValue = mAxControl.SendTo; if (isSet) mAxControl.SendTo = (string)value; break;
                case enumProperty.PROP_SEND_FUNCTION: returnValue = mAxControl.SendFunction; if (isSet) mAxControl.SendFunction = (enumKeyFID)value; break;
                case enumProperty.PROP_SESSION: returnValue = mAxControl.Session; if (isSet) mAxControl.Session = (string)value; break;
                case enumProperty.PROP_SESSION_HANDLE: returnValue = mAxControl.SessHnd; if (isSet) mAxControl.SessHnd = (int)value; break;
                case enumProperty.PROP_CLOSE_SESSION: returnValue = mAxControl.CloseSession; if (isSet) mAxControl.CloseSession = (bool)value; break;
                // This branch is reached only for a value outside the enum's named members, such
                // as a cast integer. The method then returns null.
                default: Diagnostic.TraceError(TraceCategory.TEXT, mAxSessionFormContainer.Session.Adapter,null, String.Format("SetAxProperty: Property {0} not recognized",axProperty)); break;
            }
            
            return returnValue;
        }

        /// <summary>
        /// The arguments are narrowed to short before the call. The control writes the text back
        /// through the ref argument.
        /// </summary>
        public string GetScreenText(int row, int column, int size)
        {
            ValidateAxControl();
            string text = "";
            mAxControl.GetScreenText((short)row, (short)column, (short)size, ref text);
            return text;

        }

        /// <summary>
        /// Returns the control's status code unchanged.
        /// </summary>
        public short HAPIShutDown()
        {
            ValidateAxControl();
            return mAxControl.HAPIShutDown();
        }

        /// <summary>
        /// Control fields are numbered from 1 to FieldCount, and a count of 0 gives an empty list.
        /// Each entry's position is one less than the value the container returns for the field's
        /// row and column.
        /// </summary>
        public System.Collections.ArrayList GetAxFieldInfo()
        {
            ValidateAxControl();
            System.Collections.ArrayList fieldList = new System.Collections.ArrayList();
            short fieldCount = mAxControl.FieldCount;
            for (short index = 1; index <= fieldCount;++index)
            {
                fieldList.Add(new AxFieldInfo(index,
                    mAxControl.get_Field(index), 
                    mAxControl.get_FieldColumn(index),
                    mAxControl.get_FieldRow(index),
                    mAxControl.get_FieldWidth(index),
                    mAxSessionFormContainer.GetCursorPosition((int)mAxControl.get_FieldRow(index),(int)mAxControl.get_FieldColumn(index)) - 1));
            }
            //Sort the fields based on their Cursor position
            fieldList.Sort(new PositionSorter());
            return fieldList;
        }

        /// <summary>
        /// An index outside 1 to FieldCount is ignored without any report.
        /// </summary>
        public void SetAxField(short fieldIndex, string fieldText)
        {
            ValidateAxControl();
            if (fieldIndex > 0 && fieldIndex <= mAxControl.FieldCount)
            {
                mAxControl.set_Field(fieldIndex, fieldText);
            }
        }

        /// <summary>
        /// Reports through the container's error event. It throws only when the control has not
        /// been created yet; otherwise the caller carries on.
        /// </summary>
        void ValidateAxControl()
        {            
            if (!mInitialized)
            {
                // The error is raised with this form as the sender, even when the method then goes
                // on to throw.
                mAxSessionFormContainer.LaunchDriftErrorEvent(this, new Exception("AxSession control not initialized"));
                if (mAxControl == null)
                    throw new InvalidOperationException("AxSession control not created");
            }
        }



		/// <summary>
		/// Only the designer components are disposed here. The ActiveX control sits in Controls,
		/// and base Form disposal disposes child controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "AxSessionForm";
        }
        #endregion
    }
}
