/*
 * Thread-safe FIFO queue: a plain Queue<T> where every access holds one private lock.
 */
using System;
using System.Collections.Generic;


namespace LansaLin {
  //
  // Generic thread-safe queue
  //
  class ConcurrentQueue<T>
  {
    private Queue<T>    myQueue;
    readonly Object   LOCK_OBJ;

    public              ConcurrentQueue()
    {
      this.LOCK_OBJ = new object();
      this.myQueue = new Queue<T>();
    }
    public void   Enqueue(T item)
    {
      lock (LOCK_OBJ)
        this.myQueue.Enqueue(item);
    }
    /// <summary>
    /// The count check and the dequeue run under one lock, so two consumers can't take the same
    /// item or dequeue from a queue that has just emptied. When the queue is empty, this returns
    /// false and sets item to default(T).
    /// </summary>
    public bool   TryDequeue(out T item)
    {
      lock (LOCK_OBJ) {
        if (this.myQueue.Count > 0) {
          item = myQueue.Dequeue();
          return true;
        }
      }
      item = default(T);
      return false;
    }

    public int Count {
      // The count is only a snapshot, because other threads may change the queue as soon as the
      // lock is released.
      get { lock (LOCK_OBJ) return myQueue.Count; }
    }
  } // class ConcurrentQueue
} // namespace LansaLin
