/*
 * Exception for a license that does not fit the target server. The parameterless constructor
 * supplies a fixed default message, and the other constructors follow the standard exception
 * pattern.
 */
using System;
using System.Runtime.Serialization;

namespace DominationLicenseUpdater
{
    public class IncompatibleServerException : Exception
    {
        public IncompatibleServerException()
            : this("Лицензия не совместима с данным сервером") { }

        public IncompatibleServerException(string message) : base(message) { }
        public IncompatibleServerException(string message, Exception innerException) : base(message, innerException) { }
        protected IncompatibleServerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
