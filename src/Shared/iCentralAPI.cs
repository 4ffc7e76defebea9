/*
 * Gives access to a central data server. A COM object created from a ProgID handles connecting and
 * writing parameter values, while exports of a native library handle file check-in, lock queries
 * and report downloads. ConnectToiCentral creates the shared COM type and instance, which
 * iCentralWrite checks for before doing anything, so it must run first. Server name and port come
 * from INI settings, channel values come from RDB, and failures are reported as text through
 * Mailbox; AreFilesEqual is a standalone file comparison.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Console.Shared
{
    /// <summary>
    /// Holds only static members; the shared state is the COM type and instance below.
    /// </summary>
    public struct iCentralAPI
    {
        /// <summary>
        /// Created on the first connect attempt and then reused by every later call; the type is
        /// reset to null if instance creation throws, so the next connect retries.
        /// </summary>
        static Type type = null;
        private static object instance;

        /// <summary>
        /// Native check-in; ulFlags is passed both ways and the resulting file id is written into
        /// the caller's buffer, up to the given length.
        /// </summary>
        [DllImport("AutomationPanel.Native.dll", EntryPoint = "PutFile", CallingConvention = CallingConvention.Cdecl)]
        static extern bool _PutFile(
            string pszId, string pszLocalPath, ref ulong ulFlags,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder pszstrFileId,
            int nFileIdBufferLength,
            string pszCheckinComment, int nConnectTimeoutMs, int nSendTimeoutMs, int nReceiveTimeoutMs,
            string UserName, string Password);

	    [DllImport("AutomationPanel.Native.dll", EntryPoint = "iCentralFileLocked", CallingConvention = CallingConvention.Cdecl)]
	    private static extern bool iCentralFileLocked(string Id, [MarshalAs(UnmanagedType.LPStr)]StringBuilder sb, int len);

        /// <summary>
        /// Files are compared eight bytes at a time.
        /// </summary>
        private const int BYTES_TO_READ = sizeof(Int64);

        /// <summary>
        /// The result of the first INI read is used as the file argument of the second, which reads
        /// the ICENTRAL entry. A leading "\\" and everything from the next backslash are dropped,
        /// so "\\host\share" yields "host".
        /// </summary>
        public static string GetServerName()
        {
            string ConfigFile = INI.Read("", "$SYSTEMDIR\\Config.ini", "");
            string CentralServerName = INI.Read("ICENTRAL", "", ConfigFile);
            if(CentralServerName.StartsWith(@"\\"))
                CentralServerName = CentralServerName.Substring(2);
            int i = CentralServerName.IndexOf(@"\");
            if(i != -1)
                CentralServerName = CentralServerName.Substring(0, i); //We don't need to include shared path names in the server name
            CentralServerName = CentralServerName.Trim();
            return CentralServerName;
        }

        /// <summary>
        /// Gates in order: the RDB flag must read successfully and equal exactly 1.0, a server must
        /// come from the argument or GetServerName, and a non-zero port must come from the argument
        /// or the ICentralServerPort setting. The COM object must then load and the connect call
        /// must succeed; any failed gate returns false.
        /// </summary>
        public static bool ConnectToiCentral(string strIP, string strPW, string strUN, UInt32 iPort)
        {
            double fCentralEnabled = 0.0; //assume we are disabled unless we know otherwise
            // A non-zero return from the read counts as failure.
            if (RDB.RDBGetHandleRead("flgSysICentral", "dEU", ref fCentralEnabled) != 0)
                return false; //if we can't read it from RDB then it may be corrupt, exit

            if (fCentralEnabled != 1.0)
            {
                //central bit is NOT enabled, exit
                return false;
            }

			string ConfigFile = INI.Read("", "$SYSTEMDIR\\Config.ini", "");

			if (strIP == "")
            {
                strIP = GetServerName();	//use the server name defined in an ini file pointed to from Config.ini as default
            }
            if (strIP == "")
            {
                return false;
            }

            string szError;
            if (iPort == 0)
            {
                int iPortValue = 0;
                INI.INIReadLong("", "ICentralServerPort", 0, ref iPortValue, ConfigFile);
                iPort = (UInt32)iPortValue;
            }
            if (iPort == 0)
            {
                return false;
            }

            szError = "";
            // Only the first call creates the COM object; later calls reuse the same instance for
            // whatever server they name.
            if (type == null)
            {
                type = Type.GetTypeFromProgID("iCentralAPI.TestData");
                try
                {
                    if (type != null)
                        instance = Activator.CreateInstance(type);
                }
                catch (System.Exception)
                {
                    type = null;
                }
            }


            if (type == null)
            {
                szError = "Error: Faild to load iCentralAPI.dll";
                Mailbox.Send("AutomationPanel", "Softpanel", szError);
                return false;
            }
            try
            {
                object[] aArgs = null;
                int iArgs;
                iArgs = 4;
                aArgs = new object[iArgs];

                // An empty user name or password is replaced by a fixed default before the call.
                if (strPW == "")
                {
                    strPW = "Administrator";
                }
                if (strUN == "")
                {
                    strUN = "Administrator";
                }
                aArgs[0] = strIP;
                aArgs[1] = strPW;
                aArgs[2] = strUN;
                aArgs[3] = iPort;
                // Late-bound call by method name; arguments go in the order server, password, user
                // name, port.
                object result = type.InvokeMember("iCentralServerConnect", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance, null, instance, aArgs);
                // Return codes 0 and 7 are both treated as connected; anything else is reported.
                if (result.Equals(0) || result.Equals(7))
                {
                    return true;
                }
                // The password is masked in the message.
                szError = string.Format("Error({0}): can not connect to LabCentral. IP={1}, Port={2}, UN={3}, PW={4}", result.ToString(), strIP, iPort, strUN, "****");
                Mailbox.Send("AutomationPanel", "Softpanel", szError);
            }
            catch (System.Exception)
            {
                //silent error handling
            }

            return false;
        }
        /// <summary>
        /// Reads strIniFile as key=value lines and sends each one as a parameter write through the
        /// COM object. strStatus is updated by reference after every write. A failed line sets the
        /// result to false but does not stop the loop.
        /// </summary>
        public static bool iCentralWrite(string strDatabase, string strIniFile, string strPartID, string strCmd, bool bCreateDB, int aryIdx, string strStatusChan, ref string strStatus)
        {
            if (type == null || instance == null)
                    return false;

            string szError;

            //Write each channel by ID in the INI file to iCentral as ParamID with Value of ID
            System.IO.StreamReader srFlavor = new System.IO.StreamReader(strIniFile, System.Text.Encoding.Default);
            if (srFlavor == null)
                return false;
            bool bRetVal = true;
            while (!srFlavor.EndOfStream)
            {
                string szLine = srFlavor.ReadLine();
                // Lines without '=' are skipped; splitting at the first '=' lets values contain
                // further '=' characters.
                int iEqual = szLine.IndexOf("=");
                if (iEqual == -1)
                    continue;
                string szParamID = szLine.Substring(0, iEqual);
                string szValue = szLine.Substring(iEqual + 1);

                //Setup an array
                //1. Get the ID
                //2. Index the current record
                //3. Append the current record to the ID prior to reading/writing from WinBC
                //  example: MyIDKey[0], MyIDKey[1], MyIDKey[2], etc. where 0, 1, and 2 are the index values
                if (aryIdx != -1 && WinBC.IsArrayChannel(szParamID))
                {
                    szParamID = szParamID + "[" + aryIdx.ToString() + "]"; //recreate ID key for this array record, index appended
                }
                // With an index and a non-empty value, the value is treated as a channel name: its
                // string field is read first, then its numeric dEU field, and if both fail the
                // literal text is kept. With aryIdx 2, "Temp=TankTemp" reads TankTemp[2] when
                // TankTemp is an array channel.
                if (aryIdx != -1 & szValue != "") //Only convert the special fields, not those fields with an existing value
                {
                    string szValueChan = szValue;
                    if (WinBC.IsArrayChannel(szValueChan)) //append the index i.e. MyID[aryIdx]
                    {
                        szValueChan = szValueChan + "[" + aryIdx.ToString() + "]";
                    }
                    double dValue = 0.0;
                    StringBuilder sb = new StringBuilder(256);
                    if (RDB.RDBGetHandleRead(szValueChan, "String Value", sb) == 0)
                    {
                        szValue = sb.ToString();
                    }
                    else if (RDB.RDBGetHandleRead(szValueChan, "dEU", ref dValue) == 0)
                    {
                        szValue = dValue.ToString();
                    }
                }
                try
                {
                    object[] aArgs = null;
                    int iArgs;
                    iArgs = 8;
                    aArgs = new object[iArgs];
                    aArgs[0] = strDatabase;
                    aArgs[1] = strPartID;
                    aArgs[2] = szParamID;
                    aArgs[3] = szValue;
                    aArgs[4] = strCmd;
                    aArgs[5] = strStatusChan;
                    aArgs[6] = bCreateDB;
                    aArgs[7] = strStatus;
                    // Marks argument 7 as by-reference so the COM call can write the status back
                    // into aArgs[7].
                    System.Reflection.ParameterModifier pmStatus = new System.Reflection.ParameterModifier(iArgs);
                    pmStatus[7] = true;
                    object result = type.InvokeMember("iCentralWrite", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance, null, instance, aArgs, new[] { pmStatus }, null, null);
                    strStatus = (string)aArgs[7];
                    // Here only a result of 1 counts as success.
                    if (!result.Equals(1))
                    {
                        szError = string.Format("Error: iCentralWrite failed. PartTracker={0}, Param={1}, Value={2}", strPartID, szParamID, szValue);
                        Mailbox.Send("AutomationPanel", "Softpanel", szError);
                        bRetVal = false;
                    }
                }
                catch (System.Exception)
                {
                    //silent error handling
                    bRetVal = false;
                }
            }
            srFlavor.Close();
            return bRetVal;
        }

        /// <summary>
        /// Files of different length differ; otherwise they are compared in 8-byte chunks. A
        /// 20-byte file gives Ceiling(20/8) = 3 chunks, and the last read fills only 4 bytes. The
        /// rest of each buffer still holds the previous chunk, which already matched. Two empty
        /// files compare equal.
        /// </summary>
        public static bool AreFilesEqual(string strFirstFile, string strSecondFile)
        {
            FileInfo fi1 = new FileInfo(strFirstFile);
            FileInfo fi2 = new FileInfo(strSecondFile);
            if (fi1.Length != fi2.Length)
                return false;

            int iCount = (int) Math.Ceiling(fi1.Length / (double) BYTES_TO_READ); //Number of 8 byte chunks, round up to next int

            using (FileStream fs1 = fi1.OpenRead())
            {
                using (FileStream fs2 = fi2.OpenRead())
                {
                    byte[] one = new byte[BYTES_TO_READ];
                    byte[] two = new byte[BYTES_TO_READ];

                    for (int i = 0; i < iCount; i++)
                    {
                        fs1.Read(one, 0, BYTES_TO_READ);
                        fs2.Read(two, 0, BYTES_TO_READ);

                        if (BitConverter.ToInt64(one, 0) != BitConverter.ToInt64(two, 0))
                            return false;
                    }
                }
            }

            return true;
        }

        static public bool PutFile(string szId, string szLocalPath, ref UInt64 ulFlags, ref string szFileId, string pszCheckinComment, string UserName = null, string Password = null)
        {
            StringBuilder sb = new StringBuilder(1024);
            // A 1024-character buffer receives the file id, with 30-second connect, send and
            // receive timeouts.
            bool ret = _PutFile(szId, szLocalPath, ref ulFlags, sb, sb.Capacity, pszCheckinComment, 30000, 30000, 30000, UserName, Password);
            if(ret)
            {
                // szFileId is changed only when the native call succeeds.
                szFileId = sb.ToString();
            }
            return ret;
        }
		static public bool FileLocked(string Id, ref string LockedBy)
		{
            StringBuilder sb = new StringBuilder(256);
			// Up to 256 characters of lock holder text; LockedBy is changed only when the call
			// returns true.
			bool ret = iCentralFileLocked(Id, sb, sb.Capacity);
            if(ret)
			{
                LockedBy = sb.ToString();
            }
			return ret;
		}

        [DllImport("AutomationPanel.Native.dll", EntryPoint = "GetReport", CallingConvention = CallingConvention.Cdecl)]
        static extern int _GetReport(string Url, [MarshalAs(UnmanagedType.LPStr)]StringBuilder sb, int iLen, string User, string Password, int nConnectTimeoutMs, int nSendTimeoutMs, int nReceiveTimeoutMs);
        /// <summary>
        /// The first call uses the caller's current capacity. A positive return is taken as the
        /// length needed, so capacity grows to that plus one and the call repeats, returning the
        /// second result. Zero or negative results come back unchanged, and the caller's
        /// StringBuilder keeps the new capacity.
        /// </summary>
        static public int GetReport(string Url, StringBuilder sb, string UserName, string Password, int nConnectTimeoutMs=30000, int nSendTimeoutMs=30000, int nReceiveTimeoutMs=30000)
        {
            int ret = _GetReport(Url, sb, sb.Capacity, UserName, Password, nConnectTimeoutMs, nSendTimeoutMs, nReceiveTimeoutMs);
            if(ret > 0)
            {
                sb.Capacity = ret + 1;
                ret = _GetReport(Url, sb, sb.Capacity, UserName, Password, nConnectTimeoutMs, nSendTimeoutMs, nReceiveTimeoutMs);
            }
            return ret;
        }
    }
}
