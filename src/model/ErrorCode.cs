/*
 * Status codes set on results for network exceptions and other local failures.
 */
namespace mock.model
{
    public class ErrorCode
    {
        public ErrorCode()
        {
        }
         
        public static string LOCAL_INNER_ERROR = "110110";
        public static string NETWORK_ERROR = "110111";
    }
}
