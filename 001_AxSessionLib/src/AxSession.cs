/*
 * Hosts a COM ActiveX control inside Windows Forms by deriving from AxHost, and exposes the
 * control's dispatch interface as ordinary .NET properties, methods and events. AxHost calls
 * AttachInterfaces once the control exists, which stores the control's SessLib._DSession interface
 * in the ocx field. Every property and method then forwards to ocx, and throws
 * InvalidActiveXStateException while ocx is still null. For events, CreateSink builds an
 * AxSessionEventMulticaster around this instance and connects it to the control's _DSessionEvents
 * connection point, keeping the cookie so DetachSink can disconnect it later. The internal RaiseOn
 * methods fire the matching public events.
 */
using System;
using AxSessionLib;
using SessLib = SessionLib;

namespace AxSessionLib
{
    /// <summary>
    /// DefaultEvent makes GotDRIFTMessage the event the designer wires up when the control is
    /// double-clicked. ClsidAttribute gives the class id AxHost uses to create the COM object. It
    /// must name the same GUID as the string passed to the base constructor below, or designer and
    /// runtime would refer to different classes.
    /// </summary>
    [global::System.ComponentModel.DefaultEvent("GotDRIFTMessage")]
    [global::System.ComponentModel.DesignTimeVisible(true)]
    [global::System.Windows.Forms.AxHost.ClsidAttribute("{0446b53a-4c03-11d0-9178-02608c6a12ef}")]
    public class AxSession : global::System.Windows.Forms.AxHost
    {
        /// <summary>
        /// The sink object created in CreateSink and handed to the connection point. It is kept in
        /// a field so it stays referenced for as long as the connection is live. It is null until
        /// CreateSink has run successfully.
        /// </summary>
        private AxSessionEventMulticaster eventMulticaster;

        /// <summary>
        /// Token returned when CreateSink advises the connection point, and the only handle
        /// DetachSink has for undoing it. It stays null if CreateSink failed before assigning it.
        /// </summary>
        private global::System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Only records the class id, which is the same GUID as in ClsidAttribute but without
        /// braces. The COM object is not created here; AxHost creates it later, and until then ocx
        /// is null and every forwarding member below throws.
        /// </summary>
        public AxSession() : base("0446b53a-4c03-11d0-9178-02608c6a12ef")
        {
            // Registers AboutBox as the handler AxHost uses for its about-box verb. Because
            // AboutBox itself checks ocx, invoking the verb before the control is attached throws
            // InvalidActiveXStateException rather than failing silently.
            SetAboutBoxDelegate(new System.Windows.Forms.AxHost.AboutBoxDelegate(AboutBox));
        }

        /// <summary>
        /// Forwards the string Session to the control. The same shape repeats for every property
        /// down to Justification. DesignerSerializationVisibility.Hidden keeps the designer from
        /// writing the value into the form's designer code, so it exists only on the live control
        /// and must be set at run time. DispId carries the member's dispatch id. The ids are not in
        /// declaration order, so a property added or moved here must keep the id the control uses
        /// for it.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(10)]
        public virtual string Session
        {
            get
            {
                // ocx is null before AttachInterfaces has run, or if its cast failed. The
                // exception names the property and says PropertyGet, so the message shows which
                // access was attempted too early.
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Session", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Nothing is cached here. Every read is a call into the COM object, so a loop that
                // reads this property repeatedly crosses into the control each time.
                return ocx.Session;
            }
            set
            {
                if (ocx == null)
                {
                    // Same guard as the getter, but it reports PropertySet so a failing write can
                    // be told apart from a failing read.
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Session", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The value is handed to the control unchanged. Any checking or rejection of the
                // value is up to the control, and an exception it raises propagates to the caller.
                ocx.Session = (value);
            }
        }

        /// <summary>
        /// Forwards the string CFG under DispId 11. It uses the same null guard and direct
        /// pass-through as Session, with no conversion on either side.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(11)]
        public virtual string CFG
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CFG", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.CFG;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CFG", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.CFG = (value);
            }
        }

        /// <summary>
        /// Forwards the string FileTransferType under DispId 12. Note that its type is string,
        /// while the other file-transfer properties further down use bool, int, short or SessLib
        /// enums.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(12)]
        public virtual string FileTransferType
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferType", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferType;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferType", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferType = (value);
            }
        }

        /// <summary>
        /// Forwards the bool StartWithNone under DispId 13. Reads and writes are each a single call
        /// into the control.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(13)]
        public virtual bool StartWithNone
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("StartWithNone", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.StartWithNone;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("StartWithNone", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.StartWithNone = (value);
            }
        }

        /// <summary>
        /// TimeOut is a short (range −32768 to 32767), unlike CommandTimeOut, which is an int. An
        /// int value needs an explicit cast. For example, unchecked (short)40000 wraps to 40000 −
        /// 65536 = −25536, and in a checked context the same cast throws OverflowException before
        /// the setter is reached.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(14)]
        public virtual short TimeOut
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("TimeOut", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.TimeOut;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("TimeOut", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.TimeOut = (value);
            }
        }

        /// <summary>
        /// The type is SessLib.enumXmitType, taken from the interop library aliased as SessLib. C#
        /// enums accept any value of their underlying type, so the wrapper does not check that a
        /// value is one of the named members before forwarding it.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(15)]
        public virtual SessLib.enumXmitType WaitFor
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("WaitFor", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.WaitFor;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("WaitFor", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.WaitFor = (value);
            }
        }

        /// <summary>
        /// Forwards the bool CloseSession under DispId 16. What a write does inside the control is
        /// not visible here; the wrapper only passes the value on.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(16)]
        public virtual bool CloseSession
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CloseSession", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.CloseSession;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CloseSession", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.CloseSession = (value);
            }
        }

        /// <summary>
        /// Forwards the bool PutScreenNow under DispId 17. Reading it returns whatever value the
        /// control currently holds, read fresh on each access.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(17)]
        public virtual bool PutScreenNow
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("PutScreenNow", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.PutScreenNow;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("PutScreenNow", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.PutScreenNow = (value);
            }
        }

        /// <summary>
        /// DispId jumps from 17 to 22 here. Ids 18 to 21 belong to ErrorFilter, LockKeyboard,
        /// MaskTrapKeys and MaskTrapFunction, which are declared much further down. LaunchDrift
        /// uses SessLib.enumLaunchStates and is forwarded unchanged.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(22)]
        public virtual SessLib.enumLaunchStates LaunchDrift
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("LaunchDrift", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.LaunchDrift;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("LaunchDrift", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.LaunchDrift = (value);
            }
        }

        /// <summary>
        /// Forwards the bool EnableDRIFT under DispId 23. It has the same guard and pass-through as
        /// the neighbouring EnableSession.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(23)]
        public virtual bool EnableDRIFT
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableDRIFT", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.EnableDRIFT;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableDRIFT", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.EnableDRIFT = (value);
            }
        }

        /// <summary>
        /// Forwards the bool EnableSession under DispId 24.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(24)]
        public virtual bool EnableSession
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableSession", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.EnableSession;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableSession", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.EnableSession = (value);
            }
        }

        /// <summary>
        /// DRIFTSize and SessionSize, just below, share the enum type SessLib.enumAPPTYPE. A value
        /// read from one can therefore be assigned to the other without a cast.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(25)]
        public virtual SessLib.enumAPPTYPE DRIFTSize
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DRIFTSize", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.DRIFTSize;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DRIFTSize", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.DRIFTSize = (value);
            }
        }

        /// <summary>
        /// Forwards SessionSize, an enumAPPTYPE, under DispId 26.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(26)]
        public virtual SessLib.enumAPPTYPE SessionSize
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SessionSize", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SessionSize;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SessionSize", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SessionSize = (value);
            }
        }

        /// <summary>
        /// Mode uses SessLib.enumEnqModeReturn and is readable and writable like the others. Both
        /// directions go straight to the control.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(27)]
        public virtual SessLib.enumEnqModeReturn Mode
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Mode", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Mode;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Mode", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Mode = (value);
            }
        }

        /// <summary>
        /// SessHnd is an int. The doubled parentheses in its guards mean the same as the single
        /// ones used elsewhere, so the check is identical to the other properties.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(28)]
        public virtual int SessHnd
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SessHnd", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SessHnd;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SessHnd", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SessHnd = (value);
            }
        }

        /// <summary>
        /// CommandTimeOut is an int, while TimeOut above is a short. The two are separate members
        /// on the control with DispIds 29 and 14, and setting one does not touch the other.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(29)]
        public virtual int CommandTimeOut
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CommandTimeOut", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.CommandTimeOut;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CommandTimeOut", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.CommandTimeOut = (value);
            }
        }

        /// <summary>
        /// Ack opens a group with DispIds 1 to 8 whose declarations follow DispId 29.
        /// MonitorString, with DispId 9, is declared later, after Attach. Ack is a short and is
        /// forwarded unchanged.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(1)]
        public virtual short Ack
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Ack", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Ack;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Ack", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Ack = (value);
            }
        }

        /// <summary>
        /// MonitorType uses SessLib.enumMonitorType, passed through without range checking.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(2)]
        public virtual SessLib.enumMonitorType MonitorType
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorType", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonitorType;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorType", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonitorType = (value);
            }
        }

        /// <summary>
        /// MonitorTop, MonitorLeft, MonitorBottom and MonitorRight are four independent shorts with
        /// DispIds 3 to 6. Setting all four makes four separate calls into the control; the wrapper
        /// does not group them into one update.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(3)]
        public virtual short MonitorTop
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorTop", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonitorTop;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorTop", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonitorTop = (value);
            }
        }

        /// <summary>
        /// Forwards the short MonitorLeft under DispId 4. It is independent of the other three
        /// edges.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(4)]
        public virtual short MonitorLeft
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorLeft", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonitorLeft;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorLeft", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonitorLeft = (value);
            }
        }

        /// <summary>
        /// Forwards the short MonitorBottom under DispId 5. The wrapper does not compare it with
        /// MonitorTop; any relation between them is left to the control.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(5)]
        public virtual short MonitorBottom
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorBottom", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonitorBottom;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorBottom", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonitorBottom = (value);
            }
        }

        /// <summary>
        /// Forwards the short MonitorRight under DispId 6. The wrapper does not compare it with
        /// MonitorLeft.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(6)]
        public virtual short MonitorRight
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorRight", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonitorRight;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorRight", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonitorRight = (value);
            }
        }

        /// <summary>
        /// MonFldBegin and MonFldEnd are separate shorts with DispIds 7 and 8. Each is passed
        /// through as given, and any required relation between the two values is left to the
        /// control.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(7)]
        public virtual short MonFldBegin
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonFldBegin", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonFldBegin;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonFldBegin", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonFldBegin = (value);
            }
        }

        /// <summary>
        /// Forwards the short MonFldEnd under DispId 8.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(8)]
        public virtual short MonFldEnd
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonFldEnd", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonFldEnd;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonFldEnd", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonFldEnd = (value);
            }
        }

        /// <summary>
        /// ScreenWidth and ScreenHeight, DispIds 30 and 31, are shorts. Like every other property
        /// here they have both a getter and a setter, and both forward unchanged.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(30)]
        public virtual short ScreenWidth
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ScreenWidth", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ScreenWidth;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ScreenWidth", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ScreenWidth = (value);
            }
        }

        /// <summary>
        /// Forwards the short ScreenHeight under DispId 31.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(31)]
        public virtual short ScreenHeight
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ScreenHeight", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ScreenHeight;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ScreenHeight", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ScreenHeight = (value);
            }
        }

        /// <summary>
        /// CursorRow, CursorColumn and CursorFieldIndex, DispIds 32 to 34, are shorts that are read
        /// and written one call at a time. Moving the cursor to a row and column therefore takes
        /// two separate writes.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(32)]
        public virtual short CursorRow
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorRow", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.CursorRow;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorRow", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.CursorRow = (value);
            }
        }

        /// <summary>
        /// Forwards the short CursorColumn under DispId 33.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(33)]
        public virtual short CursorColumn
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorColumn", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.CursorColumn;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorColumn", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.CursorColumn = (value);
            }
        }

        /// <summary>
        /// Forwards the short CursorFieldIndex under DispId 34. It is a short, like the index
        /// parameter of get_Field and the get_FieldRow, get_FieldColumn and get_FieldWidth methods.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(34)]
        public virtual short CursorFieldIndex
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorFieldIndex", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.CursorFieldIndex;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorFieldIndex", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.CursorFieldIndex = (value);
            }
        }

        /// <summary>
        /// SelRow and SelColumn are shorts, while SelLength, just below, is an int. Code that
        /// computes a length from row and column values must widen before assigning SelLength, and
        /// narrow explicitly when going the other way.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(35)]
        public virtual short SelRow
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelRow", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SelRow;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelRow", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SelRow = (value);
            }
        }

        /// <summary>
        /// Forwards the short SelColumn under DispId 36.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(36)]
        public virtual short SelColumn
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelColumn", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SelColumn;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelColumn", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SelColumn = (value);
            }
        }

        /// <summary>
        /// SelLength is an int, under DispId 37. Its setter assigns value without the parentheses
        /// used elsewhere, which makes no difference.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(37)]
        public virtual int SelLength
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelLength", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SelLength;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelLength", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SelLength = value;
            }
        }

        /// <summary>
        /// SelText, a string under DispId 38, is forwarded unchanged in both directions.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(38)]
        public virtual string SelText
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelText", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SelText;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SelText", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SelText = (value);
            }
        }

        /// <summary>
        /// FieldCount is a short, the same type as the index parameter of get_Field and the field
        /// geometry methods.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(39)]
        public virtual short FieldCount
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FieldCount", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FieldCount;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FieldCount", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FieldCount = (value);
            }
        }

        /// <summary>
        /// Attach is a bool under DispId 40. Despite its name it is a plain forwarded property and
        /// is unrelated to AttachInterfaces, which is the AxHost hook that sets ocx.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(40)]
        public virtual bool Attach
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Attach", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Attach;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Attach", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Attach = (value);
            }
        }

        /// <summary>
        /// MonitorString has DispId 9, which completes the 1 to 8 Monitor group above even though
        /// it is declared after Attach.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(9)]
        public virtual string MonitorString
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorString", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MonitorString;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MonitorString", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MonitorString = (value);
            }
        }

        /// <summary>
        /// ErrorFilter uses SessLib.enumHapiErrType. HAPIGetDriftErrorMsg takes its filter as a
        /// plain int, so passing this property's value there needs an explicit cast, because enums
        /// do not convert implicitly to int.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(18)]
        public virtual SessLib.enumHapiErrType ErrorFilter
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ErrorFilter", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ErrorFilter;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ErrorFilter", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ErrorFilter = (value);
            }
        }

        /// <summary>
        /// Connect uses SessLib.enumConnectType under DispId 41 and is forwarded unchanged.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(41)]
        public virtual SessLib.enumConnectType Connect
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Connect", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Connect;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Connect", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Connect = (value);
            }
        }

        /// <summary>
        /// Forwards the bool Listen under DispId 42.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(42)]
        public virtual bool Listen
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Listen", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Listen;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Listen", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Listen = (value);
            }
        }

        /// <summary>
        /// Forwards the bool NeedResponse under DispId 43. The GotResponse event is raised only
        /// through RaiseOnGotResponse, not by this setter.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(43)]
        public virtual bool NeedResponse
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("NeedResponse", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.NeedResponse;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("NeedResponse", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.NeedResponse = value;
            }
        }

        /// <summary>
        /// SendKey uses SessLib.enumSpecialKey under DispId 44. A write is a single call into the
        /// control, and the value is not checked here.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(44)]
        public virtual SessLib.enumSpecialKey SendKey
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SendKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SendKey;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SendKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SendKey = value;
            }
        }

        /// <summary>
        /// Forwards the string SendTo under DispId 45. Its getter and setter guards differ only in
        /// parentheses.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(45)]
        public virtual string SendTo
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SendTo", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SendTo;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SendTo", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SendTo = value;
            }
        }

        /// <summary>
        /// SendFunction uses SessLib.enumKeyFID under DispId 46.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(46)]
        public virtual SessLib.enumKeyFID SendFunction
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SendFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SendFunction;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SendFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SendFunction = (value);
            }
        }

        /// <summary>
        /// LockKeyboard, MaskTrapKeys and MaskTrapFunction carry DispIds 19 to 21, filling part of
        /// the gap left between 17 and 22 near the top of the class.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(19)]
        public virtual bool LockKeyboard
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("LockKeyboard", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.LockKeyboard;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("LockKeyboard", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.LockKeyboard = (value);
            }
        }

        /// <summary>
        /// Forwards the bool MaskTrapKeys under DispId 20.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(20)]
        public virtual bool MaskTrapKeys
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MaskTrapKeys", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MaskTrapKeys;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MaskTrapKeys", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MaskTrapKeys = value;
            }
        }

        /// <summary>
        /// Forwards the bool MaskTrapFunction under DispId 21.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(21)]
        public virtual bool MaskTrapFunction
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MaskTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.MaskTrapFunction;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("MaskTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.MaskTrapFunction = value;
            }
        }

        /// <summary>
        /// Version is a string under DispId 47 with both a getter and a setter, and both forward
        /// unchanged. It is separate from the HAPIVersion and HAPIApiVersion methods, which return
        /// int.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(47)]
        public virtual string Version
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Version", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Version;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Version", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Version = value;
            }
        }

        /// <summary>
        /// ClearTrapKeys, EnableTrapKey, DefineTrapKey and DeleteTrapKey use DispIds 48 to 51. The
        /// trap function group with DispIds 52 to 55 follows with the same types in the same order:
        /// two bools, then two ints.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(48)]
        public virtual bool ClearTrapKeys
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ClearTrapKeys", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ClearTrapKeys;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ClearTrapKeys", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ClearTrapKeys = value;
            }
        }

        /// <summary>
        /// Forwards the bool EnableTrapKey under DispId 49.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(49)]
        public virtual bool EnableTrapKey
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableTrapKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.EnableTrapKey;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableTrapKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.EnableTrapKey = value;
            }
        }

        /// <summary>
        /// DefineTrapKey is an int under DispId 50. Each assignment is one call into the control.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(50)]
        public virtual int DefineTrapKey
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DefineTrapKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.DefineTrapKey;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DefineTrapKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.DefineTrapKey = value;
            }
        }

        /// <summary>
        /// DeleteTrapKey is an int under DispId 51. Its getter and setter guards differ only in
        /// parentheses.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(51)]
        public virtual int DeleteTrapKey
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DeleteTrapKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.DeleteTrapKey;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DeleteTrapKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.DeleteTrapKey = value;
            }
        }

        /// <summary>
        /// ClearTrapFunctions is a bool under DispId 52 and is the first of the trap function
        /// group, which mirrors the trap key group above.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(52)]
        public virtual bool ClearTrapFunctions
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ClearTrapFunctions", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ClearTrapFunctions;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("ClearTrapFunctions", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ClearTrapFunctions = value;
            }
        }

        /// <summary>
        /// Forwards the bool EnableTrapFunction under DispId 53.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(53)]
        public virtual bool EnableTrapFunction
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.EnableTrapFunction;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.EnableTrapFunction = value;
            }
        }

        /// <summary>
        /// DefineTrapFunction is an int under DispId 54.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(54)]
        public virtual int DefineTrapFunction
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DefineTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.DefineTrapFunction;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DefineTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.DefineTrapFunction = value;
            }
        }

        /// <summary>
        /// DeleteTrapFunction is an int under DispId 55.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(55)]
        public virtual int DeleteTrapFunction
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DeleteTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.DeleteTrapFunction;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("DeleteTrapFunction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.DeleteTrapFunction = value;
            }
        }

        /// <summary>
        /// FileTransferConnect starts the file-transfer group with DispIds 56 to 67. Each member in
        /// that group is a separate forwarded property, and the wrapper enforces no order among
        /// them.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(56)]
        public virtual bool FileTransferConnect
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferConnect", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferConnect;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferConnect", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferConnect = value;
            }
        }

        /// <summary>
        /// FileTransferParamValue is an int, while FileTransferParamStr and
        /// FileTransferUpdateParam, below, are strings.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(57)]
        public virtual int FileTransferParamValue
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferParamValue", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferParamValue;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferParamValue", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferParamValue = value;
            }
        }

        /// <summary>
        /// Forwards the string FileTransferParamStr under DispId 58.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(58)]
        public virtual string FileTransferParamStr
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferParamStr", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferParamStr;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferParamStr", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferParamStr = value;
            }
        }

        /// <summary>
        /// Forwards the string FileTransferUpdateParam under DispId 59.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(59)]
        public virtual string FileTransferUpdateParam
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferUpdateParam", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferUpdateParam;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferUpdateParam", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferUpdateParam = (value);
            }
        }

        /// <summary>
        /// FileTransferExecute uses SessLib.enumFTPActions and FileTransferCommand uses
        /// SessLib.enumFTPCommands. These are two different enum types, so a value of one cannot be
        /// assigned to the other without a cast.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(60)]
        public virtual SessLib.enumFTPActions FileTransferExecute
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferExecute", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferExecute;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferExecute", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferExecute = (value);
            }
        }

        /// <summary>
        /// Forwards FileTransferCommand, an enumFTPCommands, under DispId 61.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(61)]
        public virtual SessLib.enumFTPCommands FileTransferCommand
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferCommand", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferCommand;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferCommand", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferCommand = (value);
            }
        }

        /// <summary>
        /// Forwards the string FileTransferList under DispId 62.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(62)]
        public virtual string FileTransferList
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferList", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferList;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferList", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferList = value;
            }
        }

        /// <summary>
        /// Forwards the bool FileTransferGauge under DispId 63.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(63)]
        public virtual bool FileTransferGauge
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferGauge", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferGauge;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferGauge", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferGauge = (value);
            }
        }

        /// <summary>
        /// Forwards the bool FileTransferAutoDisconnect under DispId 64.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(64)]
        public virtual bool FileTransferAutoDisconnect
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferAutoDisconnect", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferAutoDisconnect;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferAutoDisconnect", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferAutoDisconnect = (value);
            }
        }

        /// <summary>
        /// FileTransferDefaultAction is a plain short under DispId 65, not one of the SessLib
        /// enums, so any short value is accepted and passed on.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(65)]
        public virtual short FileTransferDefaultAction
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferDefaultAction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferDefaultAction;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferDefaultAction", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferDefaultAction = (value);
            }
        }

        /// <summary>
        /// Forwards the bool WantFileTransferProgress under DispId 66.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(66)]
        public virtual bool WantFileTransferProgress
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("WantFileTransferProgress", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.WantFileTransferProgress;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("WantFileTransferProgress", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.WantFileTransferProgress = value;
            }
        }

        /// <summary>
        /// Forwards the string FileTransferCommandData under DispId 67.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(67)]
        public virtual string FileTransferCommandData
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferCommandData", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.FileTransferCommandData;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("FileTransferCommandData", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.FileTransferCommandData = value;
            }
        }

        /// <summary>
        /// RtmTriggerOp and RtmTriggerKey are ints under DispIds 68 and 69, forwarded without
        /// conversion.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(68)]
        public virtual int RtmTriggerOp
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("RtmTriggerOp", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.RtmTriggerOp;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("RtmTriggerOp", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.RtmTriggerOp = value;
            }
        }

        /// <summary>
        /// Forwards the int RtmTriggerKey under DispId 69.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(69)]
        public virtual int RtmTriggerKey
        {
            get
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("RtmTriggerKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.RtmTriggerKey;
            }
            set
            {
                if ((ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("RtmTriggerKey", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.RtmTriggerKey = value;
            }
        }

        /// <summary>
        /// Justification uses SessLib.enumScreenFieldMode and has the highest dispatch id in the
        /// class, 70.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(70)]
        public virtual SessLib.enumScreenFieldMode Justification
        {
            get
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Justification", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Justification;
            }
            set
            {
                if (ocx == null)
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Justification", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Justification = value;
            }
        }

        // Property which will be visible in the property browser.

        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.ComAliasName("System.UInt32")]
        [global::System.Runtime.InteropServices.DispId(-513)]
        public override global::System.Drawing.Color ForeColor
        {
            // Unlike the control-specific properties, this getter never throws. When ocx exists
            // and PropsValid reports that the control's properties can be read, it converts the
            // control's OLE color. Otherwise it returns the Windows Forms value held by the base
            // class. DispId −513 is the standard COM foreground color id, and ComAliasName marks
            // the COM value as a 32-bit unsigned OLE color.
            get
            {
                if ((ocx != null) && PropsValid())
                {
                    return global::System.Windows.Forms.AxHost.GetColorFromOleColor(ocx.ForeColor);
                }
                return base.ForeColor;
            }
            set
            {
                // The base value is set first, so the Windows Forms side holds the color even when
                // no control is attached. The value is pushed to the control only if ocx already
                // exists; this setter does nothing more when ocx is null.
                base.ForeColor = value;
                if (ocx != null)
                {
                    // Converts to an OLE color, which stores red in the low byte. For example,
                    // Color.Red (ARGB FF,FF,00,00) becomes 0x000000FF.
                    ocx.ForeColor = (global::System.Windows.Forms.AxHost.GetOleColorFromColor(value));
                }
            }
        }

        // Property which will be visible in the property browser.

        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.ComAliasName("System.UInt32")]
        [global::System.Runtime.InteropServices.DispId(-501)]
        public override global::System.Drawing.Color BackColor
        {
            // Same rules as ForeColor. It reads the control only when ocx is set and PropsValid is
            // true, and otherwise falls back to base.BackColor. −501 is the standard COM
            // background color id.
            get
            {
                if ((ocx != null) && PropsValid())
                {
                    // The reverse conversion, from an OLE color to Color. For example, 0x000000FF
                    // comes back as red.
                    return global::System.Windows.Forms.AxHost.GetColorFromOleColor(ocx.BackColor);
                }
                return base.BackColor;
            }
            set
            {
                // Stores the color in the base class before touching the control. The getter above
                // then returns it while no control is attached.
                base.BackColor = value;
                if (ocx != null)
                {
                    ocx.BackColor = (global::System.Windows.Forms.AxHost.GetOleColorFromColor(value));
                }
            }
        }

        /// <summary>
        /// GotDRIFTMessage is the DefaultEvent from the class attributes. None of these events is
        /// raised directly in this class except through the matching internal RaiseOn methods,
        /// which do nothing when no handler is subscribed.
        /// </summary>
        public event _DSessionEvents_GotDRIFTMessageEventHandler GotDRIFTMessage;
        public event _DSessionEvents_GotDataEventHandler GotData;
        public event _DSessionEvents_GotDRIFTErrorEventHandler GotDRIFTError;
        public event _DSessionEvents_GotTrapKeyEventHandler GotTrapKey;
        public event _DSessionEvents_GotTrapFunctionEventHandler GotTrapFunction;
        public event _DSessionEvents_GotResponseEventHandler GotResponse;
        public event _DSessionEvents_FileTransferCmdDoneEventHandler FileTransferCmdDone;
        /// <summary>
        /// FileTransferExeDone and FileTransferUnload use plain EventHandler, so their handlers
        /// receive EventArgs with no data. The other events use dedicated handler types with their
        /// own argument classes.
        /// </summary>
        public event EventHandler FileTransferExeDone;
        public event _DSessionEvents_FileTransferEndEventHandler FileTransferEnd;
        public event _DSessionEvents_FileTransferErrorEventHandler FileTransferError;
        public event _DSessionEvents_FileTransferProcessedEventHandler FileTransferProcessed;
        public event _DSessionEvents_FileTransferRetriesEventHandler FileTransferRetries;
        public event _DSessionEvents_FileTransferStartEventHandler FileTransferStart;
        public event EventHandler FileTransferUnload;

        /// <summary>
        /// C# cannot declare a named property that takes an index, so the control's indexed Field
        /// is exposed as a get_/set_ method pair taking a short index. The guard reports
        /// MethodInvoke rather than PropertyGet, and the text is returned as the control gives it.
        /// </summary>
        public virtual string get_Field(short index)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("get_Field", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            string ret_val = ocx.get_Field(index);
            return ret_val;
        }

        /// <summary>
        /// param0 is the new text for the field at index. The call returns nothing, so any failure
        /// can surface only as an exception from the control.
        /// </summary>
        public virtual void set_Field(short index, string param0)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("set_Field", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.set_Field(index, param0);
        }

        /// <summary>
        /// Returns the control's short result unchanged. The wrapper does not interpret the code,
        /// so the caller must check it.
        /// </summary>
        public virtual short HAPIShutDown()
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIShutDown", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.HAPIShutDown();
            return ret_val;
        }

        /// <summary>
        /// Returns the control's int result directly. It is separate from the Version string
        /// property and from HAPIVersion below.
        /// </summary>
        public virtual int HAPIApiVersion()
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIApiVersion", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int ret_val = ocx.HAPIApiVersion();
            return ret_val;
        }

        /// <summary>
        /// Returns the control's int HAPIVersion result unchanged.
        /// </summary>
        public virtual int HAPIVersion()
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIVersion", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int ret_val = ocx.HAPIVersion();
            return ret_val;
        }

        /// <summary>
        /// Returns the short result of HAPIBringDriftToTop without interpreting it.
        /// </summary>
        public virtual short HAPIBringDriftToTop()
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIBringDriftToTop", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.HAPIBringDriftToTop();
            return ret_val;
        }

        /// <summary>
        /// Returns the short result of HAPIBringSessionToTop without interpreting it.
        /// </summary>
        public virtual short HAPIBringSessionToTop()
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIBringSessionToTop", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.HAPIBringSessionToTop();
            return ret_val;
        }

        /// <summary>
        /// sErrMsg and pnNrChars are passed by ref, so the control can write back a message and a
        /// character count, and C# requires both to be assigned before the call. The short return
        /// value is separate from those outputs. lErrorFilter is an int, so an ErrorFilter value
        /// must be cast.
        /// </summary>
        public virtual short HAPIGetDriftErrorMsg(int lErrorMsgID, int lErrorFilter, ref string sErrMsg, ref short pnNrChars)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIGetDriftErrorMsg", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.HAPIGetDriftErrorMsg(lErrorMsgID, lErrorFilter, ref sErrMsg, ref pnNrChars);
            return ret_val;
        }

        /// <summary>
        /// Passes a short command and an int hold time straight through, and returns the control's
        /// short result unchanged.
        /// </summary>
        public virtual short HAPIQueueSession(short iCommand, int lHoldTime)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIQueueSession", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.HAPIQueueSession(iCommand, lHoldTime);
            return ret_val;
        }

        /// <summary>
        /// lpiSessCount is passed by ref so the control can write a count back. It must be assigned
        /// before the call, and the short return value is a separate result.
        /// </summary>
        public virtual short HAPIQueueInfo(short iInfoCommand, ref short lpiSessCount)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("HAPIQueueInfo", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.HAPIQueueInfo(iInfoCommand, ref lpiSessCount);
            return ret_val;
        }

        /// <summary>
        /// get_FieldRow, get_FieldColumn and get_FieldWidth each take a short index and make their
        /// own call. Reading the row, column and width of one field therefore costs three calls
        /// into the control.
        /// </summary>
        public virtual short get_FieldRow(short index)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("get_FieldRow", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.get_FieldRow(index);
            return ret_val;
        }

        /// <summary>
        /// Returns the column of the field at index, as reported by the control.
        /// </summary>
        public virtual short get_FieldColumn(short index)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("get_FieldColumn", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.get_FieldColumn(index);
            return ret_val;
        }

        /// <summary>
        /// Returns the width of the field at index, as reported by the control.
        /// </summary>
        public virtual short get_FieldWidth(short index)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("get_FieldWidth", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            short ret_val = ocx.get_FieldWidth(index);
            return ret_val;
        }

        /// <summary>
        /// Returns nothing directly; the text arrives through the ref parameter sScreenText, which
        /// must be assigned before the call. nRow, nColumn and nSize are shorts forwarded as given,
        /// with no range check here.
        /// </summary>
        public virtual void GetScreenText(short nRow, short nColumn, short nSize, ref string sScreenText)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("GetScreenText", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.GetScreenText(nRow, nColumn, nSize, ref sScreenText);
        }

        /// <summary>
        /// Writes sScreenText at nRow and nColumn through the control. Unlike GetScreenText, the
        /// text is passed by value.
        /// </summary>
        public virtual void PutScreenText(short nRow, short nColumn, string sScreenText)
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("PutScreenText", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.PutScreenText(nRow, nColumn, sScreenText);
        }

        /// <summary>
        /// Also serves as the about-box delegate registered in the constructor. Like the other
        /// methods, it throws InvalidActiveXStateException while ocx is null.
        /// </summary>
        public virtual void AboutBox()
        {
            if (ocx == null)
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("AboutBox", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.AboutBox();
        }

        /// <summary>
        /// AxHost calls this to hook up events. It creates the sink from this instance and advises
        /// the control's _DSessionEvents connection point, and the cookie it gets back is what
        /// DetachSink later undoes. Any exception is swallowed. In that case no events arrive, but
        /// properties and methods still work.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                eventMulticaster = new AxSessionEventMulticaster(this);
                // If ocx is null here, for example because AttachInterfaces failed, this
                // constructor throws. The catch below absorbs that, and cookie stays null.
                cookie = new global::System.Windows.Forms.AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(SessLib._DSessionEvents));
            }
            catch (global::System.Exception)
            {
            }
        }

        /// <summary>
        /// Ends the event connection made in CreateSink. If CreateSink never set cookie, the call
        /// on null throws, and the catch absorbs it, so detaching is always silent.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                cookie.Disconnect();
            }
            catch (global::System.Exception)
            {
            }
        }

        /// <summary>
        /// AxHost calls this once the COM object exists. The cast asks the object for the _DSession
        /// interface. If the cast fails, the exception is swallowed and ocx stays null, so every
        /// forwarding member throws InvalidActiveXStateException and the color properties fall back
        /// to their base values.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                ocx = (SessLib._DSession)(GetOcx());
            }
            catch (global::System.Exception)
            {
            }
        }

        /// <summary>
        /// Internal, so code in this assembly can raise the event; nothing in this class calls it.
        /// The null check turns raising with no subscribers into a no-op. sender is passed through
        /// as given and is not replaced with this.
        /// </summary>
        internal void RaiseOnGotDRIFTMessage(object sender, _DSessionEvents_GotDRIFTMessageEvent e)
        {
            if (GotDRIFTMessage != null)
            {
                GotDRIFTMessage(sender, e);
            }
        }

        /// <summary>
        /// Raises GotData with the caller's sender and argument object, or does nothing if no
        /// handler is attached.
        /// </summary>
        internal void RaiseOnGotData(object sender, _DSessionEvents_GotDataEvent e)
        {
            if (GotData != null)
            {
                GotData(sender, e);
            }
        }

        /// <summary>
        /// Raises GotDRIFTError, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnGotDRIFTError(object sender, _DSessionEvents_GotDRIFTErrorEvent e)
        {
            if (GotDRIFTError != null)
            {
                GotDRIFTError(sender, e);
            }
        }

        /// <summary>
        /// Raises GotTrapKey, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnGotTrapKey(object sender, _DSessionEvents_GotTrapKeyEvent e)
        {
            if (GotTrapKey != null)
            {
                GotTrapKey(sender, e);
            }
        }

        /// <summary>
        /// Raises GotTrapFunction, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnGotTrapFunction(object sender, _DSessionEvents_GotTrapFunctionEvent e)
        {
            if (GotTrapFunction != null)
            {
                GotTrapFunction(sender, e);
            }
        }

        /// <summary>
        /// Raises GotResponse, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnGotResponse(object sender, _DSessionEvents_GotResponseEvent e)
        {
            if (GotResponse != null)
            {
                GotResponse(sender, e);
            }
        }

        /// <summary>
        /// Raises FileTransferCmdDone, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnFileTransferCmdDone(object sender, _DSessionEvents_FileTransferCmdDoneEvent e)
        {
            if (FileTransferCmdDone != null)
            {
                FileTransferCmdDone(sender, e);
            }
        }

        /// <summary>
        /// Takes plain EventArgs because FileTransferExeDone is declared as EventHandler.
        /// </summary>
        internal void RaiseOnFileTransferExeDone(object sender, EventArgs e)
        {
            if (FileTransferExeDone != null)
            {
                FileTransferExeDone(sender, e);
            }
        }

        /// <summary>
        /// Raises FileTransferEnd, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnFileTransferEnd(object sender, _DSessionEvents_FileTransferEndEvent e)
        {
            if (FileTransferEnd != null)
            {
                FileTransferEnd(sender, e);
            }
        }

        /// <summary>
        /// Raises FileTransferError, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnFileTransferError(object sender, _DSessionEvents_FileTransferErrorEvent e)
        {
            if (FileTransferError != null)
            {
                FileTransferError(sender, e);
            }
        }

        /// <summary>
        /// Raises FileTransferProcessed, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnFileTransferProcessed(object sender, _DSessionEvents_FileTransferProcessedEvent e)
        {
            if (FileTransferProcessed != null)
            {
                FileTransferProcessed(sender, e);
            }
        }

        /// <summary>
        /// Raises FileTransferRetries, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnFileTransferRetries(object sender, _DSessionEvents_FileTransferRetriesEvent e)
        {
            if (FileTransferRetries != null)
            {
                FileTransferRetries(sender, e);
            }
        }

        /// <summary>
        /// Raises FileTransferStart, or does nothing if no handler is attached.
        /// </summary>
        internal void RaiseOnFileTransferStart(object sender, _DSessionEvents_FileTransferStartEvent e)
        {
            if (FileTransferStart != null)
            {
                FileTransferStart(sender, e);
            }
        }

        /// <summary>
        /// Takes plain EventArgs because FileTransferUnload is declared as EventHandler.
        /// </summary>
        internal void RaiseOnFileTransferUnload(object sender, EventArgs e)
        {
            if (FileTransferUnload != null)
            {
                FileTransferUnload(sender, e);
            }
        }

        /// <summary>
        /// The control's dispatch interface, which every forwarding member reads. In this class it
        /// is assigned only in AttachInterfaces, so it stays null until that has run successfully.
        /// </summary>
        private SessLib._DSession ocx;
    }
}
