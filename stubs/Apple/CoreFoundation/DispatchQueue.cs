// Stand-in for CoreFoundation's DispatchQueue (a serial GCD queue): blocks run one at a time, in
// the order they were queued, on thread-pool threads.
using Foundation;

namespace CoreFoundation;

public class DispatchQueue : NSObject
{
    private readonly object _gate = new();
    private Task _tail = Task.CompletedTask;

    public DispatchQueue(string label)
    {
    }

    public void DispatchAsync(Action action)
    {
        lock (_gate)
        {
            _tail = _tail.ContinueWith(_ => action(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }
    }
}
