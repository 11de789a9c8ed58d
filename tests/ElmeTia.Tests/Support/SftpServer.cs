// Host stand-in for the device's SFTP server: Debian's OpenSSH server (package openssh-server),
// started on 127.0.0.1:22 with its own configuration and host key. It lets in the device account
// (root) with the hub's public key only and serves internal-sftp, chrooted to a root-owned folder
// that stands for the device's storage. The hub connects to a device's IP on the default SSH port,
// hence port 22; tests that use it belong in the "Device" collection.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ElmeTia.Tests.Support
{
    public sealed class SftpServer : IDisposable
    {
        private readonly string folder;
        private readonly Process process;

        /// <summary>The device's storage: the SFTP root.</summary>
        public string Storage { get; }

        public SftpServer(string authorizedPublicKey)
        {
            // sshd refuses a chroot with a group- or world-writable component (such as /tmp), so
            // the folder lives beside the test assembly.
            folder = Path.Combine(AppContext.BaseDirectory, "sftp-" + Guid.NewGuid().ToString("N"));
            Storage = Path.Combine(folder, "storage");
            Directory.CreateDirectory(Storage);
            Directory.CreateDirectory("/run/sshd");
            File.WriteAllText(Path.Combine(folder, "authorized_keys"), authorizedPublicKey + "\n");
            using (var keygen = Process.Start("ssh-keygen", new[] { "-q", "-t", "ed25519", "-N", "", "-f", folder + "/host_key" }))
            {
                keygen.WaitForExit();
            }
            File.WriteAllText(Path.Combine(folder, "sshd_config"),
                $"ListenAddress 127.0.0.1\nPort 22\nHostKey {folder}/host_key\nPidFile {folder}/sshd.pid\n" +
                $"AuthorizedKeysFile {folder}/authorized_keys\nStrictModes no\nUsePAM no\nPasswordAuthentication no\n" +
                "KbdInteractiveAuthentication no\nPermitRootLogin prohibit-password\nAllowUsers root\n" +
                $"Subsystem sftp internal-sftp\nChrootDirectory {Storage}\nForceCommand internal-sftp\n");
            process = Process.Start("/usr/sbin/sshd", new[] { "-D", "-f", folder + "/sshd_config", "-E", folder + "/sshd.log" });
            try
            {
                WaitUntilListening();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string PathOf(string remotePath) => Path.Combine(Storage, remotePath.TrimStart('/'));

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            process.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Waits for this sshd's own log line, so a port 22 taken by another server is reported
        /// rather than used.
        /// </summary>
        private void WaitUntilListening()
        {
            string log = Path.Combine(folder, "sshd.log");
            for (int attempt = 0; attempt < 100; attempt++)
            {
                if (process.HasExited)
                {
                    throw new InvalidOperationException("sshd ended: " + File.ReadAllText(log));
                }
                if (File.Exists(log) && File.ReadAllText(log).Contains("Server listening on 127.0.0.1 port 22"))
                {
                    return;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("sshd is not listening on 127.0.0.1:22");
        }
    }
}
