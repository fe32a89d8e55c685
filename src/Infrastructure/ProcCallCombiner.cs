using System;
using System.Threading;

namespace Teldetix
{
    /// <summary>
    /// Calls made within the span collapse into one run of the latest action, the span after the
    /// last call. The run is posted to the synchronization context of the batch's first call, or
    /// made on the timer thread when there is none.
    /// </summary>
    public class ProcCallCombiner
    {
        private readonly object _lock = new object();

        private Timer _timer;

        private Action _pendingAction;

        private SynchronizationContext _context;

        public void ProcExecInMainThreadSafe(Action action, TimeSpan span)
        {
            lock (_lock)
            {
                if (_pendingAction == null)
                {
                    _context = SynchronizationContext.Current;
                }
                _pendingAction = action;
                if (_timer == null)
                {
                    _timer = new Timer(Timer_Elapsed);
                }
                _timer.Change(span, Timeout.InfiniteTimeSpan);
            }
        }

        private void Timer_Elapsed(object state)
        {
            Action action;
            SynchronizationContext context;
            lock (_lock)
            {
                action = _pendingAction;
                context = _context;
                _pendingAction = null;
                _context = null;
            }
            if (action == null)
            {
                return;
            }
            if (context != null)
            {
                context.Post(_ => AddIn.ExecIfPossibleSafeNoMessages(action), null);
            }
            else
            {
                AddIn.ExecIfPossibleSafeNoMessages(action);
            }
        }
    }
}
