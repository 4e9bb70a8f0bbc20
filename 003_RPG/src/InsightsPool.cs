using System;
using System.Collections.Concurrent;

/// <summary>
/// Errors the game survived (missing textures, sounds, …), queued from any thread until the
/// diagnostics drain them. Only the newest Capacity messages are kept.
/// </summary>
public static class InsightsPool
{
	public const int Capacity = 64;
	static ConcurrentQueue<InsightsMessage> messages = new ConcurrentQueue<InsightsMessage>();

	public static InsightsMessage AddMessage(Exception e)
	{
		var message = new InsightsMessage { Exception = e };
		messages.Enqueue(message);
		InsightsMessage dropped;
		while (messages.Count > Capacity && messages.TryDequeue(out dropped)) { }
		return message;
	}

	/// <summary>
	/// The oldest queued message, removed from the pool; null when it is empty.
	/// </summary>
	public static InsightsMessage GetMessage()
	{
		InsightsMessage message;
		return messages.TryDequeue(out message) ? message : null;
	}
}
