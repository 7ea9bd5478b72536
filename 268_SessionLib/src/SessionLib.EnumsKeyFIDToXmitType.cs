/*
 * Defines the integer codes passed to and returned by the session methods: key function IDs,
 * launch states, Wait monitor regions, pool and queue options, run-time macro messages and
 * triggers, field justification, a scroll-back buffer ID, shift bits, special key codes, and
 * trap-key, timeout and transmit options. Every enum is backed by int, so a member casts directly
 * to an int argument and back. Most are plain selectors that are compared for equality. The
 * shift-status bits, the trap-key options and HAPI_KEY_FUNCTION are single bits, so they can be
 * combined with bitwise OR. Several enums use zero or negative values as their meaningful codes.
 */
namespace SessionLib
{
    /// <summary>
    /// Keyboard key codes. Use these in conjunction with session's SendKey
    /// method to simulate pressing one of these keys on the keyboard.
    /// <para>
    /// The keys are listed alphabetically.
    /// </para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// These key codes are defined by Rumba. They are not (!!)
    /// the same keys codes as defined by any other vendor. They do not
    /// always correspond to the extended ASCII codes you get when
    /// pressing a key on the keyboard.
    /// </para>
    /// </remarks>
    public enum enumKeyFID : int
    {
        /// <summary>
        /// The values run without gaps from 1 to 131, and no member has the value 0. So
        /// default(enumKeyFID), or an uninitialised field of this type, holds 0, which is not a
        /// named key. Enum.IsDefined rejects 0 and anything above 131.
        /// </summary>
        KFID_ANSWERBACK = 1,
        KFID_ATTN = 2,
        KFID_AUTO = 3,
        KFID_BACKSPACE = 4,
        KFID_BACKTAB = 5,
        KFID_BREAK = 6,
        KFID_BREAK_ALWAYS = 7,
        KFID_CAPTURE = 8,
        KFID_CHGSC = 9,
        KFID_CLEAR = 10,
        KFID_CLEAR_TABS = 11,
        KFID_CONFIG_FKEYS = 12,
        KFID_COPY = 13,
        KFID_CRSEL = 14,
        KFID_CURSOR_DOWN = 15,
        KFID_CURSOR_LEFT = 16,
        KFID_CURSOR_RIGHT = 17,
        KFID_CURSOR_UP = 18,
        KFID_DELETE_CHAR = 19,
        KFID_DELETE_LINE = 20,
        KFID_DS_HOME = 21,
        KFID_DUP = 22,
        KFID_ECHO = 23,
        KFID_END = 24,
        KFID_END_FORM = 25,
        KFID_ENLARGE = 26,
        KFID_ERASE_EOF = 27,
        KFID_ERASE_EOP = 28,
        KFID_EXSEL = 29,
        /// <summary>
        /// Each value follows the member's position in the list, not its number. The function keys
        /// are sorted as text, so F10 through F19 come right after F1. This means KFID_F1 + (n - 1)
        /// does not give key Fn. For example, KFID_F1 + 1 is 31, which is KFID_F10, while KFID_F2
        /// is 41. Map function-key numbers through the named members.
        /// </summary>
        KFID_F1 = 30,
        KFID_F10 = 31,
        KFID_F11 = 32,
        KFID_F12 = 33,
        KFID_F13 = 34,
        KFID_F14 = 35,
        KFID_F15 = 36,
        KFID_F16 = 37,
        KFID_F17 = 38,
        KFID_F18 = 39,
        KFID_F19 = 40,
        /// <summary>
        /// KFID_F2 sits here at 41, after KFID_F19 = 40 and before KFID_F20 = 42, because the list
        /// is sorted as text.
        /// </summary>
        KFID_F2 = 41,
        KFID_F20 = 42,
        KFID_F21 = 43,
        KFID_F22 = 44,
        KFID_F23 = 45,
        KFID_F24 = 46,
        /// <summary>
        /// Here the values follow the listed order, INSERT_MODE before INSERT_CHAR, even though
        /// that order is not strictly alphabetical. Take values from the members, not from where a
        /// name would sort.
        /// </summary>
        KFID_F3 = 47,
        KFID_F4 = 48,
        KFID_F5 = 49,
        KFID_F6 = 50,
        KFID_F7 = 51,
        KFID_F8 = 52,
        KFID_F9 = 53,
        KFID_FAST_LEFT = 54,
        KFID_FAST_RIGHT = 55,
        KFID_FIELD_MARK = 56,
        KFID_FIND = 57,
        KFID_FINISH = 58,
        KFID_FIRST = 59,
        KFID_FKEY_TOGGLE = 60,
        KFID_HARD_RESET = 61,
        KFID_HELP = 62,
        KFID_HOLD_SCREEN = 63,
        KFID_HOME = 64,
        KFID_HOME_DOWN = 65,
        KFID_IDENT = 66,
        KFID_INSERT_MODE = 67,
        KFID_INSERT_CHAR = 68,
        KFID_INSERT_LINE = 69,
        KFID_JUMP = 70,
        KFID_KEYPAD_ENTER = 71,
        KFID_LAST = 72,
        KFID_LINE_FEED = 73,
        KFID_MENU_BAR = 74,
        KFID_NEXT = 75,
        KFID_NEXT_PAGE = 76,
        /// <summary>
        /// The shifted function keys use the same text sorting as F1 to F24. SF1 is 97, SF10
        /// through SF19 are 98 to 107, and SF2 is 108. So KFID_SF1 + 1 gives KFID_SF10, not
        /// KFID_SF2.
        /// </summary>
        KFID_PA1 = 77,
        KFID_PA2 = 78,
        KFID_PA3 = 79,
        KFID_PAUSE = 80,
        KFID_PREV = 81,
        KFID_PREVIOUS_PAGE = 82,
        KFID_PRINT = 83,
        KFID_PRINT_HOST = 84,
        KFID_PRINT_SCREEN = 85,
        KFID_QUIT = 86,
        KFID_REMOVE = 87,
        KFID_REPAINT = 88,
        KFID_RESET = 89,
        KFID_RETURN = 90,
        KFID_ROTATE = 91,
        KFID_SCROLL_BACK = 92,
        KFID_SCROLL_DOWN = 93,
        KFID_SCROLL_UP = 94,
        KFID_SELECT = 95,
        KFID_SETUP = 96,
        KFID_SF1 = 97,
        KFID_SF10 = 98,
        KFID_SF11 = 99,
        KFID_SF12 = 100,
        KFID_SF13 = 101,
        KFID_SF14 = 102,
        KFID_SF15 = 103,
        KFID_SF16 = 104,
        KFID_SF17 = 105,
        KFID_SF18 = 106,
        KFID_SF19 = 107,
        KFID_SF2 = 108,
        KFID_SF20 = 109,
        KFID_SF21 = 110,
        /// <summary>
        /// The same key has a different number in enumSpecialKey. Xmit is 131 here but 0xF6 (246)
        /// there, so a value of one enum must never be cast to the other.
        /// </summary>
        KFID_SF22 = 111,
        KFID_SF23 = 112,
        KFID_SF24 = 113,
        KFID_SF3 = 114,
        KFID_SF4 = 115,
        KFID_SF5 = 116,
        KFID_SF6 = 117,
        KFID_SF7 = 118,
        KFID_SF8 = 119,
        KFID_SF9 = 120,
        KFID_SHOW_SYSTEM_KEYS = 121,
        KFID_SHOW_USER_KEYS = 122,
        KFID_START_OF_LINE = 123,
        KFID_STOP = 124,
        KFID_SYS_RQ = 125,
        KFID_TAB = 126,
        KFID_TAB_CLEAR = 127,
        KFID_TAB_SET = 128,
        KFID_TEST = 129,
        KFID_WSCTRL = 130,
        /// <summary>
        /// 131 is the largest value, and every value fits below 0x8000. ORing one with
        /// enumRTMTrigger.HAPI_KEY_FUNCTION therefore sets a separate bit and leaves the key value
        /// unchanged. For example, 0x8000 | 90 (KFID_RETURN) is 0x805A, and masking with 0x7FFF
        /// gives back 90.
        /// </summary>
        KFID_XMIT = 131,
    }

    /// <summary>
    /// Current settings for Auto Clear Indicators, Launch etc.
    /// </summary>
    public enum enumLaunchStates : int
    {
        /// <summary>
        /// These are distinct states, not flags. They must be compared for equality: -1 &amp; -2 is
        /// -2, which is nonzero, so a bit test for CAN_LAUNCH would also match EXCLUSIVE_LAUNCH.
        /// </summary>
        LFLAG_NO_LAUNCH = 0,
        /// <summary>
        /// -1 has every bit set in two's complement. Any nonzero test treats both this value and -2
        /// as set, and only LFLAG_NO_LAUNCH reads as zero.
        /// </summary>
        LFLAG_CAN_LAUNCH = -1,
        /// <summary>
        /// -2 differs from -1 only in the lowest bit. Only an exact comparison tells the exclusive
        /// state apart from LFLAG_CAN_LAUNCH.
        /// </summary>
        LFLAG_EXCLUSIVE_LAUNCH = -2,
    }

    /// <summary>
    /// Screen locations that cause Wait methods to return
    /// if session text appears within the specified region.
    /// </summary>
    public enum enumMonitorType : int
    {
        /// <summary>
        /// Ignore the region argument. Return a monitor code when
        /// the specified text appears anywhere on the screen.
        /// </summary>
        MON_NONE = 0,
        /// <summary>
        /// Search the entire screen for the specified text.
        /// </summary>
        MON_INSIDERECT = 1,
        /// <summary>
        /// Legacy only: Search the current form for the specified
        /// text. Wait methods return when specified text appears
        /// in the current form.
        /// </summary>
        MON_INFIELDS = 2,
        /// <summary>
        /// Search the type-ahead queue for the specified text. If the
        /// text is not found, subsequent incoming characters are searched.
        /// </summary>
        MON_INCOMING = 3,
        /// <summary>
        /// The session searches for the string in the type-ahead queue
        /// and in the stream of subsequent incoming characters. Incoming
        /// characters are not sent to the screen until a MON_ANYWHERE
        /// Wait method returns.
        /// <seealso cref="MON_INCOMING"/>
        /// </summary>
        MON_ANYWHERE = 4,
    }

    /// <summary>
    /// Possible values for nOption argument of PoolMgmt method.
    /// </summary>
    public enum enumPoolMgmt : int
    {
        /// <summary>
        /// Register a session in the session pool.
        /// </summary>
        POOL_ADD = 1,
        /// <summary>
        /// Remove a session from the session pool.
        /// </summary>
        POOL_REMOVE = 2,
        /// <summary>
        /// Scroll back through the session pool gets the first
        /// registered session.
        /// </summary>
        POOL_FIRST_SESSION = 3,
        /// <summary>
        /// Scroll forward through the session pool. Gets the next
        /// registered session.
        /// </summary>
        POOL_NEXT_SESSION = 4,
    }

    /// <summary>
    /// Forms data queue option for QueueInfo method.
    /// </summary>
    public enum enumQueueInfo : int
    {
        /// <summary>
        /// Returns the number of occurrences of the specified session
        /// that are reserved and placed in the queue.
        /// </summary>
        QI_NRREQFORSESS = 0,
        /// <summary>
        /// Returns the total number of the reservations in a queue for a
        /// single configuration, or set of connection information.
        /// </summary>
        QI_NRREQFORCFG = 1,
        /// <summary>
        /// Returns the total number of reservations of configurations in
        /// the queue.
        /// </summary>
        QI_NRREQINQUEUE = 2,
    }

    /// <summary>
    /// Options for queue management.
    /// </summary>
    /// <seealso cref="SessionLib.Session6.QueueMgmt"/>
    public enum enumQueueMgmt : int
    {
        /// <summary>
        /// Determines whether Rumba can connect to the specified
        /// host.
        /// </summary>
        QUEUE_TEST = 1,
        /// <summary>
        /// Adds a reservation to the queue for the specified host system
        /// based on an active Rumba session's configuration settings.
        /// </summary>
        QUEUE_RESERVE = 2,
        /// <summary>
        /// Adds a reservation based on the specified host name, port,
        /// and name of configuration.
        /// </summary>
        QUEUE_SESSION = 3,
        /// <summary>
        /// Deletes a reservation.
        /// </summary>
        QUEUE_CANCEL = 4,
        /// <summary>
        /// Deletes all reservations for a specified configuration.
        /// </summary>
        QUEUE_CANCELCFG = 5,
        /// <summary>
        /// Deletes all reservations.
        /// </summary>
        QUEUE_CANCELALL = 6,
    }

    /// <summary>
    /// Run-time macro message codes.
    /// </summary>
    /// <seealso cref="SessionLib.Session6.SetMsgFilter"/>
    public enum enumRTMMsg : int
    {
        /// <summary>
        /// Rumba triggers RTM on every reset.
        /// </summary>
        RTM_RESETRESPONSE = 1,
        /// <summary>
        /// Rumba triggers RTM when a session receives its first character
        /// from the host.
        /// </summary>
        RTM_GOTFIRSTCHAR = 2,
        /// <summary>
        /// Rumba triggers RTM when a session receives its last character
        /// from the host. Valid only for VT host sessions.
        /// </summary>
        RTM_GOTLASTCHAR = 3,
    }

    /// <summary>
    /// Values for the trigger method.
    /// </summary>
    /// <seealso cref="SessionLib.Session6.Trigger"/>
    public enum enumRTMTrigger : int
    {
        /// <summary>
        /// Clears all run-time macros.
        /// </summary>
        HAPI_RTM_TRIGGER_CLEAR = 0,
        /// <summary>
        /// Specifies the keystrokes to simulate, or use to
        /// start a VBA macro.
        /// </summary>
        HAPI_RTM_TRIGGER_DEFINE = 1,
        /// <summary>
        /// Erases a single keyboard-triggered macro.
        /// </summary>
        HAPI_RTM_TRIGGER_ERASE = 2,
        /// <summary>
        /// Indicates that the nKey argument is one of the key codes,
        /// defined in enumKeyFID.
        /// </summary>
        HAPI_KEY_FUNCTION = 0x8000,
    }

    /// <summary>
    /// Options for SetCurrField method.
    /// </summary>
    public enum enumScreenFieldMode : int
    {
        /// <summary>
        /// Text is left justified, contained within the field, but can't
        /// overflow the h.o.s.
        /// </summary>
        FLD_LEFT_JUSTIFIED = 0,
        /// <summary>
        /// Text is right justified, contained within the field, but can't
        /// overflow the h.o.s.
        /// </summary>
        FLD_RIGHT_JUSTIFIED = 1,
        /// <summary>
        /// Text is left justified, overflows the h.o.s.
        /// </summary>
        FLD_LEFT_JUSTIFIED_OVR = 2,
        /// <summary>
        /// Text is right justified and overflows the h.o.s.
        /// </summary>
        FLD_RIGHT_JUSTIFIED_OVR = 3,
    }

    /// <summary>
    /// Scroll back buffer ID for use with GetScreenBlock
    /// and GetScreenXY.
    /// </summary>
    public enum enumScrollBack : int
    {
        /// <summary>
        /// This is the only member, so default(enumScrollBack) is 0, which has no name. Casting an
        /// int to this type is not range-checked, so any integer is accepted. Pass the named member
        /// wherever GetScreenBlock or GetScreenXY needs this buffer ID.
        /// </summary>
        SCROLLBUFFER_OFFSET = 999,
    }

    /// <summary>
    /// Bits set for nShiftStatus flag of QualifyNext method.
    /// </summary>
    public enum enumShiftStatus : int
    {
        /// <summary>
        /// Alt key preceded by extended key.
        /// </summary>
        HAPI_EXTENDED = 0x100,
        /// <summary>
        /// Shift key.
        /// </summary>
        HAPI_SHIFT = 0x2000000,
        /// <summary>
        /// Control key.
        /// </summary>
        HAPI_CTRL = 0x4000000,
        /// <summary>
        /// Alt key.
        /// </summary>
        HAPI_ALT = 0x8000000,
    }

    /// <summary>
    /// Values for nCode argument.
    /// </summary>
    public enum enumSpecialKey : int
    {
        /// <summary>
        /// Sends a normal key; no special formatting.
        /// </summary>
        vbKeyNormal = 0,

        /// <summary>
        /// Unlike the KFID function keys, F17 to F24 here are contiguous from 0x80 to 0x87, so
        /// vbKeyF17 + (n - 17) gives key Fn. For example, F20 is 0x80 + 3 = 0x83, which matches
        /// vbKeyF20.
        /// </summary>
        vbKeyF17 = 0x80,
        vbKeyF18 = 0x81,
        vbKeyF19 = 0x82,
        vbKeyF20 = 0x83,
        vbKeyF21 = 0x84,
        vbKeyF22 = 0x85,
        vbKeyF23 = 0x86,
        vbKeyF24 = 0x87,
        /// <summary>
        /// The ordinary key codes from here on all lie between 0x80 and 0xFE. They stay far below
        /// the control codes 0x7FF4 to 0x7FFF at the end of this enum, so the two groups cannot
        /// collide.
        /// </summary>
        vbKeyScroll = 0x91,
        vbKeyOem102 = 0xE2,
        vbKeyReset = 0xE9,
        vbKeyJump = 0xEA,
        /// <summary>
        /// PA1 to PA3 are 0xEB to 0xED here, which is 235 to 237, but 77 to 79 in enumKeyFID.
        /// Choose the enum that the receiving method expects.
        /// </summary>
        vbKeyPA1 = 0xEB,
        vbKeyPA2 = 0xEC,
        vbKeyPA3 = 0xED,
        /// <summary>
        /// The values from 0xEE through 0xF7 are contiguous, from WSCtrl to EraseEOF. The run
        /// resumes after PA3 at 0xED and is not ordered by name.
        /// </summary>
        vbKeyWSCtrl = 0xEE,
        vbKeyCuSel = 0xEF,
        vbKeyAttn = 0xF0,
        vbKeyFinish = 0xF1,
        vbKeyCopy = 0xF2,
        vbKeyAuto = 0xF3,
        vbKeyEnlw = 0xF4,
        vbKeyBacktab = 0xF5,
        vbKeyXmit = 0xF6,
        vbKeyEraseEOF = 0xF7,
        /// <summary>
        /// 0xFE is the highest ordinary key code. Nothing between it and vbKeyStopCapture at 0x7FF4
        /// is named, so a cast in that range produces an unnamed value.
        /// </summary>
        vbKeyOemClear = 0xFE,

        /// <summary>
        /// Specified nKeyCode is not sent to host.
        /// </summary>
        vbKeyNoSend = 0x7FFF,
        /// <summary>
        /// Clears the scroll-back buffer.
        /// </summary>
        vbKeyClearScrollback = 0x7FFE,
        /// <summary>
        /// Resets this SessionLib.dll.
        /// </summary>
        vbKeyResetHapi = 0x7FFD,
        /// <summary>
        /// Ends printing normally.
        /// </summary>
        vbKeyEndPrint = 0x7FFC,
        /// <summary>
        /// Begins VT52 translation; used by emulators.
        /// </summary>
        vbKeyModeVT52 = 0x7FFB,
        /// <summary>
        /// Begins VT100 translation; used by emulators.
        /// </summary>
        vbKeyModeVT100 = 0x7FFA,
        /// <summary>
        /// Begins VT220 translation; used by emulators.
        /// </summary>
        vbKeyModeVT220 = 0x7FF9,
        /// <summary>
        /// Terminates display of SessionLib.MonitorBar.
        /// </summary>
        vbKeyMonDataBlock = 0x7FF8,
        /// <summary>
        /// Displays SessionLib.MonitorBar after every host block.
        /// </summary>
        vbKeyMonEveryBlock = 0x7FF7,
        /// <summary>
        /// Continues monitoring after reset.
        /// </summary>
        vbKeyContMonitoring = 0x7FF6,
        /// <summary>
        /// Starts a capture session.
        /// </summary>
        vbKeyStartCapture = 0x7FF5,
        /// <summary>
        /// Stops a capture session.
        /// </summary>
        vbKeyStopCapture = 0x7FF4
    }

    /// <summary>
    /// Option for NextMonitorMsg(Force)
    /// </summary>
    public enum enumTimeoutType : int
    {
        /// <summary>
        /// Return immediately. Equivalent to Level=0, Duration=0. Used
        /// for continuous checking of status codes.
        /// </summary>
        TM_IGNORE = -1
    }

    /// <summary>
    /// trap-key option for SetTrapKeyStatus
    /// </summary>
    public enum enumTrapKeyOptions : int
    {
        /// <summary>
        /// Enables trapping for only a specific virtual key.
        /// </summary>
        TKS_ENABLE = 0x01,
        /// <summary>
        /// Disable trapping for only a specific virtual key.
        /// </summary>
        TKS_DISABLE = 0x02,
        /// <summary>
        /// Disables trapping for all virtual keys.
        /// </summary>
        TKS_CLEARALL = 0x04
    }

    /// <summary>
    /// Values for nXmitFlag.
    /// </summary>
    public enum enumXmitType : int
    {
        /// <summary>
        /// Sends the string after the host program sends all data.
        /// </summary>
        XM_DATA_READY = -3,
        /// <summary>
        /// Sends the string after forms are displayed.
        /// </summary>
        XM_WAIT_FOR_FORMS = -2,
        /// <summary>
        /// Sends the string immediately.
        /// </summary>
        XM_IGNORE = -1,
    }
}
