/*
 * Drives the video-server wizard through its real window, using text boxes, buttons and stage
 * commands. Each test instance gets its own temporary copy of the sample servers file from
 * Ui.Servers, opens the wizard from the main window, and deletes the copy in Dispose. Connect
 * types an address and password and waits for the connection outcome. Install connects, switches
 * the first stage to installing a licence, pastes the licence and waits on the finish stage, so
 * the tests can check the result text and the servers file.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using DominationLicenseUpdater.ViewModels.VideoServer;

namespace DominationLicenseUpdater.Tests;

/// <summary>
/// The video-server wizard in the main window, on the server stand-in's sample servers.
/// </summary>
public class VideoServerWizardTests : IDisposable
{
    /// <summary>
    /// This is the first list entry and is also typed as an address. The connect tests show that
    /// the quoted name after the port is accepted.
    /// </summary>
    private const string Store = "127.0.0.1:8600  'Склад'";

    /// <summary>
    /// Field initializers run before the constructor, so the servers copy is in place before the
    /// wizard is opened.
    /// </summary>
    private readonly string _servers = Ui.Servers();
    private readonly Window _window;
    private readonly MainVideoServerUpdateViewModel _wizard;
    private readonly FirstStageViewModel _first;

    public VideoServerWizardTests()
    {
        (_window, _wizard) = Ui.OpenWizard<MainVideoServerUpdateViewModel>(main => main.UpdateVideoServerCommand);
        _first = (FirstStageViewModel)_wizard.CurrentStage;
        // The list is filled only after the UI thread runs pending work, so the constructor waits
        // for all three sample entries.
        Ui.WaitUntil(() => _first.Servers.Count == 3);
    }

    public void Dispose() => File.Delete(_servers);

    /// <summary>
    /// Ui.Find returns the first visible text box, which the tests treat as the address box. The
    /// password box is the one masked with '*'.
    /// </summary>
    private void Connect(string server, string password)
    {
        Ui.Find<TextBox>(_window).Text = server;
        _window.GetVisualDescendantsOf<TextBox>().Single(box => box.PasswordChar == '*').Text = password;
        var connect = _window.GetVisualDescendantsOf<Button>().Single(b => b.Content as string == "Подключиться");
        // The command is run with the button's own parameter, as a click would.
        connect.Command!.Execute(connect.CommandParameter);
        // The wait ends only when no answer is pending and the attempt either succeeded or set an
        // error, so a failed connect cannot hang until the timeout.
        Ui.WaitUntil(() => !_first.IsAnswerAwaiting && (_first.IsConnectionSuccess || _first.ErrorMessage != ""));
    }


    [AvaloniaFact]
    public void ListsTheServersWithTheFirstSelected()
    {
        Assert.Equal([Store, "127.0.0.1:8601  'Проходная'", "127.0.0.1:8602  'Архив'"], _first.Servers);
        Assert.Equal(0, Ui.Find<ComboBox>(_window).SelectedIndex);
        Assert.Equal(Store, Ui.Find<TextBox>(_window).Text);
    }

    [AvaloniaTheory]
    [InlineData("", "Заполните данные сервера")]
    [InlineData("127.0.0.1", "Порт видеосервера не указан.")]
    [InlineData("serv@r:80", "Символ '@' в адресе недопустим")]
    [InlineData("127.0.0.1:70000", "Порт видеосервера должен быть от 1 до 65535")]
    public void TypedAddressIsChecked(string typed, string message)
    {
        // Validation happens as the text is set, with no waiting, and leaves ConnectionInfo null.
        Ui.Find<TextBox>(_window).Text = typed;
        Assert.Equal(message, _first.ErrorMessage);
        Assert.Null(_first.ConnectionInfo);
    }

    [AvaloniaFact]
    public void ConnectShowsTheServerThenTheRequestPageEncodesIt()
    {
        Connect(Store, "admin");
        Assert.Contains("Видеосервер склада (127.0.0.1:8600)", Ui.Texts(_window));
        Assert.Contains("DS-1001", Ui.Texts(_window));

        // The request page encodes a container that decodes to the server's INN, key, sticker and
        // version. It carries no licence yet.
        Ui.Run(_wizard.NextStageCommand);
        var request = LicenseContainer.Decode(((NewUpdateStageViewModel)_wizard.CurrentStage).LicenseInfoEncodedString);
        Assert.Equal(("7701234567", "5F3A-91C2", "DS-1001", new Version(3, 4, 1)),
            (request.ServerDescription.Inn, request.ServerDescription.RKey, request.ServerDescription.Sticker, request.ServerDescription.Version));
        Assert.Null(request.License);
        Assert.Contains(((NewUpdateStageViewModel)_wizard.CurrentStage).LicenseInfoEncodedString, Ui.Texts(_window));
    }

    [AvaloniaTheory]
    [InlineData(Store, "wrong", "Ошибка подключения к серверу: \"127.0.0.1:8600\": Неверный пароль")]
    [InlineData("127.0.0.1:8602", "admin", "Сервер: \"127.0.0.1:8602\" не поддерживает обновление лицензий.")]
    [InlineData("127.0.0.1:8601", "admin", "Сервер 127.0.0.1:8601 не поддерживает функцию удалённого добавления каналов")]
    [InlineData("127.0.0.1:8699", "admin", "Ошибка подключения к серверу: \"127.0.0.1:8699\": Connection refused")]
    public void ServerThatCannotBeUpdatedTurnsNextOff(string server, string password, string message)
    {
        // Connecting successfully first enables Next, so the test proves that the failing connect
        // turns it off again.
        Connect(Store, "admin");
        Assert.True(Ui.CanRun(_wizard.NextStageCommand));
        Connect(server, password);
        Assert.Equal(message, _first.ErrorMessage);
        Assert.False(Ui.CanRun(_wizard.NextStageCommand));
    }

    [AvaloniaFact]
    public void AddressChangedAfterOrWhileConnectingTurnsNextOff()
    {
        Connect(Store, "admin");
        Ui.Find<TextBox>(_window).Text = "abc";
        // This runs pending UI work once, since the condition is already true.
        Ui.WaitUntil(() => true);
        Assert.False(Ui.CanRun(_wizard.NextStageCommand));
        Assert.False(_first.IsConnectionSuccess);

        Ui.Find<TextBox>(_window).Text = Store;
        // The check is started directly and the address is changed before the answer arrives. The
        // late answer must not override the new text's error or re-enable Next.
        _first.GetLicenseInfoCommand.Execute(_first.ConnectionInfo).Subscribe();
        Ui.Find<TextBox>(_window).Text = "abc";
        Ui.WaitUntil(() => !_first.IsAnswerAwaiting);
        Assert.Equal("Порт видеосервера не указан.", _first.ErrorMessage);
        Assert.False(Ui.CanRun(_wizard.NextStageCommand));
    }

    /// <summary>
    /// The INN matches the sample server, and the key chooses whether the licence fits it.
    /// </summary>
    private static string LicenseFor(string rKey, string? license) =>
        new LicenseContainer { ServerDescription = new ServerDescription { Inn = "7701234567", RKey = rKey }, License = license }.Encode();

    private FinishUpdatingStageViewModel Install(string licence)
    {
        Connect(Store, "admin");
        // Clearing IsNewUpdate makes the next stage accept a licence instead of showing a request.
        _first.IsNewUpdate = false;
        Ui.Run(_wizard.NextStageCommand);
        Ui.Find<TextBox>(_window).Text = licence;
        Ui.Run(_wizard.NextStageCommand);
        var finish = (FinishUpdatingStageViewModel)_wizard.CurrentStage;
        Ui.WaitUntil(() => !finish.IsUpdating);
        return finish;
    }

    [AvaloniaFact]
    public void LicenceMadeForTheServerIsInstalled()
    {
        var finish = Install(LicenseFor("5F3A-91C2", "channels=32"));

        Assert.Equal("Лицензия успешно установлена на сервер.", finish.ResultText);
        // A successful install writes the licence into the servers file copy.
        Assert.Contains("\"License\": \"channels=32\"", File.ReadAllText(_servers));
        Assert.False(Ui.CanRun(_wizard.PrevStageCommand));
    }

    [AvaloniaFact]
    public void RequestWithNoLicenceInstallsNothing()
    {
        var servers = File.ReadAllText(_servers);
        // The file is compared before and after to show nothing was written.
        Assert.Equal("Ошибка подключения к серверу: \"127.0.0.1:8600\": No licence to install", Install(LicenseFor("5F3A-91C2", null)).ErrorText);
        Assert.Equal(servers, File.ReadAllText(_servers));
    }

    [AvaloniaFact]
    public void DamagedOrForeignLicenceIsRefused()
    {
        var json = Encoding.UTF8.GetString(Convert.FromBase64String(LicenseFor("5F3A-91C2", "channels=32")));
        // Only the licence value inside the decoded JSON is changed, which must be reported as
        // damage.
        var damaged = Convert.ToBase64String(Encoding.UTF8.GetBytes(json.Replace("channels=32", "channels=99")));
        Assert.Equal("Данные были повреждены", Install(damaged).ErrorText);

        // Two backward steps return from the finish stage to the first stage, so Install can
        // connect again.
        _wizard.PrevStageCommand.Execute().Subscribe();
        _wizard.PrevStageCommand.Execute().Subscribe();
        Assert.Equal("Лицензия не совместима с данным сервером", Install(LicenseFor("77B0-14D9", "channels=8")).ErrorText);
        // Neither refused licence reached the servers file.
        Assert.DoesNotContain("channels", File.ReadAllText(_servers));
    }
}
