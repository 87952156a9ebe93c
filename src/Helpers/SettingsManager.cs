/*
 * Keeps the application's settings in an XML file under the roaming application data folder, as
 * attributes on app, user and server elements below one root. The static constructor creates the
 * file with defaults when it is missing, then copies the app and user attributes into the
 * SettingsParameters cache. Each property reloads the file, finds a child by element name and
 * reads or writes one attribute, and each setter saves the whole document back. Only the
 * signature-name setter also updates the cache; after the other setters the cache holds old values
 * until InitSettingsParameters runs again.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TalraTec.Helpers
{
    public static class SettingsManager
    {
        /// <summary>
        /// Expanded once, when the type is initialised; the settings file lives directly inside
        /// this folder.
        /// </summary>
        private static string FolderPath = System.Environment.ExpandEnvironmentVariables(@"%appdata%\TalraTec");

        /// <summary>
        /// Built by plain concatenation from FolderPath. The signature update service deletes the
        /// file at this path when the server reports the user disabled, so the next start recreates
        /// it with defaults.
        /// </summary>
        public static string SettingsFilePath = FolderPath + @"\settings.xml";


        /// <summary>
        /// Cache of the app and user attributes, keyed by the Attributes names; for example "type"
        /// maps to a value such as "teams" or "solo". InitSettingsParameters fills it and only
        /// ChangeSignatureName writes to it otherwise. The server URL is not cached, so read it
        /// through the URL property.
        /// </summary>
        public static Dictionary<string, string> SettingsParameters { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Runs before the first use of any member, so callers always find an existing file and a
        /// filled cache. If the file is not readable XML, or lacks an attribute that
        /// InitSettingsParameters reads without a null check, the exception surfaces as a
        /// TypeInitializationException and the class stays unusable for the rest of the app domain.
        /// </summary>
        static SettingsManager()
        {
            // An existing file is kept as is, even if its values are empty; only a missing file
            // gets defaults.
            if (!File.Exists(SettingsFilePath))
            {
                InitSettingsFile();
            }

            InitSettingsParameters();
        }

        /// <summary>
        /// Overwrites any existing settings file and writes all seven attributes, taking their
        /// values from the arguments except the URL, which comes from TalraTecApi.WebApi.URL. It
        /// does not touch SettingsParameters, so call InitSettingsParameters afterwards if the
        /// cache must show the new values. Called with no arguments, as the static constructor
        /// does, it writes firstrun "true", an empty type, uid, email and token, and the signature
        /// name "Teams Signature".
        /// </summary>
        public static void InitSettingsFile(string uid = "", string type = "", string signatureToken = "", string email = "", string firstRun = "true", string signatureName = "Teams Signature")
        {
            Directory.CreateDirectory(FolderPath);
            // XmlWriter.Create creates or truncates the file and writes just the empty root
            // element; disposing the writer closes the file so that the Load below can open it.
            using (XmlWriter writer = XmlWriter.Create(SettingsFilePath))
            {
                writer.WriteStartElement(Nodes.Root);
                writer.WriteEndElement();
                writer.Flush();
            }

            XmlDocument document = new XmlDocument();
            document.Load(SettingsFilePath);

            XmlElement root = document.DocumentElement;

            XmlElement appNode = document.CreateElement(Nodes.App);

            XmlAttribute firstRunAttribute = document.CreateAttribute(Attributes.FirstRun);
            XmlText firstRunText = document.CreateTextNode(firstRun);


            XmlAttribute typeAttribute = document.CreateAttribute(Attributes.Type);
            // A non-empty uid overrides the type argument: InitSettingsFile(uid: "42", type:
            // "teams") stores type "solo".
            if (!string.IsNullOrEmpty(uid))
                type = "solo";
            XmlText appTypeText = document.CreateTextNode(type);

            XmlElement userNode = document.CreateElement(Nodes.User);

            XmlAttribute uidAttribute = document.CreateAttribute(Attributes.Uid);
            XmlText uidText = document.CreateTextNode(uid);

            XmlAttribute emailAttribute = document.CreateAttribute(Attributes.Email);
            XmlText emailText = document.CreateTextNode(email);

            XmlAttribute signatureNameAttribute = document.CreateAttribute(Attributes.SignatureName);
            XmlText signatureNameText = document.CreateTextNode(signatureName);

            XmlAttribute signatureTokenAttribute = document.CreateAttribute(Attributes.SignatureToken);
            XmlText signatureTokenText = document.CreateTextNode(signatureToken);

            XmlElement serverNode = document.CreateElement(Nodes.Server);

            XmlAttribute urlAttribute = document.CreateAttribute(Attributes.URL);
            // The URL is fixed when the file is created; later changes go through the URL
            // property.
            XmlText urlText = document.CreateTextNode(TalraTecApi.WebApi.URL);

            // attach App NODE

            firstRunAttribute.AppendChild(firstRunText);
            appNode.Attributes.Append(firstRunAttribute);

            typeAttribute.AppendChild(appTypeText);
            appNode.Attributes.Append(typeAttribute);

            // Children are appended as app, user, server; the readers below search by element
            // name, so they do not depend on this order.
            root.AppendChild(appNode);

            // attach User NODE

            uidAttribute.AppendChild(uidText);
            userNode.Attributes.Append(uidAttribute);

            emailAttribute.AppendChild(emailText);
            userNode.Attributes.Append(emailAttribute);

            signatureNameAttribute.AppendChild(signatureNameText);
            userNode.Attributes.Append(signatureNameAttribute);

            signatureTokenAttribute.AppendChild(signatureTokenText);
            userNode.Attributes.Append(signatureTokenAttribute);

            root.AppendChild(userNode);

            // attach Server NODE
            
            urlAttribute.AppendChild(urlText);
            serverNode.Attributes.Append(urlAttribute);

            root.AppendChild(serverNode);

            document.Save(SettingsFilePath);
        }

        /// <summary>
        /// Rebuilds the cache from disk. Clear comes first because Dictionary.Add throws on an
        /// existing key. The app element supplies firstrun and type, the user element supplies uid,
        /// email, signaturename and signaturetoken, and the server element is skipped. A missing
        /// attribute other than signaturename makes GetNamedItem return null, so the .Value access
        /// throws. A second app or user element makes Add throw on the duplicate key, which leaves
        /// the cache partly filled.
        /// </summary>
        public static void InitSettingsParameters()
        {
            SettingsParameters.Clear();
            XmlDocument document = new XmlDocument();
            document.Load(SettingsFilePath);

            //check if this child is app or user node
            foreach (XmlNode childNode in document.DocumentElement)
            {
                // Element names are compared case-sensitively, so an element named "App" is
                // ignored.
                if (childNode.Name.Equals(Nodes.App))
                {
                    var attribute = childNode.Attributes.GetNamedItem(Attributes.FirstRun);
                    SettingsParameters.Add(Attributes.FirstRun, attribute.Value);

                    attribute = childNode.Attributes.GetNamedItem(Attributes.Type);
                    SettingsParameters.Add(Attributes.Type, attribute.Value);
                }

                if (childNode.Name.Equals(Nodes.User))
                {
                    var attribute = childNode.Attributes.GetNamedItem(Attributes.Uid);
                    SettingsParameters.Add(Attributes.Uid, attribute.Value);

                    attribute = childNode.Attributes.GetNamedItem(Attributes.Email);
                    SettingsParameters.Add(Attributes.Email, attribute.Value);

                    attribute = childNode.Attributes.GetNamedItem(Attributes.SignatureName);
                    // A user element without this attribute gets it here, with the same default
                    // that InitSettingsFile uses. The file is saved at once, so the SignatureName
                    // getter and setter, which do not check for null, find the attribute later.
                    if (attribute != null)
                        SettingsParameters.Add(Attributes.SignatureName, attribute.Value);
                    else
                    {
                        XmlAttribute signatureNameAttribute = document.CreateAttribute(Attributes.SignatureName);
                        XmlText signatureNameText = document.CreateTextNode("Teams Signature");

                        signatureNameAttribute.AppendChild(signatureNameText);
                        childNode.Attributes.Append(signatureNameAttribute);
                        document.Save(SettingsFilePath);
                        SettingsParameters.Add(Attributes.SignatureName, "Teams Signature");
                    }

                    attribute = childNode.Attributes.GetNamedItem(Attributes.SignatureToken);
                    SettingsParameters.Add(Attributes.SignatureToken, attribute.Value);
                }
            }
        }

        /// <summary>
        /// Reads the first app element from disk, not from the cache. Only the exact string "true"
        /// counts, so "True" or a missing app element gives false, while an app element without
        /// firstrun throws.
        /// </summary>
        public static bool IsFirstRun()
        {
            XmlDocument document = new XmlDocument();
            document.Load(SettingsFilePath);

            //check if this child is app node
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.App))
                {
                    var firstRun = childNode.Attributes.GetNamedItem(Attributes.FirstRun);
                    return firstRun.Value.Equals("true");
                }
            }
            return false;
        }

        /// <summary>
        /// Sets firstrun to "false" on every app element and saves even when none was found. The
        /// cached firstrun value is left as it was until InitSettingsParameters runs again.
        /// </summary>
        public static void DisableFirstRunKey()
        {
            XmlDocument document = new XmlDocument();
            document.Load(SettingsFilePath);

            //find app node and change first run
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.App))
                {
                    var firstRun = childNode.Attributes.GetNamedItem(Attributes.FirstRun);
                    firstRun.Value = "false";
                }
            }
            document.Save(SettingsFilePath);
        }


        /// <summary>
        /// Each get and set reloads the file, so a value written by InitSettingsFile or another
        /// instance is seen at once; the cache is neither read nor updated.
        /// </summary>
        public static string UserId
        {
            get { return GetUserId(); }
            set { ChangeUserId(value); }
        }

        /// <summary>
        /// Returns the uid of the first user element, or an empty string when there is none; a user
        /// element without uid throws.
        /// </summary>
        private static string GetUserId()
        {
            var userId = string.Empty;
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and check userid
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var id = childNode.Attributes.GetNamedItem(Attributes.Uid);
                    userId = id.Value;

                    break;
                }
            }
            return userId;
        }

        /// <summary>
        /// Writes the new id to every user element, since unlike the getter there is no break, and
        /// then saves. The type attribute is left as it is, because only InitSettingsFile derives
        /// "solo" from a uid.
        /// </summary>
        private static void ChangeUserId(string newId)
        {
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and change user id
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var id = childNode.Attributes.GetNamedItem(Attributes.Uid);
                    id.Value = newId;
                }
            }
            document.Save(SettingsFilePath);
        }

        /// <summary>
        /// The only setting that is not mirrored in SettingsParameters, so this property is the way
        /// to read it.
        /// </summary>
        public static string URL
        {
            get { return GetURL(); }
            set { SetURL(value); }
        }

        /// <summary>
        /// Returns the URL attribute of the first server element, or an empty string when there is
        /// no server element.
        /// </summary>
        private static string GetURL()
        {
            var url = string.Empty;
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find server node and check url
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(SettingsManager.Nodes.Server))
                {
                    var urlAttribute = childNode.Attributes.GetNamedItem(SettingsManager.Attributes.URL);
                    url = urlAttribute.Value;

                    break;
                }
            }
            return url;
        }

        private static void SetURL(string newurl)
        {
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find server node and change url
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(SettingsManager.Nodes.Server))
                {
                    var urlAttribute = childNode.Attributes.GetNamedItem(SettingsManager.Attributes.URL);
                    urlAttribute.Value = newurl;
                }
            }
            document.Save(SettingsFilePath);
        }

        /// <summary>
        /// Reads the file directly, but the signature update service branches on the cached type,
        /// so a value set here reaches that service only after InitSettingsParameters reloads the
        /// cache.
        /// </summary>
        public static string AppType
        {
            get { return GetAppType(); }
            set { SetAppType(value); }
        }

        private static string GetAppType()
        {
            var type = string.Empty;
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find app node and check type
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.App))
                {
                    var typeAttribute = childNode.Attributes.GetNamedItem(Attributes.Type);
                    type = typeAttribute.Value;

                    break;
                }
            }
            return type;
        }

        private static void SetAppType(string newType)
        {
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find app node and change type
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.App))
                {
                    var typeAttribute = childNode.Attributes.GetNamedItem(Attributes.Type);
                    typeAttribute.Value = newType;
                }
            }
            document.Save(SettingsFilePath);
        }

        /// <summary>
        /// Read and written on disk only; the cached email keeps the value loaded by the last
        /// InitSettingsParameters call.
        /// </summary>
        public static string UserEmail
        {
            get { return GetUserEmail(); }
            set { ChangeUserEmail(value); }
        }

        private static string GetUserEmail()
        {
            var userEmail = string.Empty;
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and check email
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var email = childNode.Attributes.GetNamedItem(Attributes.Email);
                    userEmail = email.Value;

                    break;
                }
            }
            return userEmail;
        }

        private static void ChangeUserEmail(string newEmail)
        {
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and change email
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var email = childNode.Attributes.GetNamedItem(Attributes.Email);
                    email.Value = newEmail;
                }
            }
            document.Save(SettingsFilePath);
        }

        /// <summary>
        /// The signature update service names the signature file after the cached value, with
        /// spaces replaced by underscores, so renaming through this setter changes which file later
        /// updates write and delete.
        /// </summary>
        public static string SignatureName
        {
            get { return GetSignatureName(); }
            set { ChangeSignatureName(value); }
        }

        private static string GetSignatureName()
        {
            var name = string.Empty;
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and check signature name
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var signatureName = childNode.Attributes.GetNamedItem(Attributes.SignatureName);
                    name = signatureName.Value;

                    break;
                }
            }
            return name;
        }

        /// <summary>
        /// Unlike the other setters, this one also refreshes the cache, through the indexer, which
        /// adds the key if it is absent instead of throwing.
        /// </summary>
        private static void ChangeSignatureName(string newName)
        {
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and change signature name
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var signatureName = childNode.Attributes.GetNamedItem(Attributes.SignatureName);
                    signatureName.Value = newName;
                    SettingsParameters[SettingsManager.Attributes.SignatureName] = newName;
                }
            }
            document.Save(SettingsFilePath);
        }

        /// <summary>
        /// The signature update service reads the token through this property on every update, so a
        /// new token takes effect on the next run even though the cache is not refreshed.
        /// </summary>
        public static string SignatureToken
        {
            get { return GetSignatureToken(); }
            set { ChangeSignatureToken(value); }
        }

        private static string GetSignatureToken()
        {
            string token = string.Empty;
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and check signature token
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var signatureToken = childNode.Attributes.GetNamedItem(Attributes.SignatureToken);
                    token = signatureToken.Value;

                    break;
                }
            }
            return token;
        }

        private static void ChangeSignatureToken(string newToken)
        {
            XmlDocument document = new XmlDocument();

            document.Load(SettingsFilePath);

            //find user node and change signature token
            foreach (XmlNode childNode in document.DocumentElement)
            {
                if (childNode.Name.Equals(Nodes.User))
                {
                    var signatureToken = childNode.Attributes.GetNamedItem(Attributes.SignatureToken);
                    signatureToken.Value = newToken;
                }
            }
            document.Save(SettingsFilePath);
        }

        /// <summary>
        /// Element names, used both when the file is written and when children are matched by name.
        /// </summary>
        public struct Nodes
        {
            public static string Root = "TalraTec";
            public static string App = "app";
            public static string User = "user";
            public static string Server = "server";
        }

        /// <summary>
        /// Attribute names, which double as the keys of SettingsParameters; "URL" is upper case
        /// while the others are lower case, and all matching is case-sensitive.
        /// </summary>
        public struct Attributes
        {
            // App
            public static string FirstRun = "firstrun";

            public static string Type = "type";

            // User

            public static string Uid = "uid";
            public static string Email = "email";
            public static string SignatureName = "signaturename";
            public static string SignatureToken = "signaturetoken";

            // Server
            public static string URL = "URL";
        }
    }
}
