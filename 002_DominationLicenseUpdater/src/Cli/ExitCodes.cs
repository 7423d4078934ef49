namespace DominationLicenseUpdater.Cli;

// Process exit codes for the headless CLI.
internal static class ExitCodes
{
	/// <summary>
	/// Scripts branch on these numbers, so existing values must never change.
	/// </summary>
	public const int Ok = 0;
	public const int Error = 1;
	public const int Usage = 2;
	public const int NoDongle = 3;
	public const int DongleError = 4;
	public const int InputError = 5;
	public const int Unsupported = 6;
}
