using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.ApplicationFramework.StartMyDay
{
    /// <summary>
    /// The StartMyDay service as a project component exposes it: passes each call and event on to the IStartMyDayService.
    /// </summary>
    public interface IStartMyDayControlService
    {
        event EventHandler<StartMyDayApplicationEventArgs> OnStartAdapter;
        event EventHandler StartMyDayCompleted;
        event CancelEventHandler Organizing;
        event EventHandler Organized;
        event EventHandler<StartMyDayPositionSizeCancelEventArgs> ApplicationOrganizing;
        event EventHandler<StartMyDayPositionSizeEventArgs> ApplicationOrganized;

        void StartMyDay();
        void ShowDialog(out bool clickedOk);
        IEnumerable<StartMyDayApplication> ShowStartDialog(out bool clickedOk);
        bool StartApplication(string friendlyName);
        bool StartApplications(params string[] friendlyNames);
        bool StartApplicationsList(string[] friendlyNames);
        IEnumerable<StartMyDayApplication> GetStartupApplications();
        bool AddExeApplication(string friendlyName, string path);
        bool AddWebApplication(string friendlyName, string url);
        bool SetApplicationOrder(string friendlyNameOrPath, int index);
        bool SetApplicationPositionAndSize(string friendlyName, int left, int top, int width, int height);
        bool GetApplicationPositionAndSize(string friendlyName, out int left, out int top, out int width, out int height);
        bool OrganizeDesktop();
        bool OrganizeApplication(string friendlyName);

        bool Enable { get; set; }
        bool QueueActivity { get; set; }
    }
}
