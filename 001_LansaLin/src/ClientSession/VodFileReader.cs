/*
 * Opens a recording from a local path or an http/https URL and validates its header in DoHeader.
 * DoHeader also reports the fixed playback login and the recorded users to the IClient. Play reads
 * records up to a playback time and buffers media, screen, whiteboard, lecture and caster data in
 * DoPacket, then hands the buffers to the client in a fixed order and clears them. Seeking with
 * keyframes first jumps to the nearest indexed position and resets every user's connected state.
 * DoHeader must succeed before Play or UpdatePlayLength, since it creates the reader and keyframe
 * index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LansaLin.Client;

namespace LansaLin.ClientSession
{
    class VodFileReader : DisposableClass
    {
        /// <summary>
        /// Sorted by key so that the position in a USER_CONNECT flag array maps to users in
        /// ascending UserKey order.
        /// </summary>
        SortedDictionary<uint, ClientUserStruct> myUsers = new SortedDictionary<uint, ClientUserStruct>();

        IClient myClient;
        string myFileName;
        BinaryReader myReader = null;
        UrlDownload myUrlDownload = null;
        List<KeyFrameStruct> myKeyFrames;
        private bool myLastSnapshot;
        long myDataStart = 0;

        long myRecordingStartChatTicks;

        long myOldFileSize = long.MinValue;
        public int myFullPlayLength = 0;
        public int myCurrPlayLength = 0;

        long myFileFullSize;
        public VodFileReader(IClient client, string Filename)
        {
            myClient = client;
            myFileName = Filename;
        }
            
        /// <summary>
        /// One-record lookahead: a record read but later than the requested time is held here so
        /// the next Play resumes with it; Int32.MinValue means nothing is pending and myLastFilePos
        /// is where the next record starts.
        /// </summary>
        int myLastPacketTime = Int32.MinValue;
        long myLastFilePos = long.MinValue;
        byte[] myLastPacketBytes = null;

        LectureInfoStruct mySavedLectureInfo;
        ClientCasterStruct[] mySavedCasters;


        Dictionary<ushort, LinkedList<byte[]>> mySavedVideos = new Dictionary<ushort, LinkedList<byte[]>>();
        Dictionary<ushort, LinkedList<byte[]>> mySavedAudios = new Dictionary<ushort, LinkedList<byte[]>>();
        SortedDictionary<int, byte[]> mySavedScreen = new SortedDictionary<int, byte[]>();
        LinkedList<byte[]> mySavedWhiteBoard = new LinkedList<byte[]>();
       

        protected override void FreeRessources()
        {
            Utils.SafeDispose(ref myReader);
            Utils.SafeDispose(ref myUrlDownload);
        }
        /// <summary>
        /// Cached lecture and caster info go out once, then video per caster, audio (only when not
        /// seeking), screen packets in key order and whiteboard packets in recorded order. Every
        /// buffer is emptied afterward. Video delivery errors are logged so one bad frame does not
        /// stop the rest.
        /// </summary>
        public bool Play(int PlayBackTime, bool UseKeyFrame)
        {
            bool FoundPlayBackTime = _Play(PlayBackTime, UseKeyFrame);
            if (mySavedLectureInfo != null)
            {
                myClient.ClientRecv_LectureInfo(mySavedLectureInfo);
                mySavedLectureInfo = null;
            }
            if (mySavedCasters != null)
            {
                myClient.ClientRecv_CasterInfo(mySavedCasters);
                mySavedCasters = null;
            }
            if(UseKeyFrame)
            {
                if (mySavedVideos.Count > 0)
                {
                    // Sends the first enumerated caster's first buffered frame ahead of the rest,
                    // as its first 19 bytes followed by eight zero bytes.
                    var firstvideo = mySavedVideos.First();
                    byte[] bytes = firstvideo.Value.First();

                    var zero = BitConverter.GetBytes(0);
                    var vod = bytes.Take(19).Concat(zero).Concat(zero).ToArray();
                    try
                    {
                        myClient.ClientRecv_AudioVideoScreen(TOKEN_ID.VIDEO, vod);
                    }
                    catch (Exception ex)
                    {
                        D.Write(D.LEVEL.CRITICAL, ex.ToString());
                    }
                }
            }

            foreach (var Key_ListBytes in mySavedVideos)
            {
                foreach (var bytes in Key_ListBytes.Value)
                {
                    var bytes2 = bytes;
                    try
                    {
                        myClient.ClientRecv_AudioVideoScreen(TOKEN_ID.VIDEO, bytes2);
                    }
                    catch (Exception ex)
                    {
                        D.Write(D.LEVEL.CRITICAL, ex.ToString());
                    }
                }
            }

            mySavedVideos.Clear();
            // Audio buffered while seeking is discarded rather than played.
            if(!UseKeyFrame)
            {
                foreach (var Key_ListBytes in mySavedAudios)
                {
                    foreach (var bytes in Key_ListBytes.Value)
                    {
                        var bytes2 = bytes;
                        myClient.ClientRecv_AudioVideoScreen(TOKEN_ID.AUDIO, bytes2);
                    }
                }
            }
            
            mySavedAudios.Clear();

            // Keys order the screen: 0 for size/refresh/start, 1 plus the part index for parts,
            // int.MaxValue for the end marker, so the end arrives last.
            foreach (var Key_ListBytes in mySavedScreen)
            {
                myClient.ClientRecv_AudioVideoScreen(TOKEN_ID.SCREEN, Key_ListBytes.Value);
            }
            mySavedScreen.Clear();
            foreach (var item in mySavedWhiteBoard)
            {
                myClient.ClientRecv_AudioVideoScreen(TOKEN_ID.WHITEBOARD, item);
            }
            mySavedWhiteBoard.Clear();
            return FoundPlayBackTime;
        }
        bool _Play(int PlayBackTime, bool UseKeyFrame)
        {            
            // Seeking drops any pending record and restarts at the chosen keyframe.
            if (UseKeyFrame)
            {
                GoToPlayBackTime(PlayBackTime);
                ClearLastPacket();
            }
            try
            {
                while (true)
                {
                    // Records occupy the stream up to 20 bytes before the declared size; reaching
                    // that point with nothing pending ends playback with true.
                    if (myLastPacketTime == Int32.MinValue && myLastFilePos == myFileFullSize - 20)
                    {
                        return true;
                    }
                    var lastTime = (int)myLastPacketTime;
                    if (myLastPacketTime == Int32.MinValue)
                    {
                        myReader.BaseStream.Seek(myLastFilePos, SeekOrigin.Begin);
                        long elapsed;
                        var bytes = RecordingFormat.ReadRecord(myReader, out elapsed, out myLastSnapshot);
                        // checked makes an elapsed value beyond int range throw instead of
                        // wrapping.
                        lastTime = checked((int)elapsed);
                        myLastPacketTime = lastTime;
                        myLastPacketBytes = bytes;
                    }
                    // A later record stays pending and the method returns false.
                    if (lastTime > PlayBackTime)
                    {
                        return false;
                    }
                    // Snapshot records are skipped during normal playback and applied only while
                    // seeking with keyframes.
                    if (!myLastSnapshot || UseKeyFrame)
                    {
                        DoPacket(myLastPacketBytes, UseKeyFrame);
                    }
                    ClearLastPacket();
                }
            }
            catch (EndOfStreamException)
            {
                // A stream that ends mid-record surfaces as InvalidDataException instead of
                // EndOfStreamException.
                throw new InvalidDataException("Truncated recording during playback.");
            }

        }

        void GoToPlayBackTime(int PlayBackTime)
        {
            // Binary search for the last keyframe with elapsed at or below the target. For elapsed
            // values [0, 5000, 10000] and target 7000, current ends at 1. If no keyframe
            // qualifies, playback starts at myDataStart.
            int lo = 0;
            int hi = myKeyFrames.Count - 1;
            int current = -1;
            while (lo <= hi)
            {
                var mid = lo + (hi - lo) / 2;
                if (myKeyFrames[mid].elapsed <= PlayBackTime)
                {
                    current = mid;
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            myReader.BaseStream.Position = current < 0 ? myDataStart : myKeyFrames[current].FilePos1;
            // Every known user is reported as disconnected so the keyframe's USER_CONNECT data can
            // rebuild the state from scratch.
            foreach(var userStruct in myUsers.Values)
            {
                userStruct.Connected4Vod = false;
                myClient.ClientRecv_VodUserInfo(userStruct.UserKey, userStruct.UserAlias, userStruct.UserLevel, userStruct.LoginTime, false);
            }
        }


        void ClearLastPacket()
        {
            myLastPacketTime = Int32.MinValue;
            myLastPacketBytes = null;
            // Takes the reader's current position as the next record's start, so it must follow
            // any repositioning.
            myLastFilePos = myReader.BaseStream.Seek(0, SeekOrigin.Current);
        }

        private void DoPacket(byte[] bytes, bool KeyFrameEnabled)
        {
            var lsp = LansaLinPacket.FromBytes(bytes);
            switch (lsp.TokenId)
            {
                case TOKEN_ID.CHAT:
                    D.NeverHere();
                    break;
                case TOKEN_ID.VIDEO:
                    // Video and audio accumulate per caster position in read order until Play
                    // delivers them.
                    if (!mySavedVideos.ContainsKey(lsp.CasterPos))
                    {
                        mySavedVideos[lsp.CasterPos] = new LinkedList<byte[]>();
                    }
                    mySavedVideos[lsp.CasterPos].AddLast(bytes);
                    break;
                case TOKEN_ID.AUDIO:
                    if (!mySavedAudios.ContainsKey(lsp.CasterPos))
                    {
                        mySavedAudios[lsp.CasterPos] = new LinkedList<byte[]>();
                    }
                    mySavedAudios[lsp.CasterPos].AddLast(bytes);
                    break;
                case TOKEN_ID.SCREEN:
                    switch (lsp.ScreenCode)
                    {
                        case PACKET.SCREEN_CODE.CONTROL:
                            switch (lsp.ScreenControlCode)
                            {
                                // A refresh or new bitmap start discards earlier screen packets,
                                // keeping only the latest screen sequence.
                                case PACKET.SCREEN_CONTROL_CODE.REFRESH:
                                case PACKET.SCREEN_CONTROL_CODE.START_BITMAP_PART:
                                    mySavedScreen.Clear();
                                    mySavedScreen[0] = bytes;
                                    break;
                                case PACKET.SCREEN_CONTROL_CODE.END_BITMAP_PART:
                                    mySavedScreen[int.MaxValue] = bytes;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case PACKET.SCREEN_CODE.BITMAP_SIZE:
                            mySavedScreen[0] = bytes;
                            break;
                        case PACKET.SCREEN_CODE.BITMAP_PART_V2:
                            mySavedScreen[1 + lsp.BitmapPartIndex] = bytes;
                            break;
                    }
                    break;
                case TOKEN_ID.WHITEBOARD:
                    mySavedWhiteBoard.AddLast(bytes);
                    break;
                case TOKEN_ID.VOD_KEYFRAME:
                    if (KeyFrameEnabled)
                    {
                        DoVodKeyFrame(lsp);
                    }
                    break;
                case TOKEN_ID.VOD_CHAT:
                    DoChat(lsp);
                    break;
                case TOKEN_ID.VOD_CONTROL:
                    break;


                case TOKEN_ID.VOD_REDIRECT_URL:
                default:
                    D.NeverHere();
                    break;
            }

        }

        private void DoVodKeyFrame(LansaLinPacket lsp)
        {
            // Only USER_CONNECT is applied, with flag i going to the i-th user in ascending key
            // order; FILE_POSITIONS aborts playback and other codes are ignored.
            switch (lsp.VodKeyFrameCode)
            {
                case PACKET.TOKEN_VOD_KEYFRAME_ID.FILE_POSITIONS:
                    throw new InvalidDataException("Legacy keyframe references are not supported.");
                case PACKET.TOKEN_VOD_KEYFRAME_ID.USER_CONNECT:
                    var vpci = 0;
                    foreach (var kvp in myUsers)
                    {
                        ClientUserStruct user = kvp.Value;
                        user.Connected4Vod = lsp.VodUserConnectedArray[vpci];
                        myClient.ClientRecv_VodUserInfo(user.UserKey, user.UserAlias, user.UserLevel, user.LoginTime, user.connected);
                        ++vpci;
                    }
                    break;
            }

        }


        private void DoChat(LansaLinPacket lsp)
        {
            switch (lsp.VodChatCode)
            {
                case PACKET.VOD_CHAT_CODE.CHAT:
                    {
                        // Chat passes when its ticks are zero or negative, or at or after the
                        // recording start converted to local time; anything between is dropped.
                        if ((lsp.Ticks <= 0) || (lsp.Ticks >= myRecordingStartChatTicks))
                        {
                            myClient.ClientRecv_Chat(lsp.UserKey, lsp.Ticks, lsp.ChatBytes);
                        }
                        break;
                    }
                case PACKET.VOD_CHAT_CODE.USER_INFO:
                    {
                        myClient.ClientRecv_VodUserInfo(lsp.UserKey, lsp.UserAlias, lsp.UserLevel, DateTime.Now, lsp.connected);
                        break;
                    }
                case PACKET.VOD_CHAT_CODE.LECTURE_INFO:
                    {
                        // Lecture and caster info are only stored, and the latest wins; Play
                        // delivers them after reading stops.
                        mySavedLectureInfo = lsp.LectureInfo;
                        break;
                    }
                case PACKET.VOD_CHAT_CODE.CASTER_INFO:
                    {
                        mySavedCasters = lsp.Casters;
                        break;
                    }


                case PACKET.VOD_CHAT_CODE.CHAT_REPLY:
                case PACKET.VOD_CHAT_CODE.CHAT_PAGE:
                case PACKET.VOD_CHAT_CODE.WHISPER:
                case PACKET.VOD_CHAT_CODE.TITLE:
                case PACKET.VOD_CHAT_CODE.COMMAND:
                case PACKET.VOD_CHAT_CODE.SYS_MSG:
                default:
                    D.NeverHere();
                    break;
            }
        }

        public bool DoHeader()
        {
            string FullFilename;
                var StudentAlias = "";
                DateTime RecordingStartChat;
                try
                {
                    Uri url;
                    Stream stream;
                    // Only absolute http or https URLs are streamed; anything else is opened as a
                    // read-only local file, and any open failure is reported as
                    // NOT_FOUND_VOD_FILE.
                    if (Uri.TryCreate(myFileName, UriKind.Absolute, out url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
                    {
                        stream = new RecordingHttpStream(url);
                    }
                    else
                    {
                        stream = File.Open(myFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    myReader = new BinaryReader(stream, Encoding.UTF8);
                }
                catch
                {
                    myClient.ClientRecv_UserLoginFailed(LANSALIN_ERROR_CODE.NOT_FOUND_VOD_FILE);
                    return false; //실패        
                }
                myKeyFrames = new List<KeyFrameStruct>();
                try
                {
                    myReader.BaseStream.Seek(0, SeekOrigin.Begin);
                    string Signature = RecordingFormat.ReadText(myReader);
                    int Version = myReader.ReadInt32();
                    if (!string.Equals(Signature, "LANSALIN_VOD"))
                    {

                        myClient.ClientRecv_UserLoginFailed(LANSALIN_ERROR_CODE.NOT_VOD_FILE);
                        return false; //실패
                    }
                    // A wrong signature reports NOT_VOD_FILE and any version other than 6 reports
                    // VOD_OLD_VERSION; every later read or validation failure in this block also
                    // reports NOT_VOD_FILE.
                    if (Version != 6)
                    {
                        myClient.ClientRecv_UserLoginFailed(LANSALIN_ERROR_CODE.VOD_OLD_VERSION);
                        return false; //실패
                    }
                    FullFilename = RecordingFormat.ReadText(myReader);
                    StudentAlias = RecordingFormat.ReadText(myReader);
                    RecordingStartChat = DateTime.FromBinary(myReader.ReadInt64());
                    myRecordingStartChatTicks = RecordingStartChat.ToLocalTime().Ticks;
                    myFullPlayLength = checked((int)myReader.ReadInt64());
                    if (myFullPlayLength < 0) throw new InvalidDataException("Negative recording duration.");
                    myFileFullSize = myReader.ReadInt64();

                    myKeyFrames.Clear();
                    // At most 1000000 keyframes are read. Each must lie within the play length and
                    // the record area, with elapsed never decreasing and file position strictly
                    // increasing.
                    int key_frame_count = RecordingFormat.ReadCount(myReader, 1000000);
                    for (int kfi = 0; kfi < key_frame_count; ++kfi)
                    {
                        var keyFrame = new KeyFrameStruct();
                        keyFrame.elapsed = checked((int)myReader.ReadInt64());
                        keyFrame.FilePos1 = myReader.ReadInt64();
                        if (keyFrame.elapsed < 0 || keyFrame.elapsed > myFullPlayLength || keyFrame.FilePos1 < 0 || keyFrame.FilePos1 >= myFileFullSize - 20 || (kfi > 0 && (keyFrame.elapsed < myKeyFrames[kfi-1].elapsed || keyFrame.FilePos1 <= myKeyFrames[kfi-1].FilePos1))) throw new InvalidDataException("Invalid recording index.");
                        myKeyFrames.Add(keyFrame);
                    }

                    // Each user entry is a key, an alias used as both login id and nickname, and
                    // one level byte; a repeated key keeps the last entry.
                    myUsers.Clear();
                    var user_count = RecordingFormat.ReadCount(myReader, 100000);
                    for (var vpui = 0; vpui < user_count; ++vpui)
                    {
                        var UserKey = myReader.ReadUInt32();
                        var UserAlias = RecordingFormat.ReadText(myReader);
                        var UserLevel = (USER_LEVEL_CODE)myReader.ReadByte();

                        var ustr = new ClientUserStruct(UserKey, UserAlias, UserAlias);
                        ustr.UserLevel = UserLevel;
                        myUsers[UserKey] = ustr;
                    }

                    myDataStart = myReader.BaseStream.Position;
                    // Data starts right after the user table, and no keyframe may point before it.
                    foreach (var keyFrame in myKeyFrames) if (keyFrame.FilePos1 < myDataStart) throw new InvalidDataException("Index points into header.");
                    RecordingFormat.VerifyFooter(myReader, myDataStart, myFileFullSize);
                }
                catch
                {
                    myClient.ClientRecv_UserLoginFailed(LANSALIN_ERROR_CODE.NOT_VOD_FILE);
                    return false; //실패
                }


            // The header's student alias goes into the lecture-title argument and the full
            // filename into the teacher-alias argument of the login callback.
            myClient.ClientRecv_UserLogin(4294967294, "VOD재생", "VOD재생", USER_LEVEL_CODE.STUDENT, 4294967294, StudentAlias, FullFilename);
            foreach (var kvp in myUsers)
            {
                myClient.ClientRecv_VodUserInfo(kvp.Value.UserKey, kvp.Value.UserAlias, kvp.Value.UserLevel, kvp.Value.LoginTime, kvp.Value.connected);
            }

            ClearLastPacket();
            return true;
        }

        /// <summary>
        /// Recomputes only when the stream length changed. A length equal to the declared size
        /// gives the full length; otherwise the result is the elapsed value of the last keyframe
        /// the current length covers. For example, keyframes at positions 100, 9000 and 20000 with
        /// elapsed 0, 5000 and 10000 give 5000 for a length of 15000. Errors leave the previous
        /// value.
        /// </summary>
        public void UpdatePlayLength()
        {
            try
            {
                long newSize = myReader.BaseStream.Length;
                if (myOldFileSize == newSize) return;
                myOldFileSize = newSize;
                if (newSize == myFileFullSize)
                {
                    myCurrPlayLength = myFullPlayLength;
                    return;
                }
                var currPlayLength = 0;
                foreach (var kf in myKeyFrames)
                {
                    if (newSize >= kf.FilePos1)
                    {
                        currPlayLength = kf.elapsed;
                    }
                    else
                    {
                        break;
                    }
                }
                myCurrPlayLength = currPlayLength;
            }
            catch
            {
            }
        }

        class KeyFrameStruct
        {
            /// <summary>
            /// Same time unit as PlayBackTime; FilePos1 is an absolute offset in the stream where a
            /// record starts.
            /// </summary>
            public int elapsed;
            public Int64 FilePos1;
        }
    }
}
