/*
 * Lets a tree list view change its virtual item count. It writes the base ListView's private size
 * field through reflection, then sends the new count straight to the native control.
 */
using System.Reflection;

using BrightIdeasSoftware;

using RaltaRix.Interop.External;

namespace RaltaRix.Adapters.Design.UserControls
{
    /// <summary>
    /// Custom treelistview that addresses a bug in .NET Core that does not allow virtual items with unknown size to be added
    /// </summary>
    public class TreeListViewNetCore : TreeListView
    {
        private const int LVM_SETITEMCOUNT = 0x1000 + 47;
        private const int LVSICF_NOSCROLL = 0x0002;
        private const string VIRTUAL_LIST_SIZE_FIELD_NAME = "_virtualListSize";
        private static FieldInfo mVirtualListSizeFieldInfo;

        protected override int VirtualListSize
        {
            get { return base.VirtualListSize; }

            set
            {
                // Unchanged or negative sizes are ignored.
                if (value != VirtualListSize &&
                    value >= 0)
                {
                    // The field lookup is cached in a static that is shared by every instance.
                    if (mVirtualListSizeFieldInfo == null)
                        mVirtualListSizeFieldInfo = typeof(System.Windows.Forms.ListView).GetField(VIRTUAL_LIST_SIZE_FIELD_NAME, BindingFlags.NonPublic | BindingFlags.Instance);

                    mVirtualListSizeFieldInfo.SetValue(this, value);

                    // LVSICF_NOSCROLL keeps the scroll position while the native count changes.
                    // The message is skipped before a handle exists and in the designer.
                    if (IsHandleCreated && !DesignMode)
                        RaltaRix.Interop.External.Windows.User.SendMessage(Handle, LVM_SETITEMCOUNT, value, LVSICF_NOSCROLL);
                }
            }
        }
    }
}
