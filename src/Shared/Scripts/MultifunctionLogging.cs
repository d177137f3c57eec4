using System;
using System.Collections.Generic;

/// <summary>
/// Hands each logged message to every function in LogFunctions, for example a logger and an
/// on-screen list.
/// </summary>
public abstract class MultifunctionLogging
{
	public readonly List<Action<string>> LogFunctions = new List<Action<string>>();

	/// <summary>
	/// Goes through a copy, so a function may remove itself or others while it runs.
	/// </summary>
	protected void Log(string message)
	{
		foreach (var logFunction in LogFunctions.ToArray())
		{
			logFunction(message);
		}
	}
}
