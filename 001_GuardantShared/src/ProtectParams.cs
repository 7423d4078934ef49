/*
 * Arguments for GrdProtect; IsHidMode also sets the answer's first byte.
 */
namespace GuardantShared;

public class ProtectParams
{
    public uint WrProt { get; set; }
    public uint RdProt { get; set; }
    public uint NumFunc { get; set; }
    public uint TableLMS { get; set; }

    public bool IsHidMode { get; set; }
}
