/*
 * Drives the main window: it reads the saved account mode ("solo", "teams" or "one") and, if none
 * is stored, shows a login dialog first. The mode then sets up error reporting, the update period
 * and the first-run Outlook defaults. Bound commands run async methods that fetch the user and
 * rendered signatures through WebApi. They write signature files and registry values through
 * SignaturesUpdateService and RegistryManager, and fill Signatures with items that point at .htm
 * files in the Outlook signature folder. The update service's Updated and FilesUpdated handlers
 * move their work onto the UI dispatcher before they clear and refill Signatures. The constructor
 * creates User and Signatures before it starts that service, so the handlers always find both.
 */
using CefSharp.Wpf;
using Exceptionless;
using Exceptionless.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TalraTec.Helpers;
using TalraTec.Models;
using TalraTec.Services;
using TalraTec.ViewModels;
using TalraTec.Views;
using TalraTecApi;
using TalraTecApi.Model;

namespace TalraTec
{
    class MainViewModel : BaseVeiwModel
    {
        #region Constants


        /// <summary>
        /// Assigned to HtmlContent on every change of SelectedSignature, so the preview of the
        /// previous signature does not stay on screen.
        /// </summary>
        private const string EMPTY_HTML = @"<html />";

        #endregion

        #region  Commands

        public ICommand SearchCommand { get; set; }
        public ICommand RenderCommand { get; set; }
        public ICommand ImportSelectedCommand { get; set; }
        public ICommand ImportAllCommand { get; set; }
        public ICommand CloseWindowCommand { get; set; }
        public ICommand SetDefaultSignatureForAllUsersCommand { get; set; }
        public ICommand SetForSelectedUserCommand { get; set; }
        public ICommand OpenFAQLinkCommand { get; set; }
        public ICommand LogInCommand { get; set; }
        public ICommand AboutCommand { get; set; }
        public ICommand UpdateCommand { get; set; }

        public ICommand ReloginCommand { get; set; }

        public ICommand SettingsCommand { get; set; }


        #endregion

        #region Properties

        private UserInfo _user;
        public UserInfo User
        {
            get
            {
                return _user;
            }
            set
            {
                Set(ref _user, value, nameof(User));
            }
        }

        private string _htmlContent;
        public string HtmlContent
        {
            get
            {
                return _htmlContent;
            }
            set
            {
                Set(ref _htmlContent, value, nameof(HtmlContent));
            }
        }

        private Signature _selectedSignature;
        public Signature SelectedSignature
        {
            get
            {
                return _selectedSignature;
            }
            set
            {
                Set(ref _selectedSignature, value, nameof(SelectedSignature));
                HtmlContent = EMPTY_HTML;
            }

        }

        private ObservableCollection<SignatureItem> _signatures;
        public ObservableCollection<SignatureItem> Signatures
        {
            get
            {
                return _signatures;
            }
            set
            {
                Set(ref _signatures, value, nameof(Signatures));
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                Set(ref _errorMessage, value, nameof(ErrorMessage));
            }
        }

        private bool _isErrorIsVisible;
        public bool IsErrorIsVisible
        {
            get
            {
                return _isErrorIsVisible;
            }
            set
            {
                Set(ref _isErrorIsVisible, value, nameof(IsErrorIsVisible));
            }
        }


        private bool _searchResultIsVisible;
        public bool SearchResultIsVisible
        {
            get
            {
                return _searchResultIsVisible;
            }
            set
            {
                Set(ref _searchResultIsVisible, value, nameof(SearchResultIsVisible));
            }
        }

        private bool _renderIsVisible;
        public bool RenderIsVisible
        {
            get
            {
                return _renderIsVisible;
            }
            set
            {
                Set(ref _renderIsVisible, value, nameof(RenderIsVisible));
            }
        }

        private Dictionary<string, string> _users;
        public Dictionary<string, string> Users
        {
            get
            {
                return _users;
            }
            set
            {
                Set(ref _users, value, nameof(Users));
            }
        }

        /// <summary>
        /// Position in the enumeration order of Users, which SetForSelectedUser passes to
        /// ElementAt.
        /// </summary>
        public int SelectedEMailIndex { get; set; }

        public string OfficeVersion { get; set; }

        public string FAQHyperlink { get; set; }

        public string FAQHyperlinkText { get; set; }

        public bool OfficeVersionVisibility { get; set; }

        private bool _isMainContentVisibility;
        public bool IsMainContentVisibility
        {
            get
            {
                return _isMainContentVisibility;
            }
            set
            {
                Set(ref _isMainContentVisibility, value, nameof(IsMainContentVisibility));
            }
        }

        private bool _isDefaltSignatureEnable;
        public bool IsDefaltSignatureEnable
        {
            get
            {
                return _isDefaltSignatureEnable;
            }
            set
            {
                Set(ref _isDefaltSignatureEnable, value, nameof(IsDefaltSignatureEnable));
            }
        }
        private bool _isWinSturtup;
        public bool IsWinSturtup
        {
            get
            {
                return _isWinSturtup;
            }
            // Every assignment, including the one on first run, writes the startup flag to the
            // registry through RegistryManager.
            set
            {
                Set(ref _isWinSturtup, value, nameof(IsWinSturtup));
                if (this.IsWinSturtup == false)
                {
                    RegistryManager.SetStartupValue(false);
                }
                else
                {
                    RegistryManager.SetStartupValue(true);
                }

            }
        }

        public bool IsCanLogout { get; set; }

        public bool IsCanRelogin { get; set; }



        #endregion

        /// <summary>
        /// Starts true and is cleared only in solo mode, by the constructor.
        /// </summary>
        public bool IsCanUpdate { get; set; } = true;

        /// <summary>
        /// Starts true, so the preloader shows until MainWindow hides it when the first browser
        /// frame finishes loading.
        /// </summary>
        private bool _isPreloaderVisible = true;
        public bool IsPreloaderVisible
        {
            get
            {
                return _isPreloaderVisible;
            }
            set
            {
                Set(ref _isPreloaderVisible, value, nameof(IsPreloaderVisible));
            }
        }

        /// <summary>
        /// The steps run in order: commands, first-run setup, mode resolution (with login if
        /// needed), mode-specific setup, the update service, first-run defaults, then the Office
        /// version text.
        /// </summary>
        public MainViewModel()
        {
            SearchCommand = new Command(async () => await SearchAsync());
            RenderCommand = new Command(async () => await RenderAsync());
            ImportSelectedCommand = new Command(async () => await ImportSelectedSignature());
            ImportAllCommand = new Command(async () => await ImportAllSignatures());
            SetDefaultSignatureForAllUsersCommand = new Command(async () => await SetDefaultSignatureForAllUsers());
            SetForSelectedUserCommand = new Command(async () => await SetForSelectedUser());

            LogInCommand = new Command(async () => await LogInAsync());
            UpdateCommand = new Command(async () => await UpdateTeamsSignature());
            ReloginCommand = new Command(async () => await Relogin());
            SettingsCommand = new Command(async () => await OpenSettings());
            OpenFAQLinkCommand = new Command(OpenFAQLink);
            AboutCommand = new Command(ChangeAboutVisibility);

            // On first run the key is disabled at once, startup is enabled through the setter, and
            // the server URL comes from the "ServerLink" app setting.
            bool isFirstRun = SettingsManager.IsFirstRun();
            if (isFirstRun)
            {
                SettingsManager.DisableFirstRunKey();
                IsWinSturtup = true;
                SettingsManager.URL = ConfigurationManager.AppSettings["ServerLink"];
            }
            // Reads the registry back into the field, bypassing the setter so that nothing is
            // written again.
            _isWinSturtup = RegistryManager.IsStartup();

            User = new UserInfo();
            SearchResultIsVisible = false;
            IsMainContentVisibility = false;
            SettingsManager.InitSettingsParameters();

            // An empty type means no mode is saved. The login dialog decides the mode through
            // SettingsManager.AppType, and settings are reloaded after it.
            string type = SettingsManager.SettingsParameters[SettingsManager.Attributes.Type];
            if (string.IsNullOrEmpty(type))
            {
                var loginView = new TeamsTokenLoginView();
                var dataContext = new LoginViewModel();
                loginView.DataContext = dataContext;

                if (loginView.ShowDialog() == true)
                {

                    type = SettingsManager.AppType;

                    if (type.Equals("solo"))
                    {
                        User.UserId = SettingsManager.UserId;
                    }
                    else if (type.Equals("teams"))
                    {
                        User.UserDetail = new UserDetail() { Email = SettingsManager.UserEmail, Signature_Token = SettingsManager.SignatureToken };
                    }
                    else if (type.Equals("one"))
                    {
                        User.UserDetail = new UserDetail() { Email = SettingsManager.UserEmail, Signature_Token = SettingsManager.SignatureToken };
                    }

                    SettingsManager.InitSettingsParameters();

                }
                else
                {
                    // Cancelling login closes the main window and returns before Signatures and
                    // _updateService are created, so both stay null for this instance.
                    Application.Current.MainWindow.Close();
                    return;

                }
            }

            // Any other type, solo included, gets the solo period.
            if (type.Equals("teams") || type.Equals("one"))
            {
                // "teams" and "one" poll every 5 minutes, "solo" every 2 hours.
                SignaturesUpdateService.UPDATE_PERIOD = SignaturesUpdateService.UPDATE_PERIOD_FOR_TEAMS;
            }
            else
            {
                SignaturesUpdateService.UPDATE_PERIOD = SignaturesUpdateService.UPDATE_PERIOD_FOR_SOLO;
            }

            // Logout is offered only in solo mode, and relogin only in the other modes.
            IsCanLogout = type.Equals("solo");

            IsCanRelogin = !this.IsCanLogout;

            Signatures = new ObservableCollection<SignatureItem>();

            if (type.Equals("solo"))
            {
                // The update check is started, and the constructor goes on without waiting for it.
                new Action(async () =>
                {
                    await UpdateCheckService.CheckUpdate();
                })();
                IsCanUpdate = false;
                User.UserId = SettingsManager.UserId;
                ExceptionlessClient.Default.Configuration.DefaultData.Add("UID", User.UserId);
                ExceptionlessClient.Default.Configuration.SetDefaultMinLogLevel(LogLevel.Warn);
                // Not awaited. isFirstRun is passed through, so a first solo run also makes the
                // first signature the default for all Office accounts.
                SearchAsync(isFirstRun);
            }
            else if (type.Equals("teams"))
            {
                User.UserDetail = new UserDetail() { Email = SettingsManager.UserEmail, Signature_Token = SettingsManager.SignatureToken };
                ExceptionlessClient.Default.Configuration.DefaultData.Add("EMail", User.UserDetail.Email);
                ExceptionlessClient.Default.Configuration.SetDefaultMinLogLevel(LogLevel.Error);
            }
            else if (type.Equals("one"))
            {
                User.UserDetail = new UserDetail() { Email = SettingsManager.UserEmail, Signature_Token = SettingsManager.SignatureToken };
                ExceptionlessClient.Default.Configuration.DefaultData.Add("EMail", User.UserDetail.Email);
                ExceptionlessClient.Default.Configuration.SetDefaultMinLogLevel(LogLevel.Error);
            }


            // Updated is handled by UpdateSignatures and FilesUpdated by UpdateUI. Both expect
            // Signatures to be set, which is why this comes after it.
            _updateService = new SignaturesUpdateService();
            _updateService.Updated += UpdateSignatures;
            _updateService.FilesUpdated += UpdateUI;
            _updateService.RunService();



            // On a first run in teams or one mode, the signature name from settings becomes the
            // default for every Office account. That method catches its own errors.
            if ((type.Equals("teams") && isFirstRun) || (type.Equals("one") && isFirstRun))
            {
                try
                {
                    new Action(async () => { await SetDefaultTeamsSignatureForAllUsers(); })();
                }
                catch (Exception e)
                {
                }
            }
            SelectedEMailIndex = 1;
            // Not awaited; fills the account choice once at start.
            InitUsers();

            OfficeVersionVisibility = true;
            FAQHyperlink = "https://help.signatures.example/knowledge-base/office-store-version";
            FAQHyperlinkText = "more on FAQ!";
            // A version of "0" disables the default-signature option. In the other case the
            // detector is queried a second time for the text.
            if (OfficeVersionDetector.getVersion().Equals("0"))
            {
                OfficeVersion = "Outlook not detected or \nYou use Microsoft Store version, ";
                IsDefaltSignatureEnable = false;
            }
            else
            {
                OfficeVersion = "Office version : " + OfficeVersionDetector.getVersion() + ", ";
                IsDefaltSignatureEnable = true;
            }

        }

        /// <summary>
        /// Runs at Background priority on the dispatcher and blocks the caller until the delegate
        /// returns. Showing the preloader makes MainWindow dispose the browsers it kept. teams and
        /// one add back their single file item; any other mode re-renders every signature from the
        /// server through RenderAsync, which is started but not awaited.
        /// </summary>
        private void UpdateUI()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (ThreadStart)delegate ()
            {
                Signatures.Clear();
                IsPreloaderVisible = true;
                if (SettingsManager.SettingsParameters[SettingsManager.Attributes.Type].Equals("teams"))
                {
                    SearchTeamsAsync();
                }
                else if (SettingsManager.SettingsParameters[SettingsManager.Attributes.Type].Equals("one"))
                {
                    SearchTeamsAsync();
                }
                else
                    RenderAsync();
            });


        }

        /// <summary>
        /// The dialog's own view model stores the new credentials. Nothing is awaited here, so the
        /// rebuild through UpdateTeamsSignature runs on after this method returns.
        /// </summary>
        private async Task Relogin()
        {
            var loginView = new TeamsTokenLoginView();
            var dataContext = new LoginViewModel();
            loginView.DataContext = dataContext;


            if (loginView.ShowDialog() == true)
            {
                // "teams" and "one" refresh the user detail here; the preview is then rebuilt
                // through UpdateTeamsSignature.
                if (SettingsManager.AppType.Equals("teams") || SettingsManager.AppType.Equals("one"))
                {
                    User.UserDetail = new UserDetail() { Email = SettingsManager.UserEmail, Signature_Token = SettingsManager.SignatureToken };
                }
                OnPropertyChanged("Signatures");
                UpdateTeamsSignature();

            }




        }


        #region Methods
        /// <summary>
        /// The name field is prefilled from settings. On OK, the old signature is removed before
        /// the new name is stored, and then the files are rebuilt. Assumes User.UserDetail was set,
        /// as the constructor does for teams and one.
        /// </summary>
        private async Task OpenSettings()
        {
            var settingView = new SettingsView();
            settingView.signaturename.Text = SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName];
            if (settingView.ShowDialog() == true)
            {
                await _updateService.RemoveTeamsSignature();
                SettingsManager.SignatureName = settingView.signaturename.Text;
                User.UserDetail.Name = settingView.signaturename.Text;
                OnPropertyChanged("User");
                await UpdateTeamsSignature();

            }
        }

        /// <summary>
        /// Shows the preloader and waits until the service has written the signature files. Only
        /// then does it reset the list, so the browser loads the new file; MainWindow hides the
        /// preloader when that load ends.
        /// </summary>
        private async Task UpdateTeamsSignature()
        {
            IsPreloaderVisible = true;
            await _updateService.UpdateSignatures();
            Signatures.Clear();
            await SearchTeamsAsync();
        }

        /// <summary>
        /// Runs synchronously and adds one item. Spaces are replaced only in the file name: a
        /// signature named "Team Sig" gives "&lt;signature folder&gt;\Team_Sig.htm" with the title
        /// "Team Sig".
        /// </summary>
        private async Task SearchTeamsAsync()
        {
            Signatures.Add(new SignatureItem() { Html = SignatureFolderPath + "\\" + SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_") + ".htm", Title = SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName] });
        }

        /// <summary>
        /// Solo login: the dialog stores the user id, which is copied into User and then used by
        /// SearchAsync to fetch the user again.
        /// </summary>
        private async Task LogInAsync()
        {
            var loginView = new TeamsTokenLoginView();
            var dataContext = new LoginViewModel();
            loginView.DataContext = dataContext;

            if (loginView.ShowDialog() == true)
            {
                User.UserId = SettingsManager.UserId;
                OnPropertyChanged("User");
                await SearchAsync();
            }
        }
        private async Task InitUsers()
        {
            Users = await RegistryManager.GetOfficeUsers();
        }

        /// <summary>
        /// A null user returns quietly and leaves the screen as it was, while Result false shows
        /// the server's error and hides the main content. Old signature files are deleted before
        /// User is replaced. First throws on an empty Signatures dictionary, and like any other
        /// exception that ends in the catch below as a connection message.
        /// </summary>
        private async Task SearchAsync(bool isFirstRun = false)
        {
            try
            {
                var user = await WebApi.SearchUser(User.UserId);


                if (user == null) return;

                RenderIsVisible = false;

                if (!Convert.ToBoolean(user.Result))
                {
                    IsErrorIsVisible = true;
                    ErrorMessage = user.Error;
                    IsMainContentVisibility = false;
                    return;
                }

                SearchResultIsVisible = true;

                await ClearOldSignatures();
                User = user;
                SelectedSignature = User.Signatures.Values.First();
                OnPropertyChanged("User");

                // Not awaited, so the registry defaults are written in the background while this
                // method goes on.
                if (isFirstRun)
                    SetDefaultSignatureForAllUsers();

                // The user id is saved only after a successful lookup.
                SettingsManager.UserId = User.UserId;

                IsErrorIsVisible = false;
                IsMainContentVisibility = true;

            }
            catch (Exception e)
            {
                ErrorMessage = "Problem with server connection!";
                IsErrorIsVisible = true;
            }
        }

        /// <summary>
        /// Reloads the Office accounts first, so accounts added since start are included. When
        /// Users or SelectedSignature is null nothing is set, and errors only go to the console.
        /// </summary>
        async Task SetDefaultSignatureForAllUsers()
        {
            try
            {
                await InitUsers();
                if (Users != null && SelectedSignature != null)

                    await RegistryManager.SetDefaultSignatures(Users.Keys.ToList(), SelectedSignature.Title);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Underscores replace spaces, matching the file name built in SearchTeamsAsync. A null
        /// Users ends in the catch.
        /// </summary>
        async Task SetDefaultTeamsSignatureForAllUsers()
        {
            try
            {
                await InitUsers();


                await RegistryManager.SetDefaultSignatures(Users.Keys.ToList(),
                    SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private async Task SetForSelectedUser()
        {
            try
            {
                // Index 1 by default, meaning the second account; with fewer accounts, or none
                // loaded yet, nothing is set.
                await RegistryManager.SetSignatureForUser(Users.ElementAt(SelectedEMailIndex).Key, SelectedSignature.Title);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private async Task ClearOldSignatures()
        {
            await _updateService.DeleteOldSignatures();
        }

        /// <summary>
        /// Expanded again on each read of SignatureFolderPath: with USERPROFILE set to C:\Users\a
        /// it becomes C:\Users\a\AppData\Roaming\Microsoft\Signatures.
        /// </summary>
        private const string SIGNATURE_FOLDER_PATH = @"%userprofile%\AppData\Roaming\Microsoft\Signatures";
        private SignaturesUpdateService _updateService;

        private string SignatureFolderPath
        {
            get
            {
                return Environment.ExpandEnvironmentVariables(SIGNATURE_FOLDER_PATH);
            }
        }

        /// <summary>
        /// Like UpdateUI, but it does not show the preloader. It also starts the service's
        /// UpdateSignatures again without awaiting, so the list is rebuilt before those files are
        /// written.
        /// </summary>
        public void UpdateSignatures()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (ThreadStart)delegate ()
            {
                Signatures.Clear();
                _updateService.UpdateSignatures();

                if (SettingsManager.SettingsParameters[SettingsManager.Attributes.Type].Equals("teams"))
                {
                    SearchTeamsAsync();
                }
                else if (SettingsManager.SettingsParameters[SettingsManager.Attributes.Type].Equals("one"))
                {
                    SearchTeamsAsync();
                }
                else
                    RenderAsync();
            });

        }

        /// <summary>
        /// Sends one render request per signature, each awaited in turn. The list is cleared first,
        /// so a failure partway leaves only the items added so far and shows the connection error.
        /// Titles are used as file names unchanged.
        /// </summary>
        private async Task RenderAsync()
        {
            try
            {
                Signatures.Clear();
                foreach (var signature in User.Signatures.Values)
                {
                    var renderItem = await WebApi.RenderRequest(signature.Id);
                    Signatures.Add(new SignatureItem() { Html = SignatureFolderPath + "\\" + renderItem.Title + ".htm", Title = renderItem.Title });
                }

                // Signatures raises its own change events, so this only makes bindings read the
                // property again.
                OnPropertyChanged("Signatures");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                ErrorMessage = "Problem with server connection!";
                IsErrorIsVisible = true;
            }
        }
        #endregion

        AboutView _aboutView = null;

        /// <summary>
        /// Only one About window is kept; a second call brings it to the front. Closing it clears
        /// the field so that the next call creates a new window. It opens 19 below and 130 left of
        /// the cursor.
        /// </summary>
        void ChangeAboutVisibility()
        {
            if (_aboutView != null)
            {
                _aboutView.Activate();
                return;
            }
            _aboutView = new AboutView();
            _aboutView.Closed += (sender, e) => _aboutView = null;
            _aboutView.DataContext = OfficeVersion;
            Point point = GetMousePosition();
            _aboutView.Top = point.Y + 19;
            _aboutView.Left = point.X - 130;
            _aboutView.Show();
        }

        /// <summary>
        /// The Windows Forms cursor position, in screen pixels, is used as is for the window's Top
        /// and Left.
        /// </summary>
        Point GetMousePosition()
        {
            System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;
            return new Point(point.X, point.Y);
        }

        async Task ImportSelectedSignature()
        {
            await _updateService.UpdateSignature(SelectedSignature);
        }

        async Task ImportAllSignatures()
        {
            await _updateService.UpdateSignatures();
        }

        void OpenFAQLink()
        {
            Process.Start(FAQHyperlink);
        }
    }
}
