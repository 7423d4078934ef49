// Stand-in for the Guardant API (namespace Guardant), the vendor's .NET wrapper over its USB keys.
// No key is attached here, so this emulates keys kept in one JSON file whose path the environment
// variable GUARDANT_KEYS gives (sample-keys.json beside this file is an example); what a call changes
// is saved back to that file. Only the members GuardantUpdate calls are here. Access codes are taken,
// not checked. The TRU calls pack plain bytes, not encrypted, but seal the answer: an HMAC-SHA256 of
// it under the TRU key of the key that made it, which the client key checks under its own TRU key,
// so only an answer made with the same TRU key is applied.

using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text.Json;

namespace Guardant;

public enum GrdE { OK, KEY_NOT_FOUND, NOT_LOGGED, NO_MORE_KEYS, NO_MORE_TIMEOUT_KEYS, BAD_PARAM, ADDRESS_TOO_BIG }

public enum GrdFMR { FMR_TIMEOUT }

[Flags]
public enum GrdFM : uint { NONE = 0, FM_BY_ID = 1, FM_BY_MEM = 2 }

public enum GrdDT { DT_GUARDANT_KEY }

public enum GrdFMM { FMM_TRU }

public enum GrdFMI { FMI_USB }

public enum GrdLM { LM_DEFAULT, NP }

public enum GrdCHM { NP }

public enum GrdF { FLAG_FIRST, FLAG_NEXT }

public enum GrdAlgNum { TMZ }

public enum GrdTRU { TRU_UNILOG }

public enum GrdDR { NONE, HID }

public enum GrdLNG { EN }

/// <summary>
/// Addresses in the key's user area: the program number, the key's version byte, and the licence
/// area (EProg).
/// </summary>
public enum GrdUAM : uint { Number = 0, NProg = Number, Version = 1, EProg = 30 }

public struct GrdFindInfo
{
    public byte byNProg;
}

public sealed class Handle
{
    public IntPtr Address { get; internal set; }
    internal GrdFM FindFlags;
    internal uint FindProgram;
    internal uint FindId;
    internal int FindPosition;
    internal uint? LoggedId;
    internal GrdE LastError;
}

/// <summary>
/// One emulated key as the keys file holds it. Memory is the user area in Base64, trailing zeros
/// left out.
/// </summary>
internal sealed class EmulatedKey
{
    public const int MemorySize = 4096;

    public uint Id { get; set; }
    public uint PublicCode { get; set; }
    public string Memory { get; set; } = "";
    public string? TruKey { get; set; }
    public uint[]? Protection { get; set; }
    public string? Code { get; set; }
    public GrdDR DriverMode { get; set; }
    public string? PendingQuestion { get; set; }

    internal byte[] ReadMemory()
    {
        var memory = new byte[MemorySize];
        Convert.FromBase64String(Memory).CopyTo(memory, 0);
        return memory;
    }

    internal GrdE Write(uint address, byte[] data)
    {
        var memory = ReadMemory();
        if (address + (long)data.Length > MemorySize)
            return GrdE.ADDRESS_TOO_BIG;

        data.CopyTo(memory, address);
        Memory = Convert.ToBase64String(memory, 0, Array.FindLastIndex(memory, b => b != 0) + 1);
        return GrdE.OK;
    }
}

public static class GrdApi
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private static string KeysPath => Environment.GetEnvironmentVariable("GUARDANT_KEYS") ?? "";

    private static List<EmulatedKey> LoadKeys() =>
        File.Exists(KeysPath) ? JsonSerializer.Deserialize<List<EmulatedKey>>(File.ReadAllText(KeysPath)) ?? [] : [];

    private static bool Matches(Handle handle, EmulatedKey key) =>
        (!handle.FindFlags.HasFlag(GrdFM.FM_BY_ID) || key.Id == handle.FindId) &&
        (!handle.FindFlags.HasFlag(GrdFM.FM_BY_MEM) || key.ReadMemory()[(int)GrdUAM.NProg] == handle.FindProgram);

    /// <summary>
    /// Runs an operation on the key the handle is logged into and saves the keys file when it
    /// succeeds and changes the key.
    /// </summary>
    private static GrdE OnLoggedKey(Handle handle, Func<EmulatedKey, GrdE> operation, bool changesKey = false)
    {
        var keys = LoadKeys();
        var key = keys.FirstOrDefault(k => k.Id == handle.LoggedId);
        var result = key == null ? GrdE.NOT_LOGGED : operation(key);
        if (result == GrdE.OK && changesKey)
            File.WriteAllText(KeysPath, JsonSerializer.Serialize(keys, JsonOptions));

        return handle.LastError = result;
    }

    public static void SetPathToNativeLib(string path, string library32, string library64)
    {
    }

    public static GrdE GrdStartup(GrdFMR findMode) => GrdE.OK;

    public static GrdE GrdCleanup() => GrdE.OK;

    public static Handle GrdCreateHandle(GrdCHM mode) => new() { Address = 1 };

    public static GrdE GrdCloseHandle(Handle handle)
    {
        handle.Address = IntPtr.Zero;
        return GrdE.OK;
    }

    public static GrdE GrdSetFindMode(Handle handle, GrdFMR findMode, GrdFM flags, uint programNumber, uint id,
        uint serialNumber, uint version, uint bitMask, GrdDT type, GrdFMM model, GrdFMI deviceInterface)
    {
        handle.FindFlags = flags;
        handle.FindProgram = programNumber;
        handle.FindId = id;
        return handle.LastError = GrdE.OK;
    }

    public static GrdE GrdSetAccessCodes(Handle handle, params uint[] codes) => handle.LastError = GrdE.OK;

    public static GrdE GrdFind(Handle handle, GrdF flag, out uint id, out GrdFindInfo findInfo)
    {
        id = 0;
        findInfo = default;
        if (flag == GrdF.FLAG_FIRST)
            handle.FindPosition = 0;

        var found = LoadKeys().Where(key => Matches(handle, key)).ToList();
        if (handle.FindPosition >= found.Count)
            return handle.LastError = handle.FindPosition == 0 ? GrdE.KEY_NOT_FOUND : GrdE.NO_MORE_KEYS;

        var key = found[handle.FindPosition++];
        id = key.Id;
        findInfo.byNProg = key.ReadMemory()[(int)GrdUAM.NProg];
        return handle.LastError = GrdE.OK;
    }

    public static GrdE GrdLogin(Handle handle, GrdLM flags) => GrdLogin(handle, -1, flags);

    public static GrdE GrdLogin(Handle handle, int moduleLms, GrdLM flags)
    {
        handle.LoggedId = LoadKeys().FirstOrDefault(key => Matches(handle, key))?.Id;
        return handle.LastError = handle.LoggedId == null ? GrdE.KEY_NOT_FOUND : GrdE.OK;
    }

    public static GrdE GrdLogout(Handle handle)
    {
        handle.LoggedId = null;
        return GrdE.OK;
    }

    public static GrdE GrdGetLastError(Handle handle) => handle.LastError;

    public static GrdE GrdRead(Handle handle, GrdUAM address, out byte value)
    {
        var result = GrdRead(handle, address, 1, out var data);
        value = data[0];
        return result;
    }

    public static GrdE GrdRead(Handle handle, GrdUAM address, int length, out byte[] data)
    {
        var read = new byte[length];
        var result = OnLoggedKey(handle, key =>
        {
            if ((long)address + length > EmulatedKey.MemorySize)
                return GrdE.ADDRESS_TOO_BIG;

            Array.Copy(key.ReadMemory(), (int)address, read, 0, length);
            return GrdE.OK;
        });
        data = read;
        return result;
    }

    public static GrdE GrdWrite(Handle handle, GrdUAM address, byte[] data) =>
        OnLoggedKey(handle, key => key.Write((uint)address, data), true);

    public static GrdE GrdProtect(Handle handle, uint writeProtect, uint readProtect, uint numFunc, uint tableLms,
        uint flags) =>
        OnLoggedKey(handle, key =>
        {
            key.Protection = [writeProtect, readProtect, numFunc, tableLms, flags];
            return GrdE.OK;
        }, true);

    public static GrdE GrdTRU_SetKey(Handle handle, byte[] truKey) =>
        OnLoggedKey(handle, key =>
        {
            key.TruKey = Convert.ToBase64String(truKey);
            return GrdE.OK;
        }, true);

    public static GrdE GrdCodeLoad(Handle handle, GrdAlgNum algorithm, byte[] code) =>
        OnLoggedKey(handle, key =>
        {
            key.Code = Convert.ToBase64String(code);
            return GrdE.OK;
        }, true);

    public static GrdE GrdSetDriverMode(Handle handle, GrdDR mode) =>
        OnLoggedKey(handle, key =>
        {
            key.DriverMode = mode;
            return GrdE.OK;
        }, true);

    private static byte[] QuestionHash(byte[] question, uint id, uint publicCode) =>
        SHA256.HashData([.. question, .. BitConverter.GetBytes(id), .. BitConverter.GetBytes(publicCode)]);

    /// <summary>
    /// A fresh random question, remembered by the key until an answer to it is applied.
    /// </summary>
    public static GrdE GrdTRU_GenerateQuestionEx(Handle handle, out byte[] question, out uint id,
        out uint publicCode, out byte[] hash)
    {
        byte[] newQuestion = RandomNumberGenerator.GetBytes(8);
        uint keyId = 0, keyPublicCode = 0;
        var result = OnLoggedKey(handle, key =>
        {
            keyId = key.Id;
            keyPublicCode = key.PublicCode;
            key.PendingQuestion = Convert.ToBase64String(newQuestion);
            return GrdE.OK;
        }, true);
        question = result == GrdE.OK ? newQuestion : [];
        id = keyId;
        publicCode = keyPublicCode;
        hash = result == GrdE.OK ? QuestionHash(newQuestion, keyId, keyPublicCode) : [];
        return result;
    }

    public static GrdE GrdTRU_DecryptQuestionEx(Handle handle, GrdAlgNum cryptAlgorithm, GrdAlgNum hashAlgorithm,
        byte[] question, uint id, uint publicCode, byte[] hash, GrdTRU flags) =>
        OnLoggedKey(handle, _ => QuestionHash(question, id, publicCode).SequenceEqual(hash) ? GrdE.OK : GrdE.BAD_PARAM);

    private const int SealSize = 32;

    private static byte[] Seal(string truKey, ReadOnlySpan<byte> answer) =>
        HMACSHA256.HashData(Convert.FromBase64String(truKey), answer);

    /// <summary>
    /// The answer is the question's length (one byte), the question, the address (four bytes), the
    /// data and the seal. A key without a TRU key makes no answer.
    /// </summary>
    public static GrdE GrdTRU_EncryptAnswerEx(Handle handle, uint address, byte[] data, byte[] question,
        GrdAlgNum cryptAlgorithm, GrdAlgNum hashAlgorithm, out byte[] answer, GrdTRU flags)
    {
        byte[] sealedAnswer = [(byte)question.Length, .. question, .. BitConverter.GetBytes(address), .. data];
        var result = OnLoggedKey(handle, key =>
        {
            if (key.TruKey == null)
                return GrdE.BAD_PARAM;

            sealedAnswer = [.. sealedAnswer, .. Seal(key.TruKey, sealedAnswer)];
            return GrdE.OK;
        });
        answer = result == GrdE.OK ? sealedAnswer : [];
        return result;
    }

    /// <summary>
    /// Writes the answer's data only when its seal matches the key's TRU key and its question is the
    /// one the key is waiting for; the question is then forgotten, so an answer applies once.
    /// </summary>
    public static GrdE GrdTRU_ApplyAnswer(Handle handle, byte[] answer) =>
        OnLoggedKey(handle, key =>
        {
            if (answer.Length < 1 || answer.Length < 1 + answer[0] + 4 + SealSize || key.PendingQuestion == null ||
                key.TruKey == null || !Seal(key.TruKey, answer.AsSpan(..^SealSize)).AsSpan().SequenceEqual(answer.AsSpan(^SealSize)) ||
                Convert.ToBase64String(answer, 1, answer[0]) != key.PendingQuestion)
                return GrdE.BAD_PARAM;

            var address = BinaryPrimitives.ReadUInt32LittleEndian(answer.AsSpan(1 + answer[0]));
            var result = key.Write(address, answer[(1 + answer[0] + 4)..^SealSize]);
            if (result == GrdE.OK)
                key.PendingQuestion = null;

            return result;
        }, true);

    public static GrdE GrdFormatMessage(GrdE error, GrdLNG language, out string message)
    {
        message = error switch
        {
            GrdE.OK => "No error",
            GrdE.KEY_NOT_FOUND => "Dongle not found",
            GrdE.NOT_LOGGED => "Not logged in to a dongle",
            GrdE.NO_MORE_KEYS => "No more dongles found",
            GrdE.NO_MORE_TIMEOUT_KEYS => "No more dongles found before the timeout",
            GrdE.BAD_PARAM => "Bad parameter",
            _ => "Address is outside the dongle's memory"
        };
        return GrdE.OK;
    }
}
