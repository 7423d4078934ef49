/*
 * Wraps a ServerDescription for display, copying its fields into change-notifying properties and
 * adding the address and a display name. The copies are independent: editing a property here does
 * not write back to the wrapped description. That description stays available unchanged through
 * the ServerDescription property.
 */
using System;
using ReactiveUI;

namespace DominationLicenseUpdater;

public class ServerDescriptionViewModel : ViewModelBase
{
    private string _inn;
    private Version _version;
    private string _sticker;
    private string _rKey;
    private int _videoInputs;
    private string _name;
    private string _ipAddress;
    private int _hPro;

    /// <summary>
    /// The instance passed in; FirstStageViewModel takes it from here to build the license
    /// container.
    /// </summary>
    public ServerDescription ServerDescription { get; }
    
    public ServerDescriptionViewModel(ServerDescription serverDescription, string ipAddress, string nameTitle)
    {
        ServerDescription = serverDescription;
        IpAddress = ipAddress;
        Inn = serverDescription.Inn;
        Version = serverDescription.Version;
        Sticker = serverDescription.Sticker;
        RKey = serverDescription.RKey;
        // A null or empty title falls back to the fixed default name, so Name is never empty after
        // construction.
        Name = string.IsNullOrEmpty(nameTitle) ? "Видеосервер" : nameTitle;
        VideoInputs = serverDescription.VideoInputs;
        HPro = serverDescription.HPro;
    }

    public string Inn
    {
        get => _inn;
        set => this.RaiseAndSetIfChanged(ref _inn, value);
    }

    public Version Version
    {
        get => _version;
        set => this.RaiseAndSetIfChanged(ref _version, value);
    }

    public string Sticker
    {
        get => _sticker;
        set => this.RaiseAndSetIfChanged(ref _sticker, value);
    }

    public string RKey
    {
        get => _rKey;
        set => this.RaiseAndSetIfChanged(ref _rKey, value);
    }

    public string IpAddress
    {
        get => _ipAddress;
        set => this.RaiseAndSetIfChanged(ref _ipAddress, value);
    }

    public int VideoInputs
    {
        get => _videoInputs;
        set => this.RaiseAndSetIfChanged(ref _videoInputs, value);
    }

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public string FullName => Name + " (" + IpAddress + ")";

    public int HPro
    {
        get => _hPro;
        set => this.RaiseAndSetIfChanged(ref _hPro, value);
    }

    /// <summary>
    /// Compares this view model's own Inn and RKey copies, which can differ from the wrapped
    /// description after edits; desc must not be null.
    /// </summary>
    public bool IsCompatible(ServerDescription desc) =>
        Inn == desc.Inn && RKey == desc.RKey;
}
