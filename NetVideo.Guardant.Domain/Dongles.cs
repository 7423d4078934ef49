namespace NetVideo.Guardant.Domain;

/// <summary>
/// A key's ID as the Guardant API gives it; ToString is the number users see.
/// </summary>
public readonly record struct DongleId(uint InternalId)
{
    public override string ToString() => InternalId.ToString();
}

/// <summary>
/// The program number written on a key; each product has two spellings of the same value.
/// </summary>
public enum DongleNumber : byte
{
    Enterprise = 1,
    CSU = Enterprise,
    Analytics = 2,
    AnalyticsServer = Analytics,
    Nvr = 3,
    NVR = Nvr,
    Middleware = 4,
    IntegrationPlatform = Middleware,
    LicenseServer = 255
}

/// <summary>
/// The product a feature table or a universal licence belongs to.
/// </summary>
public enum ProgramNumber : byte
{
    Enterprise = 1,
    CSU = Enterprise,
    Analytics = 2,
    AnalyticsServer = Analytics,
    Nvr = 3,
    NVR = Nvr,
    Middleware = 4,
    Middle = Middleware,
    IntegrationPlatform = Middleware
}

public interface ILicenseSerializerReporter
{
    void LicenseBytesTooShort(DongleId dongleId, int licenseBytesLength, int expectedLength);
    void InvalidHash(DongleId dongleId);
    void UnsupportedVersion(byte version);
}
