namespace mock.model
{
    /// <summary>
    /// Result of a call: a new result is Ok, and the callers set Fail with StatusCode and Message
    /// when something fails.
    /// </summary>
    public class ResultModel<T>
    {
        public T Data { get; set; }
        public ResultState ResultState { get; set; } = ResultState.Ok;
        public string StatusCode { get; set; }
        public string Message { get; set; }
    }
}
