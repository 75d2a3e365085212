/*
 * Declares the gateway call that posts a form with a token and returns ResultModel<string>.
 */
using mock.model;

namespace mock.api.gw
{
    /// <summary>
    /// API网关访问接口
    /// </summary>
    public interface IApiRequest
    {
        ResultModel<string> PostForm(string relativeUrl, string token, string extInfo, string param = null, int timeout = 30000);
    }
}
