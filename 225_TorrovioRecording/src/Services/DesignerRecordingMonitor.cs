/*
 * Stops the Studio from closing an automation's designer while that automation is being recorded.
 * Initialize subscribes to DesignerCanClose. The handler lets any non-automation file close, and
 * cancels the close with an error message when a recording session is active for that same
 * automation. Dispose unsubscribes and nulls the index service, so a second call does nothing.
 */
using System;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;

using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Recording.Services
{  
  /// <summary>
  /// Monitors and recording events originating from Studio.
  /// </summary>
  [ServiceAttribute(typeof(IDesignerRecordingMonitor), ServiceType.Message, SupportedContainers.Studio)]
  public class DesignerRecordingMonitor : IDesignerRecordingMonitor, IStartupInitialization, IDisposable
  {
    private IDesignerIndexService mDesignerIndexService;
    private readonly Torrovio.Shared.IMessageService mMessageService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IRecordingController mRecordingController;

    public DesignerRecordingMonitor(IDesignerIndexService designerIndexService, Torrovio.Shared.IMessageService messageService, IComponentInfoService componentInfoService, IRecordingController recordingController)
    {
      mDesignerIndexService = designerIndexService;
      mMessageService = messageService;
      mComponentInfoService = componentInfoService;
      mRecordingController = recordingController;
    }

    public void Initialize()
    {
      mDesignerIndexService.DesignerCanClose += DesignerIndexService_DesignerCanClose;
    }

    #region IDisposable
    /// <summary>
    /// Dispose of instance.
    /// This method has guards against multiple calls, but in general must never be called more than once.
    /// </summary>
    public void Dispose()
    {
      if (mDesignerIndexService != null)
      {
        mDesignerIndexService.DesignerCanClose -= DesignerIndexService_DesignerCanClose;
        mDesignerIndexService = null;
      }
    }
    #endregion

    #region IDesignerIndexService event handlers
    /// <summary>
    /// Called when the Studio is about to close the designer containing a specified automation or workflow
    /// </summary>
    /// <param name="sender">Object triggering this event</param>
    /// <param name="e"> <see cref="CancellableFileInformationEventArgs"/></param>
    private void DesignerIndexService_DesignerCanClose(object sender, CancellableFileInformationEventArgs e)
    {
      // Events without file information, and designers of other types, are let through unchanged.
      if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Automation)
      {
        return;
      }

      // The designer's file id is used as the component identity, which is then compared with the
      // automation being recorded.
      ComponentIdentity id = new ComponentIdentity(e.FileInfo.Id);

      // we only want to respond if it is a automation
      if (!mComponentInfoService.IsDesignComponentKind(id, DesignComponentKind.Automation))
      {
        return;
      }

      // The close is blocked only while a session exists and the id matches the automation being
      // recorded; other automations close freely during recording.
      if (mRecordingController.CurrentState != RecordingState.NoActiveSession && id == mRecordingController.AutomationId)
      {
        mMessageService.ShowError("Error: Cannot close this automation while recording.");
        // Setting Cancel makes the Studio keep the designer open.
        e.Cancel = true;
        e.Prompt = false;
      }
    }
    #endregion
  }

}
