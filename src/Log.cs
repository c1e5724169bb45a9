/*
 * Writes the program's progress lines to a per-day text file under one folder, creating the folder
 * when it is missing.
 */
using System;
using System.IO;

namespace Interface_Actualiza_Datos
{
    public class Log
    {
        private readonly string Path;

        public Log(string Path)
        {
            this.Path = Path;
        }

        /// <summary>
        /// Each call checks the folder and reopens the file in append mode, so one day's lines
        /// collect in one file.
        /// </summary>
        public void Add(string sLog)
        {
            //// Create Directory
            CreateDirectory();

            string path = GetNameFile();

            /// Add message to file
            string LogMessage = DateTime.Now.ToString() + " - " + sLog + Environment.NewLine;
            StreamWriter LogMessageFile = new StreamWriter(Path + "/" + path, true);
            LogMessageFile.Write(LogMessage);
            LogMessageFile.Close();
        }

        private string GetNameFile()
        {
            // Month and day are not zero-padded, and the local date is read again on each call.
            return "log_ActualizaDatos_" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + ".txt";
        }

        private void CreateDirectory()
        {
            try
            {
                if (!Directory.Exists(Path))
                {
                    Directory.CreateDirectory(Path);
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // Only DirectoryNotFoundException is rewrapped, keeping just its message; other
                // exceptions pass through unchanged.
                throw new Exception(ex.Message);
            }
        }
    }
}
