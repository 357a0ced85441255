/*
 * Signature for log callbacks that carry a sender, span, message and severity.
 */
namespace AppConfigVerifier
{
    public delegate void GenericLogDelegate<T>(T sender, Location startLocation, Location endLocation, string message, LogType type);
}
