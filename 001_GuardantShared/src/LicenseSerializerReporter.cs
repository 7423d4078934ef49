/*
 * Implements ILicenseSerializerReporter by appending one English line for each reported problem to
 * a StringBuilder owned by the caller. The dongleId arguments are accepted but do not appear in
 * the text.
 */
using System.Text;
using NetVideo.Guardant.Domain;

namespace GuardantShared;

public class LicenseSerializerReporter : ILicenseSerializerReporter
{
    /// <summary>
    /// The caller keeps a reference to this builder and reads the collected lines from it.
    /// </summary>
    private StringBuilder _builder;
    
    public LicenseSerializerReporter(StringBuilder builder)
    {
        _builder = builder;
    }
    
    public void LicenseBytesTooShort(DongleId dongleId, int licenseBytesLength, int expectedLength)
    {
        _builder.AppendLine($"License bytes are too short. Actual length = {licenseBytesLength}, expected = {expectedLength}");
    }

    public void InvalidHash(DongleId dongleId)
    {
        _builder.AppendLine("Invalid hash");
    }

    public void UnsupportedVersion(byte version)
    {
        _builder.AppendLine($"Version {version} is unsupported");
    }
}
