/*
 * Appends timestamped lines to text log files, one file per log kind (Error, Info,
 * CommunicationSenior) plus an optional serial number. SearchPath picks a per-day folder under the
 * configured log path and creates it. FileNameLog picks a file in that folder that is still under
 * 100 MiB, and each public method writes one line under a shared mutex. Failures while writing are
 * swallowed, so a log line can be lost silently.
 */
using DriverFaceBrimeno.Controller;
using DriverFaceBrimeno.Service;
using System;
using System.IO;
using System.Threading;

namespace DriverFaceBrimeno
{
    public class Utils
    {
        /// <summary>
        /// Unnamed, so it serializes log writes only among threads of this process; it is static,
        /// so every Utils instance shares it.
        /// </summary>
        private static Mutex mutexLog = new Mutex(false);

        #region Gerar Arquivo de Log 

        /// <summary>
        /// Line format is [dd/MM/yyyy HH:mm:ss] - message - ex.Message: text; with an empty message
        /// the timestamp is followed directly by " - ex.Message: ". Only the exception message is
        /// written, not its stack trace.
        /// </summary>
        public void LogError(Exception ex, string mensage = "", string NumSerie = "")
        {
            mutexLog.WaitOne();
            try
            {
                using (StreamWriter writer = new StreamWriter(FileNameLog(SearchPath(), "Error", NumSerie), true))
                {
                    writer.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + (mensage != "" ? "] - " + mensage : "]") + " - ex.Message: " + ex.Message);
                }
            }
            catch (Exception) { }
            finally { mutexLog.ReleaseMutex(); }
        }

        /// <summary>
        /// Writes to the same Error file as the exception overload, but only the given text after
        /// the timestamp.
        /// </summary>
        public void LogError(string mensage, string NumSerie = "")
        {
            mutexLog.WaitOne();
            try
            {
                using (StreamWriter writer = new StreamWriter(FileNameLog(SearchPath(), "Error", NumSerie), true))
                {
                    writer.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "] - " + mensage);
                }
            }
            catch (Exception) { }
            finally { mutexLog.ReleaseMutex(); }
        }

        public void LogInfo(string message, string numSerie = "")
        {
            try
            {
                mutexLog.WaitOne();
                var filePath = FileNameLog(SearchPath(), "Info", numSerie);
                var fullMessage = $"[{DateTime.Now:dd/MM/yyyy HH:mm:ss}] - {message}";

                using (var writer = new StreamWriter(filePath, true))
                {
                    writer.WriteLine(fullMessage);
                }
            }
            catch { }
            finally { mutexLog.ReleaseMutex(); }
        }

        /// <summary>
        /// Writes to its own CommunicationSenior file, kept apart from the Error and Info files.
        /// </summary>
        public void LogSenior(string mensage, string NumSerie = "")
        {
            mutexLog.WaitOne();
            try
            {
                using (StreamWriter writer = new StreamWriter(FileNameLog(SearchPath(), "CommunicationSenior", NumSerie), true))
                {
                    writer.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "] - " + mensage);
                }
            }
            catch { }
            finally { mutexLog.ReleaseMutex(); }
        }

        /// <summary>
        /// Builds the name from the kind plus an optional " - [serial] " part: Error with serial 7
        /// gives "Error - [7] .txt", and without a serial it gives "Error.txt".
        /// </summary>
        static string FileNameLog(string path, string tipo, string NumSerie = "")
        {
            bool arquivoDisponivel = false;
            int fileNumber = 1;
            string fileNumberFormat = fileNumber > 1 ? " (" + fileNumber.ToString() + ")" : "";
            String _file = Path.Combine(path, tipo + (NumSerie != "" ? " - [" + NumSerie + "] " : "") + fileNumberFormat + ".txt");

            do
            {
                if (!File.Exists(_file))
                {
                    arquivoDisponivel = true;
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(_file);
                    // Files above 104857600 bytes (100 MiB) are passed over. The loop tries _2, _3
                    // and so on, e.g. Error_2.txt, until it finds a missing file or one still
                    // under the limit.
                    if (fileInfo.Length > 104857600)
                    {
                        fileNumber++;
                        _file = Path.Combine(path, tipo + (NumSerie != "" ? " - [" + NumSerie + "] " : "") + fileNumberFormat + "_" + fileNumber.ToString() + ".txt");
                    }
                    else
                    {
                        arquivoDisponivel = true;
                    }
                }
            } while (!arquivoDisponivel);

            return _file;
        }

        /// <summary>
        /// The folder is the configured LogCaminho from the Manager singleton, or C:\Temp when that
        /// is null, plus a yyyyMMdd subfolder, so each day starts new files.
        /// </summary>
        private string SearchPath()
        {
            String _path = Path.Combine(Manager.GetInstance().regs.LogCaminho ?? @"C:\Temp", DateTime.Now.ToString("yyyyMMdd"));

            if (!Directory.Exists(_path))
            {
                // Created on demand; an exception here is caught by the calling log method, so
                // that line is lost.
                Directory.CreateDirectory(_path);
            }
            return _path;
        }

        #endregion
    }
}
