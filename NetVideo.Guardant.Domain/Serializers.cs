namespace NetVideo.Guardant.Domain;

// Each serializer reads the layout written at the top of LicenseReader.cs and returns false after
// reporting what is wrong.

public static class EnterpriseLicenseSerializer
{
    private const byte SupportedVersion = 1;

    public static bool TryDeserialize(byte[] data, byte version, DongleId dongleId, out EnterpriseLicenses? licenses,
        ILicenseSerializerReporter reporter)
    {
        licenses = null;
        if (version != SupportedVersion)
        {
            reporter.UnsupportedVersion(version);
            return false;
        }

        if (!LicenseReader.TryOpen(data, dongleId, reporter, out var reader) || !reader.Need(12))
            return false;

        licenses = new EnterpriseLicenses(reader.UInt32(), reader.UInt32(), (EnterpriseFeaturesMask)reader.UInt32());
        return true;
    }
}

public static class AnalyticsLicenseSerializer
{
    public static bool TryDeserialize(byte[] data, DongleId dongleId, out AnalyticsLicenses? licenses,
        ILicenseSerializerReporter reporter)
    {
        licenses = null;
        if (!LicenseReader.TryOpen(data, dongleId, reporter, out var reader) || !reader.Need(6))
            return false;

        var licenseCount = reader.UInt32();
        var moduleCount = reader.UInt16();
        if (!reader.Need(moduleCount * 6))
            return false;

        var modules = new List<AnalyticsModule>();
        for (var i = 0; i < moduleCount; i++)
            modules.Add(new AnalyticsModule(reader.UInt16(), reader.UInt32()));

        licenses = new AnalyticsLicenses(licenseCount, modules);
        return true;
    }
}

public static class NVRLicenseSerializer
{
    public static bool TryDeserialize(byte[] data, DongleId dongleId, out NvrLicenses? licenses,
        ILicenseSerializerReporter reporter)
    {
        licenses = null;
        if (!LicenseReader.TryOpen(data, dongleId, reporter, out var reader) || !reader.Need(4))
            return false;

        licenses = new NvrLicenses(reader.UInt32());
        return true;
    }
}

public static class UniversalLicenseSerializer
{
    /// <summary>
    /// The licence of one program; false, with nothing reported, when the key holds none for it.
    /// </summary>
    public static bool TryDeserialize(byte[] data, DongleId dongleId, ProgramNumber programNumber,
        out FirmwareData? licenses, ILicenseSerializerReporter reporter)
    {
        TryDeserialize(data, dongleId, out FirmwareData[]? all, reporter);
        licenses = all?.FirstOrDefault(program => program.ProgramNumber == programNumber);
        return licenses != null;
    }

    public static bool TryDeserialize(byte[] data, DongleId dongleId, out FirmwareData[]? licenses,
        ILicenseSerializerReporter reporter)
    {
        licenses = null;
        if (!LicenseReader.TryOpen(data, dongleId, reporter, out var reader) || !reader.Need(1))
            return false;

        var programs = new FirmwareData[reader.Byte()];
        for (var i = 0; i < programs.Length; i++)
        {
            if (!reader.Need(3))
                return false;

            var programNumber = (ProgramNumber)reader.Byte();
            var featureCount = reader.UInt16();
            if (!reader.Need(featureCount * 6))
                return false;

            var features = new Dictionary<ushort, uint>();
            for (var j = 0; j < featureCount; j++)
                features[reader.UInt16()] = reader.UInt32();

            programs[i] = new FirmwareData(programNumber, features);
        }

        licenses = programs;
        return true;
    }
}
