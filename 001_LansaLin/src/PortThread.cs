/*
 * Provides GDI+ path drawing and a set of thread helpers. PortPath collects lines, arrows,
 * rectangles and ellipses into one GraphicsPath and renders it either as the raw path or as a
 * smoothed curve through its points. BasePortThread and its two PortThread subclasses run one
 * delegate on a dedicated named thread at a mapped priority, and EventQueueThread drains a shared
 * queue on its own worker threads. PortThreadPool keeps two static pools, one for socket events
 * and one for everything else, each with a high and a low queue behind one semaphore.
 * PortThreadPoolCaller caps how many of its callbacks run in the pool at once,
 * PortThreadPoolMultiJob fans an array out and can wait for all of it, and PortThreadPoolDynamic
 * runs delegates one at a time through a caller whose limit is one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Configuration.Assemblies;
using System.Net.Sockets;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;

namespace LansaLin
{
    /// <summary>
    /// Owns a GraphicsPath that is disposed in FreeRessources. myLastPoint holds the end of the
    /// last line or arrow so that LineTo can continue from it; rectangles and ellipses do not move
    /// it.
    /// </summary>
    internal class PortPath : DisposableClass
    {
        GraphicsPath myPath;
        /// <summary>
        /// Starts as Point.Empty, which is (0,0), so a LineTo issued before any line or arrow draws
        /// from the origin.
        /// </summary>
        Point myLastPoint;

        public PortPath()
        {
            myPath = new GraphicsPath();
            myLastPoint = Point.Empty;
        }

        protected override void FreeRessources()
        {
            myPath.Dispose();
        }

        public void AddLine(Point pt1 , Point pt2 )
        {
            myPath.AddLine(pt1, pt2);
            myLastPoint = pt2;
        }

        public void AddLineArrow(Point pt1, Point pt2   , int lineWidth = 2)
        {
            // The arrow is added as a closed polygon built by PortGraphics.ArrowPoly from both
            // ends and the width, so it is filled or outlined as a shape rather than stroked as a
            // line.
            var arr = PortGraphics.ArrowPoly(pt1, pt2  , lineWidth, 3);

            myPath.AddPolygon(arr);

           

            myLastPoint = pt2;
        }

        public void LineTo(Point pt )
        {
            // Skips zero-length segments, so calling LineTo again with the current point adds no
            // duplicate point.
            if (myLastPoint.Equals(pt))
                return;
            myPath.AddLine(myLastPoint, pt);
            myLastPoint = pt;
        }

        /// <summary>
        /// Leaves myLastPoint unchanged, so a following LineTo still starts from the end of the
        /// last line or arrow.
        /// </summary>
        public void AddRectangle(int x,int y,int w,int h)
        {
            myPath.AddRectangle(new Rectangle(x, y, w, h));
        }

        

        public void AddEllipse(int x, int y, int w, int h )
        {
            myPath.AddEllipse(x, y, w, h);
        }

        public void Draw2Graphics(Graphics graphics , Pen pen , bool smoothMode = false )
        {
            // The quality settings are changed inside a Save/Restore pair, and Restore sits in
            // finally, so the caller's Graphics gets its old settings back even if drawing throws.
            var state = graphics.Save();
            try
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                // Smooth mode ignores the path's segment structure and draws a cardinal spline
                // with tension 0.35 through its points. Only consecutive equal points are removed,
                // so for example (0,0),(0,0),(5,5) becomes two points and is drawn as a straight
                // line.
                if (smoothMode && myPath.PointCount > 0)
                {
                    List<PointF> filter = new List<PointF>();
                    foreach (PointF p in myPath.PathPoints)
                        if (filter.Count == 0 || filter.Last() != p)
                            filter.Add(p);

                    if (filter.Count > 2)
                        graphics.DrawCurve(pen, filter.ToArray(), 0.35f);
                    else if (filter.Count == 2)
                        graphics.DrawLine(pen, filter[0], filter[1]);
                    else if (filter.Count == 1)
                    {
                        // A path that reduces to one distinct point is drawn as a filled dot as
                        // wide as the pen, centred on that point.
                        using (Brush br = new SolidBrush(pen.Color))
                            graphics.FillEllipse(br, filter[0].X - pen.Width / 2, filter[0].Y - pen.Width / 2, pen.Width, pen.Width);
                    }
                }
                else if (myPath.PointCount > 0)
                    graphics.DrawPath(pen, myPath);
            }
            finally { graphics.Restore(state); }
        }

        /// <summary>
        /// Fills the path's interior with the brush. It uses the same save and restore, but sets
        /// only antialiasing and pixel offset, not compositing quality.
        /// </summary>
        public void Fill2Graphics(Graphics graphics, Brush brush)
        {
            var state = graphics.Save();
            try
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.FillPath(brush, myPath);
            }
            finally { graphics.Restore(state); }
        }

        /// <summary>
        /// AddBeziers reads the current points as a start point followed by groups of three. If it
        /// throws, the error is logged at ALERT and myPath keeps its previous contents.
        /// </summary>
        public void ToBeziers()
        {
            GraphicsPath newPath = new GraphicsPath();
            try
            {
                newPath.AddBeziers(myPath.PathPoints);
                myPath = newPath;
            }
            catch (Exception e) { D.Write(D.LEVEL.ALERT, e.ToString()); }
        }
    }



    /// <summary>
    /// Subclasses supply ThreadFunc. The thread is created in the constructor but does not run
    /// until Start, and disposing the object aborts it through SafeAbortThread.
    /// </summary>
    internal abstract class BasePortThread : DisposableClass
    {
        private Thread myThread;
        protected readonly PORT_THREAD_PRIORITY myPrio;

        protected abstract void ThreadFunc();

        /// <summary>
        /// Changes the priority of the calling thread, which is why each ThreadFunc calls it first
        /// on its own thread. An unknown value goes to D.NeverHere and falls back to Lowest.
        /// </summary>
        public static void SetThreadPriority(PORT_THREAD_PRIORITY prio )
        {
            ThreadPriority tp;
            switch (prio)
            {
                case PORT_THREAD_PRIORITY.HIGHEST: tp = ThreadPriority.Highest; break;
                case PORT_THREAD_PRIORITY.ABOVE_NORMAL: tp = ThreadPriority.AboveNormal; break;
                case PORT_THREAD_PRIORITY.NORMAL: tp = ThreadPriority.Normal; break;
                case PORT_THREAD_PRIORITY.BELOW_NORMAL: tp = ThreadPriority.BelowNormal; break;
                case PORT_THREAD_PRIORITY.LOWEST: tp = ThreadPriority.Lowest; break;
                default: D.NeverHere(); tp = ThreadPriority.Lowest; break;
            }
            Thread.CurrentThread.Priority = tp;
        }

        protected BasePortThread(PORT_THREAD_PRIORITY prio , string ThreadName)
        {
            myPrio = prio;
            // ThreadFunc is bound here but only runs after Start. By then the subclass constructor
            // has set the delegate fields that ThreadFunc reads.
            myThread = new Thread(ThreadFunc);
            myThread.Name = ThreadName;
        }

        protected sealed override void FreeRessources()
        {
            BasePortThread.SafeAbortThread(ref myThread);
        }

        public PORT_THREAD_PRIORITY Priority { get { return myPrio; } }
        public bool IsAlive { get { return myThread.IsAlive; } }

        /// <summary>
        /// Exceptions from Thread.Start, such as the ThreadStateException raised when a thread is
        /// started a second time, are logged at CRITICAL and not rethrown.
        /// </summary>
        public void Start()
        {
            try { myThread.Start(); }
            catch(Exception e ) { D.Dump(D.LEVEL.CRITICAL, e); }
        }

        /// <summary>
        /// The caller's field is set to null before the abort, so a second call on the same field
        /// finds null and does nothing. Exceptions from Abort are ignored, then the method waits up
        /// to millisecondsTimeout (default 1000 ms) for the thread to end. Any other failure still
        /// leaves the field null.
        /// </summary>
        public static void SafeAbortThread(ref Thread thread , int millisecondsTimeout = 1000 )
        {
            try
            {
                if (thread != null)
                {
                    var tmp = thread;
                    thread = null;

                    try
                    {
                        tmp.Abort();
                    }
                    catch { }
                    tmp.Join(millisecondsTimeout);
                    if (!String.IsNullOrEmpty(tmp.Name))
                        D.Write(D.LEVEL.PARANOIA, "Thread " + tmp.Name + " has been terminated");
                    tmp = null;
                }
            }
            catch
            {
                thread = null;
            }
        }
    }

    /// <summary>
    /// Runs a parameterless ThreadStart once on its own thread after setting that thread's
    /// priority.
    /// </summary>
    internal class PortThread : BasePortThread
    {
        ThreadStart myThreadStart;

        public PortThread(PORT_THREAD_PRIORITY prio, string ThreadName, ThreadStart func) : base (prio, ThreadName)
        {
            myThreadStart = func;
        }

        protected override void ThreadFunc()
        {
            BasePortThread.SetThreadPriority(myPrio);
            myThreadStart();
        }
    }


    /// <summary>
    /// Like PortThread, but passes the argument captured at construction to the delegate.
    /// </summary>
    internal class PortThread<T> : BasePortThread
    {
        public delegate void FunctionDelegate(T arg);

        FunctionDelegate myThreadStart;
        T myArgument;

        public PortThread(PORT_THREAD_PRIORITY prio, string ThreadName, FunctionDelegate func , T arg) : base (prio, ThreadName)
        {
            myThreadStart = func;
            myArgument = arg;
        }

        protected override void ThreadFunc()
        {
            BasePortThread.SetThreadPriority(myPrio);
            myThreadStart(myArgument);
        }
    }

    /// <summary>
    /// Enqueue adds an item and releases one semaphore count. ThreadCount worker threads wait on
    /// that semaphore or on their own close event and pass queued items to the callback together
    /// with how many remain. With the Timeout constructor, a worker that stays idle for Timeout ms
    /// calls the callback once with DefValue and int.MinValue.
    /// </summary>
    internal class EventQueueThread<T> : DisposableClass
    {
        public delegate void DelegateOnEvent(T data, int remain);

        readonly DelegateOnEvent myCallback;
        readonly T myDefaultValue;
        readonly int myTimeout;

        Thread[] myThreads;
        AutoResetEvent[] myThreadCloseEvents;

        ConcurrentQueue<T> myQueue;
        Semaphore mySemaphore;
        volatile bool myIsStopped;
        volatile int myStoppedCount;

        /// <summary>
        /// 큐의 모든 객체가 비동기로 Callback 된다 ( Callback 을 블러킹한다. )
        /// </summary>
        public EventQueueThread( DelegateOnEvent callback, int ThreadCount,
            string ThreadName = null)
        {
            myCallback = callback;
            myDefaultValue = default(T);
            // A timeout of -1 makes every wait infinite, so the idle callback never fires.
            myTimeout = -1;

            Init(ThreadCount , ThreadName);
        }

        public EventQueueThread(DelegateOnEvent callback, int ThreadCount, T DefValue , int Timeout,
            string ThreadName = null)
        {
            myCallback = callback;
            myDefaultValue = DefValue;
            myTimeout = Timeout;

            Init(ThreadCount, ThreadName);
        }

        void Init(int ThreadCount , string ThreadName)
        {
            if (ThreadName == null)
            {
                ThreadName = "EventQueueThread...";
                // The default name is built from the callback's target object and method name,
                // which helps identify the workers in a debugger.
                if (myCallback.Target != null) ThreadName += myCallback.Target.ToString() + ".";
                if (myCallback.Method != null) ThreadName += myCallback.Method.Name;
            }

            myQueue = new ConcurrentQueue<T>();
            // Starts with zero counts. Each Enqueue adds one count, and a worker consumes one
            // count per wake-up.
            mySemaphore = new Semaphore(0, int.MaxValue - 10);
            myIsStopped = false;
            myStoppedCount = 0;
           
            myThreads = new Thread[ThreadCount];
            myThreadCloseEvents = new AutoResetEvent[ThreadCount];
            for (int i = 0; i < myThreads.Length; i++)
            {
                myThreadCloseEvents[i] = new AutoResetEvent(false);
                myThreads[i] = new Thread(ThreadFunc);
                // Threads get the suffixes _1, _2 and so on only when there is more than one.
                myThreads[i].Name = ThreadName + (myThreads.Length==1?"":"_"+(i+1).ToString());
                // Each worker receives its own AutoResetEvent as its start argument, so Stop can
                // signal every worker separately.
                myThreads[i].Start(myThreadCloseEvents[i]);
            }
        }

        /// <summary>
        /// Aborts each worker and disposes its close event and the semaphore. Items still in the
        /// queue are not delivered here.
        /// </summary>
        protected override void FreeRessources()
        {
            for (int i = 0; i < myThreads.Length; i++)
            {
                BasePortThread.SafeAbortThread(ref myThreads[i]);
                Utils.SafeDispose(ref myThreadCloseEvents[i]);
            }
            myThreads = null;
            myThreadCloseEvents = null;
            Utils.SafeDispose(ref mySemaphore);
        }

        /// <summary>
        /// Sets the stop flag so that later Enqueue calls are ignored, then signals every close
        /// event. It polls every 10 ms until all workers have counted themselves stopped. If
        /// Timeout elapses first it returns at once; otherwise it drains whatever is left on the
        /// calling thread.
        /// </summary>
        public void Stop(int Timeout)
        {
            myIsStopped = true;
            for (int i = 0; i < myThreadCloseEvents.Length; i++)
                myThreadCloseEvents[i].Set();

            DateTime ago = DateTime.Now;
            while (true)
            {
                var elapsed = Utils.GetElapsedNow(ago);
                if (elapsed >= Timeout)
                    return;
                if (myStoppedCount >= myThreads.Length)
                    break;

                Thread.Sleep(10);
            }

            PassQueueToCallback();
        }

        public void Enqueue(T data)
        {
            // After Stop or disposal, new items are silently dropped.
            if (IsDisposed || myIsStopped)
                return;

            myQueue.Enqueue(data);
            mySemaphore.Release();
        }

        /// <summary>
        /// The stopped counter goes up however _ThreadFunc ends, including when WaitAny throws, so
        /// Stop can finish counting.
        /// </summary>
        void ThreadFunc( Object obj )
        {
            _ThreadFunc((AutoResetEvent)obj);
            Interlocked.Increment(ref myStoppedCount);
        }

        void _ThreadFunc(AutoResetEvent CloseEvent)
        {
            // Workers always run at the lowest priority, whatever priority the producer has.
            BasePortThread.SetThreadPriority(PORT_THREAD_PRIORITY.LOWEST);

            // WaitAny reports the lowest signalled index, so the close event at index 0 wins over
            // pending semaphore counts.
            var events = new WaitHandle[2];
            events[0] = CloseEvent;
            events[1] = mySemaphore;

            // The first wait is unbounded. After each wake-up the wait becomes myTimeout, say 500.
            // If 500 ms then pass with nothing, the callback gets (default, int.MinValue) once and
            // the wait goes back to unbounded until the next item arrives.
            int toRemaing = -1;
            while(true)
            {
                int ret;
                try
                {
                    ret = WaitHandle.WaitAny(events, toRemaing);
                }
                catch { return; }

                if (ret == WaitHandle.WaitTimeout)  // Timeout
                {
                    toRemaing = -1;
                    if (myTimeout != -1)
                        myCallback(myDefaultValue, int.MinValue);
                    continue;
                }

                // Event or Semaphore
                toRemaing = myTimeout;

                // One wake-up drains the whole queue even though it consumed only one count, so
                // later wake-ups from the leftover counts may find the queue empty. On close, the
                // queue is drained once more before the worker exits.
                bool IsClosing = (ret == 0);
                PassQueueToCallback();
                if (IsClosing)
                    break;
            }
        }

        /// <summary>
        /// With several workers, items can reach the callback concurrently on different threads.
        /// The remain value is the queue count at that moment, and delivery stops as soon as the
        /// object is disposed.
        /// </summary>
        void PassQueueToCallback()
        {
            T td;
            while (myQueue.TryDequeue(out td))
            {
                if (this.IsDisposed)
                    break;
                myCallback(td, myQueue.Count);
            }
        }
    }


    /// <summary>
    /// Two static instances are built once in the static constructor. Each has worker threads that
    /// block on one semaphore and take from a high queue before a low queue. The stop flag is
    /// static, so stopping affects both pools.
    /// </summary>
    internal sealed class PortThreadPool : DisposableClass
    {
        static PortThreadPool[] myPortThreadPool;
        static object myPortThreadPoolLock;

        public static void DisposePortThreadPool()
        {
            lock (myPortThreadPoolLock)
            {
                // The static flag is set before disposing, so workers leave their loop on their
                // next wake-up and later enqueues are ignored.
                myIsStopped = true;
                for (int i = 0; i < myPortThreadPool.Length; i++)
                    Utils.SafeDispose(ref myPortThreadPool[i]);
            }
        }

        static PortThreadPool()
        {
            myPortThreadPoolLock = new object();
            myPortThreadPool = new PortThreadPool[2];

            // Pool 0 serves socket events with 2 threads at ABOVE_NORMAL. Pool 1 serves everything
            // else at LOWEST, and its count of 0 becomes ProcessorCount+1 threads, for example 9
            // on 8 processors.
            myPortThreadPool[0] = new PortThreadPool(PORT_THREAD_PRIORITY.ABOVE_NORMAL, 2 );
            myPortThreadPool[1] = new PortThreadPool(PORT_THREAD_PRIORITY.LOWEST, 0);
        }

        Thread[] myThreads;

        PortThreadPool (PORT_THREAD_PRIORITY prio , byte count )
        {
            myQueueHigh = new ConcurrentQueue<_Struct>();
            myQueueLow = new ConcurrentQueue<_Struct>();
            myQueueSem = new Semaphore(0, int.MaxValue>>2);

            int maxCount = Math.Min(255, Environment.ProcessorCount+1);
            // A count of 0, or one at or above ProcessorCount+1 (capped at 255), is replaced by
            // that maximum. With 4 processors the maximum is 5, so a request for 2 threads stays
            // 2.
            if (count == 0 || count >= maxCount)
                count = (byte)maxCount;

            myThreads = new Thread[count];
            for (int i = 0; i < count; i ++)
            {
                myThreads[i] = new Thread(ThreadFunc);
                myThreads[i].Name = "PortThreadPool-" + prio.ToString() + "#" + i.ToString();
                // The priority is passed as the start argument so each worker sets its own
                // priority.
                myThreads[i].Start(prio);
            }
        }

        protected override void FreeRessources()
        {
            // Releases one count per thread to wake every blocked worker; a worker exits if the
            // static stop flag is set. Any worker still running is then aborted.
            myQueueSem.Release(myThreads.Length);

            for (int i = 0; i < myThreads.Length; i++)
                BasePortThread.SafeAbortThread(ref myThreads[i]);
            
            myThreads = null;
        }

        public static void Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY prio , WaitCallback function , Object argument)
        {
            if (myPortThreadPool == null)
            {
                D.NeverHere();
            }
            

            // The SOCKET_EVENT bit selects the pool. Within that pool, the __PRIORITY_MASK bits
            // decide whether the item goes to the high queue or the low queue.
            if ((prio & PORT_THREAD_POOL_PRIORITY.SOCKET_EVENT) != 0 )
                myPortThreadPool[0]._Enqueue2ThreadPool(prio, function, argument);
            else
                myPortThreadPool[1]._Enqueue2ThreadPool(prio, function, argument);
        }

        void _Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY prio, WaitCallback function, Object argument)
        {
            if (IsDisposed || myIsStopped)
                return;

            if ((prio & PORT_THREAD_POOL_PRIORITY.__PRIORITY_MASK) != 0 )
                myQueueHigh.Enqueue(new _Struct(function, argument));
            else
                myQueueLow.Enqueue(new _Struct(function, argument));
            
            myQueueSem.Release();
        }


        void ThreadFunc(Object obj)
        {
            var prio = (PORT_THREAD_PRIORITY)obj;
            BasePortThread.SetThreadPriority(prio);

            try
            {
                while (true)
                {
                    // Each count matches one enqueued item. The high queue is checked first, so
                    // high items run before low items that were queued earlier.
                    myQueueSem.WaitOne();

                    if (myIsStopped)
                        return;

                    _Struct t = null;
                    if (myQueueHigh.TryDequeue(out t) == false)
                    {
                        if( myQueueLow.TryDequeue(out t) == false)
                        {
                            D.NeverHere();
                            Thread.Sleep(10);
                            continue;
                        }
                    }

                    // An exception from a work item is logged at ERROR and the worker carries on
                    // with the next item.
                    try { t.function(t.argument); }
                    catch(Exception e ) { D.Dump(D.LEVEL.ERROR, e); }
                }
            }
            catch ( Exception e )
            { D.Dump(D.LEVEL.ERROR, e); }
        }

        class _Struct
        {
            public readonly WaitCallback function;
            public readonly Object argument;

            public _Struct(WaitCallback function, Object argument)
            {
                this.function = function;
                this.argument = argument;
            }
        }

        ConcurrentQueue<_Struct> myQueueHigh;
        ConcurrentQueue<_Struct> myQueueLow;
        Semaphore myQueueSem;
        /// <summary>
        /// This flag is static and so is shared by both pool instances.
        /// </summary>
        static volatile bool myIsStopped = false;


        /// <summary>
        /// Wraps the ThreadStart as the argument of InvokeThreadStart, so it travels through the
        /// same queues as WaitCallback items.
        /// </summary>
        public static void Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY prio , ThreadStart ts )
        {
            Enqueue2ThreadPool(prio, InvokeThreadStart, ts);
        }

        static void InvokeThreadStart(Object obj)
        {
            var ts = (ThreadStart)obj;
            ts();
        }
    }


    /// <summary>
    /// Hands at most ConcurrentMaxCount calls to the pool at a time. Further arguments wait in
    /// myQueue, and each finishing callback posts the next waiting argument instead of giving up
    /// its slot. myNowCount counts the slots in use, and myLockObj guards it together with the
    /// queue.
    /// </summary>
    internal class PortThreadPoolCaller<T>
    {
        public delegate void CallbackDelegate(T arg);

        readonly PORT_THREAD_POOL_PRIORITY myPriority;
        readonly CallbackDelegate myCallback;
        readonly ushort myConcurrentMaxCount;

        Queue<T> myQueue;
        volatile int myNowCount;
        readonly object myLockObj;

        public PortThreadPoolCaller(
            PORT_THREAD_POOL_PRIORITY prio, CallbackDelegate callback, 
            ushort ConcurrentMaxCount)
        {
            myPriority = prio;
            myCallback = callback;
            myConcurrentMaxCount = ConcurrentMaxCount;

            myQueue = new Queue<T>();
            myLockObj = new object();
            myNowCount = 0;
        }

        public void Enqueue2ThreadPool(T arg)
        {
            TryEnqueue(arg, int.MaxValue, false);
        }

        /// <summary>
        /// maxPending limits only the waiting queue. Suppose the limit is 1, one call is running
        /// and two are waiting with maxPending 2. A third argument then returns false, or, with
        /// dropOldest, the oldest waiting argument is discarded and the new one is appended. The
        /// method returns true whenever the argument is accepted.
        /// </summary>
        public bool TryEnqueue(T arg, int maxPending, bool dropOldest)
        {
            if (maxPending < 1)
                throw new ArgumentOutOfRangeException(nameof(maxPending));

            bool enqueue = false;
            lock (myLockObj)
            {
                if (myNowCount >= myConcurrentMaxCount)
                {
                    if (myQueue.Count >= maxPending)
                    {
                        if (!dropOldest)
                            return false;

                        myQueue.Dequeue();
                    }

                    myQueue.Enqueue(arg);
                }
                else
                {
                    ++myNowCount;
                    enqueue = true;
                }
            }

            // The argument is posted outside the lock, after the slot has been reserved.
            if (enqueue)
                PortThreadPool.Enqueue2ThreadPool(myPriority, Callback, arg);
            return true;
        }

        /// <summary>
        /// Drops only waiting arguments. Calls already running finish normally and free their
        /// slots.
        /// </summary>
        public void ClearPending()
        {
            lock (myLockObj)
            {
                myQueue.Clear();
            }
        }


        /// <summary>
        /// An exception from the callback is swallowed, but the finally block still runs, so the
        /// next waiting argument is posted or the slot is released either way.
        /// </summary>
        void Callback(Object obj )
        {
            try
            {
                myCallback((T)obj);
            }
            catch
            {
                return;
            }
            finally
            {
                bool call = false;
                T arg = default(T);
                lock (myLockObj)
                {
                    if (myQueue.Count > 0)
                    {
                        call = true;
                        arg = myQueue.Dequeue();
                    }
                    else
                    {
                        --myNowCount;
                        D.Assert(myNowCount >= 0);
                    }
                }

                if (call)
                    PortThreadPool.Enqueue2ThreadPool(myPriority, Callback, arg);
            }
        }

        /// <summary>
        /// Counts only waiting arguments, not the ones currently running.
        /// </summary>
        public int Remain
        {
            get
            {
                lock(myLockObj)
                {
                    return myQueue.Count;
                }
            }
        }
    }

    /// <summary>
    /// Runs one delegate for each argument on the shared pool, optionally blocking until all of
    /// them have finished.
    /// </summary>
    internal static class PortThreadPoolMultiJob<T>
    {
        public delegate void MultiJobDelegate(T arg);

        public static void Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY prio, MultiJobDelegate function, HashSet<T> arguments, bool Wait = true)
        {
            var tmp = arguments.ToArray();
            Enqueue2ThreadPool(prio, function, tmp, Wait);
        }

        public static void Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY prio, MultiJobDelegate function,  LinkedList<T> arguments, bool Wait = true)
        {
            var tmp = arguments.ToArray();
            Enqueue2ThreadPool(prio, function, tmp, Wait);
        }


        class MultiJobStruct
        {
            public readonly MultiJobDelegate function;
            public readonly Semaphore sem;
            public readonly T argument;

            public MultiJobStruct(MultiJobDelegate function, Semaphore sem, T argument)
            {
                this.function = function;
                this.sem = sem;
                this.argument = argument;
            }
        }

        /// <summary>
        /// With Wait, every job releases the semaphore in finally, the caller waits once per
        /// argument, and the collected exceptions are rethrown together as one AggregateException.
        /// Without Wait, an exception escapes into the pool worker, which logs it. An empty array
        /// returns at once.
        /// </summary>
        public static void Enqueue2ThreadPool(PORT_THREAD_POOL_PRIORITY prio, 
            MultiJobDelegate function, 
            T[] arguments , bool Wait = true)
        {
            Semaphore sem = null;
            // Locked when adding because jobs fail concurrently on different pool threads.
            var failures = new List<Exception>();

            var func = new MultiJobDelegate((argument) =>
                {
                    try
                    {
                        function(argument);
                    }
                    catch (Exception e)
                    {
                        if (!Wait)
                            throw;

                        lock (failures)
                            failures.Add(e);
                    }
                });

            if (Wait)
                sem = new Semaphore(0, int.MaxValue >> 2);

            for (int i = 0; i < arguments.Length; i++)
            {
                var s = new MultiJobStruct(func, sem, arguments[i] );
                PortThreadPool.Enqueue2ThreadPool(prio, MultiJobWaitCallback, s);
            }

            if (Wait)
            {
                for (int i = 0; i < arguments.Length; i++)
                    sem.WaitOne();
                Utils.SafeDispose(ref sem);

                if (failures.Count != 0)
                    throw new AggregateException(failures);
            }
        }

        static void MultiJobWaitCallback(Object obj)
        {
            var multiJob = (MultiJobStruct)obj;
            try
            {
                multiJob.function(multiJob.argument);
            }
            finally
            {
                if (multiJob.sem != null)
                    multiJob.sem.Release();
            }
        }

    }


    /// <summary>
    /// Uses a caller with a concurrency of one, so delegates run one at a time in the order they
    /// were enqueued.
    /// </summary>
    internal class PortThreadPoolDynamic
    {
        PortThreadPoolCaller<Delegate> myCaller;

        public PortThreadPoolDynamic(PORT_THREAD_POOL_PRIORITY prio)
        {
            myCaller = new PortThreadPoolCaller<Delegate>(prio, CallbackFunc, 1);
        }

        public void Enqueue2ThreadPool(Expression<Action> expr)
        {
            myCaller.Enqueue2ThreadPool(MakeDelegate(expr));
        }

        public void Enqueue2ThreadPool(Delegate d)
        {
            myCaller.Enqueue2ThreadPool(d);
        }

        void CallbackFunc(Delegate d)
        {
            // Called with no arguments, so the delegate must take no parameters. An exception it
            // throws is swallowed by the caller's Callback.
            d.DynamicInvoke();
        }

        /// <summary>
        /// Compiles the expression on every call.
        /// </summary>
        public static Delegate MakeDelegate(Expression<Action> expr)
        {
            return expr.Compile();
        }
    }

}
