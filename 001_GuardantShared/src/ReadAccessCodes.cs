/*
 * Public and private read codes used by TryPrepareAnswer to open a dongle.
 */
namespace GuardantShared;

public class ReadAccessCodes
{
    public uint PublicCode { get; set; }

    public uint PrivateRD { get; set; }
}
