using System;
using System.IO;

namespace GenieLog
{
    public enum LogActionStatus
    {
        Error,
        Failed
    }

    public enum LogActionType
    {
        WriteLine,
        Write,
        Restore
    }

    /// <summary>
    /// Appends time-stamped lines to the log file. One instance is created at start and kept in
    /// CoreStaticMembers.ologger.
    /// </summary>
    public class Logger
    {
        private readonly object m_oLock = new object();
        public string m_sLogFile;

        public Logger(string sLogFile)
        {
            m_sLogFile = sLogFile;
        }

        public void LogToFile(string sMessage)
        {
            LogToFile(sMessage, LogActionStatus.Error, LogActionType.WriteLine);
        }

        public void LogToFile(string sMessage, LogActionStatus status, LogActionType type)
        {
            try
            {
                lock (m_oLock)
                {
                    File.AppendAllText(m_sLogFile, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}/{2}] {3}{4}", DateTime.Now, status, type, sMessage, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                // a log that cannot be written never stops the caller
            }
        }

        public void LogException(string sMessage, Exception ex)
        {
            LogToFile(sMessage + " ::: " + ex.Message + " StackTrace ::: " + ex.StackTrace);
        }

        public void LogException(string sMessage)
        {
            LogToFile(sMessage);
        }
    }
}
