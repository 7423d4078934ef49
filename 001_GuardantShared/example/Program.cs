// The vendor's side of a key update, the library's one short example: the update request that the
// wizard or the CLI saved becomes the answer that they apply, written on the client's key at
// address 0 of its licence area.

using System.Text.Json;
using GuardantShared;

if (args.Length is < 6 or > 7 || (args.Length == 7 && args[6] != "--hid"))
{
    Console.Error.WriteLine(
        "usage: GuardantShared.Example <request.json> <licence file> <vendor key ID> <public code> <read code> <answer file> [--hid]");
    return 2;
}

using var guardant = new GuardantUpdateLifetime();
var question = JsonSerializer.Deserialize<NumberQuestion>(File.ReadAllText(args[0]))!;
var codes = new ReadAccessCodes { PublicCode = uint.Parse(args[3]), PrivateRD = uint.Parse(args[4]) };
if (!GuardantUpdate.Instance.TryPrepareAnswer(0, File.ReadAllBytes(args[1]), new ProtectParams { IsHidMode = args.Length == 7 },
        question, codes, uint.Parse(args[2]), out var answer, out var error))
{
    Console.Error.WriteLine(error);
    return 1;
}

File.WriteAllText(args[5], Convert.ToBase64String(answer));
Console.WriteLine($"The answer for key {question.DongleId} is in {args[5]}");
return 0;
