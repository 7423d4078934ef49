using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using DominationLicenseUpdater.ViewModels.Guardant;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.Cli;

/// <summary>
/// The headless CLI: one command per key operation, each ending with one of ExitCodes.
/// </summary>
internal static class CommandLine
{
    private const string UsageText = """
        usage: DominationLicenseUpdater list                   the attached keys: ID and product
               DominationLicenseUpdater read <id>              the key's version and licence bytes (hex)
               DominationLicenseUpdater request <id> [file]    the update request (JSON) for the vendor
               DominationLicenseUpdater apply <id> <file>      apply the vendor's answer (Base64 text)
        """;

    private static readonly DongleNumber[] KeyTypes = Enum.GetValues<DongleNumber>().Distinct().ToArray();

    public static int Run(string[] args, IDongleApi api, TextWriter output, TextWriter error)
    {
        try
        {
            if (args is ["list"])
                return List(api, output, error);

            if (args is not (["read", _] or ["request", _] or ["request", _, _] or ["apply", _, _])
                || !uint.TryParse(args[1], out var id))
            {
                error.WriteLine(UsageText);
                return ExitCodes.Usage;
            }

            var type = KeyTypes.Cast<DongleNumber?>().FirstOrDefault(t => api.FindDongles(t!.Value).Contains(id));
            if (type == null)
            {
                error.WriteLine($"Key {id} is not attached");
                return ExitCodes.NoDongle;
            }

            return args[0] switch
            {
                "read" => Read(api, id, type.Value, output, error),
                "request" => Request(api, id, type.Value, args.ElementAtOrDefault(2), output, error),
                _ => Apply(api, id, type.Value, args[2], output, error)
            };
        }
        catch (PlatformNotSupportedException ex)
        {
            error.WriteLine(ex.Message);
            return ExitCodes.Unsupported;
        }
        catch (Exception ex)
        {
            error.WriteLine(ex.Message);
            return ExitCodes.Error;
        }
    }

    private static int List(IDongleApi api, TextWriter output, TextWriter error)
    {
        var keys = KeyTypes.SelectMany(type => api.FindDongles(type).Select(id => (id, type))).ToList();
        if (keys.Count == 0)
        {
            error.WriteLine("No key is attached");
            return ExitCodes.NoDongle;
        }

        foreach (var (id, type) in keys)
            output.WriteLine($"{new DongleId(id)}\t{DescriptionResources.GetDongleNameDescription(type)}");

        return ExitCodes.Ok;
    }

    private static int Read(IDongleApi api, uint id, DongleNumber type, TextWriter output, TextWriter error)
    {
        if (!api.TryReadData(id, type, out var version, out var data, out var message))
            return DongleError(error, message);

        output.WriteLine($"version {version}");
        output.WriteLine(Convert.ToHexString(data));
        return ExitCodes.Ok;
    }

    private static int Request(IDongleApi api, uint id, DongleNumber type, string file, TextWriter output, TextWriter error)
    {
        if (!api.TryGenerateQuestion(type, id, out var question, out var message))
            return DongleError(error, message);

        var json = JsonSerializer.Serialize(question);
        if (file == null)
            output.WriteLine(json);
        else
            File.WriteAllText(file, json);

        return ExitCodes.Ok;
    }

    /// <summary>
    /// The answer is checked as the wizard's answer page checks it: Base64 text, not blank.
    /// </summary>
    private static int Apply(IDongleApi api, uint id, DongleNumber type, string file, TextWriter output, TextWriter error)
    {
        byte[] answer;
        try
        {
            var text = File.ReadAllText(file);
            answer = string.IsNullOrWhiteSpace(text) ? throw new FormatException("The answer is empty") : Convert.FromBase64String(text);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or FormatException)
        {
            error.WriteLine($"The answer cannot be used: {ex.Message}");
            return ExitCodes.InputError;
        }

        if (!api.TryApplyAnswer(type, id, answer, out var message))
            return DongleError(error, message);

        output.WriteLine($"Key {id} updated");
        return ExitCodes.Ok;
    }

    private static int DongleError(TextWriter error, string message)
    {
        error.WriteLine(message);
        return ExitCodes.DongleError;
    }
}
