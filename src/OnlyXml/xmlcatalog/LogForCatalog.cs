/*
 * Formats log entries tagged with a level, the local short date and time, and the Type given at
 * creation, appending each as a line to a per-instance StringBuilder. GetLogger is the only way to
 * build one, and the four public level methods all route through log.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace OnlyXml.xmlcatalog
{
    public class LogForCatalog
    {
        private enum LogType
        {
            Debug,
            Warn,
            Error,
            Info
        }

        private Type typeVal;
        private StringBuilder sb;

        public static LogForCatalog GetLogger(Type inType)
        {
            return new LogForCatalog(inType);
        }

        private LogForCatalog(Type inType)
        {
            typeVal = inType;
            sb = new StringBuilder();
        }

        public void Debug(string logValue)
        {
            log(LogType.Debug, logValue);
        }

        public void Warn(string logValue)
        {
            log(LogType.Warn, logValue);
        }

        public void Info(string logValue)
        {
            log(LogType.Info, logValue);
        }

        public void Error(string logValue)
        {
            log(LogType.Error, logValue);
        }



        private void log(LogType inType, string logValue)
        {
            // 1] build beginning of message
            string type="";
            switch (inType)
            {
                case LogType.Debug: type = "Debug"; break;
                case LogType.Warn: type = "Warn"; break;
                case LogType.Error: type = "Error"; break;
                case LogType.Info: type= "Info"; break;
            }
            type+=": ";
            DateTime now=DateTime.Now;

            string timeStamp=now.ToShortDateString() + " " + now.ToShortTimeString();
            // Lines take the shape "Warn: <date> <time> <type> <message>", with date and time in
            // the current culture's short formats and the type written through ToString.
            sb.AppendLine(type + timeStamp+ ' ' + typeVal.ToString() + ' ' + logValue);
        }


    }
}
