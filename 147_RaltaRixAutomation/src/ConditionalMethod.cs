/*
 * Provides a decision block whose body holds an editable condition string plus one data fitting
 * for each parameter named in that condition. CreateDataFittings adds the condition fitting first
 * and then a fitting for each dynamic property already present. SetParamNames and ResetCondition
 * later shrink or grow that list, and both always leave index 0 in place. GetParamNames and
 * ValidateCondition are the hooks a derived class overrides to parse and check its own condition
 * syntax, with ParamIdentifier and InstructionText supplying the defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Reflection = System.Reflection;
using RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Diagnostics;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Base implementation for any decision connection block which has a single method and runtime conditions.  Specific
    /// implementations will have to be derived in order to provide method information as well as code generation.
    /// </summary>
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.ConditionBlock"
     , "RaltaRix.Automation.Design")]
    public abstract class ConditionalMethod : ConnectableWorker
    {
        #region PROPERTIES

        public string ConditionText
        {
            get { return mConditionText; }
            set { mConditionText = value; }
        }
        private string mConditionText;
            
        public EditableFitting ConditionFitting
        {
            get { return mConditionFitting; }
            set { mConditionFitting = value; }
        }
        EditableFitting mConditionFitting = null;

        /// <summary>
        /// This text serves as the placeholder and also marks an untouched condition, because
        /// CreateDataFittings compares against it and ResetCondition assigns it.
        /// </summary>
        public virtual string InstructionText { 
            get{return "Enter Condition...";}
        }

        public virtual string ParamIdentifier { 
            get { return "@"; }
        }
        #endregion

        #region OVERRIDES
        /// <summary>
        /// The getter always returns MethodName, so a value assigned here reaches base.DisplayName
        /// but is not what this property reads back.
        /// </summary>
        public override string DisplayName
        {
            get { return MethodName; }
            set { base.DisplayName = value; }
        }
        public virtual string MethodName
        {
            get { return "Execute"; }
        }

        protected override void CreateDataFittings()
        {
            // The condition fitting is bound by reflection to the ConditionText property of this
            // instance. isEdited is false only while the text still equals InstructionText.
            PropertyInfo ppi = this.GetType().GetProperty("ConditionText");
            bool isEdited = (ConditionText != InstructionText) ? true : false;
            mConditionFitting = new EditableFitting(UniqueId, ppi, UniqueId, (MemberInfo) ppi, FittingEditStyle.Always, InstructionText, InstructionText, isEdited, Site);
            mConditionFitting.PropertyOnHost = true;
            mConditionFitting.HideInPort = true;
            mConditionFitting.HideOutPort = true;
            BodyFittings.Add(mConditionFitting);

            // Rebuilds a fitting for every parameter property already in DynamicMembers, so
            // parameters kept from an earlier SetParamNames call get their fittings back; only
            // their out port is hidden.
            foreach (PropertyInfo pi in DynamicMembers.GetProperties())
            {
                DataFitting pf = new DataFitting(UniqueId, pi, Site);
                pf.HideOutPort = true;
                BodyFittings.Add(pf);
            }
        }

        public virtual void SetParamNames(ICollection<string> paramNames)
        {
            mParamNameList = new List< string>(paramNames);
            // Walks backwards so that removing an entry doesn't shift the entries not yet visited,
            // and stops before index 0 so the condition fitting survives. Example: fittings
            // [condition, a, b] with names {b, c} lose a here and gain c below, giving [condition,
            // b, c].
            for (int i = BodyFittings.Count-1; i > 0; i--)
            {
                BaseFitting bf = BodyFittings[i];
                if (!mParamNameList.Contains(bf.InMember.Name))
                {
                    DynamicMembers.RemoveProperty(bf.InMember.Name);
                    BodyFittings.Remove(i);
                }
            }
            foreach (string parmName in mParamNameList)
            {
                if (DynamicMembers.GetProperty(parmName) == null)
                {
                    RaltaRix.DynamicMembers.DynamicPropertyInfo pi = DynamicMembers.AddProperty(parmName, typeof(object), true, true, true);
                    DataFitting pf = new DataFitting(UniqueId, pi, Site);
                    pf.HideOutPort = true;
                    BodyFittings.Add(pf);
                }
            }
            this.FireFittingsChanged();
        }

        public void ResetCondition()
        {
            ConditionText = InstructionText;
            // Uses the same backward walk as SetParamNames, but removes every parameter fitting
            // and its dynamic property unconditionally, leaving only the condition fitting.
            for (int i = BodyFittings.Count - 1; i > 0; i--)
            {
                BaseFitting bf = BodyFittings[i];
                DynamicMembers.RemoveProperty(bf.InMember.Name);
                BodyFittings.Remove(i);
            }
            this.FireFittingsChanged();
        }

        /// <summary>
        /// The base accepts every condition; a derived class overrides this to check its own syntax
        /// and parameter names.
        /// </summary>
        public virtual bool ValidateCondition(string condition, ICollection<string> paramNames)
        {
            return true;
        }

        public virtual ICollection<string> GetParamNames(string condition)
        {
            return ParsingHelper.ExtractParamNames(condition, false, ParamIdentifier);
        }

        protected List<string>mParamNameList = new List<string>();
        #endregion
    }
}
