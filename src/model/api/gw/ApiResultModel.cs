/*
 * Shape of the gateway JSON reply that ApiRequest.PostForm deserializes and unwraps.
 */
namespace mock.model.api.gw
{
    public class ApiResultModel
    {
        public object data { get; set; }
        public string message { get; set; }
        public string statusCode { get; set; }
    }
}
