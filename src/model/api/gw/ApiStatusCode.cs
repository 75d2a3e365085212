/*
 * Exposes one shared, mutable static status-code string named TokenTimeout.
 */
namespace mock.model.api.gw
{
    public class ApiStatusCode
    {
        public ApiStatusCode()
        {
        }
        public static string TokenTimeout = "SHD-0112";
    }
}
