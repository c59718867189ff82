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
    while (runnerThread != null) {
      Action job = null;
      lock (jobQueue) {
        if (jobQueue.Count > 0) {
          job = jobQueue.Dequeue();
        } else if (runnerThread != null) {
          // Wait releases the lock until AddJob or OnDestroy pulses; the loop then checks again.
          Monitor.Wait(jobQueue);
        }
      }
      if (job != null) {
        // Runs outside the lock so AddJob is not blocked by a long job. A failing job is logged and
        // the runner goes on with the next one.
        try {
          job();
        } catch (Exception e) {
          UnityEngine.Debug.LogException(e);
        }
      }
    }
  }

  /// <summary>
  /// Unity destroys every object when the application quits, so this also ends the runner then.
  /// Jobs still queued are dropped.
  /// </summary>
  protected override void OnDestroy() {
    base.OnDestroy();
    lock (jobQueue) {
      runnerThread = null;
      Monitor.PulseAll(jobQueue);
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
