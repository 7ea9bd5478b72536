/*
 * Serialization service for designer undo and redo. Every store and member passes through a
 * DesignerComponentSerializationStore obtained from the service provider. Each serialize or
 * deserialize call checks its arguments, requires the store to be that type, and hands the real
 * work to the store together with the provider. While UndoMonitor.IgnoreChanges is set,
 * serializing does nothing. Creating a store also makes sure an UndoMonitor exists.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;


namespace RaltaRix.Design
{
    public class DesignerComponentSerializationService:ComponentSerializationService, IDisposable
    {
        private UndoMonitor mUndoMonitor = null;
        private IServiceProvider mServiceProvider = null;
        private const string INVALID_STORE_TYPE = "Store must be of {0} type.";

        public DesignerComponentSerializationService(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            this.mServiceProvider = serviceProvider;
        }

        #region IDisposable Members

        /// <summary>
        /// Implemented explicitly, so callers have to cast to IDisposable; afterwards the provider
        /// is null and any further call fails.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            this.mServiceProvider = null;
            this.mUndoMonitor = null;
        }

        #endregion


        public override SerializationStore CreateStore()
        {
            // An UndoMonitor registered with the provider is preferred; otherwise a new one is
            // built over the same provider.
            this.mUndoMonitor = this.mServiceProvider.GetService(typeof(RaltaRix.Design.UndoMonitor)) as UndoMonitor;
            if (mUndoMonitor == null)
                this.mUndoMonitor = new UndoMonitor(this.mServiceProvider);
            return this.mServiceProvider.GetService<DesignerComponentSerializationStore>(true);
        }

        /// <summary>
        /// The stream is only checked for null; its contents aren't read here, and the store comes
        /// from the provider just as in CreateStore.
        /// </summary>
        public override SerializationStore LoadStore(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            return this.mServiceProvider.GetService<DesignerComponentSerializationStore>(true);
        }

        public override void Serialize(SerializationStore store, object value)
        {
            // This check comes before the argument checks, so while changes are ignored even null
            // arguments return quietly.
            if (UndoMonitor.IgnoreChanges)
                return;

            if (store == null)
                throw new ArgumentNullException("store");

            if (value == null)
                throw new ArgumentNullException("value");

            DesignerComponentSerializationStore designerSerializationStore = store as DesignerComponentSerializationStore;
            if (designerSerializationStore == null)
                throw new InvalidOperationException(string.Format(INVALID_STORE_TYPE, typeof(DesignerComponentSerializationStore)));

            designerSerializationStore.AddObject(this.mServiceProvider, value);
        }

        /// <summary>
        /// Absolute and normal serialization behave the same here; both add the whole object to the
        /// store.
        /// </summary>
        public override void SerializeAbsolute(SerializationStore store, object value)
        {
            this.Serialize(store, value);
        }

        public override void SerializeMember(SerializationStore store, object owningObject, MemberDescriptor member)
        {
            if (UndoMonitor.IgnoreChanges)
                return;

            if (store == null)
                throw new ArgumentNullException("store");

            if (owningObject == null)
                throw new ArgumentNullException("owningObject");

            if (member == null)
                throw new ArgumentNullException("member");

            DesignerComponentSerializationStore designerSerializationStore = store as DesignerComponentSerializationStore;
            if (designerSerializationStore == null)
                throw new InvalidOperationException(String.Format(INVALID_STORE_TYPE, typeof(DesignerComponentSerializationStore)));

            designerSerializationStore.AddMember(this.mServiceProvider, owningObject, member);
        }

        /// <summary>
        /// Like SerializeAbsolute, this simply delegates to the normal member serialization.
        /// </summary>
        public override void SerializeMemberAbsolute(SerializationStore store, object owningObject, MemberDescriptor member)
        {
            this.SerializeMember(store, owningObject, member);
        }

        /// <summary>
        /// A store of any other type is rejected with InvalidOperationException rather than
        /// converted.
        /// </summary>
        public override ICollection Deserialize(SerializationStore store, IContainer container)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            if (container == null)
                throw new ArgumentNullException("container");

            DesignerComponentSerializationStore designerSerializationStore = store as DesignerComponentSerializationStore;
            if (designerSerializationStore == null)
                throw new InvalidOperationException(string.Format(INVALID_STORE_TYPE, typeof(DesignerComponentSerializationStore)));

            return designerSerializationStore.Deserialize(this.mServiceProvider, container);
        }

        /// <summary>
        /// Unlike the overload above, no container is given, so the store deserializes using only
        /// the provider.
        /// </summary>
        public override ICollection Deserialize(SerializationStore store)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            DesignerComponentSerializationStore designerSerializationStore = store as DesignerComponentSerializationStore;
            if (designerSerializationStore == null)
                throw new InvalidOperationException(String.Format(INVALID_STORE_TYPE, typeof(DesignerComponentSerializationStore)));

            return designerSerializationStore.Deserialize(this.mServiceProvider);
        }

        public override void DeserializeTo(SerializationStore store, IContainer container, bool validateRecycledTypes, bool applyDefaults)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            if (container == null)
                throw new ArgumentNullException("container");

            DesignerComponentSerializationStore designerSerializationStore = store as DesignerComponentSerializationStore;
            if (designerSerializationStore == null)
                throw new InvalidOperationException(string.Format(INVALID_STORE_TYPE, typeof(DesignerComponentSerializationStore)));


            // The recycled-type and default-value flags are handed to the store unchanged.
            designerSerializationStore.DeserializeTo(this.mServiceProvider, container, validateRecycledTypes, applyDefaults);
        }
    }
}
