/*
 * Packs a server description and license text into a Base64 string with an integrity hash, and
 * unpacks it again. Encode hashes the JSON of the container's two properties with MD5. It then
 * writes a DTO carrying both properties plus that hash as JSON, then Base64. Decode reverses the
 * steps, rebuilds a plain container and recomputes the hash the same way. Any change to the
 * payload after encoding makes the hashes differ and raises InvalidHashException.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace DominationLicenseUpdater
{
    public class LicenseContainer
    {
        public ServerDescription ServerDescription { get; set; }
        public string License { get; set; }

        public string Encode()
        {
            // The hash is taken over this container as serialized before the DTO exists, so the
            // stored Hash never feeds into itself.
            var dto = new LicenseContainerDto {ServerDescription = ServerDescription, License = License, Hash = ComputeHash(this)};
            var serializer = new DataContractJsonSerializer(dto.GetType());
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, dto);
            // InsertLineBreaks wraps the output every 76 characters, and Convert.FromBase64String
            // in Decode skips that whitespace.
            return Convert.ToBase64String(stream.ToArray(), Base64FormattingOptions.InsertLineBreaks);
        }

        public static LicenseContainer Decode(string s)
        {
            var data = Convert.FromBase64String(s);
            var serializer = new DataContractJsonSerializer(typeof(LicenseContainerDto));
            using var stream = new MemoryStream(data, false);
            var dto = (LicenseContainerDto)serializer.ReadObject(stream);
            // A plain LicenseContainer is rebuilt so ComputeHash serializes the same type and
            // properties that Encode hashed; hashing the DTO would include the stored hash and
            // never match.
            var container = new LicenseContainer
            {
                ServerDescription = dto.ServerDescription,
                License = dto.License,
            };
            var hash = ComputeHash(container);
            if (!dto.Hash.SequenceEqual(hash))
                throw new InvalidHashException();
            return container;
        }

        private static byte[] ComputeHash(object obj)
        {
            // The serializer is built for the runtime type, so the hashed JSON depends on which
            // class obj actually is.
            var serializer = new DataContractJsonSerializer(obj.GetType());
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, obj);
            var data = stream.ToArray();
            using var md5 = MD5.Create();
            return md5.ComputeHash(data);
        }

        /// <summary>
        /// Inherits ServerDescription and License and adds the stored hash, giving the encoded form
        /// all three fields.
        /// </summary>
        public class LicenseContainerDto : LicenseContainer
        {
            public byte[] Hash { get; set; }
        }
    }
}
