/*
 * Turns LANSALIN_ERROR_CODE values into display text and sorts them into numeric bands.
 * ConnectionFailureCode packs a connection role and a socket failure into one code in the
 * 1200–1299 band, and ConnectionFailureText unpacks it back into a two-line message.
 * OnlyEnum2String tries that band first, then a few fixed lecture-start messages, then English or
 * Simplified Chinese tables picked by the UI culture, and finally the Korean table. Enum2String is
 * the public entry point: it falls back to the enum name when no text exists and appends the
 * numeric code in brackets.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;

namespace LansaLin
{
    /// <summary>
    /// Extension methods on LANSALIN_ERROR_CODE; every range test casts the value to uint before
    /// comparing.
    /// </summary>
    internal static class LansaLinErrorCodeExtension
    {
        /// <summary>
        /// True only for values from 5000 through 5999 inclusive, so 5000 and 5999 both count and
        /// 6000 does not.
        /// </summary>
        public static bool IsLogout(this LANSALIN_ERROR_CODE ErrorCode)
        {
            return ((uint)ErrorCode >= 5000u &&
                (uint)ErrorCode <= 5999u);
        }

        /// <summary>
        /// Inclusive unsigned range 4000000000–4290000000; Enum2String uses it to leave these
        /// values without a bracketed code suffix.
        /// </summary>
        public static bool IsStatus(this LANSALIN_ERROR_CODE ErrorCode)
        {
            return ((uint)ErrorCode >= 4000000000u &&
                (uint)ErrorCode <= 4290000000u);
        }

        /// <summary>
        /// Builds a code as role base plus failure category, so ConnectionFailureText can recover
        /// both parts by division and remainder by 20. For example "HostClient" with
        /// SocketError.TimedOut gives 1240 + 2 = 1242.
        /// </summary>
        internal static LANSALIN_ERROR_CODE ConnectionFailureCode(string role, SocketError error)
        {
            // Role strings must match exactly, including case; any other string, null included,
            // falls into the last slot at 1280. Each role owns a block of 20 values, of which only
            // offsets 1–6 are used.
            uint roleBase = role == "RootClient4ClientUser" ? 1200u :
                            role == "NetworkClientSession" ? 1220u :
                            role == "HostClient" ? 1240u :
                            role == "RootClient4LectureServer" ? 1260u : 1280u;
            uint category;
            // Several unreachable-network errors share category 3, so the original SocketError
            // cannot always be recovered from the code.
            switch (error)
            {
                case SocketError.ConnectionRefused: category = 1u; break;
                case SocketError.TimedOut: category = 2u; break;
                case SocketError.NetworkDown:
                case SocketError.NetworkUnreachable:
                case SocketError.HostUnreachable:
                case SocketError.HostNotFound: category = 3u; break;
                case SocketError.AccessDenied: category = 4u; break;
                case SocketError.AddressNotAvailable: category = 5u; break;
                // Every SocketError not named above becomes category 6, the generic socket failure
                // text.
                default: category = 6u; break;
            }
            // The highest result is 1280 + 6 = 1286, so results stay inside the 1200–1299 band
            // that ConnectionFailureText accepts.
            return (LANSALIN_ERROR_CODE)(roleBase + category);
        }

        /// <summary>
        /// Reverses ConnectionFailureCode; returns null for anything it did not produce, which
        /// tells OnlyEnum2String to keep looking.
        /// </summary>
        private static string ConnectionFailureText(LANSALIN_ERROR_CODE code)
        {
            uint value = (uint)code;
            // Values outside 1200–1299 are not connection-failure codes; this check also keeps the
            // role index in 0–4, inside the five-entry roles array.
            if (value < 1200u || value >= 1300u) return null;
            // Integer division picks the role block: 1242 - 1200 = 42, 42 / 20 = 2, the third role
            // entry.
            int role = (int)((value - 1200u) / 20u);
            // The remainder is the category: 42 % 20 = 2, which maps to causes[1].
            int category = (int)((value - 1200u) % 20u);
            // Offsets 0 and 7–19 in each block are unused, so a value such as 1200 or 1219 returns
            // null rather than indexing out of range.
            if (category < 1 || category > 6) return null;
            // The order of roles must follow the role bases in ConnectionFailureCode (1200, 1220,
            // 1240, 1260, 1280); reordering either one mismatches the text.
            string[] roles = { "클라이언트 → 관리 서버", "클라이언트/녹화/중계 → 강의 서버", "관리 서버 → 강의 호스트", "강의 서버 → 관리 서버", "서버 TCP 연결" };
            // The order of causes must follow categories 1–6 in ConnectionFailureCode, because
            // entry category - 1 is chosen.
            string[] causes =
            {
                "연결이 거부되었습니다. 대상 서버 실행과 포트 설정을 확인하세요.",
                "연결 시간이 초과되었습니다. 주소와 네트워크 경로를 확인하세요.",
                "대상에 도달할 수 없습니다. 주소와 네트워크 경로를 확인하세요.",
                "연결 권한이 거부되었습니다. 방화벽과 보안 정책을 확인하세요.",
                "로컬 IP를 사용할 수 없습니다. 해당 PC에 할당된 주소를 확인하세요.",
                "소켓 연결 처리에 실패했습니다."
            };
            // The role line and the cause line are joined with CRLF, giving a two-line message.
            return roles[role] + "\r\n" + causes[category - 1];
        }

        /// <summary>
        /// Returns localized text or null. The order is: connection-failure band, three fixed
        /// lecture-start messages, the English or Chinese table when that culture is active, then
        /// the Korean table. Codes missing from the English or Chinese table fall through to the
        /// Korean one.
        /// </summary>
        private static string OnlyEnum2String(this LANSALIN_ERROR_CODE ErrorCode)
        {
            // Checked first so codes in the 1200–1299 band always get the role/cause text,
            // whatever the UI culture.
            string connectionFailure = ConnectionFailureText(ErrorCode);
            if (connectionFailure != null) return connectionFailure;
            // These three messages are returned before the culture is examined, so they stay in
            // Korean under every language setting.
            switch (ErrorCode)
            {
                case LANSALIN_ERROR_CODE.LECTURE_HOST_UNAVAILABLE:
                    return "강의 생성 실패: 강의 호스트에 연결되지 않았습니다. LectureManager 실행과 호스트 주소를 확인하세요.";
                case LANSALIN_ERROR_CODE.LECTURE_PROCESS_REPEATED_EXIT:
                    return "강의 생성 실패: 강의 서버 프로세스가 반복 종료되었습니다. 서버의 실행 오류를 확인하세요.";
                case LANSALIN_ERROR_CODE.LECTURE_START_TIMEOUT:
                    return "강의 생성 실패: 제한 시간 내 강의 서버가 준비되지 않았습니다. 서버 실행 상태를 확인하세요.";
            }
            String lng_code = String.Empty;
            // When Config.Language is not empty, this assigns the current thread's UI culture as a
            // side effect, so it also affects other culture-dependent code on that thread. new
            // CultureInfo throws for a name the runtime does not recognize.
            if (Config.Language.Length > 0)
            {
                Thread.CurrentThread.CurrentUICulture =
                    new CultureInfo(Config.Language);
            }

            // Only exact culture names match: "en" and "zh-Hans". Specific names such as "en-US"
            // or "zh-CN" leave lng_code empty, so those users get the Korean table.
            if (Thread.CurrentThread.CurrentUICulture.ToString() == "en")
            {
                lng_code = "en";
            }
            else if (Thread.CurrentThread.CurrentUICulture.ToString() == "zh-Hans")
            {
                lng_code = "zh-Hans";
            }
            // The English table covers only a subset of codes; a code not listed here leaves the
            // switch and reaches the Korean switch below.
            if (lng_code == "en")
            {
                switch (ErrorCode)
                {
                    // Generic
                    case LANSALIN_ERROR_CODE.OK:
                        return "The operation completed successfully";
                    case LANSALIN_ERROR_CODE.UNKNOWN_ERROR:
                        return "The error code is not recognized";
                    case LANSALIN_ERROR_CODE.NOT_FOR_EXCEPTION:
                        return "Incorrect error code";
                    case LANSALIN_ERROR_CODE.WRONG_EXECUTE_ARGUMENT:
                        return "The execution argument is invalid";
                    case LANSALIN_ERROR_CODE.WRONG_VERSION:
                        return "Incorrect version";
                    case LANSALIN_ERROR_CODE.CONNECT_FAILED:
                        return "The server could not be found.";
                    case LANSALIN_ERROR_CODE.AFTER_INSTALL_NO_ARGUMENT:
                        return "Excute program again";
                    case LANSALIN_ERROR_CODE.RECORDER_DISABLED:
                        return "The function is not allowed";
                    case LANSALIN_ERROR_CODE.DB_WRONG_USER_PASSWORD:
                        return "The password is invaild";

                    // To be Logout
                    case LANSALIN_ERROR_CODE.LOGOUT_NO_MSG:
                        return "Logout successfully";
                    case LANSALIN_ERROR_CODE.LOGOUT_KICKED:
                        return "Logout_expelled";
                    case LANSALIN_ERROR_CODE.LOGOUT_DUPLICATED:
                        return "Logout_duplicated user";
                    case LANSALIN_ERROR_CODE.LOGOUT_CLOSED:
                        return "Logout_lecture is closed";
                    case LANSALIN_ERROR_CODE.LOGOUT_INVALID_TEACHER:
                        return "Logout_no permission";
                    case LANSALIN_ERROR_CODE.LOGOUT_LOCAL_DISCONNECTED:
                        return "Logout_disconnected";

                    case LANSALIN_ERROR_CODE.NOT_TO_SELF:
                        return "Can not apply to yourself";
                    case LANSALIN_ERROR_CODE.TARGET_NOT_CONNECTED:
                        return "The user is not exist";
                    case LANSALIN_ERROR_CODE.TARGET_ALREADY_CASTER:
                        return "The user has permission already";
                    case LANSALIN_ERROR_CODE.TARGET_NOT_CASTER:
                        return "The user has no permission";
                    case LANSALIN_ERROR_CODE.CHAT_DISABLED:
                        return "The chat function is disabled";
                    case LANSALIN_ERROR_CODE.WHISPER_DISABLED:
                        return "The whisper function is disabled";
                    case LANSALIN_ERROR_CODE.CHAT_NOT_ALLOWED:
                        return "Chat is not allowed";
                    case LANSALIN_ERROR_CODE.WHISPER_NOT_ALLOWED:
                        return "Whisper is not allowed";
                    case LANSALIN_ERROR_CODE.WHISPER_REFUSED:
                        return "The user refused whisper";
                    case LANSALIN_ERROR_CODE.CASTER_IS_FULL:
                        return "Permission is full";
                    case LANSALIN_ERROR_CODE.AUDIO_DEVICE_LOST:
                        return "Audio device is removed";
                    case LANSALIN_ERROR_CODE.CHAT_ENABLED:
                        return "The chat function is enabled";
                    case LANSALIN_ERROR_CODE.TEACHER_INVAILD_USER:
                        return "The user can not be privileged";
                }

            }
            else if (lng_code == "zh-Hans")
            {
                // Same subset as the English table; unlisted codes continue on to the Korean
                // switch.
                switch (ErrorCode)
                {
                    // Generic
                    case LANSALIN_ERROR_CODE.OK:
                        return "正常";
                    case LANSALIN_ERROR_CODE.UNKNOWN_ERROR:
                        return "发生无法识别的错误";
                    case LANSALIN_ERROR_CODE.NOT_FOR_EXCEPTION:
                        return "无法使用的错误码";
                    case LANSALIN_ERROR_CODE.WRONG_EXECUTE_ARGUMENT:
                        return "请您在LansaLin网站上执行";
                    case LANSALIN_ERROR_CODE.WRONG_VERSION:
                        return "版本错误";
                    case LANSALIN_ERROR_CODE.CONNECT_FAILED:
                        return "无法连接服务器";
                    case LANSALIN_ERROR_CODE.AFTER_INSTALL_NO_ARGUMENT:
                        return "请您重新启动软件";
                    case LANSALIN_ERROR_CODE.RECORDER_DISABLED:
                        return "录像功能被禁止了";
                    case LANSALIN_ERROR_CODE.DB_WRONG_USER_PASSWORD:
                        return "密码错误";

                    // To be Logout
                    case LANSALIN_ERROR_CODE.LOGOUT_NO_MSG:
                        return "注销-正常";
                    case LANSALIN_ERROR_CODE.LOGOUT_KICKED:
                        return "注销-被踢出了";
                    case LANSALIN_ERROR_CODE.LOGOUT_DUPLICATED:
                        return "注销-重复注销";
                    case LANSALIN_ERROR_CODE.LOGOUT_CLOSED:
                        return "注销-结束教课";
                    case LANSALIN_ERROR_CODE.LOGOUT_INVALID_TEACHER:
                        return "注销-没有权限";
                    case LANSALIN_ERROR_CODE.LOGOUT_LOCAL_DISCONNECTED:
                        return "注销-断线";

                    case LANSALIN_ERROR_CODE.NOT_TO_SELF:
                        return "无法向自己执行";
                    case LANSALIN_ERROR_CODE.TARGET_NOT_CONNECTED:
                        return "此用户不在线";
                    case LANSALIN_ERROR_CODE.TARGET_ALREADY_CASTER:
                        return "此用户已有播放权限";
                    case LANSALIN_ERROR_CODE.TARGET_NOT_CASTER:
                        return "此用户灭有播放权限";
                    case LANSALIN_ERROR_CODE.CHAT_DISABLED:
                        return "网聊功能还没激活";
                    case LANSALIN_ERROR_CODE.WHISPER_DISABLED:
                        return "耳语功能还没激活";
                    case LANSALIN_ERROR_CODE.CHAT_NOT_ALLOWED:
                        return "网聊功能被禁止";
                    case LANSALIN_ERROR_CODE.WHISPER_NOT_ALLOWED:
                        return "耳语功能被禁止";
                    case LANSALIN_ERROR_CODE.WHISPER_REFUSED:
                        return "对方在拒绝耳语状态";
                    case LANSALIN_ERROR_CODE.CASTER_IS_FULL:
                        return "播放权限已满";
                    case LANSALIN_ERROR_CODE.AUDIO_DEVICE_LOST:
                        return "音频设备被删除";
                    case LANSALIN_ERROR_CODE.CHAT_ENABLED:
                        return "网聊功能已激活了";
                    case LANSALIN_ERROR_CODE.TEACHER_INVAILD_USER:
                        return "向此用户无法交出讲课权限";

                }
            }

            // Default table, used when no other language matched or the chosen language had no
            // entry. It is the only table with the ADMISSION, MANAGER, LECTURE, DB, VOD and update
            // codes.
            switch (ErrorCode)
            {
                // Generic
                case LANSALIN_ERROR_CODE.OK:
                    return "정상";
                case LANSALIN_ERROR_CODE.UNKNOWN_ERROR:
                    return "확인할 수 없는 에러가 발생하였습니다.";
                case LANSALIN_ERROR_CODE.NOT_FOR_EXCEPTION:
                    return "사용할 수 없는 에러코드 값입니다.";

                case LANSALIN_ERROR_CODE.WRONG_EXECUTE_ARGUMENT:
                    return "LansaLin 웹을 통해서 실행시켜 주세요.";
                case LANSALIN_ERROR_CODE.WRONG_VERSION:
                    return "다른 버젼을 사용하고 있습니다.";
                case LANSALIN_ERROR_CODE.CONNECT_FAILED:
                    return "서버를 찾을 수 없습니다.";
                case LANSALIN_ERROR_CODE.AFTER_INSTALL_NO_ARGUMENT:
                    return "실행 링크를 클릭하여, 다시 실행시켜 주세요.";
                // The ADMISSION texts already contain a bracketed number, and Enum2String skips
                // its own suffix when the message already contains the "[value]" text for the
                // code.
                case LANSALIN_ERROR_CODE.ADMISSION_INVALID:
                    return "접속 서명 형식 또는 강의 정보가 올바르지 않습니다. 웹에서 다시 입장하세요. [1100]";
                case LANSALIN_ERROR_CODE.ADMISSION_TIME:
                    return "접속 링크가 만료됐거나 서버 시각이 맞지 않습니다. 웹에서 새로 입장하고 서버 시각을 확인하세요. [1101]";
                case LANSALIN_ERROR_CODE.ADMISSION_ADDRESS:
                    return "웹에서 지정한 서버 주소와 서버 설정의 공개 주소가 다릅니다. [1102]";
                case LANSALIN_ERROR_CODE.ADMISSION_KEY:
                    return "접속 서명에 대응하는 사용 중 공개키를 찾거나 읽을 수 없습니다. 서버의 사이트 키를 확인하세요. [1103]";
                case LANSALIN_ERROR_CODE.ADMISSION_SITE_DISABLED:
                    return "서버에서 이 사이트의 접속이 중지되어 있습니다. [1104]";
                case LANSALIN_ERROR_CODE.ADMISSION_SIGNATURE:
                    return "접속 서명을 검증하지 못했습니다. 웹 개인키와 서버 공개키의 쌍을 확인하세요. [1105]";
                case LANSALIN_ERROR_CODE.ADMISSION_REPLAY:
                    return "이미 사용한 접속 링크입니다. 웹의 강의 입장 버튼을 다시 누르세요. [1106]";
                case LANSALIN_ERROR_CODE.ADMISSION_SCHEMA:
                    return "서버의 접속 보안 테이블 또는 열이 없습니다. 기존 DB 보안 테이블 추가를 확인하세요. [1107]";
                case LANSALIN_ERROR_CODE.ADMISSION_DATABASE:
                    return "서버 접속 보안 DB 처리에 실패했습니다. DB 연결·권한·호환 설정을 확인하세요. [1108]";
                case LANSALIN_ERROR_CODE.ADMISSION_SESSION:
                    return "이전 접속 세션을 사용할 수 없습니다. 웹에서 다시 입장하세요. [1109]";

                case LANSALIN_ERROR_CODE.MANAGER_UNKNOWN_ERROR:
                    return "확인할 수 없는 매니저 서버 에러가 발생했습니다..";
                case LANSALIN_ERROR_CODE.MANAGER_INVALID_COMMAND:
                    return "비정상정인 매니저 서버 명령어입니다.";

                case LANSALIN_ERROR_CODE.LECTURE_NOT_OPENED:
                    return "개설되지 않은 강의입니다.";
                case LANSALIN_ERROR_CODE.LECTURE_ALREADY_OPENED:
                    return "이미 개설된 강의입니다.";
                case LANSALIN_ERROR_CODE.FAILED_TO_OPEN_LECTURE:
                    return "강의 개설중에 오류가 발생하였습니다.";
                case LANSALIN_ERROR_CODE.FAILED_TO_CLOSE_LECTURE_NO_LECTURE:
                    return "종료하고자 하는 강의가 존재하지 않습니다.";
                case LANSALIN_ERROR_CODE.FAILED_TO_START_RECORD:
                    return "녹화 요청이 실패하였습니다.";
                case LANSALIN_ERROR_CODE.CANNOT_MAKE_NEW_LECTURE_SERVER:
                    return "강의 서버를 생성할 수 없습니다.";
                case LANSALIN_ERROR_CODE.CANNOT_FIND_LECTURE_SERVER:
                    return "강의 서버를 찾을 수 없습니다.";
                case LANSALIN_ERROR_CODE.LECTURE_OPEN_UNKNOWN_ERROR:
                    return "강의 생성중 확인할 수 없는 에러가 발생했습니다..";

                case LANSALIN_ERROR_CODE.CANNOT_MAKE_NEW_RECORDER:
                    return "녹화기를 생성할 수 없습니다.";
                case LANSALIN_ERROR_CODE.LECTURE_OPEN_FAILED_BY_PORT_FULL:
                    return "서버 포트 할당에 실패하였습니다.";
                case LANSALIN_ERROR_CODE.LECTURE_OPEN_FAILED_BY_KEY_FULL:
                    return "서버 키 할당에 실패하였습니다.";
                case LANSALIN_ERROR_CODE.SERVER_HAS_NO_SEAT:
                    return "서버에 할당 접속자 수가 초과되었습니다.";
                case LANSALIN_ERROR_CODE.LECTURE_OPEN_FAILED_BY_NO_TITLE:
                    return "강의 제목이 지정되지 않았습니다.";
                case LANSALIN_ERROR_CODE.LECTURE_OPEN_FAILED_BY_ID_NONE:
                    return "아이디가 지정되지 않았습니다.";
                case LANSALIN_ERROR_CODE.LECTURE_OPEN_FAILED_BY_NICK_NONE:
                    return "별명이 지정되지 않았습니다.";
                case LANSALIN_ERROR_CODE.LECTURE_UNACTIVE:
                    return "강의가 비활성 상태입니다.";

                case LANSALIN_ERROR_CODE.MANAGER_SOCKET_CLOSED:
                    return "매니저 연결이 종료되었습니다.";
                case LANSALIN_ERROR_CODE.MANAGER_NOT_CONNECTED:
                    return "매니저 서버에 연결되지 않았습니다.";
                case LANSALIN_ERROR_CODE.RECORDER_DISABLED:
                    return "녹화 기능이 금지되었습니다.";
                case LANSALIN_ERROR_CODE.LOGIN_UNKNOWN_ERROR:
                    return "로그인중에 확인할 수 없는 에러가 발생했습니다..";
                case LANSALIN_ERROR_CODE.DB_CONNECTION_FAILED:
                    // The DB messages use "\n" to separate a short title from a longer hint, while
                    // the connection-failure texts use "\r\n".
                    return "DB 연결 실패\n서버가 DB에 연결하지 못했습니다. DB 실행 상태와 연결 설정을 확인해 주세요.";
                case LANSALIN_ERROR_CODE.DB_UNKNOWN_ERROR:
                    return "DB 처리 실패\n서버에서 DB 정보를 처리하는 중 오류가 발생했습니다.";
                case LANSALIN_ERROR_CODE.DB_NOT_REGISTERED_LECTURE:
                    return "등록이 되어 있지 않은 강의입니다.";
                case LANSALIN_ERROR_CODE.DB_WRONG_USER_PASSWORD:
                    return "암호가 틀렸습니다.";
                case LANSALIN_ERROR_CODE.DB_PARSING_FAILED:
                    return "DB로 부터의 응답값을 해석할 수 없습니다.";
                case LANSALIN_ERROR_CODE.DB_LECTURE_REGISTER_FAILED:
                    return "강의 등록중 에러가 발생하였습니다.";
                case LANSALIN_ERROR_CODE.DB_USER_LOG_REGISTER_FAILED:
                    return "사용자 등록중 에러가 발생하였습니다.";
                case LANSALIN_ERROR_CODE.DB_INVALID_LECTURE_RECORD:
                    return "강의 내용이 정상적이지 않습니다.";
                case LANSALIN_ERROR_CODE.DB_INVALID_USER_RECORD:
                    return "사용자 내용이 정상적이지 않습니다.";
                case LANSALIN_ERROR_CODE.DB_FAIL_VOD_RECORD:
                    return "VOD 저장에 실패했습니다.";
                case LANSALIN_ERROR_CODE.DB_QUERY_ERROR:
                    return "DB 조회 실패\nDB 연결 후 쿼리를 실행하지 못했습니다. DB 구조와 조회 권한을 확인해 주세요.";
                case LANSALIN_ERROR_CODE.DB_LECTURE_REGIST_FAILED:
                    return "강의 등록에 실패했습니다.";
                case LANSALIN_ERROR_CODE.DB_USER_REGIST_FAILED:
                    return "사용자 등록에 실패했습니다.";
                case LANSALIN_ERROR_CODE.DB_USER_GETINFO_FAILED:
                    return "사용자 정보조회 실패\n해당 강의의 사용자 접속 정보가 없습니다. 웹에서 강의에 다시 입장해 주세요.";
                case LANSALIN_ERROR_CODE.DB_LECTURE_OPEN_FAILED:
                    return "강좌 개설 정보를 저장하지 못했습니다.";
                case LANSALIN_ERROR_CODE.DB_LECTURE_CLOSE_FAILED:
                    return "강좌 종료 정보를 저장하지 못했습니다.";
                case LANSALIN_ERROR_CODE.DB_USER_GETIN_FAILED:
                    return "사옹자 참여 정보를 저장하지 못했습니다.";
                case LANSALIN_ERROR_CODE.DB_USER_GETOUT_FAILED:
                    return "사용자 퇴장 정보를 저장하지 못했습니다.";
                case LANSALIN_ERROR_CODE.DB_LECTURE_COUNT_OVER:
                    return "개설할 수 있는 강의 수가 초과되었습니다.";
                case LANSALIN_ERROR_CODE.DB_USER_COUNT_OVER:
                    return "입장할 수 있는 사용자의 수가 초과되었습니다.";
                case LANSALIN_ERROR_CODE.DB_USER_IN_LECTURE_OVER:
                    return "강의에 입장할 수 있는 사용자 수가 초과되었습니다.";
                case LANSALIN_ERROR_CODE.UPDATE_EXECUTE_ERROR:
                    return "업데이트 프로그램을 실행할 수 없습니다. \n보안프로그램을 잠시 끄거나, 설치 파일을 받아서 설치해주세요.";

                // To be Logout
                case LANSALIN_ERROR_CODE.LOGOUT_NO_MSG:
                    return "정상적으로 로그아웃되었습니다.";
                case LANSALIN_ERROR_CODE.LOGOUT_KICKED:
                    return "강퇴되었습니다.";
                case LANSALIN_ERROR_CODE.LOGOUT_DUPLICATED:
                    return "중복된 사용자가 로그인하였습니다.";
                case LANSALIN_ERROR_CODE.LOGOUT_CLOSED:
                    return "강의가 종료되었습니다.";
                case LANSALIN_ERROR_CODE.LOGOUT_INVALID_TEACHER:
                    return "허용되지 않은 권한입니다.";
                case LANSALIN_ERROR_CODE.LOGOUT_LOCAL_DISCONNECTED:
                    return "서버 연결이 해제되었습니다.";

                // Chat
                case LANSALIN_ERROR_CODE.CHAT_UNKNOWN_ERROR:
                    return "확인할 수 없는 에러가 발생했습니다..";
                case LANSALIN_ERROR_CODE.CHAT_INVALID_FORMAT:
                    return "명령어 형식이 올바르지 않습니다.";
                case LANSALIN_ERROR_CODE.NOT_TO_SELF:
                    return "자신에게 실행할 수 없습니다.";
                case LANSALIN_ERROR_CODE.TARGET_NOT_CONNECTED:
                    return "해당 사용자가 접속하지 않았습니다.";
                case LANSALIN_ERROR_CODE.TARGET_ALREADY_CASTER:
                    return "해당 사용자가 이미 방송권한을 가지고 있습니다.";
                case LANSALIN_ERROR_CODE.TARGET_NOT_CASTER:
                    return "해당 사용자가 방송권한을 가지고 있지 않습니다.";
                case LANSALIN_ERROR_CODE.CHAT_DISABLED:
                    return "채팅이 비활성화 상태입니다.";
                case LANSALIN_ERROR_CODE.WHISPER_DISABLED:
                    return "귓말이 비활성화 상태입니다.";
                case LANSALIN_ERROR_CODE.CHAT_NOT_ALLOWED:
                    return "채팅 금지상태입니다.";
                case LANSALIN_ERROR_CODE.WHISPER_NOT_ALLOWED:
                    return "귓말 금지상태입니다.";
                case LANSALIN_ERROR_CODE.WHISPER_REFUSED:
                    return "상대방이 귓말 수신상태가 아닙니다.";
                case LANSALIN_ERROR_CODE.CASTER_IS_FULL:
                    return "모든 방송권한이 다 찼습니다.";
                case LANSALIN_ERROR_CODE.AUDIO_DEVICE_LOST:
                    return "오디오 장치가 제거되었습니다.";

                //VOD
                case LANSALIN_ERROR_CODE.NUM_GEN_FULL:
                    return "가용한 숫자 영역이 포화되었습니다.";
                case LANSALIN_ERROR_CODE.NOT_VOD_FILE:
                    return "VOD 파일이 아닙니다.";
                case LANSALIN_ERROR_CODE.VOD_OLD_VERSION:
                    // This message embeds CRLF line breaks and an escaped backslash path, so it
                    // shows as several lines.
                    return "이전 버전의 VOD파일이 저장되어 있습니다.\r\n내문서\\LansaLin\\VOD 폴더 안의 파일을 삭제하고\r\n다시 실행해 주세요.";
                case LANSALIN_ERROR_CODE.NOT_FOUND_VOD_FILE:
                    return "VOD URL이 잘못되었습니다. 파일을 찾을 수 없습니다. ";

                case LANSALIN_ERROR_CODE.CHAT_ENABLED:
                    return "채팅이 활성화 상태입니다.";
                case LANSALIN_ERROR_CODE.TEACHER_INVAILD_USER:
                    return "강사 권한을 넘길 수 없는 사용자입니다.";
            }
            // Reached for any code with no entry in the selected tables; Enum2String replaces null
            // with the enum name.
            return null;
        }

        public static string Enum2String(this LANSALIN_ERROR_CODE ErrorCode)
        {
            string message = OnlyEnum2String(ErrorCode);
            // Enum.ToString returns the member name, or the plain number when the value matches no
            // named member, so the result is never null.
            if (message == null) message = ErrorCode.ToString();
            // The code is formatted as an unsigned decimal inside brackets; the same string is
            // used for the duplicate check and for the suffix.
            String Code = "[" + ((uint)ErrorCode).ToString() + "]";
            String ShowText = message;
            // No suffix is added for value 0, for values in the IsStatus range, or when the
            // message already contains the bracketed code, as the ADMISSION texts do.
            if ((uint)ErrorCode != 0u &&
                false == IsStatus(ErrorCode) &&
                false == message.Contains(Code))
            {
                // A single space separates the message and the code; for multi-line messages the
                // code lands at the end of the last line.
                ShowText = ShowText + " " + Code;
            }

            return ShowText;
        }
    }
}
