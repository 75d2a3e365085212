namespace mock.util.httpUtils
{
    /// <summary>
    /// Descriptive status carried by HttpRefusedException.
    /// </summary>
    public enum HttpDescribeStatus
    {
    }
}
