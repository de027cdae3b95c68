using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// A Dovecot IMAP server of its own for a test class (dovecot-imapd must be installed; .ci/run
    /// installs it): 127.0.0.1 on a free port, configured from dovecot/dovecot.conf.template, its
    /// mail and state in a temporary folder; stopped and removed on Dispose.
    /// </summary>
    public sealed class DovecotServer : IDisposable
    {
        public const string Password = "secret";
        public readonly int Port;
        private readonly string Folder;
        private readonly string Dovecot = File.Exists("/usr/sbin/dovecot") ? "/usr/sbin/dovecot" : "dovecot";
        private readonly string ConfigFile;
        private readonly Process Server;

        public DovecotServer()
        {
            Folder = Path.Combine(Path.GetTempPath(), "prinovex-dovecot-" + Guid.NewGuid().ToString("N"));
            string MailFolder = Path.Combine(Folder, "mail");
            Directory.CreateDirectory(MailFolder);
            // Writable by all: under root the mail processes run as the dovecot user (Dovecot runs
            // on Unix only).
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(MailFolder, (UnixFileMode)Convert.ToInt32("777", 8));
            }

            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();

            string User = Environment.UserName;
            bool Root = User == "root";
            string Config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dovecot", "dovecot.conf.template"))
                .Replace("{Folder}", Folder)
                .Replace("{Port}", Port.ToString())
                .Replace("{Password}", Password)
                .Replace("{LoginUser}", Root ? "dovenull" : User)
                .Replace("{User}", Root ? "dovecot" : User)
                .Replace("{Group}", Root ? "dovecot" : GroupName());
            ConfigFile = Path.Combine(Folder, "dovecot.conf");
            File.WriteAllText(ConfigFile, Config);

            Server = Process.Start(new ProcessStartInfo(Dovecot, "-F -c " + ConfigFile) { UseShellExecute = false });
            for (int Attempt = 0; ; Attempt++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Dispose();
                    return;
                }
                catch (SocketException) when (Attempt < 100 && !Server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The current user's group (id -gn).
        /// </summary>
        private static string GroupName()
        {
            using (Process Id = Process.Start(new ProcessStartInfo("id", "-gn") { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                string Group = Id.StandardOutput.ReadToEnd().Trim();
                Id.WaitForExit();
                return Group;
            }
        }

        public void Dispose()
        {
            // A stop lets the server end its own processes.
            Process.Start(Dovecot, "-c " + ConfigFile + " stop").WaitForExit();
            Server.WaitForExit();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
