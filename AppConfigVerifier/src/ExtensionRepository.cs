using System;
using System.Collections.Generic;

namespace AppConfigVerifier
{
    /// <summary>
    /// Holds one instance of each extension type for its owner, made on first request through a
    /// constructor that takes the owner, or else a parameterless one.
    /// </summary>
    public class ExtensionRepository
    {
        private readonly IExtensibleObject _Owner;
        private readonly Dictionary<Type, object> _Extensions = new Dictionary<Type, object>();

        public ExtensionRepository(IExtensibleObject owner)
        {
            _Owner = owner;
        }

        public T GetExtension<T>()
        {
            object extension;
            if (!_Extensions.TryGetValue(typeof(T), out extension))
            {
                extension = CreateExtension(typeof(T));
                _Extensions.Add(typeof(T), extension);
            }
            return (T)extension;
        }

        private object CreateExtension(Type type)
        {
            var ownerConstructor = type.GetConstructor(new[] { _Owner.GetType() });
            if (ownerConstructor != null) return ownerConstructor.Invoke(new object[] { _Owner });
            var constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor != null) return constructor.Invoke(null);
            throw new ExtensionCreationException(type + " has no constructor taking " + _Owner.GetType() + " or no argument");
        }
    }
}
