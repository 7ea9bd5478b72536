/*
 * Connects reparenting user controls with design components that have created their custom user
 * controls, whichever of the two arrives first. A control can register for one component by
 * identity or for every component by type name. A component reports creation by calling
 * NotifyDesignComponentCreated with its manager. When a registration and a creation meet, the
 * control's callback receives the manager and the manager is told it is registered; otherwise the
 * first half is stored until the other arrives. All three maps are read and changed only under
 * mLock, and callbacks run while that lock is held.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Services
{
    public class DesignComponentReparentingService : IDesignComponentReparentingService
    {
        /// <summary>
        /// Guards all three dictionaries; every public method does its lookups and changes inside
        /// this lock.
        /// </summary>
        private object mLock = new object();
        /// <summary>
        /// Components that have reported creation, keyed by identity; each entry always carries a
        /// manager and is replaced if the same identity reports again.
        /// </summary>
        private Dictionary<ComponentIdentity, RegistrationInfo> mCreatedDesignComponents;
        /// <summary>
        /// Registrations made by identity; the entry holds only the callback until the component
        /// reports creation and the manager is filled in.
        /// </summary>
        private Dictionary<ComponentIdentity, RegistrationInfo> mRegisteredDesignComponents;
        /// <summary>
        /// Registrations by type name, compared against the FullName of a component's immediate
        /// base type.
        /// </summary>
        private Dictionary<string, DesignComponentDelegate> mRegistrationsForTypeString;

        /// <summary>
        /// Pairs a component's manager with the callback to run once both are known; either half
        /// may be null while waiting for the other.
        /// </summary>
        private class RegistrationInfo
        {
            public IReparentingManager ReparentingManager;
            public DesignComponentDelegate RegistrationCompleteCallback;

            public RegistrationInfo(IReparentingManager reparentingManager)
            {
                ReparentingManager = reparentingManager;
                RegistrationCompleteCallback = null;
            }

            public RegistrationInfo(DesignComponentDelegate registrationCompleteCallback)
            {
                ReparentingManager = null;
                RegistrationCompleteCallback = registrationCompleteCallback;
            }

            public RegistrationInfo(IReparentingManager reparentingManager, DesignComponentDelegate registrationCompleteCallback)
            {
                ReparentingManager = reparentingManager;
                RegistrationCompleteCallback = registrationCompleteCallback;
            }
        }

        public DesignComponentReparentingService(IServiceProvider serviceProvider)
        {
            // The numbers are only starting capacities; the dictionaries grow as needed.
            mCreatedDesignComponents = new Dictionary<ComponentIdentity, RegistrationInfo>(10);
            mRegisteredDesignComponents = new Dictionary<ComponentIdentity, RegistrationInfo>(5);
            mRegistrationsForTypeString = new Dictionary<string, DesignComponentDelegate>(5);
        }
        /// <summary>
        /// Indicates that a reparenting user control wishes to reparent the user control for the design component with the specified ID.
        /// </summary>
        /// <remarks>If the design creates its custom user control during it's OnInitializeFactory or OnInitialize() override, and the reparenting user control
        /// registers before this, which is typically the case, the call to the callback method will be made immediately.  Otherwise
        /// the call to the callback method will be deferred until the design component actually creates its custom user control.</remarks>
        public void RegisterDesignComponentForReparenting(ComponentIdentity designComponentId, DesignComponentDelegate registrationCompleteCallback)
        {
            // Checked before taking the lock, so a null callback never leaves a half-made entry.
            if (registrationCompleteCallback == null)
            {
                throw new ArgumentNullException("registrationCompleteCallback");
            }

            lock (mLock)
            {
                Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.RegisterDesignComponentForReparenting: Reparenting user control is registering for design component {0}", designComponentId));

                //if it's already registered, throw an exception
                if (mRegisteredDesignComponents.ContainsKey(designComponentId))
                {
                    // The exception reports the Target of the callback that registered first,
                    // which is null if that callback is a static method.
                    throw new ReparentingRegistrationException(mRegisteredDesignComponents[designComponentId].RegistrationCompleteCallback.Target, designComponentId.ToString(), ReparentingRegistrationExceptionType.DesignComponentAlreadyRegistered, string.Format("Design component {0} is already registered", designComponentId));
                }

                //check if the design component has already created its custom user control
                if (mCreatedDesignComponents.ContainsKey(designComponentId))
                {
                    //add this design component to the collection of registered design components
                    mRegisteredDesignComponents.Add(designComponentId, new RegistrationInfo(mCreatedDesignComponents[designComponentId].ReparentingManager, registrationCompleteCallback));

                    //call methods to notify design component that it has been registered        
                    mRegisteredDesignComponents[designComponentId].ReparentingManager.NotifyDesignComponentRegisteredForReparenting();
                    // The manager is notified before the callback runs here, while the by-type
                    // path runs the callback first.
                    FireRegistrationComplete(mRegisteredDesignComponents[designComponentId]);
                    Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.RegisterDesignComponentForReparenting: Design component {0} is registered.  User control notified", designComponentId));
                }
                else //it hasn't created its custom user control yet
                {
                    //add this design component to the collection of registered design components
                    mRegisteredDesignComponents.Add(designComponentId, new RegistrationInfo(registrationCompleteCallback));
                    // The stored entry has a null manager; NotifyDesignComponentCreated fills it
                    // in later and fires the callback then.
                    Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.RegisterDesignComponentForReparenting: Design component {0} is not yet registered.  Adding request to queue", designComponentId));
                }
            }
        }

        /// <summary>
        /// Indicates that a reparenting user control wishes to reparent all user controls created by 
        /// designs with a specified type.
        /// </summary>
        /// <remarks>If the design component creates its custom user control during it's OnInitializeFactory or OnInitialize() override, and the reparenting user control
        /// registers before this, which is typically the case, the call to the callback method will be made immediately.  Otherwise
        /// the call to the callback method will be deferred until the design component actually creates its custom user control.</remarks>
        public void RegisterDesignComponentsByTypeForReparenting(string designComponentTypeName, DesignComponentDelegate registrationCompleteCallback)
        {
            // An empty name is rejected with ArgumentNullException too, so every stored type key
            // is non-empty.
            if (string.IsNullOrEmpty(designComponentTypeName))
            {
                throw new ArgumentNullException("designComponentTypeName");
            }

            if (registrationCompleteCallback == null)
            {
                throw new ArgumentNullException("registrationCompleteCallback");
            }

            Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.RegisterDesignComponentsByTypeForReparenting: Reparenting user control is registering for all design components with type {0}", designComponentTypeName));

            // Unlike registration by identity, a type registration never expires: every later
            // creation with a matching base type also fires this callback.
            lock (mLock)
            {
                //if it's already registered, throw an exception
                if (mRegistrationsForTypeString.ContainsKey(designComponentTypeName))
                {
                    // Only one callback may be registered for each type name; a second attempt
                    // throws and leaves the first in place.
                    throw new ReparentingRegistrationException(mRegistrationsForTypeString[designComponentTypeName].Target, designComponentTypeName, ReparentingRegistrationExceptionType.TypeAlreadyRegistered, String.Format("Type {0} is already registered", designComponentTypeName));
                }

                // Stored before the scan, so components that report creation later are matched
                // through this map, not through this loop.
                mRegistrationsForTypeString[designComponentTypeName] = registrationCompleteCallback;

                foreach (RegistrationInfo registrationInfo in mCreatedDesignComponents.Values)
                {
                    // Matching uses the runtime type's immediate base type: for class D : B in
                    // namespace N, the name "N.B" matches and "N.D" does not.
                    if (registrationInfo.ReparentingManager != null
                        && registrationInfo.ReparentingManager.DesignComponent.GetType().BaseType.FullName.Equals(designComponentTypeName))
                    {
                        // This writes into the created entry itself and does not add or remove
                        // dictionary entries, so enumerating Values stays valid. A callback that
                        // calls NotifyDesignComponentCreated on this thread would change the
                        // dictionary during the loop, because the lock is reentrant.
                        registrationInfo.RegistrationCompleteCallback = registrationCompleteCallback;
                        // The callback runs before the manager is notified, the reverse of the
                        // order used by registration by identity.
                        FireRegistrationComplete(registrationInfo);

                        //call methods to notify design component that it has been registered        
                        registrationInfo.ReparentingManager.NotifyDesignComponentRegisteredForReparenting();
                        Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.RegisterDesignComponentsByTypeForReparenting: Design component {0} of type {1} is registered.  User control notified", registrationInfo.ReparentingManager.DesignComponent.Id, designComponentTypeName));
                    }
                }
            }
        }

        /// <summary>
        /// Designs call this method to notify the Reparenting framework that their custom user controls has been created, and
        /// that it's now either safe to reparent them or defer reparenting until a user control wishes to reparent.
        /// </summary>
        public void NotifyDesignComponentCreated(ComponentIdentity designComponentId, IReparentingManager reparentingManager)
        {
            // reparentingManager must not be null: its DesignComponent is read right after the
            // entry is stored.
            Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.NotifyDesignComponentCreated: Design component {0} registered for possible reparenting", designComponentId));

            // The indexer overwrites any earlier entry for this identity, so reporting twice keeps
            // only the latest manager.
            lock (mLock)
            {
                //add this design component to the collection of created design components
                mCreatedDesignComponents[designComponentId] = new RegistrationInfo(reparentingManager);

                //check if a reparenting user control has registered for this type of design component
                Type designComponentBaseType = reparentingManager.DesignComponent.GetType().BaseType;
                // The same base-type FullName rule as
                // RegisterDesignComponentsByTypeForReparenting, so both orders of arrival match
                // the same components.
                string baseTypeString = designComponentBaseType.FullName;

                // Type registration is checked first. When a component matches both a type
                // registration and an identity registration, only the type callback fires here,
                // and the identity entry keeps its null manager.
                if (mRegistrationsForTypeString.ContainsKey(baseTypeString))
                {
                    // A temporary entry is built for this call only; nothing is added to the
                    // registered maps.
                    FireRegistrationComplete(new RegistrationInfo(reparentingManager, mRegistrationsForTypeString[baseTypeString]));

                    //call methods to notify design component that it has been registered        
                    reparentingManager.NotifyDesignComponentRegisteredForReparenting();
                    Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.NotifyDesignComponentCreated: A user control has registered for this design component by type.  User control notified"));

                }
                //check if a reparenting user control has registered for this design component
                else if (mRegisteredDesignComponents.ContainsKey(designComponentId))
                {
                    // Completes the deferred entry from registration by identity; after this, a
                    // second registration for this identity still throws as a duplicate.
                    mRegisteredDesignComponents[designComponentId].ReparentingManager = reparentingManager;
                    FireRegistrationComplete(mRegisteredDesignComponents[designComponentId]);

                    //call methods to notify design component that it has been registered        
                    reparentingManager.NotifyDesignComponentRegisteredForReparenting();
                    Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.NotifyDesignComponentCreated: A user control has registered for this design component by ID.  User control notified"));
                }
                else
                {
                    // Nothing fires now; the stored created entry lets a later registration by
                    // identity or type complete at once.
                    Diagnostic.TraceInfo(TraceCategory.ADAPTER_REPARENTING, string.Format("DesignComponentReparentingService.NotifyDesignComponentCreated: No user control has registered to reparent this design component"));
                }
            }
        }

        /// <summary>
        /// Runs the callback synchronously with the manager as its argument and skips entries that
        /// have no callback. Every caller holds mLock, so the callback runs under that lock.
        /// </summary>
        private static void FireRegistrationComplete(RegistrationInfo registrationInfo)
        {
            if (registrationInfo.RegistrationCompleteCallback != null)
            {
                registrationInfo.RegistrationCompleteCallback(registrationInfo.ReparentingManager);
            }
        }
    }
}
