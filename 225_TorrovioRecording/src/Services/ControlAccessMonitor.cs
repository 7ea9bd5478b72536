/*
 * Keeps, for each control identifier, the last value seen for that control and when it was seen,
 * so recording can later look up a control's value or find which controls hold a given value.
 * NotifyControlAccessed writes under the write lock, while TryGetData, TryGetDataInfo and
 * FindMatches read under the read lock. ClearControlAccessDictionary empties the store. Dispose
 * empties it, drops the dictionary and releases the lock, after which the lookup methods report no
 * data.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Torrovio.Core.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared;
using ILogger = Torrovio.Shared.ILogger;

namespace Torrovio.Recording.Services
{
  /// <summary>
  /// Implementation for ControlAccessMonitor.
  /// </summary>
  [ServiceAttribute(typeof(IControlAccessMonitor), ServiceType.Message, SupportedContainers.Studio | SupportedContainers.Sandbox)]
  public class ControlAccessMonitor : IControlAccessMonitor, IDisposable
  {
    private readonly ITypeConversionService mTypeConversionService;
    private readonly IEqualityService mEqualityService;
    private readonly ILogger mLogger;
    /// <summary>
    /// SupportsRecursion lets a thread that already holds the lock enter it again.
    /// </summary>
    private ReaderWriterLockSlim mLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="typeConversionService">type conversion service</param>
    /// <param name="equalityService">equality service</param>
    /// <param name="logger">logger</param>
    public ControlAccessMonitor(ITypeConversionService typeConversionService, IEqualityService equalityService, ILogger logger)
    {
      mTypeConversionService = typeConversionService;
      mEqualityService = equalityService;
      mLogger = logger;
    }

    /// <summary>
    /// Dictionary of control identifier as the key with the last known value of that control.
    /// </summary>
    private Dictionary<object, TargetDataInfo> mControlAccessDictionary = new Dictionary<object, TargetDataInfo>();

    /// <summary>
    /// Called to notify the recorder that a control has been accessed
    /// </summary>
    /// <param name="targetInfo"><see cref="TargetInfo"/></param>
    /// <param name="value">Data value for the target</param>
    public void NotifyControlAccessed(TargetInfo targetInfo, object value)
    {
      if (targetInfo == null)
      {
        throw new ArgumentNullException("targetInfo");
      }

      // The write lock covers both the lookup and the insert, so two notifications for a new id
      // cannot both try to add it; a repeated id updates the existing entry in place.
      mLock.EnterWriteLock();

      try
      {
        if (mControlAccessDictionary.TryGetValue(targetInfo.Id, out TargetDataInfo targetDataInfo))
        {
          // An existing entry keeps its original TargetInfo; only the value and the access time
          // change, and the time drives the ordering in FindMatches.
          targetDataInfo.Value = value;
          targetDataInfo.LastTimeAccessed = DateTime.Now;
        }
        else
        {
          targetDataInfo = new TargetDataInfo(targetInfo, value);
          mControlAccessDictionary.Add(targetInfo.Id, targetDataInfo);
        }
      }
      finally
      {
        mLock.ExitWriteLock();
      }
    }

    /// <summary>
    /// Gets the data based on the given target identifier.
    /// </summary>
    /// <param name="targetId">The target identifier.</param>
    /// <param name="value">The select data.</param>
    /// <returns>True if it retrieved target data, false otherwise.</returns>
    public bool TryGetData(object targetId, out object value)
    {
      bool result;

      if (targetId == null)
      {
        throw new ArgumentNullException("targetId");
      }

      value = null;

      // The dictionary is null only after Dispose.
      if (mControlAccessDictionary == null)
        return false;

      // The lock is taken inside TryGetDataInfo; the entry's Value is read after that lock has
      // been released.
      result = TryGetDataInfo(targetId, out TargetDataInfo dataInfo);

      if (result)
        value = dataInfo.Value;

      return result;
    }

    /// <summary>
    /// Use to find matches in the dictionary.
    /// </summary>
    /// <param name="valueType">The value type we are looking for.</param>
    /// <param name="value">The value we are looking for.</param>
    /// <returns>The collection of matches.</returns>
    public IEnumerable<TargetDataInfo> FindMatches(Type valueType, object value)
    {
      List<TargetDataInfo> matches = new List<TargetDataInfo>();

      mLock.EnterReadLock();

      try
      {
        foreach (TargetDataInfo targetDataInfo in mControlAccessDictionary.Values)
        {
          try
          {
            // An entry matches when its stored value type can convert to the requested type and
            // its value compares equal to the one sought.
            if (mTypeConversionService.CanConvert(targetDataInfo.ValueType, valueType) && mEqualityService.CheckEquality(value, targetDataInfo.Value, true))
            {
              matches.Add(targetDataInfo);
            }
          }
          catch (Exception ex)
          {
            // A failure on one entry is logged and that entry is skipped, so the search goes on
            // through the rest.
            mLogger.LogInformation<ControlAccessMonitor>(StudioLoggerConsts.RECORDING, ex, $"Failed to convert {value} into {valueType}");
          }
        }
      }
      finally
      {
        mLock.ExitReadLock();
      }

      // Sorted after the lock is released because only the local list is touched; comparing d2 to
      // d1 puts the most recently accessed entries first.
      matches.Sort((TargetDataInfo d1, TargetDataInfo d2) => { return d2.LastTimeAccessed.CompareTo(d1.LastTimeAccessed); });

      return matches;
    }
    /// <summary>
    /// Gets the data info based on the given target identifier.
    /// </summary>
    /// <param name="targetId">The target identifier.</param>
    /// <param name="dataInfo">The select data info.</param>
    /// <returns>True if it retrieved target data info, false otherwise.</returns>
    #region ILockable Accessed TargetDataInfo

    public bool TryGetDataInfo(object targetId, out TargetDataInfo dataInfo)
    {
      if (targetId == null)
      {
        throw new ArgumentNullException("targetId");
      }

      // After Dispose both the dictionary and the lock are gone, so this returns false without
      // locking.
      if (mControlAccessDictionary == null)
      {
        dataInfo = null;
        return false;
      }

      mLock.EnterReadLock();

      try
      {
        return mControlAccessDictionary.TryGetValue(targetId, out dataInfo);
      }
      finally
      {
        mLock.ExitReadLock();
      }
    }
    #endregion

    public void ClearControlAccessDictionary()
    {
      // A null lock means the monitor has been disposed, so there is nothing to clear.
      if (mLock != null)
      {
        mLock.EnterWriteLock();

        try
        {
          mControlAccessDictionary?.Clear();
        }
        finally
        {
          mLock.ExitWriteLock();
        }
      }
    }

    public void Dispose()
    {
      if (mLock != null)
      {
        // Taking the write lock lets readers already inside finish before the dictionary is
        // dropped; the lock itself is disposed only after it has been released.
        mLock.EnterWriteLock();

        try
        {
          if (mControlAccessDictionary != null)
          {
            mControlAccessDictionary.Clear();
            mControlAccessDictionary = null;
          }
        }
        finally
        {
          mLock.ExitWriteLock();
        }

        mLock.Dispose();
        mLock = null;
      }
    }
  }
}
