namespace DominationLicenseUpdater.ViewModels.Guardant;

// The app's two Guardant access codes.
internal static class DongleAccessCodes
{
	/// <summary>
	/// Constants, so every caller passes exactly the same code.
	/// </summary>
	public const string PublicCode = "<PUBLIC_ACCESS_CODE>";
	public const string PrivateReadCode = "<PRIVATE_READ_ACCESS_CODE>";
}
