using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Messages to the player from the game's server: notifications wait in the drawer until opened,
/// and opening one shows it in a popup.
/// </summary>
public static class DraranorMessages
{
	public class Notification
	{
		public string title;
		public string message;
	}

	public delegate void PopupHandler(string title, string message, Action<int> onResult, params string[] options);

	public static event Action<Notification> notificationAdded;
	public static event Action notificationRemoved;
	public static event PopupHandler showPopup;

	static List<Notification> notifications = new List<Notification>();

	public static int GetNotificationsCount()
	{
		return notifications.Count;
	}

	public static Notification[] GetNotifications()
	{
		return notifications.ToArray();
	}

	public static void AddNotification(Notification note)
	{
		notifications.Add(note);
		if (notificationAdded != null)
			notificationAdded(note);
	}

	/// <summary>
	/// Shows the notification's popup; it leaves the drawer once read.
	/// </summary>
	public static void OpenNotification(Notification note)
	{
		if (showPopup != null)
			showPopup(note.title, note.message, result => { }, Translation.Get("popup.okay"));

		notifications.Remove(note);
		if (notificationRemoved != null)
			notificationRemoved();
	}

	/// <summary>
	/// "FF7900" gives orange; no leading '#'.
	/// </summary>
	public static Color GetColorFromHex(string hex)
	{
		int rgb = int.Parse(hex, NumberStyles.HexNumber);
		return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
	}
}
