// Stand-in for the local-notification controller of a mobile plug-in (UM_NotificationController); it schedules
// on the same device list as NotificationManager.Scheduled.
using System;
using Assets.SimpleAndroidNotifications;

public class UM_NotificationController
{
    static UM_NotificationController instance;
    public static UM_NotificationController Instance { get { return instance ?? (instance = new UM_NotificationController()); } }

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        return NotificationManager.Schedule(TimeSpan.FromSeconds(seconds), title, message);
    }

    public void CancelLocalNotification(int id) { NotificationManager.Cancel(id); }

    public void CancelAllLocalNotifications() { NotificationManager.Scheduled.Clear(); }
}
