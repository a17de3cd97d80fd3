/*
 * Declares five serializable exception types for the RWS code. Each is a plain Exception subclass
 * with the usual four constructors and no extra data. Form throws HttpClientException when a
 * form's action is blank or its upload file does not exist.
 */
using System;

namespace DRAVEVIO.Robotics.RWS.Common
{
    [Serializable]
    public class ResourceNotFoundException : Exception
    {
        /// <summary>
        /// Used when the exception is deserialized; a [Serializable] exception type needs this
        /// constructor for that.
        /// </summary>
        protected ResourceNotFoundException(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context) : base(info,context)
        {
        }

        public ResourceNotFoundException()
        {
        }

        public ResourceNotFoundException(String message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its stack trace is not lost when
        /// wrapping it.
        /// </summary>
        public ResourceNotFoundException(String message, Exception inner)
            : base(message, inner)
        {

        }
    }

    [Serializable]
    public class InvalidResourceException : Exception
    {
        protected  InvalidResourceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context)
        {
        }

        public InvalidResourceException()
        {
        }

        public InvalidResourceException(String message) : base(message)
        {
        }

        public InvalidResourceException(String message, Exception inner)
            : base(message, inner)
        {

        }
    }

    [Serializable]
    public class NavigationException : Exception
    {
        protected NavigationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public NavigationException()
        {
        }

        public NavigationException(String message)
            : base(message)
        {
        }

        public NavigationException(String message, Exception inner)
            : base(message, inner)
        {

        }
    }

    [Serializable]
    public class AppStateParserException : Exception
    {
        protected AppStateParserException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context)
        {
        }

        public AppStateParserException()
        {
        }

        public AppStateParserException(String message) : base(message)
        {
        }

        public AppStateParserException(String message, Exception inner)
            : base(message, inner)
        {

        }
    }

    /// <summary>
    /// Thrown by Form.Submit for a blank action and by its upload path when the named file does not
    /// exist.
    /// </summary>
    [Serializable]
    public class HttpClientException : Exception
    {
        protected HttpClientException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context)
        {
        }

        public HttpClientException()
        {
        }

        public HttpClientException(String message) : base(message)
        {
        }

        public HttpClientException(String message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
