using System;

namespace ElmeTia.Model.Security
{
    /// <summary>
    /// Abstraction for db security logic.
    /// </summary>
    public interface IDatabaseSecurity : IDisposable
    {
        /// <summary>
        /// Generation and retrieval are separate calls, and owners dispose this IDisposable
        /// afterwards.
        /// </summary>
        void GeneratePassword();
        string RetrievePassword();
    }
}
