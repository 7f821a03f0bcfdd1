using System.Security.Cryptography;

namespace LansaLin
{
    // 번호가 33번까지 owner(SSL) 에서 사용했던 명령 번호가 들어 있다.
    // 코드 정리를 위해 일부 왔다갔다한 명령은 심볼만 삭제하고 번호를 수정하지 않았다.
    // 서버만 사용하만 번호는 서버 소스가 비워 두었다.

    internal enum CHAT_PACKET_CODE : ushort
    {
        // 강의실에 접속
        USER_LOGIN=1,
        // 에러 코드
        ERROR_CODE=4,
        // 강의실 로그 아웃
        USER_LOGOUT=5,
        
		// 체팅
        CHAT=30,
        // 귓속말
        WHISPER=31,
		// 공지사항
		NOTICE=32,
		// 강의실의 사용자 정보 내려받기
		USER_INFO=40,
		// 강의실의 상태 정보
		LECTURE_INFO=41,
        // 시스템 메시지
        SYS_MSG = 42,
        // 시스템 명령
        SYS_COMMAND = 43,
        // 캐스터 목록 이벤트
        CASTER_INFO=44,
		// 강사 화면 갱신 - 강사용 화면 클라이언트 → 서버
		SCREEN_REFRESH=101,
        
		// VOD 시스템에서 사용
		RELAY_SCREEN_DELIVERY=102,
        // VOD 시스템에서 사용
		RELAY_SCREEN_CATALOG=103,

		// VOD 시스템에서 사용하는 화면 신호 문서 - 강의 재생용 클라이언트 → 서버
		RELAY_SCREEN_SIGNAL=104,
        // Ver 06-3 : Text Signal 로 변경
		RELAY_SCREEN_CATALOG_V2 = 105,

        /// <summary>
        /// Terminal sentinel for the code space.
        /// </summary>
        END = ushort.MaxValue,
    }

    // 체팅 메시지 앞에 헤더가 붙는데 그 앞에 붙는 코드
    internal enum CHAT_PACKET_HEADER_CODE : ushort
    {
        NO_HEADER=1,        // 내부적으로만 사용. 서버 클라이언트 전송시에는 사용하지 않음
        HEADER_NORMAL=2,
    }

    // 사용자가 보낼 수 있는 CHAT_COMMAND (MSG.END 까지)
    // 서버는 SYSTEM 명령을 추가로 사용한다(서버 소스를 참고)
    internal enum CHAT_COMMAND : int
	{
		/// <summary>
		/// Values run implicitly from 0, so inserting a member above TEACHER_MOVE would shift every
		/// later code that goes on the wire.
		/// </summary>
		INVALID,
		// 강의실 로그아웃
		LOGOUT,
		// 귓속말
		WHISPER, 
		// 강제 로그아웃
		KICK,
		// 전체 학생 체팅 허용
		ALL_STUDENT_SEND_CHAT_ALLOWED_ON,
		// 전체 학생 체팅 불허
		ALL_STUDENT_SEND_CHAT_ALLOWED_OFF,
		// 사용자 체팅 허용
		USER_SEND_CHAT_ALLOWED_ON, 
		// 사용자 체팅 불허
		USER_SEND_CHAT_ALLOWED_OFF, 
		// 사용자 귓속말 받기 허용
		USER_RECV_WHISPER_ENABLER_ON, 
		// 사용자 귓속말 받기 불허
		USER_RECV_WHISPER_ENABLER_OFF, 
		//수동 음성 출력 ON
		CASTER_ON,
		//수동 음성 출력 OFF 강제 수강생 음성 출력 OFF
		CASTER_OFF,
		// 강의실에 들어 갔을 때 수강생이 솔로닉을 클릭한 경우 음성 출력 OFF
		CASTER_OFF_SELF,
		// 캐스팅 확인 응답
		CASTER_CONFIRM,
		// 자동 녹화 재개시 On(Default)
		RECORDER_ENABLE_ON,
		// 자동 녹화 정지 Off
		RECORDER_ENABLE_OFF,
		// 강제 녹화 저장
		RECORDER_SAVING_ON,
		// 강제 녹화 정지
		RECORDER_SAVING_OFF,
		// 녹화 크기 정보
		RECORDER_SIZE,
		// 녹화 자동 재개시 중지
		RECORDER_QUIT,
		// 강의 종료
		CLOSE_LECTURE,
		// 채팅 화면 지우기
		CLEAR_CHAT,
		//
		RESERVED_LEGACY_COMMAND,

        // 강의권한 넘기기를 요청 혹은 권한 이전 되었음을 알리는 명령어
        TEACHER_MOVE = 23,
        // 강의권한 확인 명령어
        TEACHER_CONFIRM = 24,
        // 강의권한 이전 못받음
        TEACHER_MOVE_OFF = 25,
        // 강의권한 이전 받음
        TEACHER_MOVE_ON = 26,
 		// [ 서브 강사 추가 ] SUB 강사 지정 
		TEACHER_SUB_SET = 27,
		// [ 서브 강사 추가 ] SUB 강사 OFF
		TEACHER_SUB_OFF, 
		//
		RESERVED_COMMAND_29,
		/// <summary>
		/// NOTICE continues at 31 after this entry, and the members after it are numbered
		/// implicitly from there.
		/// </summary>
		RESERVED_COMMAND_30,
		//
		NOTICE, // 공지사항
		// 강사 화면 공유 우선 갱신
		SCREEN_REFRESH,
		// Ver 05-01-03 (화면 Anti 캡쳐 기본설정 ON)
		SCREEN_CAPTURE_PROTECTION_ON, 
		// 강의실 화면 촬영 불허 설정(Default 설정) 2014-06-12
		SCREEN_CAPTURE_PROTECTION_OFF, 
		// 강의실 제목 설정
		LECTURE_TITLE_SET,
    	// 강의실 체팅방 설정: 선생님모드 강의실
    	CHAT_TEACHER_ONLY,
		// 강의실 강의생 권한 설정: 무제한 허용모드
		CASTER_GRANT_DIRECT,
		// 강제로그 아웃 해제시 필요한 강제 로그아웃
		KICK_FOR,
		// 강의실 강제 로그아웃된 학생 리스트
		KICK_LIST, 
		// 강제 로그아웃 해제
        UNKICK,
        // 방송 시작됨을 알림 (구 PROCESS_START_FINISHED)
        BROADCAST_STARTED,
    }

    // 채팅 메시지 출력용 코드
	internal enum CHAT_OUTPUT_CODE : uint
	{
		CHAT = 1,
		WHISPER,
        NOTICE, // Ver 03-02-06 (공지사항)
		SYS_MSG = 10,
		USER_INFO=20,
		/// <summary>
		/// Codes from 10000 to 19999 carry no argument. NO_ARG_START deliberately shares the value
		/// 10000 with LECTURE_INFO.
		/// </summary>
		NO_ARG_START=10000, 
		LECTURE_INFO=10000,
		CASTER_INFO=10001,
		TEACHER_SUB_SET = 10013,
		TEACHER_SUB_OFF,
		
		// 스크린 캐스팅 요청
		CASTER_INVITATION = 10017,
		NO_ARG_END=19999,

		// 서버의 처리 요청.
		DISCONNECT = 0xfffffffe,
		/// <summary>
		/// The top two uint values are reserved for server requests.
		/// </summary>
		EXIT = 0xffffffff,
	}
}
