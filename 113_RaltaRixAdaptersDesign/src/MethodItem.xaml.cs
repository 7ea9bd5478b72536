/*
 * Presents one reflected method as a row that can be invoked: its display name, an editor for each
 * parameter and a read-only return value editor. SetMethod must run first, because it stores the
 * target object, the MethodInfo and the owner window that BtnInvoke_Click later relies on, and it
 * rebuilds the parameter list. Invoking collects the parameter editors' values in order and calls
 * the method on the stored object. It then writes the result into the return editor and reports
 * success or failure as a toast placed over the owner window.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Represents a MethodItem within a list of Methods.
    /// </summary>
    public partial class MethodItem : UserControl
    {
        #region Fields
        
        private IServiceProvider mServiceProvider;
        private object mMethodThis;
        private MethodInfo mMethodInfo;
        private Window mOwner;
        #endregion

        #region Constructor
        public MethodItem(IServiceProvider serviceProvider)
        {
            InitializeComponent();

            mServiceProvider = serviceProvider;
        }
        #endregion

        #region Methods
        public void SetMethod(object obj, MethodInfo info, Window owner)
        {
            mMethodThis = obj;
            mMethodInfo = info;
            mOwner = owner;  

            // Set name and tooltip
            btnDocContent.Content = info.GetMemberDisplayName();
            
            // Set parameters
            ParameterInfo[] parameters = info.GetParameters();
            // Clearing first lets the same item be reused for another method. Parameter editors
            // are added in GetParameters order, which is the order BtnInvoke_Click reads them back
            // in.
            pnlParameterList.Children.Clear();
            if (parameters.Length > 0)
            {
                foreach (ParameterInfo param in parameters)
                {
                    AddParameterItem(obj, param, owner);
                }
                this.pnlParametersSection.Visibility = Visibility.Visible;
            }
            else
            {
                this.pnlParametersSection.Visibility = Visibility.Collapsed;
            }

            // Set return value
            if (info.ReturnType == typeof(void))
            {
                this.pnlReturnValueSection.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.editorReturnValue.SetType(info.ReturnType, "Return Value", obj, mServiceProvider, true);
                this.pnlReturnValueSection.Visibility = Visibility.Visible;
            }

            // Hide the documentation, so it's out of the way
            btnDocContent.IsChecked = false;
        }

        public void SetEnabled(Boolean enabled)
        {
            btnInvoke.IsEnabled = enabled;
        }

        private void AddParameterItem(object obj, ParameterInfo info, Window owner)
        {
            PropertyItem item = new PropertyItem(owner);
            pnlParameterList.Children.Add(item);
            // Parameters are editable and each starts at the default that PropertyItem.SetType
            // gives its type. No object or descriptor is stored for them, so edits are written
            // nowhere until invoke reads Value.
            item.SetType(info.ParameterType, info.Name, obj, mServiceProvider, false);
        }
        #endregion

        #region Event Handlers
        private void BtnDocContent_Checked(object sender, RoutedEventArgs e)
        {
            // The toggle events can fire while the XAML is still loading, before the panel field
            // is assigned, hence the null check.
            if (this.pnlMethods == null)
                return;
            this.pnlMethods.Visibility = Visibility.Visible;
            this.pnlMethods.BringIntoView();
        }

        private void BtnDocContent_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.pnlMethods == null)
                return;
            this.pnlMethods.Visibility = Visibility.Collapsed;
        }

        private void BtnInvoke_Click(object sender, RoutedEventArgs e)
        {
            Object[] parameters = new Object[pnlParameterList.Children.Count];
            for (int i = 0; i < pnlParameterList.Children.Count; i++)
            {
                PropertyItem item = pnlParameterList.Children[i] as PropertyItem;
                if (item != null)
                {
                    // Validation is forced on each editor before its Value is read. A child that
                    // is not a PropertyItem leaves a null argument in its slot.
                    item.ForceValidation();
                    parameters[i] = item.Value;
                }
            }

            string token  = String.Empty;
            var control = mMethodThis as ControlBase;
            if(control != null)
            {
                token = control.Name;
            }
            Diagnostic.TraceVerbose("Invoking - " + mMethodInfo.Name + "(" + String.Join(", ", parameters) + ")" + " on " + token + " [" + this.mMethodInfo.ReflectedType + "]");

            try
            {
                editorReturnValue.Value = mMethodInfo.Invoke(mMethodThis, parameters);

                ToastHelper.Toast("Tested " + mMethodInfo.Name, 1500, ToastHelper.Icons.Info, null, mOwner.Left, mOwner.Top, mOwner.ActualWidth, mOwner.ActualHeight);
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
                // MethodInfo.Invoke wraps exceptions thrown by the invoked method, so the inner
                // exception's message is shown when there is one.
                string msg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                ToastHelper.Toast("Error executing method: " + msg, 10000, ToastHelper.Icons.Error, null, mOwner.Left, mOwner.Top, mOwner.ActualWidth, mOwner.ActualHeight);
            }
        }
        #endregion
    }
}
