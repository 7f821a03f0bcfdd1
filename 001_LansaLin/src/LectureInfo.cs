using System.Security.Cryptography;

namespace LansaLin
{
    // LansaLin 에서는 마우스 제스쳐를 4방향으로만 사용한다. 
    // 방향을 알 수 없는 경우는 "Unknown" 으로 둔다.
    public enum MouseGestureDirection
    {
        Unknown,
        Up,
        Right,
        Down,
        Left,
    }

    // 강의 관리 서버에 보고하는 에러 목록
    public enum LANSALIN_ERROR_CODE : uint
    {
        // 기본 코드
        OK = 0,
        UNKNOWN_ERROR = 1,
        NOT_FOR_EXCEPTION = 2,

        // LansaLinManager 이 보고하는 에러 코드
        WRONG_EXECUTE_ARGUMENT = 1000, // LansaLin.exe 를 실행하는 인자 1,2,3 중 잘못된 경우
        WRONG_VERSION = 1001,
        CONNECT_FAILED = 1002,
        UPDATE_EXECUTE_ERROR = 1003,
        AFTER_INSTALL_NO_ARGUMENT = 1004, // 설치가 끝났으나 실행 인수가 넘어오지 않은 경우
        CONNECT_MANAGER_REFUSED = 1201,
        CONNECT_MANAGER_TIMEOUT = 1202,
        CONNECT_MANAGER_UNREACHABLE = 1203,
        CONNECT_MANAGER_DENIED = 1204,
        CONNECT_MANAGER_LOCAL_ADDRESS = 1205,
        CONNECT_MANAGER_SOCKET_ERROR = 1206,
        CONNECT_LECTURE_REFUSED = 1221,
        CONNECT_LECTURE_TIMEOUT = 1222,
        CONNECT_LECTURE_UNREACHABLE = 1223,
        CONNECT_LECTURE_DENIED = 1224,
        CONNECT_LECTURE_LOCAL_ADDRESS = 1225,
        CONNECT_LECTURE_SOCKET_ERROR = 1226,
        CONNECT_HOST_REFUSED = 1241,
        CONNECT_HOST_TIMEOUT = 1242,
        CONNECT_HOST_UNREACHABLE = 1243,
        CONNECT_HOST_DENIED = 1244,
        CONNECT_HOST_LOCAL_ADDRESS = 1245,
        CONNECT_HOST_SOCKET_ERROR = 1246,
        CONNECT_ROOT_REFUSED = 1261,
        CONNECT_ROOT_TIMEOUT = 1262,
        CONNECT_ROOT_UNREACHABLE = 1263,
        CONNECT_ROOT_DENIED = 1264,
        CONNECT_ROOT_LOCAL_ADDRESS = 1265,
        CONNECT_ROOT_SOCKET_ERROR = 1266,
        CONNECT_OTHER_REFUSED = 1281,
        CONNECT_OTHER_TIMEOUT = 1282,
        CONNECT_OTHER_UNREACHABLE = 1283,
        CONNECT_OTHER_DENIED = 1284,
        CONNECT_OTHER_LOCAL_ADDRESS = 1285,
        CONNECT_OTHER_SOCKET_ERROR = 1286,
        // LansaLinLecture 이 보고하는 에러 코드

        // 강의서버가 메시지를 받지 못함(관리서버가 강의서버에게 재실행을 시도하고 강의서버를 끊어버림)
        LECTURE_HOST_UNAVAILABLE = 2020,

        // 같은 강의서버 프로세스가 재실행하려 했으나 중지(재실행에 실패하였다는 에러를 보내지 않으면 반복 재실행 시도)
        LECTURE_PROCESS_REPEATED_EXIT = 2021,

        // 강의서버가 시작 후 설정시간 동안 접속이 없어 종료(이 에러는 보고하지 않는 다)
        LECTURE_START_TIMEOUT = 2022,

        /// <summary>
        /// These values lie in the 1000 band even though they are declared after the 2000 codes;
        /// only the numeric value counts.
        /// </summary>
        ADMISSION_INVALID = 1100,
        ADMISSION_TIME = 1101,
        ADMISSION_ADDRESS = 1102,
        ADMISSION_KEY = 1103,
        ADMISSION_SITE_DISABLED = 1104,
        ADMISSION_SIGNATURE = 1105,
        ADMISSION_REPLAY = 1106,
        ADMISSION_SCHEMA = 1107,
        ADMISSION_DATABASE = 1108,
        ADMISSION_SESSION = 1109,

        MANAGER_UNKNOWN_ERROR = 2000,
        MANAGER_INVALID_COMMAND = 2001,
        LECTURE_NOT_OPENED = 2002,
        LECTURE_ALREADY_OPENED = 2003,
        FAILED_TO_OPEN_LECTURE = 2004,
        FAILED_TO_CLOSE_LECTURE_NO_LECTURE = 2005,
        FAILED_TO_START_RECORD = 2006,
        CANNOT_MAKE_NEW_LECTURE_SERVER = 2007,
        CANNOT_FIND_LECTURE_SERVER = 2008,
        LECTURE_OPEN_UNKNOWN_ERROR = 2009,
        CANNOT_MAKE_NEW_RECORDER = 2010,
        LECTURE_OPEN_FAILED_BY_PORT_FULL = 2011,
        LECTURE_OPEN_FAILED_BY_KEY_FULL = 2012,
        SERVER_HAS_NO_SEAT = 2013,
        LECTURE_OPEN_FAILED_BY_NO_TITLE = 2014,
        LECTURE_OPEN_FAILED_BY_ID_NONE = 2015,
        LECTURE_OPEN_FAILED_BY_NICK_NONE = 2016,
        LECTURE_UNACTIVE = 2017, //강의서버 오픈직후 10분간 초기화
        /// <summary>
        /// Sits at the end of the manager band, after the 2000-series codes.
        /// </summary>
        MANAGER_SOCKET_CLOSED = 2999,

        //2018/1/31 - 강의서버 접속 안함)
        MANAGER_NOT_CONNECTED = 3002,

        //2018/4/21 - 녹화옵션 비활성화
        RECORDER_DISABLED = 3003,

        //2018/4/21 - 로그인 서버 오류
        LOGIN_UNKNOWN_ERROR = 3004,

        //2018/4/21 - ("#define MYSQL_UNKNOWN_ERROR")
        DB_UNKNOWN_ERROR = 4000,
        DB_NOT_REGISTERED_LECTURE = 4002,
        DB_WRONG_USER_PASSWORD = 4004,
        DB_PARSING_FAILED = 4005,
        DB_LECTURE_REGISTER_FAILED = 4006,
        DB_USER_LOG_REGISTER_FAILED = 4007,
        DB_INVALID_LECTURE_RECORD = 4008,
        DB_INVALID_USER_RECORD = 4009,
        DB_FAIL_VOD_RECORD = 4010,
        DB_QUERY_ERROR = 4011,
        DB_LECTURE_REGIST_FAILED = 4012,
        DB_USER_REGIST_FAILED = 4013,
        DB_USER_GETINFO_FAILED = 4014,
        DB_LECTURE_OPEN_FAILED = 4015,
        DB_LECTURE_CLOSE_FAILED = 4016,
        DB_USER_GETIN_FAILED = 4017,
        DB_USER_GETOUT_FAILED = 4018,
        DB_CONNECTION_FAILED = 4019,
        DB_LECTURE_COUNT_OVER = 4020,
        DB_USER_COUNT_OVER = 4021,
        // 강의실당 접속한 유저 수 초과
        DB_USER_IN_LECTURE_OVER = 4022,

        // 접속 끊길 때 뜨는 오류
        LOGOUT_NO_MSG = 5002,
        LOGOUT_KICKED = 5003,
        LOGOUT_DUPLICATED = 5004,
        LOGOUT_CLOSED = 5005,
        LOGOUT_INVALID_TEACHER = 5006,
        /// <summary>
        /// Equals LOGOUT_LAST, the upper bound of the logout band.
        /// </summary>
        LOGOUT_LOCAL_DISCONNECTED = 5999, // LOGOUT_NO_MSG 일 때 연결이 끊긴 경우

        // 하위 대역 10000 ~
        // 체팅 관련 에러 정리 (2018.12.9)
        CHAT_UNKNOWN_ERROR = 10000,
        CHAT_INVALID_FORMAT = 10001,    // 클라이언트가 잘못된 포맷을 요청한 경우
        NOT_TO_SELF = 10002,			// 자신에게 귓속말을 하는 경우

        // 캐스팅 관련
        TARGET_NOT_CONNECTED = 10100,	// 캐스팅 대상이 채팅서버에 없는 경우
        TARGET_ALREADY_CASTER = 10101,	// 이미 캐스터인데 캐스팅하려 하는 경우
        TARGET_NOT_CASTER = 10102,		// 캐스터가 아닌데 캐스팅해제 하려한 경우

        CHAT_DISABLED = 10200,			// 채팅서버가 체팅을 금지시킨 경우
        WHISPER_DISABLED = 10201,		// 채팅서버가 귓속말을 금지시킨 경우
        CHAT_NOT_ALLOWED = 10202,		// 클라이언트가 허용되지 않은 체팅을 보낸 경우
        WHISPER_NOT_ALLOWED = 10203,	// 클라이언트이 허용되지 않은 귓속말을 보 낸경우
        WHISPER_REFUSED = 10204,		// 클라이언트가 허용되지 않은 귓속말을 받 은경우
        CASTER_IS_FULL = 10205, // 선생님 포함 16명이 캐스팅된 경우

        AUDIO_DEVICE_LOST = 12001,


        // 라이브샘 라이브러리에서 발생하는 오류
        NUM_GEN_FULL = 100000000, // 고유번호 생성기의 시리얼 숫자가 새로 업데이트되지 않으면 1억개 이상의 고유번호 생성시 이 코드 반환

        // 200000000 ~ 구간은 VOD 관련
        NOT_VOD_FILE = 200000000,		// VOD 전용 파일이 아닌 경우 오류 코드
        VOD_OLD_VERSION = 200000001,	// VOD 버전이 맞지 않음, version_update() 호출해야함.
        NOT_FOUND_VOD_FILE = 200000002,	// 비디오 파일 찾을 수 없음

        // STATUS_BASE 로 설정된 구간
        CHAT_ENABLED = 4000000000,

        /// <summary>
        /// Belongs to the TEACHR_BASE band.
        /// </summary>
        TEACHER_INVAILD_USER = 300000000,

    }

    // LANSALIN_ERROR_CODE 의 구간 정의
    internal static class LANSALIN_ERROR_CODE_RANGE
    {
        /// <summary>
        /// Each base is the lowest code in its band. The bands are not all contiguous; for example,
        /// 3000 to 3999 holds only a few codes.
        /// </summary>
        public const uint GENERAL_BASE = 1000;
        public const uint MANAGER_BASE = 2000;
        public const uint LECTURE_BASE = 3000;
        public const uint DB_BASE = 4000;
        public const uint LOGOUT_BASE = 5000;
        public const uint LOGOUT_LAST = 5999;
        public const uint CHAT_BASE = 10000;
        public const uint VIDEO_BASE = 11000;
        public const uint AUDIO_BASE = 12000;
        public const uint LIB_BASE = 100000000;
        public const uint VOD_BASE = 200000000;
        public const uint TEACHR_BASE = 300000000;
        /// <summary>
        /// STATUS_BASE through STATUS_LAST stays below uint.MaxValue, which leaves room for the
        /// DISCONNECT and EXIT output codes.
        /// </summary>
        public const uint STATUS_BASE = 4000000000;
        public const uint STATUS_LAST = 4290000000;
    }
}
