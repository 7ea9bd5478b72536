/*
 * Represents one Windows process on the Xray side as an IXrayApplication backed by a virtual
 * broker. Containers register through ContainerCreated. The first container that finishes
 * initializing without web controls supplies the broker and its object URI, marks the application
 * initialized, and subscribes to broker Xray events when the adapter enables the Xray vision tab.
 * Until then, calls that depend on the broker do nothing or return null. Container target events
 * are re-raised as this object's events, target lookups search the registered containers under a
 * lock, and process destruction raises ApplicationClosed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torrovio.Remoting;
using Torrovio.Xray;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Xray;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualXrayApplication : IXrayApplication 
    {
        #region Fields

        private readonly IWindowsProcess mProcess;
        private IVirtualBroker mVirtualBroker;
        private ObjectUri mBrokerUri;
        /// <summary>
        /// Guards mContainers, which registration, removal and target lookup all touch.
        /// </summary>
        private readonly object mLock = new object();
        private readonly IList<VirtualControlContainer> mContainers;
        private bool mInitialized;
        private string mXrayGuid;
        private string mApplicationName;
        private string mMasterFileName;
        private bool mSubscribedToXrayEvent;
        #endregion

        #region Constructor

        public VirtualXrayApplication(IWindowsProcess process)
        {
            mContainers = new List<VirtualControlContainer>();
            mProcess = process;
            // The process must not be null here, since it is dereferenced. The handler
            // unsubscribes itself once the process is destroyed.
            mProcess.Destroyed += OnProcessDestroyed;
        }
        #endregion

        #region Events

        public event GeneralVirtualTargetEventHandler TargetCreated;
        public event GeneralVirtualTargetEventHandler TargetDestroyed;
        public event EventHandler ApplicationInitialized;
        public event EventHandler ApplicationClosed;
        public event EventHandler<Torrovio.Xray.XrayEventArgs> XrayEvent;

        #endregion

        #region Properties

        public int TorrovioId => TorrovioIdGenerator.RootId;

        public string XrayGuid
        {
            get
            {
                // Fetched from the broker and cached. The value stays null until a broker is
                // known, and a blank answer is requested again on the next read.
                if (string.IsNullOrWhiteSpace(mXrayGuid) && mVirtualBroker != null)
                {
                    mXrayGuid = mVirtualBroker.XrayGetGuid(ref mBrokerUri);
                }

                return mXrayGuid;
            }
        }

        public string ApplicationName
        {
            get
            {
                // Derived from the process name on first read and cached once it is not blank.
                if (string.IsNullOrWhiteSpace(mApplicationName) && mProcess != null)
                {
                    mApplicationName = PathEx.GetFileNameWithoutExtension(mProcess.Name);
                }

                return mApplicationName;
            }
        }

        public bool IsApplicationInitialized => mInitialized;

        public bool XrayEventCachingSupported => false;
        
        public bool XrayIsChildApplication => false;

        #endregion

        #region Methods

        public List<string[]> GetCachedXrayEvents()
        {
            return new List<string[]>();
        }

        public void XrayApplyChangeSet(string serializedChangeSet)
        {
            // Does nothing until a broker is known. The URI is passed by ref, so any replacement
            // the broker makes is kept for later calls.
            mVirtualBroker?.XrayApplyChangeSet(ref mBrokerUri, serializedChangeSet);
        }

        public ICollection<IXrayApplication> XrayGetChildApplications()
        {
            return new List<IXrayApplication>();
        }

        public string XrayGetMasterFileName()
        {
            // Cached in the same way as XrayGuid: a blank value or a missing broker leads to
            // another attempt on the next call.
            if (string.IsNullOrWhiteSpace(mMasterFileName) && mVirtualBroker != null)
            {
                mMasterFileName = mVirtualBroker.XrayGetMasterFileName(ref mBrokerUri);
            }

            return mMasterFileName;
        }

        public string XrayGetStatistics()
        {
            return mVirtualBroker?.XrayGetStatistics(ref mBrokerUri);
        }

        public object XrayGetTarget(IpcUri uri)
        {
            lock (mLock)
            {
                foreach (var container in mContainers)
                {
                    // Returns the first non-null match in registration order and ignores the out
                    // value.
                    var target = container.GetVirtualTarget(uri, out _);
                    if (target != null) return target;
                }
            }

            return null;
        }

        public void XraySaveDatabase()
        {
            mVirtualBroker?.XraySaveDatabase(ref mBrokerUri);
        }

        public void ContainerCreated(VirtualControlContainer container)
        {
            // The Initialized handler removes itself after its first call, in
            // OnContainerInitialized.
            container.Initialized += OnContainerInitialized;
            container.TargetCreated += OnContainerTargetCreated;
            container.TargetDestroyed += OnContainerTargetDestroyed;

            lock (mLock)
            {
                mContainers.Add(container);
            }
        }

        public void ContainerDestroyed(VirtualControlContainer container)
        {
            // Only the container whose broker was adopted releases the Xray event subscription;
            // other containers leave it in place.
            if (mSubscribedToXrayEvent && container.VirtualBroker == mVirtualBroker)
            {
                mVirtualBroker.XrayEvent -= OnXrayEvent;
            }

            container.TargetCreated -= OnContainerTargetCreated;
            container.TargetDestroyed -= OnContainerTargetDestroyed;

            lock (mLock)
            {
                mContainers.Remove(container);
            }
        }

        #endregion

        #region Private Methods

        private void OnContainerInitialized(object sender, System.EventArgs e)
        {
            if (sender is VirtualControlContainer container)
            {
                // Only the first container without web controls initializes the application; later
                // containers and containers with web controls are ignored. Every container is
                // unsubscribed after its first Initialized event.
                if (!mInitialized && !container.ContainsWebControls)
                {
                    mVirtualBroker = container.VirtualBroker;
                    // The broker URI is built from the container's object id.
                    mBrokerUri = new ObjectUri(container.Uri.ObjectId);

                    if (mProcess.Adapter.EnableXrayVisionTab)
                    {
                        mVirtualBroker.XrayEvent += OnXrayEvent;
                        mSubscribedToXrayEvent = true;
                    }

                    mInitialized = true;
                    ApplicationInitialized?.Invoke(this, new System.EventArgs());
                }

                container.Initialized -= OnContainerInitialized;
            }
        }

        private void OnProcessDestroyed(object sender, System.EventArgs e)
        {
            if (mProcess != null)
            {
                mProcess.Destroyed -= OnProcessDestroyed;
            }

            // The process, not this object, is passed as the sender.
            ApplicationClosed?.Invoke(mProcess, e);
        }

        private void OnContainerTargetCreated(object sender, GeneralVirtualTargetEventArgs args)
        {
            TargetCreated?.Invoke(this, args);
        }

        private void OnContainerTargetDestroyed(object sender, GeneralVirtualTargetEventArgs args)
        {
            TargetDestroyed?.Invoke(this, args);
        }

        private void OnXrayEvent(string eventType, string eventDetails, string eventLevel)
        {
            string methodName = "OnXrayEvent";
            // eventLevel must name a TraceLevel member, matched case-sensitively, such as
            // "Warning". Otherwise only an error is traced and XrayEvent is not raised.
            if (Enum.TryParse<TraceLevel>(eventLevel, out var level))
            {
                Diagnostic.Trace(level, TraceCategory.XRAY, mProcess.Adapter, $"{eventType}: {eventDetails}");
                XrayEvent?.Invoke(this, new Torrovio.Xray.XrayEventArgs(eventType, eventDetails, level));
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.XRAY, mProcess.Adapter, null,
                    $"{methodName}: Failed to parse trace level {eventLevel}");
            }
        }
        #endregion
    }
}
