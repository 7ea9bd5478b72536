/*
 * Starts and stops the remote Citrix context for a design component, but only when the runtime has
 * no ContextId of its own. Initialize must be called first, or Start and Stop throw.
 */
using System;
using Torrovio.Core.Contexts;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.Services;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(Torrovio.Citrix.Services.ICitrixController), ServiceType.Transient, SupportedContainers.Application)]
    public class CitrixController : Torrovio.Citrix.Services.ICitrixController
    {
        private readonly IRuntime mRuntime;
        private readonly IContextController mContextController;
        private readonly IContextServerManager mContextServerManager;

        /// <summary>
        /// Set by Initialize, which rejects null. Its UniqueId names the context to start or stop.
        /// </summary>
        private global::RaltaRix.Design.IDesignComponent mCitrix;

        public CitrixController(IRuntime runtime, IContextController contextController, IContextServerManager contextServerManager)
        {
            this.mRuntime = runtime;
            this.mContextController = contextController;
            this.mContextServerManager = contextServerManager;
        }

        #region ICitrixController Members

        public void Initialize(global::RaltaRix.Design.IDesignComponent citrix)
        {
            this.mCitrix = citrix ?? throw new ArgumentNullException(nameof(citrix));
        }

        /// <summary>
        /// When the runtime has no ContextId, the context server is started first, then the remote
        /// context named by the component's UniqueId. When a ContextId is set, nothing happens.
        /// </summary>
        public void Start()
        {
            if (this.mCitrix == null)
            {
                throw new ApplicationException("Not initialized.");
            }

            if (String.IsNullOrEmpty(this.mRuntime.ContextId))
            {
                // Make sure the context server is running
                this.mContextServerManager.StartServer();

                // Start the remote context...
                this.mContextController.Start(this.mCitrix.UniqueId.ToString());
            }
        }

        /// <summary>
        /// Uses the same ContextId check as Start. Only the remote context is stopped; the context
        /// server is left running.
        /// </summary>
        public void Stop()
        {
            if (this.mCitrix == null)
            {
                throw new ApplicationException("Not initialized.");
            }

            if (String.IsNullOrEmpty(this.mRuntime.ContextId))
            {
                // Stop the remote context...
                this.mContextController.Stop(this.mCitrix.UniqueId.ToString());
            }
        }

        #endregion
    }
}
