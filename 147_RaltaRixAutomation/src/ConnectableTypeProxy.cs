/*
 * Represents a block that wraps a TypeProxy and exposes its Instance property as the only input.
 * Setting RequiresExecution to false keeps it out of the normal run. When DoWork is called anyway,
 * it fixes up and connects links, pulls the input values and pushes any new Instance into the
 * proxy. It then stores the pulled values per clone context or per session. ProxiedTypeName
 * prefers the live proxy's type name outside build mode and otherwise falls back to the stored
 * name; ProxiedType resolves that name through ITypeResolutionService and caches it.
 * CreateDataFittings uses the resolved type to choose the icon for the single image fitting.
 */
#region Using Directives
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Utils;
using RaltaRix.Reflection;
using RaltaRix.Design;

using RaltaRix.Utils.Extensions;
using Torrovio.Exceptions;
#endregion

namespace RaltaRix.Automation
{
	/// <summary>
	/// Implementation for <see cref="IConnectableTypeProxy"/> methods.
	/// </summary>
    [Serializable]
    public class ConnectableTypeProxy : ConnectableWorker, IConnectableTypeProxy
    {
        public ConnectableTypeProxy()
        {
            //we don't want type proxies to be called,
            //they don't really do anything.
            RequiresExecution = false;
        }

		/// <summary>
		/// Fully qualified name for the object being proxied.
		/// </summary>
		/// <remarks>We needed to introduce this in order
		/// to avoid loading pre-request modules of the
		/// proxied type during design time.</remarks>
		public string ProxiedTypeName
		{
			get
			{
                // Without a service provider neither the build-mode check nor the instance can be
                // reached, so an empty name is returned instead of throwing.
                if (ServiceProvider == null)
                {
                    return "";
                }
                if (ComponentSite.InBuildMode(this))
                {
					//don't assume the the instance value
					//is correct in Build Mode, as we may be
					//in the middle of switching the proxied Type
                       return mProxiedTypeName;
                    	
                }
                //get the instance or the default
				object instance = GetInstance(null);

				//if we are proxying the type...
				TypeProxy proxyInstance = instance as TypeProxy;
				if( proxyInstance != null && proxyInstance.ProxiedType != null)
				{
					//go ahead and use the proxied type's name
					return proxyInstance.ProxiedType.FullName;
				}

                return mProxiedTypeName;
               
			}
            set
            {
                mProxiedTypeName = value;

            }
			
		}
		private string mProxiedTypeName;
		private Type mProxyType;

		/// <summary>
		/// Info describing the class
		/// we are TypeProxy for.
		/// </summary>
		public PropertyInfo InstancePropertyInfo
		{
			get 
			{
				// Looks up Instance on whatever GetInstance(null) returns; CreateDataFittings adds
				// no fitting when this is null.
				return Reflector.GetProperty("Instance", GetInstance(null)); 
			}
		}

        /// <summary>
        /// Get the display name.
        /// </summary>
        /// <value></value>
        public override string DisplayName
        {
            get { return "Proxy"; }
        }

        public override bool IsTypeProxy
        {
            get 
            { 
                return true; 
            }
        }

        public override void DoWork(object sender, ExecutionEventArgs executionArgs)
        {
            FireInvoking(executionArgs);

            //Ensure the link or links are fully restored.
            Fixup(ServiceProvider);

            //Connect runtime links if any.
            ConnectRuntimeLinks(this);

            //Pull data from other blocks, e.g. values set directly to the property grid,
            //runtime links , including other end of linked variables.
            //linked session variables will get new data
            //from underlying stores. all other values will have been pushed in to the
            //data structure.
            //pull data
            Hashtable inputValueHash = PullData(this, executionArgs);

            //execute
            if( inputValueHash.ContainsKey("Instance"))
            {
                // Only an explicit Instance input replaces the proxied object; without one the
                // proxy keeps its current instance.
                object newInstance = inputValueHash["Instance"];
                TypeProxy proxy = (TypeProxy) GetBaseInstance(this, executionArgs);

                proxy.SetInstance(newInstance);

            }

           
            //save data in hashtable.
            object key;
            // A cloned block stores its values under the key for its clone context, so each
            // context gets its own entry; otherwise the session id is the key.
            if (mHasContext)
            {
                key = executionArgs.KeyContainer.GetKeyForContextId(CloneContextId);

            }
            else
            {
                key = executionArgs.SessionId;
            }
            mValuesFromKey[key] = inputValueHash;

            // Invoked and Complete fire only after the pulled values have been stored.
            FireInvoked(executionArgs);
            FireComplete(executionArgs);

        }

        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            //nothing needed for type proxy (nothing additional...)
            
        }

        protected override void CreateDataFittings()
        {
           
            Image image;
            // With no name the generic Component icon is used; a type that does not resolve gives
            // a null image, and the check below replaces it with the same icon.
            if(ProxiedTypeName == null)
            {
                image = (Image)ImageHelper.GetSmallImageFromAttribute(typeof(System.ComponentModel.Component));
            }
            else
            {
                Type proxiedType = ProxiedType();
                image = proxiedType == null ? null : (Image)ImageHelper.GetSmallImageFromAttribute(proxiedType);

            }

            //be sure we have an image...
            if (image == null)
            {
                image = (Image)ImageHelper.GetSmallImageFromAttribute(typeof(System.ComponentModel.Component));
            }

            if (InstancePropertyInfo != null && ProxiedType() != null)
                {
                    ImageFitting saveValueFitting = new ImageFitting(InstanceUniqueId, InstancePropertyInfo, image, Site);
                    BodyFittings.Add(saveValueFitting);
                }
            
        }

        private Type ProxiedType()
        {
            // The first type resolved is reused on every later call.
            if (mProxyType != null)
            {
                return mProxyType;
            }

            ITypeResolutionService trs =  ServiceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            if(trs == null)
            {
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
            }

            mProxyType = trs.GetType(ProxiedTypeName);
            return mProxyType;
        }

        public override void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs)
        {
            // Instance is the only accepted input; any other name throws.
            if(inputName != "Instance")
            {
                throw new BaseApplicationException("'" + inputName + "' is not a valid input for a TypeProxy");
            }
            SafeInvokeHelper.SetPropertyValue(GetInstance(executionArgs), InstancePropertyInfo, value);
            //also cache the same value as the op as there are no side-effects.
            //for example set edits don't do anything.
            CacheOutputValues(new Hashtable {{inputName, value}});
        }

        public override void PrimeInstanceInfo(ComponentIdentity instanceUniqueId, MemberInfo[] memberInfos, Type instanceType, string subProperty)
        {
            base.PrimeInstanceInfo(instanceUniqueId, memberInfos, instanceType, subProperty);

            // Checked after the base call has set InstanceType, so priming with any type other
            // than exactly TypeProxy fails.
            if (InstanceType != typeof(TypeProxy))
            {
                throw new InvalidCastException("InstanceType is not of expected Type: TypeProxy.");
            }
        }
    }
}
