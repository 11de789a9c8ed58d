/*
 * An SshException subtype that carries only a message.
 */
using Renci.SshNet.Common;

namespace ElmeTia.Model.SFTP
{
	public class SftpExceededStorageException : SshException
	{
		public SftpExceededStorageException(string message)
			: base(message)
		{
		}
	}
}
