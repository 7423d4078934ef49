/*
 * Checks that the enterprise and universal licence serializers reject damaged input with a
 * reported reason and a false result. Each test builds its input with Keys.LicenseArea and
 * collects messages through a LicenseSerializerReporter writing to a StringBuilder.
 */
using System.Text;
using GuardantShared;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.Tests;

public class LicenseSerializerTests
{
    private static readonly DongleId Id = new(1);

    [Theory]
    [InlineData("short", "License bytes are too short. Actual length = 12, expected = 46")]
    [InlineData("hash", "Invalid hash")]
    [InlineData("version", "Version 2 is unsupported")]
    public void DamagedEnterpriseLicenceIsReported(string damage, string line)
    {
        // One valid area is damaged three ways: a flipped bit in byte 5 must fail the hash check,
        // a 12-byte slice must fail the length check, and version byte 2 instead of 1 must be
        // refused.
        var area = Keys.LicenseArea(new byte[12]);
        if (damage == "hash") area[5] ^= 1;
        if (damage == "short") area = area[..12];
        var errors = new StringBuilder();

        Assert.False(EnterpriseLicenseSerializer.TryDeserialize(area, damage == "version" ? (byte)2 : (byte)1, Id,
            out var licenses, new LicenseSerializerReporter(errors)));
        // On failure the out value stays null, and the reporter's text is exactly the expected
        // line.
        Assert.Null(licenses);
        Assert.Equal(line, errors.ToString().Trim());
    }

    [Fact]
    public void UniversalLicenceGivesEachProgramOrTheOneAsked()
    {
        byte[] body = [2, 1, 1, 0, 1, 0, 5, 0, 0, 0, 4, 0, 0];
        var reporter = new LicenseSerializerReporter(new StringBuilder());

        // Without a program number, every program in the body comes back; the test expects CSU
        // then IntegrationPlatform, with licence index 1 of the first equal to 5.
        Assert.True(UniversalLicenseSerializer.TryDeserialize(Keys.LicenseArea(body), Id, out FirmwareData[]? all, reporter));
        Assert.Equal([ProgramNumber.CSU, ProgramNumber.IntegrationPlatform], all!.Select(p => p.ProgramNumber));
        Assert.Equal(5u, all![0].Licenses[1]);
        // Asking for Middle still succeeds, with no licences, while asking for Nvr returns false.
        Assert.True(UniversalLicenseSerializer.TryDeserialize(Keys.LicenseArea(body), Id, ProgramNumber.Middle, out FirmwareData? one, reporter));
        Assert.Empty(one!.Licenses);
        Assert.False(UniversalLicenseSerializer.TryDeserialize(Keys.LicenseArea(body), Id, ProgramNumber.Nvr, out one, reporter));
    }
}
