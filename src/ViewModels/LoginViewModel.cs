/*
 * Backs the login windows; the token window hands its instance on to the e-mail login window it
 * opens, so either window can end the flow. Each login path clears the old error and sets
 * IsLoginVisible false while the server call runs, then true afterward, which through that setter
 * also toggles IsCanLogIn. On success it writes the user details and the app kind ("solo", "teams"
 * or "one") into SettingsManager and sets the window's DialogResult to true, closing a window
 * shown with ShowDialog. Failures surface through ErrorMessage and IsErrorVisible, a message box,
 * or the console.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using TalraTec.Helpers;
using TalraTec.Views;
using System.Collections.ObjectModel;
using TalraTecApi.Model;
using System.Diagnostics;

namespace TalraTec.ViewModels
{
    class LoginViewModel : BaseVeiwModel
    {
        bool _isPopUpOpen;
        string _popupMessage;

        public ICommand WhatsThisPopUpCommand { get; set; }
        public ICommand LoginCommand { get; set; }
        public ICommand PasteTokenCommand { get; set; }
        public ICommand TokenLoginCommand { get; set; }
        public ICommand SetEMailCommand { get; set; }
        public ICommand AddEMailCommand { get; set; }
        public ICommand GetAnotherCodeCommand { get; set; }

        private static string CheckYourEmailMessage = "Please check your inbox for a new invite email with a new Login code (it will be available for 24 hours only)";
        private static string ConnectionProblemMessage = "Problem with server connection!";
        private static string RequestSentMessage = "Your request to receive a new login code has been successfully sent to your administrator.";

        /// <summary>
        /// Built once per instance from the ServerLink app setting; GetAnotherCode opens it when
        /// the server turns down a reinvite.
        /// </summary>
        private string ForgotPassLink = System.Configuration.ConfigurationManager.AppSettings["ServerLink"] + "/editor#mec-outlook";
        private static string WhatsThisMessage = "The Login code is your unique key for installing your signature. You can find it on the invite email you received from your admin. The code will be available for up to 24 hours. If you can't find your Login code, please click \"Get another code\" and try to get a new one.";


        private string _tEMail;
        public bool IsPopUpOpen { get => _isPopUpOpen; set => Set(ref _isPopUpOpen, value); }
        public string PopupMessage { get => _popupMessage; set => Set(ref _popupMessage, value); }

        /// <summary>
        /// Read by GetAnotherCode; the constructor starts it as an empty string, so until it is set
        /// the request prompts for an address instead of calling the server.
        /// </summary>
        public string TEMail { get => _tEMail; set => _tEMail = value; }

        bool _isCanLogIn = true;
        public bool IsCanLogIn { get => _isCanLogIn; set => Set(ref _isCanLogIn, value); }
        bool _isErrorVisible;
        public bool IsErrorVisible { get => _isErrorVisible; set => Set(ref _isErrorVisible, value); }
        bool _isLoginVisible = true;
        /// <summary>
        /// Hiding the login controls also disables login, and showing them enables it again, so one
        /// assignment covers both around a server call.
        /// </summary>
        public bool IsLoginVisible { get => _isLoginVisible; set { Set(ref _isLoginVisible, value); IsCanLogIn = value; } }
        string _token = "";
        /// <summary>
        /// Starts empty rather than null so the Contains checks in TokenLoginAsync can run before
        /// anything is typed; an empty code ends in "Wrong code".
        /// </summary>
        public string Token { get => _token; set => Set(ref _token , value ); }
        ObservableCollection<string> _eMails = new ObservableCollection<string>();
        /// <summary>
        /// AddEMail appends to this collection in place, so bound lists see the new entry without
        /// the collection being replaced.
        /// </summary>
        public ObservableCollection<string> EMails { get => _eMails; set => Set(ref _eMails, value); }

        string _eMail;
        public string EMail { get => _eMail; set => Set(ref _eMail, value); }

        string _password;
        string _errorMessage;
        public string ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }
        /// <summary>
        /// Markers searched for anywhere in the code by TokenLoginAsync, in the order solo, teams,
        /// one; the first that matches picks the server call.
        /// </summary>
        private static string SOLO_KEY = "solo_";
        private static string TEAMS_KEY = "teams_";
        private static string ONE_TEAMS_KEY = "one_";

        public LoginViewModel()
        {
            // Commands that take a Window pass it on so the login methods can set its
            // DialogResult.
            WhatsThisPopUpCommand = new Command<Window>(async (win) => await WhatsThisPopUp());
            LoginCommand = new Command<Window>(async (win) => await LoginAsync(win));
            // Pasting replaces Token with the clipboard text and submits at once; a clipboard with
            // no text gives an empty code.
            PasteTokenCommand = new Command<Window>(async (win) => {
                Token = Clipboard.GetText();
                await TokenLoginAsync(win);
            });
            TokenLoginCommand = new Command<Window>(async (win) => await TokenLoginAsync(win));
            SetEMailCommand = new Command<Window>(async (win) => await SetEMail(win));
            AddEMailCommand = new Command(async () => await AddEMail());
            GetAnotherCodeCommand = new Command(async () => await GetAnotherCode());
            _tEMail = "";
        }

        /// <summary>
        /// Asks the server to send a new code to TEMail with the login controls disabled meanwhile.
        /// A true result confirms by message box, a false one opens ForgotPassLink, and a null
        /// reply shows nothing. Every path, including an exception written to the console, ends
        /// with the controls enabled again by the final assignment.
        /// </summary>
        public async Task GetAnotherCode() {
            IsLoginVisible = false;
            try {
                if (!string.IsNullOrEmpty(TEMail)) {
                    UserReinvite reinvite = await TalraTecApi.WebApi.TeamsReinvite(TEMail);
                    if (reinvite != null)
                    {
                        if (reinvite.Result)
                        {
                            System.Windows.MessageBox.Show("Code was sent. Please check your email.");
                        }
                        else
                        {
                            Process.Start(ForgotPassLink);
                        }
                        IsLoginVisible = true;
                    }
                } else {
                    System.Windows.MessageBox.Show("Please input EMail.");
                    IsLoginVisible = true;
                }
            } catch (Exception exp) {
                Console.WriteLine(exp.Message);
                IsLoginVisible = true;
            }
            IsLoginVisible = true;
        }

        public async Task WhatsThisPopUp()
        {
            PopupMessage = WhatsThisMessage;
            IsPopUpOpen = true;
        }

        /// <summary>
        /// Only works when the window passed in is a LoginView, because the password is read from
        /// its PassBox; any other window throws and ends in the error below.
        /// </summary>
        public async Task LoginAsync(Window win)
        {
            // Cleared first so an error from an earlier attempt does not stay on screen while this
            // one runs.
            ErrorMessage = string.Empty;
            IsLoginVisible = false;
            try
            {
                LoginView loginWindow = (LoginView)win;
                // The password is read straight from the PasswordBox and kept in _password for the
                // call.
                _password = loginWindow.PassBox.Password;
                UserInfo userInfo = await TalraTecApi.WebApi.UserAuthorize(EMail, _password);

                if (userInfo != null)
                {
                    // Result comes as text, so bool.Parse throws for anything other than "true" or
                    // "false", and the catch below shows an error.
                    if (bool.Parse(userInfo.Result))
                    {
                        // Both solo paths record UserId, while the teams and one branches record
                        // address and signature token instead.
                        SettingsManager.UserId = userInfo.UserDetail.Uid;
                        SettingsManager.AppType = "solo";
                        win.DialogResult = true;
                    }
                    else
                        ErrorMessage = userInfo.Error;
                }
            }
            catch (Exception)
            {
                // This method sets only ErrorMessage; IsErrorVisible is left as it was.
                ErrorMessage = ConnectionProblemMessage;
            }

            IsLoginVisible = true;
        }

        /// <summary>
        /// Chooses the login call from the marker in Token: "solo_" and "teams_" are cut out before
        /// sending, while a "one_" code goes to the server whole. Removal takes the first
        /// occurrence wherever it sits, so "xsolo_abc" is sent as "xabc".
        /// </summary>
        public async Task TokenLoginAsync(Window win)
        {
            ErrorMessage = string.Empty;
            // Hidden at the start so a message from the previous try disappears while the call
            // runs.
            IsErrorVisible = false;
            IsLoginVisible = false;

            
            // The prefix is taken out of a copy, so after a failed attempt the field still shows
            // the code as typed and a second try takes the same branch. For example
            // "solo_abc123" is sent as "abc123".
            try
            {
                if (Token.Contains(SOLO_KEY))
                {
                    string token = Token.Remove(Token.IndexOf(SOLO_KEY), SOLO_KEY.Length);

                    UserInfo userInfo = await TalraTecApi.WebApi.UserTokenAuthorize(token);

                    if (userInfo != null)
                    {
                        if (bool.Parse(userInfo.Result))
                        {
                            SettingsManager.UserId = userInfo.UserDetail.Uid;
                            SettingsManager.AppType = "solo";
                            win.DialogResult = true;
                        }
                        else
                        {
                            // The solo reply carries its text in ErrorMessage, whereas the e-mail
                            // login reads Error.
                            ErrorMessage = userInfo.ErrorMessage;
                            IsErrorVisible = true;
                        }
                    }
                }
                //handle team tokens
                else if (Token.Contains(TEAMS_KEY))
                {
                    string token = Token.Remove(Token.IndexOf(TEAMS_KEY), TEAMS_KEY.Length);

                    TeamsUserInfo teamsUserInfo = await TalraTecApi.WebApi.TeamsUserAuthorize(token);

                    if (teamsUserInfo != null)
                    {
                        if (bool.Parse(teamsUserInfo.Result))
                        {
                            // Teams logins store the address and signature token instead of a user
                            // id.
                            SettingsManager.UserEmail = teamsUserInfo.Email;
                            SettingsManager.SignatureToken = teamsUserInfo.Signature_Token;
                            SettingsManager.AppType = "teams";
                            win.DialogResult = true;
                        }
                        else
                        {
                            // The teams reply's Result text itself becomes the message.
                            ErrorMessage = teamsUserInfo.Result;
                            IsErrorVisible = true;
                        }
                    }
                }
                //handle one
                else if (Token.Contains(ONE_TEAMS_KEY))
                {
                    // Sent unchanged, marker included.
                    TeamsUserInfo teamsUserInfo = await TalraTecApi.WebApi.TeamsOneUserAuthorize(Token);

                    if (teamsUserInfo != null)
                    {
                        if (bool.Parse(teamsUserInfo.Result))
                        {
                            SettingsManager.UserEmail = teamsUserInfo.Email;
                            SettingsManager.SignatureToken = teamsUserInfo.Signature_Token;
                            // Same fields as teams; only the app kind differs.
                            SettingsManager.AppType = "one";
                            win.DialogResult = true;
                        }
                        else
                        {
                            ErrorMessage = teamsUserInfo.Result;
                            IsErrorVisible = true;
                        }
                    }
                }
                else
                {
                    // Reached when the code holds none of the three markers, including an empty
                    // code.
                    ErrorMessage = "Wrong code";
                    IsErrorVisible = true;
                }
            }
            catch (Exception)
            {
                // A failed call or a Result that is neither "true" nor "false".
                ErrorMessage = ConnectionProblemMessage;
                IsErrorVisible = true;
            }

            // Reached on every path, including a null reply, which leaves no error shown.
            IsLoginVisible = true;
        }

        /// <summary>
        /// Takes whatever address is in EMail, which may still be null if none was chosen, and ends
        /// the dialog as a success.
        /// </summary>
        public async Task SetEMail(Window win)
        {
            SettingsManager.UserEmail = EMail;
            win.DialogResult = true;
        }

        public async Task AddEMail()
        {
            // Opens a modal input dialog; only a true result adds its text, so cancelling or
            // closing leaves the list unchanged. The text is added as typed, with no check for
            // blanks or entries already in the list.
            var inputEmailView = new InputEMailView();
            if (inputEmailView.ShowDialog() == true)
            {
              EMails.Add(inputEmailView.email.Text);
            }
        }
    }
}
