using System.Text;
using NetVideo.Guardant.Domain;

namespace GuardantShared;

/// <summary>
/// Appends one line per problem to the caller's StringBuilder. The dongleId arguments are accepted
/// but not written out.
/// </summary>
public class LicenseSerializerReporter : ILicenseSerializerReporter
{
    private StringBuilder b;
    
    public LicenseSerializerReporter(StringBuilder builder)
    {
        b = builder;
    }
    
    public void LicenseBytesTooShort(DongleId dongleId, int licenseBytesLength, int expectedLength)
    {
        b.AppendLine($"License bytes are too short. Actual length = {licenseBytesLength}, expected = {expectedLength}");
    }

    public void InvalidHash(DongleId dongleId)
    {
        b.AppendLine("Invalid hash");
    }

    public void UnsupportedVersion(byte version)
    {
        b.AppendLine($"Version {version} is unsupported");
    }
}
