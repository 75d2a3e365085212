/*
 * Two outcomes of a call; Ok is value 0, the enum default.
 */
namespace mock.model
{
    public enum ResultState
    {
        Ok,
        Fail
    }
}
