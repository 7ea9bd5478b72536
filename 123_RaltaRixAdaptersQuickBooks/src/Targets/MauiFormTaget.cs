/*
 * A grid-form target that gets its remote interface after base setup. InitializeVirtual stores the
 * object id from its URI and opens an IGroupBoxTarget proxy over the invoke manager.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.QuickBooks.Targets;

[Designer("RaltaRix.Adapters.QuickBooks.Design.MauiFormDesigner,RaltaRix.Adapters.QuickBooks.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class MauiFormTaget : VirtualControlContainer, IGroupBoxTarget
{
    protected ObjectUri mObjectId;

    IGroupBoxTarget mVirtualControl;

    [RaltaRix.TypeManagement.MemberVisibility(MemberVisibilityLevel.Supported)]
    public void InitializeVirtual()
    {
        mObjectId = new ObjectUri(mUri.ObjectId);
#pragma warning disable CS8601 // Possible null reference assignment.
        // A null proxy is turned into an exception below, so mVirtualControl is never left null
        // after a successful call.
        mVirtualControl = RaltaRixIPCProxy.CreateProxy<IGroupBoxTarget>(mUri, (IInvokeManagementService)mContainerHelper.InvokeManager, true, false);
#pragma warning restore CS8601 // Possible null reference assignment.
        if (mVirtualControl == null)
        {
            throw new Exception("IGroupBoxTarget interface is not implemented by broker");
        }
    }
}
