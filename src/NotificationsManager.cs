/*
 * Schedules and cancels local notifications by a caller-chosen key, storing the platform id in
 * PlayerPrefs under "LocalNotification_" plus the key.
 */
using UnityEngine;

public static class NotificationsManager  {

	public static  void CreateNotification(string key, string title, string message, int seconds)
	{
		// Cancelling first keeps at most one stored notification per key.
		CancelNotification(key);

		int id = UM_NotificationController.Instance.ScheduleLocalNotification(title, message, seconds);
		PlayerPrefs.SetInt("LocalNotification_"+key, id);
	}
	
	public static void CancelNotification(string key)
	{
		// The default of -1 means no id is stored, so nothing is cancelled.
		var id = PlayerPrefs.GetInt("LocalNotification_"+key, -1);
		if (id >= 0){
			UM_NotificationController.Instance.CancelLocalNotification(id);
			PlayerPrefs.DeleteKey("LocalNotification_"+key);
		}
	}

	public static void CancelAllNotifications(){
		UM_NotificationController.Instance.CancelAllLocalNotifications();
	}

}
