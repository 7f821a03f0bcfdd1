/*
 * Plays a recorded file back on a worker thread, with seeks and speed changes passed in through a
 * concurrent queue. Callers on other threads enqueue time or speed requests, and the worker drains
 * them on each pass. It then rebases the playback clock, computes the current playback time from a
 * stopwatch and hands that time to the file reader. The clock is an offset plus stopwatch
 * milliseconds times speed, so pausing is just stopping the stopwatch. The worker ends on
 * disposal, a failed header read or any exception.
 */
using LansaLin.Client;
using LansaLin.Sock;
using System;
using System.Diagnostics;
using System.Threading;

namespace LansaLin.ClientSession
{
	internal class VodClientSession : BaseClientSession
	{
		private PortThread myThread;

		/// <summary>
		/// Filled by the property setters from any thread and drained only by the worker.
		/// </summary>
		private ConcurrentQueue<ControlStruct> myControlQueue;
		private float myPlaySpeed;
		private int myPlayBackTimeOffset;
		private Stopwatch myPlayBackTimeStopWatch;
		private int myPlayBackTime;

		private VodFileReader myVodFileReader;

		public VodClientSession(IClient client, string FileName)
		{
			myVodFileReader = new VodFileReader(client, FileName);
			myControlQueue = new ConcurrentQueue<ControlStruct>();

			myThread = new PortThread(
				PORT_THREAD_PRIORITY.BELOW_NORMAL,
				"VodClientSessoinThread",
				new ThreadStart(ThreadFunc));
		}

		protected override void FreeRessources()
		{
			Utils.SafeDispose(ref myThread);
			Utils.SafeDispose(ref myVodFileReader);
		}

		public override ClientSendQueue SendQueue { get { return null; } }

		public override void Start()
		{
			D.Assert(Utils.IsUIThread);
			myThread.Start();
		}

		public override void SendLogin(string UserLoginId, string Password) { }
		public override void SendLogout(uint UserKey) { }
		public override void SendChat(uint UserKey, byte[] BytesStr) { }

		public override int VodPlayLength { get { return myVodFileReader.myCurrPlayLength; } }
		public override int VodPlayFullLength { get { return myVodFileReader.myFullPlayLength; } }
		public override int VodPlayBackTime
		{
			get { return myPlayBackTime; }
			// A seek is not applied here: a negative time becomes 0, and the request waits for the
			// worker's next pass.
			set { myControlQueue.Enqueue(ControlStruct.MakeTime(Math.Max(value, 0))); }
		}
		public override float VodPlaySpeed
		{
			get { return myPlaySpeed; }
			set { myControlQueue.Enqueue(ControlStruct.MakePlaySpeed(value)); }
		}
		public override bool VodPlayPause
		{
			// Reports paused until the worker has created the stopwatch, and whenever it is
			// stopped. Stopping freezes ElapsedMilliseconds, so the computed time holds still.
			get { return (null == myPlayBackTimeStopWatch || false == myPlayBackTimeStopWatch.IsRunning); }
			set { if (value) { myPlayBackTimeStopWatch.Stop(); } else { myPlayBackTimeStopWatch.Start(); } }
		}

		private void ThreadFunc()
		{
			// Without a valid header the thread returns at once, leaving speed at 0 and no
			// stopwatch.
			if (false == myVodFileReader.DoHeader())
			{
				return;
			}

			myPlaySpeed = 1;
			myPlayBackTimeStopWatch = Stopwatch.StartNew();

			while (true)
			{
				try
				{
					if (IsDisposed)
					{
						break;
					}

					int lpTime = int.MinValue;
					float fpSpeed = float.MinValue;
					// Drains every pending request; for each kind, only the last one counts.
					while (true)
					{
						if (false == myControlQueue.TryDequeue(out ControlStruct control))
						{
							break;
						}

						switch (control.Control)
						{
						case CONTROL_TYPE.TIME: lpTime = control.IntValue; break;
						case CONTROL_TYPE.PLAY_SPEED: fpSpeed = control.FloatValue; break;
						}
					}

					bool fpTimeUpdated = false;
					// A seek wins over a speed change drained in the same pass, and that speed
					// request is dropped. A speed change rebases the clock at the current time, so
					// the new speed applies only from then on: switching to 0.5 at 2000 ms sets
					// the offset to 2000, and half a second later the time reads 2250.
					if (lpTime != int.MinValue)
					{
						SetPlayTimeOffset(lpTime);
						fpTimeUpdated = true;
					}
					else if (fpSpeed != float.MinValue)
					{
						myPlaySpeed = fpSpeed;
						SetPlayTimeOffset(myPlayBackTime);
					}

					// For example, offset 1000 with 500 ms elapsed at speed 2 gives 2000.
					myPlayBackTime = myPlayBackTimeOffset + (int)((float)myPlayBackTimeStopWatch.ElapsedMilliseconds * myPlaySpeed);
					myVodFileReader.UpdatePlayLength();
					// Past the end of what the file holds so far, the clock is pinned at the
					// current length and restarts from there.
					if (myPlayBackTime > myVodFileReader.myCurrPlayLength)
					{
						SetPlayTimeOffset(myVodFileReader.myCurrPlayLength);
					}

					// A true result from Play means a 250 ms wait before the next pass; otherwise
					// the wait is 20 ms.
					if (myVodFileReader.Play(myPlayBackTime, fpTimeUpdated))
					{
						Thread.Sleep(250);
					}
					else
					{
						Thread.Sleep(20);
					}
				}
				catch (Exception ex)
				{
					// Any exception is logged and ends playback for good.
					D.Dump(D.LEVEL.ERROR, ex);
					break;
				}
			}
		}

		/// <summary>
		/// Rebases the clock: the time jumps to offset and the stopwatch restarts from zero, but
		/// stays stopped if it was paused.
		/// </summary>
		private void SetPlayTimeOffset(int offset)
		{
			myPlayBackTimeOffset = offset;
			myPlayBackTime = offset;
			bool running = myPlayBackTimeStopWatch.IsRunning;
			myPlayBackTimeStopWatch.Reset();
			if (running) { myPlayBackTimeStopWatch.Start(); }
		}

		public static string GetVODPath()
		{
			// Joins the user's Documents folder with the LansaLin\VOD subpath.
			string t = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			return Utils.MakePath(t, "LansaLin\\VOD");
		}

		public override void ScreenRefesh() { }

		private enum CONTROL_TYPE
		{
			TIME,
			PLAY_SPEED,
		}

		/// <summary>
		/// Immutable request. Each factory sets the value of the other kind to 0.
		/// </summary>
		private class ControlStruct
		{
			public readonly CONTROL_TYPE Control;
			public readonly int     IntValue;
			public readonly float FloatValue;

			private ControlStruct(CONTROL_TYPE control, int IntValue, float FloatValue)
			{
				this.Control = control;
				this.IntValue = IntValue;
				this.FloatValue = FloatValue;
			}

			public static ControlStruct MakeTime(int NewTime)
			{
				return new ControlStruct(CONTROL_TYPE.TIME, NewTime, 0);
			}

			public static ControlStruct MakePlaySpeed(float NewSpeed)
			{
				return new ControlStruct(CONTROL_TYPE.PLAY_SPEED, 0, NewSpeed);
			}
		}
	}
}
