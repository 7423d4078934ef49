using System.Collections.Generic;
using DominationLicenseUpdater.ViewModels.Guardant;
using GuardantShared;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.Cli;

/// <summary>
/// The CLI's key operations over GuardantUpdate.Instance, with the access codes the wizard passes.
/// </summary>
internal class GuardantDongleApi : IDongleApi
{
    public IReadOnlyList<uint> FindDongles(DongleNumber type) =>
        GuardantUpdate.Instance.TryFindDonglesByProgramNumber(out _, (byte)type);

    public bool TryReadData(uint dongleId, DongleNumber type, out byte version, out byte[] data, out string error)
    {
        var dongleNumber = (byte)type;
        return GuardantUpdate.Instance.TryReadDataDongle(ref dongleId, ref dongleNumber, out version, out data, out error);
    }

    public bool TryGenerateQuestion(DongleNumber type, uint dongleId, out NumberQuestion question, out string error)
    {
        var result = GuardantUpdate.Instance.TryGenerateQuestion((byte)type, dongleId, out var bytes, out var id,
            out var publicCode, DongleAccessCodes.PublicCode, DongleAccessCodes.PrivateReadCode, out var hash, out error);
        question = new NumberQuestion(bytes, id, publicCode, hash);
        return result;
    }

    public bool TryApplyAnswer(DongleNumber type, uint dongleId, byte[] answer, out string error) =>
        GuardantUpdate.Instance.TryApplyAnswer((byte)type, dongleId, answer, DongleAccessCodes.PublicCode,
            DongleAccessCodes.PrivateReadCode, out error);
}
