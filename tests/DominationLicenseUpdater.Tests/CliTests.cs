using System.Text.Json;
using DominationLicenseUpdater.Cli;
using GuardantShared;

namespace DominationLicenseUpdater.Tests;

/// <summary>
/// The headless CLI as the program runs it, on the key stand-in's sample keys.
/// </summary>
public class CliTests : IDisposable
{
    private readonly StringWriter _output = new();
    private readonly StringWriter _error = new();
    /// <summary>
    /// `UseSample` also points GUARDANT_KEYS at this copy, which is how the CLI finds the keys.
    /// </summary>
    private readonly List<string> _files = [Keys.UseSample()];

    public void Dispose() => _files.ForEach(File.Delete);

    private int Run(params string[] args) => CommandLine.Run(args, new GuardantDongleApi(), _output, _error);

    private string TempFile()
    {
        _files.Add(Path.GetTempFileName());
        return _files[^1];
    }

    /// <summary>
    /// The count becomes four little-endian body bytes (64 gives 40 00 00 00), which `LicenseArea`
    /// wraps with their length and SHA-256; the answer answers the question the CLI wrote for key
    /// 1003.
    /// </summary>
    private string AnswerFile(uint licenseCount)
    {
        var request = TempFile();
        Assert.Equal(ExitCodes.Ok, Run("request", Keys.Nvr.ToString(), request));
        var question = JsonSerializer.Deserialize<NumberQuestion>(File.ReadAllText(request))!;
        Assert.True(GuardantUpdate.Instance.TryPrepareAnswer(0, Keys.LicenseArea(BitConverter.GetBytes(licenseCount)), new ProtectParams(),
            question, new ReadAccessCodes(), Keys.Vendor, out var answer, out _));
        var file = TempFile();
        File.WriteAllText(file, Convert.ToBase64String(answer));
        return file;
    }

    [Fact]
    public void ListPrintsEachAttachedKey()
    {
        if (Keys.RefusedOnArm()) return;

        Assert.Equal(ExitCodes.Ok, Run("list"));
        // Each key prints one line, ID and name split by a tab, in the sample's order; dropping
        // empty entries ignores the final newline.
        Assert.Equal("1001\tЦСУ|1002\tСервер видеоаналитики|1003\tNVR|1004\tИнтеграционная платформа|1255\tСервер лицензий",
            string.Join('|', _output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)));
    }

    [Fact]
    public void ReadPrintsTheVersionAndTheLicenceBytes()
    {
        if (Keys.RefusedOnArm()) return;

        Assert.Equal(ExitCodes.Ok, Run("read", "1003"));
        var lines = _output.ToString().Split(Environment.NewLine);
        Assert.Equal("version 1", lines[0]);
        // The sample NVR key holds count 32: its 38-byte area (2 length, 4 body, 32 hash) is
        // followed by zero bytes, and all 2906 bytes print as two hex digits each.
        Assert.StartsWith(Convert.ToHexString(Keys.LicenseArea(BitConverter.GetBytes(32u))) + "0000", lines[1]);
        Assert.Equal(2 * 2906, lines[1].Length);
    }

    [Fact]
    public void RequestPrintsTheKeysQuestion()
    {
        if (Keys.RefusedOnArm()) return;

        Assert.Equal(ExitCodes.Ok, Run("request", "1002"));
        var question = JsonSerializer.Deserialize<NumberQuestion>(_output.ToString())!;
        // With no file argument, the question goes to standard output as JSON.
        Assert.Equal((Keys.Analytics, 8), (question.DongleId, question.Question.Length));
    }

    [Fact]
    public void ApplyWritesTheVendorsAnswerToTheKey()
    {
        if (Keys.RefusedOnArm()) return;

        Assert.Equal(ExitCodes.Ok, Run("apply", "1003", AnswerFile(64)));
        Assert.Contains("Key 1003 updated", _output.ToString());
        Assert.Equal(ExitCodes.Ok, Run("read", "1003"));
        Assert.Contains(Convert.ToHexString(Keys.LicenseArea(BitConverter.GetBytes(64u))), _output.ToString());
    }

    [Theory]
    [InlineData(ExitCodes.Usage, "usage:", "erase", "1003")]
    [InlineData(ExitCodes.NoDongle, "Key 4242 is not attached", "read", "4242")]
    public void RefusedCommandsEndWithTheirExitCode(int code, string message, params string[] args)
    {
        if (Keys.RefusedOnArm()) return;

        Assert.Equal(code, Run(args));
        Assert.Contains(message, _error.ToString());
    }

    [Fact]
    public void BadOrUsedAnswerAndNoKeysEndWithTheirExitCodes()
    {
        if (Keys.RefusedOnArm()) return;

        var notBase64 = TempFile();
        File.WriteAllText(notBase64, "not Base64!");
        Assert.Equal(ExitCodes.InputError, Run("apply", "1003", notBase64));

        var answer = AnswerFile(64);
        Assert.Equal(ExitCodes.Ok, Run("apply", "1003", answer));
        // The same answer file works once; a second apply fails with the key library's error.
        Assert.Equal(ExitCodes.DongleError, Run("apply", "1003", answer));
        Assert.Contains("Файл обновления использован или не прошел проверку подлинности", _error.ToString());

        File.WriteAllText(Environment.GetEnvironmentVariable("GUARDANT_KEYS")!, "[]");
        Assert.Equal(ExitCodes.NoDongle, Run("list"));
    }
}
