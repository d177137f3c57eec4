/*
 * Serializable data shape for a password evaluation reply: a guess estimate, a score, crack-time
 * estimates under four attack rates, and feedback text. The public field names must match the
 * payload keys exactly, since Unity serialization fills fields by name.
 */
using UnityEngine;

[System.Serializable]
public class ApiEvaluatePasswordResponse
{
	public int calc_time;
	public double guesses;
	public double guesses_log10;
	public string password;
	public int score;
	public CrackTimesDisplay crack_times_display;
	/// <summary>
	/// Same four keys as CrackTimesDisplay, but as numeric seconds instead of display text.
	/// </summary>
	public CrackTimesSeconds crack_times_seconds;
	public Feedback feedback;

	[System.Serializable]
	public class CrackTimesDisplay
	{
		public string offline_fast_hashing_1e10_per_second;
		public string offline_slow_hashing_1e4_per_second;
		public string online_no_throttling_10_per_second;
		public string online_throttling_100_per_hour;
	}

	[System.Serializable]
	public class CrackTimesSeconds
	{
		public double offline_fast_hashing_1e10_per_second;
		public double offline_slow_hashing_1e4_per_second;
		public double online_no_throttling_10_per_second;
		public double online_throttling_100_per_hour;
	}

	[System.Serializable]
	public class Feedback
	{
		public string[] suggestions;
		public string warning;
	}
}
