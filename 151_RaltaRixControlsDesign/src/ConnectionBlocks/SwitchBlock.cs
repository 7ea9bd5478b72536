/*
 * Shows a Switch on the canvas, keeps its input type in step with whatever gets connected to it,
 * and rejects case values that duplicate another case. Initialize binds the switch and subscribes
 * to the shared connection service's port-connected event, and OnRemove unsubscribes. When a
 * property is linked to the switch's Input port, the switch's input type becomes that property's
 * type. Edits to case labels go through IsValidValueChange, which compares the string forms of the
 * existing cases.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Northwoods.Go;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.ComponentModel;

namespace RaltaRix.Controls.Design.ConnectionBlocks
{
    ///<summary>
    /// The <see cref="SwitchBlock"/> is used to visualize design-time and run-time elements in the 
    ///	<b>Automation Canvas</b> related to the execution of an <see cref="RaltaRix.Controls.Switch"/> control.
    ///</summary>
    /// <!-- RaltaRixAutomationDocumentation -->
    /// <RaltaRixAutomationVisual BlockType="FlexFitting" Width="300" Height="180">
    /// <Control>Switch</Control>
    /// <Ports>
    /// <Input>
    /// <Port MemberName="Input" DisplayOrder="0" />
    /// </Input>
    /// <Output />
    /// </Ports>
    /// </RaltaRixAutomationVisual>
    public class SwitchBlock : FlexFittingBlock
    {
        private IConnectionService mConnectionService;
        private BaseSwitch mSwitch;

        protected override bool ShowDesignCompName
        {
            get { return false; }
        }

        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            // The base class runs first because ConnectableHost, which the cast below uses, is set
            // up there.
            base.Initialize(connectableHost, serviceProvider, initialCreate);

            BaseSwitch baseSwitch = ConnectableHost as BaseSwitch;
            if (baseSwitch == null)
                throw new InvalidCastException("SwitchBlock cannot be initialized with a ConnectableHost that is not a Switch");

            mSwitch = baseSwitch;

            mConnectionService = serviceProvider.GetService(typeof(IConnectionService)) as IConnectionService;
            if (mConnectionService == null)
                throw new ServiceNotAvailableException(typeof(IConnectionService));

            // The service is shared, so this handler fires for every connection in the document;
            // OnRemove must detach it, or the service keeps the removed block alive and still
            // reacting.
            mConnectionService.PortConnected += mConnectionService_PortConnected;
        }

        public override void OnRemove()
        {
            mConnectionService.PortConnected -= mConnectionService_PortConnected;
            base.OnRemove();
        }

        /// <summary>
        /// Filters down to connections on this switch's own Input port, then reads the other port's
        /// member as a PropertyInfo; the explicit cast throws if that member is not a property.
        /// </summary>
        private void mConnectionService_PortConnected(object sender, PortConnectionEventArgs e)
        {
            if (e.Port.MemberComponentId != this.ConnectableUniqueId)
                return;

            if(e.Port.MemberInfo.Name != "Input")
                return;

            //get the type of the property connected to the switch's Input
            var propertyInfo = (System.Reflection.PropertyInfo) e.OtherPort.MemberInfo;

            mSwitch.SetInputType(propertyInfo.PropertyType);
        }

        ///<summary>
        /// Allow outer classes to validate a new value before <see cref="Control.Text"/> is changed on the
        /// supplied sender object.
        ///</summary>
        ///<param name="sender">The sender representing the object with the new supplied value to be validated.</param>
        protected override bool IsValidValueChange(object sender)
        {
            // Worked case: with cases 1, 2 and 3, changing the case that holds 2 to "3" matches
            // case 3 while the edited case still reads "2", so the edit is rejected. Typing "2"
            // again matches only the case's own value and passes.
            var label = (EditableLabel)sender;
            string propertyName = label.PropertyName;

            //only validate CaseValues
            if (this.mSwitch.IsCaseProperty(propertyName) == false)
                return true;

            // Current value of the edited case before the change. A null here means the case is
            // not defined, so any match counts as a duplicate.
            object toSet = mSwitch.GetCaseValue(propertyName);
   

            string toText = String.Empty;
            string text = String.Empty;

            // Cases are compared by their converter strings, so values of types such as Color or
            // Type are compared by their text forms, not by object equality.
            foreach (object currentCase in mSwitch.GetCaseValues())
            {
                //get the string representation and convert the text properties to RGB values if the type is Color
                //if the type is a Type - convert to its full string representation
                TypeConverter toConvertor = null;
                if (currentCase != null)
                    toConvertor = Descriptor.GetConverter(currentCase);

                if (toConvertor != null)
                    toText = toConvertor.ConvertToString(currentCase);

                TypeConverter convertor = null;
                if (toSet != null)
                    convertor = Descriptor.GetConverter(toSet);
                if (convertor != null)
                    text = convertor.ConvertToString(toSet);

                //NOTE: convert the from values, if possible, and only when the type is a System.Drawing.Color or System.Type
                if(toConvertor != null)
                    toText = toConvertor.ConvertToString(currentCase);
                //if the old case is the same as the check case and the new case is not the same - preduce a match
                if (currentCase != null && toText.Equals(((EditableLabel)sender).Text))
                {
                    if(toSet == null || text.Equals(((EditableLabel) sender).Text) == false)
                    {
                        MessageBox.Show("Duplicate case statements are not allowed!", "Duplicate Case Entered",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        //reset text - and edit value with the existing text
                        string resetText = this.mSwitch.GetPropertyValue(propertyName, "") == null ? "(Not Defined)" : this.mSwitch.GetPropertyValue(propertyName, "").ToString();
                        ((EditableLabel)sender).Text = resetText;
                        ((EditableLabel) sender).EditValue = resetText;

                        // Returning false rejects the edit after the label's text and edit value
                        // have been put back to the stored value, shown as "(Not Defined)" when
                        // that value is null.
                        return false;
                    }
                }
            }
            // Reached when no case matched, or when the only match was the edited case's own
            // value.
            return true;
        }
    }
}
