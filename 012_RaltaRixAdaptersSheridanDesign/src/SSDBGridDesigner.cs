/*
 * Tells the WindowDesigner base which managed control type stands behind an SSDBGrid component at
 * design time, by overriding GetControlType to report Grid.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.Sheridan.Design
{
    ///<summary>
    /// An SSDBGrid object designer. This class extends the 
    ///  WindowDesigner class.
    ///</summary>
    public class SSDBGridDesigner : WindowDesigner
    {
        ///<summary>
        /// Gets the ControlType associated with this component.
        ///</summary>
        ///<returns>
        /// A System.Type that contains the managed type of the component.
        ///</returns>
        public override Type GetControlType()
        {
            // The result is fixed, so every call returns the Grid type whatever state the designed
            // component is in.
            return typeof (Grid);
        }
    }
}
