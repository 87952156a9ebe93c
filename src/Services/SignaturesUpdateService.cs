/*
 * Keeps HTML signature files in the Signatures folder under the roaming application data folder in
 * step with the web API. Updates start from two places: RunService runs a loop that updates and
 * then waits UPDATE_PERIOD, and the constructor opens a listener on localhost port 37821 whose
 * thread runs the same update for each request to /update. The cached settings type picks the
 * source. "teams" and "one" fetch one signature by token and write it under the cached signature
 * name, while any other type looks up the user by id and writes one file per signature title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using TalraTec.Helpers;
using TalraTecApi;
using TalraTecApi.Model;

namespace TalraTec.Services
{
    internal class SignaturesUpdateService
    {
        #region Public Fields

        /// <summary>
        /// Read on every pass of the loop, so a new value applies once the current wait ends; the
        /// solo default is 7,200,000 ms and the teams value is 300,000 ms.
        /// </summary>
        public static int UPDATE_PERIOD = UPDATE_PERIOD_FOR_SOLO;
        public const int UPDATE_PERIOD_FOR_TEAMS = 5 * 60 * 1000;
        public const int UPDATE_PERIOD_FOR_SOLO = 2 * 60 * 60 * 1000; // 2 hours

        #endregion

        #region Private Fields

        private const string SIGNATURE_FOLDER_PATH = @"%appdata%\Microsoft\Signatures";
        private UserInfo _user;
        /// <summary>
        /// Set once and not cleared in this class, so the loop in StartAsync stops only when
        /// cancellation makes Task.Delay throw.
        /// </summary>
        private bool _isActive;
        private Task _updateTask;
        private CancellationTokenSource _updateCancellationToken;
        private static int PORT = 37821;

        private static HttpListener _httpListener = new HttpListener();
        private Thread _responseThread;

        #endregion


        #region Constructors

        /// <summary>
        /// Constructing the service opens the listener at once, whether or not RunService is
        /// called.
        /// </summary>
        public SignaturesUpdateService()
        {
            _user = new UserInfo();
            _isActive = true;

            if (_responseThread != null && _responseThread.IsAlive)
            {
                _responseThread.Abort();
            }
            _httpListener = new HttpListener();
            StartListener();
        }

        #endregion


        #region Async Methods

        /// <summary>
        /// Any failure to add the prefix or start the listener, for example when the port is taken,
        /// is swallowed. In that case no response thread exists, and StopService allows for that.
        /// </summary>
        private async void StartListener()
        {
            try
            {
                _httpListener.Prefixes.Add(LOCAL_URL);
                _httpListener.Start();
                // The thread runs an async lambda, so the thread itself exits at the first await
                // that does not finish synchronously and the loop continues on thread-pool
                // threads. Marking it as a background thread keeps it from holding the process
                // open.
                _responseThread = new Thread(async () => await ResponseThread());
                _responseThread.IsBackground = true;
                _responseThread.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Filled by InitUsers just before its keys are used in
        /// SetDefaultTeamsSignatureForAllUsers.
        /// </summary>
        Dictionary<string, string> Users;

        private async Task InitUsers()
        {
            Users = await RegistryManager.GetOfficeUsers();
        }

        public event Action Updated;
        public event Action FilesUpdated;

        /// <summary>
        /// GetContext blocks until a request arrives. A request to /update is answered only after
        /// the update finishes, so the caller gets its response once the files are written; any
        /// other path gets an empty response. The five-second sleep after each request means queued
        /// requests are served one at a time, at least five seconds apart.
        /// </summary>
        private async Task ResponseThread()
        {
            bool isAlive = true;
            while (isAlive)
            {
                HttpListenerContext context;
                try
                {
                    context = _httpListener.GetContext();
                }
                catch (Exception)
                {
                    // StopService stopped the listener: the loop ends, on whichever thread it runs.
                    break;
                }
                GetParams(context.Request.Url.Query);
                if (context.Request.Url.AbsolutePath.Equals("/update"))
                {
                    await UpdateSignaturesAsync();
                    Updated?.Invoke();
                }
                context.Response.Close();
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Splits a raw query into key/value pairs without URL-decoding. "?a=1&amp;b" gives a="1"
        /// and b="", and "a=b=c" keeps only "b" as the value. A null query or a repeated key such
        /// as "?a=1&amp;a=2" throws inside the try, so the method returns null; an empty query
        /// yields one entry with an empty key.
        /// </summary>
        private static Dictionary<string, string> GetParams(string query)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            try
            {
                string[] pairs = query?.Trim('?')?.Split('&');
                if (pairs.Length != 0)
                {
                    foreach (string pair in pairs)
                    {
                        string[] keyAndValue = pair.Split('=');
                        parameters.Add(keyAndValue[0], keyAndValue.Length > 1 ? keyAndValue[1] : "");
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return parameters;
        }

        #endregion

        #region Private Properties

        private string SignatureFolderPath => Environment.ExpandEnvironmentVariables(SIGNATURE_FOLDER_PATH);

        private static string LOCAL_URL => string.Format("http://localhost:{0}/", PORT);

        #endregion


        #region Public Methods

        /// <summary>
        /// Creates a fresh token source on each call. The token given to Task.Run matters only if
        /// it is already cancelled, so stopping the loop depends on the same token in the delay
        /// inside StartAsync. StopService needs this method to have run first, because it cancels
        /// this token source.
        /// </summary>
        public void RunService()
        {
            _updateCancellationToken = new CancellationTokenSource();
            _updateTask = Task.Run(async () => { await StartAsync(); }, _updateCancellationToken.Token);
        }

        /// <summary>
        /// Cancelling ends the wait in StartAsync and with it the periodic loop; the request side
        /// is shut down next.
        /// </summary>
        public void StopService()
        {
            _updateCancellationToken.Cancel();
            // Null when the listener could not be started.
            _responseThread?.Abort();
            _httpListener.Stop();
        }

        /// <summary>
        /// Updates at once and then waits; cancelling during the wait ends the task with a
        /// TaskCanceledException.
        /// </summary>
        public async Task StartAsync()
        {
            while (_isActive)
            {
                await UpdateSignaturesAsync();
                await Task.Delay(UPDATE_PERIOD, _updateCancellationToken.Token);
            }
        }

        /// <summary>
        /// Deletes the file named after the cached signature name, so "Teams Signature" becomes
        /// Teams_Signature.htm. File.Delete does not throw for a missing file, and any other error
        /// is swallowed.
        /// </summary>
        public async Task RemoveTeamsSignature()
        {
            try
            {
                File.Delete(SignatureFolderPath + @"\" + SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_") + ".htm");
            }
            catch
            { }

        }

        #endregion


        #region Sync Methods

        /// <summary>
        /// Every exception, including a missing type key in the cache, is written to the console
        /// and swallowed, so a failed run simply waits for the next period or request.
        /// </summary>
        private async Task UpdateSignaturesAsync()
        {
            try
            {
                if (SettingsManager.SettingsParameters[SettingsManager.Attributes.Type].Equals("teams"))
                {
                    if (!Directory.Exists(SignatureFolderPath))
                    {
                        Directory.CreateDirectory(SignatureFolderPath);
                    }
                    TeamsSignature signature = await WebApi.GetTeamsSignature(SettingsManager.SignatureToken);

                    // A null reply leaves the files untouched and skips FilesUpdated.
                    if (signature == null) return;

                    if (signature.IsEnable.Equals("true"))
                    {
                        File.WriteAllText(SignatureFolderPath + @"\" + SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_") + ".htm", signature.Signature, Encoding.UTF8);

                        // Only the teams branch can rewrite the default signature for each profile
                        // returned by RegistryManager.
                        if (signature.IsNeedToRewriteDefaults)
                            await SetDefaultTeamsSignatureForAllUsers();
                    }
                    else
                    {
                        // A disabled user loses both the signature file and the settings file.
                        // After the message box is closed, a new instance starts and this one is
                        // killed. The new instance's SettingsManager finds no file and recreates
                        // it with defaults, firstrun "true" included.
                        File.Delete(SignatureFolderPath + @"\" + SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_") + ".htm");
                        File.Delete(SettingsManager.SettingsFilePath);
                        MessageBox.Show("Current user was disabled. Please contact your administrator.", "Warning");

                        System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                }
                else if (SettingsManager.SettingsParameters[SettingsManager.Attributes.Type].Equals("one"))
                {
                    if (!Directory.Exists(SignatureFolderPath))
                    {
                        Directory.CreateDirectory(SignatureFolderPath);
                    }
                    TeamsSignature signature = await WebApi.GetTeamsOneSignature(SettingsManager.SignatureToken);

                    if (signature == null) return;

                    if (signature.IsEnable.Equals("true"))
                    {
                        File.WriteAllText(SignatureFolderPath + @"\" + SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_") + ".htm", signature.Signature, Encoding.UTF8);
                    }
                    else
                    {
                        File.Delete(SignatureFolderPath + @"\" + SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_") + ".htm");
                        File.Delete(SettingsManager.SettingsFilePath);
                        MessageBox.Show("Current user was disabled. Please contact your administrator.", "Warning");

                        System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                }
                else
                {
                    // Any other type, including "solo" or an empty string, goes through the user
                    // lookup by the id read from disk. _user is replaced only when Result converts
                    // to true, so a failed lookup keeps the previous signature list.
                    UserInfo user = await WebApi.SearchUser(SettingsManager.UserId);

                    if (user == null)
                        return;
                    else if (Convert.ToBoolean(user.Result))
                        this._user = user;
                    else
                        return;

                    if (!Directory.Exists(SignatureFolderPath))
                    {
                        Directory.CreateDirectory(SignatureFolderPath);
                    }

                    // Signatures are rendered one after another; the first failure stops the rest,
                    // and FilesUpdated is not raised.
                    foreach (Signature item in _user.Signatures.Values)
                    {
                        await UpdateSignatureAsync(item);
                    }
                }

                // Raised only when a branch completes without an early return or an exception.
                FilesUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private async Task UpdateSignatureAsync(Signature signature)
        {
            SignatureRenderItem signatureRenderItem = await WebApi.RenderRequest(signature.Id);
            File.WriteAllText(GetSignatureFilePath(signature.Title), signatureRenderItem.Html, Encoding.UTF8);
        }

        /// <summary>
        /// Resolves the title to a full path and rejects it unless it lies inside the folder. With
        /// a folder of C:\U\Signatures, the title "Work" gives C:\U\Signatures\Work.htm, while
        /// "..\Work" resolves to C:\U\Work.htm and throws. The trailing separator on the folder
        /// stops a sibling such as C:\U\SignaturesOld from passing the prefix test.
        /// </summary>
        private string GetSignatureFilePath(string title)
        {
            string folder = Path.GetFullPath(SignatureFolderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(SignatureFolderPath + @"\" + title + ".htm");
            if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Signature title does not resolve to a file inside the signature folder.");
            return path;
        }

        public async Task UpdateSignatures()
        {
            await UpdateSignaturesAsync();
        }

        /// <summary>
        /// Unlike UpdateSignatures, this lets errors from the render call or the file write reach
        /// the caller.
        /// </summary>
        public async Task UpdateSignature(Signature signature)
        {
            if (!Directory.Exists(SignatureFolderPath))
            {
                Directory.CreateDirectory(SignatureFolderPath);
            }
            await UpdateSignatureAsync(signature);
        }

        /// <summary>
        /// Removes the files for the signature list from the last successful lookup; the first
        /// failed delete ends the loop and is only logged. The method has no await, so it completes
        /// synchronously.
        /// </summary>
        public async Task DeleteOldSignatures()
        {
            try
            {
                if (Directory.Exists(SignatureFolderPath))
                {
                    foreach (Signature item in _user.Signatures.Values)
                    {
                        File.Delete(GetSignatureFilePath(item.Title));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the profile list on each call and passes its keys with the underscored signature
        /// name. Errors are logged and swallowed, so the teams update carries on.
        /// </summary>
        private async Task SetDefaultTeamsSignatureForAllUsers()
        {
            try
            {
                await InitUsers();

                await RegistryManager.SetDefaultSignatures(Users.Keys.ToList(), SettingsManager.SettingsParameters[SettingsManager.Attributes.SignatureName].Replace(" ", "_"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        #endregion
    }
}
