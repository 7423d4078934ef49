/*
 * Builds the update request for one dongle and lets the user copy it or save it as a JSON file.
 * The constructor runs GuardantUpdate.TryGenerateQuestion on a thread-pool task with the dongle's
 * program number, internal id and access codes. It posts the outcome to the UI thread as a
 * serialized NumberQuestion in ResultText or a message in ErrorText. IsUpdating stays true until
 * then, and CanNext turns true only after a request was serialized. Copy and save are enabled only
 * while ResultText is non-empty, and Next passes the same DongleInfo to
 * ContinueUpdatingStageViewModel.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DominationLicenseUpdater.Infrastructure;
using GuardantShared;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.Guardant;

internal class NewUpdateStageViewModel : StageViewModel
{
    /// <summary>
    /// Captured in the constructor so the background task can post its results back to the UI
    /// thread.
    /// </summary>
    private Dispatcher _dispatcher;
    
    public DongleInfo DongleInfo { get; }

    private string _resultText = "";

    /// <summary>
    /// Dongle id taken from the generated request, used only as the default file name.
    /// </summary>
    private uint? _keyId;

    public string ResultText
    {
        get => _resultText;
        private set => this.RaiseAndSetIfChanged(ref _resultText, value);
    }

    private bool _isUpdating;

    public bool IsUpdating { 
        get => _isUpdating;
        private set => this.RaiseAndSetIfChanged(ref _isUpdating, value);
    }

    private string _errorText = "";

    public string ErrorText
    {
        get => _errorText;
        private set => this.RaiseAndSetIfChanged(ref _errorText, value);
    }
    
    public override bool CanPrev { get; set; } = true;

    public ReactiveCommand<Unit, Unit> CopyToClipboardCommand { get; }
        
    /// <summary>
    /// ReactiveCommand.Create takes a synchronous action, so this is async void; exceptions are
    /// caught inside and shown in ErrorText.
    /// </summary>
    private async void OnCopyToClipboardCommandExecuted()
    {
        ErrorText = "";
        try
        {
            // When Clipboard is null the copy does nothing and reports no error.
            if (Clipboard != null)
                await Clipboard.SetTextAsync(ResultText);
        }
        catch (Exception ex)
        {
            ErrorText = ex.Message;
        }
    }
        
    public ReactiveCommand<Unit, Unit> SaveToFileCommand { get; }
    
    private async void OnSaveToFileCommandExecuted()
    {
        ErrorText = "";
        var dialog = new SaveFileDialog();
        // Example: a request for dongle 12345 suggests "12345.json"; before any request exists it
        // suggests "dongle".
        dialog.InitialFileName = _keyId.HasValue ? $"{_keyId}" : "dongle";
        dialog.DefaultExtension = "json";
        // SpecialFolderOption.Create creates the Documents folder if it does not exist yet.
        dialog.Directory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
        dialog.Filters = [new() { Extensions = { "json" }, Name = "Json files" }];
        // The dialog needs a desktop main window; under any other lifetime nothing is saved.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            var result = await dialog.ShowAsync(lifetime.MainWindow);
            // A null path means the user cancelled the dialog.
            if (result != null)
            {
                try
                {
                    // Writes exactly the JSON shown in ResultText and overwrites any existing
                    // file.
                    System.IO.File.WriteAllText(result, ResultText);
                }
                catch (Exception ex)
                {
                    ErrorText = ex.Message;
                }
            }
        }
    }

    public NewUpdateStageViewModel(IStage prevStage, DongleInfo dongleInfo) : base(prevStage)
    {
        DongleInfo = dongleInfo;
        ErrorText = "";
        // Both commands are disabled until a request has been serialized into ResultText.
        var canRead = this.WhenAnyValue(vm => vm.ResultText, (s) => !string.IsNullOrEmpty(s));
        var canSave = this.WhenAnyValue(vm => vm.ResultText, (s) => !string.IsNullOrEmpty(s));
        CopyToClipboardCommand = ReactiveCommand.Create(OnCopyToClipboardCommandExecuted, canRead);
        SaveToFileCommand = ReactiveCommand.Create(OnSaveToFileCommandExecuted, canSave);
        _dispatcher = Dispatcher.UIThread;
        this.CanNext = false;
        // Set before the background task starts, so the view shows progress from the first frame.
        this.IsUpdating = true;
        Task.Run(() =>
            {
                var result = GuardantUpdate.Instance.TryGenerateQuestion((byte)DongleInfo.ProgramNumber, DongleInfo.Id.InternalId, out var question, out var dongleId, out var enduserPublicCode,
                    DongleAccessCodes.PublicCode,
                    DongleAccessCodes.PrivateReadCode,
                    out var hash, out var lastError);
                // The id returned with the request must match the dongle asked for; otherwise the
                // error is shown whatever TryGenerateQuestion returned.
                if (DongleInfo.Id.InternalId != dongleId)
                {
                    // The dispatcher call is not awaited, and return ends the background task.
                    _dispatcher.InvokeAsync(() =>
                    {
                        ErrorText = $"Не удалось создать запрос для ключа с ID = {DongleInfo.Id}";
                        CanNext = false;
                        IsUpdating = false;
                    });
                    return;
                }
                _dispatcher.InvokeAsync(() =>
                {
                    if (result)
                    {
                        var newQuestion = new NumberQuestion(question, dongleId, enduserPublicCode, hash);
                        try
                        {
                            // A NotSupportedException from System.Text.Json serialization is shown
                            // as an error instead of escaping the UI callback.
                            ResultText = System.Text.Json.JsonSerializer.Serialize(newQuestion);
                            _keyId = newQuestion.DongleId;
                            CanNext = true;
                            // CanNext is a plain auto-property, so the change is raised by hand
                            // for the wizard's command state; the false assignments need no notice
                            // because it starts false.
                            this.RaisePropertyChanged(nameof(CanNext));
                        }
                        catch (NotSupportedException ex)
                        {
                            ErrorText = ex.Message;
                            CanNext = false;
                        }        
                    }
                    else
                    {
                        ErrorText = lastError;
                        CanNext = false;
                    }

                    IsUpdating = false;
                });
            }
        );
    }

    public override bool CanNext { get;  set; }

    /// <summary>
    /// Does not check CanNext itself; the wizard's next command, enabled from CanNext, keeps it
    /// from running before a request exists.
    /// </summary>
    public override IStage Next()
    {
        return new ContinueUpdatingStageViewModel(this, DongleInfo);
    }
}
