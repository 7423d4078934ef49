/*
 * Collects the license answer text, either pasted from the clipboard or read from a chosen file,
 * and checks that it decodes as base64 before the user may go on. Every source of text goes
 * through the ResultText setter, which resets ErrorText and recomputes CanNext, so pasted and
 * loaded text are validated the same way. Next hands the raw text, this stage as the previous one,
 * and the DongleInfo given to the constructor to FinishUpdatingStageViewModel, which decodes the
 * text again and applies it.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DominationLicenseUpdater.Properties;
using NetVideo.Analytics.SDK;
using NetVideo.Guardant.Domain;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Avalonia.Controls;

namespace DominationLicenseUpdater.ViewModels.Guardant
{
    class ContinueUpdatingStageViewModel : Infrastructure.StageViewModel
    { 
        /// <summary>
        /// Not read by this stage; it is only passed on to the finishing stage.
        /// </summary>
        public DongleInfo DongleInfo { get; }

        public override bool CanPrev { get; set; } = true;


        string _resultText = "";
        public string ResultText
        {
            get => _resultText;
            set
            {
                this.RaiseAndSetIfChanged(ref _resultText, value);                
                // Set early from emptiness alone, then recomputed by the checks below.
                CanNext = !string.IsNullOrEmpty(ResultText);
                try
                {
                    // Cleared on every assignment so an error from earlier text does not stay
                    // visible after new text arrives.
                    ErrorText = "";
                    // Whitespace-only text such as "   " counts as no answer, because
                    // IsNullOrWhiteSpace also covers null and empty.
                    if (string.IsNullOrEmpty(ResultText) || string.IsNullOrWhiteSpace(ResultText))
                    {
                        CanNext = false;
                    } else
                    {
                        //можно ли это преобразовать в base64
                        Convert.FromBase64String(ResultText);
                        CanNext = true;
                    }
                }
                catch (FormatException)
                {
                    ErrorText = "Ответ поврежден. Проверьте правильность введенных данных!";
                    CanNext = false;
                }
                catch (Exception ex)
                {
                    ErrorText = ex.Message;
                    CanNext = false;
                }
                // CanNext is a plain auto-property, so the change has to be announced here once
                // the final value is known.
                this.RaisePropertyChanged(nameof(CanNext));
            }
        }
             

        private string _errorText = "";
        public string ErrorText
        {
            get => _errorText;
            private set => this.RaiseAndSetIfChanged(ref _errorText, value);
        }

        //Получить текст из буфера обмена
        public ICommand GetFromClipboardCommand { get; }

        async private void OnGetFromClipboardCommandExecuted()
        {
            // Assigning through the setter runs the same base64 check as text read from a file.
            ResultText = await Clipboard.GetTextAsync();
        }

        //Выбрать из файла и получить текст из файла
        public ICommand GetFromFileCommand { get; }

        private async void OnGetFromFileCommandExecuted()
        {
            try
            {
                // The dialog always opens in the user profile folder, not in the saved WorkingDir.
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var openFileDialog = new OpenFileDialog();
                openFileDialog.AllowMultiple = false;
                List<FileDialogFilter> filters = new List<FileDialogFilter>();
                var jsonFilter = new FileDialogFilter();
                jsonFilter.Extensions.Add(FileExtension);
                jsonFilter.Name = "Json files";
                filters.Add(jsonFilter);
                openFileDialog.Directory = folder;
                openFileDialog.Filters = filters;

                // The dialog needs a main window, so outside a classic desktop lifetime nothing
                // happens.
                var app = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                if (app != null)
                {
                    var result = await openFileDialog.ShowAsync(app.MainWindow);
                    // A cancelled dialog gives null or an empty array; with AllowMultiple off only
                    // the first path is used.
                    if (result != null && result.Length > 0)
                    {
                        try
                        {
                            // A failure to save the folder is only reported in a message box; the
                            // file is still read afterwards.
                            SettingsApp.Default.WorkingDir = Path.GetDirectoryName(result[0]);
                            SettingsApp.Default.Save();
                        }
                        catch (Exception ex)
                        {
                            ShowMessage($"Ошибка сохранения настроек программы: {ex.Message}");
                        }                        

                        try
                        {
                            var filename = result[0];
                            // The whole file content becomes the answer; if reading fails,
                            // ResultText keeps its previous value and only ErrorText changes.
                            ResultText = File.ReadAllText(filename);
                        }
                        catch (Exception ex)
                        {
                            this.ErrorText = ex.Message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ToString includes the exception type and stack trace, unlike the inner handlers,
                // which show only the message.
                this.ErrorText = ex.ToString();
            }
        }

        /// <summary>
        /// Given without a leading dot, as the filter expects; derived stages can override it.
        /// </summary>
        protected virtual string FileExtension => "json";

        /// <summary>
        /// Runs the dialog on the UI thread; being async void, callers continue without waiting for
        /// it to close.
        /// </summary>
        private async void ShowMessage(string message)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var app = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                if (app != null)
                {
                    await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow("Domination. Обновление лицензии.", message).ShowDialog(app.MainWindow);
                }
            });
        }

        /// <summary>
        /// Starts false and is driven only by the ResultText setter.
        /// </summary>
        public override bool CanNext { get; set; }
        public override Infrastructure.IStage Next()
        {
            return new FinishUpdatingStageViewModel(this, this.ResultText, this.DongleInfo);
        }

        public ContinueUpdatingStageViewModel(Infrastructure.IStage prevStage, DongleInfo dongleInfo) : base(prevStage)
        {
            this.DongleInfo = dongleInfo;
            // The handlers are async void, so each command completes as soon as the handler
            // reaches its first await.
            this.GetFromClipboardCommand = ReactiveCommand.Create(this.OnGetFromClipboardCommandExecuted);
            this.GetFromFileCommand = ReactiveCommand.Create(OnGetFromFileCommandExecuted);
        }
    }
}
