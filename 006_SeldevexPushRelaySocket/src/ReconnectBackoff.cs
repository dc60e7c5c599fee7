using System;

namespace Seldevex.PushRelay.Socket
{
	/// <summary>
	/// The relay socket's reconnect schedule: quick first steps, then doubling up to a ceiling.
	/// </summary>
	public static class ReconnectBackoff
	{
		/// <param name="quickDelays">
		/// Delays for the first attempts, one per failed attempt from the start; five seconds
		/// when none are given.
		/// </param>
		/// <param name="ceiling">Cap on the computed backoff itself, on top of the caller's jitter.</param>
		/// <param name="failedAttempts">Attempts that have already failed; 0 for the first.</param>
		public static TimeSpan Delay(TimeSpan[] quickDelays, TimeSpan ceiling, int failedAttempts)
		{
			// A null or empty schedule falls back to a single five-second step.
			var immediate = quickDelays is { Length: > 0 } ? quickDelays : [ TimeSpan.FromSeconds(5) ];
			if (failedAttempts < immediate.Length) return immediate[failedAttempts];

			// Keep doubling from the last quick step, capped at the ceiling. The exponent is
			// bounded first so a long outage cannot overflow the shift.
			var fallback = immediate[^1];
			// The first attempt past the quick steps doubles once. With the coordinator's
			// schedule, attempt 5 gives 2 min << 1 = 4 min, attempt 6 gives 8 min, and attempt 7
			// gives 16 min, which is capped at 15.
			var doublings = Math.Min(failedAttempts - immediate.Length + 1, 16);
			var delay = TimeSpan.FromTicks(Math.Min(ceiling.Ticks, fallback.Ticks << doublings));
			// This only applies when the ceiling is below the last quick step; the quick step then
			// wins over the ceiling.
			return delay < fallback ? fallback : delay;
		}

		/// <summary>
		/// Scatters a retry around its nominal time, because a relay restart or a network
		/// blip hits every installation at the same instant. Never below 100 ms, never above
		/// 1.5x, and always from a thread-safe random source.
		/// </summary>
		public static TimeSpan Jitter(TimeSpan delay)
		{
			// The factor is in [0.5, 1.5), so 10 s becomes somewhere between 5 s and 15 s. The 100
			// ms floor also covers a zero or negative delay.
			var millis = delay.TotalMilliseconds * (0.5 + Random.Shared.NextDouble());
			return TimeSpan.FromMilliseconds(Math.Max(100, millis));
		}
	}
}
