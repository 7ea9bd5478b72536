/*
 * Keeps an in-memory index of recordable applications keyed by their ComponentIdentity and
 * announces each change through the ApplicationAdded and ApplicationRemoved events. Callers add an
 * application, look it up by id with TryGetApplication, and remove it by id. Each event is raised
 * synchronously and only after the dictionary has changed, so handlers already see the new state.
 * The Service attribute registers it as the IApplicationIndexService in both the Recorder and
 * Studio containers.
 */
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Services;
using Torrovio.Studio.UI.Services;
using Torrovio.Studio.Services;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RaltaRix.Design;

namespace Torrovio.Recording.Services
{
    [Service(typeof(IApplicationIndexService), ServiceType.Available, SupportedContainers.Recorder | SupportedContainers.Studio)]
    public class ApplicationIndexService : IApplicationIndexService, IDisposable
    {
        #region Private Members

        private readonly Dictionary<ComponentIdentity, IRecordableApplication> mApplicationDictionary = new Dictionary<ComponentIdentity, IRecordableApplication>();

        #endregion Private Members

        #region Events

        /// <inheritdoc />
        public event EventHandler<ApplicationEventArgs> ApplicationAdded;

        /// <inheritdoc />
        public event EventHandler<ApplicationIdEventArgs> ApplicationRemoved;

        #endregion Events

        #region Public Methods

        // ---------------------------------------------------------------------
        /// <inheritdoc />
        public void AddApplication(IRecordableApplication application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // Dictionary.Add throws ArgumentException when an application with the same id is
            // already indexed, so the existing entry is kept and no ApplicationAdded event is
            // raised.
            mApplicationDictionary.Add(application.Id, application);
            ApplicationAdded?.Invoke(this, new ApplicationEventArgs(application));
        }

        // ---------------------------------------------------------------------
        /// <inheritdoc />
        public bool RemoveApplication(ComponentIdentity applicationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(applicationId))
            {
                throw new ArgumentNullException("applicationId");
            }

            // An id that is not indexed returns false without raising ApplicationRemoved.
            if (mApplicationDictionary.Remove(applicationId))
            {
                ApplicationRemoved?.Invoke(this, new ApplicationIdEventArgs(applicationId));
                return true;
            }

            return false;
        }

        // ---------------------------------------------------------------------
        /// <inheritdoc />
        public bool TryGetApplication(ComponentIdentity applicationId, out IRecordableApplication application)
        {
            if (ComponentIdentity.IsNullOrEmpty(applicationId))
            {
                throw new ArgumentNullException("applicationId");
            }

            // When the id is not found, false is returned and application is left at its default
            // of null.
            return mApplicationDictionary.TryGetValue(applicationId, out application);
        }

        #endregion Public Methods

        #region IDisposable Implementation

        public void Dispose()
        {
            // Clearing here raises no ApplicationRemoved events for the entries it drops.
            mApplicationDictionary.Clear();
        }

        #endregion IDisposable Implementation
    }
}
