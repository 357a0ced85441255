/*
 * Severity of a logged message, which is either a warning or an error.
 */
namespace AppConfigVerifier
{
    public enum LogType
    {
        Warning,
        Error
    }
}
