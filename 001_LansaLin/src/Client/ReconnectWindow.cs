/*
 * Rate-limits reconnects: TryBegin allows at most three attempts within any 300000 ms span of
 * caller-supplied times, and the first refusal latches Stopped forever.
 */
using System.Collections.Generic;

namespace LansaLin.Client
{
    sealed class ReconnectWindow
    {
        readonly Queue<long> attempts = new Queue<long>();
        public bool Stopped { get; private set; }

        public bool TryBegin(long nowMilliseconds)
        {
            lock (attempts)
            {
                if (Stopped) return false;
                while(attempts.Count>0 && nowMilliseconds-attempts.Peek()>300000) attempts.Dequeue();
                // Example: attempts at 0, 10000 and 20000 pass, while one at 30000 sets Stopped
                // and returns false.
                if (attempts.Count >= 3) return !(Stopped = true);
                attempts.Enqueue(nowMilliseconds);
                return true;
            }
        }
    }
}
