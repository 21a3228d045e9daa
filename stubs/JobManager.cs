// Stand-in for the DTM framework's job manager (ZenbeFen.JobManager): queued jobs run one after
// the other, in the order queued, each through its own executor.
using System;
using System.Collections.Generic;

namespace ZenbeFen.JobManager
{
  public delegate bool delAsyncJobExecute(clsAsyncJob Job, bool bSynchronous);

  public class clsAsyncJob
  {
    private readonly delAsyncJobExecute _Executor;

    public clsAsyncJob(int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor)
    {
      _Executor = Executor;
    }

    internal bool Execute()
    {
      return _Executor(this, false);
    }
  }

  public class clsInvokeManager
  {
    private readonly Queue<clsAsyncJob> _Jobs = new Queue<clsAsyncJob>();
    private bool _Running;

    // A job queued while another runs waits for it, so jobs never overtake each other.
    public void QueueJob(clsAsyncJob Job)
    {
      _Jobs.Enqueue(Job);
      if (_Running)
        return;
      _Running = true;
      try
      {
        while (_Jobs.Count > 0)
        {
          _Jobs.Dequeue().Execute();
        }
      }
      finally
      {
        _Running = false;
      }
    }
  }
}
