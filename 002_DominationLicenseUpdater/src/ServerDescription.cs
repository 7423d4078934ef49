/*
 * Identity and capability data of a video server. Two descriptions count as compatible when their
 * Inn and RKey match, whatever their version, name or other fields.
 */
using System;

namespace DominationLicenseUpdater
{
    public class ServerDescription
    {
        public string Inn { get; set; }
        public Version Version { get; set;}
        public string Sticker { get; set;}

        public string RKey { get; set; }
        public int VideoInputs { get; set; }
        public string Name { get; set; }

        public int HPro { get; set; }

        public bool IsCompatible(ServerDescription desc) =>
            Inn == desc.Inn && RKey == desc.RKey;
    }
}
