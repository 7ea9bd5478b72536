/*
 * Creates, starts, stops and disposes one runtime per first-level child package, each inside its
 * own DI container built for the parent runtime. Calls go in the order LoadRuntimes,
 * StartRuntimes, StopRuntimes, Dispose. A null runtime list means not loaded, and GetRuntimes,
 * StartRuntimes and StopRuntimes throw in that state. The list is guarded by a single lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Utils.Extensions;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IChildRuntimeManager), ServiceType.Replaceable, SupportedContainers.RobotPackage)]
public class ChildRuntimeManager(IChildPackageProvider childPackageProvider, IRuntimeContainerFactory containerFactory, IDIProvider diProvider) : IChildRuntimeManager, IDisposable
{
	private readonly IChildPackageProvider mChildPackageProvider = childPackageProvider;

	private readonly IRuntimeContainerFactory mContainerFactory = containerFactory;

	private readonly IDIProvider mDIProvider = diProvider;

	private readonly object mLock = new object();

	private List<IRuntime> mRuntimes;

	/// <summary>
	/// Set by StartRuntimes and never cleared; StopRuntimes requires it.
	/// </summary>
	private bool mStarted;

	[ExcludeFromCodeCoverage]
	public void Initialize(IChildPackageProvider childPackageProvider)
	{
	}

	public IEnumerable<IRuntime> GetRuntimes()
	{
		VerifyLoaded();
		lock (mLock)
		{
			// Returns a copy, so callers can enumerate it while the list changes under the lock.
			return mRuntimes.ToArray();
		}
	}

	public void LoadRuntimes(IRuntime parentRuntime)
	{
		if (parentRuntime == null)
		{
			throw new ArgumentNullException("parentRuntime");
		}
		lock (mLock)
		{
			// Containers are built only on the first call; later calls reuse them but still call
			// LoadChild on every runtime again.
			if (mRuntimes == null)
			{
				mRuntimes = new List<IRuntime>();
				foreach (IRuntimePackage childPackage in mChildPackageProvider.GetChildPackages())
				{
					IDIContainer container = mContainerFactory.CreateContainer(childPackage, mDIProvider, parentRuntime);
					IRuntime instance = container.GetInstance<IRuntime>();
					mRuntimes.Add(instance);
				}
			}
			mRuntimes.ForEach(delegate(IRuntime r)
			{
				r.LoadChild(parentRuntime);
			});
		}
	}

	public void StartRuntimes(RuntimeStartArguments runtimeStartArgs)
	{
		if (runtimeStartArgs == null)
		{
			throw new ArgumentNullException("runtimeStartArgs");
		}
		VerifyLoaded();
		lock (mLock)
		{
			mStarted = true;
			mRuntimes.ForEach(delegate(IRuntime r)
			{
				r.StartChild(runtimeStartArgs);
			});
		}
	}

	public void StopRuntimes(bool forceStop = false)
	{
		VerifyLoaded();
		// With no child runtimes, stopping returns quietly even if StartRuntimes was never called.
		if (mRuntimes.Count == 0)
		{
			return;
		}
		if (!mStarted)
		{
			throw new ApplicationException("Runtimes not started.");
		}
		lock (mLock)
		{
			mRuntimes.ForEach(delegate(IRuntime r)
			{
				r.Stop(forceStop);
			});
		}
	}

	public void Dispose()
	{
		lock (mLock)
		{
			if (mRuntimes != null)
			{
				// Each runtime's own container is disposed and the list is then dropped, so later
				// calls report the runtimes as not loaded.
				mRuntimes.ForEach(delegate(IRuntime r)
				{
					((IDisposable)r.GetService<IDIContainer>(throwOnError: true)).Dispose();
				});
			}
			mRuntimes = null;
		}
	}

	private void VerifyLoaded()
	{
		if (mRuntimes == null)
		{
			throw new ApplicationException("Runtimes not loaded.");
		}
	}
}
