/*
 * First wizard stage: it finds video servers on the network and lets the user pick or type a
 * host:port address and a password. It then checks that the server can take a license update. A
 * background discovery task, started in the constructor, feeds a sorted, de-duplicated server list
 * on the UI thread and selects the first entry. Choosing an address parses it into a new
 * ConnectionInfo and resets any earlier success. GetLicenseInfoCommand then connects within an
 * 8-second limit, checks the server's version and RKey, and on success encodes a LicenseContainer
 * and enables Next. Next builds either a new-update or a continue-updating stage from that state,
 * and Dispose cancels all background work.
 */
using DominationLicenseUpdater.Infrastructure;
using NetVideo;
using NetVideo.Discovery;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    public class FirstStageViewModel : StageViewModel
    {
        /// <summary>
        /// Cancelled in Dispose and linked into discovery and every connection attempt, so neither
        /// outlives the stage.
        /// </summary>
        private readonly CancellationTokenSource _lifetime;
        private readonly NetVideoServerDiscovery _discovery;
        private readonly Dispatcher _dispatcher;
        private bool _isAnswerAwaiting = false;
        /// <summary>
        /// Entries are "host:port", optionally followed by two spaces and the quoted title. The
        /// list is changed only on the UI thread through AddDiscoveredServer and is exposed
        /// read-only as Servers.
        /// </summary>
        private readonly ObservableCollection<string> _servers;
        private string _password;
        private ConnectionInfo _connectionInfo;
        private string _selectedServer;
        /// <summary>
        /// -1 means no list entry is chosen.
        /// </summary>
        private int _selectedServerInServers = -1;

        private bool _isPopupOpened;
        private string _errorMessage;
        private string _accessMessage;
        private bool _isConnectionSuccess;
        private ServerDescription _serverDescription;
        private ServerDescriptionViewModel _serverDescriptionViewModel;
        private string _licenseInfoEncodedString;

        /// <summary>
        /// Picks which stage Next builds: true for a new update, false to continue an existing one.
        /// </summary>
        private bool _isNewUpdate = true;
        /// <summary>
        /// An auto-property, so every assignment is followed by an explicit RaisePropertyChanged;
        /// MainVideoServerUpdateViewModel watches CanNext through WhenAnyValue.
        /// </summary>
        public override bool CanNext { get; set; } = false;

        /// <summary>
        /// Per-attempt connect limit, combined with _lifetime so either the timeout or Dispose
        /// cancels the connect.
        /// </summary>
        private static readonly TimeSpan GetLicenseTimeout = TimeSpan.FromSeconds(8);
        /// <summary>
        /// Compares list entries by host and port only; see DiscoveredServerComparer.
        /// </summary>
        private static readonly DiscoveredServerComparer ServersListItemsComparer = new DiscoveredServerComparer();

        public ReadOnlyObservableCollection<string> Servers { get; }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                this.RaiseAndSetIfChanged(ref _errorMessage, value);
            }
        }
        public string AccessMessage
        {
            get => _accessMessage;
            set => this.RaiseAndSetIfChanged(ref _accessMessage, value);
        }

        public bool IsPopupOpened
        {
            get => _isPopupOpened;
            set => this.RaiseAndSetIfChanged(ref _isPopupOpened, value);
        }
        
        public string Password
        {
            get => _password;
            set
            {
                this.RaiseAndSetIfChanged(ref _password, value);

                // Copies the password into the current ConnectionInfo, so the object already
                // handed to the command sees the latest password; IsConnectionDataValid depends on
                // it and is re-raised.
                if (ConnectionInfo != null)
                    ConnectionInfo.Password = value;

                this.RaisePropertyChanged(nameof(IsConnectionDataValid));
            }
        }

        public bool IsAnswerAwaiting
        {
            get => _isAnswerAwaiting;
            set => this.RaiseAndSetIfChanged(ref _isAnswerAwaiting, value);
        }

        public bool IsConnectionSuccess
        {
            get => _isConnectionSuccess;
            set => this.RaiseAndSetIfChanged(ref _isConnectionSuccess, value);
        }

        /// <summary>
        /// True only with a parsed address and a non-empty password.
        /// </summary>
        public bool IsConnectionDataValid =>
            !string.IsNullOrEmpty(Password) && ConnectionInfo != null;
        
        public bool IsServerDataValid =>
            ConnectionInfo != null;
        
        public ConnectionInfo ConnectionInfo
        {
            get => _connectionInfo;
            private set
            {
                this.RaiseAndSetIfChanged(ref _connectionInfo, value);
                // Both validity flags read ConnectionInfo, so they are re-raised on every change.
                this.RaisePropertyChanged(nameof(IsConnectionDataValid));
                this.RaisePropertyChanged(nameof(IsServerDataValid));
            }
        }

        public int SelectedServerInServers
        {
            get => _selectedServerInServers;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedServerInServers, value);
                // A negative index, such as the initial -1, leaves SelectedServer unchanged; an
                // index past the end throws from the collection.
                if (_selectedServerInServers >= 0)
                    SelectedServer = Servers[_selectedServerInServers];
            }
        }

        public string SelectedServer
        {
            get => _selectedServer;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedServer, value);
                // A new ConnectionInfo is created on every change, which ShowLicenseInfo relies on
                // to spot a stale result by reference. Example: "localhost:8080  'Cam'" gives host
                // localhost and port 8080, carrying the current Password.
                ConnectionInfo = TryParseConnectionPoint(SelectedServer, out var host, out var port, out var error)
                    ? new ConnectionInfo {Host = host, Port = port, Password = Password}
                    : null;
                // On a good parse error is null, which clears any earlier message.
                ShowMessage(error);
                // The connection shown and Next belong to the address it was made with.
                IsConnectionSuccess = false;
                AccessMessage = "";
                CanNext = false;
                this.RaisePropertyChanged(nameof(CanNext));
            }
        }

        /// <summary>
        /// Runs ShowLicenseInfo with the ConnectionInfo passed by the caller; it has no can-execute
        /// condition, so a null argument is handled inside the method.
        /// </summary>
        public ReactiveCommand<ConnectionInfo, System.Reactive.Unit> GetLicenseInfoCommand { get; }

        public bool IsNewUpdate
        {
            get => _isNewUpdate;
            set => this.RaiseAndSetIfChanged(ref _isNewUpdate, value);
        }

        public override bool CanPrev { get; set; } = true;

        public FirstStageViewModel(IStage prevStage) : base(prevStage)
        {
            _discovery = new NetVideoServerDiscovery();
            _lifetime = new CancellationTokenSource();
            _dispatcher = Dispatcher.UIThread;
            _servers = new ObservableCollection<string>();
            Servers = new ReadOnlyObservableCollection<string>(_servers);
            // Discovery starts right away and runs until Dispose cancels _lifetime.
            StartServersDiscovery(_discovery, _lifetime.Token);

            GetLicenseInfoCommand = ReactiveCommand.Create<ConnectionInfo>(ShowLicenseInfo);
        }

        /// <summary>
        /// async void: the command completes at the first await, and failures of
        /// GetLicenseInfoAsync are caught below and turned into a message.
        /// </summary>
        private async void ShowLicenseInfo(ConnectionInfo connectionInfo)
        {
            // Clears all earlier results first and disables Next, so a failing attempt never
            // leaves an older success visible.
            IsConnectionSuccess = false;
            ErrorMessage = "";
            AccessMessage = "";
            CanNext = false;
            this.RaisePropertyChanged(nameof(CanNext));

            // No parsable address; the parse error set by SelectedServer has already been cleared
            // above.
            if (connectionInfo == null)
                return;
            
            // True only while the call is pending; the finally resets it on success, on failure
            // and on the return from catch.
            IsAnswerAwaiting = true;
            ServerDescriptionViewModel serverDescriptionViewModel;
            try
            {
                serverDescriptionViewModel = await GetLicenseInfoAsync(connectionInfo);
            }
            catch (Exception ex)
            {
                // The exception type picks the message, which is logged and shown; Next stays
                // disabled.
                var errorMessage = ConnectionErrorMessage(ex, connectionInfo);
                Log(errorMessage);
                ShowMessage(errorMessage);
                return;
            }
            finally
            {
                IsAnswerAwaiting = false;
            }

            // The address changed while connecting: the result belongs to the old one.
            if (connectionInfo != ConnectionInfo)
                return;

            // Rejected when NetVideoServerFeatures reports no license-update support for the
            // server's version, or when the server gives no RKey.
            if (!NetVideoServerFeatures.IsLicenseUpdateSupported(new DominationVersion(serverDescriptionViewModel.Version))
                || string.IsNullOrEmpty(serverDescriptionViewModel.RKey))
            {
                var serverVersionErrorMessage =
                    $"Сервер: \"{connectionInfo.Host}:{connectionInfo.Port}\" не поддерживает обновление лицензий.";
                Log(serverVersionErrorMessage);
                ShowMessage(serverVersionErrorMessage);

                return;
            }

            // An RKey of "0" also fails here, since IsHaspPro treats it as absent.
            if (!IsHaspPro(serverDescriptionViewModel.RKey))
            {
                var remoteChannelsErrorMessage = $"Сервер {connectionInfo.Host}:{connectionInfo.Port} не поддерживает функцию удалённого добавления каналов";
                Log(remoteChannelsErrorMessage);
                ShowMessage(remoteChannelsErrorMessage);
                return;
            }

            // Kept for Next together with the encoded container, which holds only the description;
            // its License stays null.
            _serverDescription = serverDescriptionViewModel.ServerDescription;

            _licenseInfoEncodedString = new LicenseContainer {ServerDescription = _serverDescription}
                .Encode();

            // Reached only after every check passed and only for the address that is still
            // selected.
            CanNext = true;
            this.RaisePropertyChanged(nameof(CanNext));
            AccessMessage =
                "Подключение успешно установлено," + Environment.NewLine + "чтобы продолжить нажмите \"Далее\"";
            ServerDescriptionViewModel = serverDescriptionViewModel;
            IsConnectionSuccess = true;
        }

        /// <summary>
        /// The text for a failed call to the server: a wrong password, no answer in time, no free
        /// connection, or any other error with its message.
        /// </summary>
        internal static string ConnectionErrorMessage(Exception exception, ConnectionInfo connectionInfo) => exception switch
        {
            UnauthorizedAccessException => $"Ошибка подключения к серверу: \"{connectionInfo.Host}:{connectionInfo.Port}\": Неверный пароль",
            TaskCanceledException => $"Ошибка обновления лицензии на сервере {connectionInfo.Host}:{connectionInfo.Port}: сервер не отвечает",
            ConnectionLimitException => $"Ошибка подключения к серверу: \"{connectionInfo.Host}:{connectionInfo.Port}\": Превышено количество подключений",
            _ => $"Ошибка подключения к серверу: \"{connectionInfo.Host}:{connectionInfo.Port}\": {exception.Message}"
        };

        /// <summary>
        /// Set only by a successful check; Next reads its Name, so Next must not run before one.
        /// </summary>
        public ServerDescriptionViewModel ServerDescriptionViewModel
        {
            get => _serverDescriptionViewModel;
            set => this.RaiseAndSetIfChanged(ref _serverDescriptionViewModel, value);
        }

        /// <summary>
        /// All messages share ErrorMessage; passing null or "" hides it.
        /// </summary>
        private void ShowMessage(string message) => ErrorMessage = message;

        /// <summary>
        /// Example: null or "" gives false, "0" gives false, and any other value such as "12" gives
        /// true.
        /// </summary>
        private static bool IsHaspPro(string rkey)
        {
            if(string.IsNullOrEmpty(rkey))
                return false;

            return rkey != "0";
        }
        
        private string _logText;

        /// <summary>
        /// Grows with each Log call and is never trimmed.
        /// </summary>
        public string LogText
        {
            get => _logText;
            set => this.RaiseAndSetIfChanged(ref _logText, value);
        }

        private void Log(string text)
        {
            // Queues the append on the UI thread without waiting, so Log can be called from any
            // thread and the text may appear after the caller has moved on.
            _dispatcher.InvokeAsync(() =>
            {
                LogText += text + Environment.NewLine;
            });
        }
        
        private async Task<ServerDescriptionViewModel> GetLicenseInfoAsync(ConnectionInfo connectionInfo)
        {
            // Logs in as the fixed user "root" with the entered password.
            var connection = new UpdateConnection(connectionInfo.Host, connectionInfo.Port, new NetworkCredential("root", connectionInfo.Password));
            using var operationCancellation = new CancellationTokenSource(GetLicenseTimeout);
            // Linked so that either the 8-second timeout or Dispose cancels the connect.
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(operationCancellation.Token, _lifetime.Token);
            await connection.ConnectAsync(cancellation.Token);
            // Closed right after connecting; the server data is then read from the connection's
            // properties.
            connection.Close();
            var serverDescription = new ServerDescription
            {
                Inn = connection.Inn,
                Version = connection.Version,
                Sticker = connection.Sticker,
                RKey = connection.RKey,
                HPro = connection.HPro,
                VideoInputs = connection.VideoInputs,
                Name = connection.Name
            };
            // The address string becomes IpAddress and the connection's name the title, so an
            // unnamed server gets the default name.
            return new ServerDescriptionViewModel(serverDescription, $"{connectionInfo.Host}:{connectionInfo.Port}", connection.Name);
        }

        public override IStage Next()
        {
            // Continuing needs only the connection. A new update also needs the description, the
            // encoded container and the display name from the last successful check.
            if (!IsNewUpdate)
            {
                return new ContinueUpdatingStageViewModel(this, _connectionInfo);
            }

            return new NewUpdateStageViewModel(this, _serverDescription, _licenseInfoEncodedString, _connectionInfo, ServerDescriptionViewModel.Name);
        }

        /// <summary>
        /// Fills host and port only when every check passes, and always sets error, which is null
        /// on success. The host must match ValidationHelper.IpValidationRegex or be localhost in
        /// any letter case. Other hosts fail, reporting the first character that is not a letter,
        /// digit, '.' or '-'. Examples: "localhost:80ab" is a format error, while "localhost:70000"
        /// and "localhost:0" fail the 1 to 65535 range.
        /// </summary>
        private static bool TryParseConnectionPoint(string value, out string host, out ushort port, out string error)
        {
            host = string.Empty;
            port = 0;
            if (string.IsNullOrEmpty(value))
            {
                error = "Заполните данные сервера";
                return false;
            }
            // Splits at the first ':' only, so everything after it, including a discovered title,
            // stays in parts[1].
            var parts = value.Split(new[] { ':' }, 2);
            if (parts.Length < 1)
            {
                error = "Неверный формат. Укажите адрес в формате 'хост:порт'";
                return false;
            }
            if (parts.Length < 2)
            {
                error = "Порт видеосервера не указан.";
                return false;
            }
            if (!ValidationHelper.IpValidationRegex.IsMatch(parts[0]) 
                && !parts[0].Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                var invalidChar = parts[0].FirstOrDefault(c => !char.IsLetterOrDigit(c) && c != '.' && c != '-');
                if (invalidChar != default)
                {
                    error = $"Символ '{invalidChar}' в адресе недопустим";
                    return false;
                }

                error = "Неверный формат. Укажите адрес в формате 'хост:порт'";
                return false;
            }
            host = parts[0];

            if (string.IsNullOrEmpty(host))
            {
                error = "Неверный формат. Укажите адрес в формате 'хост:порт'";
                return false;
            }
            // Example: "8080  'Cam'" yields "8080". Letters are kept so that "80ab" is rejected
            // below instead of being read as 80.
            var digits = new string(parts[1].TakeWhile(char.IsLetterOrDigit).ToArray());
            if (string.IsNullOrEmpty(digits))
            {
                error = "Порт видеосервера не указан.";
                return false;
            }
            if (!digits.All(char.IsDigit))
            {
                error = "Неверный формат. Укажите адрес в формате 'хост:порт'";
                return false;
            }
            if (!ushort.TryParse(digits, out port) || port == 0)
            {
                error = "Порт видеосервера должен быть от 1 до 65535";
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Linear scan that inserts before the first element not less than item, so an equal
        /// element goes ahead of existing equals; a null comparer falls back to
        /// Comparer&lt;T&gt;.Default.
        /// </summary>
        public static void AddSorted<T>(IList<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            var i = 0;
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                i++;

            list.Insert(i, item);
        }

        public void Dispose()
        {
            // Cancels first so discovery and any pending connect stop before the discovery object
            // and the token source are disposed.
            _lifetime.Cancel();
            _discovery.Dispose();
            _lifetime.Dispose();
        }

        public void StartServersDiscovery(NetVideoServerDiscovery discovery, CancellationToken cancellationToken)
        {
            var dispatcher = Dispatcher.UIThread;
            // Runs on a thread-pool task that is not awaited; StartNew's task finishes as soon as
            // the async delegate reaches its first await.
            Task.Factory.StartNew(() => DiscoverServersAsync(discovery, dispatcher, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Every server reported by discovery is passed to AddDiscoveredServer. All exceptions,
        /// including cancellation from Dispose, are swallowed so the background task ends quietly.
        /// </summary>
        private async Task DiscoverServersAsync(NetVideoServerDiscovery discovery, Dispatcher dispatcher, CancellationToken cancellationToken)
        {
            try
            {
                var settings = new ServerDiscoverySettings
                    {OnServerDiscovered = server => { AddDiscoveredServer(server, dispatcher); }};

                await discovery.DiscoverAsync(settings, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {   
                // игнорируется
            }

        }

        private void AddDiscoveredServer(DiscoveredServer server, Dispatcher dispatcher)
        {
            var connectPoint = $"{server.Host}:{server.Port}";
            if (!string.IsNullOrEmpty(server.Title))
                connectPoint += "  '" + server.Title + "'";

            dispatcher.InvokeAsync(() =>
            {
                if (_servers.All(item => ServersListItemsComparer.Compare(item, connectPoint) != 0))
                {
                    AddSorted(_servers, connectPoint, ServersListItemsComparer);
                    // The first server found is selected; a later one keeps the user's choice.
                    if (SelectedServer == null)
                        SelectedServerInServers = 0;
                }
            });
        }

        public class DiscoveredServerComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                TryParseConnectionPoint(x, out var xHost, out var xPort, out _);
                TryParseConnectionPoint(y, out var yHost, out var yPort, out _);

                int netComparison;
                if (IPAddress.TryParse(xHost, out var xIp) && IPAddress.TryParse(yHost, out var yIp))
                {
                    netComparison = xIp.AddressFamily.CompareTo(yIp.AddressFamily);
                    if (netComparison != 0)
                        return netComparison;

                    var xBytes = xIp.GetAddressBytes();
                    var yBytes = yIp.GetAddressBytes();
                    netComparison = xBytes.Length.CompareTo(yBytes.Length);
                    if (netComparison != 0)
                        return netComparison;
                    for (var i = 0; i < xBytes.Length; i++)
                    {
                        netComparison = xBytes[i].CompareTo(yBytes[i]);
                        if (netComparison != 0)
                            return netComparison;
                    }
                }
                else
                    netComparison = StringComparer.OrdinalIgnoreCase.Compare(xHost, yHost);

                if (netComparison != 0)
                    return netComparison;

                return xPort.CompareTo(yPort);
            }
        }
    }
}
