// Stand-in for the host program's robot-controller connection and its file transfer: the
// controller is a folder of this machine, holding options.txt (the installed options, one a line)
// and the controller's files under RELEASE/.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    /// <summary>
    /// Moves files between this program and the controller.
    /// </summary>
    public interface IRobFileTransfer
    {
        Task<bool> DirectoryExists(string path);

        /// <summary>
        /// The paths of the files in the folder whose names fit the pattern, such as "*.xml".
        /// </summary>
        Task<string[]> GetFiles(string path, string searchPattern);

        Task<Stream> OpenRead(string path);
    }

    public class RobControllerConnection
    {
        private readonly string folder;

        public IRobFileTransfer FileTransfer { get; } = new LocalFileTransfer();

        public RobControllerConnection(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// RELEASE is the controller's release folder; no other variable is set.
        /// </summary>
        public Task<string> GetEnvironmentVariable(string name)
        {
            return Task.FromResult(name == "RELEASE" ? Path.Combine(folder, "RELEASE") : null);
        }

        public Task<bool> IsOptionInstalled(string option)
        {
            var optionsFile = Path.Combine(folder, "options.txt");
            return Task.FromResult(File.Exists(optionsFile) && File.ReadLines(optionsFile).Any(l => l.Trim() == option));
        }

        private class LocalFileTransfer : IRobFileTransfer
        {
            public Task<bool> DirectoryExists(string path)
            {
                return Task.FromResult(Directory.Exists(path));
            }

            public Task<string[]> GetFiles(string path, string searchPattern)
            {
                return Task.FromResult(Directory.GetFiles(path, searchPattern));
            }

            public Task<Stream> OpenRead(string path)
            {
                return Task.FromResult<Stream>(File.OpenRead(path));
            }
        }
    }
}
