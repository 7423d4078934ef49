using System;
using System.IO;

namespace DominationLicenseUpdater.Properties;

/// <summary>
/// The program's settings, kept as name=value lines in a plain file in the user's settings folder.
/// </summary>
public class SettingsApp
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DominationLicenseUpdater", "settings.txt");

    public static SettingsApp Default { get; } = new();

    /// <summary>
    /// The folder of the last file the user chose.
    /// </summary>
    public string WorkingDir { get; set; } = "";

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, $"WorkingDir={WorkingDir}{Environment.NewLine}");
    }
}
