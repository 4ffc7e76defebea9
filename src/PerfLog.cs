/*
 * Times named code sections with start/end pairs and reports the results both live, as values
 * written to RDB channels, and on demand as a tab-separated log file. Tags are lowercased so
 * lookups ignore case, and a counter is created on the first Start of its tag. A Total counter
 * starts with the very first Start and gives the base for percentages. Every access to the shared
 * counter map happens under a lock on it, and nothing happens unless AppInfo.PerfLogEnabled is
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Console.Shared;

namespace Console
{
	public static class PerfLog
	{
		
		/// <summary>
		/// Accumulates time over repeated Start/Stop runs of one stopwatch and tracks the shortest
		/// and longest single run.
		/// </summary>
		private class Counter
		{
			public string name;
			public System.Diagnostics.Stopwatch stopwatch;
			public TimeSpan tsLast;
			public long nIntervals;
			public long tIntervalMax_us, tIntervalMin_us;

            /// <summary>
            /// A handle still at -1 after the constructor is skipped when Stop publishes values.
            /// </summary>
            int iRDBWriteHandleTotalTime = -1;
            int iRDBWriteHandleFreq = -1;
            int iRDBWriteHandleDeltaTime = -1;
            int iRDBWriteHandleCounts = -1;
            int iRDBWriteHandleMinTime = -1;
            int iRDBWriteHandleMaxTime = -1;

            public Counter(string namein)
			{
				name = namein;
				stopwatch = new System.Diagnostics.Stopwatch();
				
				tsLast = new TimeSpan();
				nIntervals = 0;
				// Min and max start at the opposite extremes, so the first run sets both.
				tIntervalMax_us = Int64.MinValue;
				tIntervalMin_us = Int64.MaxValue;

                Int16 subs = -1;
                RDB.RDBGetHandle("voSysPerf" + namein + ".t", "Pending dEU", ref subs, ref this.iRDBWriteHandleTotalTime);
                RDB.RDBGetHandle("voSysPerf" + namein + ".f", "Pending dEU", ref subs, ref this.iRDBWriteHandleFreq);
                RDB.RDBGetHandle("voSysPerf" + namein + ".d", "Pending dEU", ref subs, ref this.iRDBWriteHandleDeltaTime);
                RDB.RDBGetHandle("voSysPerf" + namein + ".n", "Pending dEU", ref subs, ref this.iRDBWriteHandleCounts);
                RDB.RDBGetHandle("voSysPerf" + namein + ".l", "Pending dEU", ref subs, ref this.iRDBWriteHandleMinTime);
                RDB.RDBGetHandle("voSysPerf" + namein + ".h", "Pending dEU", ref subs, ref this.iRDBWriteHandleMaxTime);
            }

			public void Start() 
			{
				stopwatch.Start();
			}

            public long Stop()
            {
                stopwatch.Stop();

                // Subtracting the elapsed total at the previous Stop leaves only the latest run;
                // for example, 10 ms before and 12.5 ms now gives 2500 us.
                TimeSpan ts = stopwatch.Elapsed - tsLast;
                long tInterval_us = ts.Ticks / 10; /* 100 ns ticks to microseconds */
                if (tInterval_us > tIntervalMax_us)
                    tIntervalMax_us = tInterval_us;
                if (tInterval_us < tIntervalMin_us)
                    tIntervalMin_us = tInterval_us;

                tsLast = stopwatch.Elapsed;
                nIntervals++;

                if (-1 != iRDBWriteHandleTotalTime)
                {
                    // Published values are in seconds, except the run count and the frequency in
                    // runs per second; a 2500 us run gives a frequency of 400.
                    double v = stopwatch.ElapsedMilliseconds / 1000.0;
                    RDB.RDBWriteDouble(iRDBWriteHandleTotalTime, ref v);
                }
                if (-1 != iRDBWriteHandleDeltaTime)
                {
                    double v = tInterval_us / 1000000.0;
                    RDB.RDBWriteDouble(iRDBWriteHandleDeltaTime, ref v);
                }
                if (-1 != iRDBWriteHandleFreq)
                {
                    double v = tInterval_us > 0 ? 1000000.0 / tInterval_us : 0;
                    RDB.RDBWriteDouble(iRDBWriteHandleFreq, ref v);
                }
                if (-1 != iRDBWriteHandleCounts)
                {
                    double v = nIntervals;
                    RDB.RDBWriteDouble(iRDBWriteHandleCounts, ref v);
                }
                if (-1 != iRDBWriteHandleMinTime)
                {
                    double v = tIntervalMin_us / 1000000.0;
                    RDB.RDBWriteDouble(iRDBWriteHandleMinTime, ref v);
                }
                if (-1 != iRDBWriteHandleMaxTime)
                {
                    double v = tIntervalMax_us / 1000000.0;
                    RDB.RDBWriteDouble(iRDBWriteHandleMaxTime, ref v);
                }
                return tInterval_us;
            }

        }
		
		static bool Enabled => AppInfo.PerfLogEnabled;
		
		static Dictionary<string, Counter> _mapCounters = new Dictionary<string, Counter>();
		static Counter _ctrTotal = null;

		
		public static void Start(string tag)
		{
			if (!Enabled)
				return;

			Counter ctr = null;
			string name = tag.ToLower();
			lock(_mapCounters)
			{
				// The Total counter is keyed as "total", so Start("Total") reuses it.
				if (null == _ctrTotal)
				{
					_ctrTotal = new Counter("Total");
					_mapCounters.Add(_ctrTotal.name.ToLower(), _ctrTotal);
					_ctrTotal.stopwatch.Start();
				}

				if(!_mapCounters.ContainsKey(name))
				{
					ctr = new Counter(name);
					_mapCounters.Add(name, ctr);
				}
				else
					ctr = _mapCounters[name];
				
				ctr.Start();
			}
		}
		
		
		public static long End(string tag)
		{
			if (!Enabled)
				return 0;

			string sTag = tag.ToLower();
			long tInterval_us = 0;

			lock(_mapCounters)
			{
				try
				{
					// Ending a tag that was never started returns 0 instead of throwing.
					tInterval_us = _mapCounters[sTag].Stop();
				}
				catch(KeyNotFoundException) {}
			}
            return tInterval_us;
		}
		
		
		
		public static void Write(string sFileName = null)
		{
            if (!Enabled)
                return;

            if (string.IsNullOrEmpty(sFileName))
            {
                DateTime td = DateTime.Now;
                // The default name contains a double underscore, because the format string and the
                // date pattern each add one.
                sFileName = string.Format("{0}_{1}.perf.log", Assembly.GetEntryAssembly().GetName().Name, td.ToString("_yyyy_MM_dd_HHmmss"));
            }

            using StreamWriter w = new StreamWriter(INI.Read("Dummy", @"$SUPPORTDIR\Logs\" + sFileName, ""));


			w.WriteLine("Name\tElapsed (ms)\tElapsed (%)\tScan_avg (us)\tScan_min (us)\tScan_max (us)");
			
			lock(_mapCounters)
			{
				// Total is stopped so its elapsed time stays fixed while the rows are written;
				// this also counts as one of its runs and publishes its values before it restarts.
				_ctrTotal?.Stop();

				foreach(Counter ctr in _mapCounters.Values)
				{
					// Counters that never completed a run are left out; the average is the total
					// microseconds divided by the run count, so 30 ms over 12 runs gives 2500.
					if(ctr.nIntervals > 0)
						w.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
							ctr.name,
							ctr.stopwatch.Elapsed.TotalMilliseconds,
							ctr.stopwatch.Elapsed.TotalMilliseconds * 100.0 / _ctrTotal.stopwatch.Elapsed.TotalMilliseconds,
							ctr.stopwatch.Elapsed.Ticks / 10 / ctr.nIntervals,
							ctr.tIntervalMin_us,
							ctr.tIntervalMax_us
							);
				}

				_ctrTotal?.Start();
			}

			w.Close();
		}
	}
}
