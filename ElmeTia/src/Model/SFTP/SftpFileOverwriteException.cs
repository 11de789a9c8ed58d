/*
 * An SshException subtype that carries only a message.
 */
using Renci.SshNet.Common;

namespace ElmeTia.Model.SFTP
{
	public class SftpFileOverwriteException : SshException
	{
		public SftpFileOverwriteException(string message)
			: base(message)
		{
		}
	}
}
