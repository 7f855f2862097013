using System;

namespace ZENMETOR.Util
{
    /// <summary>The application log (clsUtil.L4NLogger): Info lines go to the info log, Error lines with their exception to the error log.</summary>
    public class Log4NetLogger
    {
        public enum LogType
        {
            Info,
            Error
        }

        public void AppendLog(string message)
        {
            AppendLog(message, LogType.Info, null);
        }

        public void AppendLog(string message, LogType type, Exception ex)
        {
            string line = ex == null ? message : message + Environment.NewLine + ex;
            if (type == LogType.Error)
                clsUtil.writeerrlog(line);
            else
                clsUtil.writeinfolog(line);
        }
    }
}
