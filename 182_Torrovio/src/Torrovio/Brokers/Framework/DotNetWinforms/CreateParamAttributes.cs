/*
 * Reads the CreateParams a WinForms control was built with and exposes its caption, size and
 * position as attributes. GetCreateParams is the shared first step of every getter: it rejects
 * non-Control objects and fetches CreateParams by name through the framework services. Each getter
 * returns false when that step fails, leaving its default in value.
 */
using System;
using System.Windows.Forms;

using Torrovio.Xray;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
    static public class CreateParamAttributes
    {
        #region Create Params Attribute Names

        public const string InitialText = "Initial Text";
        public const string InitialHeight = "Initial Height";
        public const string InitialWidth = "Initial Width";
        public const string InitialX = "Initial X";
        public const string InitialY = "Initial Y";

        #endregion //Create Params Attribute Names

        #region Get Standard Container Attributes

        /// <summary>
        /// Control.CreateParams is a protected property, so it is read by name through
        /// GetPropertyValue rather than directly. False is returned if the read fails or the result
        /// is not a CreateParams.
        /// </summary>
        static bool GetCreateParams(IFrameworkServices frameworkServices, Object o, out CreateParams createParams)
        {
            createParams = null;

            Control control = o as Control;

            if (control == null)
                return false;

            Object p2;
            if (!frameworkServices.GetPropertyValue(o, "CreateParams", out p2))
                return false;

            createParams = p2 as CreateParams;

            if (createParams == null)
                return false;

            return true;
        }  

        //InitialText

        static public bool GetInitialText(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = string.Empty;

            CreateParams parms;
            if(!GetCreateParams(frameworkServices, o, out parms))
                return false;

            //If the parms.Caption is null or empty, the Text property of the object will be the (Initial) text displayed onscreen
            if (string.IsNullOrEmpty(parms.Caption))
            {
                // The out value from GetPropertyValue replaces value. If that read fails, the
                // placeholder text is used instead, and the method still returns true.
                if (!frameworkServices.GetPropertyValue(o, "Text", out value))
                    value = "[Empty Initial Text]";
            }
            else
            {
                value = parms.Caption;
            }

            return true;
        }

        //InitialHeight

        static public bool GetInitialHeight(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            // On failure Height leaves value as an empty string, whereas Width, X and Y leave -1.
            value = string.Empty;

            CreateParams parms;
            if(!GetCreateParams(frameworkServices, o, out parms))
                return false;

            // Height, Width, X and Y are copied straight from CreateParams with no conversion of
            // units or origin.
            value = parms.Height;
            return true;
        }

        //InitialWidth

        static public bool GetInitialWidth(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = -1; // Not important unless it is explicitly set.

            CreateParams parms;
            if(!GetCreateParams(frameworkServices, o, out parms))
                return false;

            value = parms.Width;
            return true;
        }

        //InitialX

        static public bool GetInitialX(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = -1; // Not important unless it is explicitly set.

            CreateParams parms;
            if(!GetCreateParams(frameworkServices, o, out parms))
                return false;

            value = parms.X;
            return true;
        }

        //InitialY

        static public bool GetInitialY(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = -1; // Not important unless it is explicitly set.

            CreateParams parms;
            if(!GetCreateParams(frameworkServices, o, out parms))
                return false;

            value = parms.Y;
            return true;
        }

        #endregion //Get Standard Container Attributes
    }
}
