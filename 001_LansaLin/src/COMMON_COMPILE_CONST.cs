/*
 * Holds client-wide compile-time switches, and GetAlias, which ignores the login ID and returns
 * the nickname unchanged.
 */
namespace LansaLin
{
    static class COMMON_COMPILE_CONST
    {
        private const bool USER_ALIAS_AS_USER_LOGIN_ID = false;
#pragma warning restore
#pragma warning disable 0162 // 도달할 수 없는코드가있습니다.
        public const bool CLIENT_PRINT_CHAT = true;

        public static string GetAlias(string UserLoginId, string UserNickName)
        {
            return UserNickName;
        }
#pragma warning restore
    }
}
