/*
 * Holds the uid, port and token values given to an install, read either from the install context's
 * parameters or from a saved-state dictionary. Keys holds the names both sources share, so values
 * saved under them at install can be read back later.
 */
using System;
using System.Collections;
using System.Configuration.Install;

namespace TalraTec
{
    public class CustomParameters
    {
        /// <summary>
        /// Reads each key from the command-line parameters; InstallContext.Parameters is a
        /// StringDictionary, so a key that was not passed reads as null.
        /// </summary>
        public CustomParameters(InstallContext installContext)
        {
            _uid = installContext.Parameters[Keys.Uid];
            _port = installContext.Parameters[Keys.Port];
            _token = installContext.Parameters[Keys.Token];
        }

        /// <summary>
        /// Copies a value only when its key is present, so absent keys leave their field null; a
        /// stored value that is not a string makes the cast throw.
        /// </summary>
        public CustomParameters(IDictionary savedState)
        {
            if (savedState.Contains(Keys.Uid))
                _uid = (string)savedState[Keys.Uid];
            if (savedState.Contains(Keys.Port))
                _port = (string)savedState[Keys.Port];
            if (savedState.Contains(Keys.Token))
                _token = (string)savedState[Keys.Token];
        }

        private string _uid;
        private string _port;
        private string _token;

        public class Keys
        {
            public const string Uid = "uid";
            public const string Port = "port";
            public const string Token = "token";
        }

        public string Uid { get { return _uid; } }
        public string Port { get { return _port; } }
        public string Token { get { return _token; } }
    }
}
