/*
 * Raises log events for one sender over one text. The index-based Send overloads convert positions
 * in that text into locations. Every overload ends in the location overload, which raises the
 * warning or error event and then LogReceived.
 */
using System;

namespace AppConfigVerifier
{
    public class Logger<T>
    {
        private readonly T _Sender;
        private readonly string _Content;

        public Logger(T sender, string content)
        {
            _Sender = sender;
            _Content = content;
        }

        public event LogDelegate<T> ErrorReceived;
        public event LogDelegate<T> WarningReceived;
        public event GenericLogDelegate<T> LogReceived;

        public void Send(string message, int startIndex, int endIndex, LogType type)
        {
            Send(message, Location.GetLocation(startIndex, _Content), Location.GetLocation(endIndex, _Content), type);
        }

        public void Send(string message, LogType type)
        {
            // Both ends point at the text's first character.
            Send(message, 0, 0, type);
        }

        public void Send(string message, int startIndex, LogType type)
        {
            // The span runs from startIndex to the text's last character.
            Send(message, startIndex, _Content.Length - 1, type);
        }

        public void Send(string message, Location startLocation, Location endLocation, LogType type)
        {
            if (type == LogType.Warning)
            {
                if (WarningReceived != null) WarningReceived(_Sender, startLocation, endLocation, message);
            }
            else if (type == LogType.Error)
            {
                if (ErrorReceived != null) ErrorReceived(_Sender, startLocation, endLocation, message);
            }
            else
            {
                // Any LogType other than Warning or Error throws before LogReceived is raised.
                throw new NotSupportedException();
            }

            if (LogReceived != null) LogReceived(_Sender, startLocation, endLocation, message, type);
        }
    }
}
