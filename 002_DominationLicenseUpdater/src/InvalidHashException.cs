/*
 * Exception that LicenseContainer.Decode throws when decoded license data fails its hash check.
 * The parameterless constructor supplies a fixed default message, and the rest follow the standard
 * constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace DominationLicenseUpdater
{
    public class InvalidHashException : Exception
    {
        public InvalidHashException()
            : this("Данные были повреждены") { }

        public InvalidHashException(string message) : base(message) { }
        public InvalidHashException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidHashException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
