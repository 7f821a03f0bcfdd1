/*
 * A sample client that fabricates a lecture room locally instead of talking to a server: sixteen
 * fixed users, generated colour-cycling bitmaps as caster video, and a simulated slow screen-share
 * decode. The constructor builds the user table, the per-caster arrays and the screen decoder,
 * then opens a small always-on-top control panel. The panel's timer pushes new frames through
 * SampleVideo and SampleScreen. The consumer polls GetAudioVideoOut, GetScreenOut and GetChats,
 * and each new frame is handed out once. Start must run after construction to queue one user-info
 * chat entry per user.
 */
using FragLabs.Audio.Codecs.Opus;
using System;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Web.Script.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using LansaLin.Client;
using LansaLin.Screen;
using System.Collections.Concurrent;

namespace LansaLin.Client
{
    internal sealed class UIClientSample : IUIClient, IDisposable, IUIClient4Grabber
    {
		// StudentWindow 에서 사용하는 API 구현

		private static readonly string[] USER_ID = new string[]{
			"삼장법사",
			"손오공",
			"저팔계",
			"사오정",
			"요괴1",
			"요괴2",
			"요괴3",
			"요괴4",
			"요괴1",
			"요괴2",
			"요괴3",
			"요괴4",
			"요괴1",
			"요괴2",
			"요괴3",
			"요괴4",
		};

		/// <summary>
		/// Shared by every generated frame to draw its label and clock text.
		/// </summary>
		private static Font myFont4Fake = new Font("굴림", 25.0f);

		/// <summary>
		/// long.MaxValue means no audio has been enqueued yet; EnqueueAudio replaces it once with
		/// the current app time, and MyOnAirTime measures from that moment.
		/// </summary>
		private long myOnAirTime = long.MaxValue;

		/// <summary>
		/// Enumerates the dictionary filled by the constructor, so after a normal construction it
		/// queues sixteen USER_INFO entries, in dictionary enumeration order.
		/// </summary>
		public void Start()
		{
			myIsReady = true;
			// GUILoginProc 에서 이 객체의 Start 함수가 호출 되면
			// IUIClient 에 있는 모든 API 는 호출 가능 상태로 본다.

			// 현재 사용자 목록을 순회하며
			foreach (KeyValuePair<uint, ClientUserStruct> cUser in myUsers) {
				ClientUserStruct cUS = cUser.Value;
				// 각 사용자들의 체팅메시지를 만들고
				myChatOutput.Add(ChatOutputStruct.NewUserInfo(this, cUS.UserKey));
			}
		}

		public void Dispose()
		{
			// 정리할 게 있으면 한다.
		}

		/// <summary>
		/// Returns a constant true, so callers see the client as ready even before Start has run.
		/// </summary>
		public bool IsReady
		{
			get {
				// 이 객체는 준비된 상태다.
				// 주의: GUILoginProc 에서 이 객체의 Start 함수가 호출 되면
				// IUIClient 에 있는 모든 API 는 호출 가능 상태로 본다.
				return true;
			}
		}

		public void Reconnect(IPEndPoint ep)
		{
		}

		public string LectureTitle
		{
			get {
				return "테스트방";
			}
		}

		public string TeacherAlias
		{
			get {
				// 선생님은 1번
				return USER_ID[1];
			}
		}

		public LectureInfoStruct LectureInfo {
			get {
				return myLectureInfo;
			}
		}

		/// <summary>
		/// Fixed at 0, which is why MyUserAlias can look up user 0, created by the constructor
		/// loop.
		/// </summary>
		public uint MyUserKey {
			get {
				return 0;
			}
		}

		public string MyUserAlias {
			get {
				return FindUser(0).UserAlias;
			}
		}

		/// <summary>
		/// Returns null for any key outside 0–15. GetUserAlias, GetUserMuted and GetUserLevel
		/// dereference the result directly, so they need a key the constructor created.
		/// </summary>
		public ClientUserStruct FindUser(uint UserKey)
		{
			ClientUserStruct rt;
			if (myUsers.TryGetValue(UserKey, out rt)) {
				return rt;
			}

			return null;
		}

		public bool AmICaster
		{
			get {
				return myAmICaster;
			}
		}

		/// <summary>
		/// Example: first audio at app time 5000 and now 8000 gives 3000 milliseconds passed to
		/// Utils.MilliSec2TimeSpan; before any audio it is TimeSpan.Zero.
		/// </summary>
		public TimeSpan MyOnAirTime
		{
			get {
				if (myOnAirTime != long.MaxValue) {
					return Utils.MilliSec2TimeSpan(Utils.AppMilliSec - myOnAirTime);
				}
				return TimeSpan.Zero;
			}
		}

		public Grabber GetGrabber() {
			return null;
		}

		public void WhiteBoardUpdate(PortBitmap bmp, bool clear) {}

		public bool IsUserCaster(uint UserKey)
		{
			return false;
		}

		/// <summary>
		/// Returns null for a disabled position. The caster position doubles as the user key, and
		/// the audio part is always null.
		/// </summary>
		public AudioVideoOutStruct GetAudioVideoOut(ushort CasterPos)
		{
			if (!myCasterEnabled[(int)CasterPos]) {
				return null;
			}

			// 캐스터의 키를 만든다.
			uint UserKey = (uint)CasterPos;
			// 비디오 출력을 만든다.
			TicksVideo Bitmaps;
			{
				// 비디오가 바뀌었는지 보고 바뀌었다면
				BitmapOutStruct Part;
				// A pending frame is handed out only once; clearing the flag and the slot means
				// later calls return a TicksVideo with a null part until SampleVideo stores
				// another frame.
				if (myVideosChanged[CasterPos]) {
					// 새로운 비디오를 Send 하고
					Part = new BitmapOutStruct(myVideos[CasterPos]);
					// 이건 다시 보내지 않도록 하고
					myVideosChanged[CasterPos] = false;
					// 이건? 위에 보냈으니 비워줌
					myVideos[CasterPos] = null;
				}
				else {
					Part = null;
				}
				Bitmaps = new TicksVideo(0, Part);
			}
			AudioVideoOutStruct rt = new AudioVideoOutStruct(UserKey, Bitmaps, null);
			return rt;
		}

		public WhiteBoard GetWhiteBoard {
			get {
				return null;
			}
		}

		/// <summary>
		/// True while a screen frame is waiting to be decoded or the worker is still producing it.
		/// </summary>
		public bool Need2Decode {
			get {
				return myScreenDecoding.PartExistOrDecoding;
			}
		}

		public void Request2DecodeScreenOut()
		{
			// 화면을 디코딩 시작하라고 요청해 준다.
			// 화면 디코딩은 올바른 요청이 들어와야만 수행한다.
			myScreenDecoding.RequestDecoding();
		}

		public BitmapOutStruct GetScreenOut(bool force)
		{
			return myScreenDecoding.GetScreenOut();
		}

		public LinkedList<ChatOutputStruct> GetChats()
		{
			return myChatOutput.GetAll();
		}

		public int VodPlayLength
		{
			get {
				return 0;
			}
		}

		public int VodPlayFullLength
		{
			get {
				return 0;
			}
		}

		public int VodPlayBackTime
		{
			get {
				return 0;
			}
			set { }
		}

		public float VodPlaySpeed
		{
			get {
				return 0;
			}
			set { }
		}

		public bool VodPlayPause
		{
			get {
				return false;
			}
			set { }
		}

		//////////////////////////////////////////////////////////////////////////
		// Audio Video
		//////////////////////////////////////////////////////////////////////////

		public void SendChat(string str) {}

		public void SendCommand(CHAT_COMMAND cmd, string arg = null) {}

		/// <summary>
		/// The audio bytes are discarded; only the first call matters, because it starts the on-air
		/// clock.
		/// </summary>
		public int EnqueueAudio(byte[] audio)
		{
			if (myOnAirTime == long.MaxValue) {
				myOnAirTime = Utils.AppMilliSec;
			}
			return 0;
		}

		//////////////////////////////////////////////////////////////////////////
		// Screen 관련
		//////////////////////////////////////////////////////////////////////////

		public void EnqueueScreenControlClear() {}
		public void EnqueueScreenControlSingleImage(byte[] bytes) {}
		public void EnqueueWhiteBoard(Queue<MouseBoardDataStruct> wbs) {}
		public void EnqueueScreenBitmap(Bitmap bmp16) {}
		public void ScreenRefresh() {}

		//////////////////////////////////////////////////////////////////////////
		// 강의실 설정 관련
		//////////////////////////////////////////////////////////////////////////

		public bool MutedAll {
			get {
				return myLectureInfo.AllowChat;
			}
		}

		public bool ShowUserList {
			get {
				return myLectureInfo.ShowUserList;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// 사용자의 정보를 읽어내는 인터페이스 USER_LEVEL_CODE
		//////////////////////////////////////////////////////////////////////////
		public string GetUserAlias(uint UserKey) {
			return FindUser(UserKey).UserAlias;
		}

		public bool GetUserMuted(uint UserKey) {
			return FindUser(UserKey).muted;
		}

		public USER_LEVEL_CODE GetUserLevel(uint UserKey) {
			return FindUser(UserKey).UserLevel;
		}

        /// <summary>
        /// Keys 0–15 map one-to-one onto the sixteen USER_ID entries, and every user is given
        /// TEACHER level.
        /// </summary>
        public UIClientSample()
		{
			myChatOutput = new MutexList<ChatOutputStruct>();
			myUsers = new Dictionary<uint, ClientUserStruct>();

			// 사용자 생성
			for(uint i = 0; i < 16; i++) {
				ClientUserStruct U = new ClientUserStruct(i, USER_ID[i], USER_ID[i]);
				U.UserLevel = USER_LEVEL_CODE.TEACHER;
				U.LoginTime = DateTime.Now;
				U.Connected4Vod = true;
				myUsers[U.UserKey] = U;
			}

			myCasterEnabled = new bool[GLOBAL_CONST.MAX_CASTER_COUNT];
			myVideos = new PortBitmap[GLOBAL_CONST.MAX_CASTER_COUNT];
			myVideosChanged = new bool[GLOBAL_CONST.MAX_CASTER_COUNT];
			myScreenDecoding = new ScreenDecodingClass();
			myLectureInfo = new LectureInfoStruct();

			// Created last because the panel's events call back into the caster arrays and the
			// screen decoder built above.
			mySampleForm = new UIClientSampleForm(this);
		}

		// 이하 Test 를 위해 제공되는 UI 를 위한 인터페이스.
		// StudentWindow에서는 사용되지 않는 코드만 있다.

		private const int TEACHER_USER_KEY = 1;
		private const int MY_USER_KEY = 0;

		/// <summary>
		/// All three arrays are indexed by caster position 0 to MAX_CASTER_COUNT − 1;
		/// myVideosChanged marks that myVideos holds a frame not yet handed out.
		/// </summary>
		private bool[] myCasterEnabled;
		private PortBitmap[] myVideos;
		private bool[] myVideosChanged;
		private ScreenDecodingClass myScreenDecoding;
		private bool myIsReady;
		private bool myAmICaster;
		private LectureInfoStruct myLectureInfo;

		private Dictionary<uint, ClientUserStruct> myUsers;
		private MutexList<ChatOutputStruct> myChatOutput;
		private UIClientSampleForm mySampleForm;

		/// <summary>
		/// The CASTER_INFO entry tells whoever polls GetChats that the caster list changed.
		/// </summary>
		public void SampleCaster(ushort CasterPos, bool enabled)
		{
			myCasterEnabled[CasterPos] = enabled;
			myChatOutput.Add(ChatOutputStruct.NewOnlyType(CHAT_OUTPUT_CODE.CASTER_INFO));
		}

		/// <summary>
		/// Overwrites any frame not yet taken. A null bmp still sets the flag, so the next
		/// GetAudioVideoOut hands out a BitmapOutStruct wrapping null once.
		/// </summary>
		public void SampleVideo(ushort CasterPos, PortBitmap bmp)
		{
			myVideos[CasterPos] = bmp;
			myVideosChanged[CasterPos] = true;
		}

		/// <summary>
		/// Called on every panel tick. True keeps restarting the cycle after each DONE, while false
		/// drops any frame not yet taken.
		/// </summary>
		public void SampleScreen(bool b)
		{
			if (b) {
				myScreenDecoding.EnqueueScreen();
			}
			else {
				myScreenDecoding.EnqueueClear();
			}
		}

		/// <summary>
		/// Status cycles DISABLED or DONE → PART_EXIST → DECODING → DONE. Every transition is made
		/// under LOCK_OBJ because Func runs on a pool thread while the other methods run on
		/// callers' threads.
		/// </summary>
		private class ScreenDecodingClass
		{
			private enum STATUS {
				DISABLED,
				PART_EXIST,
				DECODING,
				DONE,
			}

			public bool PartExistOrDecoding {
				get {
					return myStatus == STATUS.PART_EXIST || myStatus == STATUS.DECODING;
				}
			}

			private readonly object LOCK_OBJ = new object();
			private PortThreadPoolCaller<int> myCaller;
			private STATUS myStatus;
			private PortBitmap myLast;

			public ScreenDecodingClass()
			{
				// Sets the initial DISABLED state before the worker caller exists.
				EnqueueClear();
				myCaller = new PortThreadPoolCaller<int>(
					PORT_THREAD_POOL_PRIORITY.BITMAP_CACHE_THREAD,
					Func,
					1
				);
			}

			public void EnqueueClear()
			{
				lock (LOCK_OBJ) {
					myStatus = STATUS.DISABLED;
					myLast = null;
				}
			}

			public void EnqueueScreen()
			{
				lock (LOCK_OBJ) {
					// PART_EXIST and DECODING are left untouched, so repeated ticks never queue a
					// second decode.
					if (myStatus == STATUS.DISABLED || myStatus == STATUS.DONE) {
						myStatus = STATUS.PART_EXIST;
					}
				}
			}

			public void RequestDecoding()
			{
				lock (LOCK_OBJ) {
					// Only a pending part starts work, so extra requests while decoding or
					// disabled do nothing.
					if (myStatus == STATUS.PART_EXIST) {
						myStatus = STATUS.DECODING;
						myCaller.Enqueue2ThreadPool(0);
					}
				}
			}

			/// <summary>
			/// Three outcomes: DISABLED gives a struct wrapping null on every call; a finished
			/// frame is returned once and then released; otherwise null means nothing new.
			/// </summary>
			public BitmapOutStruct GetScreenOut()
			{
				lock (LOCK_OBJ) {
					if (myStatus == STATUS.DISABLED) {
						return new BitmapOutStruct(null);
					}
					else if (myLast != null) {
						PortBitmap rt = myLast;
						myLast = null;
						return new BitmapOutStruct(rt);
					}
					else {
						return null;
					}
				}
			}

			/// <summary>
			/// Sleeps outside the lock so the getters are not blocked. The DECODING check
			/// afterwards discards the result if EnqueueClear moved the status to DISABLED in the
			/// meantime.
			/// </summary>
			private void Func(int dummy)
			{
				// 오래 걸리는 작업임.
				Thread.Sleep(2000);
				lock (LOCK_OBJ) {
					if (myStatus == STATUS.DECODING) {
						D.Write(D.LEVEL.NO_FILE, "1");
						myStatus = STATUS.DONE;
						myLast = PortBitmap.FromBitmap(_GetTimedVideo("화면공유"));
					}
				}
			}
		}

		/// <summary>
		/// Example: 13.5 s into the minute gives n = 13500, flip = 1, mod = (13 % 6) / 2 = 0 (red),
		/// v = 500 and br = 255 − 128 = 127. Brightness rises in even seconds and falls in odd
		/// ones, and the colour changes every two seconds over a six-second cycle.
		/// </summary>
		private static Bitmap _GetTimedVideo(string str)
		{
			// 시간에 따라 밝기와 색이 바뀌는 화면
			int n = DateTime.Now.Second * 1000 + DateTime.Now.Millisecond;
			int flip = (n / 1000) %2;
			int mod = ((n / 1000) %6) / 2;
			int v = n % 1000;
			int br;
			if (flip == 0) { // 1초마다 뒤집힘 0 -> 255
				// v is at most 999, so br stays within 0–255.
				br = (int)((v * 256)/1000);		// 0~ 255 변화 비율
			}
			else {
				br = 255 - (int)((v * 256)/1000); // 255 ~ 0 변화 비율
			}
			Color c;
			switch(mod) {
				case 0 : // R
					c = Color.FromArgb(br, 0, 0);
					break;
				case 1 : // G
					c = Color.FromArgb(0, br, 0);
					break;
				default : // B
					c = Color.FromArgb(0, 0, br);
					break;
			}

			Brush b = new SolidBrush(c);
			// The returned bitmap is not disposed here; only the Graphics and the brush are
			// released.
			Bitmap bmp = new Bitmap(192, 192);
			Graphics g = Graphics.FromImage(bmp);
			g.FillRectangle(b, 0, 0, bmp.Width, bmp.Height);
			// Draws the label, then the time, then the milliseconds, each on its own line.
			g.DrawString(
				str + DateTime.Now.ToString("\nHH:mm:ss\nfff"), myFont4Fake, Brushes.White, 0, 3.0f
			);
			Utils.SafeDispose(ref g);
			b.Dispose();
			return bmp;
		}

		/// <summary>
		/// Control panel with a caster toggle and a video toggle for each caster position, plus one
		/// screen-share toggle. Each button's Name holds its index, which the click handlers parse
		/// back.
		/// </summary>
		private class UIClientSampleForm
		{
			private Form myForm;
			private Button[] myCasterButtons;
			private Button[] myVideoOutButtons;
			private bool[] myCasterEnabled;
			private bool[] myVideoOutEnabled;
			private Button myScreenOutButton;
			private bool myScreenOutEnabled;
			private System.Windows.Forms.Timer myTimer;
			private UIClientSample mySample;

			public UIClientSampleForm(UIClientSample sample)
			{
				mySample = sample;
				myForm = new Form();
				myForm.Text = "UIClientSample";
				myForm.Size = new Size(450, 220);
				myForm.TopMost = true;

				myCasterButtons = new Button[GLOBAL_CONST.MAX_CASTER_COUNT];
				myVideoOutButtons = new Button[GLOBAL_CONST.MAX_CASTER_COUNT];
				myCasterEnabled = new bool[GLOBAL_CONST.MAX_CASTER_COUNT];
				myVideoOutEnabled = new bool[GLOBAL_CONST.MAX_CASTER_COUNT];

				for (int i = 0; i < GLOBAL_CONST.MAX_CASTER_COUNT; i++) {
					Button b;

					// 캐스터 버튼
					b = new Button();
					b.Visible = true;
					b.Text = i == 0 ? "* " + USER_ID[i] + " *": USER_ID[i];
					b.Location = new Point(i * 100 + 20, 20);
					b.Size = new Size(90, 30);
					b.Name = i.ToString();
					b.Click += CasterButtonClickEvent;
					myForm.Controls.Add(b);
					myCasterButtons[i] = b;

					// 캐스터 비디오 출력 버튼
					b = new Button();
					b.Visible = true;
					b.Text = "비디오OUT";
					b.Location = new Point(i * 100 + 20, 60);
					b.Size = new Size(90, 30);
					b.Name = i.ToString();
					b.Click += VideoOutButtonClickEvent;
					myForm.Controls.Add(b);
					myVideoOutButtons[i] = b;
				}

				// 화면 공유 출력 버튼
				Button b2 = new Button();
				b2.Visible = true;
				b2.Text = "화면공유OUT";
				b2.Location = new Point(20, 100);
				b2.Size = new Size(90, 30);
				b2.Name = b2.Text;
				b2.Click += ScreenButtonClickEvent;
				myForm.Controls.Add(b2);
				myScreenOutButton = b2;

				myTimer = new System.Windows.Forms.Timer();
				// Forms timer, so ticks run on the UI thread, interleaved with the click handlers.
				myTimer.Interval = 10;
				myTimer.Tick += TimerTickEvent;

				myForm.Show();
				myTimer.Enabled = true;

				UpdateCasterVideoButtons();
			}

			private void CasterButtonClickEvent(object sender, EventArgs e)
			{
				ushort i = UInt16.Parse(((Button)sender).Name);
				myCasterEnabled[i] = !myCasterEnabled[i];
				UpdateCasterVideoButtons();
				mySample.SampleCaster(i, myCasterEnabled[i]);
			}

			/// <summary>
			/// Turning video off pushes one null frame; turning it on does nothing immediately, and
			/// the timer begins feeding frames.
			/// </summary>
			private void VideoOutButtonClickEvent(object sender, EventArgs e)
			{
				ushort i = UInt16.Parse(((Button)sender).Name);
				myVideoOutEnabled[i] = !myVideoOutEnabled[i];
				UpdateCasterVideoButtons();
				if (!myVideoOutEnabled[i]) {
					mySample.SampleVideo(i, null);
				}
			}

			private void UpdateCasterVideoButtons()
			{
				for (int i = 0; i < GLOBAL_CONST.MAX_CASTER_COUNT; i++) {

					// Position 0 keeps both buttons disabled, so that position can never be
					// enabled from this panel.
					if (i == 0) {
						myCasterButtons[i].Enabled = false;
						myCasterButtons[i].BackColor = SystemColors.Control;

						// Disables video output toggle button on teacher
						myVideoOutButtons[i].Enabled = false;
						myVideoOutButtons[i].BackColor = SystemColors.Control;
					}

					else {
						myCasterButtons[i].Enabled = true;
						myCasterButtons[i].BackColor = myCasterEnabled[i] ? Color.DimGray : SystemColors.Control;

						// A video toggle is usable only while its caster is on, and it shows dark
						// gray only when both are on.
						myVideoOutButtons[i].Enabled = myCasterEnabled[i];
						myVideoOutButtons[i].BackColor = myCasterEnabled[i] && myVideoOutEnabled[i] ? Color.DimGray : SystemColors.Control;
					}

				}
			}

			private void ScreenButtonClickEvent(object sender, EventArgs e)
			{
				myScreenOutEnabled = !myScreenOutEnabled;
				myScreenOutButton.BackColor = myScreenOutEnabled ? Color.DimGray : SystemColors.Control;
			}

			private void TimerTickEvent(object sender, EventArgs e)
			{
				for (ushort i = 0; i < GLOBAL_CONST.MAX_CASTER_COUNT; i++) {
					// The video flag can stay true after its caster is turned off, so both flags
					// are tested on each tick.
					if (myCasterEnabled[i] && myVideoOutEnabled[i]) {
						mySample.SampleVideo(i, PortBitmap.FromBitmap(_GetTimedVideo(USER_ID[i])));
					}
				}

				mySample.SampleScreen(myScreenOutEnabled);
			}
		}
	}
}
