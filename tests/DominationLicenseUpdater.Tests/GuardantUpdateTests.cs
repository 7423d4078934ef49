using System.Text;
using GuardantShared;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.Tests;

public class GuardantUpdateTests
{
    public GuardantUpdateTests() => Keys.UseSample();

    [Fact]
    public void FindsTheKeysOfOneProgramNumberAndNoneForZero()
    {
        if (Keys.RefusedOnArm()) return;

        Assert.Equal([Keys.Nvr], GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, (uint)DongleNumber.Nvr));
        Assert.Empty(GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, 0));
    }

    [Fact]
    public void ReadsAKeysLicenceWhichItsSerializerDecodes()
    {
        if (Keys.RefusedOnArm()) return;

        uint id = Keys.Enterprise;
        byte number = (byte)DongleNumber.Enterprise;
        Assert.True(GuardantUpdate.Instance.TryReadDataDongle(ref id, ref number, out var version, out var data, out _));
        Assert.Equal(2906, data.Length);

        var errors = new StringBuilder();
        Assert.True(EnterpriseLicenseSerializer.TryDeserialize(data, version, new DongleId(id), out var licenses,
            new LicenseSerializerReporter(errors)));
        Assert.Equal(new EnterpriseLicenses(16, 4, EnterpriseFeaturesMask.BackofficeAllowed), licenses);
        Assert.Equal("", errors.ToString());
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
        Assert.True(NVRLicenseSerializer.TryDeserialize(Keys.ReadArea(Keys.Nvr, DongleNumber.Nvr), new DongleId(Keys.Nvr), out var licenses,
            new LicenseSerializerReporter(new StringBuilder())));
        Assert.Equal(64u, licenses!.LicenseCount);

        Assert.False(GuardantUpdate.Instance.TryApplyAnswer((uint)DongleNumber.Nvr, Keys.Nvr, answer, "", "", out error));
        Assert.Equal("Файл обновления использован или не прошел проверку подлинности", error);
    }

    [Fact]
    public void AnswerToAForgedQuestionIsNotPrepared()
    {
        if (Keys.RefusedOnArm()) return;

        var question = Keys.NvrQuestion(Keys.Nvr);
        Assert.False(GuardantUpdate.Instance.TryPrepareAnswer(0, [1], new ProtectParams(),
            new NumberQuestion(question.Question, Keys.Enterprise, question.PublicCode, question.Hash), new ReadAccessCodes(), Keys.Vendor, out var answer, out _));
        Assert.Empty(answer);
    }

    [Fact]
    public void UpdateCodeLoadAndFindWorkOnAnEmulatedKey()
    {
        if (Keys.RefusedOnArm()) return;

        var dump = new byte[] { (byte)DongleNumber.Nvr, 1 };
        Assert.True(GuardantUpdate.Instance.TryUpdateDongle(dump, new ProtectParams { WrProt = 7, IsHidMode = true },
            new AccessCodes(), Guid.NewGuid(), Keys.Analytics, out var error), error);
        Assert.Equal([Keys.Analytics, Keys.Nvr], GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, (uint)DongleNumber.Nvr));
        var key = File.ReadAllText(Environment.GetEnvironmentVariable("GUARDANT_KEYS")!);
        Assert.Contains("\"Protection\": [\n      7,", key.Replace("\r", ""));

        Assert.True(GuardantUpdate.Instance.TryCodeLoad([1, 2, 3], Keys.Nvr, new AccessCodes(), out error), error);
        Assert.Contains("\"Code\": \"AQID\"", File.ReadAllText(Environment.GetEnvironmentVariable("GUARDANT_KEYS")!));

        Assert.True(GuardantUpdate.Instance.TryFindDongle(out var first, out _));
        Assert.Equal(Keys.Enterprise, first);
    }
}
