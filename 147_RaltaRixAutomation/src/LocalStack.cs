/*
 * Holds per-execution copies of the automator's local components and creates each one lazily, the
 * first time it is requested. The constructor registers every local id with a null entry.
 * ExistsOnStack answers from the key set, while IsCreated and GetLocal separate ids that have a
 * copy from those still pending. GetLocal clones through the cloned instance broker, sites and
 * initializes the copy, ties connectable hosts to their prototype's links, and caches the result.
 * When the reference count drops to zero, cloned hosts are taken off their prototypes' output
 * event links, and Dispose later disposes every created copy.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation.Links;

namespace RaltaRix.Automation
{
   public class LocalStack: BaseStack, IDisposable
   {

      #region Data Members

      /// <summary>
      /// Maps each local id to its created copy. A null value means the id belongs on this stack
      /// but has no copy yet. Keys are fixed at construction and only their values change later, so
      /// ContainsKey is the membership test.
      /// </summary>
      private SafeDictionary<ComponentIdentity, CompInfo> mLocalFromId;
      private Automator mAutomator;
      private IComponentIndexService mCompIndexService;
      private IClonedInstanceBroker mClonedInstanceBroker;
      /// <summary>
      /// Changed only through Interlocked, so increments and decrements from different threads are
      /// not lost.
      /// </summary>
      private volatile int mReferenceCount;
      
      
      
      #endregion

      #region Properties

      public override Automator Automator
      {
         get { return mAutomator; }
      }

      /// <summary>
      /// A local stack has no parent here, so it returns itself as the root.
      /// </summary>
      public override BaseStack RootStack
      {
         get
         {
            return this;
         }
      }

      internal override int RefCount
      {
         get { return mReferenceCount; }
      }

      #endregion

      #region CTRs

      /// <summary>
      /// Pairs a created copy with a collection of further components, and Dispose releases both.
      /// </summary>
      private class CompInfo
      {
         public CompInfo(IComponent component, ICollection<IComponent> components)
         {
            Component = component;
            Components = components;
         }

         public IComponent Component { get; private set; }

         public ICollection<IComponent> Components { get; private set; }
      }

      public LocalStack(Automator automator)
      {
         mAutomator = automator;
         mCompIndexService = automator.Site.GetService<IComponentIndexService>(true);
         mClonedInstanceBroker = automator.Site.GetService<IClonedInstanceBroker>(true); ;
         // The map is presized from LocalsCount, and each id is seeded with null so membership is
         // known before anything is created.
         mLocalFromId = new SafeDictionary<ComponentIdentity, CompInfo>(automator.LocalsCount);
         foreach (ComponentIdentity id in automator.LocalIds)
            mLocalFromId.Add(id, null);
      }

      #endregion


      /// <summary>This method creates a copy of a component and returns the copy.  
      /// This is not a Serializable copy; rather it is a re-instantiation of the
      /// component through the cloned instance broker.</summary>
      private IComponent CreateLocalComponent(ComponentIdentity compId, out ICollection<IComponent> comps)
      {
         // Steps run in a fixed order: clone, give the copy its own site, run the deserialization
         // and initialization callbacks, then wire the copy to its prototype. The comps collection
         // is created empty and is not filled in this method.
         Diagnostic.TraceInfo(TraceCategory.AUTOMATION, "Creating Local Component.  CompId: " + compId);
         comps = new List<IComponent>();
         IComponent newComp = mClonedInstanceBroker.CloneInstance(compId);
         if (newComp == null)
         {
            // A null clone throws rather than being cached, because a null map entry already means
            // "not yet created".
            throw new ApplicationException("Failed to create local component for " + compId + ".");
         }

         newComp.Site = new LocalComponentSite(mAutomator, newComp);
         

         if (newComp is IConnectableHost)
         {
            ((IConnectableHost)newComp).OnDeserialization(mAutomator.Site);
         }
         if (newComp is IPostDeserialization)
         {
            ((IPostDeserialization)newComp).OnDeserializationComplete(this.mAutomator.Site);
         }
         if (newComp is IPostInitialization)
         {
            ((IPostInitialization)newComp).OnInitializationComplete(this.mAutomator.Site);
         }

         ConnectableHost newHost;
         if ((newHost = newComp as ConnectableHost) != null)
         {
            // The prototype is the instance the index service holds for the same id. The copy
            // keeps it in PrototypeHost so DecrementRefCount can later reach the prototype's
            // links.
            ConnectableHost host = (ConnectableHost)mCompIndexService.GetInstance(compId);
            newHost.PrototypeHost = host;

            ConnectableHost.ConnectRuntimeLinks(host);

            // Each output event link of the prototype gets the copy as an extra handler, so events
            // the prototype raises also reach the copy. DecrementRefCount removes these handlers
            // again.
            foreach (EventLink link in host.Automator.GetOutputEventLinks(host))
            {
               link.AddHandler(newComp);
            }
            // The copy shares the prototype's link objects themselves rather than new ones.
            foreach (BaseLink link in host.OutputLinks)
            {
               newHost.OutputLinks.Add(link);
            }
         }

         RaltaRix.Design.TypeProxy newTypeProxy;
         // A type proxy copy is pointed at the same underlying instance as the prototype proxy.
         if ((newTypeProxy = newComp as TypeProxy) != null)
         {
            RaltaRix.Design.TypeProxy instance = (TypeProxy)mCompIndexService.GetInstance(compId);
            newTypeProxy.SetInstance(instance.GetInstance());
         }

         return newComp;
      }

      internal override void IncrementRefCount()
      {
         Interlocked.Increment(ref mReferenceCount);
      }


      internal override void DecrementRefCount()
      {
         Interlocked.Decrement(ref mReferenceCount);
         // At zero, the handlers that CreateLocalComponent added are removed for every created
         // host. Null entries were never created, so they have no handlers to remove.
         if (mReferenceCount == 0)
         {
            // Decrement the links that are outputting to this stack
            foreach (CompInfo compInfo in mLocalFromId.Values)
            {
               if (compInfo != null)
               {
                  IComponent component = compInfo.Component;
                  ConnectableHost host;
                  if ((host = component as ConnectableHost) != null)
                  {
                     foreach (var link in host.PrototypeHost.Automator.GetOutputEventLinks(host.PrototypeHost))
                     {
                        link.RemoveHandler(component);
                     }
                  }
               }
            }
         }
      }

      public override bool ExistsOnStack(ComponentIdentity compId)
      {
         return mLocalFromId.ContainsKey(compId);
      }

      /// <summary>
      /// Unlike GetLocal, an id that is not on this stack throws here instead of returning null.
      /// </summary>
      public override bool IsCreated(ComponentIdentity compId)
      {
         if (!mLocalFromId.ContainsKey(compId))
            throw new ApplicationException("Component does not exist on local stack.  ID: " + compId);

         return mLocalFromId[compId] != null;
      }

      /// <summary>
      /// Returns null for ids not on this stack. Otherwise the copy is created on the first request
      /// and the cached one is returned after that.
      /// </summary>
      public override object GetLocal(ComponentIdentity compId)
      {
         if (!mLocalFromId.ContainsKey(compId))
         {
            return null;
         }

         // The check and the creation happen under one lock, so concurrent first requests for an
         // id produce a single copy.
         lock (this)
         {
            CompInfo compInfo = mLocalFromId[compId];
            // Create if needed
            if (compInfo == null)
            {
               // If not on new stack, create new one
               ICollection<IComponent> components;
               IComponent newComp = CreateLocalComponent(compId, out components);
               compInfo = new CompInfo(newComp, components);
               mLocalFromId[compId] = compInfo;


               IConnectableHost host;
               if ((host = newComp as IConnectableHost) != null)
               {
                  // Fixup with the automator's service container runs after the copy is stored in
                  // the map.
                  host.Fixup(mAutomator.ServiceContainer);
               }
            }
            return compInfo.Component;
         }
      }

      /// <summary>
      /// Disposes every created copy and clears its site. The extra components get the same
      /// treatment except design components, and their ids are first cleared through the automator.
      /// Never-created entries are skipped, and afterwards the map and automator are null.
      /// </summary>
      public void Dispose()
      {
         if (mLocalFromId != null)
         {
            foreach (CompInfo compInfo in mLocalFromId.Values)
            {
               if (compInfo != null)
               {
                  IComponent component = compInfo.Component;
                  if (component != null)
                  {
                     component.Dispose();
                     component.Site = null;

                  }
                  var comps = compInfo.Components;
                  foreach (IComponent comp in comps)
                  {
                     if (comp != null && !(comp is IDesignComponent))
                     {
                        mAutomator.ForceSetId(comp, null);
                        comp.Dispose();
                        comp.Site = null;
                     }
                  }
               }
            }
            mLocalFromId.Clear();
            mLocalFromId = null;
         }

         mAutomator = null;
         mCompIndexService = null;
      }
   }
}
