/*
 * Declares the CLI's dongle calls: find the attached keys of one type, then read data, generate a
 * question or apply an answer for a given id.
 */
using System.Collections.Generic;
using NetVideo.Guardant.Domain;
using GuardantShared;

namespace DominationLicenseUpdater.Cli;

// The Guardant operations the headless CLI needs (find + auth/read/write attached keys).
internal interface IDongleApi
{
	IReadOnlyList<uint> FindDongles(DongleNumber type);

	/// <summary>
	/// Each Try method reports failure through its false result and the error text.
	/// </summary>
	bool TryReadData(uint dongleId, DongleNumber type, out byte version, out byte[] data, out string error);

	bool TryGenerateQuestion(DongleNumber type, uint dongleId, out NumberQuestion question, out string error);

	bool TryApplyAnswer(DongleNumber type, uint dongleId, byte[] answer, out string error);
}
