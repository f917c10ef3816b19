// Plain stand-in for the Everyplay screen recorder (a global class, as the game names it), written
// from how the game's scripts call it. Records nothing: it keeps whether it is recording and the
// metadata set, and prints when its views open.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

public static class Everyplay
{
	public delegate void RecordingHandler();
	public delegate void ReadyHandler(bool enabled);

	// Metadata in the order first set, so the sharing line is stable.
	internal static readonly List<string> s_metadataOrder = new List<string>();
	internal static readonly Dictionary<string, object> s_metadata = new Dictionary<string, object>();
	internal static bool s_recording;

	public static event RecordingHandler RecordingStarted;
	public static event RecordingHandler RecordingStopped;
	public static event ReadyHandler ReadyForRecording;

	public static bool IsRecordingSupported()
	{
		return true;
	}

	/// <summary>
	/// Ready at once: raises ReadyForRecording(true).
	/// </summary>
	public static void Initialize()
	{
		UnityEngine.Host.Report("Everyplay: initialised");
		ReadyForRecording?.Invoke(true);
	}

	public static bool IsRecording()
	{
		return s_recording;
	}

	public static void StartRecording()
	{
		if (s_recording)
		{
			return;
		}
		s_recording = true;
		UnityEngine.Host.Report("Everyplay: recording started");
		RecordingStarted?.Invoke();
	}

	public static void StopRecording()
	{
		if (!s_recording)
		{
			return;
		}
		s_recording = false;
		UnityEngine.Host.Report("Everyplay: recording stopped");
		RecordingStopped?.Invoke();
	}

	public static void SetMetadata(string key, object value)
	{
		if (!s_metadata.ContainsKey(key))
		{
			s_metadataOrder.Add(key);
		}
		s_metadata[key] = value;
	}

	public static void Show()
	{
		UnityEngine.Host.Report("Everyplay: opened");
	}

	public static void ShowSharingModal()
	{
		StringBuilder line = new StringBuilder("Everyplay: sharing opened");
		foreach (string key in s_metadataOrder)
		{
			line.Append(' ').Append(key).Append('=').Append(Convert.ToString(s_metadata[key], CultureInfo.InvariantCulture));
		}
		UnityEngine.Host.Report(line.ToString());
	}

	internal static void Reset()
	{
		s_recording = false;
		s_metadata.Clear();
		s_metadataOrder.Clear();
		RecordingStarted = null;
		RecordingStopped = null;
		ReadyForRecording = null;
	}
}

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>
		/// The metadata the game set on Everyplay, by key (a live, read-only view).
		/// </summary>
		public static IReadOnlyDictionary<string, object> RecordingMetadata { get; } =
			new ReadOnlyDictionary<string, object>(Everyplay.s_metadata);

		/// <summary>
		/// Whether Everyplay is recording.
		/// </summary>
		public static bool Recording { get { return Everyplay.s_recording; } }
	}
}
