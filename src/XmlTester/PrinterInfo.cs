                            /*
                             * Lists the local printers, or checks one by name, through WMI queries
                             * on Win32_Printer in the root\cimv2 namespace. Both methods use the
                             * same test: a printer counts as online only when WorkOffline reads
                             * false and PrinterStatus reads "3". Every exception is swallowed, so
                             * callers get a partial list or false instead of an error.
                             */
                            using System.Collections.Generic;

namespace XmlTester
{
    using System;
    using System.Collections.Generic;
    using System.Management;

    public class PrinterInfo
    {
        public static List<Data> GetInfo()
        {
            List<Data> printerInfo = new List<Data>();
            // A failure such as a null property ends the loop, and the list keeps only the
            // printers added before it.
            try
            {
                ManagementScope scopes = new ManagementScope("\\root\\cimv2");
                scopes.Connect();
                ManagementObjectSearcher ms = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                string tmpName;
                bool tmpOnline;
                foreach (ManagementObject mo in ms.Get())
                {
                    tmpName = mo["Name"].ToString().ToLower();
                    tmpOnline = mo["WorkOffline"].ToString().ToLower().Equals("false");
                    // A status other than "3" forces offline even when WorkOffline is false.
                    tmpOnline = mo["PrinterStatus"].ToString().ToLower().Equals("3") ? tmpOnline : false;
                    printerInfo.Add(new Data(tmpName, tmpOnline));
                }
            }
            catch
            { }

            return printerInfo;
        }

        public static bool IsPrinterOnline(string checkedName)
        {
            bool online = false;
            try
            {
                checkedName = checkedName.ToLower();
                ManagementScope scopes = new ManagementScope("\\root\\cimv2");
                scopes.Connect();
                // Doubles backslashes and escapes quotes so the name fits the WQL literal, e.g.
                // \\srv\p becomes \\\\srv\\p.
                string escapedName = checkedName.Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher ms = new ManagementObjectSearcher("SELECT * FROM Win32_Printer WHERE Name='" + escapedName + "'");
                string tmpName;
                bool tmpOnline;
                // If several printers match, the last one sets the result; if none match, it stays
                // false.
                foreach (ManagementObject mo in ms.Get())
                {
                    tmpName = mo["Name"].ToString().ToLower();
                    tmpOnline = mo["WorkOffline"].ToString().ToLower().Equals("false");
                    online = mo["PrinterStatus"].ToString().ToLower().Equals("3") ? tmpOnline : false;
                }
            }
            catch
            { }

            return online;
        }

        /// <summary>
        /// Holds a printer's name and online flag, which cannot change after construction.
        /// </summary>
        public class Data
        {
            private string name;
            private bool isOnline;

            public Data(string printerName, bool onlineStatus)
            {
                name = printerName;
                isOnline = onlineStatus;
            }

            public string Name
            {
                get { return name; }
            }

            public bool IsOnline
            {
                get { return isOnline; }
            }
        }
    }
}
