/*
 * Wraps the Guardant native API in a process-wide singleton whose constructor picks the native
 * library for the OS and calls GrdStartup once. Each dongle operation then runs on a new handle in
 * a fixed order: create the handle, set the find mode, set access codes, search or log in as
 * needed, do the work, read GrdGetLastError, and release the handle through Logout on every return
 * path. The TRU exchange spans three methods. TryGenerateQuestion obtains a question from a
 * dongle. TryPrepareAnswer decrypts that question and encrypts a reply, putting a one-byte HID
 * flag in front of it. TryApplyAnswer strips that byte, applies the reply and sets the driver mode
 * from the byte. Dispose calls GrdCleanup once, and GuardantUpdateLifetime lets an owner dispose
 * the singleton.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Guardant;

namespace GuardantShared;

public class GuardantUpdate : IDisposable
{
    /// <summary>
    /// Set on the first release, so GrdCleanup runs at most once whether Dispose or the finalizer
    /// reaches it first.
    /// </summary>
    private bool _disposed;
    private static GuardantUpdate? _instance;
    /// <summary>
    /// Starts null; LazyInitializer creates the lock object on first use.
    /// </summary>
    private static object? _instanceLock;

    /// <summary>
    /// The constructor, and with it GrdStartup, runs once per process under the lock; if it throws,
    /// _instance stays null and the next access tries again.
    /// </summary>
    public static GuardantUpdate Instance =>
        LazyInitializer.EnsureInitialized(ref _instance, ref _instanceLock, () => new GuardantUpdate());

    #region Константы и переменные для вызова функций для работы с ключом

    /// <summary>
    /// The same mode goes to GrdStartup and to every GrdSetFindMode call, so all handles search
    /// alike.
    /// </summary>
    private const GrdFMR FindMode = GrdFMR.FMR_TIMEOUT;

    // Поиск ключа
    private const GrdFM DongleFlags = GrdFM.NONE;

    private const uint ProgramNumber = 0; // Абстрактный номер программы, для фильтрации при поиске
    private const uint DongleID = 0; // Уникальный идентификатор ключа	
    private const uint SerialNumber = 0; // Серийный номер ключа
    private const uint Version = 0; // Версия ключа
    private const GrdDT DongleType = GrdDT.DT_GUARDANT_KEY; // Тип ключа (любой)
    private const GrdFMM DongleModel = GrdFMM.FMM_TRU; // Модель ключа

    // Режим устройства - так как выбрана модель ключа FMM_TRU, выбрать можно только один из этих режимов,
    // но не оба вместе
    private const GrdFMI DongleInterface = GrdFMI.FMI_USB;

    private const uint BitMask = 0; // Битовая маска GrdFindInfo.dwBitMask, так как в данном случае не будет искать много ключей

    // Вход в ключ
    private const GrdLM LoginFlags = GrdLM.LM_DEFAULT;

    /// <summary>
    /// Both numbers are used for decrypting the question and for encrypting the answer, so the two
    /// steps stay paired.
    /// </summary>
    private const int AlgNumCrypt = 0; // Номер алгоритма шифрования данных
    private const int AlgNumHash = 1; // Номер алгоритма проверки целостности

    #endregion

    /// <summary>
    /// Rejects ARM and ARM64 before any native library is touched; the exceptions from here and
    /// from SetPathLibrary propagate out of Instance.
    /// </summary>
    private GuardantUpdate()
    {
        if (RuntimeInformation.OSArchitecture == Architecture.Arm || RuntimeInformation.OSArchitecture == Architecture.Arm64)
        {
            throw new PlatformNotSupportedException(
                "Невозможно работать с Guardant API. Неудалось запустить по причине: Arm and Arm64 architecture not supported");
        }

        SetPathLibrary();
    }

    /// <summary>
    /// Does nothing itself; calling Instance.EnsureInit() forces construction, so platform and
    /// startup errors surface at that call instead of at the first dongle operation.
    /// </summary>
    public void EnsureInit()
    {
    }

    /// <summary>
    /// Windows gets separate 32- and 64-bit file names, Linux one shared name, both with an empty
    /// directory; any other OS throws. A GrdStartup failure also throws and aborts the constructor.
    /// </summary>
    private void SetPathLibrary()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            GrdApi.SetPathToNativeLib(string.Empty, "GrdAPI32.dll", "GrdAPI64.dll");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            GrdApi.SetPathToNativeLib(string.Empty, "libgrdapi.so", "libgrdapi.so");
        }
        else
        {
            throw new PlatformNotSupportedException();
        }

        GrdE grdError = GrdApi.GrdStartup(FindMode);
        // The text is only used in the exception message below.
        string lastError = GetErrorText(grdError);
        if (grdError != GrdE.OK)
        {
            throw new Exception($"Невозможно работать с Guardant API. Неудалось запустить по причине: {lastError}");
        }
    }

    #region Public функции

    /// <summary>
    /// Selects the dongle by both program number and ID and logs in with two codes decoded from
    /// Base64 strings. It then asks the dongle for a TRU question together with its ID, public code
    /// and hash. The four outputs match the four fields of NumberQuestion, which TryPrepareAnswer
    /// reads.
    /// </summary>
    public bool TryGenerateQuestion(
        uint programNumber,
        uint dongleId,
        out byte[] question,
        out uint id,
        out uint endUserPublicCode,
        string publicCode,
        string base64,
        out byte[] hash,
        out string lastError
    )
    {
        // Outputs get empty or zero values first, so they are defined on every false return.
        question = [];
        hash = [];
        id = 0;
        endUserPublicCode = 0;

        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);
        GrdE grdError = GrdApi.GrdSetFindMode(grdHandle, FindMode,
            GrdFM.FM_BY_ID | GrdFM.FM_BY_MEM, programNumber, dongleId, SerialNumber, Version, BitMask, DongleType, DongleModel,
            DongleInterface);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        uint pcode = 0;
        uint b64 = 0;
        try
        {
            // The first four decoded bytes form a uint that is XORed with Helpers.GetKey(), and
            // extra bytes are ignored. For example, on a little-endian machine "AQAAAA==" gives 01
            // 00 00 00, which is 1, and 1 XOR 3417725147 is 3417725146. Text that is not Base64 or
            // is shorter than four bytes throws inside this try.
            pcode = BitConverter.ToUInt32(Convert.FromBase64String(publicCode), 0) ^ Helpers.GetKey();
            b64 = BitConverter.ToUInt32(Convert.FromBase64String(base64), 0) ^ Helpers.GetKey();
        }
        catch (Exception)
        {
            // неверно созданный ключ
        }

        grdError = GrdApi.GrdSetAccessCodes(grdHandle, pcode, b64);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // No GrdFind precedes this login, unlike in TryPrepareAnswer, TryUpdateDongle and
        // TryCodeLoad.
        grdError = GrdApi.GrdLogin(grdHandle, -1, LoginFlags);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdTRU_GenerateQuestionEx(grdHandle, out question, out id, out endUserPublicCode, out hash);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // Even on success lastError receives the GrdGetLastError text, so callers can get a
        // message along with true; the other methods do the same.
        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);
        Logout(grdHandle);
        return true;
    }

    /// <summary>
    /// Opens the dongle given by dongleId with only the public and private read codes. It decrypts
    /// the question from TryGenerateQuestion, then encrypts data as an answer for the address addr
    /// + 30. The first byte of the returned answer carries the HID flag that TryApplyAnswer reads
    /// and strips.
    /// </summary>
    public bool TryPrepareAnswer(uint addr,
        byte[] data,
        ProtectParams protectParams,
        NumberQuestion numberQuestion,
        ReadAccessCodes accessCodes,
        uint dongleId,
        out byte[] answer,
        out string lastError)
    {
        answer = [];

        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);
        // Only the ID filters this search; ProgramNumber is the constant 0.
        GrdE grdError = GrdApi.GrdSetFindMode(grdHandle, FindMode,
            GrdFM.FM_BY_ID, ProgramNumber, dongleId, SerialNumber, Version, BitMask, DongleType, DongleModel,
            DongleInterface);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdSetAccessCodes(grdHandle, accessCodes.PublicCode, accessCodes.PrivateRD);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // FLAG_FIRST selects the first matching dongle before login; the returned ID and find info
        // are discarded.
        grdError = GrdApi.GrdFind(grdHandle, GrdF.FLAG_FIRST, out _, out _);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdLogin(grdHandle, -1, LoginFlags);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // This must succeed before the answer is encrypted, and both calls take the same algorithm
        // numbers and the same TRU flag.
        grdError = GrdApi.GrdTRU_DecryptQuestionEx(grdHandle, (GrdAlgNum)AlgNumCrypt, (GrdAlgNum)AlgNumHash, numberQuestion.Question,
            numberQuestion.DongleId, numberQuestion.PublicCode, numberQuestion.Hash, GrdTRU.TRU_UNILOG);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // The target address is shifted by this constant, so addr 0 becomes 30 and addr 16 becomes
        // 46.
        const uint SERNUM = 30;
        grdError = GrdApi.GrdTRU_EncryptAnswerEx(grdHandle, addr + SERNUM,
            data, numberQuestion.Question, (GrdAlgNum)AlgNumCrypt, (GrdAlgNum)AlgNumHash, out byte[] recognitionAnswer, GrdTRU.TRU_UNILOG);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // For example, a 200-byte encrypted answer becomes 201 bytes: answer[0] is 1 in HID mode
        // and 0 otherwise, followed by the 200 bytes.
        answer = new byte[recognitionAnswer.Length + 1];
        answer[0] = protectParams.IsHidMode ? (byte)1 : (byte)0;
        recognitionAnswer.CopyTo(answer, 1);

        // ошибки из сервиса
        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);
        Logout(grdHandle);
        return true;
    }

    /// <summary>
    /// Opens the dongle by ID with all four access codes and sets the TRU key from remoteKey. It
    /// then writes dump at the GrdUAM.NProg address and applies protection with the HID flag. The
    /// steps stop at the first failure, so GrdProtect is not called after a failed write.
    /// </summary>
    public bool TryUpdateDongle(
        byte[] dump,
        ProtectParams protectParams,
        AccessCodes accessCodes,
        Guid remoteKey,
        uint dongleId,
        out string lastError)
    {
        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);
        GrdE grdError = GrdApi.GrdSetFindMode(grdHandle, FindMode,
            GrdFM.FM_BY_ID, ProgramNumber, dongleId, SerialNumber, Version, BitMask, DongleType, DongleModel,
            DongleInterface);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdSetAccessCodes(grdHandle, accessCodes.PublicCode, accessCodes.PrivateRD,
            accessCodes.PrivateWR, accessCodes.PrivateMST);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdFind(grdHandle, GrdF.FLAG_FIRST, out _, out _);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdLogin(grdHandle, -1, LoginFlags);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // Guid.ToByteArray yields 16 bytes, which become the TRU key.
        grdError = GrdApi.GrdTRU_SetKey(grdHandle, remoteKey.ToByteArray());
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdWrite(grdHandle, GrdUAM.NProg, dump);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // HID mode maps to flag value 2; otherwise no flags are passed.
        uint flags = protectParams.IsHidMode ? 2u : 0u;
        grdError = GrdApi.GrdProtect(grdHandle, protectParams.WrProt, protectParams.RdProt, protectParams.NumFunc,
            protectParams.TableLMS, flags);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);
        Logout(grdHandle);
        return true;
    }

    /// <summary>
    /// Decodes the access codes as TryGenerateQuestion does and opens the dongle by program number
    /// and ID. It then applies an answer built by TryPrepareAnswer and finally sets the driver mode
    /// from the answer's first byte. The driver mode is only changed after the answer was applied.
    /// </summary>
    public bool TryApplyAnswer(
        uint programNumber, uint dongleId, byte[] answer,
        string publicCode,
        string base64,
        out string lastError)
    {
        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);
        GrdE grdError = GrdApi.GrdSetFindMode(grdHandle, FindMode,
            GrdFM.FM_BY_ID | GrdFM.FM_BY_MEM, programNumber, dongleId, SerialNumber, Version, BitMask, DongleType, DongleModel,
            DongleInterface);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        uint pcode = 0;
        uint b64 = 0;
        try
        {
            pcode = BitConverter.ToUInt32(Convert.FromBase64String(publicCode), 0) ^ Helpers.GetKey();
            b64 = BitConverter.ToUInt32(Convert.FromBase64String(base64), 0) ^ Helpers.GetKey();
        }
        catch (Exception)
        {
            // неверно созданный ключ
        }

        grdError = GrdApi.GrdSetAccessCodes(grdHandle, pcode, b64);

        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdLogin(grdHandle, -1, LoginFlags);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // Drops the leading HID byte that TryPrepareAnswer added, so only the encrypted answer
        // reaches the library.
        byte[] actual = answer.Skip(1).ToArray();
        grdError = GrdApi.GrdTRU_ApplyAnswer(grdHandle, actual);
        if (grdError != GrdE.OK)
        {
            // BAD_PARAM gets a fixed message saying the update file was already used or failed its
            // authenticity check; other codes use the library text.
            lastError = grdError == GrdE.BAD_PARAM ? "Файл обновления использован или не прошел проверку подлинности" : GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // ToBoolean treats any non-zero byte as true, so 1 selects GrdDR.HID and 0 selects
        // GrdDR.NONE.
        GrdDR grdDr = (BitConverter.ToBoolean(answer, 0)) ? GrdDR.HID : GrdDR.NONE;
        grdError = GrdApi.GrdSetDriverMode(grdHandle, grdDr);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // ошибки из сервиса
        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);
        Logout(grdHandle);
        return true;
    }

    /// <summary>
    /// Opens the dongle by ID with the public, read and write codes, logs in and loads codeData
    /// with algorithm TMZ.
    /// </summary>
    public bool TryCodeLoad(byte[] codeData, uint dongleId, AccessCodes accessCodes, out string lastError)
    {
        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);
        GrdE grdError = GrdApi.GrdSetFindMode(grdHandle, FindMode,
            GrdFM.FM_BY_ID, ProgramNumber, dongleId, SerialNumber, Version, BitMask, DongleType, DongleModel,
            DongleInterface);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // прописываем коды доступа
        grdError = GrdApi.GrdSetAccessCodes(grdHandle, accessCodes.PublicCode, accessCodes.PrivateRD,
            accessCodes.PrivateWR, 0);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }


        // Ищем ключ и возвращаем ID
        grdError = GrdApi.GrdFind(grdHandle, GrdF.FLAG_FIRST, out _, out _);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // логинимся в найденный ключ
        grdError = GrdApi.GrdLogin(grdHandle, -1, LoginFlags);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // после перезагрузки должен быть доступен код
        grdError = GrdApi.GrdCodeLoad(grdHandle, GrdAlgNum.TMZ, codeData);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // ошибки из сервиса
        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);
        Logout(grdHandle);
        return true;
    }

    /// <summary>
    /// Searches with no filter flags and returns the first dongle's ID without setting access codes
    /// or logging in. dongleId stays null on every false return and is set only when true is
    /// returned.
    /// </summary>
    public bool TryFindDongle(
        [NotNullWhen(true)] out uint? dongleId,
        out string lastError)
    {
        dongleId = null;
        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);
        GrdE grdError = GrdApi.GrdSetFindMode(grdHandle, FindMode,
            GrdFM.NONE, ProgramNumber, DongleID, SerialNumber, Version, BitMask, DongleType, DongleModel,
            DongleInterface);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdFind(grdHandle, GrdF.FLAG_FIRST, out var grdDongleID,
            out var grdFindInfo);

        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        dongleId = grdDongleID;

        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);
        Logout(grdHandle);
        return true;
    }
    
    /// <summary>
    /// Walks the dongles with FLAG_FIRST and then FLAG_NEXT until GrdFind stops returning OK,
    /// collecting IDs whose byNProg equals programNumber. For example, with dongles of byNProg 5, 7
    /// and 5 and programNumber 5, GrdFind runs four times and the first and third IDs are returned.
    /// Any error other than the two end-of-list codes discards the collected IDs and returns an
    /// empty list. A programNumber of 0 always gives an empty list.
    /// </summary>
    public IReadOnlyList<uint> TryFindDonglesByProgramNumber(out string lastError, uint programNumber)
    {
        List<uint> result = new List<uint>();

        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);
        GrdE grdError = GrdApi.GrdSetFindMode(
            grdHandle,
            FindMode,
            GrdFM.NONE,          // без locator-фильтра
            programNumber,
            DongleID,
            SerialNumber,
            Version,
            BitMask,
            DongleType,
            DongleModel,
            DongleInterface);

        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);

            return Array.Empty<uint>();
        }

        var flag = GrdF.FLAG_FIRST;

        do
        {
            grdError = GrdApi.GrdFind(
                grdHandle,
                flag,
                out var grdDongleID,
                out var grdFindInfo);

            // NO_MORE_KEYS and NO_MORE_TIMEOUT_KEYS are not errors here; they end the loop through
            // the while condition.
            if (grdError is not GrdE.OK and not GrdE.NO_MORE_KEYS and not GrdE.NO_MORE_TIMEOUT_KEYS)
            {
                lastError = GetErrorText(grdError);
                Logout(grdHandle);
                
                return Array.Empty<uint>();
            }

            // The program number is checked again on the returned find info, and a zero value
            // matches nothing.
            if (grdError == GrdE.OK &&
                programNumber != 0 &&
                grdFindInfo.byNProg == programNumber)
            {
                result.Add(grdDongleID);
            }

            // Every call after the first continues the same enumeration on this handle.
            flag = GrdF.FLAG_NEXT;
        }
        while (grdError == GrdE.OK);

        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);

        Logout(grdHandle);

        return result;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Asks for English text; if formatting itself fails, the enum member name is returned instead.
    /// </summary>
    private string GetErrorText(GrdE errorCode)
    {
        if (GrdApi.GrdFormatMessage(errorCode, GrdLNG.EN, out string errorMessage) != GrdE.OK)
        {
            return errorCode.ToString();
        }

        return errorMessage;
    }

    /// <summary>
    /// Reads the dongle number, the version and dataSize bytes from the GrdUAM.EProg address. On
    /// success dongleId and dongleNumber hold the values of the dongle actually opened, so passing
    /// them back to a later call targets the same dongle.
    /// </summary>
    public bool TryReadDataDongle(ref uint dongleId, ref byte dongleNumber, out byte dongleVersion, out byte[] data,
        out string lastError, int dataSize = 2906)
    {
        data = new byte[dataSize];
        dongleVersion = 0;
        // The search filters only when both values are non-zero: dongleId 0 with dongleNumber 5
        // gives GrdFM.NONE and takes the first dongle found. dongleNumber also serves as the
        // program number in the find mode.
        GrdFM dongleFlags = (dongleId != 0) && (dongleNumber != 0) ? GrdFM.FM_BY_ID | GrdFM.FM_BY_MEM : GrdFM.NONE;

        // Создаем дескриптор ключа
        Handle grdHandle = GrdApi.GrdCreateHandle(GrdCHM.NP);

        // Задаем параметры поиска
        GrdE grdError = GrdApi.GrdSetFindMode(grdHandle, FindMode, dongleFlags, dongleNumber, dongleId, SerialNumber,
            Version, BitMask, DongleType, DongleModel, DongleInterface);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // Задаем обычный код доступа
        grdError = GrdApi.GrdSetAccessCodes(grdHandle, 3324829699, 2862784544);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // Ищем ключ и возвращаем ID
        grdError = GrdApi.GrdFind(grdHandle, GrdF.FLAG_FIRST, out uint grdDongleID, out var _);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // dongleId is updated right after the find, so it changes even if a later step fails.
        dongleId = grdDongleID;

        grdError = GrdApi.GrdLogin(grdHandle, GrdLM.NP); // не открывает чтобы записать другие данные
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdRead(grdHandle, GrdUAM.Number, out dongleNumber);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        grdError = GrdApi.GrdRead(grdHandle, GrdUAM.Version, out dongleVersion);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // This replaces the buffer preallocated above with the one returned by the read.
        grdError = GrdApi.GrdRead(grdHandle, GrdUAM.EProg, dataSize, out data);
        if (grdError != GrdE.OK)
        {
            lastError = GetErrorText(grdError);
            Logout(grdHandle);
            return false;
        }

        // ошибки из сервиса
        grdError = GrdApi.GrdGetLastError(grdHandle);
        lastError = GetErrorText(grdError);
        Logout(grdHandle);
        return true;
    }

    /// <summary>
    /// Logs out and closes the handle only if it holds a native address; every return path after
    /// GrdCreateHandle comes through here.
    /// </summary>
    private void Logout(Handle grdHandle)
    {
        if (grdHandle.Address != IntPtr.Zero)
        {
            GrdApi.GrdLogout(grdHandle);
            GrdApi.GrdCloseHandle(grdHandle);
        }
    }

    /// <summary>
    /// _disposed keeps GrdCleanup to one call, matching the single GrdStartup.
    /// </summary>
    private void ReleaseUnmanagedResources()
    {
        if (!_disposed)
        {
            GrdApi.GrdCleanup();
        }

        _disposed = true;
    }

    public void Dispose()
    {
        ReleaseUnmanagedResources();
        // Cleanup has already run, so the finalizer is not needed.
        GC.SuppressFinalize(this);
    }

    ~GuardantUpdate()
    {
        ReleaseUnmanagedResources();
    }

    #endregion
}

/// <summary>
/// Disposing this disposes the shared Instance, and creates it first if it was never used.
/// </summary>
public class GuardantUpdateLifetime : IDisposable
{
    public void Dispose()
    {
        GuardantUpdate.Instance.Dispose();
    }
}
