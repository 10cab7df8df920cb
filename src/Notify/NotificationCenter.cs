using System;
using System.Collections.Generic;

namespace Gartetix.GartetixX.Notify
{
    /// <summary>
    /// Passes named notifications to the observers registered under that name; it may be called
    /// from worker threads.
    /// </summary>
    public static class NotificationCenter
    {
        private static readonly Dictionary<string, Action<Notification>> _observers = new();

        /// <summary>
        /// Registers aObserver to be called with every notification sent under aName.
        /// </summary>
        public static void AddObserver(string aName, Action<Notification> aObserver)
        {
            lock (_observers)
            {
                _observers.TryGetValue(aName, out Action<Notification> l_Observers);
                _observers[aName] = l_Observers + aObserver;
            }
        }

        /// <summary>
        /// Calls every observer registered under aName, on the caller's thread.
        /// </summary>
        public static void SendNotification(string aName, Notification aNotification)
        {
            Action<Notification> l_Observers;
            lock (_observers)
            {
                _observers.TryGetValue(aName, out l_Observers);
            }
            l_Observers?.Invoke(aNotification);
        }
    }
}
