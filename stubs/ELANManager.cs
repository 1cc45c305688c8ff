// Stand-in for the ELAN local-notification plugin: holds what is scheduled and the id of the
// notification the app was opened from; nothing is delivered by itself (tests call Receive).
using System.Collections.Generic;

public class ELANNotification
{
	public int Id;
	public string Title;
	public string Message;
	public double DelaySeconds;
}

public static class ELANManager
{
	public static readonly List<ELANNotification> Scheduled = new List<ELANNotification>();
	private static int nextId = 1;
	private static int notifId = -1;

	public static int ScheduleNotification(string title, string message, double delaySeconds)
	{
		ELANNotification n = new ELANNotification { Id = nextId++, Title = title, Message = message, DelaySeconds = delaySeconds };
		Scheduled.Add(n);
		return n.Id;
	}

	public static void CancelNotification(int id)
	{
		Scheduled.RemoveAll(n => n.Id == id);
	}

	/// <summary>Stand-in call: the app is opened from the scheduled notification with this id.</summary>
	public static void Receive(int id)
	{
		Scheduled.RemoveAll(n => n.Id == id);
		notifId = id;
	}

	public static int GetNotifID()
	{
		return notifId;
	}

	public static void ClearNotifID()
	{
		notifId = -1;
	}
}
