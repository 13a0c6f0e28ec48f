/*
 * Each call opens the log file, appends one line and closes it again, so nothing is buffered; the
 * lock keeps lines from the worker threads of this process whole and in order.
 */
using System;
using System.IO;
namespace apcdemo
{
	// Timestamped lines with their level, appended to apcdemo.log beside the program.
	public static class Logger
	{
		private static readonly Object log_lock = new Object();
		private static readonly String log_file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apcdemo.log");

		public static void log_trace(String text) { log("TRACE", text); }
		public static void log_debug(String text) { log("DEBUG", text); }
		public static void log_info(String text) { log("INFO", text); }
		public static void log_warning(String text) { log("WARNING", text); }
		public static void log_error(String text) { log("ERROR", text); }

		private static void log(String level, String text)
		{
			lock (log_lock)
			{
				File.AppendAllText(log_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + text + Environment.NewLine);
			}
		}
	}
}
