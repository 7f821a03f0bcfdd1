namespace LansaLin
{
    // 상수 정의를 C 스타일로 정의하는 경우가 많기 때문에 클래스 하나에 상수들을 정리해서 사용한다.

    // 애플리케이션 명칭 상수 (2018.12.15)
    internal static class GLOBAL_CONST
    {
        public const string APP_NAME = "LansaLin";
        /// <summary>
        /// Caster positions run from 0 to 15; position 0 belongs to the teacher.
        /// </summary>
        public const ushort MAX_CASTER_COUNT = 16;
        public const ushort TEACHER_CASTER_POS = 0;
        /// <summary>
        /// Marks the absence of a caster position.
        /// </summary>
        public const ushort NO_CASTER_POS = ushort.MaxValue;
        //
        public const int LECTURE_FLAGS_COUNT = 64;
        public const int CASTER_FLAGS_COUNT = 16;
        public const int USER_FLAGS_COUNT = 32;
        //
        public const int MD5_LENGTH = 16;
        // 강의상태 VOD 버전
        public const int VOD_VERSION = 6;
    }

    // 강의 상태 옵션의 위치
    internal enum LectureOption : int
    {
        // Chat Permission
        ChatPermission = 0,
        // Student2Student Whisper Permission
        AllowWhisper = 1,
        // Student2Student Whisper Permission
        AllowWhisperStudent2Student = 2,
        // ScreenCapture Protection On / Off
        AllowScreenCapture = 3,
        // 명단에서 동영상 모드 명단 On / Off (명단 보기 권한 (0: 보기, 1: 숨기기))
        ShowUserList = 4,
        // 녹화모드 On / Off
        AllowRecord = 5,
        
        // 강의 종료 대기상태 변수 
        // CloseWait4Request 는 강의 종료 요청 메시지를 받은 경우 강의 종료를 대기한다.
        // CloseWait4Disconnected 는 강의 종료 요청 메시지를 하나도 받지 않은 상태에서 
        CloseWait4Request = 6,
        CloseWait4Disconnected = 7,

        KickedSeconds = 8,      // 강퇴된 후 유예되는 경과 초 (0: 허용)
    }

    // LansaLinClient 전용 상수 (2018.12.15)
    internal static class CLIENT_COMPILE_CONST
    {
        public const bool SCREEN_PACK_DISABLE_MULTI_THREAD = false; // true 이면 멀티쓰레드 작동 안함
        public const bool SCREEN_PACK_DONT_PACKING = false;         // true 이면 패킹을 하지 않음
        public const bool SCREEN_PACK_ADD_MD5 = false;              // true 면 MD5 부분을 추가함
        public const bool SCREEN_PACK_CHECK_MD5_WHEN_PACKING = false;   // true 면 패킹시 체크함
    }
    internal static class CLIENT_TUNING_CONST // 튜닝 완료 후에는 상수로 바뀔 값들
    {
        public const int SCREEN_SENDER_MOUSE_MOVE_SEND_SKIP_COUNT = 2; // 마우스가 움직일 때, 이 숫자만큼 건너 뛴 것만 보냄
        
        // 음소거 상태일 때 전송하는 음성 패킷의 에너지가 0이면 보내지 않는다.
        // 마이크가 OFF 상태로 체크되어 수업에 임하면 /(슬래쉬) 소환 음성이 사라지는 불편함 개선사항 (2021/1/12)
        public const bool CHECK_MUTED_MIC = true;

    }

    // 클라이언트에서 사용하는 음성 입력/출력에 관련된 상수 (2018.12.15)
    internal static class CLIENT_AUDIO_CONST
    {
        public const int SAMPLE_RATE = 48000;
        public const int BITS_PER_SAMPLE = 16;
        /// <summary>
        /// Reduces to BITS_PER_SAMPLE / 8, which is 2 bytes.
        /// </summary>
        public const int BYTES_PER_SAMPLE = SAMPLE_RATE * BITS_PER_SAMPLE / 8 / SAMPLE_RATE;
        public const int CHANNELS = 1;
        /// <summary>
        /// 48000 × 16 × 1 / 8 = 96000 bytes per second.
        /// </summary>
        public const int SAMPLE_BYTES_PER_SEC = SAMPLE_RATE * BITS_PER_SAMPLE * CHANNELS / 8;

        public const int AUDIO_PACKET_PER_SECOND = 20;
        /// <summary>
        /// 96000 / 20 = 4800 bytes, which is 50 ms of audio per capture buffer.
        /// </summary>
        public const int WAVEIN_BUFFER_SIZE = SAMPLE_BYTES_PER_SEC / AUDIO_PACKET_PER_SECOND;


        /// <summary>
        /// 96000 × 3 = 288000 bytes.
        /// </summary>
        public const int WAVEOUT_MAX_BUFFER_SIZE = SAMPLE_BYTES_PER_SEC * 3;   // 3초간의 소리 저장

        // 순서대로 앞으로 나가지 못하는 음성 패킷 개수
        public const int AUDIO_MAX_PACKET_COUNT = AUDIO_PACKET_PER_SECOND * 3; // 3초치
    }

    internal static class ClientVar
    {
        /// <summary>
        /// A single shared client instance, reachable from anywhere in the process.
        /// </summary>
        public static LansaLin.Client.IUIClient myClient;
    }
}
