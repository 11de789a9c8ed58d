namespace ElmeTia.Model.Security
{
    /// <summary>
    /// No password: the database file is opened unkeyed (design-time tools and tests).
    /// </summary>
    public class NullDatabaseSecurity : IDatabaseSecurity
    {
        public void GeneratePassword()
        {
        }

        public string RetrievePassword()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
