/*
 * Wraps a native remote channel database and its global memory buffers through cdecl P/Invoke
 * imports, and adds managed helpers on top. A session starts with RDBConnect or RDBConnectEx; on
 * success they set MaxStrLength and empty the channel-name cache. Most access looks up a handle
 * from a channel name plus a field name, then reads or writes through that handle. The one-call
 * helpers do the lookup first and skip the transfer when it fails. Static state shared between
 * calls is MaxStrLength, the lazily built channel-name array, the read-only name set and the
 * ChannelValuesReplacer cache, which backs the %<name>% template substitution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Console.Shared
{
/// <summary>
/// Declares no instance fields; every member is static, so the struct serves only as a container
/// for the native imports, constants, nested types and helpers.
/// </summary>
public struct RDB
{

   /// <summary> Remote Database dll name </summary>
    private const string RDB_DLL_NAME = "remotedbx64.dll";

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWaitForSharedMemory(int iTimeout);


    /// <summary> Connect to the remote db machine. Must always call
    /// RDBConnect first. </summary>
    [DllImport(RDB_DLL_NAME, EntryPoint = "RDBConnect", CallingConvention = CallingConvention.Cdecl)]
    static extern short _RDBConnect(string MachineName);

    /// <summary> Connect to the remote db machine. Must always call
    /// RDBConnect first. </summary>
    [DllImport(RDB_DLL_NAME, EntryPoint = "RDBConnectEx", CallingConvention = CallingConvention.Cdecl)]
    static extern short _RDBConnectEx(string MachineName);

    /// <summary> Close connection to RDB </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBKill(int iDeathMode);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBDisconnect();

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CreatePilotFiles();

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern void RDBResetCreateDBErrorNotified();

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short GetDACSystem();

    /// <summary> Get a handle for the field on the channel,
    /// then use this handle to call RDBRead or RDBWrite. </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBGetHandle(string ChanName, string FieldName, ref short returnType, ref Int32 rdbHandle);


    /// <summary>
    /// Private native form that reports the field type as a raw short; the public RDBGetHandleEx
    /// overload below calls it and casts that code to FieldType.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    static extern short RDBGetHandleEx(string ChanName, string FieldName, ref short returnType, ref short FieldLen, ref Int32 rdbHandle);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBListFields(Int32 ChannelTypeNum, StringBuilder Return, ref short lenReturn, ref short countReturn, short maxSize, char Delimeter);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBGetNumConnections();

    /// <summary>
    /// Sizes managed string buffers: the connect wrappers store it in MaxStrLength, and
    /// GBMListBufferInfo allocates one character more than it returns.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 RDBGetMaxStrLength();

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool IsProcedureRunning([MarshalAs(UnmanagedType.LPStr)] string ProcName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GetProcedureStatus([MarshalAs(UnmanagedType.LPStr)] string ProcName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 RDBGetNumArrayFields(string ChanName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 RDBGetNumChannels();

    /// <summary>
    /// ChannelNames calls this with "Channel Name" and a tab delimiter, passing its builder's
    /// capacity as maxSize.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBListStrings32(string FieldName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Return, ref Int32 lenReturn, ref Int32 countReturn, Int32 maxSize, char Delimeter);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBGetModuleName([MarshalAs(UnmanagedType.LPStr)] string ChannelName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder ModuleNameRet, Int32 iModuleNameRetLen);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBGetChanTypeNum(string ChanType);

    /// <summary>
    /// Private because it returns a raw pointer to native text; GetChanType copies that text into a
    /// managed string.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    static unsafe extern sbyte* RDBGetChanType(Int32 ChanType);

    /// <summary>
    /// Copies the characters at the returned pointer up to the first zero byte into a new managed
    /// string. The managed side never frees the pointer.
    /// </summary>
    public static unsafe string GetChanType(Int32 ChanType)
    {
        sbyte* pByte = RDBGetChanType(ChanType);
        string s = new string(pByte);
        return s;
    }

    /// <summary> Add a new channel to the DB </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBAddChannel(string ChanName);

    /// <summary> Add a new channel of the specified type into RDB, with fields set to their default values. </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBAddChannelByType(string ChanName, string TypeName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBRenameChannel(string OldName, string NewName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBRemoveChannel(string ChanName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBUpdateChannelTypeCount(Int32 iType, Int32 offset);

    /// <summary>
    /// These overloads differ only in the by-ref value type. Each passes the address of one value
    /// plus Len as its byte count, and the GetHandleWrite helpers pass sizeof of the C# type.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWrite(Int32 rdbHandle, ref float Value, short Len);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWrite(Int32 rdbHandle, ref Int32 Value, short Len);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWrite(Int32 rdbHandle, ref short Value, short Len);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern short RDBWrite(Int32 rdbHandle, [MarshalAs(UnmanagedType.LPStr)] string szData, short Len);

    /// <summary>
    /// Takes no length argument; RDBGetHandleWriteUsingString and RDBGetHandleWriteDouble use it
    /// for double values.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWriteDouble(Int32 rdbHandle, ref double Value);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWrite(Int32 rdbHandle, ref UInt64 Value, short Len);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWrite(Int32 rdbHandle, ref Int64 Value, short Len);

    /// <summary>
    /// Read multiple RDB fields at once. First, obtain read-only handles using RDBGetHandle (uint16 field type 
    /// not allowed).
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBReadDoubleMany(IntPtr Handles, int NumHandles, IntPtr Buffer, ref int aryLenReturned);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBReadMany64(IntPtr Handles, Int64 NumHandles, IntPtr Buffer, ref Int64 aryLenReturned, Int64 aryReturnLen);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBRead(Int32 Handle, IntPtr Buffer, ref short retLength, short lenBuffer);

    /// <summary>
    /// The typed read overloads receive the address of a single value; the helpers pass lenBuffer
    /// as sizeof that type.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBRead(Int32 Handle, ref float retValue, ref short retLength, short lenBuffer);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBRead(Int32 Handle, ref short retValue, ref short retLength, short lenBuffer);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
   public static extern short RDBRead(Int32 Handle, ref Int32 retValue, ref short retLength, short lenBuffer);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBRead(Int32 Handle, ref double retValue, ref short retLength, short lenBuffer);


    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
   public static extern short RDBRead(Int32 Handle, ref UInt64 retValue, ref short retLength, short lenBuffer);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBRead(Int32 Handle, ref Int64 retValue, ref short retLength, short lenBuffer);

    /// <summary>
    /// Private; RDBRead(Int32, out string) and the StringBuilder form of RDBGetHandleRead wrap it
    /// and pass the builder's capacity as Len.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern short RDBRead(Int32 Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue, ref short LenRead, short Len);

    /// <summary>
    /// Private; the public overload with an out string wraps it with a 1024-character builder.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern short RDBGetDBFileByIndex(int Index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue, ref short LenRead, short Len);

    /// <summary>
    /// Private pointer-returning import; RDBGetChanField2 wraps it and discards the type and size
    /// outputs.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe sbyte* RDBGetChanField(int index, string FieldName, ref Int32 FieldType, ref Int32 FieldSize);

    /// <summary> retrieve a name for a file containing the channel. </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern short RDBGetDBFile(string ChanName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue, ref short LenRead, short Len);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBReadDouble(Int32 iFieldHandle, ref double pDbl);

    /// <summary>
    /// Takes the first element of the handle and value arrays by reference, so the native side
    /// receives the start of each array. The IntPtr overloads take unmanaged buffers instead.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBReadDoubleMany(ref Int32 paiFieldHandles, Int32 iFieldCount, ref double pDbl, ref Int32 piBufferLenRet);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWriteDoubleMany(ref Int32 paiFieldHandles, ref double pDbl, Int32 iFieldCount, ref Int32 iFieldsWrittenRet);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBWriteDoubleMany(IntPtr paiFieldHandles, IntPtr pDbl, Int32 iFieldCount, ref Int32 iFieldsWrittenRet);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern void RDBUpdateAliasFields();

    // ====== Long String ======
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 RDBGetLongStringMaxLen(string channelName);

    /// <summary>
    /// Private; the public RDBReadLongString supplies nLen from its builder's capacity and
    /// nElementLen from iTestLimits.MAX_VS_LENGTH.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern Int32 RDBReadLongString(Int32 Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder retValue, Int32 nLen, Int32 nLongStrMaxLen, Int32 nElementLen);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern short RDBWriteLongString(Int32 Handle, [MarshalAs(UnmanagedType.LPStr)] string s, Int32 nLongStrMaxLen, Int32 nElementLen);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBReadStruct(string id, Int32 len, IntPtr Buffer);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern short RDBGetFieldType(string FieldName, ref short returnType);

    // GBM
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GBMConnect(string psInstanceName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GBMReadChannelHandle(Int32 iInstance, string psChanName);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool GBMReadChannelSince(Int32 lChanHandle, UInt32 ulTimeSecs, UInt32 ulTimeNSecs, Int32 iMaxSamples, ref Int32 piFoundSamples, IntPtr pDestBuffer);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool GBMReadChannelAll(Int32 lChanHandle, Int32 iMaxSamples, ref Int32 piFoundSamples, IntPtr pDestBuffer);

    /// <summary>
    /// GBMListBufferInfo treats a return of 0 as a filled-in description and skips the instance on
    /// any other value.
    /// </summary>
    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GBMReadBufferInfo(Int32 iInstance, [MarshalAs(UnmanagedType.LPStr)] StringBuilder psName, ref Int32 nChannels,
                                      ref Int32 nChannelElements, ref double dTimeDiff, ref Int32 nSampleSize,
                                      ref Int32 nSamples);

    [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool GBMIsValid(Int32 iInstance);

    public const double RMISS = 1E+30;
  public const string RMISS_TEXT = "*********";
  public const Int32 NUMCHANNELTYPES = 40;

  /// <summary>
  /// GetLabelField indexes this array, and entry 0 is also the fallback for indexes outside the
  /// array.
  /// </summary>
  public static string[] LabelFields = { "Channel Name", "Alias", "Customer Name", "Module Name" };

  public const short DQ_ACTIVE = (2);  /* This channel is active (and of interest) */
  public const short DQ_BAD = (1);

  /* This channel is bad. */

  public const string DB_FILE_INDEX_FIELD = "Channel DB File Index";
  public const string MAX_ELEMENTS_FIELD = "Maximum Elements";
  /// <summary>
  /// Stays 0 until a connect wrapper succeeds. RDBRead(Int32, out string) and ChannelNames size
  /// their buffers from it, so calls made before connecting size those buffers from 0.
  /// </summary>
  public static Int32 MaxStrLength = 0;
  public static Int32 MAX_DESCRIPTION_LENGTH = 256;

  public const string GBMDefaultInstanceName = "Global_Memory_Buffer";
  /// <summary>
  /// GBMListBufferInfo probes instance numbers 0 through 9, one query per slot.
  /// </summary>
  public const Int32 GBMMaxBuffers = 10;

  /// <summary>
  /// The numeric fields are filled by reference straight from GBMReadBufferInfo, and Name is copied
  /// from the shared builder afterwards.
  /// </summary>
  public struct GBMBufferInfo
  {
    public string Name;
    public Int32 NumChannels;
    public Int32 NumChannelElements;
    public double TimeDiff;
    public Int32 SampleSize;
    public Int32 NumSamples;
  }

  /// <summary>
  /// Returns only the instances whose query returned 0, in instance order, so list position need
  /// not match the instance number. Example: if only instances 0 and 3 succeed, the list has two
  /// entries and the second describes instance 3.
  /// </summary>
  public static List<GBMBufferInfo> GBMListBufferInfo()
  {
    // One builder is reused for every instance, sized once from the maximum string length plus one
    // character.
    StringBuilder sb = new StringBuilder(RDBGetMaxStrLength() + 1);
    List<GBMBufferInfo> vecBufferInfo = new List<GBMBufferInfo>();
    for (Int32 i = 0; i < GBMMaxBuffers; i++)
    {
      GBMBufferInfo sBufferInfo = new GBMBufferInfo();
      Int32 iErrCode = RDB.GBMReadBufferInfo(i, sb,
        ref sBufferInfo.NumChannels, ref sBufferInfo.NumChannelElements,
        ref sBufferInfo.TimeDiff, ref sBufferInfo.SampleSize, ref sBufferInfo.NumSamples);
      if (0 == iErrCode)
      {
        sBufferInfo.Name = sb.ToString();
        vecBufferInfo.Add(sBufferInfo);
      }
      // Cleared after every probe, whether or not it succeeded, so each call starts from an empty
      // builder.
      sb.Clear();
    }
    return vecBufferInfo;
  }

  /// <summary>
  /// Projects the names in the same order as GBMListBufferInfo, so failed instances are skipped
  /// here too.
  /// </summary>
  public static List<string> GBMListBufferNames()
  {
    List<string> vecRet = new List<string>();
    foreach (GBMBufferInfo sBufferInfo in GBMListBufferInfo())
      vecRet.Add(sBufferInfo.Name);
    return vecRet;
  }

  /// <summary>
  /// RDBGetHandleEx and RDBGetHandleWriteUsingString cast the raw short type code from the native
  /// lookup to this enum.
  /// </summary>
  public enum FieldType
  {
    NO_TYPE = 0,
    INT16_TYPE = 1,
    INT_TYPE = 2,
    STRING_TYPE = 3,
    FLOAT_TYPE = 4,
    DOUBLE_TYPE = 5,
    VOA_LIMIT_TYPE = 6,
  };

  [Flags]
  public enum Flags
  {
    NONE = 0,
    UINT64 = 1,
    INT64 = 2,
  };

  /// <summary>
  /// Pack = 1 with two 32-bit time parts and one double gives a 16-byte element with no padding.
  /// </summary>
  [StructLayoutAttribute(LayoutKind.Sequential, Pack = 1)]
  public struct GBMBufferElement
  {
    public UInt32 ulTimeSecs;
    public UInt32 ulTimeNSecs;
    public double dVal;
  }

  [TypeConverter(typeof(EnumDescriptionConverter))]
  public enum UNITSYSTEM
  {
    [Description("SI")]
    SI = 0,
    [Description("Metric")]
    METRIC = 1,
    [Description("US/UK")]
    ENGLISH = 2,
    [Description("Auto")]
    TDUNIT = 3,
  };

  [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
  public static extern bool IsLinkChannel(string channelName);

  [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
  public static extern void RDBCloseRdbServerLog();

  [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
  public static extern bool RDBIsCharValidForChanName(char c, Int32 idx);

  /// <summary>
  /// IsValidChanName calls this with a null message builder and a length of 0, then maps the
  /// integer result onto ValidChanNameResult.
  /// </summary>
  [DllImport(RDB_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
  public static extern Int32 RDBIsValidChanNameEx(string name, Int32 iOptions, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Msg, Int32 iMsgLen);

  /// <summary>
  /// Binds to the native RDBWriteString entry rather than RDBWrite and takes no length. The string
  /// helpers call it with two arguments, and overload resolution picks it for those calls.
  /// </summary>
  [DllImport(RDB_DLL_NAME, EntryPoint = "RDBWriteString", CallingConvention = CallingConvention.Cdecl)]
  public static extern short RDBWrite(Int32 rdbHandle, [MarshalAs(UnmanagedType.LPStr)] string sValue);

  /// <summary>
  /// Resolved from a separate native library file, not from the RDB_DLL_NAME library.
  /// </summary>
  [DllImport("rdb-casworx.dll", EntryPoint = "RDBCASSignalEnable", CallingConvention = CallingConvention.Cdecl)]
  public static extern Int32 CASSignalEnable(string Name, bool Enable);

    /// <summary>
    /// Private; CASSplitParamName wraps it with three 64-character builders.
    /// </summary>
    [DllImport("rdb-casworx.dll", EntryPoint = "RDBCASSplitNameToAlias", CallingConvention = CallingConvention.Cdecl)]
    static extern bool _RDBCASSplitNameToAlias(string ParamName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbAlias, Int32 iAliasLen, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbCalc, Int32 iCalcLen, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbStat, Int32 iStatLen);

  /// <summary>
  /// DBFilePath is copied out whatever err is, so callers should check the return value before
  /// using the path.
  /// </summary>
  public static short RDBGetDBFileByIndex(Int32 Index, out string DBFilePath)
  {
    StringBuilder sb = new StringBuilder(1024);
    short LenRead = 0;
    short err = RDBGetDBFileByIndex(Index, sb, ref LenRead, (short)(sb.Capacity));
    DBFilePath = sb.ToString();
    return err;
  }

  /// <summary>
  /// Returns only the text at the returned pointer; the field type and size reported by the native
  /// call are dropped.
  /// </summary>
  public static unsafe string RDBGetChanField2(Int32 index, string FieldName)
  {
    Int32 FieldType = 0, FieldSize = 0;
    sbyte* pByte = RDBGetChanField(index, FieldName, ref FieldType, ref FieldSize);
    string s = new string(pByte);
    return s;
  }

  /// <summary>
  /// Same pattern as RDBGetDBFileByIndex: a 1024-character builder, and the text is copied out
  /// regardless of the error code.
  /// </summary>
  public static short RDBGetDBFile(string ChanName, out string dbFilePath)
  {
    StringBuilder sb = new StringBuilder(1024);
    short LenRead = 0;
    short err = RDBGetDBFile(ChanName, sb, ref LenRead, (short)(sb.Capacity));
    dbFilePath = sb.ToString();
    return err;
  }

  /// <summary>
  /// Returns "" on any nonzero native result, so to the caller a failure looks the same as an empty
  /// value. The builder is created with nLongStrMaxLen capacity, and that capacity is passed as
  /// nLen.
  /// </summary>
  public static string RDBReadLongString(Int32 iHandle, Int32 nLongStrMaxLen)
  {
    StringBuilder sb = new StringBuilder(nLongStrMaxLen);
    if (0 != RDBReadLongString(iHandle, sb, sb.Capacity, nLongStrMaxLen, iTestLimits.MAX_VS_LENGTH))
        return "";
    return sb.ToString();
  }
  /// <summary>
  /// Passes the same element length constant as the read wrapper, so reads and writes use matching
  /// arguments.
  /// </summary>
  public static short RDBWriteLongString(Int32 Handle, string s, Int32 nLongStrMaxLen)
  {
    return RDBWriteLongString(Handle, s, nLongStrMaxLen, iTestLimits.MAX_VS_LENGTH);
  }

  /// <summary>
  /// Empty is decided in managed code. TooLong, IllegalChar and InvalidFirstChar come from specific
  /// native codes, Invalid covers every other nonzero native code, and Duplicate comes from the
  /// optional handle lookup.
  /// </summary>
  public enum ValidChanNameResult
  {
    OK = 0,
    Empty = -1,
    TooLong = -2,
    Invalid = -3,
    Duplicate = -4,
    IllegalChar = -5,
    InvalidFirstChar = -6
  }

  public static ValidChanNameResult IsValidChanName(string ChanName, bool CheckDuplicate = false, string PrevChanName = null)
  {
    if (String.IsNullOrEmpty(ChanName))
      return ValidChanNameResult.Empty;

    const Int32 iLegalNameOptions = 4;
    // No message text is wanted, so a null builder and a length of 0 are passed.
    Int32 iRet = RDBIsValidChanNameEx(ChanName, iLegalNameOptions, null, 0);
    if (6 == iRet)
      return ValidChanNameResult.IllegalChar;
    if (4 == iRet)
      return ValidChanNameResult.TooLong;
    if (5 == iRet)
      return ValidChanNameResult.InvalidFirstChar;
    if (0 != iRet)
      return ValidChanNameResult.Invalid;

    // A successful lookup of the "Channel Name" field means a channel with this name exists. A
    // rename that changes only letter case is not flagged: ChanName "Temp1" with PrevChanName
    // "TEMP1" compares equal ignoring case and falls through to OK. With no PrevChanName, any
    // existing match is reported as Duplicate.
    if (CheckDuplicate)
    {
      short rdbType = 0;
      Int32 rdbHandle = 0;
      if (0 == RDBGetHandle(ChanName, "Channel Name", ref rdbType, ref rdbHandle))
      {
        if (string.IsNullOrEmpty(PrevChanName) || String.Compare(ChanName, PrevChanName, true) != 0)
          return ValidChanNameResult.Duplicate;
      }
    }

    return ValidChanNameResult.OK;
  }

  /// <summary>
  /// Each RDBGetHandleRead overload resolves the handle and reads in one call. When the lookup
  /// fails, its error is returned, the read is skipped and Value is left as passed in.
  /// </summary>
  public static short RDBGetHandleRead(string ChanName, string FieldName, ref float Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
      err = RDBRead(rdbHandle, ref Value, ref rdbType, (short)(sizeof(float)));

    return err;
  }
  public static short RDBGetHandleRead(string ChanName, string FieldName, ref short Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
      err = RDBRead(rdbHandle, ref Value, ref rdbType, (short)(sizeof(short)));

    return err;
  }
  /// <summary>
  /// Reads at most the caller's builder capacity, so the caller sets the maximum length;
  /// GetChannelDisplayLabel passes a 128-character builder.
  /// </summary>
  public static short RDBGetHandleRead(string ChanName, string FieldName, StringBuilder Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
      err = RDBRead(rdbHandle, Value, ref rdbType, (short)(Value.Capacity));

    return err;
  }
  public static short RDBGetHandleRead(string ChanName, string FieldName, ref double Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
      err = RDBRead(rdbHandle, ref Value, ref rdbType, (short)(sizeof(double)));

    return err;
  }

  /// <summary>
  /// Buffer capacity comes from MaxStrLength, which is set on connect. The text is copied out even
  /// on error, and the short result is widened to Int32.
  /// </summary>
  public static Int32 RDBRead(Int32 Handle, out string retValue)
  {
    StringBuilder sb = new StringBuilder(MaxStrLength);
    short LenRead = 0;
    short err = RDBRead(Handle, sb, ref LenRead, (short)(sb.Capacity));
    retValue = sb.ToString();
    return err;
  }

  /// <summary>
  /// Counterpart of the read helpers: look up first, write only when the lookup returned 0, and
  /// pass sizeof the C# type as the byte count.
  /// </summary>
  public static short RDBGetHandleWrite(string ChanName, string FieldName, float Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
      err = RDBWrite(rdbHandle, ref Value, (short)(sizeof(float)));

    return err;
  }
  public static short RDBGetHandleWrite(string ChanName, string FieldName, short Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
      err = RDBWrite(rdbHandle, ref Value, (short)(sizeof(short)));

    return err;
  }
  /// <summary>
  /// Uses the length-free RDBWriteString binding for the text.
  /// </summary>
  public static short RDBGetHandleWrite(string ChanName, string FieldName, string Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
      err = RDBWrite(rdbHandle, Value);

    return err;
  }

  /// <summary>
  /// Converts text to the field's type before writing, choosing the path from the type code the
  /// lookup reports. Parse failures and other types (NO_TYPE, VOA_LIMIT_TYPE or unknown codes)
  /// return -99 without writing. Example: "3.5" to a FLOAT_TYPE field writes 3.5f as 4 bytes; "3.5"
  /// to an INT_TYPE field fails int.TryParse and returns -99. TryParse uses the current culture, so
  /// the decimal separator follows the thread culture.
  /// </summary>
  public static short RDBGetHandleWriteUsingString(string ChanName, string FieldName, string Value)
  {
    short rdbType = 0;
    Int32 rdbHandle = 0;
    short err = RDBGetHandle(ChanName, FieldName, ref rdbType, ref rdbHandle);
    if (0 == err)
    {
      FieldType eType = (FieldType)rdbType;
      if (FieldType.STRING_TYPE == eType)
      {
        err = RDBWrite(rdbHandle, Value);
      }
      else if (FieldType.DOUBLE_TYPE == eType)
      {
        double dValue = 0.0;
        // Double fields go through RDBWriteDouble, which takes no length.
        err = double.TryParse(Value, out dValue) ? RDBWriteDouble(rdbHandle, ref dValue) : (short)-99;
      }
      else if (FieldType.FLOAT_TYPE == eType)
      {
        float fValue = 0.0f;
        err = float.TryParse(Value, out fValue) ? RDBWrite(rdbHandle, ref fValue, (short)(sizeof(float))) : (short)-99;
      }
      else if (FieldType.INT_TYPE == eType)
      {
        int iValue = 0;
        err = int.TryParse(Value, out iValue) ? RDBWrite(rdbHandle, ref iValue, (short)(sizeof(Int32))) : (short)-99;
      }
      else if (FieldType.INT16_TYPE == eType)
      {
        short sValue = 0;
        err = short.TryParse(Value, out sValue) ? RDBWrite(rdbHandle, ref sValue, (short)(sizeof(short))) : (short)-99;
      }
      else
      {
        err = -99;
      }
    }
    return err;
  }

  /// <summary>
  /// Writes the channel's "String Value" field. A positive long-string maximum selects the
  /// long-string write; 0 or less selects the plain string write. Returns -1 when the lookup fails.
  /// </summary>
  public static short RDBGetHandleWriteStr(string ChanName, string Value)
  {
    int iDBHandle = -1;
    short FieldType = 0;
    short iRetVal = -1;

    if (0 == RDBGetHandle(ChanName, "String Value", ref FieldType, ref iDBHandle))
    {
      int iStrLen = RDB.RDBGetLongStringMaxLen(ChanName);
      if (0 < iStrLen)
        iRetVal = RDBWriteLongString(iDBHandle, Value, iStrLen);
      else
        iRetVal = RDBWrite(iDBHandle, Value);
    }
    return iRetVal;
  }

  /// <summary>
  /// Read counterpart of RDBGetHandleWriteStr. Returns "" when the lookup fails, and on the plain
  /// string path the read's error code is not returned.
  /// </summary>
  public static string RDBGetHandleReadStr(string ChanName)
  {
    int iDBHandle = -1;
    short FieldType = -1;
    string sRetVal = "";

    if (0 == RDBGetHandle(ChanName, "String Value", ref FieldType, ref iDBHandle))
    {
      int iStrLen = RDB.RDBGetLongStringMaxLen(ChanName);

      if (0 < iStrLen)
        sRetVal = RDBReadLongString(iDBHandle, iStrLen);
      else
        RDBRead(iDBHandle, out sRetVal);

    }
    return sRetVal;
  }

  /// <summary>
  /// Targets the "Pending dEU" field, not "dEU", and returns -1 when the lookup fails.
  /// </summary>
  public static short RDBGetHandleWriteDouble(string ChanName, double Value)
  {
    int iDBHandle = -1;
    short FieldType = 0;
    short iRetVal = -1;

    if (0 == RDBGetHandle(ChanName, "Pending dEU", ref FieldType, ref iDBHandle))
    {
      iRetVal = RDBWriteDouble(iDBHandle, ref Value);
    }
    return iRetVal;
  }


    /// <summary> Connect to the remote db machine. Must always call
    /// RDBConnect first. </summary>
    public static short RDBConnect(string MachineName)
    {
        // Only a successful connect refreshes MaxStrLength and drops the cached names, so the next
        // ChannelNames read lists the newly connected database.
        short ret = _RDBConnect(MachineName);
        if (ret == 0)
        {
          MaxStrLength = RDBGetMaxStrLength();
          _ChannelNames = null;
        }

        return ret;
    }

    /// <summary> Connect to the remote db machine. Must always call
    /// RDBConnect first. </summary>
    public static short RDBConnectEx(string MachineName)
    {
      // Same success handling as RDBConnect.
      short ret = _RDBConnectEx(MachineName);
      if (ret == 0)
      {
        MaxStrLength = RDBGetMaxStrLength();
        _ChannelNames = null;
      }

      return ret;
    }

    /// <summary> Get a handle for the field on the channel,
    /// then use this handle to call RDBRead or RDBWrite. </summary>
    public static short RDBGetHandleEx(string ChanName, string FieldName, ref FieldType returnType, ref short FieldLen,
        ref Int32 rdbHandle)
    {
        short ftype=0;
        // The short local makes this call bind to the private native overload. returnType is
        // assigned even when ret is nonzero.
        short ret = RDBGetHandleEx(ChanName, FieldName, ref ftype, ref FieldLen, ref rdbHandle);
        returnType = (FieldType)ftype;
        return ret;
    }



    /// <summary>
    /// Filled lazily by ChannelNames. Both connect wrappers and ClearChannelNamesCache set it back
    /// to null to force a reload.
    /// </summary>
    static string[] _ChannelNames = null;

    /// <summary> string array of all channel names </summary>
    public static string[] ChannelNames
    {
      get
      {
        if (_ChannelNames == null)
        {
          // Capacity assumes each name fits in MaxStrLength characters; for example, 200 channels
          // with MaxStrLength 64 gives a 12800-character buffer.
          StringBuilder sb = new StringBuilder(MaxStrLength * RDBGetNumChannels());
          Int32 lenReturn = 0;
          Int32 countReturn = 0;
          // The names come back as one string separated by the tab character (9), which the split
          // below relies on.
          RDB.RDBListStrings32("Channel Name", sb, ref lenReturn, ref countReturn, sb.Capacity, (char)9);


          // An empty result from the native side splits into a one-element array holding an empty
          // string.
          _ChannelNames = sb.ToString().Split(new char[] { (char)9 });
        }

        return _ChannelNames;
      }
    }

    /// <summary>
    /// Forces the next ChannelNames read to query the database again, for example after channels
    /// are added, renamed or removed.
    /// </summary>
    public static void ClearChannelNamesCache()
    {
      _ChannelNames = null;
    }


  /// <summary> convert label field to string </summary>
  public static string GetLabelField(float Value)
    {
        // The cast truncates toward zero: 2.7 becomes 2 and gives "Customer Name", -0.5 becomes 0,
        // and any result outside 0..3 falls back to "Channel Name".
        Int32 f = (Int32)Value;
        if (0 <= f && f < LabelFields.Length)
            return LabelFields[f];
        return "Channel Name";
    }

  /// <summary>
  /// Returns false when there is no '['. With bModifyName, psName is cut at the '[' before the
  /// index is checked, so the name is shortened even if the index then fails to parse. With a null
  /// pointer, finding '[' is enough. Otherwise a ']' must follow and the text between must parse as
  /// an int: "Pump[3]" gives 3 (and "Pump" when modifying), while "Pump[x]" returns false.
  /// </summary>
  private unsafe static bool _RDBParseIndexedName(ref string psName, Int32* piArrayIndex, bool bModifyName = false)
  {
    Int32 iBrace = psName.IndexOf("[");
    if (-1 == iBrace)
      return false;
    // sName keeps the full text so the index can still be parsed after psName is truncated.
    string sName = psName;
    if (bModifyName)
      psName = psName.Substring(0, iBrace);
    if (null == piArrayIndex)
      return true;
    Int32 iEndBrace = sName.IndexOf("]", iBrace);
    Int32 iArrIdx = 0;
    if (-1 == iEndBrace || !int.TryParse(sName.Substring(iBrace + 1, iEndBrace - iBrace - 1), out iArrIdx))
      return false;
    *piArrayIndex = iArrIdx;
    return true;
  }

  /// <summary>
  /// Passes a null pointer, so only the presence of '[' is tested and the suffix is optionally
  /// stripped; no index is parsed.
  /// </summary>
  public unsafe static bool RDBParseIndexedName(ref string psName, bool ModifyName = false)
  {
    Int32* pArrayIndex = null;
    return _RDBParseIndexedName(ref psName, pArrayIndex, ModifyName);
  }

  /// <summary>
  /// psName is a by-value parameter here, so ModifyName changes only the local copy and never the
  /// caller's string. ArrayIndex is written only on success.
  /// </summary>
  public unsafe static bool RDBParseIndexedName(string psName, ref Int32 ArrayIndex, bool ModifyName = false)
  {
    Int32 iArrayIndex = -1;
    Int32* pArrayIndex = &iArrayIndex;
    bool bResult = _RDBParseIndexedName(ref psName, pArrayIndex, ModifyName);
    if (bResult)
      ArrayIndex = iArrayIndex;
    return bResult;
  }

  /// <summary>
  /// Inverse of the parse: ("Pump", 3) gives "Pump[3]", while any negative index, such as ("Pump",
  /// -1), gives "Pump".
  /// </summary>
  public static void RDBCreateIndexedName(string psName, Int32 iArrayIndex, out string psNameOut)
  {
    if (0 <= iArrayIndex)
      psNameOut = string.Format("{0}[{1}]", psName, iArrayIndex);
    else
      psNameOut = psName;
  }

  /// <summary>
  /// The callback receives the text between delimiters and sets Value to its replacement; leaving
  /// Value null keeps the token unchanged.
  /// </summary>
  public delegate void ReplaceChannelDelegate(string Name, ref string Value, object data);

  /// <summary>
  /// Scans left to right, handing each delimited name to func and splicing in the returned value.
  /// Scanning resumes after the inserted text, so delimiters inside a replacement are not expanded
  /// again, and a token with no closing delimiter ends the scan. Example: "T=%&lt;A&gt;% C", with
  /// func giving "21.5" for A, becomes "T=21.5 C".
  /// </summary>
  public static string ReplaceChannelValuesEx(string Src, string BeginDelim, string EndDelim, ReplaceChannelDelegate func, object data)
  {
    int nStart = Src.IndexOf(BeginDelim);
    if (nStart < 0)
      return Src;
    string s = Src;
    int nCopyStart = 0;

    while (true)
    {
      int nEnd = s.IndexOf(EndDelim, nStart);
      if (nEnd <= 0)
        break;
      string Name = s.Substring(nStart + BeginDelim.Length, nEnd - (nStart + BeginDelim.Length));

      string Value = null;
      func(Name, ref Value, data);

      if (Value != null)
      {
        s = s.Substring(0, nStart) + Value + s.Substring(nEnd + EndDelim.Length);
        nCopyStart = nStart + Value.Length;
      }
      else
      {
        // For a token left unresolved, the scan jumps past its closing delimiter so the same token
        // is not handed to func again.
        nCopyStart = nEnd + EndDelim.Length;
      }

      int nNewStart = s.IndexOf(BeginDelim, nCopyStart);
      if (nNewStart < 0)
        break;
      nStart = nNewStart;
    }

    return s;
  }

  /// <summary>
  /// Cache entry resolved once by Init. It keeps the handle to read and how to format the value, so
  /// GetValue needs no further lookups.
  /// </summary>
  class ReplaceChannelValuesInfo
  {
    [Flags]
    public enum ChanType
    {
      None = 0x00,
      Array = 0x01,
      String = 0x02,
    };

    public ChanType nChanType = ChanType.None;
    public Int32 iHandle = -1;
    public Int32 nDecimalPoint = 0;
    public Int32 nLongStringMaxLen = 0;

    public bool Init(string Name)
    {
      // Only names without '[' get the Array flag, so a name that already has an index is never
      // indexed again.
      if (WinBC.IsArrayChannel(Name))
      {
        if (Name.IndexOf('[') < 0)
          nChanType |= ChanType.Array;
      }

      short FieldType = -1;
      // A "String Value" field marks a string channel. Otherwise "dEU" is used as a number, and
      // "Decimal Point" sets how many digits GetValue prints. Init returns true in every case.
      if (RDB.RDBGetHandle(Name, "String Value", ref FieldType, ref iHandle) == 0)
      {
        nChanType |= ChanType.String;
        nLongStringMaxLen = RDBGetLongStringMaxLen(Name);
      }
      else if (RDB.RDBGetHandle(Name, "dEU", ref FieldType, ref iHandle) == 0)
      {
        float dec = 0;
        // Decimal Point is read as a float and truncated; if the read fails, the value stays 0 and
        // numbers print with no decimals.
        RDBGetHandleRead(Name, "Decimal Point", ref dec);
        nDecimalPoint = (int)dec;
      }

      return true;
    }

    /// <summary>
    /// Returns "???" while iHandle is -1. Numbers use the "F" format with nDecimalPoint digits in
    /// the current culture: with 2 digits, 3.14159 becomes "3.14".
    /// </summary>
    public string GetValue()
    {
      string s = "???";

      if (iHandle == -1)
        return s;

      if (nChanType.HasFlag(ChanType.String))
      {
        // A long-string maximum of 0 or less means a plain string field.
        if (0 >= nLongStringMaxLen)
          RDBRead(iHandle, out s);
        else
          s = RDBReadLongString(iHandle, nLongStringMaxLen);
        return s;
      }

      double dNewValue = 0;
      short retLength = 0;
      RDBRead(iHandle, ref dNewValue, ref retLength, sizeof(double));
      s = dNewValue.ToString("F" + nDecimalPoint.ToString());

      return s;
    }
  }

  /// <summary>
  /// Caches one entry per name, including element names such as "Pump[2]", until Reset clears the
  /// dictionary under a lock on it.
  /// </summary>
  public static class ChannelValuesReplacer
  {
    static Dictionary<string, ReplaceChannelValuesInfo> _mapReplaceInfo = new Dictionary<string, ReplaceChannelValuesInfo>();

    public static void Reset()
    {
      lock (_mapReplaceInfo)
      {
        _mapReplaceInfo.Clear();
      }
    }

    public static string GetValue(string Name, Int32 ArrayIndex)
    {
      ReplaceChannelValuesInfo info = null;
      if (_mapReplaceInfo.ContainsKey(Name))
      {
        info = _mapReplaceInfo[Name];
      }
      else
      {
        info = new ReplaceChannelValuesInfo();
        if (info.Init(Name))
          _mapReplaceInfo.Add(Name, info);
        else
          Debug.Assert(false);
      }

      // Only an index above 0 on an array-flagged base entry switches to the element entry.
      // ("Pump", 2) reads "Pump[2]", while an index of 0 or -1 reads the base name.
      if (0 < ArrayIndex && info.nChanType.HasFlag(ReplaceChannelValuesInfo.ChanType.Array))
      {
        Name = Name + "[" + ArrayIndex.ToString() + "]";
        if (!_mapReplaceInfo.ContainsKey(Name))
        {
          info = new ReplaceChannelValuesInfo();
          if (info.Init(Name))
            _mapReplaceInfo.Add(Name, info);
        }
        else
        {
          info = _mapReplaceInfo[Name];
        }
      }

      return info.GetValue();
    }
  }

  /// <summary>
  /// Default form: "%&lt;" and "&gt;%" delimiters with index -1, so array channels are read by
  /// their base name.
  /// </summary>
  public static string ReplaceChannelValues(string Src) => ReplaceChannelValues(Src, "%<", ">%", -1);

  public static string ReplaceChannelValues(string Src, string BeginDelim, string EndDelim, int ArrayIndex)
  {
    // The array index travels through the data argument as a boxed int and is unboxed in the
    // callback.
    return ReplaceChannelValuesEx(Src, BeginDelim, EndDelim, (string Name, ref string Value, object data) =>
    {
      int index = (int)data;
      Value = ChannelValuesReplacer.GetValue(Name, index);
    }, ArrayIndex);
  }

  /// <summary>
  /// Reads the "Channel Type" field as a 16-bit value; returns -1 if the lookup fails or the read
  /// returns -1.
  /// </summary>
  public static short GetChannelType(string channelName)
  {
    short ret = -1;
    short rdbType = -1;
    Int32 rdbHandle = -1;
    if (0 == RDBGetHandle(channelName, "Channel Type", ref rdbType, ref rdbHandle))
    {
      short iLength = sizeof(short);
      if (-1 == RDBRead(rdbHandle, ref ret, ref rdbType, iLength))
        ret = -1;
    }
    return ret;
  }

  /// <summary>
  /// Built on the first IsChanReadOnly call, with names compared ignoring case.
  /// </summary>
  static HashSet<string> _readOnlyChannels = null;

  /// <summary>
  /// True only when the "String Value" lookup succeeds and the handle it yields is not -1.
  /// </summary>
  public static bool IsChanString(string channelName)
  {
    if (string.IsNullOrEmpty(channelName))
      return false;
    bool isStr = false;
    Int32 iHandle = -1;
    short FieldType = -1;
    if (0 == RDB.RDBGetHandle(channelName, "String Value", ref FieldType, ref iHandle))
      isStr = -1 != iHandle;
    return isStr;
  }

  /// <summary>
  /// Reads the chosen label field into a 128-character builder. Falls back to the channel name when
  /// the read fails or returns empty text.
  /// </summary>
  public static string GetChannelDisplayLabel(string channame, string strLabelField)
  {
    string strReturn = channame;
    StringBuilder sb = new StringBuilder(128);
    if (RDBGetHandleRead(channame, strLabelField, sb) == 0 && sb.Length > 0)
      strReturn = sb.ToString();
    return strReturn;
  }

  /// <summary>
  /// "UserName" and "GroupName", in any letter case, count as read-only without a query. For any
  /// other name, a successful "Read Only" read decides, and exactly 1.0 means read-only. If that
  /// read fails, the fixed set is consulted, which gives false for such names.
  /// </summary>
  public static bool IsChanReadOnly(string Name)
  {
    if (!string.IsNullOrEmpty(Name))
    {
      if (null == _readOnlyChannels)
      {
        _readOnlyChannels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        _readOnlyChannels.Add("UserName");
        _readOnlyChannels.Add("GroupName");
      }
      if (!_readOnlyChannels.Contains(Name))
      {
        float dValue = -1.0f;
        if (RDBGetHandleRead(Name, "Read Only", ref dValue) == 0)
          return 1.0f == dValue;
      }
      return _readOnlyChannels.Contains(Name);
    }

    return false;
  }

  /// <summary>
  /// Passes three 64-character builders. The ref outputs are assigned only on success, so on
  /// failure the caller's values stay unchanged.
  /// </summary>
  public static bool CASSplitParamName(string ParamName, ref string Alias, ref string Calc, ref string Stat)
  {
    StringBuilder sbAlias = new StringBuilder(64);
    StringBuilder sbCalc = new StringBuilder(64);
    StringBuilder sbStat = new StringBuilder(64);
    bool success = RDB._RDBCASSplitNameToAlias(ParamName, sbAlias, sbAlias.Capacity, sbCalc, sbCalc.Capacity, sbStat, sbStat.Capacity);
    if (success)
    {
      Alias = sbAlias.ToString();
      Calc = sbCalc.ToString();
      Stat = sbStat.ToString();
    }
    return success;
  }
}
}
