/*
 * Keeps a case-insensitive table of message definitions, keyed by code, that is filled from
 * resources once all runtime projects have loaded. The constructor subscribes to the project
 * manager's AllProjectsLoaded event. The handler reads each project's embedded
 * MessageManifest.resources through ResourceReader, builds a MessageDefinition from each string
 * entry and adds it under that definition's code. Lookups take a reader lock and additions take a
 * writer lock on the shared table. Failures are traced and published rather than rethrown, except
 * for a null code passed to GetMessageDefinition. Dispose removes the event subscription.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using RaltaRix.ApplicationFramework.MessageManifest;
using RaltaRix.Collections;
using RaltaRix.Diagnostics;
using RaltaRix.Runtime;
using RaltaRix.Services;

#endregion

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    public class MessageManifestService : IMessageManifestSerivce, IDisposable
    {
        #region Member Variables

        private const string RESOURCE_FILE_NAME = @"MessageManifest.resources";
        private readonly IRuntimeProjectManager mRuntimeProjectManager;
        /// <summary>
        /// OrdinalIgnoreCase makes codes such as "e100" and "E100" the same key, so the second one
        /// loaded counts as a duplicate.
        /// </summary>
        private readonly Dictionary<string, MessageDefinition> mMessageDefinitionDictionary =
            new Dictionary<string, MessageDefinition>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Lets lookups share the dictionary while additions hold it alone; every acquire waits
        /// with Timeout.Infinite.
        /// </summary>
        private readonly ReaderWriterLock mLock = new ReaderWriterLock();

        #endregion

        #region Constructor

        public MessageManifestService(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mRuntimeProjectManager = serviceProvider.GetService(typeof(IRuntimeProjectManager)) as IRuntimeProjectManager;

            if (mRuntimeProjectManager == null)
            {
                throw new ServiceNotAvailableException(typeof(IRuntimeProjectManager));
            }

            // Until this event fires, the dictionary stays empty and every code reports as
            // missing.
            mRuntimeProjectManager.AllProjectsLoaded += mRuntimeProjectManager_AllProjectsLoaded;
        }

        #endregion

        #region Member Methods

        private void AddMessageDefinition(string code, MessageDefinition messageDefinition)
        {
            mLock.AcquireWriterLock(Timeout.Infinite);

            try
            {
                // Add throws on a code already present, so the first definition loaded for a code
                // stays and later ones are only traced and published.
                mMessageDefinitionDictionary.Add(code, messageDefinition);
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                "MessageManifestService.AddMessageDefinition() - " +
                "A message manifest with Code: " + code + " already exists");
                Diagnostic.PublishException(e);
            }
            finally
            {
                mLock.ReleaseWriterLock();
            }
        }

        private void PopulateMessageDefinitionDictionary(Stream resourceStream)
        {
            if (resourceStream == null)
            {
                Diagnostic.TraceWarning(TraceCategory.APPLICATION_FRAMEWORK,
                    "MessageManifestService.PopulateMessageDefinitionDictionary() - " +
                    "resourceStream is null.");
                return;
            }

            // Each entry's value must be a string holding one definition. A non-string value
            // throws InvalidCastException, which stops this stream partway but keeps the entries
            // already added.
            var resourceReader = new ResourceReader(resourceStream);
            var resoureceEnumerator = resourceReader.GetEnumerator();

            while (resoureceEnumerator.MoveNext())
            {
                var messageDefinition = new MessageDefinition((string)resoureceEnumerator.Value);
                AddMessageDefinition(messageDefinition.Code, messageDefinition);
            }
        }

        #endregion

        private bool CodeExists(string code)
        {
            mLock.AcquireReaderLock(Timeout.Infinite);

            bool exists = false;

            try
            {
                // A null code makes ContainsKey throw ArgumentNullException, which is caught and
                // published, so the method reports false.
                exists = mMessageDefinitionDictionary.ContainsKey(code);
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                    "MessageManifestService.CodeExists() - " +
                    "Failed to look up code.");
                Diagnostic.PublishException(e);
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return exists;
        }

        #region IMessageManifestSerivce Members

        bool IMessageManifestSerivce.CodeExists(string code)
        {
            return CodeExists(code);
        }

        MessageDefinition IMessageManifestSerivce.GetMessageDefinition(string code)
        {
            // Null is rejected before any lock is taken; this is the one failure here that reaches
            // the caller.
            if (code == null)
            {
                throw new ArgumentNullException("code");
            }

            // ReaderWriterLock lets the same thread take the reader lock again, so the nested
            // CodeExists call does not block on it.
            mLock.AcquireReaderLock(Timeout.Infinite);

            MessageDefinition messageDef = null;

            try
            {
                if (!CodeExists(code))
                {
                    Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                    "MessageManifestService.GetMessageDefinition() - " +
                    "The parameter Code doesn't exit");
                    // This exception is caught just below, so a missing code ends with null
                    // returned rather than an exception.
                    throw new ApplicationException("Code: " + code + " doesn't exist");
                }

                messageDef = mMessageDefinitionDictionary[code];
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                    "MessageManifestService.GetMessageDefinition() - " +
                    "Failed to retrieve the MessageDefinition.");
                Diagnostic.PublishException(e);
            }
            finally
            {
                mLock.ReleaseReaderLock();
            }

            return messageDef;
        }

        #endregion

        #region Events

        private void mRuntimeProjectManager_AllProjectsLoaded(object sender, EventArgs e)
        {
            // Every loaded project is read each time the event fires, so a repeated firing finds
            // its codes already present and keeps the first copies. A project without a manifest
            // resource manager or owner assembly is traced and skipped.
            foreach (IRuntimeProject runtimeProject in mRuntimeProjectManager.GetLoadedProjects())
            {
                IProjectResourceManager resourceManager =
                    runtimeProject.GetResourceManager(ResourceType.MessageManifest);

                if (resourceManager == null)
                {
                    Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                        "MessageManifestService.mRuntimeProjectManager_ProjectLoaded() - " +
                        "Resource manager for ResourceType.MessageManifest is null.");
                    continue;
                }

                Assembly ownerAssembly = resourceManager.GetOwnerAssembly();

                if (ownerAssembly == null)
                {
                    Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                        "MessageManifestService.mRuntimeProjectManager_ProjectLoaded() - " +
                        "Owner assembly for resource manager is null.");
                    continue;
                }

                try
                {
                    // A missing resource gives a null stream, which
                    // PopulateMessageDefinitionDictionary logs as a warning and ignores.
                    Stream resourceStream = ownerAssembly.GetManifestResourceStream(RESOURCE_FILE_NAME);

                    PopulateMessageDefinitionDictionary(resourceStream);
                }
                catch (Exception exception)
                {
                    Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                        "MessageManifestService.mRuntimeProjectManager_AllProjectsLoaded() - " +
                        "Failed to get the ResourceStream.");
                    Diagnostic.PublishException(exception);
                }
            }
        }

        #endregion

        #region Dispose Support

        /// <summary>
        /// Performs application-defined tasks associated with
        /// freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the event subscription is released; the dictionary keeps its contents.
            if (mRuntimeProjectManager != null)
            {
                mRuntimeProjectManager.AllProjectsLoaded -=
                    mRuntimeProjectManager_AllProjectsLoaded;
            }
        }

        #endregion
    }
}
