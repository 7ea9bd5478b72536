using System;
using Torrovio.Remoting;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using System.Drawing;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// This target represents a ScrollablePanel virtual object.
    /// <!--IPC:True-->
    /// </summary>
    internal class VirtualScrollablePanel : VirtualPanel, IScrollablePanelTarget
    {
        private RaltaRix.Virtual.Interfaces.IVirtualScrollablePanel mVirtualScrollablePanel;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            base.Initialize(uri, virtualControls, container);
            foreach (object virtualControl in virtualControls)
            {
                mVirtualScrollablePanel = virtualControl as RaltaRix.Virtual.Interfaces.IVirtualScrollablePanel;
                if (mVirtualScrollablePanel != null)
                    break;
            }
            if (mVirtualScrollablePanel == null)
                throw new Exception("IVirtualScrollablePanel Not Found");
        }

        #region IScrollablePanelTarget Members

        public int VScrollMaximum
        {            
            get
            {
                int scrollValue;
                scrollValue = mVirtualScrollablePanel.GetScrollMaximum( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Vertical);
                return scrollValue;
            }
        }

        public int VScrollMinimum
        {
            get
            {
                int scrollValue;
                scrollValue = mVirtualScrollablePanel.GetScrollMinimum( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Vertical);
                return scrollValue;
            }
        }

        public int HScrollMaximum
        {
            get
            {
                int scrollValue;
                scrollValue = mVirtualScrollablePanel.GetScrollMaximum( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Horizontal);
                return scrollValue;
            }
        }

        public int HScrollMinimum
        {
            get
            {
                int scrollValue;
                scrollValue = mVirtualScrollablePanel.GetScrollMinimum( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Horizontal);
                return scrollValue;
            }
        }

        public int VScrollPosition
        {
            get
            {
                int scrollValue;
                scrollValue = mVirtualScrollablePanel.GetScrollPosition( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Vertical);
                return scrollValue;
            }
            set
            {
                mVirtualScrollablePanel.SetScrollPosition( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Vertical, value);
            }
        }

        public int HScrollPosition
        {
            get
            {
                int scrollValue;
                scrollValue = mVirtualScrollablePanel.GetScrollPosition( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Horizontal);
                return scrollValue;
            }
            set
            {
                mVirtualScrollablePanel.SetScrollPosition( ref mObjectId, RaltaRix.Virtual.Interfaces.ScrollOrientation.Horizontal, value);
            }
        }

        public Rectangle VisiblePanelRectangle
        {
            get
            {
                Rectangle rectVisiblePanel;
                rectVisiblePanel = mVirtualScrollablePanel.GetVisiblePanelRectangle( ref mObjectId);
                return rectVisiblePanel;
            }
        }

        public void ScrollDown(int nLines)
        {
            mVirtualScrollablePanel.ScrollDown( ref mObjectId, nLines);
        }

        public void ScrollLeft(int nLines)
        {
            mVirtualScrollablePanel.ScrollLeft( ref mObjectId, nLines);
        }

        public void ScrollRight(int nLines)
        {
            mVirtualScrollablePanel.ScrollRight( ref mObjectId, nLines);
        }

        public void ScrollUp(int nLines)
        {
            mVirtualScrollablePanel.ScrollUp( ref mObjectId, nLines);
        }

        #endregion
    }
}
