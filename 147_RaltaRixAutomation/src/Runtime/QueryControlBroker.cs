/*
 * Keeps clones of query controls for each execution session. CloneQueryControl clones through
 * IClonedInstanceBroker and stores the clone under a new Guid string key in that session's map,
 * handing the key back. GetQueryControlClone uses the session and key to find the stored clone and
 * searches its tree for the component with the requested id. A session's clones are dropped when
 * the execution tracker raises SessionCompleted or when RemoveCloneDictionary is called, and every
 * map access takes a lock on the outer dictionary.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Runtime
{
  [Torrovio.RaltaRix.Service(typeof(IQueryControlBroker), Torrovio.RaltaRix.ServiceType.NonPersistent, Torrovio.RaltaRix.SupportedContainers.Automation)]
  public class QueryControlBroker : IQueryControlBroker, IDisposable
  {
    /// <summary>
    /// Session id to (key to cloned root); the inner map is created on the first clone made for a
    /// session.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, System.ComponentModel.IComponent>> mSessionToKeyToQueryClone = new System.Collections.Generic.Dictionary<string, Dictionary<string, System.ComponentModel.IComponent>>();
    private IClonedInstanceBroker mClonedInstanceBroker;
    IExecutionTracker mExecutionTracker;
    public string ExecuteQueryKey { get { return "ExecuteQueryControlKey"; } }

    public QueryControlBroker(IClonedInstanceBroker clonedInstanceBroker, IExecutionTracker executionTracker)
    {
      mClonedInstanceBroker = clonedInstanceBroker;
      mExecutionTracker = executionTracker;
      // Subscribes for the object's lifetime; Dispose removes the handler, since delegates with
      // the same target and method compare equal.
      mExecutionTracker.SessionCompleted += new SessionEventHandler(mExecutionTracker_SessionCompleted);
    }

    public System.ComponentModel.IComponent GetQueryControlClone(string sessionId, string key, ComponentIdentity compId)
    {
      if (string.IsNullOrWhiteSpace(sessionId))
        throw new ArgumentNullException(nameof(sessionId));

      if (string.IsNullOrWhiteSpace(key))
        throw new ArgumentNullException(nameof(key));

      if (ComponentIdentity.IsNullOrEmpty(compId))
        throw new ArgumentNullException(nameof(compId));

      System.ComponentModel.IComponent ret = null;
      System.ComponentModel.IComponent clone = null;
      lock (mSessionToKeyToQueryClone)
      {
        // An unknown session or key leaves clone null, so the method returns null instead of
        // throwing.
        if (mSessionToKeyToQueryClone.ContainsKey(sessionId) && mSessionToKeyToQueryClone[sessionId].ContainsKey(key))
          clone = mSessionToKeyToQueryClone[sessionId][key];
      }

      if (clone != null)
        ret = FindQueryControl(clone, compId);

      return ret;
    }

    public System.ComponentModel.IComponent CloneQueryControl(string sessionId, ComponentIdentity id, out string key)
    {
      if (string.IsNullOrWhiteSpace(sessionId)) 
        throw new ArgumentNullException(nameof(sessionId));

      if (ComponentIdentity.IsNullOrEmpty(id))
        throw new ArgumentNullException(nameof(id));

      // Cloning happens before the lock is taken, so a slow clone does not block other callers'
      // lookups.
      System.ComponentModel.IComponent clone = mClonedInstanceBroker.CloneInstance(id);
      // The caller must keep this key to pass to GetQueryControlClone later in the same session.
      key = Guid.NewGuid().ToString();

      lock (mSessionToKeyToQueryClone)
      {
        if (mSessionToKeyToQueryClone.ContainsKey(sessionId))
        {
          if (mSessionToKeyToQueryClone[sessionId].ContainsKey(key))
          {
            mSessionToKeyToQueryClone[sessionId][key] = clone;
          }
          else
          {
            mSessionToKeyToQueryClone[sessionId].Add(key, clone);
          }
        }
        else
        {
          Dictionary<string, System.ComponentModel.IComponent> dict = new Dictionary<string, System.ComponentModel.IComponent>();
          dict.Add(key, clone);
          mSessionToKeyToQueryClone.Add(sessionId, dict);
        }
      }

      return clone;
    }

    public void RemoveCloneDictionary(string sessionId)
    {
      if (string.IsNullOrWhiteSpace(sessionId))
        throw new ArgumentNullException(nameof(sessionId));

      lock (mSessionToKeyToQueryClone)
      {
        if (mSessionToKeyToQueryClone.ContainsKey(sessionId))
        {
          mSessionToKeyToQueryClone.Remove(sessionId);
        }
      }
    }

    public void Dispose()
    {
      if (mExecutionTracker != null)
      {
        mExecutionTracker.SessionCompleted -= new SessionEventHandler(mExecutionTracker_SessionCompleted);
      }
      mExecutionTracker = null;
      mClonedInstanceBroker = null;
    }

    //*************************************************************************************************
    //Private Methods
    private System.ComponentModel.IComponent FindQueryControl(System.ComponentModel.IComponent comp, ComponentIdentity compId)
    {
      // Checks the root first, then searches children depth-first, returning the first component
      // whose unique id matches, or null.
      if (comp.GetUniqueId() == compId)
        return comp;

      var children = HierarchyHelper.GetControlList(comp);

      if(children != null)
      {

        foreach (object child in children)
        {
          System.ComponentModel.IComponent ch = child as System.ComponentModel.IComponent;

          System.ComponentModel.IComponent ret = FindQueryControl(ch, compId);
          if (ret != null)
            return ret;
        }
      }
      
      return null;
    }

    //*************************************************************************************************
    //Events

    private void mExecutionTracker_SessionCompleted(object sender, SessionEventArgs args)
    {
      // The session id is converted with ToString, so callers of the other methods must have used
      // the same string form of the id for their entries to be removed.
      RemoveCloneDictionary(args.SessionId.ToString());
    }
  }
}
