/*
 * Exposes the static members of the remote type named by mTypeName as a dynamic object. Property
 * reads, property writes and method calls are bound at run time and forwarded through the
 * VirtualControl to the remote side. Each call takes the reader lock, checks that the control is
 * attached and converts its arguments into object-info parameters. The reply goes through
 * ReturnInfo.Validate, and the result becomes either a local value or a TranslatorObject proxy.
 * The container is either a VirtualControl or an extension whose control targets one.
 */
using System;
using System.Dynamic;
using System.Threading;
using Mdct = Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.ExpressTranslators
{
    public class StaticObject : DynamicObject
    {
        private readonly object mContainerObject;
        private readonly string mTypeName;
        /// <summary>
        /// Resolved on every access. A VirtualControl container is used directly; otherwise the
        /// container must be an ExpressExtensionBase whose Control is a ControlBase with a
        /// VirtualControl Target. A null link along that path throws ApplicationException.
        /// </summary>
        protected VirtualControl VirtualControl => mContainerObject as VirtualControl
                                                   ?? (((ControlBase)((mContainerObject as ExpressExtensionBase)
                                                          ?? throw new ApplicationException("Expected ContainerObject to be an ExpressExtensionBase")).Control)?.Target as VirtualControl)
                                                   ?? throw new ApplicationException("Could not resolve target on Extension");

        /// <summary>
        /// Every member path takes this lock for reading with no timeout and releases it in a
        /// finally block, even when the remote call throws.
        /// </summary>
        private readonly ReaderWriterLock mTargetLock = new ReaderWriterLock();

        public StaticObject(object containerObj, string typeName)
        {
            if (containerObj == null)
                throw new ArgumentNullException(nameof(containerObj));
            if (string.IsNullOrWhiteSpace(typeName))
                throw new ArgumentNullException(nameof(typeName));

            // Other container types are rejected up front, so VirtualControl resolution only ever
            // deals with these two shapes.
            if (!(containerObj is ExpressExtensionBase) && !(containerObj is VirtualControl))
                throw new ApplicationException("Container object must be an Extension or an UI Connector.  Accepted Types: ExpressExtensionBase, ExpressTargetBase");

            mContainerObject = containerObj;
            mTypeName = typeName;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VerifyTarget();
                // binder.Name is the member name used in code: reading Now on the dynamic object
                // asks for the static property Now of mTypeName.
                var objectInfo = VirtualControl.GetStaticProperty(mTypeName, binder.Name);
                var info = Mdct.ReturnInfo.Validate(objectInfo);
                result = ConvertObjectInfo(info);
                return true;
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VerifyTarget();
                // The value is packed into an object info before it is sent; the reply is only
                // validated, and returning true tells the binder the set succeeded.
                var objectInfo = BaseTranslatorObject.CreateObjectInfo(value);
                var info = VirtualControl.SetStaticProperty(mTypeName, binder.Name, objectInfo);
                Mdct.ReturnInfo.Validate(info);
                return true;
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VerifyTarget();
                var p = BaseTranslatorObject.CreateObjectInfoParams(args);
                var returnInfo = VirtualControl.InvokeStaticMethod(mTypeName, binder.Name, p);
                var info = Mdct.ReturnInfo.Validate(returnInfo);

                // Out and ref results are written back into args at their reported index, so the
                // caller's variables receive the remote values.
                foreach (var o in returnInfo.OutParamInfos)
                    args[o.Index] = ConvertObjectInfo(o.ValueInfo);

                result = ConvertObjectInfo(info);
                return true;
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        private void VerifyTarget()
        {
            if (VirtualControl == null)
                throw new ApplicationException("Control is not created");

            if (!VirtualControl.IsAttached)
                throw new ApplicationException("Control is not attached");
        }

        private object ConvertObjectInfo(Mdct.ObjectInfo objectInfo)
        {
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));

            // Remote references become TranslatorObject proxies tied to the control; by-value
            // results are converted to actual local objects.
            if (objectInfo.IsReference)
                return new TranslatorObject(VirtualControl, objectInfo);
            return Mdct.ObjectInfoHelper.ConvertToActualObject(objectInfo, null);
        }
    }
}
