/*
 * Shows the server description and the encoded license request, which the user copies to the
 * clipboard or saves as a text file. The two commands take the text as their parameter rather than
 * reading LicenseInfoEncodedString. After a successful save, OpenFolder tries to reveal the file
 * in the platform's file manager, falling back to opening its folder. Next carries the connection
 * info on to the following stage.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DominationLicenseUpdater.Properties;
using ReactiveUI;
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Runtime.InteropServices;
using System.Threading;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    class NewUpdateStageViewModel : Infrastructure.StageViewModel, IDisposable
    {
        private string _licenseInfoEncodedString;
        /// <summary>
        /// Its Sticker becomes the suggested file name when saving.
        /// </summary>
        private ServerDescription _serverDescription;
        /// <summary>
        /// Required: the constructor throws on null, and Next passes it on.
        /// </summary>
        private readonly ConnectionInfo _connectionInfo;
        private ServerDescriptionViewModel _serverDescriptionViewModel;

        public string LicenseInfoEncodedString
        {
            get => _licenseInfoEncodedString;
            set => this.RaiseAndSetIfChanged(ref _licenseInfoEncodedString, value);
        }

        public ServerDescriptionViewModel ServerDescriptionViewModel
        {
            get => _serverDescriptionViewModel;
            set => this.RaiseAndSetIfChanged(ref _serverDescriptionViewModel, value);
        }

        /// <summary>
        /// The text to copy comes from the command parameter supplied by the view.
        /// </summary>
        public ReactiveCommand<string, Unit> CopyLicenseToClipboardCommand { get; }

        public ReactiveCommand<string, Unit> SaveLicenseToFileCommand { get; }

        public override bool CanNext { get; set; } = true;

        public override bool CanPrev { get; set; } = true;


        public NewUpdateStageViewModel(Infrastructure.IStage prevStage, ServerDescription serverDescription, string licenseInfoEncodedString, ConnectionInfo connectionInfo, string serverTitle) : base(prevStage)
        {
            CopyLicenseToClipboardCommand = ReactiveCommand.Create<string>(ClipboardSetText);
            SaveLicenseToFileCommand = ReactiveCommand.Create<string>(SaveLicenseToFile);

            _serverDescription = serverDescription;
            // Checked before the next line, which reads Host and Port.
            _connectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));

            // The address is shown as host and port joined by a colon; host "srv" with port 8080
            // gives "srv:8080".
            ServerDescriptionViewModel = new ServerDescriptionViewModel(_serverDescription, $"{connectionInfo.Host}:{connectionInfo.Port}", serverTitle);

            LicenseInfoEncodedString = licenseInfoEncodedString;
        }


        private async void SaveLicenseToFile(string text)
        {
            // The Create option asks for the Documents folder to be created if missing; if no path
            // comes back at all, the desktop is used.
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            var saveFileDialog = new SaveFileDialog()
            {
                InitialFileName = _serverDescription.Sticker,
                DefaultExtension = "txt",
                Directory = folder
            };
            var filterTXT = new FileDialogFilter();
            filterTXT.Extensions.Add("txt");
            filterTXT.Name = "Text files";
            var filterAll = new FileDialogFilter();
            filterAll.Extensions.Add("*");
            filterAll.Name = "All files";

            saveFileDialog.Filters.Add(filterTXT);
            saveFileDialog.Filters.Add(filterAll);

            var app = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (app != null)
            {
                var result = await saveFileDialog.ShowAsync(app.MainWindow);
                // Null means the dialog was cancelled, and nothing is saved.
                if (result != null)
                {
                    try
                    {
                        // A failure to store the folder is only reported; the file is still
                        // written.
                        SettingsApp.Default.WorkingDir = Path.GetDirectoryName(result);
                        SettingsApp.Default.Save();
                    }
                    catch (Exception ex)
                    {
                        ShowMessage($"Ошибка сохранения настроек программы: {ex.Message}");
                    }

                    try
                    {
                        File.WriteAllText(result, text);
                    }
                    catch (Exception ex)
                    {
                        ShowMessage($"Ошибка сохранения в файл: {ex.Message}");
                        // Returning here skips revealing a file that may not exist.
                        return;
                    }

                    // This runs only after a successful write, so the file manager is pointed at a
                    // file that exists. Showing it is not part of the save: where no file manager
                    // can, nothing is reported.
                    try
                    {
                        await OpenFolder(result);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Tries the platform's own way of showing the file selected. On Windows and macOS it
        /// returns once that process exits, whatever its exit code. On Linux it returns only if
        /// dbus-send exits with 0; otherwise, and on any other platform, it opens the containing
        /// folder through the shell.
        /// </summary>
        private async System.Threading.Tasks.Task OpenFolder(string path)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using var fileOpener = new Process();
                fileOpener.StartInfo.FileName = "explorer";
                // The quotes keep a path with spaces as one argument to the /select switch.
                fileOpener.StartInfo.Arguments = "/select,\"" + path + "\"";
                fileOpener.Start();
                await fileOpener.WaitForExitAsync(CancellationToken.None);
                return;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                using var fileOpener = new Process();
                fileOpener.StartInfo.FileName = "open";
                // ArgumentList passes the path as its own argument, so no quoting is needed.
                fileOpener.StartInfo.ArgumentList.Add("-R");
                fileOpener.StartInfo.ArgumentList.Add(path);
                fileOpener.Start();
                await fileOpener.WaitForExitAsync(CancellationToken.None);
                return;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                using var fileOpener = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "dbus-send",
                        Arguments = "--print-reply --dest=org.freedesktop.FileManager1 /org/freedesktop/FileManager1 org.freedesktop.FileManager1.ShowItems array:string:\"" + new Uri(path).AbsoluteUri + "\" string:\"\"",
                        UseShellExecute = true
                    }
                };
                fileOpener.Start();
                await fileOpener.WaitForExitAsync(CancellationToken.None);

                if (fileOpener.ExitCode == 0)
                {
                    return;
                }
            }

            using var folderOpener = new Process();
            // With shell execute, starting a directory path opens it in the default file manager.
            folderOpener.StartInfo.FileName = Path.GetDirectoryName(path);
            folderOpener.StartInfo.UseShellExecute = true;
            folderOpener.Start();
            await folderOpener.WaitForExitAsync(CancellationToken.None);
        }


        private async void ClipboardSetText(string text)
        {
            try
            {
                // With no clipboard available, nothing is copied and nothing is reported.
                if (Clipboard != null)
                    await Clipboard.SetTextAsync(text);
            }
            catch (Exception ex)
            {
                ShowMessage($"Ошибка копирования в буфер обмена: {ex.Message}");
            }
        }

        /// <summary>
        /// Marshals the dialog onto the UI thread; async void, so callers do not wait for it to
        /// close.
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

        public override Infrastructure.IStage Next()
        {
            // Passes this stage as the previous one, together with the connection info.
            return new ContinueUpdatingStageViewModel(this, _connectionInfo);
        }

        public void Dispose()
        {
        }
    }
}
