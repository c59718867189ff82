using System.Collections.Generic;
using System.Threading;
using System;

/// <summary>
/// Runs queued actions one at a time, in order, on one lowest-priority background thread. Jobs run
/// off Unity's main thread.
/// </summary>
public class Jobs : SingletonMonoBehaviour<Jobs> {

  private Thread runnerThread;

  private Queue<Action> jobQueue = new Queue<Action>();

  protected override void Start() {
    runnerThread = new Thread(new ThreadStart(run));
    runnerThread.Priority = ThreadPriority.Lowest;
    runnerThread.Start();
  }

  private void run() {
    while (true) {
      Action job = null;
      lock (jobQueue) {
        if (jobQueue.Count > 0) {
          job = jobQueue.Dequeue();
        } else {
          // Wait releases the lock until AddJob pulses; the loop then checks the queue again.
          Monitor.Wait(jobQueue);
        }
      }
      if (job != null) {
        // Runs outside the lock so AddJob is not blocked by a long job.
        job();
      }
    }
  }

  public void AddJob(Action job) {
    lock (jobQueue) {
      jobQueue.Enqueue(job);
      Monitor.PulseAll(jobQueue);
    }
  }

  private void Update() {
  }
}
