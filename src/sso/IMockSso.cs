/*
 * Declares the SSO client calls: three ways to log in (user name and password, with generic
 * validation keys, or by access token), logout, token refresh and reading the current TGT. Logins
 * default to a timeout of 30000, the other calls to 3000.
 */
using mock.model;

namespace mock.sso
{
    /// <summary>
    /// Mock服务接口
    /// </summary>
    public interface IMockSso
    {
        ResultModel<string> LoginByProxy(string at, int timeout = 30000);

        ResultModel<string> Login(string loginName, string password, int timeout = 30000);

        ResultModel<string> LoginByGeneric(string loginName, string password,
            string validateAccountKey, string validatePasswordKey, string loginType,
            string validateUserUrlKeyValue, string getUserInfoUrlKeyValue,
            int timeout = 30000);

        ResultModel<string> Logout(int timeout = 3000);

        ResultModel<string> GetFlushToken(int timeout = 3000);

        ResultModel<string> GetCurrLoginTgt(int timeout = 3000);
    }
}
