using System.Runtime.InteropServices;
using System.Security.Cryptography;
using GuardantShared;
using NetVideo.Guardant.Domain;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DominationLicenseUpdater.Tests;

/// <summary>
/// A fresh copy of the key stand-in's sample keys for each test, named by GUARDANT_KEYS.
/// </summary>
public static class Keys
{
    public const uint Enterprise = 1001, Analytics = 1002, Nvr = 1003, Middleware = 1004, LicenseServer = 1255, Vendor = 9000;

    public static string UseSample()
    {
        var path = Path.Combine(Path.GetTempPath(), $"keys-{Guid.NewGuid():N}.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-keys.json"), path);
        Environment.SetEnvironmentVariable("GUARDANT_KEYS", path);
        return path;
    }

    /// <summary>
    /// On Arm the key API refuses the machine before any key call: asserts that refusal and returns
    /// true, so the test stops there.
    /// </summary>
    public static bool RefusedOnArm()
    {
        if (RuntimeInformation.OSArchitecture is not (Architecture.Arm or Architecture.Arm64))
            return false;

        Assert.Throws<PlatformNotSupportedException>(() => GuardantUpdate.Instance);
        return true;
    }

    /// <summary>
    /// A licence area in the layout of NetVideo.Guardant.Domain: body length, body, SHA-256 of the body.
    /// </summary>
    public static byte[] LicenseArea(byte[] body) =>
        [.. BitConverter.GetBytes((ushort)body.Length), .. body, .. SHA256.HashData(body)];

    /// <summary>
    /// A fresh update request (TRU question) of the NVR key with this ID.
    /// </summary>
    public static NumberQuestion NvrQuestion(uint id)
    {
        Assert.True(GuardantUpdate.Instance.TryGenerateQuestion((uint)DongleNumber.Nvr, id, out var question, out var dongleId,
            out var publicCode, "", "", out var hash, out var error), error);
        return new NumberQuestion(question, dongleId, publicCode, hash);
    }

    public static byte[] ReadArea(uint id, DongleNumber type)
    {
        uint dongleId = id;
        byte number = (byte)type;
        Assert.True(GuardantUpdate.Instance.TryReadDataDongle(ref dongleId, ref number, out _, out var data, out var error), error);
        return data;
    }
}
