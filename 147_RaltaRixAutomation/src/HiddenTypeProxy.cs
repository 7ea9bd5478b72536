/*
 * Defines a type proxy that is hidden from design view and the property viewer and limited to its
 * parent automation. It refuses to be unsited while an undo is in progress.
 */
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System;
using System.ComponentModel;

namespace RaltaRix.Automation
{
    [PropertyViewer(false)]
    [Scope(ConnectableScope.Local, true)]
    [AutomationAvailablity(AutomationAvailability.ParentAutomationOnly)]
    [DesignTimeVisible(false)]
    public class HiddenTypeProxy : TypeProxy, IPostUndo
    {
        public HiddenTypeProxy() { }
        public HiddenTypeProxy(Type proxiedType) : base(proxiedType) { }
        public HiddenTypeProxy(Type proxiedType, string aliasName) : base(proxiedType, aliasName) { }

        [Browsable(false)]
        public override Type ProxiedType
        {
            get { return base.ProxiedType; }
            set { base.ProxiedType = value; }
        }

        public override System.ComponentModel.ISite Site
        {
            get { return base.Site; }
            // A null site is ignored while an undo is in progress. The undo service is found
            // through the current Site before anything changes. With no site or no service, null
            // is assigned as usual.
            set
            {
                if (value == null)
                {
                    var undoService = Site?.GetService<IUndoEngineService>(false);
                    // While an undo is being performed, setting the site to null is ignored.
                    if (undoService != null && undoService.UndoInProgress)
                        return;
                }

                base.Site = value;
            }
        }

        #region IPostUndo Members

        /// <summary>
        /// Required by IPostUndo; it takes no action after an undo.
        /// </summary>
        public void OnUndo(object sender, object obj, MemberDescriptor member, UndoType undoType, IServiceProvider serviceProvider) { }

        #endregion
    }
}
