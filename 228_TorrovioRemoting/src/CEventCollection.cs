/*
 * Keeps a registry of event-sink proxies that all callers share, keyed first by IpcUri and then by
 * event name. Registration, removal and lookup all lock the outer dictionary's SyncRoot, so the
 * two-level map is changed and read under one lock. Every entry point first passes the event name
 * through ConvertEventName, so stored names and queried names go through the same mapping. A
 * lookup with a broker URI searches every broker-URI entry, not only its own key.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Torrovio.IPC;

namespace Torrovio.Remoting
{
    /// <summary>
    /// This class contains collection of all the proxies for event sinks registered to an out-of-proc COMpiled component
    /// </summary>
    public class CEventCollection : IEventCollection
    {
        /// <summary>
        /// Maps each caller URI to that caller's event-name-to-proxy map. The removal methods drop
        /// a URI once its inner map is emptied, so a URI present here normally holds at least one
        /// event.
        /// </summary>
        protected Dictionary<IpcUri, Dictionary<string, Object>> mUriToEventMap;

        private const string DISCOVERED_EVENT_FIRED = "DiscoveredEventFired";
        private const string TEXT_CHANGED = "TextChanged";
        private const string HIDDEN = "Hidden";
        private const string SHOWN = "Shown";

        public CEventCollection()
        {
            mUriToEventMap = new Dictionary<IpcUri, Dictionary<string, Object>>();
        }

        // This method converts the given event name into the broker event name.
        private void ConvertEventName(ref string eventName)
        {
            // A name that matches one of the four constants ends up equal to that constant. Any
            // other name falls through unchanged.
            switch (eventName)
            {
                case DISCOVERED_EVENT_FIRED:
                    eventName = DISCOVERED_EVENT_FIRED;
                    break;
                case TEXT_CHANGED:
                    eventName = TEXT_CHANGED;
                    break;
                case HIDDEN:
                    eventName = HIDDEN;
                    break;
                case SHOWN:
                    eventName = SHOWN;
                    break;
            }
        }

        public void UpdateEventCollection(IpcUri uri, string eventName, Object proxy)
        {
            // Every method takes this same lock, so a lookup that enumerates the keys never runs
            // while another thread adds or removes a URI.
            lock (((ICollection)mUriToEventMap).SyncRoot)
            {
                // ConvertEventName interprets the event name passed by client to the broker event name.
                ConvertEventName(ref eventName);
                if (mUriToEventMap.ContainsKey(uri))
                {
                    Dictionary<string, Object> eventNameToProxyObjMap = mUriToEventMap[uri];
                    // Both branches assign, so a second registration for the same URI and event
                    // replaces the earlier proxy instead of adding another.
                    if (eventNameToProxyObjMap.ContainsKey(eventName))
                    {
                        eventNameToProxyObjMap[eventName] = proxy;
                    }
                    else
                    {
                        eventNameToProxyObjMap[eventName] = proxy;
                    }
                }
                else
                {
                    // This is the first event for the URI, so the inner map is created here and
                    // only then stored in the outer map.
                    Dictionary<string, Object> eventNameToProxyObjMap = new Dictionary<string, object>();
                    eventNameToProxyObjMap[eventName] = proxy;
                    mUriToEventMap[uri] = eventNameToProxyObjMap;
                }
            }
        }

        public void RemoveEventProxy(IpcUri uri, string eventName)
        {
            lock (((ICollection)mUriToEventMap).SyncRoot)
            {
                ConvertEventName(ref eventName);

                // An unknown URI or event is ignored, so removing the same proxy twice does
                // nothing the second time.
                if (mUriToEventMap.ContainsKey(uri))
                {
                    Dictionary<string, Object> eventNameToProxyObjMap = mUriToEventMap[uri];
                    if (eventNameToProxyObjMap.ContainsKey(eventName))
                    {
                        eventNameToProxyObjMap.Remove(eventName);
                        // If there are no more associated events we remove that entry of Dictionary as well.
                        if (eventNameToProxyObjMap.Count == 0)
                        {
                            mUriToEventMap.Remove(uri);
                        }
                    }
                }
            }
        }

        public void RemoveAllProxies(IpcUri uri)
        {
            lock (((ICollection)mUriToEventMap).SyncRoot)
            {
                if (mUriToEventMap.ContainsKey(uri))
                {
                    Dictionary<string, Object> eventNameToProxyObjMap = mUriToEventMap[uri];
                    eventNameToProxyObjMap.Clear();
                    mUriToEventMap.Remove(uri);
                }
            }
        }

        public virtual bool IsEventSubscribed(IpcUri uri, string eventName)
        {
            ConvertEventName(ref eventName);
            // The name is converted again inside GetEventInterface. A proxy stored as null counts
            // as not subscribed, because only a non-null result returns true.
            return GetEventInterface(uri, eventName) != null;
        }

        public Object GetEventInterface(IpcUri uri, string eventName)
        {
            ConvertEventName(ref eventName);

            Object proxy = null;
            lock (((ICollection)mUriToEventMap).SyncRoot)
            {
                // Example: proxies for Shown are stored under broker URIs A and B. A query with
                // any broker URI, even one never registered, returns the proxy of whichever of A
                // or B the key enumeration reaches first.
                if (uri.IsBrokerUri)
                {
                    // For a broker uri, look through all broker uris for the event.
                    foreach (IpcUri key in mUriToEventMap.Keys)
                    {
                        if (key.IsBrokerUri)
                        {
                            Dictionary<string, Object> eventItemsOfInterest = mUriToEventMap[key];
                            if (eventItemsOfInterest.ContainsKey(eventName))
                            {
                                proxy = eventItemsOfInterest[eventName];
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A non-broker URI matches only its own entry. Null is returned when the URI
                    // or the event is missing.
                    if (mUriToEventMap.ContainsKey(uri))
                    {
                        Dictionary<string, Object> eventItemsOfInterest = mUriToEventMap[uri];
                        if (eventItemsOfInterest.ContainsKey(eventName))
                        {
                            proxy = eventItemsOfInterest[eventName];
                        }
                    }
                }
            }

            return proxy;
        }
    }
}
