// Stands in for Interop.SHDocVw.dll: the interop interfaces of Internet Explorer's browser object.
// Internet Explorer implements them through COM, which this machine does not have; here they are plain
// interfaces with the members the product calls (IWebBrowser2's properties and methods, and the events of
// DWebBrowserEvents2 the browser raises to its sinks).
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    public interface IWebBrowser2
    {
        void GoBack();
        void GoForward();
        void GoHome();
        void GoSearch();
        void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
        void Refresh();
        void Refresh2(ref object Level);
        void Stop();
        void Quit();
        void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut);
        object Document { get; }
        string LocationName { get; }
        string LocationURL { get; }
        bool Busy { get; }
        bool Visible { get; set; }
        string StatusText { get; set; }
        int ToolBar { get; set; }
        bool MenuBar { get; set; }
        bool AddressBar { get; set; }
        bool Offline { get; set; }
        bool Silent { get; set; }
        tagREADYSTATE ReadyState { get; }
    }

    [Guid("0002DF05-0000-0000-C000-000000000046")]
    public interface IWebBrowserApp
    {
    }

    /// <summary>Navigate flags of IWebBrowser2.Navigate (BrowserNavConstants).</summary>
    [Flags]
    public enum BrowserNavConstants
    {
        navOpenInNewWindow = 0x1,
        navNoHistory = 0x2,
        navOpenInNewTab = 0x800,
        navOpenInBackgroundTab = 0x1000,
    }

    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED = 0,
        READYSTATE_LOADING = 1,
        READYSTATE_LOADED = 2,
        READYSTATE_INTERACTIVE = 3,
        READYSTATE_COMPLETE = 4,
    }

    public enum OLECMDID
    {
        OLECMDID_SAVEAS = 4,
        OLECMDID_PAGESETUP = 5,
        OLECMDID_PRINT = 6,
        OLECMDID_PRINTPREVIEW = 7,
        OLECMDID_PROPERTIES = 10,
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
    }

    /// <summary>CommandStateChange's command ids (CommandStateChangeConstants).</summary>
    public enum CommandStateChangeConstants
    {
        CSC_UPDATECOMMANDS = -1,
        CSC_NAVIGATEFORWARD = 1,
        CSC_NAVIGATEBACK = 2,
    }

    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);
    public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_NavigateErrorEventHandler(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel);
    public delegate void DWebBrowserEvents2_NewWindow2EventHandler(ref object ppDisp, ref bool Cancel);
    public delegate void DWebBrowserEvents2_FileDownloadEventHandler(bool ActiveDocument, ref bool Cancel);
    public delegate void DWebBrowserEvents2_ProgressChangeEventHandler(int Progress, int ProgressMax);
    public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(string Text);
    public delegate void DWebBrowserEvents2_TitleChangeEventHandler(string Text);
    public delegate void DWebBrowserEvents2_CommandStateChangeEventHandler(int Command, bool Enable);
    public delegate void DWebBrowserEvents2_SetSecureLockIconEventHandler(int SecureLockIcon);

    /// <summary>The events of DWebBrowserEvents2 as the interop assembly exposes them to .NET sinks.</summary>
    public interface DWebBrowserEvents2_Event
    {
        event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
        event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        event DWebBrowserEvents2_NavigateErrorEventHandler NavigateError;
        event DWebBrowserEvents2_NewWindow2EventHandler NewWindow2;
        event DWebBrowserEvents2_FileDownloadEventHandler FileDownload;
        event DWebBrowserEvents2_ProgressChangeEventHandler ProgressChange;
        event DWebBrowserEvents2_StatusTextChangeEventHandler StatusTextChange;
        event DWebBrowserEvents2_TitleChangeEventHandler TitleChange;
        event DWebBrowserEvents2_CommandStateChangeEventHandler CommandStateChange;
        event DWebBrowserEvents2_SetSecureLockIconEventHandler SetSecureLockIcon;
    }
}
