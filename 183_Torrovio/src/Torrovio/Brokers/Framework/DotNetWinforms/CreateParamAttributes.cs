/*
 * Reports the text, size and position a WinForms control had in its CreateParams, falling back to
 * its current Text when the caption is empty. Every public getter calls GetCreateParams first and
 * returns false when the target is not a Control or the CreateParams read fails or yields another
 * type. Each getter seeds value with a default first: an empty string for text and height, and -1
 * for width, X and Y.
 */
using System;
using Torrovio.Xray;
using RaltaRix.Translators;



using System.Windows.Forms;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
    public static class CreateParamAttributes
    {
        // CreateParams attributes
        public const string InitialText = "Initial Text";
        /// <summary>
        /// These strings are the attribute keys the getters below answer to.
        /// </summary>
        public const string InitialHeight = "Initial Height";
        public const string InitialWidth = "Initial Width";
        public const string InitialX = "Initial X";
        public const string InitialY = "Initial Y";

        /// <summary>
        /// Gets the Create Params
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="createParams">out parameter value is set based on the CreateParams</param>
        /// <returns>true if createParams is present in Control else false</returns>
        private static bool GetCreateParams(IFrameworkServices frameworkServices, object o, out CreateParams createParams)
        {
            createParams = null;

            Control thisControl = o as Control;

            if (thisControl == null)
                return false;

            Object outputObj;
            // CreateParams is a protected property of Control, so it cannot be read directly from
            // this class; the read goes through frameworkServices by name instead.
            bool hasCreateParams = frameworkServices.GetPropertyValue(o, "CreateParams", out outputObj);
            if (!hasCreateParams)
                return false;

            // The as-cast turns a value of any other type into null, which is reported as failure
            // instead of throwing.
            createParams = outputObj as CreateParams;
            if (createParams == null)
                return false;

            return true;
        }

        /// <summary>
        /// Gets the Initial Text
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the CreateParams</param>
        /// <returns>true if GetPropertyValue is success else false</returns>
        public static bool GetInitialText(IFrameworkServices frameworkServices, object o, out Object value)
        {
            value = string.Empty;

            CreateParams createParams = null;
            if (!GetCreateParams(frameworkServices, o, out createParams))
            { 
                return false;
            }

            // A null or empty Caption falls back to the control's current Text property, so the
            // result may not be the initial text.
            if (string.IsNullOrEmpty(createParams.Caption))
            {
                if(!frameworkServices.GetPropertyValue(o, "Text", out value))
                {
                    // If the Text read also fails, the method stores this placeholder and still
                    // returns true, so callers never see a failure just because the text is
                    // missing.
                    value = "[Empty Initial Text]";
                }
            }
            else
            {
                value = createParams.Caption;
            }

            return true;
        }

        /// <summary>
        /// Gets the Initial Height
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the CreateParams</param>
        /// <returns>true if GetPropertyValue is success else false</returns>
        public static bool GetInitialHeight(IFrameworkServices frameworkServices, object o, out Object value)
        {
            // Unlike the width, X and Y getters, failure here leaves an empty string rather than
            // -1.
            value = string.Empty;

            CreateParams createParams = null;
            if (!GetCreateParams(frameworkServices, o, out createParams))
            {
                return false;
            }

            // The int is boxed into value. On success these getters always return numbers.
            value = createParams.Height;
            return true;
        }

        /// <summary>
        /// Gets the Initial Width
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the CreateParams</param>
        /// <returns>true if GetPropertyValue is success else false</returns>
        public static bool GetInitialWidth(IFrameworkServices frameworkServices, object o, out Object value)
        {
            value = -1;

            CreateParams createParams = null;
            if (!GetCreateParams(frameworkServices, o, out createParams))
            {
                return false;
            }

            value = createParams.Width;
            return true;
        }

        /// <summary>
        /// Gets the Initial X
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the CreateParams</param>
        /// <returns>true if GetPropertyValue is success else false</returns>
        public static bool GetInitialX(IFrameworkServices frameworkServices, object o, out Object value)
        {
            // -1 marks failure, but X and Y can be negative on success, so only the return value
            // reliably shows success.
            value = -1;

            CreateParams createParams = null;
            if (!GetCreateParams(frameworkServices, o, out createParams))
            {
                return false;
            }

            value = createParams.X;
            return true;
        }

        /// <summary>
        /// Gets the Initial Y
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the CreateParams</param>
        /// <returns>true if GetPropertyValue is success else false</returns>
        public static bool GetInitialY(IFrameworkServices frameworkServices, object o, out Object value)
        {
            value = -1;

            CreateParams createParams = null;
            if (!GetCreateParams(frameworkServices, o, out createParams))
            {
                return false;
            }

            value = createParams.Y;
            return true;
        }

    }
}
