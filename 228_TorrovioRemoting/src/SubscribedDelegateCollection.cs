using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Torrovio.Remoting.InvokeStructs;

namespace Torrovio.Remoting
{
    /// <summary>
    /// The delegates that the proxies of this process subscribed to the events of remote objects, by object URI and
    /// event name. A raised event that arrives through IPC is handed to them.
    /// </summary>
    public class SubscribedDelegateCollection
    {
        public enum SubscriptionStatus
        {
            STATUS_NOT_SET,
            EVENT_SUBSCRIBED,
            EVENT_NOT_SUBSCRIBED,
            UNKNOWN_URI
        }

        private readonly Dictionary<IpcUri, Dictionary<string, Delegate>> mSubscriptions = new Dictionary<IpcUri, Dictionary<string, Delegate>>();
        private readonly object mSyncRoot = new object();

        public SubscriptionStatus IsEventSubscribed(IpcUri uri, string eventName)
        {
            lock (mSyncRoot)
            {
                Dictionary<string, Delegate> events;
                if (!mSubscriptions.TryGetValue(uri, out events))
                {
                    return SubscriptionStatus.UNKNOWN_URI;
                }
                return events.ContainsKey(eventName) ? SubscriptionStatus.EVENT_SUBSCRIBED : SubscriptionStatus.EVENT_NOT_SUBSCRIBED;
            }
        }

        /// <summary>
        /// Adds a handler; returns how many handlers the event has now.
        /// </summary>
        public int AddEventSubscription(IpcUri uri, string eventName, Delegate handler)
        {
            lock (mSyncRoot)
            {
                Dictionary<string, Delegate> events;
                if (!mSubscriptions.TryGetValue(uri, out events))
                {
                    events = new Dictionary<string, Delegate>();
                    mSubscriptions[uri] = events;
                }
                Delegate current;
                events.TryGetValue(eventName, out current);
                Delegate combined = Delegate.Combine(current, handler);
                events[eventName] = combined;
                return combined.GetInvocationList().Length;
            }
        }

        /// <summary>
        /// Removes a handler; returns how many handlers the event still has.
        /// </summary>
        public int RemoveEventSubscription(IpcUri uri, string eventName, Delegate handler)
        {
            lock (mSyncRoot)
            {
                Dictionary<string, Delegate> events;
                Delegate current;
                if (!mSubscriptions.TryGetValue(uri, out events) || !events.TryGetValue(eventName, out current))
                {
                    return 0;
                }
                Delegate remaining = Delegate.Remove(current, handler);
                if (remaining == null)
                {
                    events.Remove(eventName);
                    if (events.Count == 0)
                    {
                        mSubscriptions.Remove(uri);
                    }
                    return 0;
                }
                events[eventName] = remaining;
                return remaining.GetInvocationList().Length;
            }
        }

        public Type GetDelegateReturnType(IpcUri uri, string eventName)
        {
            Delegate handler = GetDelegate(uri, eventName);
            return handler == null ? typeof(void) : handler.Method.ReturnType;
        }

        /// <summary>
        /// Brings the arguments of a raised event to the parameter types of the subscribed delegate.
        /// </summary>
        public object[] ConvertInArgs(IpcUri uri, string eventName, object[] inArgs)
        {
            Delegate handler = GetDelegate(uri, eventName);
            if (handler == null || inArgs == null)
            {
                return inArgs;
            }

            ParameterInfo[] parameters = handler.Method.GetParameters();
            object[] converted = new object[inArgs.Length];
            for (int i = 0; i < inArgs.Length; i++)
            {
                converted[i] = i < parameters.Length ? ConvertArg(inArgs[i], parameters[i].ParameterType) : inArgs[i];
            }
            return converted;
        }

        /// <summary>
        /// Calls the delegates subscribed to the event. Returns what the delegate returned, or the exception it raised.
        /// </summary>
        public object Invoke(IpcUri uri, string eventName, object[] inArgs, ConvertArgsType convertArgsType)
        {
            Delegate handler = GetDelegate(uri, eventName);
            if (handler == null)
            {
                return new ApplicationException(string.Format("Event {0} is not subscribed for object with URI {1}", eventName, uri));
            }

            object[] args = convertArgsType == ConvertArgsType.None ? inArgs : ConvertInArgs(uri, eventName, inArgs);
            try
            {
                return handler.DynamicInvoke(args);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private Delegate GetDelegate(IpcUri uri, string eventName)
        {
            lock (mSyncRoot)
            {
                Dictionary<string, Delegate> events;
                Delegate handler;
                if (mSubscriptions.TryGetValue(uri, out events) && events.TryGetValue(eventName, out handler))
                {
                    return handler;
                }
                return null;
            }
        }

        private static object ConvertArg(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is JToken token)
            {
                return token.ToObject(type);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
