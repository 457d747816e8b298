using System;
using System.IO;
using System.Reflection;

namespace DSS.PlayerLib
{
	/// <summary>
	/// Log of the player; each line is appended to LogFilePath.
	/// </summary>
	public static class PlayerLog
	{
		private static readonly object sync = new object();

		/// <summary>
		/// The log file (default: Player.log in the temporary folder).
		/// </summary>
		public static string LogFilePath = Path.Combine(Path.GetTempPath(), "Player.log");

		public static string Args(params object[] args)
		{
			return string.Join(", ", args);
		}

		public static void Info(MethodBase method, string message)
		{
			Write("INFO", method, message, null);
		}

		public static void Warn(MethodBase method, string message)
		{
			Write("WARN", method, message, null);
		}

		public static void Error(MethodBase method, string message)
		{
			Write("ERROR", method, message, null);
		}

		public static void Error(MethodBase method, string message, Exception ex)
		{
			Write("ERROR", method, message, ex);
		}

		/// <summary>
		/// Logs an error only when the result is not SUCCESS.
		/// </summary>
		public static void FailedError(ResultCode result, MethodBase method, string message)
		{
			if(result != ResultCode.SUCCESS)
			{
				Write("ERROR", method, message, null);
			}
		}

		/// <summary>
		/// Logs a warning only when the result is not SUCCESS.
		/// </summary>
		public static void FailedWarn(ResultCode result, MethodBase method, string message)
		{
			if(result != ResultCode.SUCCESS)
			{
				Write("WARN", method, message, null);
			}
		}

		private static void Write(string level, MethodBase method, string message, Exception ex)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}.{3}: {4}{5}{6}", DateTime.Now, level,
				method.DeclaringType.Name, method.Name, message, ex == null ? string.Empty : " ", ex);
			try
			{
				lock(sync)
				{
					File.AppendAllText(LogFilePath, line + Environment.NewLine);
				}
			}
			catch(IOException)
			{
				// A log that cannot be written must not stop the player.
			}
		}
	}
}
