/*
 * GeneratePassword caches a fresh random password and saves its protected bytes as Base64 in
 * DBKey. RetrievePassword returns the cached copy, or else decodes and unprotects DBKey and caches
 * the result. With neither a cached copy nor a DBKey, it returns null.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ElmeTia.Model.Security
{
    /// <summary>
    /// The database password: generated once, kept in the DBKey setting protected for the current
    /// Windows user, and forgotten on Dispose.
    /// </summary>
    public class WindowsDatabaseSecurity : IDatabaseSecurity
    {
        private readonly IApplicationSettingsProvider settingsProvider;
        private string password;

        public WindowsDatabaseSecurity(IApplicationSettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider;
        }

        public void GeneratePassword()
        {
            // 32 random bytes give a 44-character Base64 string: 11 groups of four characters with
            // one '=' pad.
            password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            // With CurrentUser scope, only the same Windows user account can unprotect it, and no
            // extra entropy is used.
            byte[] protectedPassword = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            settingsProvider.DBKey = Convert.ToBase64String(protectedPassword);
        }

        public string RetrievePassword()
        {
            if (password == null && !string.IsNullOrEmpty(settingsProvider.DBKey))
            {
                byte[] protectedPassword = Convert.FromBase64String(settingsProvider.DBKey);
                password = Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedPassword, null, DataProtectionScope.CurrentUser));
            }
            return password;
        }

        public void Dispose()
        {
            password = null;
        }
    }
}
