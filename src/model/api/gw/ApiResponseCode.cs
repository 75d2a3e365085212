/*
 * Maps gateway error-code patterns, each two digits followed by xx, to Chinese category
 * descriptions such as authentication, circuit-breaker, routing or flow-control errors. The
 * dictionary is a public, mutable static field.
 */
using System.Collections.Generic;

namespace mock.model.api.gw
{
    public class ApiResponseCode
    {
        public ApiResponseCode()
        {
        }
        public static Dictionary<string, string> CodeDict = new Dictionary<string, string>()
        {
            {"00xx", "网关内部错误"},
            {"01xx", "鉴权类错误"},
            {"02xx", "黑白名单类错误"},
            {"03xx", "熔断类错误"},
            {"04xx", "负载类错误"},
            {"05xx", "统一路由类错误"},
            {"07xx", "参数校验类错误"},
            {"08xx", "协议参数转换类错误"},
            {"09xx", "流量控制类错误"},
            {"10xx", "路由类错误"},
            {"11xx", "安全加解密类错误"},
            {"12xx", "统计类错误"},
            {"13xx", "参数转换类错误"},
        };
    }

}
