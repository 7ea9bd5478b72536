/*
 * Decides whether a target belongs to a control by running its MatchRuleList, then binds this
 * control, a keyed clone of it, or a query clone to that target and reports match counts to a
 * status service. UseKeysOrQuery picks the mode. None gives one instance per target. UseKeys makes
 * CloneableControlHelper create a keyed clone for each further target. UseQuery adds a dynamic
 * ExecuteQuery method that fills parameters into Query and rematches. Attaching runs Attach, then
 * CanMatch and IsMatch, then AttachInternal, then SetupCloning, and the children are passed to
 * IMatchingService. Destruction promotes or removes clones before the helper is disposed, and a
 * static mutex lets only one query evaluation run at a time.
 */
using Torrovio.RaltaRix;

using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Match control that contains MatchRules, provides caching, and provides capability for dynamic control cloning at runtime.
	/// </summary>

	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	[ProvidesSmartKey("Key", typeof(SimpleKey), true)]
	public abstract class MatchControl
		: ControlBase, IMatchControl, ICloneableControl, IComparable, IKeyProvider, IMatchStatusControl
	{

		#region Constants

		/// <summary>
		/// Method for executing a query
		/// </summary>
		public const string EXECUTE_QUERY_METHOD_NAME = "ExecuteQuery";

		/// <summary>
		/// Parameter for timeout in executing a query
		/// </summary>
		public const string EXECUTE_QUERY_TIMEOUT_PARAMETER_NAME = "waitTimeout";

		/// <summary>
		/// The not allowed message
		/// </summary>
		protected const string NOT_ALLOWED_MESSAGE = "This change is not allowed. To make this change you will have to delete the control, and interrogate the control and its children again.";

		/// <summary>
		/// The to use keys message
		/// </summary>
		protected const string TO_USEKEYS_MESSAGE = "To set this control to UseKeys, the system will replace the TorrovioId match rule for this control and its child controls so you can attach this control to multiple targets. " +
							  "Review the match rules when this step is completed. Are you sure you want to continue?";

		/// <summary>
		/// The to use query from none message
		/// </summary>
		protected const string TO_USEQUERY_FROM_NONE_MESSAGE = "To set this control to UseQuery, the system will remove the match rules for this control and replace the match rules for its child controls. To revert this change you will have to delete the control and interrogate it and its children again. Are you sure you want to continue?";

		/// <summary>
		/// The to use query from none legacy message
		/// </summary>
		protected const string TO_USEQUERY_FROM_NONE_LEGACY_MESSAGE = "To set this control to UseQuery, the system will remove the match rule for this control. To revert this change you will have to delete the control and interrogate it and its children again. Are you sure you want to continue?";

		/// <summary>
		/// The to use query from use keys message
		/// </summary>
		protected const string TO_USEQUERY_FROM_USEKEYS_MESSAGE = "To set this control to UseQuery, the system will remove the match rule for this control. To revert this change you will have to delete the control and interrogate it and its children again. Are you sure you want to continue?";

		/// <summary>
		/// The to use query not matched message
		/// </summary>
		protected const string TO_USEQUERY_NOT_MATCHED_MESSAGE = "To enable use query for a control, you must be in interrogation mode and the control must be shown as matching in the palette.";

		/// <summary>
		/// The matchrule restriction for clone message
		/// </summary>
		protected const string MATCHRULE_RESTRICTION_FOR_CLONE_MESSAGE = "To enable use keys for a control that uses the TorrovioId match rule, you must be in interrogation mode and the control must be shown as matching in the palette.";

		/// <summary>
		/// The matchrule information header
		/// </summary>
		protected const string MATCHRULE_INFO_HEADER = "MatchRule Info";

		/// <summary>
		/// The torrovio identifier matchrule
		/// </summary>
		protected const string TORROVIO_ID_MATCHRULE = "TorrovioIdMatchRule";

		#endregion

		/// <summary>
		/// mMatchingIndex
		/// </summary>
		private int mMatchingIndex = 0;

		/// <summary>
		/// mMatchRules
		/// </summary>
		private MatchRuleList mMatchRules = null;

		/// <summary>
		/// mMatchingService
		/// </summary>
		private IMatchingService mMatchingService = null;

		/// <summary>
		/// The m target type
		/// </summary>
		private Type mTargetType = null;

		/// <summary>
		/// The m target type string
		/// </summary>
		private string mTargetTypeString = null;

		/// <summary>
		/// The m query cleanup
		/// </summary>
		private bool mQueryCleanup = false;

		/// <summary>
		/// The m execute lock
		/// </summary>
		private static readonly Mutex mExecuteLock = new Mutex(false);

		/// <summary>
		/// The m use keys or query
		/// </summary>
		private UseKeysOrQuery mUseKeysOrQuery = UseKeysOrQuery.None;

		/// <summary>
		/// The m query source JSON
		/// </summary>
		private string mQuerySourceJson = null;

		/// <summary>
		/// The m disposing
		/// </summary>
		private bool mDisposing = false;

		/// <summary>
		/// Gets the matching service.
		/// </summary>
		/// <value>
		/// The matching service.
		/// </value>
		/// <exception cref="Torrovio.Exceptions.BaseApplicationException">Could not retrieve IMatchingService.</exception>
		protected virtual IMatchingService MatchingService
		{
			// Resolved from Site on first use and cached, so every later read returns the same
			// service; Dispose clears the cache, and resolution fails with an exception rather
			// than returning null.
			[DebuggerStepThrough]
			get
			{
				if (mMatchingService == null)
				{
					mMatchingService = Site.GetService(typeof(IMatchingService)) as IMatchingService;
					if (mMatchingService == null) throw new Torrovio.Exceptions.BaseApplicationException("Could not retrieve IMatchingService.");
				}
				return mMatchingService;
			}
		}

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public override bool CanMatch
        {
            get
            {
                // An unattached control, or any control in UseKeys or UseQuery mode, can take
                // another target; an attached None-mode control may only match again when x-ray
                // vision is on and its current target is a Target flagged as an x-ray clone.
                if (Target == null || UseKeysOrQuery != UseKeysOrQuery.None) return true;
                if (Adapter.EnableXrayVision && Target is Target t)
                    return t.IsXrayClone;
                else
                    return false;
            }
        }

		/// <summary>
		/// Gets the torrovio identifier.
		/// </summary>
		/// <value>
		/// The torrovio identifier.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int TorrovioId
		{
			get
			{
				// Reading overwrites the stored id with InvalidId whenever IsMatchedWithTorrovioID
				// is false, so an id assigned while that flag is off does not survive the next
				// read.
				if (IsMatchedWithTorrovioID == false)
					mTorrovioId = Torrovio.Xray.TorrovioIdGenerator.InvalidId;

				return mTorrovioId;
			}
			set { mTorrovioId = value; }
		}

		/// <summary>
		/// Gets the matched torrovio identifier.
		/// </summary>
		/// <value>
		/// The matched torrovio identifier.
		/// </value>
		public int MatchedTorrovioId
		{
			get
			{
				// The TorrovioId rule is recognised by its ToString text containing
				// TORROVIO_ID_MATCHRULE, and the value comes from the first such rule found.
				foreach (MatchRule mr in MatchRules)
				{
					if (mr.ToString().Contains(TORROVIO_ID_MATCHRULE))
						return mr.GetValue<int>("TorrovioId");
				}

				// Reached with an empty rule list or when no rule's text contains the marker.
				return Torrovio.Xray.TorrovioIdGenerator.InvalidId;
			}
		}

		/// <summary>
		/// mTorrovioId
		/// </summary>
		private int mTorrovioId = Torrovio.Xray.TorrovioIdGenerator.InvalidId;

		/// <summary>
		/// Gets or sets the xray unique identifier.
		/// </summary>
		/// <value>
		/// The xray unique identifier.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string XrayGuid { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is xray clone.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is xray clone; otherwise, <c>false</c>.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsXrayClone { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is inherently sensitive.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is inherently sensitive; otherwise, <c>false</c>.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual bool InherentlySensitive { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is adapter running.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is adapter running; otherwise, <c>false</c>.
		/// </value>
		[Browsable(false)]
		public bool IsAdapterRunning { get => Adapter.IsRunning; }

		/// <summary>
		/// Gets or sets the query source JSON.
		/// </summary>
		/// <value>
		/// The query source JSON.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string QuerySourceJson
		{
			get { return mQuerySourceJson; }
			set
			{
				// Every assignment clears QueryDisplay, even when the same JSON is assigned again.
				mQuerySourceJson = value;
				QueryDisplay = string.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the query string.
		/// </summary>
		/// <value>
		/// The query string.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string QueryString { get; protected set; }

		/// <summary>
		/// Gets or sets the search query.
		/// </summary>
		/// <value>
		/// The query.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Tooltip(false)]
		public virtual string Query { get; set; }

		/// <summary>
		/// Gets or sets the search query without requiring 'QueryString='
		/// </summary>
		/// <value>
		/// The query.
		/// </value>
		[DisplayName("Query")]
		[Browsable(false)]
		[ReadOnly(true)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor("Torrovio.Applications.Design.Editors.QueryEditor, Torrovio.Applications.Design", typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter("Torrovio.Applications.Converters.QueryTypeConverter, Torrovio.Applications")]
		public virtual string QueryDisplay { get; set; }

		/// <summary>
		/// Gets or sets the query results - Collection of target results.
		/// </summary>
		/// <value>
		/// The query results.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public ICollection QueryResults { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MatchControl"/> class.
		/// </summary>
		public MatchControl()
			: base()
		{
			// Key, NextKey, Prototype and Clones all delegate to this helper, so it must exist
			// before any of them is used.
			CloneHelper = new CloneableControlHelper(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// While set, FireCloneStateChangedEvent skips its Matched reports, so detaching
				// clones during disposal does not push match counts for a control that is going
				// away.
				mDisposing = true;

				if (CloneHelper != null)
				{
					if (Clones != null && Clones.Count > 0)
					{
						// Copied to an array first, so the loop is unaffected if detaching a clone
						// changes the Clones list.
						IControl[] clones = Clones.ToArray();
						foreach (IControl control in clones) control.Detach();
					}

					// Nulling the helper after disposing it makes later FireCloneStateChangedEvent
					// calls return at once and makes Clones return null.
					CloneHelper.Dispose();
					CloneHelper = null;
				}

				mMatchRules = null;
				mMatchingService = null;

				// The Stopped handler was only subscribed if EvaluateQuery ran at least once, so
				// unsubscription is guarded by the same flag.
				if (mQueryCleanup)
					Adapter.Stopped -= Adapter_Stopped;
			}

			base.Dispose(disposing);

			// Cleared only after base disposal, because base.Dispose can still reach code that
			// reads the flag.
			mDisposing = false;
		}

		/// <summary>
		/// Gets a collection of IMatchRule.
		/// </summary>
		/// <value>
		/// The match rules.
		/// </value>
		[Browsable(false)]
		[ControlList(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public MatchRuleList MatchRules
		{
			[DebuggerStepThrough]
			get
			{
				// Created on first read and owned by this control; after Dispose nulls the field,
				// a later read builds a fresh empty list.
				if (mMatchRules == null)
				{
					mMatchRules = new MatchRuleList(this);
				}
				return mMatchRules;
			}
		}

		/// <summary>
		/// Gets or the most optimal clone helper; based on SelfClone, Clone, and None.
		/// </summary>
		/// <value>
		/// The clone helper.
		/// </value>
		protected virtual CloneableControlHelper CloneHelper { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance use keys.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance use keys; otherwise, <c>false</c>.
		/// </value>
		[Description("Indicates whether clones of this control can be created, or if this control is queryable.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[DefaultValue(UseKeysOrQuery.None)]
		[RefreshProperties(RefreshProperties.All)]
		[PropertyViewerFilter("Main", true)]
		[TypeConverter("Torrovio.Applications.Converters.UseKeysOrQueryConverter, Torrovio.Applications")]
		[ExtendedMetadata(true)]
		public virtual UseKeysOrQuery UseKeysOrQuery
		{
			get { return mUseKeysOrQuery; }
			set
			{
				// Assigning the current mode does nothing: no prompt, no event and no change to
				// the dynamic ExecuteQuery method.
				if (value == mUseKeysOrQuery) return;

				// The previous mode decides which confirmation text is shown and blocks any switch
				// away from UseQuery.
				UseKeysOrQuery oldUseKeysOrQuery = mUseKeysOrQuery;

				switch (value)
				{
					case UseKeysOrQuery.None:
						{
							// Leaving UseQuery is refused; the early return also skips the
							// dynamic-method sync at the end, so ExecuteQuery stays registered.
							if (oldUseKeysOrQuery == UseKeysOrQuery.UseQuery)
							{
								MessageBox.Show(NOT_ALLOWED_MESSAGE, MATCHRULE_INFO_HEADER, MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}

							mUseKeysOrQuery = value;
						}
						break;

					case UseKeysOrQuery.UseKeys:
						{
							if (oldUseKeysOrQuery == UseKeysOrQuery.UseQuery)
							{
								MessageBox.Show(NOT_ALLOWED_MESSAGE, MATCHRULE_INFO_HEADER, MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}

							// The extra checks apply only when x-ray vision is on, the control is
							// an IXrayControl that replaces rules when cloning, and it was matched
							// by TorrovioId.
							if (Adapter.EnableXrayVision && DoMatchRulesNeedReplacing() && IsMatchedWithTorrovioID)
							{
								// The switch needs a running adapter, a target that still matches,
								// and a target that is not itself an x-ray clone; otherwise the
								// mode is left unchanged.
								if (Adapter.IsRunning && IsMatch(Target) && !IsIdentifiedAsClone)
								{
									if (MessageBox.Show(TO_USEKEYS_MESSAGE, MATCHRULE_INFO_HEADER, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.No)
										return;

									// Set before the event fires, so handlers see UseKeys already
									// in effect.
									mUseKeysOrQuery = value;
									//perform notification only after the value has changed
									FireCloneStateChangedEvent();
								}
								else
								{
									// The mode stays as it was, but control still falls through to
									// the dynamic-method sync below.
									MessageBox.Show(MATCHRULE_RESTRICTION_FOR_CLONE_MESSAGE, MATCHRULE_INFO_HEADER, MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
							}
							else
							{
								// Controls outside the TorrovioId restriction switch to UseKeys
								// without any prompt.
								mUseKeysOrQuery = value;
								//perform notification only after the value has changed
								FireCloneStateChangedEvent();
							}
						}
						break;

					case UseKeysOrQuery.UseQuery:
						{
							// A matched control asks for confirmation; answering No returns before
							// both the state change and the dynamic-method sync.
							if (IsMatched)
							{
								string message;
								if (oldUseKeysOrQuery == UseKeysOrQuery.UseKeys)
								{
									message = TO_USEQUERY_FROM_USEKEYS_MESSAGE;
								}
								else
								{
									// Coming from None, the wording depends on whether the control
									// was matched through a TorrovioId rule.
									message = IsMatchedWithTorrovioID ? TO_USEQUERY_FROM_NONE_MESSAGE : TO_USEQUERY_FROM_NONE_LEGACY_MESSAGE;
								}

								if (MessageBox.Show(message, MATCHRULE_INFO_HEADER, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.No)
									return;

								mUseKeysOrQuery = value;
								//perform notification only after the value has changed
								FireCloneStateChangedEvent();
							}
							else if (!DesignMode || IsDesignComponentLoading || Utils.HierarchyHelper.IsClone(this))
							{
								// An unmatched control switches silently when not in design mode,
								// while the designer is still loading, or when the control is a
								// clone; no clone-state event is raised in this case.
								mUseKeysOrQuery = value;
							}
							else
							{
								// In the designer, an unmatched original control may not switch to
								// UseQuery, and the mode is left unchanged.
								MessageBox.Show(TO_USEQUERY_NOT_MATCHED_MESSAGE, MATCHRULE_INFO_HEADER, MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
						break;

					default:
						// Only the three defined modes are accepted; any other enum value throws
						// before anything changes.
						throw new ApplicationException($"Unknown UseKeysOrQuery value: {value}");
				}

				//add executequery method if query is enabled
				if (mUseKeysOrQuery == UseKeysOrQuery.UseQuery)
				{
					// Runs after every case that did not return early, keeping ExecuteQuery
					// registered exactly while the final mode is UseQuery.
					AddDynamicQueryExecuteMethod();
				}
				//otherwise remove it
				else if (DynamicMembers.MethodExists(EXECUTE_QUERY_METHOD_NAME))
				{
					// The method is removed only if it exists, so leaving a mode that never had it
					// is harmless.
					DynamicMembers.RemoveMethod(EXECUTE_QUERY_METHOD_NAME);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance can support query.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can support query; otherwise, <c>false</c>.
		/// </value>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual bool CanSupportQuery { get { return false; } }

		/// <summary>
		/// Gets or sets a value indicating whether this instance can execute query.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can execute query; otherwise, <c>false</c>.
		/// </value>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual bool CanExecuteQuery { get { return UseKeysOrQuery == UseKeysOrQuery.UseQuery; } }

		/// <summary>
		/// Gets or sets a value indicating whether [use keys].
		/// </summary>
		/// <value>
		/// <c>true</c> if [use keys]; otherwise, <c>false</c>.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[RefreshProperties(RefreshProperties.All)]
		[ExtendedMetadata(true)]
		[DefaultValue(false)]
		[Browsable(false)]
		public virtual bool UseKeys
		{
			get { return UseKeysOrQuery == UseKeysOrQuery.UseKeys; }
			set
			{
				// Setting true goes through the UseKeysOrQuery setter with all its prompts;
				// setting false only reverts UseKeys to None and leaves UseQuery untouched.
				if (value)
					UseKeysOrQuery = UseKeysOrQuery.UseKeys;
				else if (UseKeysOrQuery == UseKeysOrQuery.UseKeys)
					UseKeysOrQuery = UseKeysOrQuery.None;
			}
		}

		/// <summary>
		/// Gets the target type display.
		/// </summary>
		/// <value>
		/// The target type display.
		/// </value>
		[DisplayName("TargetType")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public Type TargetTypeDisplay
		{
			get
			{
				return TargetType;
			}
		}

		/// <summary>
		/// Gets or sets the type of the target.
		/// </summary>
		/// <value>
		/// The type of the target.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Type TargetType
		{
			get
			{
				// The type is resolved from the stored name on first read and cached; a name that
				// cannot be resolved is tried again on every read while the cache stays null.
				if (mTargetType == null && !String.IsNullOrEmpty(mTargetTypeString))
				{
					mTargetType = TypeResolutionService.GetType(mTargetTypeString);
				}
				return mTargetType;
			}
			set
			{
				mTargetType = value;
				// The name is kept as the full type name plus the simple assembly name, for
				// example type Foo.Bar in assembly Foo.Lib gives "Foo.Bar, Foo.Lib".
				mTargetTypeString = value.FullName + ", " + value.Assembly.GetName().Name;
			}
		}

		/// <summary>
		/// Gets or sets the type of the target string.
		/// </summary>
		/// <value>
		/// The type of the target string.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string TargetTypeString
		{
			get { return mTargetTypeString; }
			set
			{
				mTargetTypeString = value;
				// The cached type is dropped so the next TargetType read resolves the new name.
				mTargetType = null;
			}
		}

		/// <summary>
		/// Gets the matching index display.
		/// </summary>
		/// <value>
		/// The matching index display.
		/// </value>
		[DisplayName("MatchingIndex")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int MatchingIndexDisplay
		{
			get
			{
				return MatchingIndex;
			}
		}

		/// <summary>
		/// Gets or sets the index of the matching.
		/// </summary>
		/// <value>
		/// The index of the matching.
		/// </value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int MatchingIndex
		{
			get
			{
				return mMatchingIndex;
			}
			set
			{
				mMatchingIndex = value;
			}
		}

		/// <summary>
		/// Gets or sets the unique Key value for this form.
		/// </summary>
		/// <value>The key.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Private)]
		[Category("Data")]
		[Browsable(false)]
		[Description("Gets or sets the unique Key value for this form.")]
		public string Key
		{
			// The key lives in the clone helper, where the key lookups in GetKeyInstance and
			// IsKeyAssigned find it.
			get { return CloneHelper.Key; }
			set { CloneHelper.Key = value; }
		}

		/// <summary>
		/// The clones.
		/// </summary>
		/// <value></value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Browsable(false)]
		public ControlList Clones { get { return CloneHelper == null ? null : CloneHelper.Clones; } }

		/// <summary>
		/// The clone from which this instance is created.
		/// </summary>
		/// <value></value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Browsable(false)]
		public virtual ICloneableControl Prototype
		{
			// Returns null when the helper has already been released by Dispose or
			// OnDestroyedCallback.
			get { return CloneHelper?.Prototype; }
			set { CloneHelper.Prototype = value; }
		}


		/// <summary>
		/// The next key.
		/// </summary>
		/// <value></value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[Browsable(false)]
		public ICloneableControl NextKey
		{
			get { return CloneHelper.NextKey; }
			set { CloneHelper.NextKey = value; }
		}

		/// <summary>
		/// Gets the clones.
		/// </summary>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[ContextlessAttribute/*does not depend on target*/(true)]
		public CloneCollection GetClones()
		{
			// This control joins the list only while it is created and not disposed; clones are
			// always included.
			var created = IsCreated && !IsDisposed;

			var nonNullClones = Clones?.Count ?? 0;
			IComponent[] list;
			if (created)
			{
				// This control takes the extra last slot; the clones are copied into the front
				// slots.
				list = new IComponent[nonNullClones + 1];
				list[nonNullClones] = this;
			}
			else
				list = new IComponent[nonNullClones];

			if (nonNullClones > 0)
			{
				// Sorting uses CompareTo, which orders the controls by their targets and puts
				// unattached ones last. For example, two clones plus this control give a
				// three-element array that is then sorted.
				Clones.CopyTo(list, 0);
				Array.Sort(list);
			}

			return new CloneCollection(list, this);
		}

		/// <summary>
		/// Gets a boolean indicating whether this rule is matched by a specified target.  While matching results are available in the results out
		/// parameter.
		/// </summary>
		/// <param name="target">The target to check for a match.</param>
		/// <param name="results">An array of match results describing the individual results for each MatchRule.</param>
		/// <returns>True if the target matched all MatchRules, otherwise false.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetMatchResults(ITarget target, out IMatchResult[] results)
		{
			bool isMatched = true;

			// A null, disposed or disallowed target yields an empty result array and false without
			// running any rule.
			if (target == null || target.IsDisposed || !GetAllowedTargetType().IsInstanceOfType(target))
			{
				results = new MatchResult[0];
				return false;
			}

			// The rules are copied under the list lock, so they are evaluated outside it and other
			// threads can edit the list meanwhile.
			IMatchRule[] rules = new IMatchRule[MatchRules.Count];
			lock (MatchRules.SyncRoot)
				MatchRules.CopyTo(rules, 0);
			results = new MatchResult[rules.Length];

			// Unlike IsMatch, every rule is evaluated even after a failure, so each rule gets a
			// result; with no rules the method returns true and an empty array.
			for (int ruleIndex = 0; ruleIndex < rules.Length; ruleIndex++)
			{
				results[ruleIndex] = new MatchResult(rules[ruleIndex], target, rules[ruleIndex].IsMatch(target));
				// For example, rules that give true, false, true leave three results and a final
				// false.
				isMatched &= results[ruleIndex].IsMatch;
			}

			return isMatched;
		}

		/// <summary>
		/// Gets a boolean indicating whether the given rule matches the target.
		/// </summary>
		/// <param name="target">Target of the control.</param>
		/// <param name="rule">The match rule to evaluate.</param>
		/// <param name="result">The match result for the rule.</param>
		/// <returns>True if the target matched the rule, otherwise false.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetMatchResult(ITarget target, IMatchRule rule, out IMatchResult result)
		{
			// The rule need not belong to MatchRules; it is evaluated while the list lock is held.
			lock (MatchRules.SyncRoot)
				result = new MatchResult(rule, target, rule.IsMatch(target));
			return result.IsMatch;
		}

		/// <summary>
		/// Gets a boolean value indicating that when this control is used to match the specified target, if it will be a match.
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual bool IsMatch(ITarget target, bool designMode)
		{
			// designMode is ignored here, and overrides may use it.
			return IsMatch(target);
		}

		/// <summary>
		/// Gets a boolean value indicating that when this control is used to match the specified target, if it will be a match
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual bool IsMatch(ITarget target)
		{
			// A null target never matches and produces no trace output.
			if (target == null) return false;

			bool isMatch = false;

			if (!GetAllowedTargetType().IsInstanceOfType(target))
			{
				Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.MATCHING, Adapter, this, $"IsMatch: Target type {target.GetType()} is not allowed for this control.  Target: {target}");
				return false;
			}

			// Rules run in list order under the lock and stop at the first failure; with an empty
			// list isMatch stays false, so a control without rules never matches here.
			lock (MatchRules.SyncRoot)
			{
				foreach (IMatchRule rule in MatchRules)
				{
					if (!(isMatch = rule.IsMatch(target)))
					{
						break;
					}
					else
						Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.MATCHING, Adapter, this, $"IsMatch succeeded for rule {rule.GetType().Name} - Target: {target}");
				}
			}

			if (isMatch)
				Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.MATCHING, Adapter, this, $"IsMatch success - target: {target}");
			else
				Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.MATCHING, Adapter, this, $"IsMatch failed - target: {target}");

			return isMatch;
		}

		/// <summary>
		/// Attaches this match control and its descendent controls to the target reference provided.
		/// </summary>
		/// <param name="target">The target reference to attach.</param>
		public override bool Attach(ITarget target)
		{
			// The operands run in order: CanMatch is checked first, rules are evaluated only if it
			// passes, and attaching happens only after a successful match.
			return CanMatch && IsMatch(target) && AttachInternal(target);
		}

		/// <summary>
		/// Sets up cloning.
		/// </summary>
		/// <param name="target">Target for the control.</param>
		/// <returns>MatchControl.</returns>
		protected virtual MatchControl SetupCloning(ITarget target)
		{
			// Set when no key was chosen for the next attach, which forces a fresh GUID key even
			// if the original control already has one.
			var setKeyForOrigionalControl = false;
			MatchControl task;
			// A key chosen on the prototype takes priority: that control receives the target, and
			// the choice is cleared so it applies to one attach only.
			if (Prototype.NextKey != null)
			{
				task = Prototype.NextKey as MatchControl;
				Prototype.NextKey = null;

				Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.KEYS, Adapter, this, $"Attach - Next Instance - Adapter: {Adapter.Name}, Control: {Name}, Target: {target}, Key: {(task == null ? "null" : task.Key)}");
			}
			else if (Target == null)
			{
				// An unattached control takes the target itself; in UseKeys mode it also registers
				// as the blueprint and instance from which later clones are built.
				task = this;

				if (UseKeys)
				{
					task.CloneHelper.RegisterCloneBlueprint(task);
					task.CloneHelper.ClonedInstanceBroker.RegisterInstance(task);
				}

				if (!task.CloneHelper.NextKeySet)
				{
					setKeyForOrigionalControl = true;
				}
				// Reset so the next attach starts without a chosen key.
				task.CloneHelper.NextKeySet = false;

				Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.KEYS, Adapter, this, $"Attach - Current Instance - Adapter: {Adapter.Name}, Control: {Name}, Target: {target}, Key: {task.Key}");
			}
			else
			{
				// An attached control creates a new clone; its mode is copied straight into the
				// field, bypassing the setter's prompts and dynamic-method handling.
				task = CloneHelper.CreateClone() as MatchControl;
				if (task != null)
					task.mUseKeysOrQuery = UseKeysOrQuery;

				FireCloneStateChangedEvent();
				Diagnostics.Diagnostic.TraceVerbose(Diagnostics.TraceCategory.KEYS, Adapter, this, $"Attach - Clone Instance - Adapter: {Adapter.Name}, Control: {Name}, Target: {target}, Key: {(task == null ? "null" : task.Key)}");
			}

			// Reached when the chosen NextKey is not a MatchControl or the helper returned no
			// clone.
			if (task == null)
			{
				throw new Torrovio.Exceptions.BaseApplicationException("Null Control.");
			}

			//If this task control doesn't have a key, assign one.
			if (task.Key == null || setKeyForOrigionalControl)
				task.Key = Guid.NewGuid().ToString();

			// The returned instance has a key, either one it already had or a newly generated GUID
			// string.
			return task;
		}

		/// <summary>
		/// Attaches to target
		/// </summary>
		/// <param name="target">The target.</param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual bool AttachInternal(ITarget target)
		{
			// Query-mode controls skip cloning and always attach themselves.
			MatchControl self = UseKeysOrQuery != UseKeysOrQuery.UseQuery ? SetupCloning(target) : this;

			// An instance that already has a target, such as a NextKey control that is still
			// attached, is reported as attached without rebinding.
			if (self.Target != null)
				return true;

			// The target is bound before the x-ray ids are copied and the children are matched, so
			// both steps see the new target; the x-ray check uses this control's TorrovioId flag
			// while the ids go to the chosen instance.
			self.AttachTarget(target);

			//only do this if xray vision is on and this control has specified it wants to use torrovio ids
			if (Adapter.EnableXrayVision && IsMatchedWithTorrovioID)
				self.RefreshXrayIds(target);

			self.AttachControls(target);

			// OnCreated assigns a GUID key if none exists before the created notification is
			// raised.
			self.OnCreated(EventArgs.Empty);

			Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, Adapter, this, string.Format("Control is matched. Target: {0}, ParentTarget: {1}", target, Parent != null && Parent.Target != null ? Parent.Target.ToString() : "null"));

			// The matching service is notified for this control, not for the clone that may have
			// received the target.
			NotifyMatchingService();

			return true;
		}

		// notice that it's overriden so that it calls ResetCreatedState() BEFORE OnCreatedCallback() so the IsCreated is reset BEFORE the the
		// DestroyedEvent is fired
		/// <summary>
		/// Called when [destroyed].
		/// </summary>
		/// <param name="args">The <see cref="ControlDestroyedEventArgs"/> instance containing the event data.</param>
		protected override void OnDestroyed(ControlDestroyedEventArgs args)
		{
			ResetCreatedState();

			var lastCloneRemoved = false;
			// Clone bookkeeping runs only for top-level controls or controls whose parent is still
			// attached, and only at design time while the adapter is not stopping.
			if (Parent == null || Parent.Target != null)
			{
				if (Adapter != null && !Adapter.IsStopping && Adapter.DesignTime && CloneHelper != null)
				{
					const int LAST_CLONE = 1;
					// A count of exactly one means this control's removal takes away the last
					// clone; a null count is never equal and leaves the flag false.
					var cloneCount = Prototype?.Clones?.Count;
					if (cloneCount == LAST_CLONE)
						lastCloneRemoved = true;

					// When the prototype is destroyed, the first remaining clone is promoted if it
					// still has a target; when a clone is destroyed, it is removed from the
					// prototype's list before the event fires, so later counts exclude it.
					if (CloneHelper.IsPrototype)
					{
						// make the first remaining attached clone the prototype
						var put = false;
						IControl clone = null;
						if (Prototype?.Clones != null && cloneCount > 0)
							clone = Prototype?.Clones[0];
						if (clone != null && clone.Target != null)
							put = true;
						if (put)
							CloneableControlHelper.MakePrototype(clone.Target);
					}
					else
					{
						// must be a clone -> remove it from the prototype's clone list
						Prototype.Clones.Remove(this);
					}
				}
			}

			// Raised before the destroyed callback, while CloneHelper still exists, because
			// FireCloneStateChangedEvent returns early once it is null.
			FireCloneStateChangedEvent(true, lastCloneRemoved);


			// If the target is still created, the Destroyed event runs asynchronously and the
			// helper is released in its callback; otherwise the helper is released at once.
			if (args.TargetIsCreated)
				FireEventAsynchronously(DestroyedEvent, args, OnDestroyedCallback);
			else
				OnDestroyedCallback();
		}

		/// <summary>
		/// Called when [destroyed callback].
		/// </summary>
		/// <param name="result">The <see cref="IAsyncResult" /> instance containing the event data.</param>
		protected virtual void OnDestroyedCallback(IAsyncResult result)
		{
			OnDestroyedCallback();
		}

		/// <summary>
		/// Dispose the clonehelper in the base dispose.
		/// </summary>
		protected virtual void OnDestroyedCallback()
		{
			try
			{
				// Only clone helpers are released here; the prototype keeps its helper because it
				// holds the clone list and keys.
				if (CloneHelper != null && !CloneHelper.IsPrototype)
				{
					var helper = CloneHelper;
					// The field is cleared before Dispose, so code reached during disposal sees no
					// helper.
					CloneHelper = null;
					helper.Dispose();
				}
			}
			catch (Exception e)
			{
				// Exceptions are published instead of rethrown, because this may run from an
				// asynchronous event callback.
				Diagnostics.Diagnostic.PublishException(Diagnostics.TraceCategory.ADAPTERS, e);
			}
		}

		/// <summary>
		/// Detach all controls from target and target from controls.
		/// </summary>
		public override void Detach(bool destroyControl)
		{
			// When the parent exists but has no target, the clones are detached too, through a
			// copied array because detaching can change the list.
			if (Parent != null && Parent.Target == null && Clones != null)
			{
				IControl[] clones = Clones.ToArray();
				foreach (IControl control in clones) control.Detach(destroyControl);
			}

			// clear the xray guid of the target
			if (Target != null)
				Target.XrayGuid = null;

			// Runs after the target's XrayGuid has been cleared, while Target still refers to it.
			base.Detach(destroyControl);
		}

		/// <summary>
		/// Matches the set of child controls to the child targets of the passed in target.
		/// </summary>
		/// <param name="target"></param>
		protected override void AttachControls(ITarget target)
		{
			// Only targets that provide child targets get their child controls matched; other
			// targets leave the children unattached.
			ITargetProvider provider = target as ITargetProvider;
			if (provider != null)
				MatchingService.MatchControls(Controls, provider, false);
		}

		/// <summary>
		/// Performs an expedited match to the specified reference.  This method bypasses the builtin matching operation and use externally
		/// derived matching heuristics to match a control to a target.
		/// </summary>
		/// <param name="target">Target to assign to the control.</param>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void QuickAttach(ITarget target)
		{
			// The target's SyncRoot is held so the old binding is removed and the new one made as
			// one step. No rules are evaluated, no children are matched and OnCreated is not
			// called.
			lock (target.SyncRoot)
			{
				DetachTarget();
				AttachTarget(target);
			}

			// A quick attach always reports exactly one match.
			MatchingStatusService?.Matched(this, 1);
		}

		/// <summary>
		/// Returns the type of target that this control is capable of consuming.
		/// </summary>
		/// <returns>The type of target that this control is capable of consuming.</returns>
		[DebuggerStepThrough]
		protected virtual Type GetAllowedTargetType()
		{
			// The base class accepts any ITarget; overrides narrow what IsMatch, GetMatchResults
			// and Initialize accept.
			return typeof(ITarget);
		}

		/// <summary>
		/// Initializes the control with the given target.
		/// </summary>
		/// <param name="target">Target to initialize with.</param>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public override void Initialize(ITarget target)
		{
			// An unsupported target throws before the base initialization runs.
			if (!GetAllowedTargetType().IsInstanceOfType(target))
				throw new NotSupportedException("The target does not implement " + GetAllowedTargetType());

			base.Initialize(target);
		}

		/// <summary>
		/// Get the number of matches for the parent of this control versus the matchrules contained within this control.
		/// </summary>
		/// <value>The number of matches.</value>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual int NumberOfMatches
		{
			get
			{
				// Same count as NotifyMatchingService uses, but the flag saying whether a status
				// update is due is discarded.
				return GetNumberOfMatchesAndShouldUpdateMatchingStatus(out bool dontCare);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is matched.
		/// </summary>
		/// <value><c>true</c> if this instance is matched; otherwise, <c>false</c>.</value>
		public bool IsMatched { get { return Target != null; } }

		/// <summary>
		/// Activates the target if it's available within the control hierarchy and brings it to the front;
		/// @see ActivateAndBringToFront()
		/// </summary>
		public void ActivateTarget()
		{
			// Only recordable targets can be activated; for any other target, or no target,
			// nothing happens.
			if (Target is Torrovio.RaltaRix.Recording.IRecordableTarget target)
				target.ActivateAndBringToFront();
		}

		/// <summary>
		/// Invokes dynamic methods.
		/// </summary>
		/// <param name="methodName">The method name.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="sourceString">The source string.</param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public override object InvokeMethod(string methodName, object[] parameters, string sourceString)
		{
			// Check for available dynamic execute query method
			if (methodName != EXECUTE_QUERY_METHOD_NAME || !DynamicMembers.MethodExists(EXECUTE_QUERY_METHOD_NAME))
				return base.InvokeMethod(methodName, parameters, sourceString);

			// Get the specific execute query method to the specified parameter list length
			var method = DynamicMembers.GetMethods().FirstOrDefault(m => m.Name == EXECUTE_QUERY_METHOD_NAME
				&& m.GetParameters().Length == parameters.Length);

			// Method was not found, let the base implementation handle it
			if (method == null)
				return base.InvokeMethod(methodName, parameters, sourceString);

			// At this point an ExecuteQuery overload with the same argument count exists. Each
			// non-timeout argument replaces "@name" in the query, so query "Id=@id" with id 5
			// becomes "Id=5", and a null argument removes the placeholder text.
			var query = Query;

			// Base query is empty, just evaluate the empty query
			if (string.IsNullOrWhiteSpace(query))
				return EvaluateQuery(query);

			// timeout parameter, arguments must be int
			int? timeout = null;

			// Parse execute query method parameters
			method.GetParameters().ForEach(paramInfo =>
			{
				// This is the timeout argument, save it for execution
				if (paramInfo.Name == EXECUTE_QUERY_TIMEOUT_PARAMETER_NAME)
				{
					// Convert and save the execute query timeout parameter value
					timeout = parameters[paramInfo.Position] as int?;
					// A timeout argument that is not a boxed int becomes null, so the overload
					// with the fixed default timeout is used.
					return;
				}

				// Parameter argument, replace the parameter name in the base query with the argument value
				query = query.Replace($"@{paramInfo.Name}", ConvertParameterValue(parameters[paramInfo.Position]));
			});

			// Run execute query with timeout
			if (timeout != null)
				return EvaluateQuery(query, timeout.Value);

			// Run execute query without timeout
			return EvaluateQuery(query);
		}

		/// <summary>
		/// Adds the execute query method to the dynamic members of this control
		/// </summary>
		/// <param name="parameters">optional query parameters</param>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void AddDynamicQueryExecuteMethod(IDictionary<string, Type> parameters = null)
		{
			// Add dynamic query parameters
			var dynamicParameters = new List<DynamicParameterInfo>();
			// Query parameters take positions 0, 1 and so on in dictionary order, and waitTimeout
			// always comes last; two parameters put waitTimeout at position 2.
			var position = 0;
			if (parameters != null)
			{
				// InvokeMethod matches arguments to these names by position.
				foreach (var param in parameters)
					dynamicParameters.Add(new DynamicParameterInfo(param.Key, param.Value, false, false, position++));
			}

			// Query execution timeout
			dynamicParameters.Add(new DynamicParameterInfo(EXECUTE_QUERY_TIMEOUT_PARAMETER_NAME, typeof(int), false, false, position));

			// Add the dynamic query execute method
			DynamicMembers.AddDynamicMethod(EXECUTE_QUERY_METHOD_NAME, dynamicParameters.ToArray(), typeof(ISingleControlCollection), true, EXECUTE_QUERY_METHOD_NAME);
		}

		/// <summary>
		/// Attempts to re-match this control.  If the control is currently matched, it will be detached before attempting to rematch.
		/// </summary>
		[Description("Attempts to re-match this control.  If the control is currently matched, it will be detached before attempting to rematch.")]
		public virtual void Rematch()
		{
			Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.MATCHING, "Rematch Invoked");
			// false is passed here, whereas EvaluateQuery passes true when rematching its query
			// control.
			MatchingService.Rematch(this, false);
		}

		/// <summary>
		/// Attempts to re-match the children of this control.
		/// </summary>
		[Description("Attempts to re-match the children of this control.")]
		public virtual void RematchChildren(bool detach)
		{
			Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.MATCHING, "Rematch Children Invoked");
			// Children can only be rematched under a target that provides child targets; an
			// unattached control does nothing.
			if (Target is ITargetProvider)
				MatchingService.RematchChildren(this, detach, false);
		}

		/// <summary>
		/// Gets a control instance that's of the supplied key value.  Key can be either a supported proxy object that IComponentKeyBase
		/// derives from, or the value returned from the GetKeyInstance(name) method.
		/// </summary>
		/// <param name="key">A proxy object identifying a specific control of this type on the form.</param>
		/// <returns>A control instance matching the key.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Description("Gets the unique key instance for the control")]
		public virtual IComponent GetKeyInstance(RaltaRix.Design.Key key)
		{
			if (key == null)
			{
				// A null key always throws.
				throw new Torrovio.Exceptions.BaseApplicationException("Key cannot be null.");
			}

			// Only SimpleKey is supported; it is forwarded under the key name "Key".
			if (!(key is SimpleKey ssKey))
			{
				throw new Torrovio.Exceptions.BaseApplicationException($"Key of type {key.GetType()} is not supported.");
			}

			return GetKeyInstance("Key", ssKey);
		}

		/// <summary>
		///   <para>Gets a control instance that's of the supplied key value.  Key is of a type of the supported object the name parameter corresponds to.</para>
		/// </summary>
		/// <returns>A control instance matching the key.</returns>
		/// <param name="name">The name of the key to use.</param>
		/// <param name="key">A key object identifying a specific control of this type on the form.  The object type should be of the object type corresponding
		/// to the name parameter</param>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Description("Gets the unique key instance for control")]
		public virtual IComponent GetKeyInstance(string name, object key)
		{
			if (key == null)
			{
				throw new Torrovio.Exceptions.BaseApplicationException("Key cannot be null.");
			}

			IComponent result = null;

			// Only the name "Key" is recognised; any other name returns null without error.
			if (name == "Key")
			{
				if (key is SimpleKey ssKey)
				{
					// The lookup combines this control's unique id with the key's value, so equal
					// key values on different controls stay separate.
					var componentIdentity = ClonedInstanceSite.GetUniqueId(this);
					result = CloneHelper.ControlKeyManager.GetControl(componentIdentity, ssKey.Value);
				}
				else
				{
					throw new Torrovio.Exceptions.BaseApplicationException("Key is not of the correct type (SimpleKey) for the specified key name.");
				}
			}

			return result;
		}

		/// <summary>
		/// Provides the ability to verify if a key has been assigned to any instances of this control.
		/// </summary>
		/// <param name="key">The key to verify.</param>
		/// <returns></returns>
		[ContextlessAttribute/*does not depend on target*/(true)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[Description("Verifies that key is assigned.")]
		public virtual bool IsKeyAssigned(string key)
		{
			// Delegates to the helper, which holds the keys of all instances.
			return CloneHelper.IsKeyAssigned(key);
		}

		/// <summary>
		/// Provides the ability to set the next clone control invoked.
		/// </summary>
		/// <param name="key">The key to use for control selection.</param>
		[ContextlessAttribute/*does not depend on target*/(true)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		[Description("Set next key control using unique key.")]
		public virtual void SetNextKey(string key)
		{
			// The chosen key is held by the helper; SetupCloning reads the prototype's NextKey on
			// the next attach.
			CloneHelper.SetNextKey(key);
		}

		#region ICloneableControl Members

		/// <summary>
		/// Indicates that the CloneStateChanged event is ready to be fired to registed handlers.
		/// </summary>
		[EventName("CloneStateChanged")]
		protected static readonly object CloneStateChangedEvent = new object();

		/// <summary>
		/// Occurs when the clone state of this control changes.
		/// </summary>
		[Synchronicity(Synchronicity.Asynchronous)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler<CloneStateChangedEventArgs> CloneStateChanged
		{
			// Handlers are stored in the base event list under the static CloneStateChangedEvent
			// object and are raised asynchronously.
			add { AddEventHandler(CloneStateChangedEvent, value); }
			remove { RemoveEventHandler(CloneStateChangedEvent, value); }
		}
		#endregion

		/// <summary>
		/// Fires the clone state changed event.
		/// </summary>
		/// <param name="controlDestroyed">if set to <c>true</c> [control destroyed].</param>
		/// <param name="lastCloneRemoved">if set to <c>true</c> [last clone removed].</param>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void FireCloneStateChangedEvent(bool controlDestroyed = false, bool lastCloneRemoved = false)
		{
			// Returns without reporting once the helper has been released by Dispose or
			// OnDestroyedCallback.
			if (CloneHelper == null) return;

			// Only the prototype raises the event; a clone forwards it to the prototype with
			// lastCloneRemoved false.
			if (CloneHelper.IsPrototype)
				FireEventAsynchronously(CloneStateChangedEvent, new CloneStateChangedEventArgs(ForwardObjectExplorerEvent));

			// let the prototype notify its children
			else
				Prototype.FireCloneStateChangedEvent(controlDestroyed, false);

			// A destroyed control also updates the matching status shown for it.
			if (controlDestroyed)
			{
				var activeClones = Prototype?.Clones?.Count ?? 0;

				// For a control under a clone, the created state comes from the control in the
				// prototype's tree with the same unique id; otherwise it is this control's own
				// IsCreated.
				var isNonPrototypeDescendant = IsNonPrototypeDescendant(this, out var prototypeControl);
				bool? prototypeControlCreated;
				if (isNonPrototypeDescendant && prototypeControl != null)
					prototypeControlCreated = IsPrototypeCreated(prototypeControl, ExtendedProperty.GetUniqueId(this));
				else
					prototypeControlCreated = IsCreated;

				// A missing or uncreated counterpart is reported as unmatched.
				if (prototypeControlCreated == false || !prototypeControlCreated.HasValue)
				{
					MatchingStatusService?.UnMatched(this);
				}
				else if ((activeClones > 0 || lastCloneRemoved) && !mDisposing)
				{
					// The count includes the prototype, so two remaining clones report 3; after
					// the last clone is removed the count is 0 and 1 is reported.
					activeClones++; // prototype + active clone(s)
					MatchingStatusService?.Matched(this, activeClones);
				}
				else if (!isNonPrototypeDescendant && !mDisposing)
				{
					// A zero count is shown as 1, because a created control has at least its own
					// match.
					int numMatches = NumberOfMatches;
					MatchingStatusService?.Matched(this, numMatches == 0 ? 1 : numMatches);
				}
			}
		}

		#region IQueryableControl Members

		/// <summary>
		/// Evaluates the specified query.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="waitTimeout">The wait timeout.</param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public ISingleControlCollection EvaluateQuery(string query, int waitTimeout)
		{
			const string procName = "MatchControl.EvaluateQuery";
			// The first evaluation subscribes the Stopped handler once; Dispose uses the same flag
			// to unsubscribe.
			if (!mQueryCleanup)
			{
				mQueryCleanup = true;
				Adapter.Stopped += Adapter_Stopped;
			}

			try
			{
				// The mutex is static, so query evaluations on all MatchControl instances and
				// threads run one at a time, and it is released in the finally block.
				mExecuteLock.WaitOne();

				var queryControl = this;

				// check whether this control or one of its nearest parents is matched
				var doesParentChainLeadBackToBaseControl = false;
				var parentControl = this;
				// Checks this control and at most two ancestors; for example, an unmatched control
				// with an unmatched parent and a matched grandparent passes, while a match only at
				// the great-grandparent does not.
				for (int depth = 0; depth < 3; depth++)
				{
					if (parentControl == null)
						break;

					if (parentControl.IsMatched)
					{
						doesParentChainLeadBackToBaseControl = true;
						break;
					}

					// An ancestor that is not a MatchControl ends the walk as if the chain were
					// unmatched.
					parentControl = parentControl.Parent as MatchControl;
				}

				if (!doesParentChainLeadBackToBaseControl)
				{
					// An unmatched chain only produces a warning; evaluation continues.
					Diagnostics.Diagnostic.TraceWarning(procName + ": Queryable control parents are not matched, Query will most likely fail. Continuing...");
				}

				var statusService = Site.GetService<Torrovio.RaltaRix.Services.IRuntimeStatusService>(true);
				// While the runtime is started, a per-session clone from the broker is queried
				// instead of this control; otherwise this control itself is used.
				if (statusService.GetStatus() == Torrovio.RaltaRix.Services.RuntimeStatus.Started)
				{
					var services = Site.GetService<Torrovio.RaltaRix.Services.IRuntimeServiceProvider>(true);
					var tracker = services.TryGetInstance<Automation.IExecutionTracker>();
					var eventArgs = tracker.GetCurrentExecutionContext();

					var controlBroker = services.TryGetInstance<RaltaRix.Services.IQueryControlBroker>();
					queryControl = controlBroker.CloneQueryControl(eventArgs.SessionId.ToString(), ExtendedProperty.GetUniqueId(this), out var guid) as MatchControl;
					// The clone gets this control's parent, so its matching runs in the same place
					// in the hierarchy.
					queryControl.Parent = Parent;
					// The clone's id is pushed into the current execution context under the
					// broker's key.
					eventArgs.PushMetadata(controlBroker.ExecuteQueryKey, guid);
				}

				queryControl.QueryString = query;
				// The query string is set before the rematch so the matching sees it, and
				// QueryResults is read from the query control once the rematch returns.
				queryControl.MatchingService.Rematch(queryControl, true); //only want to run the results on the clone

				//children of queryResults must also evaluate so first add self (the base clone) to the results, then descend through the children and add their results also
				var resultList = new Dictionary<string, ICollection>()
				{
					{ ExtendedProperty.GetUniqueId(queryControl).ToString(), queryControl.QueryResults }
				};

				// The top-level entry is always added, even with null results; child controls are
				// examined only when the query found at least one result.
				if (queryControl.QueryResults != null && queryControl.QueryResults.Count > 0)
				{
					GetChildQueryTargets(queryControl.QueryResults, queryControl.Controls, resultList);
				}

				// The wait timeout passes through unchanged to the returned collection.
				return new SingleControlCollection(waitTimeout, queryControl, resultList);
			}
			finally
			{
				mExecuteLock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Evaluates the specified query.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public ISingleControlCollection EvaluateQuery(string query)
		{
			// Uses the fixed value 30000 as waitTimeout.
			return EvaluateQuery(query, 30000);
		}

		/// <summary>
		/// Gets the child query targets.
		/// </summary>
		/// <param name="parents">The parents.</param>
		/// <param name="childControls">The child controls.</param>
		/// <param name="targetDictionary">The target dictionary.</param>
		private void GetChildQueryTargets(ICollection parents, ControlList childControls, Dictionary<string, ICollection> targetDictionary)
		{
			foreach (var control in childControls)
			{
				var queryControl = control as MatchControl;
				// Each child's override receives the child and the parent results; the base
				// returns null, so children are skipped unless a derived control supplies targets.
				var queryTargets = queryControl.GetChildQueryTargets(control as IControl, parents);
				if (queryTargets != null)
				{
					// Keyed by the child's unique id; Dictionary.Add throws if the same id occurs
					// twice.
					targetDictionary.Add(ExtendedProperty.GetUniqueId(queryControl).ToString(), queryTargets);
					// Recursion repeats the step one level down, with this child's targets as the
					// parents.
					GetChildQueryTargets(queryTargets, queryControl.Controls, targetDictionary);
				}
			}
		}

		/// <summary>
		/// Evaluates the query of this control.
		/// </summary>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public ISingleControlCollection EvaluateQuery()
		{
			// Runs the control's own Query with the default timeout.
			return EvaluateQuery(Query);
		}

		/// <summary>
		/// Evaluates the query of this control.
		/// </summary>
		/// <param name="waitTimeout">The wait timeout.</param>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public ISingleControlCollection EvaluateQuery(int waitTimeout)
		{
			return EvaluateQuery(Query, waitTimeout);
		}

		/// <summary>
		/// Gets the child query targets.
		/// </summary>
		/// <param name="childControl">The child control.</param>
		/// <param name="parents">The parent collection.</param>
		/// <returns></returns>
		protected virtual ICollection GetChildQueryTargets(IControl childControl, ICollection parents)
		{
			// The base returns null, so EvaluateQuery adds no child results unless a derived
			// control overrides this.
			return null;
		}

		/// <summary>
		/// Shoulds the serialize query.
		/// </summary>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual bool ShouldSerializeQuery()
		{
			// Follows the ComponentModel ShouldSerialize convention: Query is written only when it
			// is non-empty.
			return !string.IsNullOrEmpty(Query);
		}
		#endregion

		#region XrayHelpers

		/// <summary>
		/// Refreshes the xray ids.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void RefreshXrayIds()
		{
			// Does nothing on an unattached control.
			if (Target != null)
				RefreshXrayIds(Target);
		}

		#endregion

		/// <summary>
		/// Gets the type of the expected target.
		/// </summary>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public Type GetExpectedTargetType()
		{
			// Exposes the allowed target type, including any narrowing done by an override.
			return GetAllowedTargetType();
		}

		#region IComparable Members


		/// <summary>
		/// Compares the control to the given object, first testing whether the type and type of Target objects are the same.  If the
		/// types are not the same, then -1 is returned.  If the types are the same, then an arbitrary, but consistent ordering is
		/// imposed based on the Target objects referenced.
		/// </summary>
		/// <param name="obj">Object to compare to.</param>
		/// <returns>An integer >0 if the specified object is greater than this match control. An integer =0 if the specified object equals this match
		/// control, and an integer < 0 if this match control is greater than the specified object.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual int CompareTo(object obj)
		{
			// Anything that is not a MatchControl, including null, sorts before this control.
			if (obj == null || !(obj is MatchControl)) return -1;
			if (System.Object.ReferenceEquals(obj, this)) return 0;

			ITarget thisTarget = Target;
			ITarget thatTarget = ((MatchControl)obj).Target;

			//if both are null, return 0 regardless of rules or type
			if (thisTarget == null && thatTarget == null) return 0;

			// An unattached control sorts after an attached one, so Array.Sort in GetClones puts
			// unattached controls last; two unattached controls compare equal.
			if (thisTarget == null) return 1;
			if (thatTarget == null) return -1;

			// Between two attached controls the order comes entirely from the targets' own
			// comparison.
			return thisTarget.CompareTo(thatTarget);
		}

		/// <summary>
		/// Called when [created].
		/// </summary>
		/// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected override void OnCreated(EventArgs args)
		{
			// The key is assigned before base OnCreated so created handlers always see a key.
			if (Key == null)
				Key = Guid.NewGuid().ToString();

			base.OnCreated(args);
		}

		/// <summary>
		/// Called when [created]; QuickOnCreated is for internal callers only.
		/// </summary>
		/// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void QuickOnCreated(EventArgs args)
		{
			// Gives outside callers a route to the protected OnCreated, including its key
			// assignment.
			OnCreated(args);
		}
		#endregion

		/// <summary>
		/// Notifies the matching service.
		/// </summary>
		public override void NotifyMatchingService()
		{
			// Status is reported only inside the design environment.
			if (EnvironmentProperties.DesignEnvironment == false)
			{
				return;
			}
			if (!IsCreated)
			{
				// An uncreated control is always reported unmatched.
				MatchingStatusService?.UnMatched(this);
				return;
			}

			int number = GetNumberOfMatchesAndShouldUpdateMatchingStatus(out bool shouldUpdateStatus);
			// No update for controls under a clone, whose status comes from the clone logic.
			if (!shouldUpdateStatus) return;

			// A zero count, from no rules or a disabled indicator, is still shown as one match.
			if (number == 0)
				MatchingStatusService?.Matched(this, 1);
			else
				MatchingStatusService?.Matched(this, number);
		}

		/// <summary>
		/// Detach targets from clones.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void DetachTargetsFromClones()
		{
			if (Prototype != null)
			{
				// Every clone loses its target first, then the prototype's list is emptied; every
				// entry must be a MatchControl.
				foreach (MatchControl mc in Prototype.Clones)
					mc.DetachTarget();

				Prototype.Clones.Clear();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is matched with torrovio identifier.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is matched with torrovio identifier; otherwise, <c>false</c>.
		/// </value>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Browsable(false)]
		public bool IsMatchedWithTorrovioID { get; set; }

		/// <summary>
		/// Clears the clone component blue prints.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void ClearCloneComponentBluePrints()
		{
			// Delegates to the helper's instance broker, which UseKeys attaches register with.
			CloneHelper.ClonedInstanceBroker.ClearComponentBluePrints();
		}

		/// <summary>
		/// Does nothing in this class; it is virtual so derived controls can clear their own x-ray
		/// data.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public virtual void ClearXrayInformation()
		{
			// Do Nothing
		}
		/// <summary>
		/// Does match rules need replacing.
		/// </summary>
		/// <returns></returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool DoMatchRulesNeedReplacing()
		{
			// True only for IXrayControl implementations that ask for their rules to be replaced
			// when cloning.
			return this is Xray.IXrayControl xc && xc.ReplaceMatchRulesWhenCloning;
		}

		/// <summary>
		/// Handles the Stopped event of the Adapter control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void Adapter_Stopped(object sender, EventArgs e)
		{
			//clear query data on adapter stop
			QueryString = null;
			// Together with the QueryString reset just above, this drops the query state so a
			// stopped adapter keeps no stale results.
			QueryResults = null;
		}

		/// <summary>
		/// Gets the number of matchesand should update matching status.
		/// </summary>
		/// <param name="shouldUpdate">if set to <c>true</c> [should update].</param>
		/// <returns></returns>
		private int GetNumberOfMatchesAndShouldUpdateMatchingStatus(out bool shouldUpdate)
		{
			// Defaults to true; only descendants of clones turn it off.
			shouldUpdate = true;

			int matches = 0;
			string checkedType = null;

			var target = Target as Target;

			var matchingIsFromClone = target?.IsXrayClone ?? false;
			// Keyed controls and x-ray clone targets count their clones plus the prototype, so
			// three clones give 4.
			if (UseKeys || matchingIsFromClone)
			{
				var count = Prototype?.Clones?.Count;
				// add one for the prototype
				checkedType = "Clone";
				matches = (count ?? 0) + 1;
			}
			else
			{
				// Disregard descendants of clones
				if (Parent is MatchControl parent && IsNonPrototypeDescendant(parent))
				{
					// Controls under a clone report 0 and ask for no status update.
					shouldUpdate = false;
					return matches;
				}

				if (!Adapter.EnableMultipleTargetsIndicator)
				{
					// With the multiple-targets indicator off, 0 is returned without scanning.
					return matches;
				}

				int targetCount = -1;
				int matchingIndex = -1;
				// Candidates come from the parent's target, or from the adapter for a top-level
				// control.
				var matchingProvider = (Parent == null)
					? (ITargetProvider)Adapter
					: Parent.Target as ITargetProvider;
				if (target != null)
				{
					if (MatchRules.Count > 0)
					{
						var targets = matchingProvider?.GetTargets(this);
						targetCount = 0;
						matchingIndex = 0;

						if (targets != null)
						{
							lock (targets.SyncRoot)
							{
								// Counting stops at the second match, so the result is 0, 1 or 2,
								// where 2 means more than one. For example, with targets A, B, C
								// where B and C match, the loop breaks at C, giving 2 matches and
								// the trace "3/3".
								foreach (ITarget potentialMatch in targets)
								{
									++targetCount;
									if (IsMatch(potentialMatch))
									{
										// The last matching position is 1-based; -1 means nothing
										// was scanned.
										matchingIndex = targetCount;
										++matches;
										if (matches > 1)
											break;
									}
								}
							}
						}
					}
				}

				checkedType = $"GetTargets ({targetCount}/{matchingIndex})";
			}

			// Writes a diagnostic trace line and does not affect the result.
			Trace.WriteLine($"NumberOfMatches {matches} for {Name}, UseKeys: {UseKeys}, Target: {target} CloneCount: {Prototype?.Clones?.Count} CBD: {IsNonPrototypeDescendant(this)} checked: {checkedType}");
			return matches;
		}

		/// <summary>
		/// Refreshes the xray ids.
		/// </summary>
		/// <param name="target">The target.</param>
		private void RefreshXrayIds(ITarget target)
		{
			var xgTarget = target as Target;
			// Only targets of type Target carry x-ray ids; other targets leave the values
			// unchanged.
			if (xgTarget != null)
			{
				XrayGuid = xgTarget.XrayGuid;
				// Goes through the setter, but the TorrovioId getter still returns InvalidId while
				// IsMatchedWithTorrovioID is false.
				TorrovioId = xgTarget.TorrovioId;
				IsXrayClone = xgTarget.IsXrayClone;
			}
		}

		/// <summary>
		/// Determines whether the specified control is a non-prototype descendant.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="prototypeControl">The prototypecontrol (if one exists)</param>
		/// <returns></returns>
		private bool IsNonPrototypeDescendant(MatchControl control, out MatchControl prototypeControl)
		{
			bool nonPrototypeDescendant = false;
			prototypeControl = null;
			if (control == null)
				return nonPrototypeDescendant;

			// This control's own helper is checked, not the examined control's helper, so a
			// control without a helper always gets false.
			if (CloneHelper == null)
				return nonPrototypeDescendant;

			// The walk stops, returning false, at the first control without a prototype and does
			// not look at higher ancestors.
			if (control.CloneHelper?.Prototype == null)
				return nonPrototypeDescendant;

			// A keyed or x-ray clone that is not itself the prototype ends the walk, and its
			// prototype is returned.
			if (control.UseKeys || control.IsXrayClone)
			{
				// a clone of a prototype
				if (!control.CloneHelper.IsPrototype)
				{
					prototypeControl = control.Prototype as MatchControl;
					return true;
				}
			}

			// not a clone of a prototype -> check its ancestors
			nonPrototypeDescendant = IsNonPrototypeDescendant(control.Parent as MatchControl, out prototypeControl);
			// Otherwise the question passes to the parent, going up until a clone is found or a
			// stop condition applies.
			return nonPrototypeDescendant;
		}

		/// <summary>
		/// Determines whether the specified control is a non-prototype descendant.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <returns></returns>
		private bool IsNonPrototypeDescendant(MatchControl control)
		{
			MatchControl dontCare;
			return IsNonPrototypeDescendant(control, out dontCare);
		}

		/// <summary>
		/// Determines whether [is prototype CREATED] [the specified prototype control].
		/// </summary>
		/// <param name="prototypeControl">The prototype control.</param>
		/// <param name="cloneControlId">The clone control key.</param>
		/// <returns>
		///   <c>true</c> if [is prototype CREATED] [the specified prototype control]; otherwise, <c>false</c>.
		/// </returns>
		private bool? IsPrototypeCreated(MatchControl prototypeControl, RaltaRix.Design.ComponentIdentity cloneControlId)
		{
			bool? prototypeCreated = null;
			// Searches the prototype's tree for the control whose unique id equals the destroyed
			// control's id and returns that control's IsCreated.
			if (ExtendedProperty.GetUniqueId(prototypeControl) == cloneControlId)
			{
				prototypeCreated = prototypeControl.IsCreated;
			}
			else if (prototypeControl.IsCreated)
			{
				// The search descends only through created controls; a missing match, or an
				// uncreated control on the path, gives null.
				foreach (IControl childControl in prototypeControl.Controls)
				{
					MatchControl childMatch = childControl as MatchControl;
					if (childMatch != null)
					{
						prototypeCreated = IsPrototypeCreated(childMatch, cloneControlId);
						// The first non-null answer from a child ends the search.
						if (prototypeCreated != null)
							break;
					}
				}
			}
			return prototypeCreated;
		}

		/// <summary>
		/// Gets a value indicating whether is identified as clone.
		/// </summary>
		/// <value>
		/// <c>true</c> if is identified as clone; otherwise, <c>false</c>.
		/// </value>
		private bool IsIdentifiedAsClone
		{
			get
			{
				var target = Target as Target;
				// True only when the current target is a Target flagged as an x-ray clone; no
				// target gives false.
				var matchingIsFromClone = target?.IsXrayClone ?? false;
				return matchingIsFromClone;
			}
		}

		/// <summary>
		/// Converts the parameter value.
		/// </summary>
		/// <param name="parameterValue">The parameter value.</param>
		/// <returns></returns>
		private string ConvertParameterValue(object parameterValue)
		{
			// Convert from sensitive data if necessary
			if (parameterValue is SensitiveData sd)
			{
				// Sensitive values are turned back into plain strings before they are placed into
				// the query text.
				return sd.Data.FromSecureString();
			}

			// A null argument yields null, which string.Replace treats as removing the
			// placeholder.
			if (parameterValue == null)
				return null;

			return parameterValue.ToString();
		}

		/// <summary>
		/// Gets a value indicating whether this instance is design component loading.
		/// Used to prevent the UseKeysOrQuery PropertyGrid Value Change Prompt during the Adapter's initial load of nested controls.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is design component loading; otherwise, <c>false</c>.
		/// </value>
		private bool IsDesignComponentLoading
		{
			get
			{
				var host = Site?.GetService<IDesignerHost>(false);
				// With no site, no designer host, or a host that is not loading, the result is
				// false.
				return host?.Loading ?? false;
			}
		}
	}
}
