using System;

namespace ElmeTia.Utilities
{
	/// <summary>
	/// Provides extensions for exceptions
	/// </summary>
	public static class ExceptionExtensions
	{
		/// <summary>
		/// Traverses up the inner exceptions until last inner exception is found
		/// </summary>
		/// <param name="ex">Top level Exception</param>
		/// <returns>Innermost Exception</returns>
		public static Exception InnermostException(this Exception ex)
		{
			// Returns ex itself when it has no inner exception. A null ex throws
			// NullReferenceException.
			Exception innerEx = ex;
			for (; innerEx.InnerException != null; innerEx = innerEx.InnerException)
			{
			}

			return innerEx;
		}
	}
}
