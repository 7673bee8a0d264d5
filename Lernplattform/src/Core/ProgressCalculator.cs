/*
 * Maps local progress from 0 to 100 onto the slice from start to start + range of an overall
 * scale. It passes the result, with the last non-blank message, to updateCallback. Sub-calculators
 * share the callback and nest their slices inside this one. AddProgressOverTime advances progress
 * in 100 ms steps until Report cancels it.
 */
namespace Lernplattform.Core;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public class ProgressCalculator
{
    private readonly Action<double, string> updateCallback;
    private readonly double range;
    private double currentProgress;
    private CancellationTokenSource cancellationTokenSource;
    private string message;
    private readonly double start;

    public ProgressCalculator(Action<double, string> updateCallback, double start = 0, double range = 100)
    {
        this.updateCallback = updateCallback;
        this.start = start;
        this.range = range;
        this.message = string.Empty;
        currentProgress = 0;
        cancellationTokenSource = new CancellationTokenSource();
    }

    /// <summary>
    /// Both arguments are percentages of this calculator's slice. For example, with start 0 and
    /// range 100, CreateSubProgress(20, 50) gives start 20 and range 50, and Report(50) on it sends
    /// 20 + 0.5 * 50 = 45.
    /// </summary>
    public ProgressCalculator CreateSubProgress(double subStartPercent, double subRangePercent)
    {
        var newStart = start + subStartPercent / 100 * range;
        var newRange = subRangePercent / 100 * range;
        return new ProgressCalculator(updateCallback, newStart, newRange);
    }

    public void Report(double progress, string message = null)
    {
        // Stops any running AddProgressOverTime so it cannot overwrite this explicit value.
        cancellationTokenSource?.Cancel();
        currentProgress = progress;
        var singleProgress = start + (progress / 100) * range;
        if (!string.IsNullOrWhiteSpace(message))
        {
            this.message = message;
        }

        updateCallback.Invoke(singleProgress, this.message);
    }

    /// <summary>
    /// targetProgress is an amount added to currentProgress, spread over durationSeconds * 10 steps
    /// of 100 ms each. For example, starting from 10 with target 30 over 2 seconds gives 20 steps
    /// of 1.5, ending at 40. Cancelling through Report ends the loop or the pending delay, and the
    /// delay's TaskCanceledException is caught.
    /// </summary>
    public async Task AddProgressOverTime(double targetProgress, double durationSeconds)
    {
        cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = cancellationTokenSource.Token;
        var initialProgress = currentProgress;
        var progressPerInterval = targetProgress / (durationSeconds * 10); // 10 intervals per second

        try
        {
            for (var i = 0; i < durationSeconds * 10; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                initialProgress += progressPerInterval;
                // Updates directly instead of calling Report, which would cancel this method's own
                // token.
                currentProgress = initialProgress;
                updateCallback.Invoke(start + (initialProgress / 100) * range, message);
                await Task.Delay(100, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {

        }
    }
}
