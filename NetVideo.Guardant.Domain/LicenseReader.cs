// The licence area of a Guardant key: the bytes that GuardantUpdate.TryReadDataDongle returns
// (2906 from GrdUAM.EProg) and that an update writes at address 0 of TryPrepareAnswer.
// All integers are little-endian.
//
//   offset 0        ushort   L, the length of the body
//   offset 2        byte[L]  the body
//   offset 2 + L    byte[32] SHA-256 of the body
//   the rest of the area is unused
//
// The body, by licence type:
//   Enterprise   uint LicenseCount, uint LicenseChannelReservationCount, uint FeaturesMask
//                (read only from keys whose version byte is 1)
//   Analytics    uint LicenseCount, ushort N, N x (ushort ModuleNumber, uint ModuleCount)
//   NVR          uint LicenseCount
//   Universal    byte P, P x (byte ProgramNumber, ushort K, K x (ushort key, uint value))
//                (the licence server holds all P programs, a program's own key holds one)

using System.Buffers.Binary;
using System.Security.Cryptography;

namespace NetVideo.Guardant.Domain;

/// <summary>
/// Reads the body of a licence area. Each read is announced with Need, which reports a body too
/// short for what it declares.
/// </summary>
internal sealed class LicenseReader
{
    private const int HashLength = 32;

    private readonly byte[] _body;
    private readonly DongleId _dongleId;
    private readonly ILicenseSerializerReporter _reporter;
    private int _position;

    private LicenseReader(byte[] body, DongleId dongleId, ILicenseSerializerReporter reporter)
    {
        _body = body;
        _dongleId = dongleId;
        _reporter = reporter;
    }

    public static bool TryOpen(byte[] data, DongleId dongleId, ILicenseSerializerReporter reporter,
        out LicenseReader reader)
    {
        reader = new LicenseReader([], dongleId, reporter);
        if (data.Length < 2)
        {
            reporter.LicenseBytesTooShort(dongleId, data.Length, 2);
            return false;
        }

        int length = BinaryPrimitives.ReadUInt16LittleEndian(data);
        if (data.Length < 2 + length + HashLength)
        {
            reporter.LicenseBytesTooShort(dongleId, data.Length, 2 + length + HashLength);
            return false;
        }

        var body = data.AsSpan(2, length);
        if (!SHA256.HashData(body).AsSpan().SequenceEqual(data.AsSpan(2 + length, HashLength)))
        {
            reporter.InvalidHash(dongleId);
            return false;
        }

        reader = new LicenseReader(body.ToArray(), dongleId, reporter);
        return true;
    }

    public bool Need(int count)
    {
        if (_position + count <= _body.Length)
            return true;

        _reporter.LicenseBytesTooShort(_dongleId, _body.Length, _position + count);
        return false;
    }

    public byte Byte() => _body[_position++];

    public ushort UInt16()
    {
        _position += 2;
        return BinaryPrimitives.ReadUInt16LittleEndian(_body.AsSpan(_position - 2));
    }

    public uint UInt32()
    {
        _position += 4;
        return BinaryPrimitives.ReadUInt32LittleEndian(_body.AsSpan(_position - 4));
    }
}
