/*
 * Exception type that carries only a message and an optional inner exception, with the usual set
 * of constructors.
 */
using System;

namespace AppConfigVerifier
{
    [Serializable]
    public class ExtensionCreationException : Exception
    {
        #region Constructors

        public ExtensionCreationException()
        {
        }

        public ExtensionCreationException(string message)
            : base(message)
        {
        }

        public ExtensionCreationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, which lets this [Serializable] exception be rebuilt from
        /// SerializationInfo when it crosses a serialization boundary.
        /// </summary>
        protected ExtensionCreationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
