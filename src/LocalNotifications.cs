/*
 * Schedules Android local notifications for a pending launch arrival and a supply box landing,
 * with optional reminders. ReScheduleAll cancels every notification, rebuilds the set from
 * SaveGame and then saves. Each scheduled id is appended to SaveGame.AndroidNotifications as a
 * comma-separated string, which CancelAllNotifications later splits to cancel the ids one by one.
 * Reminders are chained, each passing the previous notification's id as its cancel id.
 */
using System;
using UnityEngine;

public class LocalNotifications : SingletonMonoBehaviour<LocalNotifications> {
    public enum NotificationType {
        Default,
        SupplyBox
    }

    public struct NotificationConfig {
        public DateTime Time;
        public string Title;
        public string Message;
        public NotificationType Type;
    }

    public void ReScheduleAll() {
        CancelAllNotifications();

        if (SaveGame.Instance.WaitingArrival) {
            LocalNotifications.Instance.Schedule(new NotificationConfig {
                Time = SaveGame.Instance.LaunchArrivalTime,
                Message = I2.Loc.ScriptLocalization.ArrivalNotificationMessage,
                Title = I2.Loc.ScriptLocalization.ArrivalNotificationTitle
            }, true);
        }

        // Only a future landing is scheduled, and it gets reminders only when no arrival
        // notification already carries them.
        if (SaveGame.Instance.SupplyBoxLandingTime > DateTime.Now) {
            LocalNotifications.Instance.Schedule(new NotificationConfig {
                Time = SaveGame.Instance.SupplyBoxLandingTime,
                Message = I2.Loc.ScriptLocalization.SupplyBoxNotificationMessage,
                Title = I2.Loc.ScriptLocalization.SupplyBoxNotificationTitle,
                Type = NotificationType.SupplyBox
            }, !SaveGame.Instance.WaitingArrival);
        }

        SaveGame.Instance.Save();
    }

    private bool NotificationSound(DateTime dateTime) {
        // The hour window includes the start and excludes the end: with 8 and 22, hours 8 through
        // 21 make sound.
        return dateTime.Hour >= GameVars.NotificationSoundStart && dateTime.Hour < GameVars.NotificationSoundEnd;
    }

    public void Schedule(NotificationConfig config, bool reminders) {
        int previousId = ScheduleNotification(config, config.Time);
        if (reminders) {
            // Reminder times count from now, not from config.Time.
            foreach (TimeSpan reminder in GameVars.Reminders) {
                previousId = ScheduleNotification(config, DateTime.Now + reminder, previousId);
            }
        }
    }

    private int ScheduleNotification(NotificationConfig config, DateTime time, int cancelId = -1) {
        // The cast to long truncates to whole seconds, and a time already past gives a negative
        // delay.
        TimeSpan delta = time - DateTime.Now;

        Prime31.AndroidNotificationConfiguration notificationConfig = new Prime31.AndroidNotificationConfiguration((long)delta.TotalSeconds, "Mars: Mars", config.Message, config.Title);
        if (config.Type == NotificationType.SupplyBox)
            notificationConfig.largeIcon = "ic_onesignal_large_icon_supply";
        else
            notificationConfig.largeIcon = "ic_onesignal_large_icon_default";
        notificationConfig.smallIcon = "ic_stat_onesignal_default";
        // Sound and vibration follow the main notification's time, even for reminders.
        notificationConfig.sound = notificationConfig.vibrate = NotificationSound(config.Time);
        notificationConfig.cancelsNotificationId = cancelId;

        int id = Prime31.EtceteraAndroid.scheduleNotification(notificationConfig);

        SaveGame.Instance.AndroidNotifications = SaveGame.Instance.AndroidNotifications + id + ",";

        return id;
    }

    public void CancelAllNotifications() {
        // The stored string ends with a comma, so "12,13," splits into "12", "13" and an empty
        // entry, which CancelNotification skips because it does not parse.
        string[] notifIds = SaveGame.Instance.AndroidNotifications.Split(',');
        for (int i = 0; i < notifIds.Length; i++) {
            CancelNotification(notifIds[i]);
        }

        // Emptied so ids from this round are not cancelled again later.
        SaveGame.Instance.AndroidNotifications = string.Empty;
        Prime31.EtceteraAndroid.cancelAllNotifications();
    }

    public void CancelNotification(string id) {
        int intId = 0;
        if (int.TryParse(id, out intId)) {
            Prime31.EtceteraAndroid.cancelNotification(intId);
        }
    }
}
