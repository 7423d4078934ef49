namespace DominationLicenseUpdater.ViewModels.Guardant;

// The license options; the declaration order is the meaning of each option index.
public enum FirmwareOption
{
	ChannelsCount,
	ReservationChannels,
	Triggers,
	Radar,
	UserLogging,
	EventHandling,
	Tracking,
	Trassir,
	/// <summary>
	/// Only append new options; inserting or reordering shifts every stored index.
	/// </summary>
	MaxExternalChannelsCount
}
