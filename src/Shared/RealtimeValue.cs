/*
 * Wraps one named channel of the RDB realtime database for display and operator input. Create
 * trims the name and runs Init, which resolves handles either for a string value or for a double
 * value plus its units label, decimal point, the global LimitStatus channel, flags and the sixteen
 * RTField attribute fields; Create returns null when Init fails. Each refresh calls OnUpdateData,
 * or OnUpdateDataBuffered for circular-buffer points, which caches the value, tracks its minimum
 * and maximum and batch-reads the attribute fields. Display members convert the cached engineering
 * value through the gain and offset chosen by UpdateUnits and format it with a precision-derived
 * format string, while the Write overloads push values back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Text;
using Console.Shared;
namespace Console.Shared
{
	public class RealtimeValue
	{
		/// <summary>
		/// Static readers shared by every instance, so handles from all channels are read in one
		/// batch; the properties return null in design mode, which leaves the per-instance reader
		/// indexes at -1.
		/// </summary>
		protected static RDBDoubleReader _SharedDoubleReader = new Console.Shared.RDBDoubleReader();
		public static RDBDoubleReader SharedDoubleReader
		{
			get { return Console.Shared.AppInfo.DesignMode ? null : _SharedDoubleReader; }
		}
		protected static RDBStringReader _SharedStringReader = new Console.Shared.RDBStringReader(RDB.RDBGetMaxStrLength());
		public static RDBStringReader SharedStringReader
		{
			get { return Console.Shared.AppInfo.DesignMode ? null : _SharedStringReader; }
		}
		public static char NumericFormatType = 'F';
		public static char NumericFormatTypeSci = 'E';
		/// <summary>
		/// Read once, when the type is first used; decides whether ValidateInput clamps an
		/// out-of-range value or returns an error message.
		/// </summary>
		public static bool ClipInputValue = INI.ReadBOOL("APClipInputValue", true);

		public enum LimitStatus : int { OK = 0, BROKEN_WARNING_LO = 1, BROKEN_WARNING_HI = 2, BROKEN_CRITICAL_LO = 3, BROKEN_CRITICAL_HI = 4 }

		/// <summary>
		/// AddField passes each Description to the database as a field name, and each numeric value
		/// is the position of that field in _ReaderFields, so the order here must match the loop in
		/// Init. Count has no description and only bounds that loop.
		/// </summary>
		public enum RTField : int
		{
			[System.ComponentModel.Description("Low Limit")]
			LowLimit = 0,
			[System.ComponentModel.Description("Low Warning")]
			LowWarning = 1,
			[System.ComponentModel.Description("High Warning")]
			HighWarning = 2,
			[System.ComponentModel.Description("High Limit")]
			HighLimit = 3,
			[System.ComponentModel.Description("Low EU")]
			LowEU = 4,
			[System.ComponentModel.Description("High EU")]
			HighEU = 5,
			[System.ComponentModel.Description("Limits Active")]
			LimitsActive = 6,
			[System.ComponentModel.Description("Limit Status")]
			LimitStatus = 7,
			[System.ComponentModel.Description("Data Quality Status")]
			DataQualityStatus = 8,
			[System.ComponentModel.Description("Data Quality Low")]
			DataQualityLow = 9,
			[System.ComponentModel.Description("Data Quality High")]
			DataQualityHigh = 10,
			[System.ComponentModel.Description("Data Quality Active")]
			DataQualityActive = 11,
			[System.ComponentModel.Description("Mean")]
			Mean = 12,
			[System.ComponentModel.Description("Maximum")]
			Maximum = 13,
			[System.ComponentModel.Description("Minimum")]
			Minimum = 14,
			[System.ComponentModel.Description("Std Deviation")]
			StdDeviation = 15,
			Count = 16,
		}

		protected string _StringValue;
		protected string _Name = "";
		protected double _dEU;
		/// <summary>
		/// Minimum starts very high and maximum very low so the first sample read replaces both.
		/// </summary>
		protected double _dEUmin = 1.0E+30;
		public double DisplayValueMin => UnitsConvert(_dEUmin);
		protected double _dEUmax = -1.0E+30;
		public double DisplayValueMax => UnitsConvert(_dEUmax);
		protected double _UnitsGain = 1.0;
		protected double _UnitsOffset = 0.0;
		protected string _UnitsDefault = "";
		protected string _UnitsDisplay = "";
		protected string _NameDisplay = "";
		protected int _PrecisionDefault = 2;
		protected int _PrecisionDisplay = 2;
		private string _UserUnits = "";
		protected string _NumericFormat = "F2";
		protected string _NumericFormatSci = "E2";
		/// <summary>
		/// Holds the value of the global LimitStatus channel, refreshed in OnUpdateData;
		/// LimitsActive needs it above 0.5.
		/// </summary>
		protected double _GlobalLimitStatus;

		/// <summary>
		/// AUTO falls back to the channel's Decimal Point value; every other member is used
		/// directly as the digit count.
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(EnumDescriptionConverter))]
		public enum PRECISION_TYPE : int
		{
			[DescriptionLocalized(typeof(Console.Shared.Resources), "AUTO")]
			AUTO = -1,
			[System.ComponentModel.Description("0")]
			ZERO = 0,
			[System.ComponentModel.Description("1")]
			ONE,
			[System.ComponentModel.Description("2")]
			TWO,
			[System.ComponentModel.Description("3")]
			THREE,
			[System.ComponentModel.Description("4")]
			FOUR,
			[System.ComponentModel.Description("5")]
			FIVE,
			[System.ComponentModel.Description("6")]
			SIX,
			[System.ComponentModel.Description("7")]
			SEVEN,
			[System.ComponentModel.Description("8")]
			EIGHT,
		}
		PRECISION_TYPE _PrecisionType = PRECISION_TYPE.AUTO;

		/// <summary>
		/// Non-AUTO values are passed as the unit system index to GetUnitConvertInfo; AUTO reads
		/// voSysDisplayUnitsType instead.
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(EnumDescriptionConverter))]
		public enum UNIT_SYSTEM_TYPE : int
		{
			[DescriptionLocalized(typeof(Console.Shared.Resources), "AUTO")]
			AUTO = -1,
			[System.ComponentModel.Description("SI")]
			SI = 0,
			[System.ComponentModel.Description("Metric")]
			METRIC,
			[System.ComponentModel.Description("English")]
			ENGLISH,
			[DescriptionLocalized(typeof(Console.Shared.Resources), "DEFAULT")]
			TDUNIT,
		}
		UNIT_SYSTEM_TYPE _UnitSystem = UNIT_SYSTEM_TYPE.AUTO;

		[System.ComponentModel.TypeConverter(typeof(EnumDescriptionConverter))]
		public enum LABEL_FIELD_TYPE : int
		{
			[DescriptionLocalized(typeof(Console.Shared.Resources), "AUTO")]
			AUTO = -1,
			[System.ComponentModel.Description("Channel Name")]
			CHANNEL_NAME = 0,
			[System.ComponentModel.Description("Alias")]
			ALIAS,
			[System.ComponentModel.Description("Customer Name")]
			CUSTOMER_NAME,
			[System.ComponentModel.Description("Module Name")]
			MODULE_NAME,
		}
		LABEL_FIELD_TYPE _LabelField = LABEL_FIELD_TYPE.AUTO;

		protected RDB.Flags _Flags;
		public RDB.Flags Flags => _Flags;
		public bool IsBigInt => _Flags.HasFlag(RDB.Flags.UINT64) || _Flags.HasFlag(RDB.Flags.INT64);

		protected int _nLongStrMaxLen;
		/// <summary>
		/// -1 means the point has no circular buffer; IsBuffered and OnUpdateDataBuffered test
		/// this.
		/// </summary>
		protected int _CircBufferHandle = -1;
		protected bool _bCASWorX = false;
		protected bool _bFormatSci = false;
		public bool IsBuffered => (-1 != _CircBufferHandle);
		protected bool _ResetMinMax;

		protected int _iGlobalBufferInstance = -1;
		/// <summary>
		/// Setting a new instance drops the old buffer handle first, so a negative value or a
		/// failed lookup leaves the point unbuffered.
		/// </summary>
		public int GlobalBufferInstance {
			get { return _iGlobalBufferInstance; }
			set
			{
				if (_iGlobalBufferInstance != value)
				{
					_CircBufferHandle = -1;
					_iGlobalBufferInstance = value;
					if (0 <= _iGlobalBufferInstance)
					{
						_CircBufferHandle = RDB.GBMReadChannelHandle(_iGlobalBufferInstance, _Name);
						if (-1 == _CircBufferHandle) //support source buffered points using "post" algorithm
						{
							// When no buffer channel matches the name, the point's "Channel Name"
							// field is read and the lookup is retried with that name; if the field
							// is missing, h stays -1 and so does the handle.
							int h = -1;
							short dummy = -1;
							RDB.RDBGetHandle(_Name, "Channel Name", ref dummy, ref h);
							string sAliasedChannel = null;
							if (-1 != h)
							{
								RDB.RDBRead(h, out sAliasedChannel);
							}
							if (null != sAliasedChannel)
							{
								_CircBufferHandle = RDB.GBMReadChannelHandle(_iGlobalBufferInstance, sAliasedChannel);
							}
						}
					}
				}
			}
		}



		/// <summary>
		/// Returns null for a name that is empty after trimming or for any channel Init cannot
		/// resolve.
		/// </summary>
		public static RealtimeValue Create(string sName, int iGlobalBufferInstance = -1)
		{
			var rv = new RealtimeValue(sName.Trim());
			if (rv.Init(iGlobalBufferInstance))
				return rv;
			return null;
		}


		public class ClipRange
		{
			public double Max;
			public double Min;
			public ClipRange(double dMin, double dMax)
			{
				Min = dMin;
				Max = dMax;
			}
		}

		/// <summary>
		/// A null reader with index -1 marks an attribute field that could not be resolved;
		/// GetFieldValue returns null for it.
		/// </summary>
		private struct RTFieldReaderInfo
		{
			public int _idx;
			public RDBReaderHelper _rdr;
			public RTFieldReaderInfo(RDBReaderHelper rdr, int idx)
			{
				this._idx = idx;
				this._rdr = rdr;
			}
		}
		/// <summary>
		/// One batch reader per database field type, shared by all attribute fields of that type.
		/// </summary>
		Dictionary<RDB.FieldType, RDBReaderHelper> _Readers = new Dictionary<RDB.FieldType, RDBReaderHelper>();
		List<RTFieldReaderInfo> _ReaderFields = new List<RTFieldReaderInfo>(16);
		protected int _hStringValue = -1;
		protected int _hStringValueIndex = -1;
		protected int _hDoubleValue = -1;
		protected int _hDoubleValueIndex = -1;
		protected int _hDoubleValueWrite = -1;
		protected int _hGlobalLimitStatus = -1;
		protected int _hGlobalLimitStatusIndex = -1;
		/// <summary>
		/// Scratch buffer reused by UpdateUnits, UpdateLabel and Init; each clears it after copying
		/// out a result.
		/// </summary>
		StringBuilder sbScratch = new StringBuilder(RDB.MaxStrLength);

		private RealtimeValue(string name)
		{
			_Name = name;
			DisplayAsTime = false;
		}
		public string GetName()
		{
			return _Name;
		}

		/// <summary>
		/// Returns "" when the member has no Description, as for Count.
		/// </summary>
		string GetFieldName(RTField idx)
		{
			string sName = "";
			var fieldInfo = idx.GetType().GetField(idx.ToString());
			var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (attributes.Length > 0)
				sName = attributes[0].Description;

			return sName;
		}

		public string Label => _NameDisplay;

		/// <summary>
		/// If the requested units cannot be converted from the default units, the override is
		/// dropped and the conversion is rebuilt for the current unit system.
		/// </summary>
		public string UserUnits
		{
			get { return _UserUnits; }
			set
			{
				_UserUnits = value;
				if (!UpdateUnits(_iDisplayUnitsType))
				{
					_UserUnits = "";
					UpdateUnits(_iDisplayUnitsType);
				}
			}
		}
		public string Units => _UnitsDisplay;
		/// <summary>
		/// A string channel returns its text; a missing value returns RMISS_TEXT; "-----" only
		/// appears when no numeric value can be given.
		/// </summary>
		public string Value
		{
			get
			{
				double dVal = default(double);
				if (null != _StringValue)
					return _StringValue;

				if (GetDisplayValue(ref dVal))
				{
					if (RDB.RMISS == dVal)
					{
						return RDB.RMISS_TEXT;
					}
					if (DisplayAsTime)
					{
						// Example: 3725.5 seconds gives h=1, m=(3725 % 3600)/60=2, s=5.5, shown as
						// "01:02:05.5".
						int h = (int)(dVal / 3600.0f);
						int m = (int)(((int)dVal) % 3600) / 60;
						double s = dVal - h * 3600 - m * 60;
						return string.Format("{0:00}:{1:00}:{2:##00.0}", h, m, s);

					}
					return dVal.ToString(NumericFormat);
				}
				return "-----";
			}
		}
		/// <summary>
		/// Reads the field as a float with units conversion applied; a missing field or a wrong
		/// type yields 0.
		/// </summary>
		public double GetDisplayValue(RTField field)
		{
			var fl = (float)0;
			GetFieldValue(field, ref fl, true);
			return fl;
		}
		public bool FormatScientific
		{
			get { return _bFormatSci; }
			set { _bFormatSci = value; }
		}

		/// <summary>
		/// Either "F" or "E" followed by the current digit count, such as "F2" or "E2".
		/// </summary>
		public string NumericFormat => _bFormatSci ? _NumericFormatSci : _NumericFormat;

		public bool LimitsActive
		{
			get
			{
				float flLimitsActive = default(float);
				// True only when the field read succeeds, the channel's own flag is above 0.5 and
				// the global LimitStatus value is above 0.5.
				return GetFieldValue(RTField.LimitsActive, ref flLimitsActive, false) && (_GlobalLimitStatus > 0.5 && flLimitsActive > 0.5f);
			}
		}

		public bool DataQualityActive
		{
			get
			{
				float active = default(float);
				return GetFieldValue(RTField.DataQualityActive, ref active) && 0.5f < active;
			}
		}
		public PRECISION_TYPE Precision
		{
			get { return _PrecisionType; }
			set
			{
				_PrecisionType = value;
				// Example: AUTO with a default precision of 3 gives _PrecisionDisplay 3 and
				// formats "F3" and "E3"; FOUR gives "F4" and "E4".
				_PrecisionDisplay = (int)((PRECISION_TYPE.AUTO == value) ? (PRECISION_TYPE)(_PrecisionDefault) : value);
				_NumericFormat = string.Format("{0}{1}", NumericFormatType, _PrecisionDisplay);
				_NumericFormatSci = string.Format("{0}{1}", NumericFormatTypeSci, _PrecisionDisplay);
			}
		}

		/// <summary>
		/// AUTO takes the value's current format, or "F2" when rv is null; any other precision
		/// builds a fixed format, so FIVE gives "F5".
		/// </summary>
		public static string GetNumericFormat(RealtimeValue rv, PRECISION_TYPE precision)
		{
			string sFmt = "F2";
			if (precision == PRECISION_TYPE.AUTO)
			{
				if (rv != null)
					sFmt = rv.NumericFormat;
			}
			else
			{
				sFmt = NumericFormatType.ToString() + ((int)precision).ToString();
			}
			return sFmt;
		}
		public int PrecisionDisplay => _PrecisionDisplay;

		int _iDisplayUnitsType = 3; //default to display in same units as database file (inch-lbm)
		/// <summary>
		/// With user units set and a fixed system, the index is left unchanged, because UpdateUnits
		/// uses the user override in that case.
		/// </summary>
		public UNIT_SYSTEM_TYPE UnitSystem
		{
			get { return _UnitSystem; }
			set
			{
				_UnitSystem = value;
				int unitIdx = (int)_UnitSystem;
				if (_UnitSystem == UNIT_SYSTEM_TYPE.AUTO)
				{
					float display_type = 3; //default to display in same units as database file (inch-lbm)
					var res = RDB.RDBGetHandleRead("voSysDisplayUnitsType", "EU", ref display_type);
					_iDisplayUnitsType = (int)display_type;

				}
				else if (string.IsNullOrEmpty(_UserUnits))
				{
					_iDisplayUnitsType = unitIdx;
				}
				UpdateUnits(_iDisplayUnitsType);
			}
		}
		public LABEL_FIELD_TYPE LabelField
		{
			get { return _LabelField; }
			set
			{
				_LabelField = value;
				string sLabelField = GetLabelField(_LabelField);
				if (!string.IsNullOrEmpty(sLabelField))
					UpdateLabel(sLabelField);
			}
		}

		/// <summary>
		/// AUTO asks the database for voSysDisplayLabelType and maps it through RDB.GetLabelField;
		/// it returns "" if that read fails.
		/// </summary>
		public static string GetLabelField(LABEL_FIELD_TYPE _LabelField)
		{
			EnumDescriptionConverter edconv = new EnumDescriptionConverter(typeof(LABEL_FIELD_TYPE));
			string sLabelField = "";
			if (LABEL_FIELD_TYPE.AUTO == _LabelField)
			{
				float flType = default(float);
				if (RDB.RDBGetHandleRead("voSysDisplayLabelType", "EU", ref flType) == 0)
				{
					sLabelField = RDB.GetLabelField(flType);
				}
			}
			else
			{
				sLabelField = edconv.ConvertToString(_LabelField);
			}
			return sLabelField;
		}

		public bool DisplayAsTime { get; set; }
		public void ResetMinMax() { _ResetMinMax = true; }
		/// <summary>
		/// Example: with gain 1.8 and offset 32, an engineering value of 100 displays as 212.
		/// </summary>
		public double UnitsConvert(double dValue) { return (_UnitsGain * dValue) + _UnitsOffset; }

		/// <summary>
		/// Returns false and leaves the argument unchanged for string channels.
		/// </summary>
		public bool GetRawValue(ref double dRawValue)
		{
			if (null != _StringValue)
				return false;
			dRawValue = _dEU;
			return true;
		}
		public bool GetDisplayValue(ref double dValue)
		{
			if (null != _StringValue)
				return false;
			dValue = UnitsConvert(_dEU);
			return true;
		}
		protected ulong _uliEU;
		public ulong ValueUInt64 => _uliEU;
		protected long _liEU;
		public long ValueInt64 => _liEU;
		/// <summary>
		/// Example: an unsigned value of 255 gives "0x00000000000000FF" in hex or "255" otherwise;
		/// "" when neither 64-bit flag is set.
		/// </summary>
		public string GetValueBigInt(bool bHex)
		{
			var res = "";
			if (Flags.HasFlag(RDB.Flags.UINT64))
			{
				res = bHex ? ("0x" + _uliEU.ToString("X16")) : _uliEU.ToString("G");
			}
			else if (Flags.HasFlag(RDB.Flags.INT64))
			{
				res = bHex ? ("0x" + _liEU.ToString("X16")) : _liEU.ToString("G");
			}
			return res;
		}
		public string FormatValue(double dValue)
		{
			// Any value at or above RMISS is shown as the missing-value text.
			return ((RDB.RMISS <= dValue) ? RDB.RMISS_TEXT : dValue.ToString(NumericFormat));
		}

		protected string _UnitsDisplayActive = "";
		/// <summary>
		/// Without user units, the database chooses display units and factors for the unit system;
		/// with them, factors come from a direct default-to-user conversion. On failure the
		/// previous gain, offset and units stay in place. String channels always return false.
		/// </summary>
		public bool UpdateUnits(int toUnitSystem)
		{
			if (_StringValue != null)
				return false;
			bool bRes = false;
			if (string.IsNullOrEmpty(_UserUnits))
			{
				double gain = 1.0f;
				double offset = 0.0f;
				bRes = Console.Shared.ConsoleNativeUtil.GetUnitConvertInfo(_UnitsDefault, toUnitSystem, sbScratch, sbScratch.Capacity, ref gain, ref offset);
				if (bRes)
				{
					_UnitsGain = gain;
					_UnitsOffset = offset;
					_UnitsDisplay = sbScratch.ToString();
					sbScratch.Clear();
				}

			}
			else
			{ //User Units Override
				double gain = 1.0f;
				double offset = 0.0f;
				bRes = Console.Shared.ConsoleNativeUtil.GetConversionFactor(_UnitsDefault, _UserUnits, ref gain, ref offset);
				if (bRes)
				{
					_UnitsGain = gain;
					_UnitsOffset = offset;
					_UnitsDisplay = _UserUnits;
				}
			}
			return bRes;
		}

		/// <summary>
		/// Example: a channel named "Pump[3]" whose label field reads "Inlet" shows as "Inlet[3]";
		/// a label that already contains '[' is kept as read.
		/// </summary>
		public bool UpdateLabel(string toLabelField)
		{
			var bRes = RDB.RDBGetHandleRead(_Name, toLabelField, sbScratch) == 0;
			if (bRes)
			{
				_NameDisplay = sbScratch.ToString();
				var ch = _Name.IndexOf('[');
				if (-1 == _NameDisplay.IndexOf('[') && -1 != ch)
				{//preserve the indexing from channel name
					_NameDisplay += _Name.Substring(ch);
				}
				sbScratch.Clear();
			}
			return bRes;
		}

		/// <summary>
		/// Updates only the default formats; _PrecisionDisplay changes only when Precision is set.
		/// </summary>
		public bool UpdateDecimalPoints()
		{
			float flPrecision = default(float);
			var bRes = RDB.RDBGetHandleRead(_Name, "Decimal Point", ref flPrecision) == 0;
			if (bRes)
			{
				_PrecisionDefault = (int)flPrecision;
				_NumericFormat = string.Format("{0}{1}", NumericFormatType, _PrecisionDefault);
				_NumericFormatSci = string.Format("{0}{1}", NumericFormatTypeSci, _PrecisionDefault);
			}
			return bRes;
		}
		/// <summary>
		/// Always appends an entry, even on failure, so the list position keeps matching the
		/// RTField value.
		/// </summary>
		bool AddField(RTField idxField)
		{
			RTFieldReaderInfo rti = new RTFieldReaderInfo(null, -1);
			RDB.FieldType eType = RDB.FieldType.NO_TYPE;
			short fieldLen = 0;
			int hField = -1;
			string sField = GetFieldName(idxField);
			bool bRes = RDB.RDBGetHandleEx(_Name, sField, ref eType, ref fieldLen, ref hField) == 0;
			if (bRes)
			{
				RDBReaderHelper rdr = null;
				if (!_Readers.ContainsKey(eType))
				{
					rdr = RDBReaderHelper.Create(eType, 1, -1, -1);
					_Readers.Add(eType, rdr);
				}
				else
					rdr = _Readers[eType];
				var idx = rdr.AddHandle(hField, true);
				rti = new RTFieldReaderInfo(rdr, idx);
			}
			_ReaderFields.Add(rti);
			return bRes;
		}
		/// <summary>
		/// Resolves the string value first; only when that field is absent is the channel treated
		/// as numeric. Lists are cleared first so repeated calls do not duplicate reader entries.
		/// </summary>
		bool Init(int iGlobalBufferInstance)
		{
			if (string.IsNullOrEmpty(_Name))
				return false;
			_ReaderFields.Clear();
			_Readers.Clear();
			float flType = default(float);
			if (RDB.RDBGetHandleRead("voSysDisplayLabelType", "EU", ref flType) == 0)
			{
				UpdateLabel(RDB.GetLabelField(flType));
			}
			_hStringValueIndex = -1;
			_hDoubleValueIndex = -1;
			_hGlobalLimitStatusIndex = -1;
			RDB.FieldType eType = RDB.FieldType.NO_TYPE;
			short fieldLen = 0;
			bool bRes = RDB.RDBGetHandleEx(_Name, "String Value", ref eType, ref fieldLen, ref _hStringValue) == 0;
			if (bRes)
			{
				if (null != _SharedStringReader)
				{
					_hStringValueIndex = _SharedStringReader.AddHandle(_hStringValue);
				}
				// A positive long-string length makes OnUpdateData and Write(string) use the
				// long-string calls.
				_nLongStrMaxLen = RDB.RDBGetLongStringMaxLen(_Name);
			}
			else
			{
				short dEUSize = 0;
				float flPrecision = default(float);
				RDB.RDBGetHandle(_Name, "dEU", ref dEUSize, ref _hDoubleValue);
				bRes = (-1 != _hDoubleValue);
				if (bRes)
				{
					if (null != SharedDoubleReader)
					{
						_hDoubleValueIndex = SharedDoubleReader.AddHandle(_hDoubleValue);
					}
					// A missing Units Label makes Init fail for numeric channels.
					bRes = RDB.RDBGetHandleRead(_Name, "Units Label", sbScratch) == 0;
					if (bRes)
					{
						_UnitsDefault = sbScratch.ToString();
						// 4 remains the unit system index if the voSysDisplayUnitsType read fails.
						float display_type = 4;
						RDB.RDBGetHandleRead("voSysDisplayUnitsType", "EU", ref display_type);
						UpdateUnits((int)display_type);
						sbScratch.Clear();
					}
					// The Pending dEU handle is what Write(double) targets first.
					RDB.RDBGetHandle(_Name, "Pending dEU", ref dEUSize, ref _hDoubleValueWrite);
				}
				if (bRes)
				{
					bRes = RDB.RDBGetHandleRead(_Name, "Decimal Point", ref flPrecision) == 0;
					if (bRes)
					{
						_PrecisionDefault = (int)flPrecision;
						_NumericFormat = string.Format("{0}{1}", NumericFormatType, _PrecisionDefault);
						_NumericFormatSci = string.Format("{0}{1}", NumericFormatTypeSci, _PrecisionDefault);
					}
				}
				if (bRes)
				{
					// The global LimitStatus channel is required; without it Init fails and no
					// attribute fields are added.
					bRes = RDB.RDBGetHandle("LimitStatus", "dEU", ref dEUSize, ref _hGlobalLimitStatus) == 0;
					if (bRes && null != SharedDoubleReader)
					{
						_hGlobalLimitStatusIndex = SharedDoubleReader.AddHandle(_hGlobalLimitStatus);
					}
				}
				short flags = 0;
				// Flags are read even when earlier steps failed, and they choose the 64-bit paths
				// in OnUpdateData.
				if (RDB.RDBGetHandleRead(_Name, "Flags", ref flags) == 0)
				{
					_Flags = (RDB.Flags)flags;
				}
				// Attribute fields that cannot be resolved do not make Init fail.
				if (bRes)
				{
					for (int i = 0; i < (int)RTField.Count; i++)
						AddField((RTField)i);
				}
			}
			// A buffer is only attached after a successful Init.
			GlobalBufferInstance = (true == bRes) ? iGlobalBufferInstance : -1;
			return bRes;
		}

		/// <summary>
		/// Example: bits 0 with whichBit 3 becomes 8, and clearing bit 3 returns it to 0.
		/// </summary>
		protected void SetBit(ref int bits, int whichBit, bool bSet = true)
		{
			var mask = (1 << whichBit);
			if (bSet)
				bits |= mask;
			else
				bits &= ~mask;
		}

		/// <summary>
		/// Returns the boxed value from the field's batch reader, or null for string channels and
		/// unresolved fields.
		/// </summary>
		object GetFieldValue(RTField field)
		{
			if (this.IsString)
				return null;
			object res = null;
			var rrfi = _ReaderFields[(int)field];
			if (-1 != rrfi._idx)
			{
				if (null != rrfi._rdr)
				{
					res = rrfi._rdr.Value(rrfi._idx);
				}
			}
			return res;
		}
		/// <summary>
		/// Unboxing needs the exact stored type, so a field not stored as a float raises
		/// InvalidCastException and the method returns false with flValue 0.
		/// </summary>
		public bool GetFieldValue(RTField field, ref float flValue, bool bUnitsConvert = false)
		{
			bool bRes = true;
			flValue = 0.0f;
			try
			{
				var val = this.GetFieldValue(field);
				if (null != val)
				{
					flValue = (float)val;
					if (bUnitsConvert)
					{
						flValue = (float)UnitsConvert(flValue);
					}
				}
			}
			catch (System.InvalidCastException)
			{
				bRes = false;
			}
			return bRes;
		}
		/// <summary>
		/// Returns false if the field is not stored as a short; a missing field gives 0 and true.
		/// </summary>
		public bool GetFieldValue(RTField field, ref short siValue)
		{
			bool bRes = true;
			siValue = 0;
			try
			{
				var val = this.GetFieldValue(field);
				if (null != val)
				{
					siValue = (short)GetFieldValue(field);
				}
			}
			catch (System.InvalidCastException)
			{
				bRes = false;
			}
			return bRes;
		}
		/// <summary>
		/// Returns "----" with true when the field is missing, and false if it is not stored as a
		/// string.
		/// </summary>
		public bool GetFieldValue(RTField field, ref string sValue)
		{
			bool bRes = true;
			sValue = "----";
			try
			{
				var val = this.GetFieldValue(field);
				if (null != val)
				{
					sValue = (string)GetFieldValue(field);
				}
			}
			catch (System.InvalidCastException)
			{
				bRes = false;
			}
			return bRes;
		}
		/// <summary>
		/// Refreshes the cached value and runs one batch read per field-type reader; returns false
		/// if any of those reads reports a nonzero status.
		/// </summary>
		public bool OnUpdateData()
		{
			bool bRes = true;
			if (-1 != _hStringValue)
			{
				if (0 < _nLongStrMaxLen)
				{
					_StringValue = RDB.RDBReadLongString(_hStringValue, _nLongStrMaxLen);
				}
				else
				{
					if (_hStringValueIndex >= 0)
					{
						// Uses the shared batch result when registered and falls back to a direct
						// read when it gives null.
						_StringValue = _SharedStringReader.GetValue(_hStringValueIndex);
					}
					if (null == _StringValue)
					{
						RDB.RDBRead(_hStringValue, out _StringValue);
					}
				}
			}
			else if (-1 != _hDoubleValue)
			{
				if (_hDoubleValueIndex >= 0)
				{
					_dEU = SharedDoubleReader.GetValue(_hDoubleValueIndex);
					if (Flags.HasFlag(RDB.Flags.UINT64))
					{
						_uliEU = SharedDoubleReader.ValueUInt64(_hDoubleValueIndex);
					}
					else if (Flags.HasFlag(RDB.Flags.INT64))
					{
						_liEU = SharedDoubleReader.ValueInt64(_hDoubleValueIndex);
					}
				}
				else
				{
					RDB.RDBReadDouble(_hDoubleValue, ref _dEU);
				}

				// After ResetMinMax both extremes restart at the current value; otherwise each
				// sample only widens them.
				if (_ResetMinMax)
				{
					_dEUmin = _dEUmax = _dEU;
					_ResetMinMax = false;
				}
				else if (_dEU < _dEUmin)
				{
					_dEUmin = _dEU;
				}
				if (_dEU > _dEUmax)
				{
					_dEUmax = _dEU;
				}
				if (_hGlobalLimitStatusIndex >= 0)
				{
					_GlobalLimitStatus = SharedDoubleReader.GetValue(_hGlobalLimitStatusIndex);
				}
				else
				{
					RDB.RDBReadDouble(_hGlobalLimitStatus, ref _GlobalLimitStatus);
				}
			}
			foreach (var rdr in _Readers.Values)
			{
				if (0 != rdr.ReadMany())
					bRes = false;
			}
			return bRes;
		}
		/// <summary>
		/// A zero seconds value reads every buffered point; otherwise only points after the given
		/// time. Returns the number of points read, or 0 when not buffered.
		/// </summary>
		public int OnUpdateDataBuffered(uint CircBufferSecsLast, uint CircBufferNanoSecsLast, int nPoints, IntPtr CircBuffPtr)
		{
			if (false == IsBuffered)
				return 0;
			int ncount = 0;
			OnUpdateData();
			if (CircBufferSecsLast != 0)
			{
				RDB.GBMReadChannelSince(_CircBufferHandle, CircBufferSecsLast, CircBufferNanoSecsLast, nPoints, ref ncount, CircBuffPtr);
			}
			else
			{
				RDB.GBMReadChannelAll(_CircBufferHandle, nPoints, ref ncount, CircBuffPtr);
			}
			return ncount;
		}
		public bool Write(double dValue, bool CopyToEU = true)
		{
			bool bRes = false;
			if (-1 != _hDoubleValueWrite)
			{
				// Undoes the display conversion. Example: with gain 1.8 and offset 32, a display
				// value of 212 is written as (212 - 32) / 1.8 = 100.
				var dEU = (dValue - _UnitsOffset) / _UnitsGain;
				bRes = RDB.RDBWriteDouble(_hDoubleValueWrite, ref dEU) == 0;
				if (bRes && CopyToEU)
				{
					bRes = RDB.RDBWriteDouble(_hDoubleValue, ref dEU) == 0;
				}
			}
			return bRes;
		}

		/// <summary>
		/// 64-bit values are written as 8 bytes straight to the dEU handle, without units
		/// conversion.
		/// </summary>
		public bool Write(ulong uliValue, bool CopyToEU = true)
		{
			bool bRes = false;
			if (-1 != _hDoubleValue)
			{
				bRes = RDB.RDBWrite(_hDoubleValue, ref uliValue, (short)8) == 0;
			}
			return bRes;
		}
		public bool Write(long liValue, bool CopyToEU = true)
		{
			bool bRes = false;
			if (-1 != _hDoubleValue)
			{
				bRes = RDB.RDBWrite(_hDoubleValue, ref liValue, (short)8) == 0;
			}
			return bRes;
		}

		/// <summary>
		/// Without a ClipRange, the bounds are the channel's Low EU and High EU in display units.
		/// Returns null when the value is accepted or clamped, or a formatted error message
		/// otherwise.
		/// </summary>
		public string ValidateInput(ref double dValue, ClipRange cr = null)
		{
			string sValidation = null;
			double dRealtime_ClipMin;
			double dRealtime_ClipMax;
			if (null == cr)
			{
				float fl = 0;
				this.GetFieldValue(RTField.LowEU, ref fl, true);
				dRealtime_ClipMin = fl;
				this.GetFieldValue(RTField.HighEU, ref fl, true);
				dRealtime_ClipMax = fl;
			}
			else
			{
				dRealtime_ClipMin = cr.Min;
				dRealtime_ClipMax = cr.Max;
			}

			// When both bounds are 0 any value counts as out of range; with clipping on, it is
			// clamped to 0.
			if (dValue < dRealtime_ClipMin || dValue > dRealtime_ClipMax || ((0.0 == dRealtime_ClipMin) && (0.0 == dRealtime_ClipMax)))
			{
				if (ClipInputValue)
				{
					if (dValue >= dRealtime_ClipMax)
					{
						dValue = dRealtime_ClipMax;
					}
					if (dValue <= dRealtime_ClipMin)
					{
						dValue = dRealtime_ClipMin;
					}
				}
				else
				{
					sValidation = string.Format(Shared.Resources.ERROR_INPUT_OUT_OF_RANGE, dRealtime_ClipMin, dRealtime_ClipMax);
				}
			}
			return sValidation;
		}

		public bool WriteInput(double dValue, ClipRange cr = null)
		{
			// Writes only when validation returns no message, so a clamped value is written in its
			// clamped form.
			var bRes = string.IsNullOrEmpty(ValidateInput(ref dValue, cr));
			if (bRes)
			{
				bRes = Write(dValue);
			}
			return bRes;
		}
		/// <summary>
		/// Long-string channels go through RDBWriteLongString with their maximum length; others use
		/// a plain string write.
		/// </summary>
		public bool Write(string sValue)
		{
			bool bRes = false;
			if (_nLongStrMaxLen > 0)
			{
				bRes = RDB.RDBWriteLongString(_hStringValue, sValue, _nLongStrMaxLen) == 0;
			}
			else
				bRes = RDB.RDBWrite(_hStringValue, sValue) == 0;
			return bRes;
		}
		public bool IsString => -1 != _hStringValue;

		/// <summary>
		/// Example: with a default precision of 2 the threshold is 0.005, so 1.004 and 1.008 differ
		/// but 1.004 and 1.006 do not.
		/// </summary>
		public bool AreDiff(double v1, double v2)
		{
			return Math.Abs(v1 - v2) > 0.5d * Math.Pow(10d, -_PrecisionDefault);
		}

		/// <summary>
		/// Re-reads the Units Label and assigns UnitSystem to itself so its setter rebuilds the
		/// units conversion.
		/// </summary>
		public void UpdateDefaultUnits()
		{
			StringBuilder sb = new StringBuilder(33);
			RDB.RDBGetHandleRead(_Name, "Units Label", sb);
			_UnitsDefault = sb.ToString();
			this.UnitSystem = _UnitSystem;
		}
	}
}
