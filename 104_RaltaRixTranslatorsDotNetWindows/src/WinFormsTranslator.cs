/*
 * Routes a WinForms object to the translator that handles its kind of control. The constructor
 * creates one translator per kind, all sharing the broker and invoke service passed in. It also
 * builds a single set of ToolStrip item translators and hands it to both the tool strip and menu
 * strip translators. GetTranslator asks each contained translator's Supports in a fixed order and
 * returns the first that accepts; tool strips are resolved further by GetSpecificTranslator.
 * Supports first rejects two hosted strip control types by name, then requires both a translator
 * and that translator's own acceptance.
 */
using System.Collections.Generic;
using Torrovio.Remoting;
using RaltaRix.Interop;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
  /// <summary>
  /// Holds no per-object state, only the fixed set of translators created in the constructor.
  /// </summary>
  public class WinFormsTranslator : CVirtualTranslator
  {
    /// <summary>
    /// Keys the dictionary of ToolStrip item translators; each member maps to exactly one
    /// translator created in CreateStripItemTranslators.
    /// </summary>
    public enum StripItemTranslator
    {
      Item,
      Label,
      Button,
      DropDownButton,
      SplitButton,
      DropDownItem,
      TextBox,
      ComboBox, 
      MenuItem 
    }

    /// <summary>
    /// One translator instance per kind of control, created once in the constructor; GetTranslator
    /// returns these same instances, never new ones.
    /// </summary>
    protected ComboBoxTranslator                             mComboBoxTranslator;
    protected BaseControlTranslator                          mBaseControlTranslator;
    protected ButtonTranslator                               mButtonTranslator;
    protected CheckBoxTranslator                             mCheckBoxTranslator;
    protected DataGridTranslator                             mDataGridTranslator;
    protected LabelTranslator                                mLabelTranslator;
    protected LinkLabelTranslator                            mLinkLabelTranslator;
    protected RadioButtonTranslator                          mRadioButtonTranslator;
    protected TextBoxTranslator                              mTextBoxTranslator;
    protected ToolStripTranslator                            mToolStripTranslator;

    protected ListBoxTranslator                              mListBoxTranslator;
    protected ListViewTranslator                             mListViewTranslator;
    protected TreeViewTranslator                             mTreeViewTranslator;
    protected MenuStripTranslator                            mMenuStripTranslator;
    protected TabControlTranslator                           mTabControlTranslator;
    protected DateTimePickerTranslator                       mDateTimePickerTranslator;
    protected GroupBoxTranslator                             mGroupBoxTranslator;
    protected MaskedTextBoxTranslator                        mMaskedTextBoxTranslator;
    protected NumericUpDownTranslator                        mNumericUpDownTranslator;
    protected PanelTranslator                                mPanelTranslator;
    protected RichTextBoxTranslator                          mRichTextBoxTranslator;   
    protected TrackBarTranslator                             mTrackBarTranslator;
    protected MonthCalendarTranslator                        mMonthCalendarTranslator;
    protected ProgressBarTranslator                          mProgressBarTranslator;
    protected MdiChildTranslator                             mMdiChildTranslator;
    protected MdiClientTranslator                            mMdiClientTranslator;

    /// <summary>
    /// The base constructor runs first. Every field is assigned here, so GetTranslator can call
    /// Supports on each one without null checks.
    /// </summary>
    public WinFormsTranslator ( CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService )
      : base ( virtualBroker, invokeManagementService )
    {
      mBaseControlTranslator = new BaseControlTranslator ( virtualBroker, invokeManagementService );
      mButtonTranslator = new ButtonTranslator ( virtualBroker, invokeManagementService );
      mCheckBoxTranslator = new CheckBoxTranslator ( virtualBroker, invokeManagementService );
      mDataGridTranslator = new DataGridTranslator ( virtualBroker, invokeManagementService );
      mLabelTranslator = new LabelTranslator ( virtualBroker, invokeManagementService );
      mLinkLabelTranslator = new LinkLabelTranslator ( virtualBroker, invokeManagementService );
      mRadioButtonTranslator = new RadioButtonTranslator ( virtualBroker, invokeManagementService );
      mTextBoxTranslator = new TextBoxTranslator ( virtualBroker, invokeManagementService );

      // Common between some strip translators
      Dictionary<StripItemTranslator, CVirtualControlTranslator> stripTranslators = CreateStripItemTranslators ( virtualBroker, invokeManagementService );
      mToolStripTranslator = new ToolStripTranslator ( virtualBroker, invokeManagementService );
      mToolStripTranslator.StoreItemTranslators ( stripTranslators );

      mComboBoxTranslator = new ComboBoxTranslator ( virtualBroker, invokeManagementService );
      mListBoxTranslator = new ListBoxTranslator ( virtualBroker, invokeManagementService );
      mListViewTranslator = new ListViewTranslator ( virtualBroker, invokeManagementService );
      mTreeViewTranslator = new TreeViewTranslator ( virtualBroker, invokeManagementService );

      mMenuStripTranslator = new MenuStripTranslator ( virtualBroker, invokeManagementService );
      mMenuStripTranslator.StoreItemTranslators ( stripTranslators );

      mTabControlTranslator = new TabControlTranslator ( virtualBroker, invokeManagementService );

      mDateTimePickerTranslator = new DateTimePickerTranslator ( virtualBroker, invokeManagementService );
      mGroupBoxTranslator = new GroupBoxTranslator ( virtualBroker, invokeManagementService );
      mMaskedTextBoxTranslator = new MaskedTextBoxTranslator ( virtualBroker, invokeManagementService );
      mNumericUpDownTranslator = new NumericUpDownTranslator ( virtualBroker, invokeManagementService );
      mPanelTranslator = new PanelTranslator ( virtualBroker, invokeManagementService );
      mRichTextBoxTranslator = new RichTextBoxTranslator ( virtualBroker, invokeManagementService );
      mTrackBarTranslator = new TrackBarTranslator ( virtualBroker, invokeManagementService );
      mMonthCalendarTranslator = new MonthCalendarTranslator ( virtualBroker, invokeManagementService );
      mProgressBarTranslator = new ProgressBarTranslator ( virtualBroker, invokeManagementService );
      mMdiChildTranslator = new MdiChildTranslator ( virtualBroker, invokeManagementService );
      mMdiClientTranslator = new MdiClientTranslator ( virtualBroker, invokeManagementService );
    }

    public override bool Supports ( object o )
    {
      // .Net pseudonym for a "don't care", meaning this translators lower members
      // will handle the actual object instances.  These pseudonims were introduced to
      // avoid having to create subclasses that really shouldn't exist, like
      // a ToolStripComboBox, and also to avoid having to modify the 
      // parent ToolStripItem object that the winfroms drivers make use of.
      string objType = o.GetType ( ).ToString ( );
      // Type.ToString gives the full name with '+' before a nested type name, so these strings
      // match exactly these nested control types and not subclasses. A null o throws
      // NullReferenceException at GetType.
      if ( objType.Equals ( "System.Windows.Forms.ToolStripComboBox+ToolStripComboBoxControl" ) )
        return false;
      else if ( objType.Equals ( "System.Windows.Forms.ToolStripTextBox+ToolStripTextBoxControl" ) )
        return false;

      // GetTranslator always returns null if it doesn't support the object. 
      // "Simple" test as not to use method vector entries
      CVirtualControlTranslator tx = GetTranslator ( o );
      // Null comes from the fall-through at the end of GetTranslator. The second Supports call
      // also covers tool strips, where the returned translator is the one GetSpecificTranslator
      // picked rather than mToolStripTranslator.
      return ( ( tx != null ) && tx.Supports ( o ) );
    }

    // Contained translators w/ common ancestors first to avoid .Net artifacts
    public override CVirtualControlTranslator GetTranslator ( object o )
    {
      // The first translator whose Supports returns true wins, so an object accepted by several
      // translators goes to the one highest in this chain. mBaseControlTranslator is consulted
      // only after every other translator declines; moving an entry changes which translator gets
      // shared objects.
      if ( mMdiChildTranslator.Supports ( o ) )
        return mMdiChildTranslator;
      else if ( mPanelTranslator.Supports ( o ) )
        return mPanelTranslator;
      else if ( mMdiClientTranslator.Supports ( o ) )
        return mMdiClientTranslator;
      else if ( mLinkLabelTranslator.Supports ( o ) )
        return mLinkLabelTranslator;
      else if ( mLabelTranslator.Supports ( o ) )
        return mLabelTranslator;
      else if ( mRadioButtonTranslator.Supports ( o ) )
        return mRadioButtonTranslator;
      else if ( mCheckBoxTranslator.Supports ( o ) )
        return mCheckBoxTranslator;
      else if ( mButtonTranslator.Supports ( o ) )
        return mButtonTranslator;
      else if ( mDataGridTranslator.Supports ( o ) )
        return mDataGridTranslator;
      else if ( mTextBoxTranslator.Supports ( o ) )
        return mTextBoxTranslator;
      else if ( mMenuStripTranslator.Supports ( o ) )
        return mMenuStripTranslator;
      else if ( mToolStripTranslator.Supports ( o ) )
        return mToolStripTranslator.GetSpecificTranslator ( o );
      else if ( mComboBoxTranslator.Supports ( o ) )
        return mComboBoxTranslator;
      else if ( mListBoxTranslator.Supports ( o ) )
        return mListBoxTranslator;
      else if ( mListViewTranslator.Supports ( o ) )
        return mListViewTranslator;
      else if ( mTreeViewTranslator.Supports ( o ) )
        return mTreeViewTranslator;
      else if ( mTabControlTranslator.Supports ( o ) )
        return mTabControlTranslator;
      else if ( mDateTimePickerTranslator.Supports ( o ) )
        return mDateTimePickerTranslator;   
      else if ( mGroupBoxTranslator.Supports ( o ) )
        return mGroupBoxTranslator;
      else if ( mMaskedTextBoxTranslator.Supports ( o ) )
        return mMaskedTextBoxTranslator;
      else if ( mNumericUpDownTranslator.Supports ( o ) )
        return mNumericUpDownTranslator;
      else if ( mTrackBarTranslator.Supports ( o ) )
        return mTrackBarTranslator;
      else if ( mRichTextBoxTranslator.Supports ( o ) )
        return mRichTextBoxTranslator;
      else if ( mProgressBarTranslator.Supports ( o ) )
        return mProgressBarTranslator;
      else if ( mMonthCalendarTranslator.Supports ( o ) )
        return mMonthCalendarTranslator;
      else if ( mBaseControlTranslator.Supports ( o ) )
        return mBaseControlTranslator;
      // Reached when no contained translator accepts o; Supports treats this null as not
      // supported.
      return null;
    }

    private Dictionary<StripItemTranslator, CVirtualControlTranslator> CreateStripItemTranslators ( CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService )
    {
      // Nine entries, one per StripItemTranslator member. Add throws on a repeated key, so each
      // member can be registered only once.
      Dictionary<StripItemTranslator, CVirtualControlTranslator> strips = new Dictionary<StripItemTranslator, CVirtualControlTranslator> ( 10 );

      strips.Add ( StripItemTranslator.Item, new ToolStripItemTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.Label, new ToolStripLabelTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.Button, new ToolStripButtonTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.DropDownButton, new ToolStripDropDownButtonTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.SplitButton, new ToolStripSplitButtonTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.DropDownItem, new ToolStripDropDownItemTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.TextBox, new ToolStripTextBoxTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.ComboBox, new ToolStripComboBoxTranslator ( virtualBroker, invokeManagementService ) );
      strips.Add ( StripItemTranslator.MenuItem, new ToolStripMenuItemTranslator ( virtualBroker, invokeManagementService ) );

      return strips;
    }
  }
}
