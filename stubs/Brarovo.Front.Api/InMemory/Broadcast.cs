// Stand-in for the Brarovo Front host API: the notification streams of the in-memory terminal.
using System;
using System.Linq;

namespace Brarovo.Front.Api.InMemory
{
    /// <summary>
    /// A hot stream: subscribers get what is published after they subscribe, on the publishing
    /// thread. A subscriber that throws is logged and does not stop the others.
    /// </summary>
    internal sealed class Broadcast<T> : IObservable<T>
    {
        private readonly object _sync = new object();
        private readonly ILog _log;
        private IObserver<T>[] _observers = new IObserver<T>[0];

        public Broadcast(ILog log)
        {
            _log = log;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException(nameof(observer));
            lock (_sync) _observers = _observers.Concat(new[] { observer }).ToArray();
            return new Unsubscriber(() =>
            {
                lock (_sync) _observers = _observers.Where(o => o != observer).ToArray();
            });
        }

        public void Publish(T value)
        {
            IObserver<T>[] observers;
            lock (_sync) observers = _observers;
            foreach (var observer in observers)
            {
                try
                {
                    observer.OnNext(value);
                }
                catch (Exception e)
                {
                    _log.Error($"A subscriber to {typeof(T).Name} notifications failed", e);
                }
            }
        }
    }

    /// <summary>Runs its action on the first Dispose.</summary>
    internal sealed class Unsubscriber : IDisposable
    {
        private Action _action;

        public Unsubscriber(Action action)
        {
            _action = action;
        }

        public void Dispose() => System.Threading.Interlocked.Exchange(ref _action, null)?.Invoke();
    }
}
