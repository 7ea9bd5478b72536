/*
 * Builds the base of a link between two connectable ports from a RuntimeLink: the constructor
 * captures each end's owner object, member and host, finds the owning Automator through the source
 * host, takes its debugger and interrupt services, and composes readable source and target names.
 * At execution time GetSource and GetTarget turn a design-time owner into the object to act on.
 * They prefer a local on the execution stack with the same unique id and unwrap TypeProxy values.
 * Dispose drops the captured references, so the accessors that go through mAutomator stop working
 * afterwards.
 */
using System;
using RaltaRix.Design;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Links
{
   [Serializable]
   public abstract class BaseLink:IInterruptable
   {
      /// <summary>
      /// Design-time port owners; GetSource and GetTarget may replace them with stack locals or
      /// proxied instances at run time.
      /// </summary>
      protected object mSourcePrototype, mTargetPrototype;
      protected IConnectableHost mSourceHost, mTargetHost;
      protected MemberInfo mSourceMember, mTargetMember;
      protected RuntimeLink mRuntimeLink;
      protected ComponentIdentity mAutomationId;
      protected Automator mAutomator;
      protected Debugging.IAutomationDebugger Debugger{get;}
      protected IInterruptService InterruptService{get;}

      /// <summary>
      /// Both names start empty and are filled in by the constructor, falling back to
      /// "UnnamedSource" or "UnnamedTarget" when an end is neither a ConnectableHost nor a sited
      /// IComponent.
      /// </summary>
      protected string mTargetName=string.Empty, mSourceName=string.Empty;
      public BaseLink(RuntimeLink runtimeLink)
      {
         if(runtimeLink==null)
            throw new ArgumentNullException("runtimeLink");

         mRuntimeLink = runtimeLink;

         mSourcePrototype = mRuntimeLink.SourcePortInfo.MemberOwner;
         mSourceMember = mRuntimeLink.SourcePortInfo.MemberInfo;

         mTargetPrototype = mRuntimeLink.TargetPortInfo.MemberOwner;
         mTargetMember = mRuntimeLink.TargetPortInfo.MemberInfo;

         mSourceHost = mRuntimeLink.SourcePortInfo.ConnectableHost;
         mTargetHost = mRuntimeLink.TargetPortInfo.ConnectableHost;

         // The source host must be an IComponent whose design component is an Automator; otherwise
         // the cast throws, and a null result makes the next line throw NullReferenceException.
         mAutomator = (Automator)HierarchyHelper.GetDesignComponentForInstance((IComponent)mSourceHost);
         mAutomationId = mAutomator.UniqueId;
         // Both services come from the automator's Site, so the automator must already be sited
         // when a link is built.
         Debugger = ((IServiceProvider)((Component)mAutomator).Site).GetService<Debugging.IAutomationDebugger>(false);
         InterruptService = ((IServiceProvider)((Component)mAutomator).Site).GetService<IInterruptService>(false);
         // Source name is [design component name.]InstanceName.suffix; e.g. base design "Form1",
         // instance "button1" and a method host named "Click" give "Form1.button1.Click()".
         if(mSourcePrototype is ConnectableHost)
         {
            ConnectableHost host = (ConnectableHost)mSourcePrototype;
            // Without an InstanceUniqueId on the prototype, the base instance is looked up from
            // the live source host instead of the prototype itself.
            if(host.InstanceUniqueId==null)
            {
               ConnectableHost sourceHost = (ConnectableHost)mSourceHost;
               if(ConnectableHost.GetBaseInstance(sourceHost) != null)
               {
                  IDesignComponent iDC = HierarchyHelper.GetDesignComponentForInstance(ConnectableHost.GetBaseInstance(sourceHost));
                  if(iDC!=null)
                     mSourceName = iDC.Name+".";
               }
            }
            else
            {
               if(ConnectableHost.GetBaseInstance(host) != null)
               {
                  IDesignComponent iDC = HierarchyHelper.GetDesignComponentForInstance(ConnectableHost.GetBaseInstance(host));
                  if(iDC!=null)
                     mSourceName = iDC.Name+".";
               }
            }
            mSourceName += host.InstanceName;   
            if(host is ConnectableConstructor)
            {
               ConnectableConstructor ctor = (ConnectableConstructor)host;
               if(ctor!=null)
                  mSourceName+="."+ctor.DisplayName;
            }
            else if(host is ConnectableMethod)
               mSourceName+="."+host.MemberInfo.Name+"()";            
            else if(host is ConnectableEvent)
               mSourceName+="."+host.MemberInfo.Name;
            else
               mSourceName+="."+host.DisplayName;         
         }
         else if(mSourcePrototype is IComponent && ((IComponent)mSourcePrototype).Site!=null)
         {
            IComponent component = (IComponent)mSourcePrototype;
            IDesignComponent design = HierarchyHelper.GetDesignComponentForInstance(component);
            if(design!=null)
               mSourceName = design.Name+".";
            mSourceName+= component.Site.Name;
         }
         else
            mSourceName = "UnnamedSource";
         // Target naming mirrors the source without the InstanceUniqueId branch and without an
         // event case, so event targets use DisplayName; the early returns keep "UnnamedTarget"
         // from overwriting a built name.
         if(mTargetPrototype is ConnectableHost)
         {
            ConnectableHost host = (ConnectableHost)mTargetPrototype;
            if(ConnectableHost.GetBaseInstance(host) != null)
            {
               IDesignComponent iDC = HierarchyHelper.GetDesignComponentForInstance(ConnectableHost.GetBaseInstance(host));
               if(iDC!=null)
                  mTargetName = iDC.Name+".";
            }
            mTargetName += host.InstanceName;   
            if(host is ConnectableConstructor)
            {
               ConnectableConstructor ctor = (ConnectableConstructor)host;
               if(ctor!=null)
                  mTargetName+="."+ctor.DisplayName;
               return;
            }
            if(host is ConnectableMethod)
            {
               mTargetName+="."+host.MemberInfo.Name+"()";            
               return;
            }
            mTargetName+="."+host.DisplayName;            
            return;
         }
         else if(mTargetPrototype is IComponent && ((IComponent)mTargetPrototype).Site!=null)
         {
            IComponent component = (IComponent)mTargetPrototype;
            IDesignComponent design = HierarchyHelper.GetDesignComponentForInstance(component);
            if(design!=null)
               mTargetName = design.Name+".";
            mTargetName+= component.Site.Name;
            return;
         }
         mTargetName = "UnnamedTarget";
      }

      #region IInterruptable Members
      /// <summary>
      /// Only stored here; nothing in this class reads it.
      /// </summary>
      public bool IsInterrupted{get;set;}

      #endregion

      #region IDesignedComponent Members

      public ComponentIdentity DesignComponentId
      {
         // Read live from mAutomator, unlike AutomationId, which keeps the UniqueId captured at
         // construction; after Dispose this and ServiceProvider throw because mAutomator is null.
         get {return mAutomator.Id;}
      }

      #endregion

      #region IServiceProvider Members
      public IServiceProvider ServiceProvider
      {
         get{return ((Component)mAutomator).Site;}
      }
	

      #endregion

      #region IDisposable Members
      private bool mDisposed = false;
      public bool IsDisposed
      {
         get{return mDisposed;}
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      /// <summary>
      /// mDisposed is set even when disposing is false. Debugger, InterruptService, the names and
      /// mAutomationId are not cleared, so SourceName, TargetName and AutomationId stay readable
      /// after Dispose.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {		
         if(!mDisposed)
         {
            if(disposing)
            {
               mSourcePrototype = null;
               mTargetPrototype = null;
               mSourceHost = null;
               mTargetHost = null;
               mSourceMember = null;
               mTargetMember = null;
               mRuntimeLink = null;
               mAutomator = null;
            }       
         }
         mDisposed = true;         
      }
      #endregion

      public ComponentIdentity AutomationId
      {
         get{return mAutomationId;}
      }

      public IConnectableHost SourceHost
      {
         get{return mSourceHost;}
      }

      public IConnectableHost TargetHost
      {
         get{return mTargetHost;}
      }

      /// <summary>
      /// Returns ComponentIdentity.Empty once Dispose has nulled the host, instead of throwing.
      /// </summary>
      public ComponentIdentity TargetHostId
      {
         get{return (mTargetHost == null ? ComponentIdentity.Empty : ExtendedProperty.GetUniqueId((IComponent)mTargetHost));}
      }

      public ComponentIdentity SourceHostId
      {
         get{return (mSourceHost == null ? ComponentIdentity.Empty : ExtendedProperty.GetUniqueId((IComponent)mSourceHost));}
      }

      public MemberInfo SourceMember
      {
         get{return mSourceMember;}
      }

      public MemberInfo TargetMember
      {
         get{return mTargetMember;}
      }

      public RuntimeLink RuntimeLink
      {
         get{return mRuntimeLink;}
      }

      public string SourceName
      {
         get{return mSourceName;}
      }

      public string TargetName
      {
         get{return mTargetName;}
      }

      /// <summary>
      /// Non-component owners are returned unchanged. For a component, its unique id picks a stack
      /// local if one exists. For example, a component whose id is on executionArgs.LocalStack
      /// yields that local instead of the prototype. executionArgs must be non-null on this path.
      /// </summary>
      public object GetSource(ExecutionEventArgs executionArgs)
      {
         if(!(mSourcePrototype is IComponent))
            return mSourcePrototype;

         object oTypeOrInstance;
         ComponentIdentity id = ExtendedProperty.GetUniqueId((IComponent)mSourcePrototype);           
         if(executionArgs.LocalStack.ExistsOnStack(id))
            oTypeOrInstance = (executionArgs.LocalStack.GetLocal(id));
         else
            oTypeOrInstance = mSourcePrototype;
         
         // A TypeProxy, whether on the stack or as the prototype, is replaced by the instance its
         // GetInstance returns.
         if(oTypeOrInstance is RaltaRix.Design.TypeProxy)
            return (((RaltaRix.Design.TypeProxy)oTypeOrInstance).GetInstance());

         return oTypeOrInstance;
      }

      /// <summary>
      /// Same resolution as GetSource, applied to the target owner.
      /// </summary>
      public object GetTarget(ExecutionEventArgs executionArgs)
      {
         if(!(mTargetPrototype is IComponent))
            return mTargetPrototype;

         object oTypeOrInstance;
         ComponentIdentity id = ExtendedProperty.GetUniqueId((IComponent)mTargetPrototype);           
         if(executionArgs.LocalStack.ExistsOnStack(id))
            oTypeOrInstance = (executionArgs.LocalStack.GetLocal(id));
         else
            oTypeOrInstance = mTargetPrototype;

         if(oTypeOrInstance is RaltaRix.Design.TypeProxy)
            return (((RaltaRix.Design.TypeProxy)oTypeOrInstance).GetInstance());

         return oTypeOrInstance;         
      }
   }
}
