/*
 * Writes per-thread debug logs as RTF files, keeping one LogStruct per managed thread id in a
 * shared sorted list. Start registers the calling thread, prunes old log files in the local
 * application data folder and opens a new file; most logging methods call Start themselves when
 * the current thread has no entry yet. BeginFunction and EndFunction push and pop a per-thread
 * stack of function records, and WriteLine, Write and WriteEndLine output is suppressed while the
 * innermost record's level exceeds DebugLevel. A DebugLevel of -1 turns all output off. Calls to
 * methods marked Conditional("DEBUG") are dropped from callers built without DEBUG; Error and Info
 * stay.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
namespace CYNORIA {
	public static class FWDebug {
		/// <summary>
		/// Captured once at class initialization; file names and BeginFunction start offsets on
		/// every thread are measured from it.
		/// </summary>
		private static DateTime m_BaseTime = DateTime.Now;


		// This section handles multi thread logs
		private class LogStruct {
			public List<DebugStruct> List = null;
			public StreamWriter Log = null;
			public string sIndent = "";
			public int iIndent = 0;
			public int ID;
		}

		/// <summary>
		/// Start never changes this list in place: it copies it, adds the new entry and swaps the
		/// reference under m_Lock.
		/// </summary>
		private static SortedList<int, LogStruct> m_Logs = new SortedList<int, LogStruct>();
		private static object m_Lock = new object();


		/// <summary>
		/// A message is written when its level is at most this value; -1 turns logging off.
		/// </summary>
		public static int DebugLevel {
			get {
				return m_Level;
			}
			set {
				m_Level = value;
			}
		}

		private static int m_Level = 1;

		public static int MaxNumberFiles {
			get {
				return m_MaxNumberFiles;
			}
			set {
				m_MaxNumberFiles = value;
			}
		}

		private static int m_MaxNumberFiles = 10;

		public static string AppVersion {
			get {
				return m_Assembly.GetName().Version.ToString();
			}
		}

		private static System.Reflection.Assembly m_Assembly;



		private class DebugStruct {
			public string FunctionName {
				get {
					return m_FunctionName;
				}
				set {
					m_FunctionName = value;
				}
			}

			private string m_FunctionName;

			public DateTime StartTime {
				get {
					return m_StartTime;
				}
				set {
					m_StartTime = value;
				}
			}

			private DateTime m_StartTime = DateTime.Now;

			public int DebugLevel {
				get {
					return m_Level;
				}
				set {
					m_Level = value;
				}
			}

			private int m_Level = 1;
		}

		/// <summary>
		/// The managed thread id, not a process id, so each thread gets its own log file.
		/// </summary>
		public static int ProcessID {
			get {
				return Thread.CurrentThread.ManagedThreadId;
			}
		}

		/// <summary>
		/// A second call on the same thread throws ArgumentException outside the try, because
		/// SortedList.Add rejects an existing key.
		/// </summary>
		public static void Start(int debugLevel) {
			DebugLevel = debugLevel;

			LogStruct ls = new LogStruct();
			ls.ID = ProcessID;

			lock (m_Lock) {
				SortedList<int, LogStruct> logs = new SortedList<int, LogStruct>(m_Logs);
				logs.Add(ls.ID, ls);
				m_Logs = logs;
			}
			string file = "Log_" + m_BaseTime.ToString("yyyy_MM_ddTHH_mm_ss") + "_" + ls.ID + ".rtf";
			try {
				string dir = string.Format("{0}/Selnenia Entertainment/My Ivy League Baby/Logs",
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				} else {
					// Deletes in GetFiles order until fewer than MaxNumberFiles remain: with 12
					// files and a limit of 10, three go (at counts 12, 11, 10) and 9 stay, so the
					// new file makes 10.
					string[] logs = Directory.GetFiles(dir, "Log_*.rtf");
					if (logs.Length >= MaxNumberFiles) {
						int num = 0;
						foreach (string s in logs) {
							if (logs.Length - num < MaxNumberFiles) {
								break;
							}
							File.Delete(s);
							++num;
						}
					}
				}
				_Start(string.Format("{0}/{1}", dir, file), ls);
			} catch (Exception) {

				// Any failure here turns logging off for every thread, although this thread's
				// entry was already added.
				DebugLevel = -1;
			}
		}
		/// <summary>
		/// Its color table defines the \cf1 to \cf5 used below as grey, navy, purple, green and
		/// red; the final Info finds the entry registered, so Start is not re-entered.
		/// </summary>
		private static void _Start(string file, LogStruct ls) {
			m_Assembly = Assembly.GetExecutingAssembly();
			ls.List = new List<DebugStruct>();
			if (File.Exists(file)) {
				File.Delete(file);
			}
			ls.Log = new StreamWriter(file);
			ls.Log.AutoFlush = true;
			ls.Log.WriteLine(@"{\rtf1\ansi{\fonttbl\f0\fswiss Courier New;}\f0");
			ls.Log.WriteLine(@"{\colortbl ;\red128\green128\blue128;\red0\green0\blue128;\red128\green0\blue128;\red0\green128\blue0;\red255\green0\blue0;}");
			ls.Log.WriteLine(@"\fs20\cf1--------------------------------------------------\par");
			ls.Log.WriteLine(@"Start time: " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + @"\par");
			ls.Log.WriteLine(@"--------------------------------------------------\cf0\par");

			Info("Version : " + AppVersion);
		}
		/// <summary>
		/// The closing brace ends the RTF group opened by {\rtf1; a thread with no entry gets
		/// KeyNotFoundException.
		/// </summary>
		public static void Stop() {
			if (DebugLevel > -1) {
				m_Logs[ProcessID].Log.WriteLine(@"\cf1==================================================\par");
				m_Logs[ProcessID].Log.WriteLine(@"  End time: " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + @"\par");
				m_Logs[ProcessID].Log.WriteLine(@"==================================================\cf0\par");
				m_Logs[ProcessID].Log.WriteLine(@"}");
				m_Logs[ProcessID].Log.Close();
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		private static void WriteIndent() {
			m_Logs[ProcessID].Log.Write(m_Logs[ProcessID].sIndent);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		private static void Indent() {
			m_Logs[ProcessID].iIndent++;
			m_Logs[ProcessID].sIndent += "   ";
		}
		[System.Diagnostics.Conditional("DEBUG")]
		private static void Unindent() {
			m_Logs[ProcessID].iIndent--;
			if (m_Logs[ProcessID].iIndent > 0) {
				m_Logs[ProcessID].sIndent = m_Logs[ProcessID].sIndent.Substring(0, m_Logs[ProcessID].iIndent * 3);
			} else {
				m_Logs[ProcessID].iIndent = 0;
				m_Logs[ProcessID].sIndent = "";
			}
		}
		/// <summary>
		/// The record is pushed even when its level is above DebugLevel, so EndFunction finds a
		/// match and text stays suppressed until then.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void BeginFunction(int debugLevel, string function) {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			lock (m_Logs) {
				DebugStruct s = new DebugStruct();
				s.FunctionName = function;
				s.DebugLevel = debugLevel;
				m_Logs[ProcessID].List.Add(s);

				if (s.DebugLevel <= DebugLevel) {
					m_Logs[ProcessID].Log.WriteLine(@"\cf0\b1--> \cf2" + function + @"\cf3 [Start  : " + (s.StartTime - m_BaseTime) + @"]\cf0\b0\par");
				}
			}
		}

		/// <summary>
		/// Does not call Start, so it needs an earlier BeginFunction on this thread; an empty stack
		/// fails at index -1.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void EndFunction() {
			if (DebugLevel == -1) {
				return;
			}

			lock (m_Logs) {
				DebugStruct s = m_Logs[ProcessID].List[m_Logs[ProcessID].List.Count - 1];

				m_Logs[ProcessID].List.Remove(s);
				if (s.DebugLevel <= DebugLevel) {
					m_Logs[ProcessID].Log.WriteLine(@"\cf0\b1<-- \cf2" + s.FunctionName + @"\cf4 [Elapsed: " + DateTime.Now.Subtract(s.StartTime) + @"]\cf0\b0\par");
				}
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void WriteLine(string s) {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			lock (m_Logs) {
				// Example: with DebugLevel 1 inside BeginFunction(2, ...), the line is dropped;
				// with no open function it is always written.
				if (m_Logs[ProcessID].List.Count == 0 || m_Logs[ProcessID].List[m_Logs[ProcessID].List.Count - 1].DebugLevel <= DebugLevel) {
					m_Logs[ProcessID].Log.WriteLine(s + @"\par");
				}
			}
		}

		/// <summary>
		/// Adds no \par, so the text joins the current RTF paragraph until WriteEndLine or
		/// WriteLine ends it.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void Write(string s) {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			lock (m_Logs) {
				if (m_Logs[ProcessID].List.Count == 0 || m_Logs[ProcessID].List[m_Logs[ProcessID].List.Count - 1].DebugLevel <= DebugLevel) {
					m_Logs[ProcessID].Log.WriteLine(s);
				}
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void WriteEndLine() {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			lock (m_Logs) {
				if (m_Logs[ProcessID].List.Count == 0 || m_Logs[ProcessID].List[m_Logs[ProcessID].List.Count - 1].DebugLevel <= DebugLevel) {
					m_Logs[ProcessID].Log.WriteLine(@"\par");
				}
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void WriteLine(bool b, string s) {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			lock (m_Logs) {
				if (m_Logs[ProcessID].List.Count == 0 || m_Logs[ProcessID].List[m_Logs[ProcessID].List.Count - 1].DebugLevel <= DebugLevel) {
					if (b) {
						m_Logs[ProcessID].Log.WriteLine(s + @"\par");
					}
				}
			}
		}

		// for funcitons in threads that arent called frequently
		private static void WriteTime() {
			m_Logs[ProcessID].Log.Write(DateTime.Now.ToString("HH:mm:ss fffff") + " ");
		}

		/// <summary>
		/// Not removed in non-DEBUG builds and not gated by level; only DebugLevel -1 stops it.
		/// </summary>
		public static void Error(string s) {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			WriteTime();
			m_Logs[ProcessID].Log.WriteLine(@"\cf5\b1ERROR- " + s + @"\cf0\b0\par");
		}

		/// <summary>
		/// Inner exceptions are logged first by recursion, so the deepest cause appears above its
		/// wrapper.
		/// </summary>
		public static void Error(Exception e) {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			if (e.InnerException != null) {
				Error(e.InnerException);
			}

			if (e.StackTrace != null) {
				// Backslashes would begin RTF control words, so they become slashes; newlines
				// become \par breaks.
				string stackTrace = e.StackTrace.Replace('\\', '/');
				stackTrace = stackTrace.Replace("\n", @"\par");
				WriteTime();
				m_Logs[ProcessID].Log.WriteLine(@"\cf5\b1ERROR- " + e.Message + @"\cf0\b0\par");
				WriteTime();
				m_Logs[ProcessID].Log.WriteLine(@"\cf5\b1" + stackTrace + @"\cf0\b0\par");
			} else {
				WriteTime();
				m_Logs[ProcessID].Log.WriteLine(@"\cf5\b1ERROR- " + e.Message + @"\cf0\b0\par");
			}


		}

		public static void Error(string s, Exception e) {
			if (DebugLevel == -1) {
				return;
			}

			Error(s);
			Error(e);
		}

		public static void Info(string s) {
			if (DebugLevel == -1) {
				return;
			}

			if (!m_Logs.ContainsKey(ProcessID)) {
				Start(m_Level);
			}

			WriteTime();
			m_Logs[ProcessID].Log.WriteLine(@"\b1INFO - " + s + @"\b0\par");
		}
	}
}
