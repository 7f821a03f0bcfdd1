using System;

namespace LansaLin
{
#pragma warning disable 169
    /// <summary>
    /// # LectureInfo 클래스
    /// ### 강의 정보. LansaLin_New.LectureInfo과 동기화됨
    /// < 기본 >
    /// 강의에 대한 정보들을 LansaLin_New.LectureInfo를 통해 전달받아 멤버변수로 저장
    /// true, false값으로 정확히 언급되지 않은 값들은 다른 값으로 저장될 수 있음
    /// < 상수 >
    /// 0. VOD_BYTE_COUNT = 8
    /// ### Public 멤버
    /// 1. AllowChat : 전체 채팅 허용 옵션 값
    /// 2. WhisperEnabled : 귓속말 기능 on/off 값
    /// 3. AllowWhisper : 전체 귓속말 허용 옵션 값
    /// 4. AllowWhisperStudent2Student : 수강생 간 귓속말 허용 옵션 값
    /// 5. CloseWait4Request, CloseWait4Disconnected, KickedSeconds
    /// 6. ShowUserList, AllowRecord, RecorderSaving, AllowScreenCapture
    /// 7. VideoLimit : 강의실 최대 화상인원
    /// 8. ScreenLimit : 강의실 최대 화면수
    /// ### Private 멤버
    /// 9. ChatEnabled : 채팅 기능 on/off 값
    /// 10. AllowChat4Guest : 게스트 채팅 허용 옵션 값
    /// 11. _RESERVED_01 : 최하위 bit는 강사만 채팅 옵션 값
    /// 12. AllowWhisper4Guest : 게스트 귓속말 허용 옵션 값
    /// 13. _RESERVED_02 : receiveBuffer할당 전 공간 낭비 0000 \n
    /// ### VOD 클래스
    /// 14. ShowUserList
    /// </summary>
    class LectureInfoStruct
    {
        [BitFields.BitFieldLength(1)]
        /// <summary>
        /// # ChatEnabled
        /// ### 강의실 채팅 기능 사용여부 [설정, 수정 가능]
        /// < 기본 >
        /// 강의실 채팅 기능 사용여부를 나타내며, true일 경우 강의실 채팅 기능을 사용.<br />
        /// ### 관련메서드
        /// 1. GetFromVodBuffer : VOD생성 시 false로 저장됨
        /// </summary>
        private bool ChatEnabled;

        [BitFields.BitFieldLength(1)]
        /// <summary>
        /// # AllowChat
        /// ### 강의실 전체 채팅 허용 [설정, 수정 가능]
        /// < 기본 >
        /// 강의실 전체 채팅 허용여부를 나타내며, true일 경우 강의실 채팅기능을 모든 사용자에게 제공한다.<br />
        /// false일 경우 수강생에게는 강의실 내 채팅 기능을 off시키고 관리자에게만 강의실 채팅 기능을 제공한다.
        /// </summary>
        public bool AllowChat;

        [BitFields.BitFieldLength(1)]
        /// <summary>
        /// # AllowChat4Guest
        /// ### GUEST에게도 채팅기능 제공 허용 [설정, 수정 가능]
        /// < 기본 >
        /// GUEST에게도 강의실 채팅 기능 제공 여부를 나타내며, AllowChat4Guest가 TRUE일 경우, GUEST에게도 채팅기능을 제공.
        /// ### 관련메서드
        /// 1. GetFromBuffer : 서버(Relay) 측에서 저장된 소켓 버퍼(receiveBuffer)로부터 각 LectureInfoStruct 멤버변수에 값 저장
        /// </summary>
        private bool AllowChat4Guest;

        [BitFields.BitFieldLength(5)]
        /// <summary>
        /// # _RESERVED_01
        /// ### receiveBuffer 할당 전 공간 낭비 : 0110 0000
        /// ### 관련메서드
        /// 1. GetFromBuffer : 서버(Relay) 측에서 저장된 소켓 버퍼(receiveBuffer)로부터 각 LectureInfoStruct 멤버변수에 값 저장
        private int _RESERVED_01;

        [BitFields.BitFieldLength(1)]
        /// <summary>
        /// # WhisperEnabled
        /// ### 귓속말 기능 on/off 값 [설정, 수정 가능]
        /// < 기본 >
        /// 강의실 귓속말 기능의 사용여부를 나타내며, TRUE로 설정 시, 귓속말 기능을 사용.<br />
        /// </summary>
        public bool WhisperEnabled;

        [BitFields.BitFieldLength(1)]
        /// <summary>
        /// # AllowWhisper
        /// ### 강의실 전체 귓속말 허용 [설정, 수정 가능]
        /// < 기본 >
        /// 강의실 전체 귓속말 허용여부를 나타내며, true일 경우 강의실 귓속말 기능을 모든 사용자에게 제공.<br />
        /// false일 경우 강의실 귓속말 기능을 제한.
        /// </summary>
        public bool AllowWhisper;

        [BitFields.BitFieldLength(1)]
        /// <summary>
        /// # AllowWhisper4Guest
        /// ### GUEST에게도 귓속말 기능 제공 허용 [설정, 수정 가능]
        /// < 기본 >
        /// GUEST에게도 강의실 귓속말 기능 제공 여부를 나타내며, AllowWhisper4Guest가 TRUE일 경우, GUEST에게도 귓속말을 제공.<br />
        /// ### 관련메서드
        /// 1. GetFromBuffer : 서버(Relay) 측에서 저장된 소켓 버퍼(receiveBuffer)로부터 각 LectureInfoStruct 멤버변수에 값 저장
        /// </summary>
        private bool AllowWhisper4Guest;

        [BitFields.BitFieldLength(1)]
        /// <summary>
        /// # AllowWhisperStudent2Student
        /// ### 수강생 간 귓속말 허용 [설정, 수정 가능]
        /// < 기본 >
        /// 수강생 간 귓속말 기능 제공 여부를 나타내며, true면 수강생 간 귓속말을 제공.
        /// </summary>
        public bool AllowWhisperStudent2Student;

        [BitFields.BitFieldLength(4)]
        /// <summary>
        /// # _RESERVED_02
        /// ### receiveBuffer 할당 전 공간 낭비 : 0000
        /// ### 관련메서드
        /// 1. GetFromBuffer : 서버(Relay) 측에서 저장된 소켓 버퍼(receiveBuffer)로부터 각 LectureInfoStruct 멤버변수에 값 저장
        /// </summary>
        private int _RESERVED_02;

        [BitFields.BitFieldLength(32)]
        public uint CloseWait4Request;

        [BitFields.BitFieldLength(32)]
        public uint CloseWait4Disconnected;

        [BitFields.BitFieldLength(32)]
        public uint KickedSeconds;  // 강제 추방 시간

        [BitFields.BitFieldLength(1)]
        public bool ShowUserList;

        [BitFields.BitFieldLength(1)]
        public bool AllowRecord;

        [BitFields.BitFieldLength(1)]
        public bool RecorderSaving;

        [BitFields.BitFieldLength(1)]
        public bool AllowScreenCapture;

        [BitFields.BitFieldLength(32)]
        public uint _RESERVED_03;

        public int VideoLimit;

        public int ScreenLimit;

        private const int VOD_BYTE_COUNT = 8;

        #region ; Helper Property ;

        /// <summary>
        /// Three-way chat level built from two stored bits: 0 when AllowChat is set, otherwise 1 or
        /// 2 from the lowest bit of _RESERVED_01. Example: AllowChat false and _RESERVED_01 =
        /// 0b00001 gives 2.
        /// </summary>
        public int ChatPermission
        {
            get
            {
                if (AllowChat)
                {
                    return 0;
                }

                // Only the lowest bit of _RESERVED_01 carries the level; the other four bits of
                // that 5-bit field are left as read from the buffer.
                return (_RESERVED_01 & 0b00000001) > 0 ? 2 : 1;
            }
            // Setting 0 clears the low bit as well, so a later switch back to a restricted level
            // starts from 1 until 2 is set again.
            set
            {
                if (value < 0 || value > 2)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                AllowChat = value == 0;
                // Uses |= and &= instead of assignment so the upper bits of _RESERVED_01 keep
                // their values when written back out.
                if (value == 2)
                    _RESERVED_01 |= 0b00000001;
                else
                    _RESERVED_01 &= ~0b00000001;
            }
        }

        /// <summary>
        /// Level 2 lets only TEACHER send, level 1 adds SUB_TEACHER, and level 0 lets every role
        /// send, GUEST included, since AllowChat4Guest is not checked here.
        /// </summary>
        public bool CanSendPublicChat(USER_LEVEL_CODE role)
        {
            switch (ChatPermission)
            {
                case 2:
                    return role == USER_LEVEL_CODE.TEACHER;
                case 1:
                    return role == USER_LEVEL_CODE.TEACHER || role == USER_LEVEL_CODE.SUB_TEACHER;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Any level other than 0 or 1 falls to the teacher-only label, matching the default branch
        /// of CanSendPublicChat.
        /// </summary>
        public string ChatPermissionLabel
        {
            get
            {
                switch (ChatPermission)
                {
                    case 0:
                        return "전체 채팅 허용";
                    case 1:
                        return "보조강사 이상만 채팅";
                    default:
                        return "강사만 채팅";
                }
            }
        }

        #endregion; Helper Property ;

        /// <summary>
        /// 각 멤버변수의 초기값을 세팅
        /// </summary>
        public LectureInfoStruct()
        {
            ChatEnabled = true;
            AllowChat = true;
            AllowChat4Guest = true;

            WhisperEnabled = true;
            AllowWhisper = true;
            AllowWhisper4Guest = true;
            AllowWhisperStudent2Student = true;

            CloseWait4Request = 0;
            CloseWait4Disconnected = 0;
            KickedSeconds = 0;
            ShowUserList = true;
            AllowRecord = true;
            RecorderSaving = false;

            // ScreenLimit gets no explicit value here and stays at the int default of 0.
            VideoLimit = 0;
            VideoLimit = 0;
        }

        #region ; LectureOpitonBuffer methods ;

        /// <summary>
        /// Flag options accept only 0 or 1 and ChatPermission only 0 to 2; anything larger throws
        /// before a field changes. The three timeout options take any uint unchecked.
        /// </summary>
        public void ApplyOption(LectureOption option, uint value)
        {
            switch (option)
            {
                case LectureOption.ChatPermission:
                    if (value > 2)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }
                    ChatPermission = (int)value;
                    break;
                case LectureOption.AllowWhisper:
                    if (value > 1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }
                    AllowWhisper = value == 1;
                    break;
                case LectureOption.AllowWhisperStudent2Student:
                    if (value > 1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }
                    AllowWhisperStudent2Student = value == 1;
                    break;
                case LectureOption.AllowScreenCapture:
                    if (value > 1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }
                    AllowScreenCapture = value == 1;
                    break;
                case LectureOption.ShowUserList:
                    if (value > 1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }
                    ShowUserList = value == 1;
                    break;
                case LectureOption.AllowRecord:
                    if (value > 1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }
                    AllowRecord = value == 1;
                    break;
                case LectureOption.CloseWait4Request:
                    CloseWait4Request = value;
                    break;
                case LectureOption.CloseWait4Disconnected:
                    CloseWait4Disconnected = value;
                    break;
                case LectureOption.KickedSeconds:
                    KickedSeconds = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(option));
            }
        }

        public LectureInfoStruct Clone()
        {
            // Shallow copy; every field is a value type or int, so the clone shares no mutable
            // state with the original.
            var clone = (LectureInfoStruct)MemberwiseClone();
            return clone;
        }

        #endregion; LectureOpitonBuffer methods ;

        #region ; Bit Fields ;

        public static LectureInfoStruct GetFromBuffer(GetBuffer buf)
        {
            var lec = new LectureInfoStruct();
            // Fields are read in declaration order with their BitFieldLength widths, so reordering
            // or resizing a field shifts every later value on the wire. VideoLimit and ScreenLimit
            // carry no width attribute.
            BitFields.GetFromBuffer<LectureInfoStruct>(lec, buf, 64);
            // The trailing string is read but discarded; a buffer that ends before it still yields
            // the settings already read.
            try
            {
                buf.GetStr16(); // _RESERVED_04
            }
            catch { }//무시하자
            return lec;
        }

        public void PutIntoBuffer(PutBuffer buf)
        {
            BitFields.PutIntoBuffer<LectureInfoStruct>(this, buf, 64);
            // Writes an empty string where GetFromBuffer expects the trailing string, keeping both
            // sides the same length.
            buf.PutStr16(string.Empty); // _RESERVED_04
        }

        /// <summary>
        /// Vod 생성시, 강의실에 대해 설정한 값에 대해, LectureInfoStruct 클래스의 멤버 변수의 값과 매칭되는 값을 찾아 <br />매칭 값을 값이 할당된 객체로 리턴
        /// </summary>
        public static LectureInfoStruct GetFromVodBuffer(GetBuffer buf)
        {
            // The leading 32-bit value is read only to advance the buffer; PutIntoVodBuffer always
            // writes 1 there.
            var _RESERVED_04 /*isPlaying*/ = buf.Get32u();
            VodLectureInfoStruct vodLecture = new VodLectureInfoStruct();
            // Only ShowUserList is taken from a recorded session; every other setting keeps its
            // constructor default.
            BitFields.GetFromBuffer<VodLectureInfoStruct>(vodLecture, buf, VOD_BYTE_COUNT);
            var lec = new LectureInfoStruct();
            {
                // Chat is switched off for recorded sessions regardless of what was stored live.
                lec.ChatEnabled = false;
                lec.ShowUserList = vodLecture.ShowUserList;
            }
            return lec;
        }

        /// <summary>
        /// Vod 생성 시, 멤버 변수의 값을 참조하여 VOD용 객체로 매칭시킴
        /// </summary>
        public void PutIntoVodBuffer(PutBuffer buf)
        {
            VodLectureInfoStruct vodLecture = new VodLectureInfoStruct
            {
                ShowUserList = ShowUserList
            };
            // Must precede the bit fields so GetFromVodBuffer's first Get32u consumes it.
            buf.Put32((uint)1);
            BitFields.PutIntoBuffer<VodLectureInfoStruct>(vodLecture, buf, VOD_BYTE_COUNT);
        }

        /// <summary>
        /// Layout written for recorded sessions; holds just the user-list flag, packed into
        /// VOD_BYTE_COUNT bytes.
        /// </summary>
        class VodLectureInfoStruct
        {
#pragma warning disable 169 // 가비지변수 나타나는 경고 삭제

            [BitFields.BitFieldLength(1)]
            /// <summary>
            /// show user list of the remote station, or not [Not Editable]
            /// </summary>
            public bool ShowUserList;
        }

        #endregion; Bit Fields ;
    }
}
