/*
 * Log callback signature: sender, start and end locations, and message.
 */
namespace AppConfigVerifier
{
    public delegate void LogDelegate<T>(T sender, Location startLocation, Location endLocation, string message);
}
