/*
 * Lets one thread wait for a DI container that another thread registers later, keyed by context
 * id. Each id gets a manual-reset event that is created on first use by either Add or Get. Because
 * of this, Get can be called before Add and blocks until Add sets the event or the timeout passes.
 * A null or empty id maps to the default context name, so all such ids share one slot. Clear
 * empties both the containers and the events, so later calls start again with unsignaled events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Runtime.Models;
using Torrovio.Citrix;

namespace Torrovio.Studio.Runtime.Services;

[Service(typeof(IRuntimeContainerDictionary), ServiceType.Singleton)]
public class RuntimeContainerDictionary : IRuntimeContainerDictionary
{
	private const int DEFAULT_WAIT_TIMEOUT = 60000;
	/// <summary>
	/// A plain dictionary guarded by locking on itself, whereas the containers use a concurrent
	/// dictionary.
	/// </summary>
	private readonly Dictionary<string, ISyncEvent> mSyncEvents = new();
	private readonly ConcurrentDictionary<string, IDIContainer> mContainers = new();
	private int mWaitTimeout = DEFAULT_WAIT_TIMEOUT;
	private readonly ISyncEventFactory mSyncEventFactory;
	private readonly IConfigurationService mConfigurationService;
	private readonly ILogger mLogger;
	/// <summary>
	/// Set once the timeout has been read, so the configuration is loaded only on the first Get.
	/// </summary>
	private bool mTimeoutLoaded;

	public RuntimeContainerDictionary(ISyncEventFactory syncEventFactory, IConfigurationService configurationService, ILogger logger)
	{
		mSyncEventFactory = syncEventFactory;
		mConfigurationService = configurationService;
		mLogger = logger;
	}

	public void Add(IDIContainer container, string contextId)
	{
		if (container == null)
		{
			throw new ArgumentNullException(nameof(container));
		}

		contextId = GetContextId(contextId);

		// Add to the container, but if it already exists, it's an error.
		if (mContainers.TryAdd(contextId, container))
		{
			// Set the event
			ISyncEvent syncEvent = GetSyncEvent(contextId);
			// The event stays set, so every later Get for this id returns at once.
			syncEvent.Set();
		}
		else
		{
			throw new ApplicationException($"Container for ContextId: '{contextId}' has already been added.");
		}
	}

	public IDIContainer Get(string contextId)
	{
		contextId = GetContextId(contextId);

		// Find the value of the time out.
		int timeout = GetTimeoutValue();
		ISyncEvent syncEvent = GetSyncEvent(contextId);

		if (!syncEvent.Wait(timeout))
		{
			throw new TimeoutException($"Timed out waiting for runtime container to be added for context id: {contextId}.");

		}

		if (!mContainers.TryGetValue(contextId, out IDIContainer? container))
		{
			throw new ApplicationException($"Did not find container for ContextId: '{contextId}'.");
		}

		return container;
	}

	public void Clear()
	{
		mContainers.Clear();

		lock (mSyncEvents)
		{
			mSyncEvents.Clear();
		}
	}

	private string GetContextId(string? contextId)
	{
		if (string.IsNullOrEmpty(contextId))
		{
			contextId = CitrixConsts.DEFAULT_CONTEXT_NAME;
		}

		return contextId;
	}

	private ISyncEvent GetSyncEvent(string contextId)
	{
		lock (mSyncEvents)
		{
			if (!mSyncEvents.TryGetValue(contextId, out ISyncEvent? syncEvent))
			{
				syncEvent = mSyncEventFactory.CreateManualResetEvent(false);
				mSyncEvents.Add(contextId, syncEvent);
			}

			return syncEvent;
		}
	}

	/// <summary>
	/// Uses the configured StartTimeout when the section loads, otherwise 60000 with a warning.
	/// Either value is cached for the lifetime of this singleton.
	/// </summary>
	private int GetTimeoutValue()
	{
		if (!mTimeoutLoaded)
		{
			if (mConfigurationService.Load(RuntimeConfigSectionModel.RUNTIME_SECTION_NAME, out RuntimeConfigSectionModel? session))
			{
				// Session wait timeout uses the start timeout value as a starting point.
				mWaitTimeout = session!.StartTimeout;
			}
			else
			{
				mWaitTimeout = DEFAULT_WAIT_TIMEOUT;
				mLogger.LogWarning<RuntimeContainerDictionary>(StudioLoggerConsts.RUNTIME, $"Could not load {RuntimeConfigSectionModel.RUNTIME_SECTION_NAME} configuration. Defaulting timeout to: {mWaitTimeout}");
			}

			mTimeoutLoaded = true;
		}

		return mWaitTimeout;
	}
}
