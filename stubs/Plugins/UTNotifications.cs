// Stand-in for the UTNotifications asset's Manager (local notifications): keeps the scheduled
// notifications by id instead of handing them to the device.
using System.Collections.Generic;

namespace UTNotifications;

public class ScheduledNotification
{
    public int triggerInSeconds;
    public string text;
}

public class Manager
{
    public static Manager Instance { get; } = new Manager();

    // Test-facing: the notifications waiting to fire, by id.
    public readonly Dictionary<int, ScheduledNotification> Scheduled = new Dictionary<int, ScheduledNotification>();

    public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
    {
        Scheduled[id] = new ScheduledNotification { triggerInSeconds = triggerInSeconds, text = text };
    }

    public void CancelNotification(int id) => Scheduled.Remove(id);
}
