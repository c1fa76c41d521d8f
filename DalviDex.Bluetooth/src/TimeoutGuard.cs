/*
 * Measures a fixed timeout from the moment of construction with a stopwatch; callers poll whether
 * it has passed or how much is left.
 */
using System;
using System.Diagnostics;

namespace DalviDex.Bluetooth
{
  /// <summary>
  /// A deadline that starts when the guard is created.
  /// </summary>
  public class TimeoutGuard
  {
    private readonly TimeSpan timeout;
    private readonly Stopwatch stopwatch = Stopwatch.StartNew();

    public TimeoutGuard(TimeSpan timeout)
    {
      this.timeout = timeout;
    }

    public bool HasTimedout() => stopwatch.Elapsed >= timeout;

    public TimeSpan RemainingUntilTimeout()
    {
      var remaining = timeout - stopwatch.Elapsed;
      // Clamped so a passed deadline gives zero rather than a negative span; for example, a 5 s
      // timeout checked after 7 s gives zero.
      return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }
  }
}
