/*
 * Stands in for the WinSCP .NET assembly the i.MX stations use to copy the PLC project to the board:
 * the members they call, handing the SCP transfer on to SSH.NET (Renci.SshNet.ScpClient). PutFiles takes
 * a local path whose last part may be a mask ("folder\*"); matching files and folders are copied into
 * the remote folder, and each failure is kept for Check(). Written from the callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;

namespace WinSCP
{
    public enum Protocol { Scp }

    public enum TransferMode { Binary }

    public class SessionOptions
    {
        public Protocol Protocol { get; set; }
        public string HostName { get; set; }
        public int PortNumber { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool GiveUpSecurityAndAcceptAnySshHostKey { get; set; }
    }

    public class TransferOptions
    {
        public TransferMode TransferMode { get; set; }
    }

    public class TransferEventArgs
    {
        public string FileName { get; internal set; }
    }

    public class TransferOperationResult
    {
        public List<TransferEventArgs> Transfers { get; } = new List<TransferEventArgs>();
        internal List<Exception> Failures { get; } = new List<Exception>();

        public void Check()
        {
            if (Failures.Count > 0)
                throw Failures[0];
        }
    }

    public class Session : IDisposable
    {
        private ScpClient scp;

        public void Open(SessionOptions options)
        {
            scp = new ScpClient(options.HostName, options.PortNumber == 0 ? 22 : options.PortNumber, options.UserName, options.Password);
            scp.Connect();
        }

        public TransferOperationResult PutFiles(string localPath, string remotePath, bool remove, TransferOptions options)
        {
            TransferOperationResult result = new TransferOperationResult();
            int cut = Math.Max(localPath.LastIndexOf('\\'), localPath.LastIndexOf('/'));
            string folder = cut < 0 ? "." : localPath.Substring(0, cut), mask = localPath.Substring(cut + 1);
            string[] paths = mask.IndexOfAny(new[] { '*', '?' }) < 0 ? new[] { localPath }
                : Directory.GetFileSystemEntries(folder, mask);
            if (paths.Length == 0)
                result.Failures.Add(new FileNotFoundException("No file matches " + localPath));
            foreach (string path in paths)
            {
                try
                {
                    string name = Path.GetFileName(path);
                    string target = remotePath.EndsWith("/") ? remotePath + name : remotePath;
                    if (Directory.Exists(path))
                        scp.Upload(new DirectoryInfo(path), target);
                    else
                        using (FileStream stream = File.OpenRead(path))
                            scp.Upload(stream, target);
                    result.Transfers.Add(new TransferEventArgs { FileName = path });
                    if (remove && File.Exists(path))
                        File.Delete(path);
                    else if (remove)
                        Directory.Delete(path, true);
                }
                catch (Exception e)
                {
                    result.Failures.Add(e);
                }
            }
            return result;
        }

        public void Dispose()
        {
            scp?.Dispose();
        }
    }
}
