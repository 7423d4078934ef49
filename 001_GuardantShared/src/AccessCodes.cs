/*
 * Holds the public code and three private codes that GuardantUpdate passes to GrdSetAccessCodes.
 */
namespace GuardantShared;

public class AccessCodes
{
    public uint PublicCode { get; set; }

    public uint PrivateRD { get; set; }
    public uint PrivateWR { get; set; }
    public uint PrivateMST { get; set; }
}
