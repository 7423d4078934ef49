using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using DominationLicenseUpdater.ViewModels.Guardant;
using DominationLicenseUpdater.Views.Guardant;
using GuardantShared;
using NetVideo.Guardant.Domain;

namespace DominationLicenseUpdater.Tests;

/// <summary>
/// The Guardant wizard in the main window, on the key stand-in's sample keys.
/// </summary>
public class GuardantWizardTests : IDisposable
{
    private readonly string _keys = Keys.UseSample();
    private readonly Window _window;
    private readonly MainGuardantUpdateViewModel _wizard;
    private readonly GuardantListViewModel _list;

    public GuardantWizardTests()
    {
        (_window, _wizard) = Ui.OpenWizard<MainGuardantUpdateViewModel>(main => main.UpdateGuardantCommand);
        _list = (GuardantListViewModel)_wizard.CurrentStage;
        // On Arm the key API throws before any search, so there is nothing to wait for; each test
        // then stops at its own `RefusedOnArm`.
        if (!Keys.RefusedOnArm())
            Ui.WaitUntil(() => !_list.Searching);
    }

    public void Dispose() => File.Delete(_keys);

    /// <summary>
    /// `Single` throws when the ID is missing or listed twice, so this also checks that each key
    /// appears once.
    /// </summary>
    private GuardantInfoViewModel Key(uint id) => _list.Dongles.Single(d => d.DongleId.InternalId == id);


    [AvaloniaFact]
    public void ListsEachKeyOnceAndBackReturnsToTheStartScreen()
    {
        if (Keys.RefusedOnArm()) return;

        Assert.Equal([Keys.Enterprise, Keys.Analytics, Keys.Nvr, Keys.Middleware, Keys.LicenseServer],
            _list.Dongles.Select(d => d.DongleId.InternalId));
        Assert.Contains("Сервер лицензий", Ui.Texts(_window));
        Assert.False(Ui.CanRun(_wizard.NextStageCommand));

        // The row is chosen on the grid itself, so the wizard sees the choice only through the
        // view, and this step forward also tests that path.
        Ui.Find<DataGrid>(_window).SelectedItem = Key(Keys.Nvr);
        Ui.Run(_wizard.NextStageCommand);
        Assert.IsType<FirstStageViewModel>(_wizard.CurrentStage);
        // `Execute` returns an observable that runs only once subscribed; two steps back from
        // `FirstStageViewModel` leave the wizard, which clears the main view model's page.
        _wizard.PrevStageCommand.Execute().Subscribe();
        _wizard.PrevStageCommand.Execute().Subscribe();
        Assert.Null(((ViewModels.MainViewModel)_window.DataContext!).CurrentViewModel);
    }

    /// <summary>
    /// Each row gives the panel's title and its name and value texts in display order; the licence
    /// server key lists its products in turn, each name followed by its rows.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(Keys.Enterprise, "Лицензии ЦСУ", "Максимальное число каналов|16|Резервирование каналов|4|Логирование действий пользователя|ДА|Подтверждение событий|НЕТ")]
    [InlineData(Keys.Analytics, "Лицензии сервера видеоаналитики", "Максимальное число каналов|8|Максимальное число внешних источников|10|FaceDetector|4|LicensePlateDetector|2")]
    [InlineData(Keys.Nvr, "Лицензии NVR", "Максимальное число каналов|32")]
    [InlineData(Keys.Middleware, "Лицензии интеграционной платформы", "Максимальное число каналов|64|Лицензий триггеров|10|Логирование действий пользователя|1")]
    [InlineData(Keys.LicenseServer, "Лицензии с сервера лицензий", "ЦСУ|Максимальное число каналов|100|Резервирование каналов|10|Логирование действий пользователя|ДА|Подтверждение событий|НЕТ|Сервер видеоаналитики|Максимальное число каналов|20|FaceRecognition|5|Интеграционная платформа|Максимальное число каналов|50")]
    public void InfoButtonOpensTheKeysLicencePanelAndCloseClosesIt(uint id, string title, string rows)
    {
        if (Keys.RefusedOnArm()) return;

        Key(id).ShowLicenseInfoCommand.Execute(null);
        Ui.WaitUntil(() => _list.ShowDongleInfo);

        var panel = Ui.Find<DongleHeaderedContentControl>(_window);
        Assert.Equal([title, "✕", "Номер ключа: ", id.ToString(), .. rows.Split('|')], Ui.Texts(panel));

        // The panel's first Button is its close button; closing also clears the key's
        // `LicenseData`.
        Ui.Find<Button>(panel).Command!.Execute(null);
        Ui.WaitUntil(() => !_list.ShowDongleInfo);
        Assert.Null(Key(id).LicenseData);
    }

    [AvaloniaFact]
    public void KeyWithADamagedLicenceOpensNoPanel()
    {
        if (Keys.RefusedOnArm()) return;

        // Flipping bit 0 of byte 3, the second body byte, turns body 05 00 00 00 into 05 01 00 00,
        // count 261, while the stored SHA-256 is still that of 5.
        var damaged = Keys.LicenseArea(BitConverter.GetBytes(5u));
        damaged[3] ^= 1;
        Assert.True(GuardantApply(Keys.Nvr, damaged), "damaged licence written");

        Key(Keys.Nvr).ShowLicenseInfoCommand.Execute(null);
        // A refused licence sets no flag to wait for, so the check comes after a fixed 300 ms
        // pause.
        Thread.Sleep(300);
        Ui.WaitUntil(() => true);
        Assert.False(_list.ShowDongleInfo);
        Assert.Null(Key(Keys.Nvr).LicenseData);
    }

    /// <summary>
    /// Writes a licence area through the library's own update path, as the vendor would.
    /// </summary>
    private static bool GuardantApply(uint id, byte[] licence) =>
        GuardantUpdate.Instance.TryPrepareAnswer(0, licence, new ProtectParams(), Keys.NvrQuestion(id), new ReadAccessCodes(), Keys.Vendor,
            out var answer, out _)
        && GuardantUpdate.Instance.TryApplyAnswer((uint)DongleNumber.Nvr, id, answer, "", "", out _);

    [AvaloniaFact]
    public void RequestForAKeyPulledOutAfterListingShowsTheError()
    {
        if (Keys.RefusedOnArm()) return;

        Ui.Find<DataGrid>(_window).SelectedItem = Key(Keys.Nvr);
        Ui.Run(_wizard.NextStageCommand);
        // The key leaves the keys file after the list was shown and before the request is made, so
        // the request meets a key the list still shows.
        var keys = JsonNode.Parse(File.ReadAllText(_keys))!.AsArray();
        keys.Remove(keys.Single(key => (uint)key!["Id"]! == Keys.Nvr));
        File.WriteAllText(_keys, keys.ToJsonString());
        Ui.Run(_wizard.NextStageCommand);
        var request = (NewUpdateStageViewModel)_wizard.CurrentStage;
        Ui.WaitUntil(() => !request.IsUpdating);
        Assert.Contains("Не удалось создать запрос для ключа с ID = 1003", Ui.Texts(_window));
        Assert.False(Ui.CanRun(_wizard.NextStageCommand));
    }

    [AvaloniaFact]
    public void RequestThenVendorsAnswerUpdatesTheKeyOnce()
    {
        if (Keys.RefusedOnArm()) return;

        Ui.Find<DataGrid>(_window).SelectedItem = Key(Keys.Nvr);
        Ui.Run(_wizard.NextStageCommand);
        Ui.Run(_wizard.NextStageCommand);
        var request = (NewUpdateStageViewModel)_wizard.CurrentStage;
        Ui.WaitUntil(() => !request.IsUpdating);
        var question = JsonSerializer.Deserialize<NumberQuestion>(request.ResultText)!;
        Assert.Equal(Keys.Nvr, question.DongleId);

        Assert.True(GuardantUpdate.Instance.TryPrepareAnswer(0, Keys.LicenseArea(BitConverter.GetBytes(64u)), new ProtectParams(),
            question, new ReadAccessCodes(), Keys.Vendor, out var answer, out var error), error);
        Ui.Run(_wizard.NextStageCommand);
        var answerPage = (ContinueUpdatingStageViewModel)_wizard.CurrentStage;
        // Text typed into the answer box reaches the page's `ErrorText` at once; text that isn't
        // Base64 blocks the next step.
        Ui.Find<TextBox>(_window).Text = "not Base64!";
        Assert.Equal("Ответ поврежден. Проверьте правильность введенных данных!", answerPage.ErrorText);
        Assert.False(Ui.CanRun(_wizard.NextStageCommand));
        Ui.Find<TextBox>(_window).Text = Convert.ToBase64String(answer);
        Ui.Run(_wizard.NextStageCommand);
        var finish = (FinishUpdatingStageViewModel)_wizard.CurrentStage;
        Ui.WaitUntil(() => !finish.IsUpdating);
        Assert.Equal("Ключ успешно обновлен.", finish.ResultText);
        Assert.Contains("Ключ успешно обновлен.", Ui.Texts(_window));

        Assert.False(Ui.CanRun(_wizard.PrevStageCommand));
        // A second finish page built on the same answer applies it again when it is created, as
        // the wait on `ErrorText` shows, and the key refuses it.
        var again = new FinishUpdatingStageViewModel(answerPage, Convert.ToBase64String(answer), finish.DongleInfo);
        Ui.WaitUntil(() => again.ErrorText != "");
        Assert.Equal("Файл обновления использован или не прошел проверку подлинности", again.ErrorText);

        // Reopening the panel shows the new count, 64, as the first feature's text.
        Key(Keys.Nvr).ShowLicenseInfoCommand.Execute(null);
        Ui.WaitUntil(() => Key(Keys.Nvr).LicenseData != null);
        Assert.Equal("64", ((ViewModels.Guardant.LicenseDataViewModels.LicenseDataViewModel)Key(Keys.Nvr).LicenseData!).AvailableFeatures[0].Count);
    }
}
