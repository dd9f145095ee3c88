using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace briredor.Tools
{
    public class QueueAppendable
    {
        private ManualResetEvent mre = new ManualResetEvent(false);
        private BlockingCollection<Action> _Queue = new BlockingCollection<Action>();
        public int CurrentlyQueuedTasks => this._Queue.Count;
        public QueueAppendable()
        {
            // A single long-running consumer runs actions one at a time, in Append order.
            Task.Factory.StartNew(() => {
                while (true)
                {
                    try
                    {
                        if (_Queue.IsCompleted)
                        {
                            mre.Set();
                            break;
                        }
                        _Queue.Take()();
                    }
                    catch(InvalidOperationException e) when (_Queue.IsCompleted)
                    {
                        // Take throws this once adding is completed and the queue is empty, so the
                        // loop ends and Wait is released. The same exception from an action is
                        // handled below.
                        ErrorHelper.ErrorPutting(e, e.TargetSite?.Name, GlobalErrorType.warning, true);
                        mre.Set();
                        break;
                    }
                    catch (Exception e)
                    {
                        // Other failures are logged and the next action still runs.
                        ErrorHelper.ErrorPutting(e, e.TargetSite?.Name, GlobalErrorType.warning, true);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void Append( Action action)
        {
            try
            {
                // Adding after Dispose throws, so the exception is swallowed and the action is
                // dropped.
                _Queue?.Add(action);
            }
            catch { }//Just queueing, we don't care if it's not success.
        }

        public void Dispose()
        {
            _Queue?.CompleteAdding();
        }

        public bool Wait(int ms)
        {
            return mre.WaitOne(ms);
        }
    }
}
