using ElmeTia.Model.Security;
namespace ElmeTia.Model.Database
{
	/// <summary>
	/// Provides a mechanism for creating a database context at runtime without the need for executable code to configure it.
	/// In particular, this class is used by dotnet cli tools to create a database context when performing database migrations.
	/// </summary>
	public class DbContextFactory : Microsoft.EntityFrameworkCore.Design.IDesignTimeDbContextFactory<DatabaseContext>
	{
		/// <summary>
		/// The design-time tools need a public parameterless constructor to instantiate this
		/// factory.
		/// </summary>
		public DbContextFactory() { }

		public DatabaseContext CreateDbContext(string[] args)
		{
			// The path is relative, so the file lands in the tool's working directory. It uses
			// NullDatabaseSecurity.
			return new DatabaseContext("migrationDB.sqlite", new NullDatabaseSecurity());
		}
	}
}
