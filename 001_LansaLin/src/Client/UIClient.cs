/*
 * Turns packets from a lecture server, or from a VOD file, into buffered outputs that a UI polls,
 * and forwards the local user's chat, audio, screen and whiteboard input to the session's send
 * queue. Receive handlers post chat and system events to a mutex-guarded list, decode caster audio
 * into one buffer per caster slot, pass screen packets to a bitmap cache, and parse whiteboard
 * records into a queue. The pollers GetChats, GetAudioVideoOut and GetScreenOut drain these
 * stores. LOCK_CASTER_OUT and LOCK_WHITEBOARD guard the state shared between the handlers and
 * those getters. Init must run in each constructor, and FreeAfterSession disposes the decoders and
 * bitmaps.
 */
using FragLabs.Audio.Codecs;
using LansaLin.Screen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Drawing;

namespace LansaLin.Client
{
    internal sealed class UIClient : BaseClient, IUIClient, IUIClient4Grabber
	{		
		#region private member

	    /// <summary>
        /// 접속 끊겼을 때 재접속하는 기능의 허용 여부 확인
        /// </summary>
        protected override bool AllowReconnect() 
        {
            // Converts the Stopwatch timestamp to milliseconds as timestamp*1000/Frequency. For
            // example, a timestamp of 25,000,000 at a frequency of 10,000,000 gives 2500, so
            // despite the variable's name the value is in milliseconds.
            var ticksNow = (long)(Stopwatch.GetTimestamp() * 1000d / Stopwatch.Frequency);
            // When the window accepts a start at this moment, the reconnect goes ahead. Otherwise
            // execution falls through to the one-time warning and false is returned.
            bool reqStart = reconnectWindow.TryBegin(ticksNow);
            if (reqStart) { return true; }
            // The lock makes the check-and-set on reconnectWarningShown atomic. Because this class
            // never clears the flag, at most one warning is posted per instance.
            lock (reconnectWindow)
            {
                if (reconnectWarningShown == false)
                {
                    reconnectWarningShown = true;
                    // Setting myDisconnected also keeps ClientRecv_ErrorCodeLogout from taking its
                    // automatic Reconnect branch later.
                    myDisconnected = true;
                    myChatOutput.Add(ChatOutputStruct.NewSysMsg("네트워크 상태가 원활하지 않습니다. 재접속해보시기 바랍니다."));                    
                }
            }
            return false;
        }
        public bool AutomaticReconnectStopped => reconnectWindow.Stopped;

        protected readonly object LOCK_WHITEBOARD = new object();
		private readonly object LOCK_CASTER_OUT = new object();
        private readonly ReconnectWindow reconnectWindow = new ReconnectWindow();
		/// <summary>
		/// UInt16.MaxValue means this user holds no caster slot. AmICaster and EnqueueAudio both
		/// test for this value.
		/// </summary>
		private UInt16 myCasterPos = UInt16.MaxValue;
		/// <summary>
		/// Holds one Opus decoder per caster slot, indexed by caster position, so each caster's
		/// decoder state stays separate. Init fills all 16 entries.
		/// </summary>
		private OpusDecoder[] myDecoders = new OpusDecoder[16];
		private Dictionary<UInt16, CasterOutStruct> myCasterOut;
		private bool myIsReady;
		private bool myDisconnected;
        private bool reconnectWarningShown;
		private BitmapCache myBitmapCache;					
		public WhiteBoard myWhiteBoard;
		/// <summary>
		/// Stays null while no whiteboard records are pending. WhiteBoardQueue2WhiteBoard takes the
		/// whole list and resets the field to null.
		/// </summary>
		private LinkedList<MouseBoardFlagStruct> myWhiteBoardQueue;
		private PortBitmap myLastScreenBitmap;
		private PortBitmap myLastWhiteBoardBitmap;
		/// <summary>
		/// long.MaxValue means nothing has been sent yet. EnqueueAudio stamps the field with the
		/// first buffer it actually queues.
		/// </summary>
		private long myOnAirTime = long.MaxValue;
		private MutexList<ChatOutputStruct> myChatOutput;		
		private Grabber myGrabber;
		/// <summary>
		/// Starts at MinValue so that a silent first buffer falls outside the send hangover in
		/// EnqueueAudio.
		/// </summary>
		private DateTime mySendAudioLastTick = DateTime.MinValue;
		private int myNoSoundCount = 0;

        #endregion

        internal string VodSourceFile { get; private set; } 
		/// <summary>
		/// If Init throws, the partly built client is disposed before the exception is rethrown to
		/// the caller.
		/// </summary>
		public UIClient(string UserLoginId, string Password, IPEndPoint ep) : base(UserLoginId, Password, ep) 
		{
			try{
				D.Write(D.LEVEL.DEBUG, "UIClient Connect To Lecture Server at " + ep.ToString());
				this.Init();
			}catch(Exception err) {
				Dispose();
				throw err;
			}
		}
        public UIClient(string VodFileName): base(VodFileName) 
		{
			// Remembers which file a VOD client plays. The value stays null for a client built
			// with the server constructor.
			VodSourceFile = VodFileName; 
			try{
				this.Init();
			}catch(Exception err) {
				Dispose();
				throw err;
			}
		}      
		/// <summary>
		/// Creates the 16 caster slots (keys 0 to 15) and one 48 kHz mono Opus decoder per slot.
		/// ReceiveAudio relies on these matching indices.
		/// </summary>
		private void Init() 
		{
			myChatOutput = new MutexList<ChatOutputStruct>();			
			myCasterOut = new Dictionary<UInt16, CasterOutStruct>();
			for (UInt16 i = 0; i < 16; i++) 
			{
				myCasterOut[i] = new CasterOutStruct();
				myDecoders[i] = OpusDecoder.Create(48000, 1);
			}
			myBitmapCache = new BitmapCache();
		}
        protected override void FreeBeforeSession()
        {
            Utils.SafeDispose(ref myGrabber);
        }		
		/// <summary>
		/// Empties every caster buffer but keeps the dictionary entries, then disposes each
		/// decoder, the last screen and overlay bitmaps, the whiteboard and the bitmap cache.
		/// </summary>
		protected override void FreeAfterSession() 
		{
			if (myCasterOut != null)
			{
				foreach (var item in myCasterOut.Values) { item.Clear(); }
            }
			if (myDecoders != null)
			{
				for (int i = 0; i < myDecoders.Length; i++)
				{
                    Utils.SafeDispose(ref myDecoders[i]);
                }
			}
			Utils.SafeDispose(ref myLastScreenBitmap);
			Utils.SafeDispose(ref myLastWhiteBoardBitmap);			
			Utils.SafeDispose(ref myWhiteBoard);
			Utils.SafeDispose(ref myBitmapCache);
		}
	
		#region client recv
        protected override void ClientRecv_UserLogin() 
		{
			// IsReady becomes true on success and also on a login failure. The UI tells the two
			// apart by the exit message that the failure handler posts.
			myIsReady = true;
			if (AmITeacher) 
			{
				// Only a teacher gets a Grabber. Everywhere else the field stays null, and
				// SendChat checks for that.
				myGrabber = new Grabber(this);
			}
		}
		public override void ClientRecv_UserLoginFailed(LANSALIN_ERROR_CODE ErrorCode) 
		{
			// UNKNOWN_ERROR is dropped without posting anything, and IsReady is left false.
			if (ErrorCode == LANSALIN_ERROR_CODE.UNKNOWN_ERROR) 
			{
				D.NeverHere();
				return;
			}
			myChatOutput.Add(ChatOutputStruct.NewExit(ErrorCode));
			myIsReady = true;
		}
        protected override void ClientRecv_ErrorCodeNormal(LANSALIN_ERROR_CODE ErrorCode) 
		{
			if (ErrorCode == LANSALIN_ERROR_CODE.UNKNOWN_ERROR || ErrorCode.IsLogout()) 
			{
				D.NeverHere();
				return;
			}
			myChatOutput.Add(ChatOutputStruct.NewSysMsg(ErrorCode.Enum2String()));
		}
        protected override void ClientRecv_ErrorCodeLogout(LANSALIN_ERROR_CODE ErrorCode) 
		{
            // After the reconnect window has stopped, further local-disconnect logouts are ignored
            // silently. AllowReconnect has already posted its warning at that point.
            if (reconnectWindow.Stopped && ErrorCode == LANSALIN_ERROR_CODE.LOGOUT_LOCAL_DISCONNECTED)
            {
                return;
            }

            // Only a student who is not closing the app and not already marked disconnected
            // retries automatically on a local disconnect. If Reconnect throws, a disconnect
            // message is posted instead of an exit.
            if (Config.IsTeacher == false
                && Config.UserClosing == false
				&& myDisconnected == false 
                && ErrorCode == LANSALIN_ERROR_CODE.LOGOUT_LOCAL_DISCONNECTED) 
			{				
				try 
				{
					Reconnect();
                }
				catch(Exception)
                {
					myChatOutput.Add(ChatOutputStruct.NewDisconnect(ErrorCode));
				}
				return;
                
            }
			// Any code that reaches this point must be a logout other than UNKNOWN_ERROR. Such a
			// code marks the client disconnected and posts an exit.
			if (ErrorCode == LANSALIN_ERROR_CODE.UNKNOWN_ERROR || ErrorCode.IsLogout() == false) 
			{
				D.NeverHere();
				return;
			}
			myDisconnected = true;
			myChatOutput.Add(ChatOutputStruct.NewExit(ErrorCode));
		}
        public override void ClientRecv_Chat(UInt32 UserKey, Int64 Ticks, Byte[] BytesStr) 
		{
			myChatOutput.Add(ChatOutputStruct.NewChat(this, UserKey, Ticks, BytesStr));
		}
        public override void ClientRecv_Whisper(UInt32 Sender, UInt32 Receiver, Int64 Ticks, Byte[] BytesStr) 
		{
			myChatOutput.Add(ChatOutputStruct.NewWhisper(this, Sender, Receiver, Ticks, BytesStr));
		}
        public override void ClientRecv_Notice(String msg) 
		{
			myChatOutput.Add(ChatOutputStruct.NewNoitce(msg));
		}
        protected override void ClientRecv_SysMsg(String msg) 
		{
			myChatOutput.Add(ChatOutputStruct.NewSysMsg(msg));
		}
        protected override void ClientRecv_SysCmd(CHAT_COMMAND cmd) 
		{
			if (cmd == CHAT_COMMAND.CASTER_ON) 
			{
				myChatOutput.Add(ChatOutputStruct.NewOnlyType(CHAT_OUTPUT_CODE.CASTER_INVITATION));
			} else if (cmd == CHAT_COMMAND.TEACHER_SUB_SET) 
			{
				myChatOutput.Add(ChatOutputStruct.NewOnlyType(CHAT_OUTPUT_CODE.TEACHER_SUB_SET));
			} else if (cmd == CHAT_COMMAND.TEACHER_SUB_OFF) 
			{
				myChatOutput.Add(ChatOutputStruct.NewOnlyType(CHAT_OUTPUT_CODE.TEACHER_SUB_OFF));
			}
		}
        protected override void ClientRecv_UserInfo(ClientUserStruct user) 
		{
			// A kicked flag on the user whose alias matches ours ends our session with
			// LOGOUT_KICKED, and no user-info event is posted for it.
			if (string.Equals(user.UserAlias, MyUserAlias) && user.kicked) 
			{
				myChatOutput.Add(ChatOutputStruct.NewExit(LANSALIN_ERROR_CODE.LOGOUT_KICKED));
				return;
			}
			// Entries keyed UInt32.MaxValue - 1 and watcher-level users never produce user-info
			// events.
			if (user.UserKey == UInt32.MaxValue - 1 ||user.UserLevel == USER_LEVEL_CODE.WATCHER) { return; }  			
			myChatOutput.Add(ChatOutputStruct.NewUserInfo(this, user.UserKey));
			// Our own promotion to sub-teacher also posts TEACHER_SUB_SET, which is the same event
			// the TEACHER_SUB_SET chat command raises.
			if (user.UserKey == MyUserKey && user.UserLevel == USER_LEVEL_CODE.SUB_TEACHER) 
			{
				myChatOutput.Add(ChatOutputStruct.NewOnlyType(CHAT_OUTPUT_CODE.TEACHER_SUB_SET));
			}
		}
        protected override void ClientRecv_LectureInfo() 
		{
			myChatOutput.Add(ChatOutputStruct.NewOnlyType(CHAT_OUTPUT_CODE.NO_ARG_START));
		}
        /// <summary>
        /// Rescans the whole caster table each time. It records our own slot (the last match wins,
        /// and the result is MaxValue if there is none). It also empties the buffers of empty or
        /// disconnected slots, so no stale audio is played, and clears the bitmap cache when slot 0
        /// is disconnected.
        /// </summary>
        protected override void ClientRecv_CasterInfo() 
		{
			UInt16 casterPos = UInt16.MaxValue;
			for (UInt16 i = 0; i < CasterUserKeys.Length; i++) 
			{
				ClientCasterStruct cs = CasterUserKeys[i];
				if (cs.UserKey == MyUserKey) 
				{
					casterPos = i;
				}
				if (cs.UserKey == UInt32.MaxValue || cs.Connected == false) 
				{
					CasterOutStruct casterOut = null;
					bool doClear = false;
					lock (LOCK_CASTER_OUT) 
					{
						doClear = myCasterOut.TryGetValue(i, out casterOut);
					}					
					if (doClear) 
					{
						D.Assert(casterOut != null);
						casterOut?.Clear();
					}
				}
                if (i == 0 && cs.Connected == false)
                {
                    myBitmapCache.Clear();
                }
            }
			myCasterPos = casterPos;
			myChatOutput.Add(ChatOutputStruct.NewOnlyType(CHAT_OUTPUT_CODE.CASTER_INFO));
		}
        public override void ClientRecv_AudioVideoScreen(TOKEN_ID TokId, Byte[] bytes) 
		{
			// Every audio, video, screen and whiteboard packet begins with a 16-bit caster
			// position.
			GetBuffer buf = new GetBuffer(bytes);
			UInt16 CasterPos = buf.Get16u();
			switch (TokId) 
		    {
				case TOKEN_ID.AUDIO: 
				{
					// The audio layout is position, code, data type and 64-bit ticks, followed by
					// the payload. Those headers take 2+2+2+8 = 14 bytes, so a 14-byte packet has
					// no payload and is rejected below.
					PACKET.AUDIO_VIDEO_CODE code = (PACKET.AUDIO_VIDEO_CODE)buf.Get16u();
					if (code == PACKET.AUDIO_VIDEO_CODE.DATA) 
					{
						UInt16 AudioDataType = buf.Get16u();
						Int64 ticks = buf.Get64();
						if (bytes.Length == buf.BufferOffset) 
						{
							D.NeverHere();
							return;
						}
						ReceiveAudio(CasterPos, (PACKET.AUDIO_DATA_CODE)AudioDataType, ticks, bytes, buf.BufferOffset);
                    } else 
					{
						D.NeverHere();
					}
					return;
				}
				case TOKEN_ID.VIDEO:
					{						
						return;
					}
				case TOKEN_ID.SCREEN: 
				{
					// The cache receives the whole packet, including the leading caster position,
					// because the reader's offset is not passed along.
					myBitmapCache.Enqueue(bytes);
					return;
				}
				case TOKEN_ID.WHITEBOARD: 
				{
					ReceiveWhiteBoard(buf);
					return;
				}
				default: 
				{
					D.NeverHere();
					return;
				}
		    }
		}
        private void ReceiveAudio(UInt16 CasterPos, PACKET.AUDIO_DATA_CODE DataCode, Int64 ticks, Byte[] bytes, Int32 offset) 
		{
			// The position must index both the caster table and the decoder array. Packets for
			// empty or disconnected slots are then dropped without any decoding.
			if (CasterUserKeys == null || CasterPos >= CasterUserKeys.Length || CasterPos >= myDecoders.Length) 
			{
				D.NeverHere();
				return;
			}
			ClientCasterStruct cs = CasterUserKeys[CasterPos];
			if (cs.UserKey == UInt32.MaxValue || cs.Connected == false) 
			{
				return;
			}
			// Copies only the payload that follows the 14-byte header.
			Byte[] arrCodec = new Byte[bytes.Length - offset];
			Array.Copy(bytes, offset, arrCodec, 0, arrCodec.Length);
			Byte[] decoded;
			switch(DataCode) 
			{		        
                case PACKET.AUDIO_DATA_CODE.WAVE_48000_16_1:
					// Raw 48 kHz 16-bit mono PCM is stored as received. Opus payloads go through
					// the decoder belonging to that slot.
					decoded = arrCodec;		        			
					break;
				case PACKET.AUDIO_DATA_CODE.OPUS_48000_16_1:
					decoded = myDecoders[CasterPos].Decode(arrCodec);
					break;
				default:
					D.NeverHere(DataCode.ToString());
					return;
			}			
			CasterOutStruct casterOut = null;
			bool doPut = false;
			// Only the dictionary lookup happens under LOCK_CASTER_OUT. PutAudio then takes the
			// buffer's own lock.
			lock (LOCK_CASTER_OUT) 
			{
				doPut = myCasterOut.TryGetValue(CasterPos, out casterOut);
			}
			if (doPut) 
			{
				D.Assert(casterOut != null);
				casterOut?.PutAudio(ticks, decoded);
			}
		}
        /// <summary>
        /// Reads records until the buffer is exhausted, and each record starts with a 16-bit code.
        /// A code with MOUSE_DOWN_FLAG is followed by x, y, dot size and color. Move and up records
        /// carry x and y. Text records carry text, font, size, color, x and y. Clear and undo
        /// records carry nothing.
        /// </summary>
        private void ReceiveWhiteBoard(GetBuffer buf) 
		{
            while (buf.Remain > 0) 
			{
				MouseBoardFlagStruct data = new MouseBoardFlagStruct();
				data.type = (PACKET.WHITEBOARD_CODE)buf.Get16u();
				if ((data.type & PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FLAG) != 0) 
				{					
					data.pt.X = buf.Get16();
					data.pt.Y = buf.Get16();					
					data.DotSize = buf.GetByte();
					data.color = buf.Get32();
				}
				else 
				{
					switch (data.type) 
					{
						case PACKET.WHITEBOARD_CODE.CLEAR_WHITEBOARD:
						case PACKET.WHITEBOARD_CODE.UNDO_WHITEBOARD: {
							break;
						}
						case PACKET.WHITEBOARD_CODE.MOUSE_MOVE:
						case PACKET.WHITEBOARD_CODE.MOUSE_UP: {
							data.pt.X = buf.Get16();
							data.pt.Y = buf.Get16();
							break;
						}
						case PACKET.WHITEBOARD_CODE.ADD_TEXT_LINE: {
							data.txt = buf.GetStr16();
							data.FontName = buf.GetStr16();
							data.DotSize = buf.GetByte();
							data.color = buf.Get32();
							data.pt.X = buf.Get16();
							data.pt.Y = buf.Get16();
							break;
						}
						case PACKET.WHITEBOARD_CODE.INVALID: 
						{
                            // An INVALID record ends parsing of this packet. Records already
                            // queued from it are kept.
                            D.NeverHere();                        
							return;
                        }
                    }
				}
				// Each record is queued under the lock as soon as it is parsed, and the list is
				// created on the first record.
				lock (LOCK_WHITEBOARD) 
				{
					if (myWhiteBoardQueue == null) 
					{
						myWhiteBoardQueue = new LinkedList<MouseBoardFlagStruct>();
					}
					myWhiteBoardQueue.AddLast(data);
				}
			}
		}

		#endregion
		#region get

		public bool IsReady => myIsReady;
		public bool AmICaster => myCasterPos != UInt16.MaxValue;
        public TimeSpan MyOnAirTime 
		{
			get 
			{
				if (myOnAirTime != long.MaxValue) 
				{
					// Reports the elapsed time since EnqueueAudio first queued audio, or zero if
					// it never has.
					return Utils.MilliSec2TimeSpan(Utils.AppMilliSec - myOnAirTime);
				}
				return TimeSpan.Zero;
			}
		}     
		public Grabber GetGrabber() 
		{
			return myGrabber;
		}
        public AudioVideoOutStruct GetAudioVideoOut(UInt16 CasterPos) 
		{
			try {
				// Returns null for an empty slot and for our own slot, so a caster never gets its
				// own audio back.
				if (CasterUserKeys[CasterPos].UserKey != UInt32.MaxValue && CasterUserKeys[CasterPos].UserKey != MyUserKey) 
				{
					CasterOutStruct casterOut = null;
					bool ok = false;
					lock (LOCK_CASTER_OUT) 
					{
						ok = myCasterOut.TryGetValue(CasterPos, out casterOut);
					}
					if (ok) 
					{
						D.Assert(casterOut != null);
						if (casterOut == null) { return null; }
					}					
					UInt32 UserKey = CasterUserKeys[CasterPos].UserKey;					
					// The buffer hands over its pending video and audio and resets them to null,
					// so each chunk is returned only once.
					casterOut.GetAudioVideo(out TicksVideo Video, out LinkedList<TicksAudio> Audio);

                    AudioVideoOutStruct audioVideo;
                    // Above normal VOD speed, each audio chunk is rebuilt through
                    // ApplyAudio16Speed, and chunks with null data are dropped. If any conversion
                    // throws, Clear has not yet run, so the original unchanged list is returned.
                    if (!Utils.IsListEmpty(Audio) && mySession.VodPlaySpeed > 1f)
                    {
                        try
                        {
                            var ladAudio = new LinkedList<TicksAudio>();
                            foreach (var item in Audio)
                            {
                                if (item.Data != null)
                                {
                                    var vod = Utils.ApplyAudio16Speed(item.Data, mySession.VodPlaySpeed);
                                    ladAudio.AddLast(new TicksAudio(item.Ticks, vod));
                                }
                            }
                            Audio.Clear();
                            Audio = ladAudio;
                        }
                        catch(Exception e)
                        {
                            D.Dump(D.LEVEL.ERROR, e);
                        }
                    }
                    audioVideo = new AudioVideoOutStruct(UserKey, Video, Audio);
					return audioVideo;
				}
			}catch(Exception ex) { D.Dump(D.LEVEL.ERROR, ex); } 
			return null;
		}
		public WhiteBoard GetWhiteBoard => myWhiteBoard;
		public bool Need2Decode => myBitmapCache.Need2Decode;
		public void Request2DecodeScreenOut() 
		{
			myBitmapCache.Request2Decode();
		}
        /// <summary>
        /// A new bitmap from the cache replaces and disposes the previous screen. Whiteboard
        /// records are then replayed, and a composite is built only when the screen or overlay
        /// changed or force is set. The composite may wrap null when no screen exists yet.
        /// </summary>
        public BitmapOutStruct GetScreenOut(bool force) 
		{
			BitmapOutStruct bmp = myBitmapCache.GetBitmap();
			bool screen = false, whiteboard = false;
			if (null != bmp) 
			{
				screen = true;
				Utils.SafeDispose(ref myLastScreenBitmap);
				if (null == bmp.Bitmap) 
				{
					myLastScreenBitmap = null;
				} else 
				{
					myLastScreenBitmap = bmp.Bitmap;
				}
			}
			whiteboard = WhiteBoardQueue2WhiteBoard();			
			if (screen | whiteboard | force) 
			{
				PortBitmap pb = CombineScreenOut();
                return new BitmapOutStruct(pb);
            }
			return null;
		}
		/// <summary>
		/// Takes the pending list under the lock and replays it outside the lock, so the receive
		/// thread can keep queueing. The return value is true only when the overlay bitmap was
		/// redrawn.
		/// </summary>
		private Boolean WhiteBoardQueue2WhiteBoard() 
		{
			bool updated = false;
			if (myWhiteBoard == null) 
			{
				myWhiteBoard = new WhiteBoard(PortBitmap.FromBitmap(LansaLinRes.mouse_cursor));
			}
			LinkedList<MouseBoardFlagStruct> ladWhiteBoardOnce = null;
			lock (LOCK_WHITEBOARD) 
			{
				if (myWhiteBoardQueue != null) 
				{
					ladWhiteBoardOnce = myWhiteBoardQueue;
					myWhiteBoardQueue = null;
				}
			}
			if (ladWhiteBoardOnce != null) 
			{
				foreach (MouseBoardFlagStruct data in ladWhiteBoardOnce) 
				{
					if ((data.type & PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FLAG) != 0) 
					{
						// Recovers the drawing style by clearing the mouse-down flag bit and
						// keeping the low byte of the code.
						DrawStyleType style = (DrawStyleType)(byte)((UInt16)data.type & ~(UInt16)PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FLAG);
						myWhiteBoard.MouseDown(data.pt, style, data.DotSize, Color.FromArgb(data.color));
						continue;
					}
					switch (data.type) 
					{
						case PACKET.WHITEBOARD_CODE.CLEAR_WHITEBOARD: {
							myWhiteBoard.ClearWhiteBoard();
							continue;
						}
						case PACKET.WHITEBOARD_CODE.UNDO_WHITEBOARD: {
							myWhiteBoard.UndoWhiteBoard();
							continue;
						}
						case PACKET.WHITEBOARD_CODE.MOUSE_MOVE: {
							myWhiteBoard.MouseMove(data.pt);
							continue;
						}
						case PACKET.WHITEBOARD_CODE.MOUSE_UP: {
							myWhiteBoard.MouseUp(data.pt);
							continue;
						}
						case PACKET.WHITEBOARD_CODE.ADD_TEXT_LINE: {
							myWhiteBoard.AddTextLine(data.txt, data.FontName, data.DotSize, Color.FromArgb(data.color), data.pt);
							continue;
						}
					    default: {
							D.NeverHere();
							continue;
						}
                    }
				}
				updated = true;
			}
			ladWhiteBoardOnce = null;
			if (updated) 
			{				
				// Replayed records update the whiteboard model even when no screen exists, but the
				// overlay is only rendered once a screen bitmap is present.
				if (myLastScreenBitmap == null) 
				{
					return false;
				}
			}
			if (myLastScreenBitmap == null || myLastScreenBitmap.Size.IsEmpty) 
			{
				Utils.SafeDispose(ref myLastWhiteBoardBitmap);
				return false;
			}			
			if (myLastWhiteBoardBitmap != null) 
			{				
				// The overlay must match the screen size. For example, a 1024x768 overlay under a
				// new 1280x720 screen is disposed, and a fresh 1280x720 overlay is created, which
				// forces a redraw.
				if (myLastWhiteBoardBitmap.Size.IsEmpty || !(myLastWhiteBoardBitmap.Size.Equals(myLastScreenBitmap.Size))) 
				{
					Utils.SafeDispose(ref myLastWhiteBoardBitmap);
				}				
			}
			if (myLastWhiteBoardBitmap == null) 
			{
				myLastWhiteBoardBitmap = new PortBitmap(myLastScreenBitmap.Width, myLastScreenBitmap.Height, PortBitmap.PortPixelFormat.Format32bppArgb);
				updated = true;
			}
			// With no new records and no resize, the overlay is redrawn only when IsCursorOut
			// reports true.
			if (!updated) 
			{
				updated = myWhiteBoard.IsCursorOut;
			}
			if (updated) 
			{
				myWhiteBoard.UpdateBitmap(myLastWhiteBoardBitmap, true);
			}
			return updated;
		}
        /// <summary>
        /// Clones the last screen to 32bpp ARGB and copies the overlay onto it at the origin. The
        /// caller owns the result. On failure the clone is disposed and null is returned.
        /// </summary>
        private PortBitmap CombineScreenOut() 
		{
			PortBitmap pbScreen = null;
			try 
			{
				if (myLastScreenBitmap == null || myLastScreenBitmap.Size.IsEmpty) 
				{
					return null;
				}
				pbScreen = PortBitmap.BitmapClone(myLastScreenBitmap, PortBitmap.PortPixelFormat.Format32bppArgb);
				if (myLastWhiteBoardBitmap != null) 
				{
					if (!myLastWhiteBoardBitmap.Size.IsEmpty) 
					{
						PortBitmap.BitmapCopyTo(myLastWhiteBoardBitmap, pbScreen, 0, 0);
					}
				}
				return pbScreen;
			}catch(Exception ex) 
			{
				D.Dump(D.LEVEL.ERROR, ex);
				Utils.SafeDispose(ref pbScreen);
				return null;
			}			
		}
		/// <summary>
		/// myWhiteBoard is created lazily by the replay in GetScreenOut, so this method needs that
		/// replay to have run first.
		/// </summary>
		public void WhiteBoardUpdate(PortBitmap bmp, Boolean clear = true) 
		{
			myWhiteBoard.UpdateBitmap(bmp, clear);
		}
		public LinkedList<ChatOutputStruct> GetChats() 
		{
			return myChatOutput.GetAll();
		}					
		public Int32 VodPlayLength => mySession.VodPlayLength;
        public Int32 VodPlayFullLength => mySession.VodPlayFullLength;
        public Int32 VodPlayBackTime 
		{
			get => mySession.VodPlayBackTime;
            set => mySession.VodPlayBackTime = value;
        }
		public float VodPlaySpeed 
		{
			get => mySession.VodPlaySpeed;
			set => mySession.VodPlaySpeed = value;
		}
        public Boolean VodPlayPause 
		{
			get => mySession.VodPlayPause;
			set => mySession.VodPlayPause = value;
		}

		#endregion

		#region send
		public void SendChat(String str) 
		{
			if (string.IsNullOrEmpty(str)) return;
			// Messages starting with //bitmap or //bmp are handled locally: a teacher's grabber
			// saves a bitmap, and nothing is sent to the server.
			if (StringLib.StrEqualsLeft(str, "//bitmap", false) || StringLib.StrEqualsLeft(str, "//bmp", false)) 
			{
				Grabber grab = GetGrabber();
				if (grab != null) 
				{
					grab.SaveBitmap();
				}
                return;
			}
			// Chat is sent only while our own alias resolves to a known user.
			ClientUserStruct user = FindUser(MyUserAlias);
			if (user == null) return;			
			mySession.SendChat(MyUserKey, str.StrToBytes());
		}
		public void SendCommand(CHAT_COMMAND cmd, String arg = null) 
		{
			// A command becomes chat text, optionally followed by a space and the argument, and
			// then goes through the same path as typed chat.
			string command = CHAT_COMMAND_STR.GetStr(cmd);
			if (string.IsNullOrEmpty(arg)) 
			{
				this.SendChat(command);
			} else 
			{
				this.SendChat(command + " " + arg);
			}
		}
        /// <summary>
        /// Reads the buffer as 16-bit little-endian PCM. noSoundCount actually counts samples
        /// outside -256 to 256. The return value is the peak level as a percentage:
        /// abs(v)*200/32767 capped at 100, so 8192 gives 50 and 20000 gives 100.
        /// </summary>
        public Int32 EnqueueAudio(Byte[] audio) 
		{
			if (Utils.IsArrayEmpty(audio)) 
			{
				D.Write(D.LEVEL.DEBUG, "audio is empty");
				return 0;
			}
			if (myCasterPos == UInt16.MaxValue) 
			{
				D.Write(D.LEVEL.DEBUG, "송출 권한 없음");
				return 0;
			}
			if (audio.Length % 6 != 0) 
			{
				D.NeverHere();
			}
			Int32 noSoundCount = 0;
			Int32 perOfVol = 0;
			for (Int32 i = 0; i < audio.Length / 2; i++) 
			{
				Int16 v16 = (Int16)((audio[i * 2] & 0xFF) | ((audio[(i * 2) + 1] & 0xFF) << 8));
				if (v16 < -256 || 256 < v16) 
				{
					noSoundCount++;
				}
				Int32 perOf = Math.Min(100, (Math.Abs((Int32)v16) * 100 * 2) / Int16.MaxValue);
				perOfVol = Math.Max(perOf, perOfVol);
			}
			Boolean EnqueueAudio = false;
			// Any loud sample sends the buffer and refreshes the timestamp. A fully quiet buffer
			// is still sent while GetElapsedNow of that timestamp is under 1000. Otherwise the
			// buffer is dropped and 0 is returned.
			if (noSoundCount >= 1) 
			{
				EnqueueAudio = true;
				mySendAudioLastTick = DateTime.Now;
			}
			if (EnqueueAudio || mySendAudioLastTick.GetElapsedNow() < 1000) 
			{
				mySession.SendQueue.EnqueueAudio(myCasterPos, audio);
				if (myOnAirTime == long.MaxValue) 
				{
					myOnAirTime = Utils.AppMilliSec;
				}
			} else {
				perOfVol = 0;
			}
			return perOfVol;
		}
        public void EnqueueScreenControlClear() 
		{
			mySession.SendQueue.EnqueueScreenClear();
		}
        public void EnqueueScreenControlSingleImage(byte[] bytes) 
		{
			mySession.SendQueue.EnqueueScreenControlManually(PACKET.SCREEN_CONTROL_CODE.SINGLE_IMAGE, bytes);
		}
		public void EnqueueWhiteBoard(Queue<MouseBoardDataStruct> wbs) 
		{
			mySession.SendQueue.EnqueueWhiteBoard(wbs);
		}
		public void EnqueueScreenBitmap(Bitmap bmp16) 
		{
			mySession.SendQueue.EnqueueScreenBitmap(bmp16);
		}

        #endregion

		/// <summary>
		/// Buffers one caster's output behind its own lock. It holds two independent pairs, an
		/// untimed video and audio pair and a ticks-stamped pair, and each overload touches only
		/// its own pair. The getters hand ownership to the caller and reset the fields. Putting new
		/// video first disposes the bitmaps already held.
		/// </summary>
		private class CasterOutStruct 
		{
			private readonly object LOCK_OBJ;
			private BitmapOutStruct myVideo;
			private LinkedList<Byte[]> myAudioQueue;
			private TicksVideo myTicksVideo;
			private LinkedList<TicksAudio> myTicksAudioQueue;

			public CasterOutStruct() 
			{
				LOCK_OBJ = new object();
				myVideo = null;
				myAudioQueue = null;
				myTicksVideo = null;
				myTicksAudioQueue = null;
			}
			public void Clear() 
			{
				lock (LOCK_OBJ) 
				{
					ClearVideo();
					Utils.SafeClear(ref myAudioQueue);
					Utils.SafeClear(ref myTicksAudioQueue);
				}
			}
			public void GetAudioVideo(out BitmapOutStruct Video, out LinkedList<Byte[]> Audio) 
			{
				lock (LOCK_OBJ) 
				{
					Video = myVideo;
					Audio = myAudioQueue;
					myVideo = null;
					myAudioQueue = null;
				}
			}
			public void GetAudioVideo(out TicksVideo Video, out LinkedList<TicksAudio> Audio) 
			{
				lock (LOCK_OBJ) 
				{
					Video = myTicksVideo;
					Audio = myTicksAudioQueue;
					myTicksVideo = null;
					myTicksAudioQueue = null;
				}
			}
			public void PutVideo(BitmapOutStruct Video) 
			{
				lock (LOCK_OBJ) 
				{
					ClearVideo();
					myVideo = Video;
				}
			}
			public void PutVideo(Int64 Ticks, BitmapOutStruct Video) 
			{
				lock (LOCK_OBJ) 
				{
					ClearVideo();
					myTicksVideo = new TicksVideo(Ticks, Video);
				}
			}
			public void PutAudio(Byte[] audio) 
			{
				lock (LOCK_OBJ) 
				{
					if (myAudioQueue == null) 
					{
						myAudioQueue = new LinkedList<Byte[]>();
					}
					myAudioQueue.AddLast(audio);
				}
			}
			public void PutAudio(Int64 Ticks, Byte[] audio) 
			{
				lock (LOCK_OBJ) 
				{
					if (myTicksAudioQueue == null) 
					{
						myTicksAudioQueue = new LinkedList<TicksAudio>();
					}
					myTicksAudioQueue.AddLast(new TicksAudio(Ticks, audio));
				}
			}
			/// <summary>
			/// Disposes the bitmaps of both video fields, each inside its own try block, so a
			/// failure on one does not prevent disposing the other.
			/// </summary>
			private void ClearVideo() 
			{
				try 
				{
					if (myVideo != null) 
					{
						IDisposable bitmap = myVideo.Bitmap;
						Utils.SafeDispose(ref bitmap);
					}
				} catch (Exception ex) 
				{
					D.Dump(D.LEVEL.ERROR, ex);
				}
				try 
				{
					if (myTicksVideo != null) 
					{
						IDisposable ticksBitmap = myTicksVideo.Data.Bitmap;
						Utils.SafeDispose(ref ticksBitmap);
					}
				} catch (Exception ex) 
				{
					D.Dump(D.LEVEL.ERROR, ex);
				}
			}
		}
    }
}
