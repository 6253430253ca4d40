/*
 * Static publish/subscribe hub keyed by message objects. Callbacks are registered per message, and
 * publishing a message runs its callbacks in the order they were registered. The last data object
 * published for each message is cached. A callback registered later is called at once with that
 * cached value, unless it is null. Keys are matched through the message type's Equals and
 * GetHashCode, so separate message instances that compare equal share one subscriber list and one
 * cache entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PSADTPackageWizard
{
    public static class Communicator
    {
        static Dictionary<ICommunicatorMessage, List<Action<object>>> _allSubscriptions = new Dictionary<ICommunicatorMessage, List<Action<object>>>();

        static Dictionary<ICommunicatorMessage, object> _cachedMessages = new Dictionary<ICommunicatorMessage, object>();

        public static void Register(ICommunicatorMessage message, Action<object> actionCallback)
        {
            if (!_allSubscriptions.ContainsKey(message))
            {
                List<Action<object>> newCallBackList = new List<Action<object>>();
                newCallBackList.Add(actionCallback);
                _allSubscriptions.Add(message, newCallBackList);
            }
            else
            {
                // A callback is added only if no listed callback has the same method on the same
                // target, so handlers of different instances that share one method are all kept.
                bool sameMethodExists = _allSubscriptions[message].Any(curCallBack => curCallBack.Method == actionCallback.Method && curCallBack.Target == actionCallback.Target);
                if (!sameMethodExists)
                {
                    _allSubscriptions[message].Add(actionCallback);
                }
            }
            // Replay runs even when an identical callback was already listed and was not added
            // again.
            NotifyCurrentRegistered(message, actionCallback);
        }

        /// <summary>
        /// List.Remove uses delegate equality, so only a callback with the same target and method
        /// is removed. An unknown message or callback leaves everything unchanged.
        /// </summary>
        public static void UnRegister(ICommunicatorMessage message, Action<object> actionCallback)
        {
            if (_allSubscriptions.ContainsKey(message))
            {
                _allSubscriptions[message].Remove(actionCallback);
            }
        }

        public static void NotifyRegistered(ICommunicatorMessage message, object dataObject)
        {
            if (_allSubscriptions.ContainsKey(message))
            {
                foreach (var curCallBack in _allSubscriptions[message])
                {
                    curCallBack(dataObject);
                }
            }
            // The data is cached even when nobody is subscribed. A null value replaces an earlier
            // cached value, and after that new subscribers get no replay.
            AddMessageToCache(message, dataObject);
        }

        static void NotifyCurrentRegistered(ICommunicatorMessage message, Action<object> actionCallback)
        {
            if(_cachedMessages.ContainsKey(message))
            {
                object dataObject = _cachedMessages[message];
                if (dataObject != null)
                {
                    actionCallback(dataObject);
                }
            }
        }

        static void AddMessageToCache(ICommunicatorMessage message, object dataObject)
        {
            if (!_cachedMessages.ContainsKey(message))
            {
                _cachedMessages.Add(message, dataObject);
            }
            else
            {
                _cachedMessages[message] = dataObject;
            }
        }
    }
}
