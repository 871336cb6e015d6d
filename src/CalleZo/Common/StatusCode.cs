/*
 * Two outcomes, OK (0) and Failure (1); the other names are aliases.
 */
namespace CalleZo.Common
{
    public enum StatusCode
    {
        OK = 0,
        Failure = 1,
        Success = OK,
        Normal = OK,
        Fail = Failure,
        Error = Failure,
        ExceptionOccurred = Failure
    }
}
