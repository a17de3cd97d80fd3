using System;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Thrown when a product or licence version can't be parsed.
    /// </summary>
    [Serializable]
    public class InValidProductOrLicenseVersionException : Exception
    {
        protected InValidProductOrLicenseVersionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public InValidProductOrLicenseVersionException()
        {
        }

        public InValidProductOrLicenseVersionException(String message) : base(message)
        {
        }

        public InValidProductOrLicenseVersionException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
