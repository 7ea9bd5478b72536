/*
 * Routes an incoming value to one of several named case outputs, or to a Default output when no
 * case matches. Each case is a dynamic property and event pair with the same name, such as
 * Case001. mCaseValueFromName holds each case's configured value, and body fittings mirror each
 * event as an editable port that sits before the Default fitting. At run time DoCustomWork reads
 * the input and records it per session for GetDataValue("Input"). It then fires the EventHelper
 * that the subclass finds for that value through TryGetEventHelper, and GetInitialServicingEvent
 * is where those helpers are created and keyed by case value. CreateDataFittings must run first
 * because it creates mDefaultFitting, which CreateCaseFittings uses as its insertion point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;
using RaltaRix.ComponentModel;

namespace RaltaRix.Controls
{
    [DesignerCategory("Code")]
    public abstract class BaseSwitch : FlexFittingHost, IDynamicEventHandler
    {
        // Internal table to store input
        readonly Hashtable mInputValueFromSessionId = new Hashtable();

        /// <summary>
        /// Filled by GetInitialServicingEvent; only the first helper registered for a given case
        /// value is kept.
        /// </summary>
        protected readonly Hashtable mEventHelperFromCaseValue = new Hashtable();
        /// <summary>
        /// Maps case name to configured value. Names are zero-padded, so Case002 sorts before
        /// Case010 as long as numbers stay below 1000.
        /// </summary>
        protected readonly SortedDictionary<string, object> mCaseValueFromName = new SortedDictionary<string, object>();

        /// <summary>
        /// Created in CreateDataFittings. It is never removed by the case-clearing logic and is the
        /// point before which new case fittings are inserted.
        /// </summary>
        ExecutionFitting mDefaultFitting;
        /// <summary>
        /// Null until the first case property supplies a type or SetInputType is called; AddFitting
        /// refuses to add cases while it is null.
        /// </summary>
        protected Type mInputType;
        private const string BASE_EVENT_NAME = "Case";

        public const string NOT_DEFINED = "(Not Defined)";

        /// <summary>
        /// When this returns false, or the input is null, the Default event fires. When it returns
        /// true with a null helper, nothing fires.
        /// </summary>
        protected abstract bool TryGetEventHelper(object caseValue, out EventHelper eventHelper);

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public event ExecutionEventHandler DefaultEvent;

        public override string DisplayName
        {
            get { return "Execute"; }
        }

        /// <summary>
        /// The Default fitting also passes this test, which is why callers exclude mDefaultFitting
        /// explicitly.
        /// </summary>
        protected bool IsCaseFitting(BaseFitting fitting)
        {
            return (fitting.OutMember != null && !fitting.HideOutPort);
        }

        protected void ClearCaseFittings()
        {
            bool fittingRemoved = false;
            // Walking backwards keeps removals from shifting the indexes not yet visited.
            for (int i = BodyFittings.Count - 1; i >= 0; i--)
            {
                BaseFitting fitting = BodyFittings[i];
                if (IsCaseFitting(fitting) && fitting != mDefaultFitting)
                {
                    BodyFittings.Remove(fitting);
                    fittingRemoved = true;
                }
            }

            if (fittingRemoved)
            {
                // All stored case values go at once, but only when at least one fitting was
                // actually removed.
                mCaseValueFromName.Clear();
                FireFittingsChanged();
            }
        }

        protected void CreateCaseFittings()
        {
            // Pairs each dynamic event with an existing case fitting of the same name. For
            // example, with events Case001 and Case002 and fittings Case001 and Case003, Case003
            // is removed and a new Case002 fitting is inserted before Default.
            List<EventInfo> unformedEvents = new List<EventInfo>();
            List<BaseFitting> formedFittings = new List<BaseFitting>();
            foreach (EventInfo eventInfo in DynamicMembers.GetEvents())
            {
                BaseFitting fitting = null;
                foreach (BaseFitting caseFitting in BodyFittings)
                {
                    if (IsCaseFitting(caseFitting) && caseFitting.OutMember.Name == eventInfo.Name)
                    {
                        fitting = caseFitting;
                        break;
                    }
                }
                if (fitting == null)
                {
                    unformedEvents.Add(eventInfo);
                    continue;
                } 

                formedFittings.Add(fitting);
            }

            // Remove any orphaned Case fittings
            bool fittingAdded = false;
            for (int i = BodyFittings.Count - 1; i >= 0; i--)
            {
                BaseFitting fitting = BodyFittings[i];
                if (IsCaseFitting(fitting) && fitting != mDefaultFitting && !formedFittings.Contains(fitting))
                {
                    // The flag is also set on removal, so FireFittingsChanged is raised for
                    // removals as well as additions.
                    fittingAdded = true;
                    BodyFittings.Remove(fitting);
                }
            }

            // Add fittings for new events
            foreach (EventInfo eventInfo in unformedEvents)
            {
                // Every case event needs a dynamic property of the same name, which AddFitting and
                // SetInputType always create together; otherwise this throws.
                PropertyInfo propInfo = Reflector.GetDynamicProperty(eventInfo.Name, this);
                if (propInfo == null)
                {
                    throw new NullReferenceException("Could not get DynamicProperty matching the event name: " + eventInfo.Name);
                }

                // New cases start unlocked and show NOT_DEFINED until a value is set.
                EditableFitting fitting = new EditableFitting(UniqueId, propInfo, FittingEditStyle.Object, NOT_DEFINED, NOT_DEFINED, false, Site) {
                    OutMember = eventInfo,
                    HideInPort = true,
                    Deletable = true,
                };

                // Inserting before mDefaultFitting keeps Default as the last body fitting.
                BodyFittings.InsertBefore(fitting, mDefaultFitting);
                fittingAdded = true;
            }

            if (fittingAdded)
            {
                FireFittingsChanged();
            }
        }

        /// <summary>
        /// Builds the initial fittings from the dynamic events, then appends Default last. A case
        /// whose name already has a value is locked and shows that value as text.
        /// </summary>
        protected override void CreateDataFittings()
        {
            foreach (EventInfo eventInfo in DynamicMembers.GetEvents())
            {
                PropertyInfo propInfo = Reflector.GetDynamicProperty(eventInfo.Name, this);
                if (propInfo == null)
                {
                    throw new NullReferenceException("Could not get DynamicProperty matching the event name: " + eventInfo.Name);
                }

                if (mInputType == null)
                {
                    // Only the first property's type is taken; later cases are created with
                    // mInputType, so all cases share one type.
                    mInputType = EnforceInputTypeRestriction(propInfo.PropertyType);
                }

                bool isFitLocked;
                string value = NOT_DEFINED;
                object propValue;
                if (mCaseValueFromName.TryGetValue(eventInfo.Name, out propValue))
                {
                    // Without a converter the text stays NOT_DEFINED even though the fitting is
                    // locked.
                    TypeConverter converter = Descriptor.GetConverter(propValue);
                    if (converter != null)
                    {
                        value = converter.ConvertToString(propValue);
                    }

                    isFitLocked = true;
                }
                else
                {
                    isFitLocked = false;
                }

                EditableFitting fitting = new EditableFitting(UniqueId, propInfo, FittingEditStyle.Object, value, value, isFitLocked, Site) {
                    OutMember = eventInfo,
                    HideInPort = true,
                    Deletable = true,
                };

                BodyFittings.Add(fitting);
            }

            // The Default fitting is bound by reflection to this class's DefaultEvent, so the
            // string must match the event's name.
            EventInfo defaultInfo = typeof(BaseSwitch).GetEvent("DefaultEvent");
            mDefaultFitting = new ExecutionFitting("Default", InstanceUniqueId, null, InstanceUniqueId, defaultInfo, Site);
            BodyFittings.Add(mDefaultFitting);
        }

        protected virtual Type EnforceInputTypeRestriction(Type newType)
        {
            return newType;
        }

        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs eventArgs)
        {
            object value = ParseInput(inputValueHash);
            // Recorded before any event fires, so handlers can read the input through
            // GetDataValue("Input") while the event runs.
            mInputValueFromSessionId[eventArgs.SessionId] = value;

            EventHelper eventHelper;
            // A null input always goes to Default, without consulting the subclass.
            if (value == null || !TryGetEventHelper(value, out eventHelper))
            {
                FireDefaultEvent(eventArgs);
            }
            else
            {
                if (eventHelper != null)
                {
                    eventHelper.FireEvent(this, eventArgs);
                }
            }
        }

        protected virtual object ParseInput(Hashtable inputHashTable)
        {
            // A missing key yields null from the Hashtable indexer, which routes to Default.
            return inputHashTable["Input"];
        }

        protected void FireDefaultEvent(ExecutionEventArgs eventArgs)
        {
            ExecutionEventHandler handler = DefaultEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        protected override void OnSessionComplete(Guid sessionId)
        {
            // Dropping the entry at session end stops the per-session table from growing with
            // every run.
            if (mInputValueFromSessionId.ContainsKey(sessionId))
            {
                mInputValueFromSessionId.Remove(sessionId);
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void SetInputType(Type inputType)
        {
            // The restriction is applied before the comparison, so a type that maps to the current
            // restricted type changes nothing.
            inputType = EnforceInputTypeRestriction(inputType);
            if (mInputType == inputType)
            {
                return;
            }

            mInputType = inputType;
            // Changing the type discards every case and its value and starts again with a single
            // Case001.
            DynamicMembers.ClearProperties();
            DynamicMembers.ClearEvents();
            ClearCaseFittings();
           
            DynamicMembers.AddProperty("Case001", mInputType, true, true, true, MemberVisibilityLevel.Internal);
            DynamicMembers.AddEvent("Case001", typeof(ExecutionEventHandler), MemberVisibilityLevel.Private);
            CreateCaseFittings();
        }

        public override void RemoveFittings(BaseFitting[] fittings)
        {
            bool removedFitting = false;
            foreach (BaseFitting fitting in fittings)
            {
                // Fittings not in the body are ignored. For the others, the value, dynamic
                // property and event of the same name are removed together.
                if (BodyFittings.Contains(fitting))
                {
                    mCaseValueFromName.Remove(fitting.OutMember.Name);
                    DynamicMembers.RemoveProperty(fitting.OutMember.Name);
                    DynamicMembers.RemoveEvent(fitting.OutMember.Name);
                    BodyFittings.Remove(fitting);
                    removedFitting = true;
                }
            }

            if (removedFitting)
            {
                FireFittingsChanged();
            }
        }

        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
        {
            if (outputName == "Input")
            {
                // Returns the value recorded for this session, or null if the session has none.
                return mInputValueFromSessionId[executionArgs.SessionId];
            } 

            object value;
            if (!mCaseValueFromName.TryGetValue(outputName, out value))
            {
                return null;
            }

            return value;
        }

        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
        {
            // The watch flag makes no difference here.
            return GetDataValue(outputName, executionArgs);
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override void AddFitting()
        {
            if (mInputType == null)
            {
                MessageBox.Show("Input property must be connected before adding a Case.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Finds the lowest unused number. With Case001 and Case003 present, this yields
            // Case002. The "000" format pads to three digits and grows past 999, for example to
            // Case1000.
            int counter = 1;
            string name = string.Empty;
            while (name == string.Empty)
            {
                string testName = BASE_EVENT_NAME + $"{counter:000}";
                EventInfo evntInfo = Reflector.GetDynamicEvent(testName, this);
                if (evntInfo == null)
                {
                    name = testName;
                    break;
                }

                counter++;
            }

            // The property and event must share a name, because CreateCaseFittings matches them by
            // name.
            DynamicMembers.AddProperty(name, mInputType, true, true, true, MemberVisibilityLevel.Internal);
            DynamicMembers.AddEvent(name, typeof(ExecutionEventHandler), MemberVisibilityLevel.Private);
            CreateCaseFittings();
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public ICollection GetCaseValues()
        {
            // Values come back in name order and may include nulls for cases set to null.
            return mCaseValueFromName.Values;
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public object GetCaseValue(string caseName)
        {
            object value;
            if (!mCaseValueFromName.TryGetValue(caseName, out value))
            {
                return null;
            }
            return value;
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public bool IsCaseProperty(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return false;
            }

            // This is a case-sensitive prefix test, so any name starting with "Case" is treated as
            // a case property, not just generated names.
            return propertyName.StartsWith(BASE_EVENT_NAME);
        }

        public void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string source)
        {
            // A fresh helper and its CaseTriggered event are always handed back for the caller to
            // subscribe to. The helper is only registered when the case has a non-null value that
            // is not already mapped, so a second case with the same value gets an unregistered
            // helper.
            EventHelper helper = new EventHelper();
            instance = helper;
            eventInfo = typeof(EventHelper).GetEvent("CaseTriggered");

            object value;
            if (mCaseValueFromName.TryGetValue(name, out value) && value != null && !mEventHelperFromCaseValue.Contains(value))
            {
                mEventHelperFromCaseValue.Add(value, helper);
            }
        }
        
        public override object GetPropertyValue(string propertyName, string source)
        {
            // Case values live in mCaseValueFromName rather than in the dynamic property itself.
            if (IsCaseProperty(propertyName))
            {
                object value;
                if (!mCaseValueFromName.TryGetValue(propertyName, out value))
                {
                    return null;
                }
                return value;
            }
            
            return base.GetPropertyValue(propertyName, source);
        }

        public override void SetPropertyValue(string propertyName, object newValue, string source)
        {
            // A non-null value equal to any existing case value, including this case's own current
            // value, is ignored. This keeps two cases from sharing a value through this path,
            // while null is always accepted.
            if (newValue != null && IsCaseProperty(propertyName))
            {
                foreach (object curValue in mCaseValueFromName.Values)
                {
                    if (curValue != null && curValue.Equals(newValue))
                    {
                        return;
                    }

                    object caseValue;
                    if (mCaseValueFromName.TryGetValue(propertyName, out caseValue) && caseValue != null && caseValue.Equals(newValue))
                    {
                        return;
                    }
                }
            }

            if (IsCaseProperty(propertyName))
            {
                // Case names never reach the base implementation.
                mCaseValueFromName[propertyName] = newValue;
            }
            else
            {
                base.SetPropertyValue(propertyName, newValue, source);
            }
        }

        /// <summary>
        /// One instance per case value lets DoCustomWork fire exactly the subscribers for the
        /// matched case.
        /// </summary>
        protected class EventHelper
        {
            public event ExecutionEventHandler CaseTriggered;

            internal void FireEvent(object sender, ExecutionEventArgs e)
            {
                // Copying the delegate first means a handler removed between the check and the
                // call cannot cause a null invocation.
                ExecutionEventHandler handler = CaseTriggered;
                if (handler != null)
                {
                    handler(sender, e);
                }
            }
        }
    }
}
