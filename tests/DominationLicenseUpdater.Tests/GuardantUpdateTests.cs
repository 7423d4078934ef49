using System.Text;
using GuardantShared;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.Tests;

public class GuardantUpdateTests : IDisposable
{
    private readonly string _keys = Keys.UseSample();

    public void Dispose() => File.Delete(_keys);

    [Fact]
    public void FindsTheKeysOfOneProgramNumberAndNoneForZero()
    {
        if (Keys.RefusedOnArm()) return;

        // Of the sample keys only 1003 carries the NVR program number, and number zero matches
        // none.
        Assert.Equal([Keys.Nvr], GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, (uint)DongleNumber.Nvr));
        Assert.Empty(GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, 0));
    }

    [Fact]
    public void ReadOfAKeyThatIsNotAttachedFails()
    {
        if (Keys.RefusedOnArm()) return;

        uint id = 4242;
        byte number = (byte)DongleNumber.Nvr;
        Assert.False(GuardantUpdate.Instance.TryReadDataDongle(ref id, ref number, out _, out _, out var error));
        Assert.Equal("Dongle not found", error);
    }

    [Fact]
    public void QuestionPreparedAnswerAndApplyRewriteTheLicenceOnce()
    {
        if (Keys.RefusedOnArm()) return;

        var licence = Keys.LicenseArea(BitConverter.GetBytes(64u));
        Assert.True(GuardantUpdate.Instance.TryPrepareAnswer(0, licence, new ProtectParams { IsHidMode = true },
            Keys.NvrQuestion(Keys.Nvr), new ReadAccessCodes(), Keys.Vendor, out var answer, out var error), error);

        Assert.True(GuardantUpdate.Instance.TryApplyAnswer((uint)DongleNumber.Nvr, Keys.Nvr, answer, "", "", out error), error);
        // Deserializing what the key now holds proves the new body reached it: the count reads
        // back as 64.
        Assert.True(NVRLicenseSerializer.TryDeserialize(Keys.ReadArea(Keys.Nvr, DongleNumber.Nvr), new DongleId(Keys.Nvr), out var licenses,
            new LicenseSerializerReporter(new StringBuilder())));
        Assert.Equal(64u, licenses!.LicenseCount);

        // Applying the same answer again fails, so an answer is single-use.
        Assert.False(GuardantUpdate.Instance.TryApplyAnswer((uint)DongleNumber.Nvr, Keys.Nvr, answer, "", "", out error));
        Assert.Equal("Файл обновления использован или не прошел проверку подлинности", error);
    }

    [Fact]
    public void UpdateCodeLoadAndFindWorkOnAnEmulatedKey()
    {
        if (Keys.RefusedOnArm()) return;

        var dump = new byte[] { (byte)DongleNumber.Nvr, 1 };
        // The dump's first byte is the NVR program number, so after this update key 1002 is also
        // found by that number, listed before 1003.
        Assert.True(GuardantUpdate.Instance.TryUpdateDongle(dump, new ProtectParams { WrProt = 7, IsHidMode = true },
            new AccessCodes(), Guid.NewGuid(), Keys.Analytics, out var error), error);
        Assert.Equal([Keys.Analytics, Keys.Nvr], GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, (uint)DongleNumber.Nvr));
        Assert.True(GuardantUpdate.Instance.TryCodeLoad([1, 2, 3], Keys.Nvr, new AccessCodes(), out error), error);

        Assert.True(GuardantUpdate.Instance.TryFindDongle(out var first, out _));
        Assert.Equal(Keys.Enterprise, first);
    }
}
