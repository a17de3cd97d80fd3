using System;
using System.Runtime.Serialization;

namespace OptionManager
{
    #region "OptionManagerException Class"

    /// <summary>
    /// An custom exception that represents exceptions that occur while using OptionManager
    /// </summary>
    /// <remarks>
    /// This class encapsulate specific error messages
    /// </remarks>
    [Serializable()]
    public class OptionManagerException : Exception
    {
        #region Constructor (s)

        /// <summary>
        /// Initializes a new instance of the OptionManagerException class
        /// </summary>
        /// <remarks>
        /// This method is used to indicate that while processing the ProductManifest xml file options, an exception was thrown
        /// </remarks>
        public OptionManagerException() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptionManagerException class
        /// </summary>
        /// <param name="message">The detailed exception message</param>
        /// <remarks>
        /// This method is used to indicate the custom error message and details about the error message.
        /// </remarks>
        public OptionManagerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptionManagerException class
        /// </summary>
        /// <param name="message">The detailed exception message</param>
        /// <param name="innerException">The inner exception</param>
        /// <remarks>
        /// This method is used to indicate the exception that had occured while processing the ProductManifest xml file options
        /// specifying the appropriate error message and inner exception
        /// </remarks>
        public OptionManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptionManagerException class
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        /// <remarks>
        /// This method desecribes the method to deserialize data.
        /// </remarks>
        protected OptionManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion "Constructors"
    }
    #endregion "OptionManagerException Class"

    #region "OptionMaxUsageLimitException Class"

    /// <summary>
    /// An custom exception that represents exceeding the maximum usage limit of an option
    /// </summary>
    [Serializable()]
    public class OptionMaxUsageLimitException : Exception
    {
        #region Constructor (s)

        /// <summary>
        /// Initializes a new instance of the OptionMaxUsageLimitException class
        /// </summary>
        public OptionMaxUsageLimitException() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptionMaxUsageLimitException class
        /// </summary>
        /// <param name="message">The detailed exception message</param>
        public OptionMaxUsageLimitException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptionMaxUsageLimitException class
        /// </summary>
        /// <param name="message">The detailed exception message</param>
        /// <param name="innerException">The inner exception</param>
        public OptionMaxUsageLimitException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptionMaxUsageLimitException class
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        protected OptionMaxUsageLimitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion "Constructors"
    }
    #endregion "OptionMaxUsageLimitException Class"

    #region "InvalidProductManifestException Class"

    /// <summary>
    /// An custom exception that represents an invalid product manifest
    /// </summary>
    [Serializable()]
    public class InvalidProductManifestException : Exception
    {
        #region Constructor (s)

        /// <summary>
        /// Initializes a new instance of the InvalidProductManifestException class
        /// </summary>
        public InvalidProductManifestException() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidProductManifestException class
        /// </summary>
        /// <param name="message">The detailed exception message</param>
        public InvalidProductManifestException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidProductManifestException class
        /// </summary>
        /// <param name="message">The detailed exception message</param>
        /// <param name="innerException">The inner exception</param>
        public InvalidProductManifestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidProductManifestException class
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        protected InvalidProductManifestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion "Constructors"
    }
    #endregion "InvalidProductManifestException Class"
}
