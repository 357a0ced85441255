namespace AppConfigVerifier
{
    /// <summary>
    /// An object that carries extensions, one instance of each extension type.
    /// </summary>
    public interface IExtensibleObject
    {
        T GetExtension<T>();
    }
}
