/*
 * Keeps a two-way map between IControl instances and composite keys built from a component
 * identity and a key string, so a control can be found by key and a key by control. Every public
 * operation runs under one lock. Each registration subscribes to the control's Disposed event, so
 * the control's entries disappear when it is disposed. Both maps are cleared when the owning
 * adapter is disposed, and Dispose detaches from the owner and drops the maps.
 */
using System;
using System.Collections.Generic;

using RaltaRix.Automation;

namespace RaltaRix.Adapters
{
    public class ControlKeyManager : IControlKeyManager, IDisposable
    {
        //key - <componentid>+<key>, value - control
        private Dictionary<string, IControl> mControlByKey;

        //key - control, value - <componentid>+<key>
        private Dictionary<IControl, string> mKeyByControl;

        /// <summary>
        /// Guards both dictionaries together, so a reader on another thread never sees one map
        /// updated without the other.
        /// </summary>
        private readonly object mSyncRoot = new object();

        private const int TIMEOUT = 5000;

        private IAdapter mOwner;
        private bool mIsDisposed;

        public ControlKeyManager(IAdapter owner)
        {
            mOwner = owner;
            // Hooking the owner's Disposed event empties the maps as soon as the adapter goes
            // away, even if Dispose is never called on this manager.
            mOwner.Disposed += new EventHandler(OnOwnerDisposed);
        }

        /// <summary>
        /// Only clears the maps; the controls' Disposed handlers stay attached, and a later
        /// disposal of such a control finds no entry and changes nothing.
        /// </summary>
        private void OnOwnerDisposed(object sender, EventArgs e)
        {
            if (mControlByKey != null)
            {
                mControlByKey.Clear();
            }

            if (mKeyByControl != null)
            {
                mKeyByControl.Clear();
            }
        }

        /// <summary>
        /// Created on first use, so a manager that never registers a control allocates no
        /// dictionaries.
        /// </summary>
        protected Dictionary<string, IControl> ControlByKey
        {
            get
            {
                if (mControlByKey == null)
                {
                    mControlByKey = new Dictionary<string, IControl>();
                }

                return mControlByKey;
            }
        }

        protected Dictionary<IControl, string> KeyByControl
        {
            get
            {
                if (mKeyByControl == null)
                {
                    mKeyByControl = new Dictionary<IControl, string>();
                }

                return mKeyByControl;
            }
        }

        #region Private Methods

        private string GetRealKey(RaltaRix.Design.ComponentIdentity id, string key)
        {
            // Joins the identity's string form and the key with a plus sign, so the same key under
            // two identities gives two distinct entries.
            return string.Format("{0}+{1}", id, key);
        }

        private void OnControlDisposed(object sender, EventArgs e)
        {
            lock (mSyncRoot)
            {
                IControl control = sender as IControl;
                if (control != null && (KeyByControl.ContainsKey(control) == true))
                {
                    //remove the entry as the control has been disposed
                    string val = KeyByControl[control];
                    KeyByControl.Remove(control);
                    // A fresh delegate for the same method and instance compares equal, so this
                    // unhooks the handler added in AssociateKeyWithControl.
                    control.Disposed -= new EventHandler(OnControlDisposed);

                    if (ControlByKey.ContainsKey(val) == true)
                    {
                        ControlByKey.Remove(val);
                    }
                }
            }
        } 

        #endregion

        #region IControlKeyManager Members

        public void AssociateKeyWithControl(RaltaRix.Design.ComponentIdentity id, IControl instance, string key)
        {
            lock (mSyncRoot)
            {
                // Duplicates are checked by composite key only; the same key string under another
                // identity is allowed.
                string realKey = GetRealKey(id, key);
                if (ControlByKey.ContainsKey(realKey) == true)
                {
                    throw new InvalidOperationException("The given control and key combination already exists.");
                }

                ControlByKey.Add(realKey, instance);
                KeyByControl.Add(instance, realKey);
                // Subscribed after both maps hold the entry, so a disposal notification handled
                // under the lock finds the entry to remove.
                instance.Disposed += new EventHandler(OnControlDisposed);
            }
        }

        public void DisassociateKeyWithControl(RaltaRix.Design.ComponentIdentity id, string key)
        {
            // After Dispose this returns silently instead of throwing for a missing key.
            if (mIsDisposed == true)
            {
                return;
            }

            lock (mSyncRoot)
            {
                string realKey = GetRealKey(id, key);
                if (ControlByKey.ContainsKey(realKey) == false)
                {
                    // Unlike GetControl, a missing key is an error here.
                    throw new InvalidOperationException("The given control and key combination does not exist.");
                }

                IControl val = ControlByKey[realKey];
                val.Disposed -= new EventHandler(OnControlDisposed);
                ControlByKey.Remove(realKey);
                KeyByControl.Remove(val);
            }
        }

        public void ReassociateKeyWithControl(RaltaRix.Design.ComponentIdentity id, IControl instance, string oldKey, string newKey)
        {
            lock (mSyncRoot)
            {
                // The nested calls take the same lock again; Monitor locks are reentrant, so this
                // thread proceeds, and no other caller sees the control between the old and new
                // key. If oldKey is not registered, the exception is thrown before anything is
                // added.
                this.DisassociateKeyWithControl(id, oldKey);
                this.AssociateKeyWithControl(id, instance, newKey);
            }
        }

        public IControl GetControl(RaltaRix.Design.ComponentIdentity id, string key)
        {
            IControl control = null;
            lock (mSyncRoot)
            {
                string realKey = GetRealKey(id, key);
                // Returns null rather than throwing when nothing is registered for the key.
                if (ControlByKey.ContainsKey(realKey) == true)
                {
                    control = ControlByKey[realKey];
                }
            }

            return control;
        }

        public bool IsKeyAssociatedWithControl(RaltaRix.Design.ComponentIdentity id, string key)
        {
            bool isAssociated = false;
            lock (mSyncRoot)
            {
                string realKey = GetRealKey(id, key);
                isAssociated = ControlByKey.ContainsKey(realKey);
            }

            return isAssociated;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Set first so that later DisassociateKeyWithControl calls return early.
            mIsDisposed = true;
            if (mOwner != null)
            {
                mOwner.Disposed -= new EventHandler(OnOwnerDisposed);
                mOwner = null;
            }

            // With the references dropped, the lazy properties would create fresh, empty maps if
            // the manager were used again.
            mControlByKey = null;
            mKeyByControl = null;
        }

        #endregion
    }
}
