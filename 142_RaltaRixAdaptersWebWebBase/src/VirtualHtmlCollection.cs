/*
 * Presents a set of HTML elements either as a local list of resolved VirtualObject targets or as a
 * live remote IVirtualHtmlCollection addressed by its ObjectUri; a non-null mLocalObjectList
 * selects local mode throughout. In remote mode each read calls the remote collection and resolves
 * every returned IVirtualHtmlObject to a target through the VirtualBrowserTarget container.
 * SetupInterrogationPropertyCaches asks the remote side for cache values asynchronously, blocks on
 * a wait handle that the reply event sets, and hands one JSON entry to each item by position.
 * Dispose releases the remote reference, and does so only in remote mode.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace RaltaRix.Adapters.Web.WebBase
{
  public class VirtualHtmlCollection : IHtmlCollection, IEnumerable<VirtualObject>, IEnumerator<VirtualObject>, IIndexedCollection, ICollection
  {
    private const string CLASS_NAME = "VirtualHtmlCollection";
    private const string PROPERTY_COLLECTION_JSON_PROPERTY_NAME = "propertyCollection";
    private const string ERROR_MESSAGE_JSON_PROPERTY_NAME = "errorMessage";
    private const string PROPERTY_COLLECTION_TIMEOUT_KEY = "PropertyCollectionTimeout";
    /// <summary>
    /// Bounds in milliseconds for the interrogation wait; a configured value outside them is
    /// clamped into them.
    /// </summary>
    private const int PROPERTY_COLLECTION_MIN_TIMEOUT = 30000;  // 30seconds
    private const int PROPERTY_COLLECTION_MAX_TIMEOUT = 120000; // 2minutes

    /// <summary>
    /// Non-null means local mode: items come from this list and mHtmlCollection stays null.
    /// </summary>
    private List<VirtualObject> mLocalObjectList = null;
    private IVirtualHtmlCollection mHtmlCollection = null;
    private VirtualBrowserTarget mContainer = null;
    private ObjectUri mObjectUri;
    /// <summary>
    /// Set once at construction and used by Length, Count, the enumerators and MoveNext, whereas
    /// AllItems asks the remote side for a fresh length.
    /// </summary>
    private int mCollectionLength;
    /// <summary>
    /// Position for the class's own MoveNext and Current; the enumerators returned by GetEnumerator
    /// keep their own index and leave it untouched.
    /// </summary>
    private int mCursor = -1;
    /// <summary>
    /// Set by PropertyValuesForCacheReceivedHandler when the reply arrives and reset after each
    /// wait; the two strings below carry that reply's content.
    /// </summary>
    private ManualResetEvent mInterrogationPropertiesWaitHandle = new ManualResetEvent(false);
    private string mPropertyCollection = string.Empty;
    private string mPropertyCollectionError = string.Empty;

    public VirtualHtmlCollection(IVirtualHtmlObject[] htmlElements, IVirtualControlContainer virtualControlContainer)
    {
      // Every element must resolve to a VirtualHtmlElementTarget, otherwise CopyArray throws; the
      // container is not kept.
      CopyArray(htmlElements, virtualControlContainer);
    }

    public VirtualHtmlCollection(IVirtualHtmlCollection htmlCollection, VirtualBrowserTarget container, bool copyAndRelease)
    {
      IpcUri collectionUri = RaltaRixIPCProxy.GetUri(htmlCollection);
      mObjectUri = new ObjectUri(collectionUri.ObjectId);

      // copyAndRelease resolves every item now and releases the remote collection, leaving a
      // local-mode collection; otherwise the remote reference is held until Dispose.
      if (copyAndRelease)
      {
        try
        {
          //copy the array and release the reference
          int collectionLength = htmlCollection.GetLength(ref mObjectUri);
          List<IVirtualHtmlObject> htmlElements = new(collectionLength);

          for (int i = 0; i < collectionLength; i++)
          {
            htmlElements.Add(htmlCollection.GetItem(ref mObjectUri, i));
          }

          CopyArray(htmlElements.ToArray(), container);
        }
        finally
        {
          // Runs even when a GetItem call or the target resolution fails, so this mode does not
          // keep the remote reference.
          htmlCollection.Release(ref mObjectUri);
        }
      }
      else
      {
        mHtmlCollection = htmlCollection;
        mContainer = container;
        // The length is read once here; items added or removed remotely later do not change Length
        // or Count.
        mCollectionLength = htmlCollection.GetLength(ref mObjectUri);
      }
    }

    //use when we want a virtual target collection wrapping a local set of targets
    public VirtualHtmlCollection(VirtualObject[] localObjectList)
    {
      mLocalObjectList = new List<VirtualObject>();
      mLocalObjectList.AddRange(localObjectList);
      mCollectionLength = mLocalObjectList.Count;
    }


    #region Properties
    /// <summary>
    /// Returns a new zero-length local-mode instance on every access.
    /// </summary>
    public static VirtualHtmlCollection Empty
    {
      get
      {
        return new VirtualHtmlCollection(new VirtualObject[0]);
      }
    }

    public int Length
    {
      get
      {
        return mCollectionLength;
      }
    }

    public VirtualObject[] AllItems
    {
      get
      {
        List<VirtualObject> htmlElementList = new();

        if (mLocalObjectList != null)
        {
          return mLocalObjectList.ToArray();
        }
        else
        {
          // Fetches in batches of at most ten: for 23 items the loop runs (23+9)/10 = 3 times,
          // asking for 10 items from index 0, 10 from 10 and 3 from 20.
          int htmlCollectionLength = mHtmlCollection.GetLength(ref mObjectUri);

          //Gets 10 items at a time until all items are gotten
          for (int collectionIter = 0; collectionIter < (htmlCollectionLength + 9) / 10; collectionIter++)
          {
            int itemCountRemain = (htmlCollectionLength - (collectionIter * 10));

            if (itemCountRemain > 10)
              itemCountRemain = 10;
            IVirtualHtmlObject[] htmlElements = mHtmlCollection.GetItems(ref mObjectUri, (10 * collectionIter), itemCountRemain);

            for (int i = 0; i < htmlElements.Length; i++)
            {
              // GetTarget maps a null element to a null entry.
              htmlElementList.Add(GetTarget(htmlElements[i]));
            }
          }
          return htmlElementList.ToArray();
        }
      }
    }
    #endregion Properties


    #region Methods

    public VirtualObject GetNamedItem(string name)
    {
      if (mLocalObjectList != null)
      {
        // Named lookup needs the remote collection, which local mode does not have.
        throw new BaseApplicationException("Method not supported when collection represents a local list");
      }

      IVirtualHtmlObject htmlElement = mHtmlCollection.GetNamedItem(ref mObjectUri, name);
      return GetTarget(htmlElement);
    }

    public VirtualObject[] GetItems(int startIndex, int count)
    {
      if (mLocalObjectList != null)
      {
        // GetRange throws ArgumentException or ArgumentOutOfRangeException when the range falls
        // outside the list.
        return mLocalObjectList.GetRange(startIndex, count).ToArray();
      }

      IVirtualHtmlObject[] htmlElements = mHtmlCollection.GetItems(ref mObjectUri, startIndex, count);
      List<VirtualObject> elements = new();

      // A null reply yields an empty array rather than null.
      if (htmlElements != null)
      {
        foreach (IVirtualHtmlObject htmlElement in htmlElements)
        {
          elements.Add(GetTarget(htmlElement));
        }
      }

      return elements.ToArray();
    }

    /// <summary>
    /// Clears all cached HTML interrogation properties for the targets in this collection.
    /// </summary>
    public void ClearInterrogationPropertyCaches()
    {
      // In remote mode this resolves every target through batched remote calls; items of any other
      // type are skipped.
      VirtualObject[] targetArray = AllItems;
      foreach (var targetItem in targetArray)
      {
        if (targetItem is VirtualHtmlElementTarget elementTarget)
        {
          elementTarget.CleanupInterrogationCache();
        }
        else if (targetItem is VirtualHtmlDocumentTarget documentTarget)
        {
          documentTarget.CleanupInterrogationCache();
        }
      }
    }

    /// <summary>
    /// Sets up the HTML interrogation property cache in each Virtual HTML object in this collection.
    /// </summary>
    public void SetupInterrogationPropertyCaches()
    {
      const string methodName = $"{nameof(VirtualHtmlCollection)}.{nameof(SetupInterrogationPropertyCaches)}";
      // Items are resolved before the request and paired with the reply only by position, so the
      // reply must hold exactly one entry per item in the same order; only the count is checked.
      VirtualObject[] allItems = AllItems;

      string jsonPropertyCollection = GetInterrogationProperties();
      if (string.IsNullOrEmpty(jsonPropertyCollection))
      {
        throw new ApplicationException("Property collection is null or empty.");
      }

      // The reply's propertyCollection value is itself a JSON array of strings, one per item.
      string[] properties = JsonConvert.DeserializeObject<string[]>(jsonPropertyCollection);
      int itemCount = allItems.Length;
      int propertyCount = properties.Length;
      if (itemCount != propertyCount)
      {
        throw new ApplicationException($"Expected property count {propertyCount} " +
                                       $"to be equal to item count {itemCount}");
      }

      // Holds the most recent document seen, so each element gets the nearest document before it:
      // for [document, element, element] both elements get that document, while elements before
      // any document get none.
      VirtualHtmlDocumentTarget documentTarget = null;
      for (int index = 0; index < itemCount; index++)
      {
        if (allItems[index] is VirtualHtmlDocumentTarget)
        {
          documentTarget = allItems[index] as VirtualHtmlDocumentTarget;
          documentTarget.DocumentInterrogationProperties = new DocumentInterrogationProperties(properties[index]);
        }
        else if (allItems[index] is VirtualHtmlElementTarget elementTarget)
        {
          elementTarget.ElementInterrogationProperties = new ElementInterrogationProperties(properties[index]);

          // Set the parent element on most previous element target
          if (index > 1 && allItems[index - 1] is VirtualHtmlElementTarget previousElementTarget)
          {
            previousElementTarget.ParentElement = elementTarget;
          }

          // Set the document target to the parent document in the child element target
          if (documentTarget != null)
          {
            elementTarget.Document = documentTarget;
          }
        }
        else
        {
          // A null item also ends up here and is reported with the type name null.
          string type = allItems[index]?.GetType().FullName ?? "null";
          throw new ApplicationException($"Unexpected target type in HTML collection at index {index}. " +
                                         $"Expected {nameof(VirtualHtmlElementTarget)} or " + 
                                         $"{nameof(VirtualHtmlDocumentTarget)}, " +
                                         $"but received {type}.");
        }
      }
    }

    /// <summary>
    /// Remote mode makes one remote call per access and returns null for a null element; local mode
    /// throws on a bad index as List does.
    /// </summary>
    public object this[int i]
    {
      get
      {
        if (mLocalObjectList != null)
        {
          return mLocalObjectList[i];
        }
        else
        {
          IVirtualHtmlObject htmlElement = mHtmlCollection.GetItem(ref mObjectUri, i);

          return GetTarget(htmlElement);
        }
      }
    }

    public void CopyTo(Array array, int index)
    {
      // Check that the argument is valid.
      if (array == null)
      {
        throw new ArgumentNullException("array");
      }

      if (index < 0)
      {
        throw new ArgumentOutOfRangeException("index", index, "Index must be greater than or equal to 0");
      }

      // Count is the cached length, so the check and the copy loop use the same bound even if the
      // remote collection changes meanwhile.
      if (array.Length - index < Count)
      {
        throw new ArgumentException(
            string.Format("Collection cannot fit into array.  Collection size={0}, array size={1}, index={2}",
            Count, array.Length, index), "array");
      }

      // Copy each item in the collection into the array.
      int i = 0;
      while (i < Count)
      {
        array.SetValue(this[i], index);
        i++;
        index++;
      }
    }

    public int Count
    {
      get { return Length; }
    }

    /// <summary>
    /// Reports the collection as unsynchronized; SyncRoot is the collection itself for callers that
    /// lock.
    /// </summary>
    bool ICollection.IsSynchronized
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return false; }
    }

    object ICollection.SyncRoot
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return this; }
    }


    #region IEnumerable<VirtualObject> Members
    /// <summary>
    /// Both enumerators are fresh iterators over this[i] for i below the cached length, so several
    /// can run at once.
    /// </summary>
    IEnumerator<VirtualObject> IEnumerable<VirtualObject>.GetEnumerator()
    {
      return EnumerateItems();
    }
    #endregion

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return EnumerateItems();
    }
    #endregion

    #region IEnumerator Members
    /// <summary>
    /// Advances mCursor even past the end; Current reads whatever index mCursor holds, so it is
    /// valid only after MoveNext returned true and before Reset.
    /// </summary>
    public bool MoveNext()
    {
      mCursor++;

      if (mCursor >= mCollectionLength)
      {
        return false;
      }

      return true;
    }

    public void Reset()
    {
      mCursor = -1;
    }

    public Object Current
    {
      get
      {
        if (mLocalObjectList != null)
        {
          return (mLocalObjectList[mCursor]);
        }
        else
        {
          IVirtualHtmlObject htmlElement = mHtmlCollection.GetItem(ref mObjectUri, mCursor);

          return GetTarget(htmlElement);
        }
      }
    }

    VirtualObject IEnumerator<VirtualObject>.Current
    {
      get
      {
        if (mLocalObjectList != null)
        {
          return (mLocalObjectList[mCursor]);
        }
        else
        {
          IVirtualHtmlObject htmlElement = mHtmlCollection.GetItem(ref mObjectUri, mCursor);

          return GetTarget(htmlElement);
        }
      }
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Releases only a held remote reference; a failed release is published and not propagated.
    /// </summary>
    public void Dispose()
    {
      if ((mLocalObjectList == null) && (mHtmlCollection != null))
      {
        try
        {
          mHtmlCollection.Release(ref mObjectUri);
        }
        catch (Exception e)
        {
          HtmlUtilities.PublishInnerMostExceptionMessage(e);
        }
      }
    }
    #endregion

    #endregion Methods

    #region Helper Methods

    private void CopyArray(IVirtualHtmlObject[] htmlElements, IVirtualControlContainer virtualControlContainer)
    {
      mLocalObjectList = new List<VirtualObject>();

      // The foreach casts each element to IVirtualHtmlElement, so any other IVirtualHtmlObject
      // raises InvalidCastException before the target check.
      foreach (IVirtualHtmlElement virtualHtmlElement in htmlElements)
      {
        if (virtualControlContainer.GetVirtualTargetForVirtualInterface(virtualHtmlElement, false)
            is not VirtualHtmlElementTarget target)
        {
          throw new BaseApplicationException("Invalid VirtualHtmlElementTarget");
        }

        mLocalObjectList.Add(target);
      }

      mCollectionLength = mLocalObjectList.Count;
    }

    private IEnumerator<VirtualObject> EnumerateItems()
    {
      for (int i = 0; i < mCollectionLength; i++)
      {
        yield return (VirtualObject)this[i];
      }
    }

    private string GetInterrogationProperties()
    {
      int timeout = GetPropertyCollectionTimeout();
      // Subscribing before issuing the request ensures that a reply arriving at once is still
      // caught.
      mHtmlCollection.PropertyValuesForCacheReceived += PropertyValuesForCacheReceivedHandler;
      try
      {
        mHtmlCollection.GetPropertyValuesForCachesAsync(ref mObjectUri);
        // A reported error takes precedence over any property text; a missing propertyCollection
        // comes back as null, which the caller rejects.
        if (mInterrogationPropertiesWaitHandle.WaitOne(timeout))
        {
          if (!string.IsNullOrEmpty(mPropertyCollectionError))
          {
            throw new ApplicationException(mPropertyCollectionError);
          }
          else
          {
            return mPropertyCollection;
          }
        }
        else
        {
          throw new ApplicationException(
            $"Timed out waiting {timeout / 1000.0} seconds for property values to be received from the " +
            $"HTML collection.");
        }
      }
      finally
      {
        // Clearing the strings, unsubscribing and resetting the handle after every call, including
        // a failed one, keeps a later call from seeing a stale reply.
        mPropertyCollection = string.Empty;
        mPropertyCollectionError = string.Empty;
        mHtmlCollection.PropertyValuesForCacheReceived -= PropertyValuesForCacheReceivedHandler;
        mInterrogationPropertiesWaitHandle.Reset();
      }
    }

    private int GetPropertyCollectionTimeout()
    {
      const string methodName = $"{CLASS_NAME}.{nameof(GetPropertyCollectionTimeout)}";
      // A missing or non-numeric option gives 30000; 10000 becomes 30000 and 200000 becomes
      // 120000, each with a warning, while 60000 is used as is.
      int propertyCollectionTimeout = PROPERTY_COLLECTION_MIN_TIMEOUT;
      WindowsAdapterBase adapter = (mContainer.Adapter as WindowsAdapterBase);
      if (!int.TryParse(adapter.GetAdvancedConfigOption(PROPERTY_COLLECTION_TIMEOUT_KEY, false),
        out propertyCollectionTimeout))
      {
        // Parsing failed.
        propertyCollectionTimeout = PROPERTY_COLLECTION_MIN_TIMEOUT;
      }
      else if (propertyCollectionTimeout < PROPERTY_COLLECTION_MIN_TIMEOUT ||
               propertyCollectionTimeout > PROPERTY_COLLECTION_MAX_TIMEOUT)
      {
        int clampedTimeout = Math.Min(Math.Max(propertyCollectionTimeout,
          PROPERTY_COLLECTION_MIN_TIMEOUT), PROPERTY_COLLECTION_MAX_TIMEOUT);
        Diagnostic.TraceWarning(TraceCategory.WEB, adapter,
          $"{methodName}: {PROPERTY_COLLECTION_TIMEOUT_KEY} value should " +
          $"be between {PROPERTY_COLLECTION_MIN_TIMEOUT / 1000.0} to " +
          $"{PROPERTY_COLLECTION_MAX_TIMEOUT / 1000.0} seconds.  " +
          $"Using {PROPERTY_COLLECTION_TIMEOUT_KEY} value of " +
          $"{clampedTimeout / 1000.0} seconds.");
        propertyCollectionTimeout = clampedTimeout;
      }
      else
      {
        Diagnostic.TraceInfo(TraceCategory.WEB, adapter,
          $"{methodName}: Using {PROPERTY_COLLECTION_TIMEOUT_KEY} with " +
          $"duration {propertyCollectionTimeout / 1000.0} seconds.");
      }

      return propertyCollectionTimeout;
    }

    /// <summary>
    /// Maps a remote object to its target through the container; null stays null, and a result that
    /// is not a VirtualObject throws.
    /// </summary>
    private VirtualObject GetTarget(IVirtualHtmlObject virtualInterface)
    {
      VirtualObject target = null;

      if (virtualInterface != null)
      {
        var objectTarget = (mContainer.GetVirtualTargetForVirtualInterface(virtualInterface, false));
        if (objectTarget is VirtualObject virtualObject)
        {
          target = virtualObject;
        }
        else
        {
          throw new BaseApplicationException($"Target returned is not {nameof(VirtualObject)}.  " +
                                             $"Type is {objectTarget.GetType()}");
        }
      }

      return target;
    }

    private bool PropertyValuesForCacheReceivedHandler(string args)
    {
      // Either JSON property may be absent, in which case it reads as null; setting the handle
      // releases the wait in GetInterrogationProperties.
      JObject jsonObject = JObject.Parse(args);
      mPropertyCollection = jsonObject[PROPERTY_COLLECTION_JSON_PROPERTY_NAME]?.ToString();
      mPropertyCollectionError = jsonObject[ERROR_MESSAGE_JSON_PROPERTY_NAME]?.ToString();
      mInterrogationPropertiesWaitHandle.Set();
      return true;
    }

    #endregion
  }
}
