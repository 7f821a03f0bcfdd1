/*
 * Maps each USER_LEVEL_CODE to a fixed Korean role label. Any value not listed, such as an integer
 * cast to the enum that matches no member, falls to the default label.
 */
namespace LansaLin
{
    internal static class UserLevelTypeExtension
    {
        public static string Enum2String(this LansaLin.USER_LEVEL_CODE ul)
        {
            switch (ul) {
            case LansaLin.USER_LEVEL_CODE.TEACHER:
                return "강사";
            case LansaLin.USER_LEVEL_CODE.SYSTEM:
                return "시스템";
            case LansaLin.USER_LEVEL_CODE.GUEST:
                return "게스트";
            case LansaLin.USER_LEVEL_CODE.STUDENT:
                return "수강생";
            case LansaLin.USER_LEVEL_CODE.MOBILE:
                return "모바일";
            case LansaLin.USER_LEVEL_CODE.SUB_TEACHER:
                return "부강사";
            case LansaLin.USER_LEVEL_CODE.WATCHER:
                return "감시자";
            default:
                return "비정상";
            }
        }
    }
}
