/*
 * Keeps running send and receive totals and turns the change between two updates into per-second
 * rates. Update takes new absolute totals, measures the milliseconds since the previous update
 * with Utils.AppMilliSec, and stores the difference and both rates. Increment adds a delta to the
 * current totals and passes the sums through Update. Both take the same lock.
 */
using System;
using System.Diagnostics;

namespace LansaLin {
  class BandwidthStats
  {
    protected object LOCK_OBJ = new object();

    public BandwidthStats()
    {
      // With the start time at zero, the first Update measures its rate against the whole span
      // since the clock's zero point.
      myLastMillisec = 0;
      myTotalSend = 0;
      myTotalRecv = 0;
      mySendPerSec = 0;
      myRecvPerSec = 0;

      myDelta = new DeltaStruct();
      myDelta.Send = 0;
      myDelta.Recv = 0;
    }

    public void Increment(DeltaStruct delta)
    {
      // Update takes the same lock again on this thread, which C# locks allow, so reading the old
      // totals and storing the new ones happen as one step.
      lock (LOCK_OBJ)
        Update(myTotalSend + delta.Send, myTotalRecv + delta.Recv);
    }
    public DeltaStruct Update(long TotalSend, long TotalRecv)
    {
      lock (LOCK_OBJ) {
        long now = Utils.AppMilliSec;
        // Clamped to at least 1 so that two updates within the same millisecond don't divide by
        // zero. Example: totals rising from 1000 to 3000 over 500 ms give a delta of 2000 and a
        // rate of 2000*1000/500 = 4000.
        long delta_millisec = Math.Max(now - myLastMillisec, 1);
        myLastMillisec = now;
        myDelta.Send = TotalSend - myTotalSend;
        myDelta.Recv = TotalRecv - myTotalRecv;
        // Clamped to int.MaxValue before the cast so that a large delta over a short span can't
        // wrap. A total lower than the previous one gives a negative delta and a negative rate.
        mySendPerSec = (int)Math.Min(int.MaxValue, myDelta.Send * 1000 / delta_millisec);
        myRecvPerSec = (int)Math.Min(int.MaxValue, myDelta.Recv * 1000 / delta_millisec);
        myTotalSend = TotalSend;
        myTotalRecv = TotalRecv;
        return myDelta;
      }
    }

    /// <summary>
    /// Milliseconds since the last Update, capped to fit an int.
    /// </summary>
    public int Elapsed {
      get { return (int)Math.Min(Utils.AppMilliSec - myLastMillisec, int.MaxValue); }
    }

    public long   TotalSend => myTotalSend;
    public long   TotalRecv => myTotalRecv;
    public int   SendPerSec => mySendPerSec;
    public int   RecvPerSec => myRecvPerSec;
    public DeltaStruct Delta {
      // DeltaStruct is a struct, so the caller gets a copy that later updates don't change.
      get { lock (LOCK_OBJ) return myDelta;  }
    }
    public string TotalSendString => Utils.IntToMegaStr(myTotalSend, 7);
    public string TotalRecvString => Utils.IntToMegaStr(myTotalRecv, 7);
    public string   SendPerSecString => Utils.IntToMegaStr(mySendPerSec, 7) + "/s";
    public string   RecvPerSecString => Utils.IntToMegaStr(myRecvPerSec, 7) + "/s";

    Stopwatch myStopwatch;
    long  myLastMillisec;
    long  myTotalSend;
    long  myTotalRecv;

    int  mySendPerSec;
    int  myRecvPerSec;

    DeltaStruct myDelta;


    /// <summary>
    /// Pair of send and receive amounts. The + operator adds them field by field, so several deltas
    /// can be summed before being passed to Increment.
    /// </summary>
    public struct DeltaStruct
    {
      public long   Send;
      public long   Recv;
      public DeltaStruct(long Send, long Recv) { this.Send = Send; this.Recv = Recv;  }
      public static DeltaStruct operator +(DeltaStruct lhs, DeltaStruct rhs)
      {
        return new DeltaStruct(lhs.Send + rhs.Send, lhs.Recv + rhs.Recv);
      }
    };
  } // class BandwidthStats
} // namespace LansaLin
