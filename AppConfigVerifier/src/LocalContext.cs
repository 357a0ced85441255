/*
 * Per-token context that rules read from and log to. Its logger works on the type name alone, so
 * rules pass offsets inside the name. Each message is translated into a position in the whole
 * content and forwarded to the GlobalInfo log. Extensions are fetched through an
 * ExtensionRepository tied to this context.
 */
namespace AppConfigVerifier
{
    public class LocalContext : IExtensibleObject
    {
        private readonly TypeToken _Token;
        private readonly ExtensionRepository _Extensions;
        private readonly Logger<LocalContext> _Log;
        private readonly GlobalInfo _GlobalInfo;

        public LocalContext(TypeToken token, GlobalInfo globalInfo)
        {
            _GlobalInfo = globalInfo;
            _Token = token;
            _Log = new Logger<LocalContext>(this, token.TypeName);
            _Log.LogReceived += _Log_LogReceived;
            _Extensions = new ExtensionRepository(this);
        }

        void _Log_LogReceived(LocalContext sender, Location startLocation, Location endLocation, string message, LogType type)
        {
            _GlobalInfo.Log.Send(message, GetFileLocation(startLocation), GetFileLocation(endLocation), type);
        }

        public Logger<LocalContext> Log { get { return _Log; } }

        public GlobalInfo GlobalInfo { get { return _GlobalInfo; } }

        public TypeToken Token { get { return _Token; } }

        public string TypeName { get { return _Token.TypeName; } }

        private Location GetFileLocation(Location localLocation)
        {
            Location location;
            if (localLocation.Line == 0)
            {
                location = new Location(_Token.Location.Line, _Token.Location.Column + localLocation.Column);
            }
            else
            {
                location = new Location(_Token.Location.Line + localLocation.Line, localLocation.Column);
            }
            return location;
        }

        public T GetExtension<T>()
        {
            return _Extensions.GetExtension<T>();
        }
    }
}
