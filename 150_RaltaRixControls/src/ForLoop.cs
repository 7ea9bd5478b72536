/*
 * A counting loop node for the automation design surface: it declares the connection points a
 * diagram shows for it and runs the loop during playback. CreateDataFittings registers the Yielded
 * header, the Index output, editable Initial, Increment and Limit inputs, and the Break and
 * Completed points. DoCustomWork resets the shared break flag and lets runtime input values
 * replace the property values. It then steps Index from Initial by Increment while Index is below
 * Limit, or forever when Limit is -1, firing Yielded on each pass. Break only sets a flag that is
 * read at the top of the next pass, so a break requested from a Yielded handler takes effect
 * before the following iteration. The run ends by firing LoopBroken or Completed, or neither when
 * StopNow reports true.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System.Collections;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Defines a for loop with viewable in the design environment.
    /// </summary>
    public class ForLoop : ConnectableLoop
    {
        #region Class Events

        /// <summary>
        /// Raised when the LoopBroken event is invoked.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SdkOnly)]
        public event ExecutionEventHandler LoopBroken;

        /// <summary>
        /// Raised when the Yielded event is invoked.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SdkOnly)]
        public event ExecutionEventHandler Yielded;

        /// <summary>
        /// Raised when the Completed event is invoked.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SdkOnly)]
        public event ExecutionEventHandler Completed;

        #endregion

        #region Class Members

        /// <summary>
        /// Signals that the loop must break.
        /// </summary>
        protected bool mBreak;

        /// <summary>
        /// Track the index in our loop.
        /// </summary>
        protected int mIndex;

        /// <summary>
        /// The start loop index.
        /// </summary>
        protected int mInitial;

        /// <summary>
        /// The value to terminate the loop on.
        /// </summary>
        protected int mLimit;

        /// <summary>
        /// The value to increment the index.
        /// </summary>
        protected int mIncrement = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ForLoop"/> class.
        /// </summary>
        public ForLoop() {}

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the flag that tells whether loop must break.
        /// </summary>
        [Browsable(false)]
        public bool Broken
        {
            // True from a Break call until the next run resets it at the start of DoCustomWork.
            get { return mBreak; }
        }

        /// <summary>
        /// Gets or sets the termination limit.
        /// </summary>
        [Browsable(true)]
        [Description("Termination Limit.  -1 will loop until broken")]
        [DefaultValue(0)]
        public int Limit
        {
            // The comparison is strict, so Limit is never reached: Initial 0, Increment 1, Limit 3
            // yields 0, 1, 2. Only -1 means unbounded; Limit -2 with Initial 0 runs no passes.
            get { return mLimit; }
            // Runtime "Limit" input values replace this value at the start of each run.
            set { mLimit = value; }
        }

        /// <summary>
        /// Gets the current loop Index value.
        /// </summary>
        [Browsable(false)]
        [Description("Loop index value")]
        public int Index
        {
            // Updated on every pass; after a normal finish it holds the last value assigned by the
            // increment, e.g. 3 in the Limit 3 example.
            get { return mIndex; }
        }

        /// <summary>
        /// Gets or sets the value to start the loop with.
        /// </summary>
        [Browsable(true)]
        [Description("Initial index value")]
        [DefaultValue(0)]
        public int Initial
        {
            get { return mInitial; }
            // The loop starts here on each run unless an "Initial" input value replaces it.
            set { mInitial = value; }
        }

        /// <summary>
        /// Gets or sets the value to to increment on each loop iteration.
        /// </summary>
        [Browsable(true)]
        [Description("Loop increment value")]
        [DefaultValue(1)]
        public int Increment
        {
            get { return mIncrement; }
            // A zero or negative increment never reaches a limit above the start, so such a loop
            // ends only through Break or StopNow.
            set { mIncrement = value; }
        }

        #endregion

        #region Class Methods

        #region Public Methods

        /// <summary>
        /// Causes loop to break.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        public override void Break()
        {
            // Takes effect at the top of the next pass, and then makes the run fire LoopBroken
            // instead of Completed.
            mBreak = true;
        }

        /// <summary>
        /// Returns the break port input information.
        /// </summary>
        /// <returns>Returns MethodInfo for break port input of type INPUT.Break</returns>
        [MemberVisibility(MemberVisibilityLevel.SdkOnly)]
        protected virtual MethodInfo GetBreakPortInputInfo()
        {
            // Null in this class, so the Break fitting gets no input method unless a subclass
            // overrides this.
            return null;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates member selections.
        /// </summary>
        protected override void CreateDataFittings()
        {
            // I.e. Yielded()
            EventInfo e_yielded = typeof (ForLoop).GetEvent("Yielded");
            // Header fitting bound to the Yielded event, which DoCustomWork fires once per pass.
            ExecutionFitting yielded = new ExecutionFitting("Yielded",
                                                            null,
                                                            null,
                                                            UniqueId,
                                                            e_yielded,
                                                            Site);
            // The only header fitting; everything else goes into the body list.
            HeaderFittings.Add(yielded);

            //Index     O.	Index as int
            PropertyInfo outputIndex = typeof (ForLoop).GetProperty("Index");
            // Output fitting bound to the Index property; GetDataValue reads it back by the name
            // "Index".
            DataFitting indexFitting = new DataFitting(UniqueId, outputIndex, "Index", Site);
            BodyFittings.Add(indexFitting);

            // now iv
            PropertyInfo initialInfo = typeof (ForLoop).GetProperty("Initial");
            // Editable read/write input for Initial.
            EditableFitting prtInitial = new EditableFitting(UniqueId,
                                                             initialInfo,
                                                             FittingEditStyle.ReadWrite,
                                                             "Initial", "Initial", true, Site);
            // Shows an edited prefix on this input fitting.
            prtInitial.ShowEditedPrefix = true;

            // Only a value differing from the default 0 is shown as edited, with the value as its
            // name, e.g. Initial 5 displays "5".
            if (Initial != 0)
            {
                prtInitial.StartAsEdited = true;
                prtInitial.DisplayName = Initial.ToString();
            }
            // Added after the Index output, so the fittings keep this order in the body list.
            BodyFittings.Add(prtInitial);

            // Looked up by name, like the other inputs, for its editable fitting.
            PropertyInfo valueIncrement = typeof (ForLoop).GetProperty("Increment");
            // Editable read/write input for Increment.
            EditableFitting prtIncrement = new EditableFitting(UniqueId,
                                                               valueIncrement,
                                                               FittingEditStyle.ReadWrite,
                                                               "Increment", "Increment", true, Site);
            // Shows an edited prefix on this input fitting.
            prtIncrement.ShowEditedPrefix = true;

            // The default here is 1, matching the DefaultValue attribute on Increment, unlike 0
            // for the other two.
            if (Increment != 1)
            {
                prtIncrement.StartAsEdited = true;
                prtIncrement.DisplayName = Increment.ToString();
            }
            // Increment input added after Initial.
            BodyFittings.Add(prtIncrement);

            // Looked up by name for the Limit input fitting.
            PropertyInfo LimitInfo = typeof (ForLoop).GetProperty("Limit");
            // Editable read/write input for Limit.
            EditableFitting prtLimit = new EditableFitting(UniqueId,
                                                           LimitInfo,
                                                           FittingEditStyle.ReadWrite,
                                                           "Limit", "Limit", true, Site);
            // Shows an edited prefix on this input fitting.
            prtLimit.ShowEditedPrefix = true;
            // A Limit of -1 also shows as edited, with "-1" as its display name.
            if (Limit != 0)
            {
                prtLimit.StartAsEdited = true;
                prtLimit.DisplayName = Limit.ToString();
            }
            // Limit input added after Increment.
            BodyFittings.Add(prtLimit);

            //[on Break call LoopBroken()]
            //Break   E.Break (INPUT) -> LoopBroken()
            EventInfo e_LoopBroken = typeof (ForLoop).GetEvent("LoopBroken");
            // Null unless a subclass overrides the lookup.
            MethodInfo breakPortInputInfo = GetBreakPortInputInfo();
            // Unlike Yielded, this fitting passes this node's UniqueId and the break input method,
            // and binds to LoopBroken.
            ExecutionFitting breakExecEvent = new ExecutionFitting("Break", UniqueId, breakPortInputInfo, UniqueId,
                                                                   e_LoopBroken, Site);
            // Break fitting added to the body list.
            BodyFittings.Add(breakExecEvent);

            //On Calling EOL, raise Completed event
            EventInfo e_completed = typeof (ForLoop).GetEvent("Completed");
            // Passes ComponentIdentity.Empty where the Yielded fitting passes null.
            ExecutionFitting completed = new ExecutionFitting("Completed",
                                                              RaltaRix.Design.ComponentIdentity.Empty,
                                                              null, UniqueId, e_completed, Site);
            // Completed is added last in the body list.
            BodyFittings.Add(completed);
        }

        /// <summary>
        /// Runs the loop when the FOR node is hit in the playback.
        /// Resets the break signal, reads the input values and starts at the initial index.
        /// On each iteration, stops on a break, sets the index output, stores the output values
        /// for the current key, fires the Yielded event and increments the index.
        /// Finally fires LoopBroken on a break, otherwise Completed.
        /// </summary>
        /// <param name="instance"><see cref="System.Object"/> to be acted upon.</param>
        /// <param name="inputValueHash">Input values table.</param>
        /// <param name="outputValueHash">Output values table.</param>
        /// <param name="e"><see cref="RaltaRix.Automation.ExecutionEventArgs"/>The event argument to handle the event.</param>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash,
                                             Hashtable outputValueHash, ExecutionEventArgs e)
        {
            //Reset the break bit.
            mBreak = false; // reset our ability to signal a break

            //Get our input values.
            GetInputValues(inputValueHash);

            //Initialize our index.
            mIndex = mInitial;

            //Now loop until m_limit reached or break.
            while (mIndex < mLimit || mLimit == -1)
            {
                // A stop request ends the run at once, without firing LoopBroken or Completed.
                if (StopNow())
                    return;

                //First we should see if we should break out of the loop.
                if (mBreak)
                    break;

                //Second we should set the output value for the index in the playback.
                outputValueHash["Index"] = mIndex;

                //Third, get the specific key to retrieve, in lieue of the [KEY] context id.
               object key =  e.KeyContainer.GetKeyForContextId(CloneContextId);
                // Stores the current output table under the key resolved for this pass's context
                // before the outputs are cached and Yielded fires.
                mValuesFromKey[key] = outputValueHash;

                //Cache the output values.
                CacheOutputValues(outputValueHash);

                //Now, let's fire the Yielded event.            
                EventsHelper.Fire(Yielded, this, e);

                //Finally, increment our index.
                mIndex += mIncrement;
            }

            // Checked again so a stop requested during the last pass suppresses the closing event.
            if (StopNow())
                return;

            //if break just return without executing Loop Completed (EOL)
            if (mBreak)
            {
                // Fired instead of Completed; the index keeps the value it had when the break was
                // noticed.
                EventsHelper.Fire(LoopBroken, this, e);
                return;
            }

            //if reach loop limit then execute Loop Completed (EOL)
            EventsHelper.Fire(Completed, this, e);
        }

        /// <summary>
        /// Get the data value for this property.
        /// </summary>
        /// <param name="outputName">Name of output to update.</param>
        /// <param name="executionArgs"><see cref="ExecutionEventArgs"/>The event argument to handle the event.</param>
        /// <param name="watchEvaluation">Whether to interpret for Watches.</param>
        /// <returns>Returns the object containing the value of property.</returns>
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
        {
            // Looks up a public property of ForLoop by exact name, e.g. "Index" returns the
            // current mIndex boxed.
            PropertyInfo propInfo = typeof (ForLoop).GetProperty(outputName);
            // An unknown output name gives null rather than an exception.
            if (propInfo == null)
                return null;
            return propInfo.GetValue(this, null);
        }

        /// <summary>
        /// Used to approximate the playback description for the Playback Lens.
        /// </summary>
        /// <param name="eventLink">Whether event linking is enabled.</param>
        /// <returns>String value of PlaybackDescription.</returns>
        [MemberVisibility(MemberVisibilityLevel.SdkOnly)]
        public override string GetPlaybackDescription(bool eventLink)
        {
            // Uses the instance name, or an empty string when it is null.
            return InstanceName ?? "";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches input values from hash table
        /// </summary>
        /// <param name="inputValueHash">Input hash table</param>
        private void GetInputValues(Hashtable inputValueHash)
        {
            //mLimit and mInitial, mIncrement are already declared in ForLoop Class
            //def m_limit
            if (inputValueHash.ContainsKey("Limit"))
                mLimit = (int) inputValueHash["Limit"];

            //def m_index
            if (inputValueHash.ContainsKey("Initial"))
                mInitial = (int) inputValueHash["Initial"];

            //def m_incr
            if (inputValueHash.ContainsKey("Increment"))
                mIncrement = (int) inputValueHash["Increment"];
        }

        #endregion

        #endregion
    }
}
