namespace AppConfigVerifier
{
    /// <summary>
    /// State shared by every token of one run: the file content, its logger and its extensions.
    /// </summary>
    public class GlobalInfo : IExtensibleObject
    {
        private readonly string _Content;
        private readonly Logger<GlobalInfo> _Log;
        private readonly ExtensionRepository _Extensions;

        public GlobalInfo(string content)
        {
            _Content = content;
            _Log = new Logger<GlobalInfo>(this, content);
            _Extensions = new ExtensionRepository(this);
        }

        public string Content { get { return _Content; } }

        public Logger<GlobalInfo> Log { get { return _Log; } }

        public T GetExtension<T>()
        {
            return _Extensions.GetExtension<T>();
        }
    }
}
