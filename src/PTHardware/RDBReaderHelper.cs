/*
 * Reads many RDB handles of one field type in a single batch. Callers register handles with
 * AddHandle, which returns a slot index, and then call ReadMany once per scan. On the first read,
 * Alloc pins a snapshot of the handles and a value buffer of ElementSize bytes per slot. The
 * native read fills that buffer, and typed subclasses decode one slot at a time through GetValue
 * and Value. Adding a handle after allocation frees the buffers, so the next ReadMany allocates
 * again at the new size. Locking on aHandles serializes all buffer access, and CheckReadTimer
 * throttles how often a read really happens.
 */
using Console.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Console.Shared
{
    /// <summary>
    /// Create returns the subclass that matches an RDB.FieldType. Each subclass fixes ElementSize
    /// and how a slot is decoded.
    /// </summary>
    public abstract class RDBReaderHelper
    {
        /// <summary>
        /// Address of the pinned Values array. It is IntPtr.Zero while nothing is allocated, and
        /// the GetValue methods check for that.
        /// </summary>
        public IntPtr pValues = IntPtr.Zero;
        internal IntPtr pHandles = IntPtr.Zero;

        internal int ElementSize;
        internal byte[] Values;
        internal GCHandle ValuesHandle;

        internal int[] Handles;
        internal GCHandle HandlesHandle;

        /// <summary>
        /// The master list of registered handles and the lock object for every method. The position
        /// of a handle in this list is its slot index in Values.
        /// </summary>
        internal List<int> aHandles = new List<int>();

        private RDB.FieldType _ft;

        //scanning rate options
        private enum ScanRateMultiplier
        {
            /// <summary>
            /// ONCE reads only on the first call, FAST on every call and SLOW on every tenth call,
            /// through CheckReadTimer.
            /// </summary>
            ONCE = 0,
            FAST = 1,
            SLOW = 10,
        }

        /// <summary>
        /// Created lazily and shared by all instances. Field names that are not in the map default
        /// to SLOW.
        /// </summary>
        private static Dictionary<string, int> s_mapFieldScanRateMultiplier;
        protected int _scantime_multiplier = 1;
        protected int _scancnt = 0;

        public RDBReaderHelper(int _ElementSize)
        {
            ElementSize = _ElementSize;
        }

        /// <summary>
        /// Releases the pinned GCHandles. Without this, the arrays would stay pinned in memory.
        /// </summary>
        ~RDBReaderHelper()
        {
            Free();
        }


        public abstract object Value(int iIndex);

        public RDB.FieldType FieldType
        {
            get { return _ft; }
        }


        /// <summary>
        /// Returns null for field types not listed. A fieldSize of -1 makes the string reader use
        /// RDB.MaxStrLength. circuitIndex is passed only to the limit reader.
        /// </summary>
        public static RDBReaderHelper Create(RDB.FieldType fieldType, int iScanTimeMultiplier = 1, int fieldSize = -1, int circuitIndex = -1)
        {
            RDBReaderHelper rdb = null;
            switch (fieldType)
            {
                case RDB.FieldType.STRING_TYPE:
                    rdb = new RDBStringReader(fieldSize);
                    break;

                case RDB.FieldType.VOA_LIMIT_TYPE:
                    rdb = new RDBLimitChannelReader(circuitIndex);
                    break;

                case RDB.FieldType.INT_TYPE:
                    rdb = new RDBIntReader();
                    break;

                case RDB.FieldType.INT16_TYPE:
                    rdb = new RDBShortReader();
                    break;

                case RDB.FieldType.FLOAT_TYPE:
                    rdb = new RDBFloatReader();
                    break;

                case RDB.FieldType.DOUBLE_TYPE:
                    rdb = new RDBDoubleReader();
                    break;
            }

            if (rdb != null)
            {
                rdb._ft = fieldType;
            }

            return rdb;
        }

        public static void SetScanRateMultiplier(string sField, int iScanMultiplier)
        {
            if (s_mapFieldScanRateMultiplier == null)
            {
                InitScanMultiplers();
            }

            s_mapFieldScanRateMultiplier[sField] = iScanMultiplier;
        }

        public static int GetScanRateMultiplier(string sField)
        {
            if (s_mapFieldScanRateMultiplier == null)
            {
                InitScanMultiplers();
            }

            int iScanMultiplier;

            if (!s_mapFieldScanRateMultiplier.TryGetValue(sField, out iScanMultiplier))
            {
                iScanMultiplier = (int)ScanRateMultiplier.SLOW;
            }

            return iScanMultiplier;
        }

        private static void InitScanMultiplers()
        {
            if (s_mapFieldScanRateMultiplier == null)
            {
                // The map is assigned before the calls below, so SetScanRateMultiplier finds it
                // non-null and does not start initialization again.
                s_mapFieldScanRateMultiplier = new Dictionary<string, int>();

                int iScanMultiplier;

                //fast
                iScanMultiplier = (int)ScanRateMultiplier.FAST;
                SetScanRateMultiplier("dEU", iScanMultiplier);
                SetScanRateMultiplier("EU", iScanMultiplier);
                SetScanRateMultiplier("Raw Value", iScanMultiplier);
                SetScanRateMultiplier("String Value", iScanMultiplier);
                SetScanRateMultiplier("Limits Active", iScanMultiplier);
                SetScanRateMultiplier("Limit Status", iScanMultiplier);
                SetScanRateMultiplier("Data Quality Status", iScanMultiplier);

                //slow
                iScanMultiplier = (int)ScanRateMultiplier.SLOW;
                SetScanRateMultiplier("Units Label", iScanMultiplier);
                SetScanRateMultiplier("Customer Name", iScanMultiplier);
                SetScanRateMultiplier("Alias", iScanMultiplier);
                SetScanRateMultiplier("Low Limit", iScanMultiplier);
                SetScanRateMultiplier("Low Warning", iScanMultiplier);
                SetScanRateMultiplier("High Warning", iScanMultiplier);
                SetScanRateMultiplier("High Limit", iScanMultiplier);
                SetScanRateMultiplier("Low Limit Action", iScanMultiplier);
                SetScanRateMultiplier("Low Warning Action", iScanMultiplier);
                SetScanRateMultiplier("High Warning Action", iScanMultiplier);
                SetScanRateMultiplier("High Limit Action", iScanMultiplier);
                SetScanRateMultiplier("Low Limit Ignore Time", iScanMultiplier);
                SetScanRateMultiplier("High Limit Ignore Time", iScanMultiplier);
                SetScanRateMultiplier("Low EU", iScanMultiplier);
                SetScanRateMultiplier("High EU", iScanMultiplier);
                SetScanRateMultiplier("Low Rail", iScanMultiplier);
                SetScanRateMultiplier("High Rail", iScanMultiplier);
                SetScanRateMultiplier("Order", iScanMultiplier);
                SetScanRateMultiplier("C0", iScanMultiplier);
                SetScanRateMultiplier("C1", iScanMultiplier);
                SetScanRateMultiplier("C2", iScanMultiplier);
                SetScanRateMultiplier("C3", iScanMultiplier);
                SetScanRateMultiplier("C4", iScanMultiplier);
                SetScanRateMultiplier("C5", iScanMultiplier);
                SetScanRateMultiplier("C6", iScanMultiplier);



                //once only
                iScanMultiplier = (int)ScanRateMultiplier.ONCE;
                SetScanRateMultiplier("Channel Name", iScanMultiplier);
                SetScanRateMultiplier("Module Name", iScanMultiplier);
                SetScanRateMultiplier("Channel Type", iScanMultiplier);
                SetScanRateMultiplier("Hardware Configuration", iScanMultiplier);
                SetScanRateMultiplier("Physical Channel", iScanMultiplier);
                SetScanRateMultiplier("Reference Junction", iScanMultiplier);
                SetScanRateMultiplier("Description", iScanMultiplier);
                SetScanRateMultiplier("Device Options", iScanMultiplier);
                SetScanRateMultiplier("Transport Delay", iScanMultiplier);
                SetScanRateMultiplier("Range Selection", iScanMultiplier);
                SetScanRateMultiplier("Filter Type", iScanMultiplier);
                SetScanRateMultiplier("User Defined", iScanMultiplier);
                SetScanRateMultiplier("Statistical Window", iScanMultiplier);
                SetScanRateMultiplier("Minimum", iScanMultiplier);
                SetScanRateMultiplier("Maximum", iScanMultiplier);
                SetScanRateMultiplier("Mean", iScanMultiplier);
                SetScanRateMultiplier("Stable", iScanMultiplier);
                SetScanRateMultiplier("Unstable Reason", iScanMultiplier);
                SetScanRateMultiplier("Stable", iScanMultiplier);
                SetScanRateMultiplier("Std Deviation", iScanMultiplier);
                SetScanRateMultiplier("Stable", iScanMultiplier);
                SetScanRateMultiplier("Slope", iScanMultiplier);
            }
        }

        /// <summary>
        /// Returns the slot index. With ReuseDuplicates, a handle already in the list returns its
        /// existing slot. Example: for handles [5,9], AddHandle(9) gives 1, while
        /// AddHandle(9,false) gives 2. Growing the list after allocation frees the buffers, because
        /// they are sized to the old count.
        /// </summary>
        public int AddHandle(int Handle, bool ReuseDuplicates = true)
        {
            int i = -1;
            lock (aHandles)  //lock this function
            {
                if (ReuseDuplicates)
                {
                    int iindex = aHandles.IndexOf(Handle);

                    if (iindex >= 0)
                        return iindex;
                }

                aHandles.Add(Handle);
                i = aHandles.Count - 1;

                if (IntPtr.Zero != pValues)
                    Free();
            }

            return i;
        }

        public void Clear()
        {
            lock (aHandles)
            {
                aHandles.Clear();
                Free();
            }
        }

        /// <summary>
        /// Snapshots the list and pins both arrays. It ends with a nested ReadMany, which passes
        /// through CheckReadTimer again and so advances _scancnt a second time. The Monitor lock is
        /// re-entrant, so the nested call does not block.
        /// </summary>
        protected virtual void Alloc()
        {
            lock (aHandles)  //lock this function
            {
                Handles = aHandles.ToArray();
                HandlesHandle = GCHandle.Alloc(Handles, GCHandleType.Pinned);
                pHandles = HandlesHandle.AddrOfPinnedObject();

                Values = new byte[ElementSize * Handles.Length];
                ValuesHandle = GCHandle.Alloc(Values, GCHandleType.Pinned);
                pValues = ValuesHandle.AddrOfPinnedObject();

                ReadMany();
            }
        }

        /// <summary>
        /// The null checks make repeated calls harmless. GCHandle.Free on a handle that was already
        /// freed would throw InvalidOperationException.
        /// </summary>
        public virtual void Free()
        {
            lock (aHandles)
            {
                if (Handles != null)
                {
                    HandlesHandle.Free();
                    Handles = null;
                    pHandles = IntPtr.Zero;
                }

                if (Values != null)
                {
                    ValuesHandle.Free();
                    Values = null;
                    pValues = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Reads the pinned snapshot, so it works only after ReadMany has allocated it.
        /// </summary>
        public int Handle(int iIndex)
        {
            return Handles[iIndex];
        }

        /// <summary>
        /// Returns 0 both when the call is throttled and when the native read returns 0. The
        /// buffers are allocated on first use.
        /// </summary>
        public int ReadMany()
        {
            int rc = 0;

            if (!CheckReadTimer())
                return 0;

            lock (aHandles)
            {
                if (IntPtr.Zero == pHandles)
                    Alloc();

                if (IntPtr.Zero != pHandles)
                {
                    rc = ReadManyInternal();
                }
            }

            return rc;
        }

        protected virtual int ReadManyInternal()
        {
            long lipcnt = 0;
            return RDB.RDBReadMany64(pHandles, Handles.Length, 
                pValues, ref lipcnt, 0);
        }

        public int ScanTimeMultiplier
        {
            get
            {
                return _scantime_multiplier;
            }
            set
            {
                _scantime_multiplier = value;
            }
        }

        /// <summary>
        /// Example with multiplier 10: the calls at counts 0, 10 and 20 read, and the others skip.
        /// A multiplier of 0 reads only at count 0.
        /// </summary>
        private bool CheckReadTimer()
        {
            bool bRun = _scantime_multiplier == 0 ? _scancnt == 0 : _scancnt % _scantime_multiplier == 0;

            _scancnt++;

            return bRun;
        }
    }

    #region DOUBLE

    /// <summary>
    /// Each slot is 8 bytes.
    /// </summary>
    public class RDBDoubleReader : RDBReaderHelper
    {
        public RDBDoubleReader() : base(8)
        {
        }

        protected override int ReadManyInternal()
        {
            int lipcnt = 0;
            return RDB.RDBReadDoubleMany(pHandles, Handles.Length, pValues, ref lipcnt);
        }

        public double GetValue(int Index)
        {
            double result = 0;
            unsafe
            {
                lock (aHandles)
                {
                    if (IntPtr.Zero != pValues)
                    {
                        // Pointer arithmetic on double* moves Index*8 bytes.
                        double* pvalue = (double*)pValues + Index;
                        result = *(pvalue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// An index of -1 gives null instead of a number.
        /// </summary>
        public override object Value(int Index)
        {
            return (-1 == Index) ? null : (object)GetValue(Index);
        }

        /// <summary>
        /// Reads the same 8 bytes as raw bits without converting them. For example, a stored 1.0
        /// reads back as 0x3FF0000000000000.
        /// </summary>
        public UInt64 ValueUInt64(int Index)
        {
            UInt64 result = 0;
            unsafe
            {
                lock (aHandles)
                {
                    if (IntPtr.Zero != pValues)
                    {
                        ulong* pulvalue = (ulong*)pValues;
                        result = *(pulvalue + Index);
                    }
                }
            }

            return result;
        }

        public Int64 ValueInt64(int Index)
        {
            Int64 result = 0;
            unsafe
            {
                lock (aHandles)
                {
                    if (IntPtr.Zero != pValues)
                    {
                        long* plvalue = (long*)pValues;
                        result = *(plvalue + Index);
                    }
                }
            }

            return result;
        }
    }

    #endregion DOUBLE

    #region FLOAT

    public class RDBFloatReader : RDBReaderHelper
    {
        /// <summary>
        /// Each slot holds a 4-byte float.
        /// </summary>
        public RDBFloatReader() : base(sizeof(float))
        {
        }

        public unsafe float GetValue(int Index)
        {
            lock (aHandles)
            {
                return (IntPtr.Zero == pValues) ? 0 : *((float*)pValues + Index);
            }
        }

        public override object Value(int Index)
        {
            return (-1 == Index) ? null : (object)GetValue(Index);
        }
    }

    #endregion FLOAT

    #region INT

    public class RDBIntReader : RDBReaderHelper
    {
        /// <summary>
        /// Each slot holds a 4-byte integer.
        /// </summary>
        public RDBIntReader() : base(4)
        {
        }

        public unsafe int GetValue(int Index)
        {
            lock (aHandles)
            {
                return (IntPtr.Zero == pValues) ? 0 : *((Int32*)pValues + Index);
            }
        }

        public override object Value(int Index)
        {
            return (-1 == Index) ? null : (object)GetValue(Index);
        }

    }

    #endregion INT

    #region SHORT

    public class RDBShortReader : RDBReaderHelper
    {
        /// <summary>
        /// Slots are 32 bits wide even though the result is Int16.
        /// </summary>
        public RDBShortReader() : base(4)
        {
        }

        public unsafe Int16 GetValue(int Index)
        {
            lock (aHandles)
            {
                // In the default unchecked context, the cast keeps the low 16 bits, so 70000
                // becomes 4464.
                return (Int16)((IntPtr.Zero != pValues) ? *((Int32*)pValues + Index) : 0);
            }
        }

        public override object Value(int Index)
        {
            return (-1 == Index) ? null : (object)GetValue(Index);
        }
    }

    #endregion SHORT

    #region STRING

    public class RDBStringReader : RDBReaderHelper
    {
        string[] StringValues;

        /// <summary>
        /// A size of -1 selects RDB.MaxStrLength bytes for the shared read buffer.
        /// </summary>
        public RDBStringReader(int size) : base(-1 == size ? RDB.MaxStrLength : size) { }

        /// <summary>
        /// Allocates a single buffer of ElementSize bytes that is reused for every handle, plus one
        /// decoded string per handle. Unlike the base Alloc, it does not start a read itself.
        /// </summary>
        protected override void Alloc()
        {
            Handles = aHandles.ToArray();
            HandlesHandle = GCHandle.Alloc(Handles, GCHandleType.Pinned);
            pHandles = HandlesHandle.AddrOfPinnedObject();

            Values = new byte[ElementSize];
            ValuesHandle = GCHandle.Alloc(Values, GCHandleType.Pinned);
            pValues = ValuesHandle.AddrOfPinnedObject();

            StringValues = new string[aHandles.Count];
        }

        protected override int ReadManyInternal()
        {
            int rc = 0;
            Encoding enc = Encoding.GetEncoding(0);
            int nStrLen;
            short nStrLenRead;

            for (int i = 0; i < Handles.Length; i++)
            {
                nStrLenRead = 0;
                // Each handle is read separately, because the pinned buffer holds only one string
                // at a time.
                short nReadRc = RDB.RDBRead(Handles[i], pValues, ref nStrLenRead, (short)Values.Length);

                if (0 == nReadRc)
                {
                    // The string ends at the first zero byte or after nStrLenRead bytes. Example:
                    // "AB\0" with 5 bytes read gives "AB".
                    for (nStrLen = 0; nStrLen < nStrLenRead; nStrLen++)
                    {
                        if (0 == Values[nStrLen])
                        {
                            break;
                        }
                    }

                    // Encoding.GetEncoding(0) decodes with the system's default code page.
                    StringValues[i] = enc.GetString(Values, 0, nStrLen);
                }
                else
                {
                    // A failed read leaves that slot's earlier string in place. The last nonzero
                    // code is returned.
                    rc = nReadRc;
                }
            }

            return rc;
        }

        public string GetValue(int iIndex)
        {
            lock (aHandles)
            {
                // Returns null before the first read and for indexes out of range.
                return (null == StringValues || iIndex < 0 || iIndex >= StringValues.Length) ? null : StringValues[iIndex];
            }
        }

        public override object Value(int iIndex)
        {
            return GetValue(iIndex);
        }
    }

    #endregion STRING

    #region VOA LIMIT CHANNEL

    /// <summary>
    /// Mixes live handles with fixed constants that take their own slots. All slots are doubles,
    /// read one handle at a time.
    /// </summary>
    public class RDBLimitChannelReader : RDBDoubleReader
    {
        private int circuitIndex = -1;

        /// <summary>
        /// Maps a slot index to the constant that AddFixedValue stored for it.
        /// </summary>
        Dictionary<int, double> _FixedValues = new Dictionary<int, double>();
        /// <summary>
        /// True while the fixed constants still have to be copied into a newly allocated buffer.
        /// </summary>
        bool _InitFixed = true;

        public RDBLimitChannelReader(int circuitIndex)
        {
            this.circuitIndex = circuitIndex;
        }

        public override void Free()
        {
            base.Free();
            // AddHandle also calls Free when it grows the list, and slot indexes stay valid then.
            // So the constants are dropped only once no handles remain, as after Clear. A new
            // buffer is zeroed, so _InitFixed is set again to copy the constants back in.
            if (0 == aHandles.Count)
                _FixedValues.Clear();
            _InitFixed = true;
        }

        public int AddFixedValue(double dValue)
        {
            // Each constant gets a slot of its own, marked by handle -1. Duplicates are not
            // merged, because every slot needs its own value.
            int idx = AddHandle(-1, false);
            _FixedValues.Add(idx, dValue);

            return idx;
        }

        protected override int ReadManyInternal()
        {
            int rc = 0;
            for (int iIndex = 0; iIndex < Handles.Length; iIndex++)
            {
                int iHandle = Handles[iIndex];
                double dValue = 0;
                unsafe
                {
                    double* pdValue = (double*)pValues + iIndex;
                    if (-1 != iHandle)
                    {
                        short nRead = 0;
                        short nReadRc = RDB.RDBRead(iHandle, ref dValue, ref nRead, (short)sizeof(double));
                        if (0 == nReadRc)
                            *pdValue = dValue;
                        else
                            rc = nReadRc;
                    }
                    else if (_InitFixed)
                    {
                        // Fixed slots are written only on the first read after each allocation,
                        // then kept as they are.
                        if (_FixedValues.TryGetValue(iIndex, out dValue))
                        {
                            *pdValue = dValue;
                        }
                    }
                }
            }

            _InitFixed = false;

            return rc;
        }
    }

    #endregion VOA LIMIT CHANNEL

}
