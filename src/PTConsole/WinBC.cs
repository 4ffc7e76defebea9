/*
 * Wraps circuit-level work for a console that runs several circuits: native ptlib.dll calls list
 * and manage circuit calculation files, and static helpers read and write RDB channels for one
 * circuit by adding an "[index]" suffix to the channel name. Each circuit's settings are kept in
 * two places, RDB channels and a "<circuit ID>.ini" file whose folder comes from INI.Read. The
 * loaders LoadBatteryData, LoadSC2Header and ReloadChannelsFromINI parse name=value text and pass
 * each pair to SetCircuitChannel. Each loader first turns a circuit ID into an index with
 * GetCircuitIndex, because every channel write needs that index.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Console.Shared
{
    /// <summary>
    /// Holds only static members and no instance fields, so it works as a container of functions
    /// and is never used as a value.
    /// </summary>
    public struct WinBC
    {
        private enum UserVarType
        {
            eString,
            eNumber,
        }

        #region misc functions
        /// <summary>
        /// The native side writes a comma-separated list of circuit IDs into the caller's buffer,
        /// marshalled as an ANSI string. The buffer must be allocated first, and its capacity sets
        /// how much text can come back. GetCircuitNames uses 1024 characters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Int32 GetCircuitIDs([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]StringBuilder cirNames);

        /// <summary>
        /// Fills strCirID with the ID of the circuit at idx. The managed overload
        /// GetCircuitIDFromIndex(int) wraps this call and returns a string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Int32 GetCircuitIDFromIndex(Int32 idx, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]StringBuilder strCirID);

        /// <summary>
        /// Inverse of GetCircuitIDFromIndex. The loaders below use the returned index to build
        /// "name[index]" channel names.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Int32 GetCircuitIndex(String strCirID);

        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Boolean CreateNewCircuitCalculationFile(String strCirID);

        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Boolean IsCircuitCalcFile(string strCalcName);

        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Boolean RenameCircuitCalculationFile(String strCirIDOld, String strCirIDNew);

        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Boolean DeleteCircuitCalculationFile(String strCirID);

        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Boolean IsSystemPack();

        [System.Runtime.InteropServices.DllImport("ptlib.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern Boolean HasCircuitsRunning();

        #endregion

        /// <summary>
        /// Returns if IC (true) or TS (false) Channel exists (in order to call the correct API function)
        /// </summary>
        /// <param name="strChanName"></param>
        /// <returns></returns>
        public static bool IsArrayChannel(string strChanName)
        {
            // Both variables exist only to satisfy the ref parameters. The result depends only on
            // the return code.
            Int16 uTmp = 0;
            Int32 dummy = -1;

            if(RDB.RDBGetHandle(strChanName, "Maximum Elements", ref uTmp, ref dummy) == 0) //if it's IC, returns 0
                return true;
            return false;
        }

        /// <summary>
        /// Returns true only when the channel passes IsArrayChannel and its "Maximum Elements"
        /// field reads back as -1.
        /// </summary>
        public static bool IsCircuitArrayChannel(string strChanName)
        {
            if (!IsArrayChannel(strChanName)) //decide to call IC or TS function (if error, the channel is not a VSI channel, ERROR)
                return false;

            Int16 iInfo = -1;
            RDB.RDBGetHandleRead(strChanName, "Maximum Elements", ref iInfo); //Maximum Elements is -1 for a chanel array

            return -1 == iInfo;
        }

        //From a Circuit's channel name (i.e Cct3.StateInfo.TestStep.CurStepNbr), return the Channel name in person:
        // i.e: Cct6.WBDCap3.Step07.StateInfo.TestStep.CurStepNbr
        // If the given dataset name is already in person mode, just return it
        public static string GetWinBCChannelName(string strChanName, int CircuitIndex)
        {
            // An index of -1 means "no circuit", and the name is returned unchanged. Otherwise
            // three cases are tried in order. A name that already contains the circuit ID is kept.
            // A "Cct0" placeholder is replaced by the ID, so "Cct0.X.Y" with ID "Cct6" becomes
            // "Cct6.X.Y". A name with no "[" that is a circuit array gets the index appended, so
            // "vsX" with index 3 becomes "vsX[3]".
            string retval = strChanName;
            if (CircuitIndex == -1)
                return retval;

            //First, get the Circuit ID from the index
            StringBuilder strBuilder = new StringBuilder(128);
            GetCircuitIDFromIndex(CircuitIndex, strBuilder);
            string strCirtID = strBuilder.ToString();

            //Second, check if given channel if already in person mode (strChanName contains strCirID)
            //If already in person mode, just return the given channel name
            if (strChanName.IndexOf(strCirtID) != -1)
                retval = strChanName;
            else
            {
                //Check if given channel is in the form CctN only (without any person). In that case, replace CctN by actual cct ID
                //If true, just return the channel in person mode with given Cct ID
                if (strChanName.IndexOf("Cct0") != -1)
                    retval = strChanName.Replace("Cct0", strCirtID);
                else
                {
                    //If not in person mode, person mode is absent, and channel is cct array, append index of circuit to name
                    if (strChanName.IndexOf("[") == -1) //no brackets so far
                    {
                        if(IsCircuitArrayChannel(strChanName))
                             retval = strChanName + "[" + CircuitIndex.ToString() + "]";
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the names of the circuits
        /// </summary>
        public static string[] GetCircuitNames()
        {
            //1. Get list of circuits calc names having the form: "cir1,cir2,cir3,cir4, ... ," (ex: cir1, cir2, cir4, cir6,)
            //2. Remove last comma
            //3. split string content into a table of strings
            StringBuilder sbCirIDs = new StringBuilder(1024);
            // Example: "cir1,cir2,cir4," becomes "cir1,cir2,cir4", which splits into three IDs. An
            // empty list splits into one empty string, not an empty array. Spaces after commas are
            // kept in the IDs.
            GetCircuitIDs(sbCirIDs);
            String strCirIdList = sbCirIDs.ToString();
            if (strCirIdList.EndsWith(","))
                strCirIdList = strCirIdList.Substring(0, strCirIdList.Length - 1);

            return strCirIdList.Split(',');
        }

        /// <summary>
        /// Returns the name of the calculation identified by its index
        /// </summary>
        public static string GetCircuitIDFromIndex(int CircuitIndex)
        {
            // Uses a 32-character buffer, while GetWinBCChannelName uses 128, so longer IDs depend
            // on how the native side handles capacity.
            StringBuilder strBuilder = new StringBuilder(32);
            GetCircuitIDFromIndex(CircuitIndex, strBuilder);
            return strBuilder.ToString();
        }

        /// <summary>
        /// Returns a string for the Circuit Status.
        /// </summary>
        public static string GetCircuitStatus(int CircuitIndex)
        {
            // Reads the string value of element CircuitIndex of the vsCctStatus array channel.
            return RDB.RDBGetHandleReadStr("vsCctStatus[" + CircuitIndex.ToString() + "]");
        }

        /// <summary>
        /// Converts seconds to HH:MM:SS and adds iDec fractional digits when iDec is not 0. Each
        /// part is truncated, not rounded. Example: 3725.678 with iDec 2 gives hours 1, minutes 2,
        /// seconds 5 and fraction (int)(0.678*100)=67, so the result is "01:02:05.67". Hours above
        /// 99 simply print more digits.
        /// </summary>
        public static string GetTimeFormat(double dValue, int iDec)
        {
            string strValue = "";
            int iHour = (int)(dValue / 3600.0);
            int iMin = (int)((dValue - iHour * 3600) / 60.0);
            int iSec = (int)(dValue - iHour * 3600 - iMin * 60);
            strValue = iHour.ToString("00") + ":" + iMin.ToString("00") + ":" + iSec.ToString("00");

            if (iDec != 0)
            {
                int iDecimal = (int)((dValue - iHour * 3600 - iMin * 60 - iSec) * Math.Pow(10, iDec));
                strValue = strValue + "." + iDecimal.ToString("D" + iDec);
            }

            return strValue;
        }

        public static void SetCircuitBatteryID(string strCirID,
            string strBattID, string strBattIDPrev, int idxCir, bool bDoICentralConnect, bool bIsICentralConnected = false)
        {
            string sINI = INI.Read("", "$SUPPORTDIR\\", "") + strCirID + ".ini";
            if (strBattIDPrev == "")
            {
                strBattIDPrev = INI.Read("vsBattID", "None", sINI);
            }
            INI.Write("", "vsBattIDPrev", strBattIDPrev, sINI);
            INI.Write("", "vsBattID", strBattID, sINI);
            SetCircuitChanStr("vsBattIDPrev", idxCir, strBattIDPrev);
            SetCircuitChanStr("vsBattID", idxCir, strBattID);

            // A caller that already knows the iCentral connection state can pass
            // bDoICentralConnect false and give that state in bIsICentralConnected.
            if (bDoICentralConnect)
                bIsICentralConnected = iCentralAPI.ConnectToiCentral("", "", "", 0);

            if (bIsICentralConnected)
            {
                // The same buffer is reused. It first holds the generic database name and then the
                // header text read from CctPTHeaderClear.ini.
                StringBuilder sb = new StringBuilder(512);
                RDB.RDBGetHandleRead("vsSysPTDatabaseNameGeneric", "String Value", sb);
                string strServer = sb.ToString();

                INI.INIRead(null, null, "$SUPPORTDIR\\CctPTHeaderClear.ini", sb, sb.Capacity, null);
                string strHeader = sb.ToString();

                string strErrMsg = "";
                // The header is written with the previous battery ID twice: first to the generic
                // database named in vsSysPTDatabaseNameGeneric, then to the circuit's own database
                // named in its vsPTDBName channel.
                iCentralAPI.iCentralWrite(strServer, strHeader, strBattIDPrev, "SET", true, idxCir, "", ref strErrMsg);
                iCentralAPI.iCentralWrite(GetCircuitChanStrValue("vsPTDBName", idxCir), strHeader, strBattIDPrev, "SET", true, idxCir, "", ref strErrMsg);
            }
        }

        /// <summary>
        /// Builds the per-circuit element name, for example ("vsBattID", 2) becomes "vsBattID[2]".
        /// Every GetCircuitChan and SetCircuitChan helper relies on it.
        /// </summary>
        public static string FormatCirAryChanName(string channame, int idxCir)
        {
            return channame + "[" + idxCir.ToString() + "]";
        }

        /// <summary>
        /// Reads the element's dEU value as a double. Convert.ToInt32 rounds half to even, so 2.5
        /// gives 2 and 3.5 gives 4. It throws OverflowException when the value is outside the Int32
        /// range.
        /// </summary>
        public static int GetCircuitChanIntValue(string channame, int idxCir)
        {
            string strChan = FormatCirAryChanName(channame, idxCir);
            double dValue = 0;
            RDB.RDBGetHandleRead(strChan, "dEU", ref dValue);
            return System.Convert.ToInt32(dValue);
        }
        public static string GetCircuitChanStrValue(string channame, int idxCir)
        {
            string strChan = FormatCirAryChanName(channame, idxCir);
            // The extra character leaves room for the string terminator.
            StringBuilder sb = new StringBuilder(RDB.RDBGetMaxStrLength() + 1);
            RDB.RDBGetHandleRead(strChan, "String Value", sb);
            return sb.ToString();
        }

        /// <summary>
        /// Adds an index only when the channel type name contains "Array" and idxCir is not -1. The
        /// string value is tried first. If that read fails, dEU is formatted with the channel's
        /// "Decimal Point" count, so 3.14159 with 2 decimals gives "3.14". If both reads fail, the
        /// result is "".
        /// </summary>
        public static string GetCellChannelValue(string channame, int idxCir)
        {
            Int16 ct = 0;
            RDB.RDBGetHandleRead(channame, "Channel Type", ref ct);
            string chantype = RDB.GetChanType(ct);

            string cellChan;
            if ((chantype.IndexOf("Array") == -1) || (idxCir == -1))
                cellChan = channame;
            else
                cellChan = FormatCirAryChanName(channame, idxCir);

            double dValue = 0;
            StringBuilder sb = new StringBuilder(RDB.RDBGetMaxStrLength() + 1);
            if (RDB.RDBGetHandleRead(cellChan, "String Value", sb) == 0)
                return sb.ToString();
            if (RDB.RDBGetHandleRead(cellChan, "dEU", ref dValue) == 0)
            {
                float fDec = 0;
                RDB.RDBGetHandleRead(cellChan, "Decimal Point", ref fDec);
                string strFormat = "F" + System.Convert.ToInt32(fDec).ToString();
                return dValue.ToString(strFormat);
            }
            return "";
        }
        public static void SetCircuitChanInt(string channame, int idxCir, int iValue)
        {
            string strChan = FormatCirAryChanName(channame, idxCir);
            // The integer is widened to float because the "Pending EU" write takes a float.
            float fValue = iValue;
            RDB.RDBGetHandleWrite(strChan, "Pending EU", fValue);
        }
        public static void SetCircuitChanStr(string channame, int idxCir, string value)
        {
            string strChan = FormatCirAryChanName(channame, idxCir);
            RDB.RDBGetHandleWriteStr(strChan, value);
        }
        /// <summary>
        /// Copies the value of source channel strChanName into element idxCir of destchanname,
        /// converting according to the types of both channels. String to string copies the text.
        /// Number to string writes dValue.ToString(). String to number parses the text and writes
        /// nothing when parsing fails. Number to number copies dEU.
        /// </summary>
        public static void SetCircuitChanChan(string destchanname,
            int idxCir, string strChanName)
        {
            string strDestChan = FormatCirAryChanName(destchanname, idxCir);
            string srcType = RDB.GetChanType(RDB.GetChannelType(strChanName));
            string destType = RDB.GetChanType(RDB.GetChannelType(strDestChan));
            StringBuilder sb = new StringBuilder(RDB.RDBGetMaxStrLength() + 1);
            double dValue = 0;
            if (destType == "Virtual String")
            {
                if (srcType == "Virtual String")
                {
                    RDB.RDBGetHandleRead(strChanName, "String Value", sb);
                    RDB.RDBGetHandleWriteStr(strDestChan, sb.ToString());
                }
                else
                {
                    RDB.RDBGetHandleRead(strChanName, "dEU", ref dValue);
                    RDB.RDBGetHandleWriteStr(strDestChan, dValue.ToString());
                }
            }
            else
            {
                if (srcType == "Virtual String")
                {
                    RDB.RDBGetHandleRead(strChanName, "String Value", sb);
                    if (double.TryParse(sb.ToString(), out dValue))
                        RDB.RDBGetHandleWrite(strDestChan, "Pending EU", (float)dValue);
                }
                else
                {
                    RDB.RDBGetHandleRead(strChanName, "dEU", ref dValue);
                    RDB.RDBGetHandleWrite(strDestChan, "Pending EU", (float)dValue);
                }
            }
        }
        /// <summary>
        /// The index is added only when idxCir is above 0, so index 0 or -1 targets the bare name.
        /// The value is first written as a string. Blank values stop there. Otherwise the value is
        /// parsed as a float and written as a number to the chosen name, then as a string and as a
        /// number to the bare name. Each step runs only if the one before returned nonzero.
        /// </summary>
        public static void SetCircuitChannel(string channame, int idxCir, string value)
        {
            string strChan = channame;
            if (idxCir > 0)
                strChan = FormatCirAryChanName(channame, idxCir);
            if (RDB.RDBGetHandleWriteStr(strChan, value) == 0)
                return;
            if (value.Trim().Length == 0)
                return;
            // Convert.ToSingle throws FormatException for text that is not numeric. The catch ends
            // the method quietly, so a string that matches no channel type is dropped.
            try
            {
                float fValue = System.Convert.ToSingle(value);
                if (RDB.RDBGetHandleWrite(strChan, "Pending EU", fValue) == 0)
                    return;
                if (RDB.RDBGetHandleWriteStr(channame, value) == 0)
                    return;
                RDB.RDBGetHandleWrite(channame, "Pending EU", fValue);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The key written is the indexed name, for example "vsX[2]", in the section named by "".
        /// </summary>
        public static void INIWriteString(string channame, int idxCir,
            string value, string strFile)
        {
            string strChan = FormatCirAryChanName(channame, idxCir);
            INI.Write("", strChan, value, strFile);
        }

        /// <summary>
        /// Reads BatteryID.sc2 from the Specimen folder. Only lines between [STARTCONTENTS] and
        /// [ENDCONTENTS] that contain "=" and no tab are used. Each pair is split at the first "="
        /// and written to circuit channels straight away. Example: "vsCap = 2.5" gives name "vsCap"
        /// and value "2.5".
        /// </summary>
        public static void LoadBatteryData(string BatteryID, string CircuitID)
        {
            string strBattIni = INI.Read("", "$SUPPORTDIR\\Specimen\\", "") + BatteryID + ".sc2";
            string strCirIni = INI.Read("", "$SUPPORTDIR\\", "") + CircuitID + ".ini";
            string strUvlIni = INI.Read("UserVariableListPath", "$SUPPORTDIR\\varlists\\", "") + "Cct.uvl";
            if (!File.Exists(strBattIni))
                return;
            int cidx = GetCircuitIndex(CircuitID);
            StreamReader sr = new StreamReader(strBattIni);
            bool blContents = false;
            int equpos = -1;
            ArrayList narynames = new ArrayList();
            ArrayList naryvalues = new ArrayList();
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine().Trim();
                if (line.Length == 0)
                    continue;
                if (line == "[STARTCONTENTS]")
                    blContents = true;
                else if (blContents)
                {
                    if (line == "[ENDCONTENTS]")
                        break;
                    equpos = line.IndexOf("=");
                    if ((equpos != -1) && (line.IndexOf("\t") == -1)) //doesn't contain table character
                    {
                        string name = line.Substring(0, equpos).Trim();
                        string value = line.Substring(equpos + 1).Trim();
                        narynames.Add(name);
                        naryvalues.Add(value);
                        SetCircuitChannel(name, cidx, value);
                    }
                }
            }
            sr.Close();
            // When Cct.uvl is missing, the method returns here, so none of the collected pairs
            // reach the circuit .ini file.
            if (!File.Exists(strUvlIni))
                return;
            sr = new StreamReader(strUvlIni);
            if (sr == null)
                return;
            while (!sr.EndOfStream)
            {
                string strLine = sr.ReadLine().Trim();
                if (strLine.Length == 0)
                    continue;
                // A user-variable line counts only when it contains a tab. The text before the
                // first tab is the variable name. Names are matched case-insensitively and written
                // with the spelling used in the .uvl file.
                equpos = strLine.IndexOf("\t");
                if (equpos != -1) //contains table character
                {
                    string strVarName = strLine.Substring(0, equpos).Trim();
                    if (strVarName.Length == 0)
                        continue;
                    for (int idx = 0; idx < narynames.Count; idx++)
                    {
                        if (String.Compare(strVarName, (String)narynames[idx], true) == 0)
                            INI.Write("", strVarName, (String)naryvalues[idx], strCirIni);
                    }
                }
            }
            sr.Close();

            // Writes every collected pair to the circuit .ini file, including those already
            // written under their .uvl spelling in the loop above.
            for (int idx = 0; idx < narynames.Count; idx++)
            {
                INI.Write("", (String)narynames[idx], (String)naryvalues[idx], strCirIni);
            }
        }

        public static String GetCircuitTest(int CircuitIdx)
        {
            string strCircuitName = GetCircuitIDFromIndex(CircuitIdx);

            // Passes "$SUPPORTDIR\\<ID>.ini" through INI.Read to get the file path, then reads
            // vsTestName from that file.
            string strCircuitIni = INI.Read("", "$SUPPORTDIR\\" + strCircuitName + ".ini", "");
            return INI.Read("vsTestName", "", strCircuitIni);
        }

        public static void LoadSC2Header(string strSc2File, string strCirID)
        {
            // A bare or relative name is prefixed with the TableFilePath setting. ".sc2" is added
            // when the name does not already end with it, in any case.
            if ((strSc2File.IndexOf('\\') == -1) || (!Path.IsPathRooted(strSc2File)))
                strSc2File = INI.Read("TableFilePath", "$SUPPORTDIR\\Schedules\\", null) + strSc2File;

            if (strSc2File.Substring(strSc2File.Length - 4).ToLower() != ".sc2")
                strSc2File = strSc2File + ".sc2";
            if (!File.Exists(strSc2File))
                return;
            int cidx = GetCircuitIndex(strCirID);
            StreamReader sr = new StreamReader(strSc2File);
            bool blContents = false;
            int equpos = -1;
            ArrayList narynames = new ArrayList();
            ArrayList naryvalues = new ArrayList();
            String strPageTypes = "";
            bool blParseLine = false;
            while (!sr.EndOfStream) //and continue through all other content until end of file
            {
                string line = sr.ReadLine().Trim();
                if (line.Length == 0)
                    continue;
                // A "pagetype=" line containing "LIST" uses up the next line as well. When that
                // line starts with "name= ", its text after those six characters is stored as
                // "[text]". Example: "name= Header" adds "[Header]". This must come before the
                // matching section, because the file is read once.
                if (line.StartsWith("pagetype=") && line.IndexOf("LIST") != -1)
                {
                    line = sr.ReadLine().Trim();
                    if (line.StartsWith("name= "))
                    {
                        strPageTypes += "[" + line.Substring(6) + "]";
                    }
                }
                if (line == "[STARTCONTENTS]")
                    blContents = true;
                else if (blContents)
                {
                    // Inside the contents block, every "[...]" line switches parsing on only if
                    // that section was registered as a LIST page type. [ENDCONTENTS] is such a
                    // line and switches parsing off.
                    if (line.StartsWith("["))
                    {
                        if (strPageTypes.IndexOf(line) == -1)
                            blParseLine = false;
                        else
                            blParseLine = true;
                        continue;
                    }
                    if (!blParseLine)
                        continue;
                    equpos = line.IndexOf("=");
                    if (equpos != -1)
                    {
                        string name = line.Substring(0, equpos).Trim();
                        string value = line.Substring(equpos + 1).Trim();
                        narynames.Add(name);
                        naryvalues.Add(value);
                        SetCircuitChannel(name, cidx, value);
                    }
                }
            }
            sr.Close();
        }

        /// <summary>
        /// Adds the text before the first comma of each trimmed line as a combo item, so blank
        /// lines add empty items. Any exception, such as a missing file, is swallowed and keeps the
        /// items already added.
        /// </summary>
        public static void FillComboboxFromFile(ref DevExpress.XtraEditors.Repository.RepositoryItemComboBox cbo, string strFile)
        {
            try
            {
                StreamReader sr = new StreamReader(strFile, System.Text.Encoding.Default);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    int iComma = line.IndexOf(",");
                    if (iComma != -1)
                        line = line.Substring(0, iComma);

                    cbo.Items.Add(line);
                }
                sr.Close();
            }
            catch 
            {
            }
        }

        public static string GetCircuitIniPath(string sCircuitID)
        {
           // Uses Path.Combine with "$SUPPORTDIR" and no trailing separator, unlike the string
           // concatenations in the other methods.
           return System.IO.Path.Combine(INI.Read("", "$SUPPORTDIR", ""), sCircuitID + ".ini"); ;
        }

        public static bool ReloadChannelsFromINI(string CircuitID)
        {
            int cidx = GetCircuitIndex(CircuitID);
            // Indexes of 0 or below are rejected, so the method returns false for them.
            if (cidx <= 0)
                return false;
            string strCirIni = INI.Read("", "$SUPPORTDIR\\", "") + CircuitID + ".ini";
            if (!File.Exists(strCirIni))
                return false;

            StreamReader sr = new StreamReader(strCirIni);
            if (sr == null)
                return false;
            while (!sr.EndOfStream)
            {
                string strLine = sr.ReadLine().Trim();
                if (strLine.Length == 0)
                    continue;
                // Splitting with a limit of 2 keeps any further "=" in the value. Lines without
                // "=", such as section headers, are skipped.
                string[] strRet = strLine.Split(new char[] { '=' }, 2);
                if (strRet.Length >= 2)
                {
                    SetCircuitChannel(strRet[0], cidx, strRet[1]);
                }
            }
            sr.Close();
            return true;
        }

        /// <summary>
        /// Reads the comma-separated BTSPARAMDBFILES setting and drops empty entries. When
        /// CheckExists is true, it keeps only files found under "&lt;support path&gt;\DB". Names
        /// are returned without extension, so "a.db,,b.db" gives ["a","b"]. The root path is read
        /// at most once.
        /// </summary>
        public static string[] GetBTSParameterDBFiles(bool CheckExists = false)
        {
            string strDBFiles = INI.Read("BTSPARAMDBFILES", "", "").Trim();
            if (strDBFiles.Length == 0)
                return new string[] { };
            String[] dbFiles = strDBFiles.Split(',');
            List<string> retval = new List<string>();
            string rootpath = "";
            for (int i = 0; i < dbFiles.Length; i++)
            {
                if (!String.IsNullOrEmpty(dbFiles[i]))
                {
                    if (CheckExists)
                    {
                        if (String.IsNullOrEmpty(rootpath))
                            rootpath = INI.Read("", "$SUPPORTDIR", "");
                        if (!File.Exists(Path.Combine(rootpath, "DB", dbFiles[i])))
                            continue;
                    }
                    retval.Add(Path.GetFileNameWithoutExtension(dbFiles[i]));
                }
            }
            return retval.ToArray();
        }

    }
}
