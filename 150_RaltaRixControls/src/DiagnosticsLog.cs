/*
 * Passes a message through unchanged and, when enabled, writes it as a trace entry at a
 * configurable level and category through Diagnostic.Trace. Mode, Type and Category are
 * designer-visible properties holding that state. Log reads them on each call, so a change takes
 * effect with the next message, and returning the message lets the call sit in a chain without
 * altering the data.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;

using RaltaRix;
using RaltaRix.TypeManagement;
using RaltaRix.Diagnostics;


namespace RaltaRix.Controls
{
  [ToolboxBitmap(typeof(DiagnosticsLog),"DiagnosticsLog.bmp")]  
  [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
  [global::RaltaRix.Design.DefaultConnectableMember("Log",System.Reflection.MemberTypes.Method)]
  [global::RaltaRix.Design.StartingMember("Log",System.Reflection.MemberTypes.Method)]
  public class DiagnosticsLog : System.ComponentModel.Component
	{
		private System.ComponentModel.Container components;

    /// <summary>
    /// Also serves as the DefaultValue of Category, so the designer treats this text as unchanged.
    /// </summary>
    const string mDefaultCategory = "Automation";

    /// <summary>
    /// Logging is on by default; Log checks this before every trace.
    /// </summary>
    private DiagnosticsMode mMode = DiagnosticsMode.On;
    private TraceLevel mType = TraceLevel.Info;
    private string mCategory = mDefaultCategory;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosticsLog"/> class.
    /// </summary>
    /// <param name="container">An <see cref="IContainer"/> that represents the container for the component.</param>
    public DiagnosticsLog(System.ComponentModel.IContainer container)
		{
      ///
      /// Required for Windows.Forms Class Composition Designer support
      ///
      container.Add(this);
      // Adding to the container first makes it the owner that disposes this instance; a null
      // container throws here.
      InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosticsLog"/> class.
    /// </summary>
    public DiagnosticsLog()
		{
      ///
      /// This call is required by the Windows.Forms Designer.
      ///
      InitializeComponent();
		}

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

    [Browsable(true), Description("Indicated whether log is On or Off."), Category("Diagnostics"),DefaultValue( DiagnosticsMode.On)]
    public DiagnosticsMode Mode
    {
      get{return mMode;}
      set{mMode = value;}
    }

    [Browsable(true), Description("Message type to output."), Category("Diagnostics"),DefaultValue( TraceLevel.Info)]
    public TraceLevel Type
    {
      get{return mType;}
      set{mType = value;}
    }

    [Browsable(true), Description("User definined category for all messages."), Category("Diagnostics"),DefaultValue( mDefaultCategory)]
    public string Category
    {
      get{return mCategory;}
      set{mCategory = value;}
    }

    /// <summary>
    /// An empty message returns at once without tracing, but null does not equal string.Empty and
    /// so reaches Diagnostic.Trace when logging is on; an empty Category selects the trace overload
    /// without a category.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string Log(string message)
    {
      // check that the message is not empty
      if (message==string.Empty)
        return message;

      // check whether the log is enabled
      if (mMode==DiagnosticsMode.On)
      {
        // check wheter the category is empty
        if (mCategory==string.Empty)
          Diagnostic.Trace(mType,message);
        else
          Diagnostic.Trace(mType,mCategory,message);
      }

      // Returned even when logging is off, so the value flows on unchanged.
      return message;
    }
  }
}
