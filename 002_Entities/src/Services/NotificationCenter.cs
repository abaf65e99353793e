/*
 * Broadcasts named notifications to listeners held in UnityEvents, one event per name in a
 * hashtable. Default, Event and Flow are three separate instances created lazily with
 * double-checked locking, so listeners on one never hear posts on another. A post gathers the
 * event for its name and the wildcard event under the shared lock, then invokes them outside it. A
 * null or empty name maps to the wildcard key, so observers added without a name hear every post
 * on that instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Services
{
    // Mimics iOS NotificationCenter for Notification Pattern
    // https://developer.apple.com/documentation/foundation/notificationcenter

    public class NotificationCenter
    {
        /// <summary>
        /// This is also the key that a notification with a null or empty name is posted under, so
        /// such a post reaches only wildcard observers.
        /// </summary>
        private const string NotificationNameAll = "*";

        /// <summary>
        /// These are volatile so the unlocked null check in the getters sees an instance that
        /// another thread has fully built.
        /// </summary>
        private static volatile NotificationCenter _defaultNotificationCenter;
        private static volatile NotificationCenter _eventNotifiactionCenter;
        private static volatile NotificationCenter _flowNotifiactionCenter;
        /// <summary>
        /// One lock, shared by all three instances, guards both static creation and every
        /// instance's observer table.
        /// </summary>
        private static readonly object GlobalLock = new object();

        /// <summary>
        /// Maps a notification name to the NotificationEvent holding its listeners; AddObserver
        /// stores nothing else here.
        /// </summary>
        private readonly Hashtable _observers;

        private NotificationCenter()
        {
            _observers = new Hashtable();
        }

        ~NotificationCenter()
        {
            foreach (var obj in _observers.Values)
            {
                if (obj is NotificationEvent notificationEvent)
                {
                    notificationEvent.RemoveAllListeners();
                }
            }
        }

        public static NotificationCenter Flow
        {
            get
            {
                // Fast path without the lock; the second check inside the lock stops two threads
                // from each creating an instance.
                if (_flowNotifiactionCenter != null)
                {
                    return _flowNotifiactionCenter;
                }
                lock (GlobalLock)
                {
                    if (_flowNotifiactionCenter == null)
                    {
                        _flowNotifiactionCenter = new NotificationCenter();
                    }
                }
                return _flowNotifiactionCenter;
            }
        }

        public static NotificationCenter Event
        {
            get
            {
                if (_eventNotifiactionCenter != null)
                {
                    return _eventNotifiactionCenter;
                }
                lock (GlobalLock)
                {
                    if (_eventNotifiactionCenter == null)
                    {
                        _eventNotifiactionCenter = new NotificationCenter();
                    }
                }
                return _eventNotifiactionCenter;
            }
        }

        public static NotificationCenter Default
        {
            get
            {
                if (_defaultNotificationCenter != null)
                {
                    return _defaultNotificationCenter;
                }
                lock (GlobalLock)
                {
                    if (_defaultNotificationCenter == null)
                    {
                        _defaultNotificationCenter = new NotificationCenter();
                    }
                }
                return _defaultNotificationCenter;
            }
        }

        private void PostNotification(Notification notification)
        {
            if (notification == null)
            {
                return;
            }

            var key = KeyFromNotificationName(notification.Name);

            // Events are copied out so the lock is not held while listener code runs.
            var notificationList = new List<NotificationEvent>();

            lock (GlobalLock)
            {
                var observer = (NotificationEvent) _observers[key];
                if (observer != null)
                {
                    notificationList.Add(observer);
                }

                // For a named post the wildcard event runs second, after the name-specific one. A
                // wildcard post is delivered once, not twice.
                if (!key.Equals(NotificationNameAll))
                {
                    observer = (NotificationEvent) _observers[NotificationNameAll];
                    if (observer != null)
                    {
                        notificationList.Add(observer);
                    }
                }
            }

            foreach (var notificationEvent in notificationList)
            {
                notificationEvent.Invoke(notification);
            }
        }

        public void PostNotification(string notificationName)
        {
            PostNotification(new Notification(notificationName, null, null));
        }
        public void PostNotification(string notificationName, object sender)
        {
            PostNotification(new Notification(notificationName, sender, null));
        }
        public void PostNotification(string notificationName, object sender, object userInfo)
        {
            PostNotification(new Notification(notificationName, sender, userInfo));
        }

        /// <summary>
        /// Appends the listener to the event for the name and creates that event on first use. A
        /// null delegate is ignored.
        /// </summary>
        public void AddObserver(UnityAction<Notification> notificationDelegate, string notificationName = null)
        {
            if (notificationDelegate == null)
            {
                return;
            }

            var key = KeyFromNotificationName(notificationName);

            lock (GlobalLock)
            {
                var observer = (NotificationEvent) _observers[key];
                if (observer == null)
                {
                    observer = new NotificationEvent();
                    _observers[key] = observer;
                }
                observer.AddListener(notificationDelegate);
            }
        }

        /// <summary>
        /// Removes the delegate from the event for the given name. With no name, it also removes
        /// the delegate from every named event, so one unnamed call detaches it everywhere.
        /// </summary>
        public void RemoveObserver(UnityAction<Notification> notificationDelegate, string notificationName = null)
        {
            if (notificationDelegate == null)
            {
                return;
            }

            var key = KeyFromNotificationName(notificationName);

            lock (GlobalLock)
            {
                var observer = (NotificationEvent) _observers[key];
                if (observer != null)
                {
                    observer.RemoveListener(notificationDelegate);
                }
            }

            if (!key.Equals(NotificationNameAll))
            {
                return;
            }

            foreach (NotificationEvent notificationEvent in _observers.Values)
            {
                notificationEvent.RemoveListener(notificationDelegate);
            }
        }

        /// <summary>
        /// Clears every listener and then the table. The instance stays usable and its static slot
        /// is kept.
        /// </summary>
        public void RemoveAllObservers()
        {
            foreach (var obj in _observers.Values)
            {
                if (obj is NotificationEvent notificationEvent)
                {
                    notificationEvent.RemoveAllListeners();
                }
            }
            _observers.Clear();
        }

        /// <summary>
        /// Example: null or "" gives "*", while "Save" stays "Save".
        /// </summary>
        private string KeyFromNotificationName(string notificationName)
        {
            return string.IsNullOrEmpty(notificationName) ? NotificationNameAll : notificationName;
        }
    }

    /// <summary>
    /// Immutable payload handed to listeners; Sender and UserInfo may be null.
    /// </summary>
    public class Notification
    {
        public readonly string Name;
        public readonly object Sender;
        public readonly object UserInfo;

        public Notification(string name, object sender)
        {
            Name = name;
            Sender = sender;
            UserInfo = null;
        }

        public Notification(string name, object sender, object userInfo)
        {
            Name = name;
            Sender = sender;
            UserInfo = userInfo;
        }

        public override string ToString()
        {
            // Doubled braces are literal braces in the format string, so the text reads
            // <Notification>{Name:..., Sender:..., UserInfo:...}.
            return string.Format("<Notification>{{Name:{0}, Sender:{1}, UserInfo:{2}}}", Name, Sender, UserInfo);
        }
    }

    /// <summary>
    /// A concrete subclass is needed because UnityEvent&lt;Notification&gt; is abstract and cannot
    /// be created directly.
    /// </summary>
    internal class NotificationEvent : UnityEvent<Notification> { }
}
