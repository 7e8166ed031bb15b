using System.Collections.Generic;
using System.Threading;

namespace RalraRa
{
    /// <summary>
    /// Marker events asked for from other threads wait here until Visio is idle; then they are
    /// queued in Visio, and their waiting handle is set when "MarkerEventFinished" reports their
    /// sequence number.
    /// </summary>
    public class ZenmerexMarkerEventQueue
    {
        public static ZenmerexMarkerEventQueue Instance { get; } = new ZenmerexMarkerEventQueue();

        private readonly Queue<KeyValuePair<string, AutoResetEvent>> _queue = new Queue<KeyValuePair<string, AutoResetEvent>>();
        private readonly Dictionary<int, AutoResetEvent> _pending = new Dictionary<int, AutoResetEvent>();
        // Visio may run a marker event before QueueMarkerEvent returns its number.
        private readonly HashSet<int> _finishedEarly = new HashSet<int>();

        private ZenmerexMarkerEventQueue() { }

        public void Enqueue(string contextString, AutoResetEvent done)
        {
            lock (_queue)
            {
                _queue.Enqueue(new KeyValuePair<string, AutoResetEvent>(contextString, done));
            }
        }

        public void ProcessQueue()
        {
            while (true)
            {
                KeyValuePair<string, AutoResetEvent> item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        return;
                    item = _queue.Dequeue();
                }
                int sequenceNum = Globals.Application.QueueMarkerEvent(item.Key);
                lock (_pending)
                {
                    if (_finishedEarly.Remove(sequenceNum))
                        item.Value?.Set();
                    else if (item.Value != null)
                        _pending[sequenceNum] = item.Value;
                }
            }
        }

        public void FireMarkerEventProcessed(int num)
        {
            lock (_pending)
            {
                AutoResetEvent done;
                if (_pending.TryGetValue(num, out done))
                {
                    _pending.Remove(num);
                    done.Set();
                }
                else
                {
                    _finishedEarly.Add(num);
                }
            }
        }
    }
}
