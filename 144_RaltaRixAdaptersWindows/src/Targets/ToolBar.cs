/*
 * Represents a native toolbar in another process as a container of button targets. The button list
 * is read lazily: the count comes from TB_BUTTONCOUNT, and each TBBUTTON is copied out through
 * shared memory and wrapped in a ToolBarButton keyed by its command id. Clicks arrive as
 * WM_COMMAND and enable changes as TB_ENABLEBUTTON, both matched against those ids. Messages that
 * add, remove or move buttons request a new match pass, in which OnMatch rebuilds the list and
 * detaches stale button controls.
 */
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.RaltaRix.Models.Application;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
  [Designer("RaltaRix.Adapters.Windows.Design.ToolBarDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
  [ToolboxBitmap(typeof(ToolStrip))]
  public class ToolBar : Control, IToolBarTarget, ILogicalContainer
  {
    private const Int32 WM_COMMAND = 0x0111;
    private const Int32 TB_ENABLEBUTTON = 0x0401;
    private const Int32 TB_ADDBUTTONSA = 0x0414;
    private const Int32 TB_INSERTBUTTONA = 0x0415;
    private const Int32 TB_DELETEBUTTON = 0x0416;
    private const Int32 TB_BUTTONCOUNT = 0x0418;
    private const Int32 TB_SAVERESTOREA = 0x041A;
    private const Int32 TB_INSERTBUTTONW = 0x0443;
    private const Int32 TB_ADDBUTTONSW = 0x0444;
    private const Int32 TB_MOVEBUTTON = 0x0452;

    /// <summary>
    /// Set after the first retrieval has run; while it is false, reading Buttons triggers
    /// retrieval.
    /// </summary>
    bool mInitialized = false;
    List<ToolBarButton> mButtons = new List<ToolBarButton>();

    #region ILogicalContainer Members
    public IList Buttons
    {
      get
      {
        // Retrieval runs on first access only; later refreshes come from OnMatch.
        InitializeButtons();
        return mButtons;
      }
    }
    #endregion

    /// <summary>
    /// Clicks the button with the given text.
    /// </summary>
    public void PerformClick(string buttonText)
    {
      FindButton(buttonText).PerformClick();
    }

    /// <summary>
    /// Shows the drop down menu of the button with the given text: a click on the arrow at the button's right edge.
    /// </summary>
    public void ShowDropDownMenu(string buttonText)
    {
      Rectangle rect = FindButton(buttonText).Rectangle;
      // Clicks 2 pixels in from the right edge at mid-height; e.g. a rectangle with Right 140, Top
      // 5 and Height 22 is clicked at (138, 16).
      PerformClick(rect.Right - 2, rect.Top + rect.Height / 2);
    }

    private ToolBarButton FindButton(string buttonText)
    {
      // Text must match exactly; when several buttons share a text, the first one is used.
      foreach (ToolBarButton button in Buttons)
      {
        if (button.Text == buttonText)
          return button;
      }
      throw new ArgumentException($"The tool bar has no button '{buttonText}'.", nameof(buttonText));
    }

    protected virtual void InitializeButtons()
    {
      if (!mInitialized)
      {
        // The success flag is ignored, so a failed first retrieval still marks the list
        // initialized and leaves it empty until OnMatch retries.
        RetrieveButtons();
        mInitialized = true;
      }
    }

    protected virtual Boolean RetrieveButtons()
    {
      // Buttons are collected into a new list, so a failed pass leaves the current list untouched.
      List<ToolBarButton> buttons = new List<ToolBarButton>();

      Int32 buttonCount = SendMessage(TB_BUTTONCOUNT, 0, 0);
      for (Int32 i = 0; i < buttonCount; i++)
      {
        ToolBarButton button = CreateButton(i);
        if (button != null)
          buttons.Add(button);
        else
        {
          //right after choosing Configuration | Load in VB.NET, the toolbar appears to isn't fully drawn yet,
          //so make sure we retry until we succeed
          MatchOnIdle = true;
          return false;
        }
      }

      // ClearButtons reads Buttons, and this check lets it run only after mInitialized is set, so
      // it does not re-enter retrieval.
      if (mInitialized)
        ClearButtons(true);
      mButtons = buttons;

      return true;
    }

    protected void ClearButtons(Boolean refreshing)
    {
      foreach (ToolBarButton button in Buttons)
      {
        // Controls are detached only on a refresh; every button target is disposed either way.
        if (refreshing && button.Control is RaltaRix.Adapters.Controls.ToolBarButton)
          ((RaltaRix.Adapters.Controls.ToolBarButton)button.Control).Detach(true, true);
        button.Dispose();
      }
      Buttons.Clear();
    }

    protected override void OnMatch(Object sender, EventArgs e)
    {
      // Child controls are re-matched only when the window is attached and the button list was
      // rebuilt successfully.
      if (IsAttached && Control != null && RetrieveButtons())
      {
        foreach (IControl control in Control.Controls)
        {
          if (!MatchingService.MatchControl(control, this, false))
          {
            RaltaRix.Adapters.Controls.ToolBarButton button = control as RaltaRix.Adapters.Controls.ToolBarButton;
            // Unmatched controls are detached only if they are zombies; other unmatched controls
            // are left alone.
            if (button != null && button.IsZombie)
            {
              button.Detach();
            }
          }
        }
      }

      base.OnMatch(sender, e);
    }

    protected virtual ToolBarButton CreateButton(Int32 index)
    {
      TBBUTTON tbButton = new TBBUTTON();
      using (SharedMemory memory = new SharedMemory(tbButton, Process.Pid))
      {
        memory.FreeAllOnDispose = true;
        SendMessage(BrokersInterop.WM_OS_GETTOOLBARBUTTON, new IntPtr(index), memory.Handle);

        tbButton = (TBBUTTON)memory.ReadStructure(typeof(TBBUTTON));

        ToolBarButton button = (ToolBarButton)TargetContainer.CreateTarget(typeof(ToolBarButton));
        // Only idCommand is kept, and it is the id that WM_COMMAND and TB_ENABLEBUTTON are matched
        // against.
        button.Initialize(this, tbButton.idCommand);
        return button;
      }
    }

    #region IWindowsMessageProcessor Members
    public override void OnWindowsMessageReceived(WindowsMessageEventArgs args)
    {
      IWindowsMessage message = args.WindowsMessage;

      switch (message.Msg)
      {
        case WM_COMMAND:
          Int32 codeNotify = Conversion.HiWord(message.WParamIpcPtr.ToIntPtr().ToInt32());
          // Only notification code 0 is treated as a button click; the low word then holds the
          // command id.
          if (codeNotify != 0)
            break;

          Int32 id = Conversion.LoWord(message.WParamIpcPtr.ToIntPtr().ToInt32());

          Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
            "ToolBar - Received Command Message - {0}, command: 0", WindowHelper.HwndToString(message.Hwnd));

          // Ask each button whether it is the one that has been clicked
          foreach (ToolBarButton button in Buttons)
          {
            if (button.ButtonId == id)
            {
              CancelEventArgs cancelArgs = new CancelEventArgs();
              // A handler that cancels OnClicking cancels the whole window message and suppresses
              // OnClick.
              button.OnClicking(cancelArgs);
              if (cancelArgs.Cancel)
                args.WindowsMessage.Cancel = true;
              else
                button.OnClick(EventArgs.Empty);
            }
          }
          break;
        case TB_ENABLEBUTTON:
          Int32 buttonId = message.WParamIpcPtr.ToIntPtr().ToInt32();

          foreach (ToolBarButton enabledButton in Buttons)
          {
            // The event fires for the matching id whether the button is being enabled or disabled.
            if (enabledButton.ButtonId == buttonId)
              enabledButton.OnEnabledChanged(EventArgs.Empty);
          }
          break;
      }

      base.OnWindowsMessageReceived(args);
    }

    public override void OnWindowsMessageProcessed(WindowsMessageEventArgs args)
    {
      switch (args.WindowsMessage.Msg)
      {
        case TB_ADDBUTTONSA:
        case TB_INSERTBUTTONA:
        case TB_DELETEBUTTON:
        case TB_SAVERESTOREA:
        case TB_INSERTBUTTONW:
        case TB_ADDBUTTONSW:
        case TB_MOVEBUTTON:
          // These messages change the button set, so a new match pass is requested through the
          // same flag RetrieveButtons sets to retry.
          MatchOnIdle = true;
          break;
      }
      base.OnWindowsMessageProcessed(args);
    }
    #endregion

    public override ICollection GetTargets(IControl control)
    {
      // Button controls are matched against this toolbar's button targets instead of the base
      // candidates.
      if (control is RaltaRix.Adapters.Controls.ToolBarButton)
        return Buttons;
      return base.GetTargets(control);
    }

    public override void InitializeGenericEvents()
    {
      // Buttons are loaded before the window is attached, so incoming commands already have ids to
      // match.
      InitializeButtons();
      AttachWindow();

      base.InitializeGenericEvents();
    }
  }
}
