/*
 * Immutable carrier for the question, its hash, the dongle ID and the public code that
 * TryPrepareAnswer passes to GrdTRU_DecryptQuestionEx.
 */
namespace GuardantShared;

public class NumberQuestion
{
    public byte[] Question { get; }
    public byte[] Hash { get; }
    public uint DongleId { get; }
    public uint PublicCode { get; }

    public NumberQuestion(byte[] question, uint dongleId, uint publicCode, byte[] hash)
    {
        Question = question;
        Hash = hash;
        DongleId = dongleId;
        PublicCode = publicCode;
    }
}
