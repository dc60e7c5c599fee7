// Stand-in for Foundation's NSNotificationCenter: observers registered by name receive every
// notification posted under that name, until they are removed.
namespace Foundation;

public class NSNotification : NSObject
{
    internal NSNotification(string name, NSObject? obj)
    {
        Name = name;
        Object = obj;
    }

    public string Name { get; }

    public NSObject? Object { get; }
}

public class NSNotificationEventArgs : EventArgs
{
    public NSNotificationEventArgs(NSNotification notification)
    {
        Notification = notification;
    }

    public NSNotification Notification { get; }
}

public class NSNotificationCenter : NSObject
{
    private readonly List<Observer> _observers = [];

    public static NSNotificationCenter DefaultCenter { get; } = new();

    public NSObject AddObserver(NSString aName, Action<NSNotification> notify)
    {
        var observer = new Observer(aName.ToString(), notify);
        lock (_observers)
        {
            _observers.Add(observer);
        }
        return observer;
    }

    public void RemoveObserver(NSObject observer)
    {
        lock (_observers)
        {
            // An object not returned by AddObserver throws InvalidCastException here, where
            // NSNotificationCenter ignores an observer it does not hold.
            _observers.Remove((Observer)observer);
        }
    }

    public void PostNotificationName(string aName, NSObject? anObject)
    {
        Observer[] targets;
        lock (_observers)
        {
            targets = _observers.Where(o => o.Name == aName).ToArray();
        }
        var notification = new NSNotification(aName, anObject);
        foreach (var target in targets)
        {
            target.Notify(notification);
        }
    }

    private sealed class Observer(string name, Action<NSNotification> notify) : NSObject
    {
        public string Name { get; } = name;

        public Action<NSNotification> Notify { get; } = notify;
    }
}
