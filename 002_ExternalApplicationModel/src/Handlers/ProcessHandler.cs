using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ExternalApplicationModel.Handlers
{
    /// <summary>
    /// Tracks one process per executable path. The shared dictionary has no locking of its own.
    /// </summary>
    public static class ProcessHandler
    {
        private static Dictionary<string, Process> _currentActiveProcess = new Dictionary<string, Process>();

        /// <summary>
        /// Starts an external application process with the specified file path.
        /// </summary>
        /// <param name="filePath">The path of the executable to start.</param>
        public static void StartProcess(string filePath)
        {
            // If Start throws, the dictionary is left unchanged.
            try
            {
                // A restart replaces the entry, so only the newest process for a path is later
                // killed or deleted here.
                if (_currentActiveProcess.TryGetValue(filePath, out Process processObject))
                {
                    // If the process is already in the dictionary, update it
                    _currentActiveProcess[filePath] = System.Diagnostics.Process.Start(filePath);
                }
                else
                {
                    // If the process is not in the dictionary, add it
                    _currentActiveProcess.Add(filePath, System.Diagnostics.Process.Start(filePath));
                }
            }
            catch (Exception)
            {
                //whatever exception occur here, it's not worth to show to end user
            }
        }

        /// <summary>
        /// Kills the process with the specified file path if it exists.
        /// </summary>
        /// <param name="filePath">The path of the process to kill.</param>
        public static void FindAndKillIfProcessOrFileAlreadyExists(string filePath)
        {
            try
            {
                if (_currentActiveProcess.TryGetValue(filePath, out Process processObject))
                {
                    // Removal comes after the kill, so an entry whose kill or delete throws stays
                    // tracked.
                    KillProcess(filePath, processObject);
                    _currentActiveProcess.Remove(filePath);
                }
            }
            catch (Exception)
            {
                //whatever exception occur here, it's not worth to show to end user
            }
        }

        /// <summary>
        /// Kills all the active external application processes.
        /// </summary>
        public static void KillAllActiveProcess()
        {
            try
            {
                // Clear runs after the loop because changing the dictionary during foreach throws.
                // A failure for one entry does not stop the others, and every entry is cleared.
                foreach (KeyValuePair<string, Process> currentProcess in _currentActiveProcess)
                {
                    try
                    {
                        KillProcess(currentProcess.Key, currentProcess.Value);
                    }
                    catch (Exception)
                    {
                        //whatever exception occur here, it's not worth to show to end user
                    }
                }
                _currentActiveProcess.Clear();
            }
            catch (Exception)
            {
                //whatever exception occur here, it's not worth to show to end user
            }
        }

        /// <summary>
        /// Kills the specified process if it hasn't already exited.
        /// </summary>
        /// <param name="filePath">The path of the file to delete after killing the process.</param>
        /// <param name="processObject">The process to kill.</param>
        private static void KillProcess(string filePath, Process processObject)
        {
            if (!processObject.HasExited)
            {
                processObject.Kill();
                // Kill returns before the process has ended. Without this wait, the executable may
                // still be locked when deleted.
                Thread.Sleep(500); //allow time for the application to fully dispose
            }
            // The executable is deleted even if the process had already exited on its own.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            processObject.Dispose();
        }
    }
}
