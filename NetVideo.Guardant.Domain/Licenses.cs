namespace NetVideo.Guardant.Domain;

[Flags]
public enum EnterpriseFeaturesMask : uint
{
    BackofficeAllowed = 1,
    SecurityModulesAllowed = 2
}

public record EnterpriseLicenses(uint LicenseCount, uint LicenseChannelReservationCount, EnterpriseFeaturesMask FeaturesMask);

public record AnalyticsModule(ushort ModuleNumber, uint ModuleCount);

public record AnalyticsLicenses(uint LicenseCount, IReadOnlyList<AnalyticsModule> AnalyticsModules);

public record NvrLicenses(uint LicenseCount);

public record FirmwareData(ProgramNumber ProgramNumber, IReadOnlyDictionary<ushort, uint> Licenses);
