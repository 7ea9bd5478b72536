/*
 * Gives the autopilot a model of the web adapter's pages and turns element ids back into live
 * targets. GetApplicationModel waits for the top window, then runs a bounded wait for documents to
 * settle and become idle. It then collects documents created since the messaging host connected
 * and turns each one's JSON control hierarchy into a WebPage container. GetTargetById parses an
 * IPC URI and finds the tracked document by broker id. It then gets or creates the element target,
 * which the highlight methods reuse, turning any failure into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Models.ControlTypes;
using Torrovio.Remoting;
using Torrovio.Shared;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal
{
    using HtmlUtilities = RaltaRix.Adapters.Web.WebBase.HtmlUtilities;

	public class UniversalWebAutopilotInfoProvider : WindowsAutopilotInfoProvider
	{
		private UniversalWebAdapter mUniversalWebAdapter;
		private ITechnologyControlTypeConfig mTechnologyControlTypeConfig;

		/// <summary>
		/// The same threshold is passed to GetDocumentsCreatedSince by both the settle wait and the
		/// model build.
		/// </summary>
		private const int DOCUMENTS_SINCE_SECONDS_THRESHOLD = 7;

		/// <summary>
		/// Constructor
		/// </summary>
		public UniversalWebAutopilotInfoProvider(UniversalWebAdapter uwa)
			: base(uwa)
		{
			mUniversalWebAdapter = uwa;
		}

		public override ApplicationModel GetApplicationModel(int lastCompellingEventTimeout,
			int maxIdleTimeout, DateTime? lastAutomationEvent)
		{
			ApplicationModel applicationModel = null;

			// A missing automation time is treated as now, so the compelling-event wait is counted
			// from this call.
			if(!lastAutomationEvent.HasValue) lastAutomationEvent = DateTime.Now;

			// If the top window never appears, null is returned rather than an empty model.
			if (mUniversalWebAdapter.WaitForTopWindow())
			{
				// The outcome of the wait is not checked; the model is built even when the wait
				// timed out.
				AttemptWaitForInteractable(lastAutomationEvent.Value, lastCompellingEventTimeout, maxIdleTimeout);

				var matchingService = HtmlUtilities.GetUniversalHtmlMatchingService(mUniversalWebAdapter);
				IList<VirtualHtmlDocumentTarget> docs = matchingService.GetDocumentsCreatedSince(
					mUniversalWebAdapter.MessagingHostConnectedTime, DOCUMENTS_SINCE_SECONDS_THRESHOLD, false);

				applicationModel = new ApplicationModel
				{
					ApplicationName = mUniversalWebAdapter.Name,
					Technology = "Web"
				};

				var serializerService = mUniversalWebAdapter.Site.GetService<ISerializerService>(true);

				foreach (var doc in docs)
				{
					// The raw JSON is traced before deserializing, so a hierarchy that fails to
					// deserialize can still be inspected in the log.
					string jsonControlHierarchy = doc.GetControlModel(mUniversalWebAdapter.UnmatchOnZeroLocationAndSize);
					Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null,
						$"{nameof(UniversalWebAutopilotInfoProvider)}.{nameof(GetApplicationModel)}: Document control hierarchy JSON: {jsonControlHierarchy}");
					var controlHierarchy = serializerService.Deserialize<List<ControlModel>>(jsonControlHierarchy);

					// Each document becomes one top-level container whose id is its URL and whose
					// children are the deserialized controls.
					var controlModel = new ControlModel()
					{
						ControlId = doc.Url,
						ControlType = "WebPage",
						ChildControls = controlHierarchy
					};

					applicationModel.TopLevelContainers.Add(controlModel);
				}
			}

			return applicationModel;
		}

		public override ITargetBase GetTargetById(string uriString)
		{
			var myClass = $"{nameof(UniversalWebAutopilotInfoProvider)}.{nameof(GetTargetById)}";

			IpcUri uri;
			if(!IpcUri.Parse(uriString, out uri))
			{
				// A bad id throws here; the highlight methods catch this and return false.
				throw new ApplicationException($"{myClass}: Unable to parse ID: " + uriString);
			}

			// The URI's BrokerId selects the tracked document, and the full URI is then passed on
			// to find or create the element target within it.
			VirtualHtmlDocumentTarget doc = mUniversalWebAdapter.GetTrackedDocument(uri.BrokerId);
			if (doc == null)
			{
				throw new ApplicationException(
					$"{myClass}: Unable to find a tracked document for BrokerId: {uri.BrokerId}");
			}

			var htmlElementTarget = doc.GetOrCreateVirtualHtmlElementTarget(uri);
			return htmlElementTarget;
		}

		public override bool TryHighlightElement(string uriString, string highlightJson)
		{
			try
			{
				// The as cast makes a target of any other type return false instead of throwing.
				var target = GetTargetById(uriString) as VirtualHtmlElementTarget;
				if (target == null)
				{
					return false;
				}

				target.Highlight(false, highlightJson);
				return true;
			}
			catch (Exception ex)
			{
				Diagnostic.TraceError(TraceCategory.WEB, mUniversalWebAdapter, null,
					$"{nameof(UniversalWebAutopilotInfoProvider)}.{nameof(TryHighlightElement)}: Failed to highlight element: {ex.Message}");
				return false;
			}
		}

		public override bool TryUnHighlightElement(string uriString)
		{
			try
			{
				var target = GetTargetById(uriString) as VirtualHtmlElementTarget;
				if (target == null)
				{
					return false;
				}

				target.UnHighlight();
				return true;
			}
			catch (Exception ex)
			{
				Diagnostic.TraceError(TraceCategory.WEB, mUniversalWebAdapter, null,
					$"{nameof(UniversalWebAutopilotInfoProvider)}.{nameof(TryUnHighlightElement)}: Failed to unhighlight element: {ex.Message}");
				return false;
			}
		}

		public override ITechnologyControlTypeConfig GetControlTypeConfig()
		{
			// The config is cached after the first successful load. If Load fails, the field stays
			// null and the load is tried again on the next call.
			if (mTechnologyControlTypeConfig == null)
			{
				// Load config file into TechnologyControlTypeConfig
				IConfigurationService configSvc = WindowsAdapter.Site.GetService<IConfigurationService>(true);

				WebTechnologyControlTypeConfig webTechnologyControlTypeConfig;
				mTechnologyControlTypeConfig = configSvc.Load(out webTechnologyControlTypeConfig)
					? webTechnologyControlTypeConfig : null;
			}

			return mTechnologyControlTypeConfig;
		}

		public override Dictionary<string, object> GetCandidateElementMetadata()
		{
			var metadata = new Dictionary<string, object>();
			// These are candidate metadata for the adapter: its top window handle and its start
			// page under the key "URL".
			metadata["WindowHandle"] = mUniversalWebAdapter.TopWindowHandle;
			metadata["URL"] = mUniversalWebAdapter.StartPage;
			return metadata;
		}

		public override string GetControlContainerName(ControlModel controlModel)
		{
			// Reads the "URL" entry from the control model's own metadata.
			return controlModel.GetMetadataValue<string>("URL");
		}

		private void AttemptWaitForInteractable(DateTime lastAutomationEvent, int lastCompellingEventTimeout, int maxIdleTimeout)
		{
			string myClass = nameof(UniversalWebAutopilotInfoProvider) + "." + nameof(AttemptWaitForInteractable);
			Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null,
				$"{myClass}: Waiting for document(s) to become interactable: lastAutomationEvent: {lastAutomationEvent:HH:mm:ss.fff} " +
				$"mLastCompellingEvent: {mUniversalWebAdapter.LastCompellingEvent:HH:mm:ss.fff} lastCompellingEventTimeout: {lastCompellingEventTimeout} ms " +
				$"maxIdleTimeout: {maxIdleTimeout} ms");

			bool allDocumentsInteractable = false;
			try
			{
				// The wait runs on a separate task so the caller can give up after maxIdleTimeout.
				// The task is not cancelled, so it may keep sleeping after the caller has moved
				// on.
				Task waitForAllDocumentsInteractableTask = Task.Run(() =>
				{
					string taskClass = nameof(UniversalWebAutopilotInfoProvider) + "." + "Task_AttemptWaitForInteractable";
					var matchingService = HtmlUtilities.GetUniversalHtmlMatchingService(mUniversalWebAdapter);
					// Takes the later of the automation time and the adapter's last compelling
					// event.
					DateTime mostRecentEvent = (lastAutomationEvent > mUniversalWebAdapter.LastCompellingEvent)
						? lastAutomationEvent : mUniversalWebAdapter.LastCompellingEvent;

					var docReferences =
						matchingService.GetDocumentsCreatedSince(mUniversalWebAdapter.MessagingHostConnectedTime,
							DOCUMENTS_SINCE_SECONDS_THRESHOLD, true);
					int docCount = docReferences.Count;
					if(docCount == 0)
					{
						//	If there are no docs, we don't need to obey the CompellingEventTimeout
						mostRecentEvent = DateTime.Now;
					}

					mostRecentEvent = (lastAutomationEvent > mUniversalWebAdapter.LastCompellingEvent)
						? lastAutomationEvent : mUniversalWebAdapter.LastCompellingEvent;
					// For example, with a 2000 ms timeout and the most recent event 500 ms ago,
					// this gives 1500. An event older than the timeout gives a negative value, and
					// the loop is skipped.
					int millisecondsToWait = (int)((mostRecentEvent.AddMilliseconds(lastCompellingEventTimeout)) - DateTime.Now).TotalMilliseconds;

					while (millisecondsToWait > 0)
					{
						Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null,
							$"{taskClass}: About to sleep: {millisecondsToWait} ms.  Most recent event: {mostRecentEvent:HH:mm:ss.fff}");
						Thread.Sleep(millisecondsToWait);
						// A compelling event that arrived during the sleep pushes the deadline to
						// that event plus the timeout.
						if (mUniversalWebAdapter.LastCompellingEvent > mostRecentEvent)
						{
							millisecondsToWait = (int)((mUniversalWebAdapter.LastCompellingEvent.AddMilliseconds(lastCompellingEventTimeout)) - DateTime.Now).TotalMilliseconds;
							mostRecentEvent = mUniversalWebAdapter.LastCompellingEvent;

							Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null,
								$"{taskClass}: Waiting for {docReferences.Count} document(s) to become interactable: " +
								$"wait additional: {millisecondsToWait} ms.  Last event: {mUniversalWebAdapter.LastCompellingEvent:HH:mm:ss.fff}");
						}
						else
						{
							// Without a newer event, the time left is recomputed from the same
							// event. After a full sleep this is usually zero or less.
							millisecondsToWait = (int)((mostRecentEvent.AddMilliseconds(lastCompellingEventTimeout)) - DateTime.Now).TotalMilliseconds;
						}
						// When the deadline has passed, the document list is queried again before
						// the loop is allowed to end.
						if(millisecondsToWait <= 0)
						{
							//Refresh in case we're waiting on an additional event

							docReferences = matchingService.GetDocumentsCreatedSince(mUniversalWebAdapter.MessagingHostConnectedTime,
								DOCUMENTS_SINCE_SECONDS_THRESHOLD, true);
							int docCountNow = docReferences.Count;
							// If the count changed, for example from 2 to 3, or is zero, a full
							// extra timeout is waited from now. With no documents, the loop
							// therefore keeps waiting until one appears or the caller abandons the
							// task.
							if ((docCountNow == 0) || (docCountNow != docCount))
							{
								mostRecentEvent = DateTime.Now;		//Reset time, because a new document was added
								millisecondsToWait = lastCompellingEventTimeout;
								Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null,
									$"{taskClass}:   Doc count changed from {docCount} to {docCountNow}.  " +
									$"Waiting for document(s) to become interactable: " + 
									$"wait additional: {millisecondsToWait} ms.  {mostRecentEvent:HH:mm:ss.fff}: waiting for " +
									$"doc count to settle"
									);
								
								// The new count becomes the baseline for the next comparison.
								docCount = docCountNow;
							}
						}
					}
					Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null,
						$"{taskClass}: Waiting for {docReferences.Count} document(s) to become interactable");
					docReferences.ForEach(d =>
					{
						// Each document is waited on in turn with -1. The caller's maxIdleTimeout
						// limits how long the caller itself waits for all of this.
						d.AttemptWaitForIdle(-1);
					});
					// This is set only if the whole task finishes, so it stays false after a
					// timeout or a fault.
					allDocumentsInteractable = true;
				});

				// Task.Wait returns false on timeout. If the task faulted, Wait throws an
				// AggregateException, which the catch below traces and publishes.
				bool completed = waitForAllDocumentsInteractableTask.Wait(maxIdleTimeout);
				if (!completed)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null,
						$"{myClass}: Timeout of {maxIdleTimeout} ms exceeded while waiting for document(s) to become interactable.");
				}
			}
			catch (Exception ex)
			{
				Diagnostic.TraceError(TraceCategory.WEB, mUniversalWebAdapter, null,
					$"{myClass}: {ex.GetType()} exception while waiting for document(s) to become interactable.");
				Diagnostic.PublishException(ex);
			}

			// The result is only traced; the method returns nothing.
			Diagnostic.TraceVerbose(TraceCategory.WEB, mUniversalWebAdapter, null, $"{myClass}: returning {allDocumentsInteractable}.");
		}
	}
}
