// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications): the device's
// notification scheduler. Scheduled notifications are kept in NotificationManager.Scheduled for tests to read.
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.SimpleAndroidNotifications.Enums;

namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationIcon { IconBlack }
}

namespace Assets.SimpleAndroidNotifications
{
    /// <summary>A notification waiting on the device to be shown after Delay.</summary>
    public class ScheduledNotification
    {
        public int Id;
        public TimeSpan Delay;
        public string Title, Message;
    }

    public static class NotificationManager
    {
        /// <summary>Every notification scheduled and not cancelled (this one and UM_NotificationController share it).</summary>
        public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();
        static int lastId;

        static NotificationManager() { Host.Resetting += () => { Scheduled.Clear(); lastId = 0; }; }

        internal static int Schedule(TimeSpan delay, string title, string message)
        {
            Scheduled.Add(new ScheduledNotification { Id = ++lastId, Delay = delay, Title = title, Message = message });
            return lastId;
        }

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon, bool executeMode = false)
        {
            return Schedule(delay, title, message);
        }

        public static void Cancel(int id) { Scheduled.RemoveAll(n => n.Id == id); }
    }
}
