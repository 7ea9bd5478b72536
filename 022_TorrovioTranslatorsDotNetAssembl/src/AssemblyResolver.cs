/*
 * Forwards the current AppDomain's AssemblyResolve event to a handler supplied by the caller.
 * SubscribeToAssemblyResolution stores that handler and hooks OnAssemblyResolution into the event.
 * When the runtime fails to locate an assembly, it calls OnAssemblyResolution, which passes the
 * request to the stored handler.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Torrovio.Translators.DotNet.AssemblyResolver.v40
{
    public class AssemblyResolver
    {
        /// <summary>
        /// Manages the state of the assembly resolution
        /// </summary>
        private ResolveEventHandler mResolveEventHandler;
        
        /// <summary>
        /// This method adds the assembly resolution handler to AppDomain.CurrentDomain.AssemblyResolve
        /// </summary>
        /// <param name="resolveEventHandler">The custom handler to register the OnAssemblyResolution callback with</param>
        public void SubscribeToAssemblyResolution(ResolveEventHandler resolveEventHandler)
        {
            // Once a non-null handler is stored, later calls change nothing, so the first handler
            // stays in effect.
            if (mResolveEventHandler == null)
            {
                this.mResolveEventHandler = resolveEventHandler;
                AppDomain.CurrentDomain.AssemblyResolve += new
                    ResolveEventHandler(OnAssemblyResolution);
            }
        }
        
        /// <summary>
        /// Calls the custom AssemblyResolve handler if the state is set
        /// </summary>
        private Assembly OnAssemblyResolution(System.Object sender, ResolveEventArgs args)
        {
            if (this.mResolveEventHandler != null)
            {
                return mResolveEventHandler(sender, args);
            }

            // Returning null tells the runtime that this callback did not supply the assembly.
            return null;
        }
    }
}
