/*
 * Runs a Drift session through `mAxContainer` from `DriftCOMBase`. Host and Windows keys are
 * converted to `enumKeyFID` and sent as function keys, while control sequences and key strings are
 * typed at the cursor. Container calls publish any exception before it propagates. The
 * screen-support methods, called by `DriftCOMScreen`, check that the container is initialized and
 * connected before cursor or field access.
 */
using System;
using System.Collections;
using RaltaRix.Adapters.Text.Host.Eltera.Drift.Common;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Diagnostics;
using SessionLib;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.COM
{
    public class DriftCOMSession : DriftCOMBase
    {
        /// <summary>
        /// Maps both `HostKeys` and Windows Forms `Keys` to `enumKeyFID`.
        /// </summary>
        private DriftCOMHostKeysConverter mKeysConverter;
        
        #region Properties
        public virtual string ConfigFile
        {
            get { return mConfigFile; }
        }

        public virtual string SessionName
        {
            get { return mSessionName; }
        }

        #endregion

        #region Constructor
        public DriftCOMSession(TextScreenDefinition screenDefinition, 
            bool supportsAsyncNotification, string configFile, string sessionName)
            : base(screenDefinition, supportsAsyncNotification, configFile, sessionName)
        {
            mKeysConverter = new DriftCOMHostKeysConverter();
            // Subscribes in the constructor, so errors raised from the container's first use
            // onward reach `OnDriftError`.
            mAxContainer.DriftError += OnDriftError;
        }

        #endregion

        #region Implementation of abstract methods
        protected override NativeScreen CreateNativeScreen(NativeSession session)
        {
            return new DriftCOMScreen(this);
        }

        #endregion

        #region Keyboard functions

        /// <summary>
        /// Control sequences and key strings skip key conversion and are sent as literal text at
        /// the cursor.
        /// </summary>
        public override void SendControlSequence(string controlSequence)
        {
            SendTextToCurrentPosition(controlSequence);
        }

        public override void SendKey(HostKeys key)
        {
            enumKeyFID keyValue = (enumKeyFID)mKeysConverter.ConvertTo(key, typeof(enumKeyFID));
            SendFunctionKey(keyValue);
        }

        public override void SendKeyString(string key)
        {
            SendTextToCurrentPosition(key);
        }

        public override void SendWin32Key(System.Windows.Forms.Keys key)
        {
            enumKeyFID keyValue = (enumKeyFID)mKeysConverter.ConvertTo(key, typeof(enumKeyFID));
            SendFunctionKey(keyValue);
        }

        /// <summary>
        /// Publishes the error, then throws it back into whatever code raised `DriftError`.
        /// </summary>
        public void OnDriftError(object sender, Exception ex)
        {
            Diagnostic.PublishException(ex);
            throw ex;
        }

        /// <summary>
        /// Publishes the failure and rethrows with its original stack trace.
        /// </summary>
        internal void SendFunctionKey(enumKeyFID keyId)
        {
            try
            {
                mAxContainer.SendFunctionKey(keyId);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                throw;
            }
        }


        internal void SendTextToCurrentPosition(string text)
        {
            try
            {
                mAxContainer.SendTextToCurrentPosition(text);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                throw;
            }
        }
        #endregion

        #region NativeScreen support methods

        internal string GetScreenText()
        {
            return mAxContainer.GetScreenText();
        }

        internal void SetCursorPosition(int position)
        {
            VerifyInitialized();
            mAxContainer.SetCursorPosition(position);
        }

        /// <summary>
        /// Moves the cursor first, then types; only the cursor step runs `VerifyInitialized`.
        /// </summary>
        internal void CopyTextToScreen(int position, string text)
        {
            SetCursorPosition(position);
            SendTextToCurrentPosition(text);
        }

        internal int GetCursorPosition()
        {
            VerifyInitialized();
            return mAxContainer.GetCursorPosition();
        }

        /// <summary>
        /// Returns the first entry, in list order, whose `StartOffset` is strictly greater than
        /// `startingPosition`, or null if the list is null or has no such entry. For fields at 10
        /// (width 5) and 40 (width 8), a start of 0 yields the field at 10 and moves the start to
        /// 15. The next call yields 40 and moves it to 48.
        /// </summary>
        internal NativeField FindNextField(ref int startingPosition)
        {
            VerifyInitialized();
            ArrayList list = mAxContainer.GetAxFieldInfo();
            NativeField nativeField = null;

            if (list != null)
            {
                foreach (Object item in list)
                {
                    AxFieldInfo fieldInfo = (AxFieldInfo)item;

                    if (fieldInfo.StartOffset > startingPosition)
                    {
                        // Width plus one is undone by the `DriftCOMField` constructor, which
                        // shortens the length by one after advancing the position.
                        nativeField = new DriftCOMField(fieldInfo.StartOffset,
                            fieldInfo.Width + 1, Screen, (byte)216);
                        startingPosition = fieldInfo.StartOffset + fieldInfo.Width;
                        break;
                    }
                }
            }

            return nativeField;
        }

        /// <summary>
        /// Checks initialization before connection; both failures throw `NativeException` with code
        /// 0 and a miscellaneous-error type.
        /// </summary>
        internal void VerifyInitialized()
        {
            if (!mAxContainer.IsInitialized)
            {
                throw new NativeException(0, NativeExceptionType.MiscellaneousError,
                    "AxSession instance not initialized");
            }

            if (!mAxContainer.IsConnected)
            {
                throw new NativeException(0, NativeExceptionType.MiscellaneousError,
                    "AxSession not connected");
            }
        }
        #endregion        
    }
}
