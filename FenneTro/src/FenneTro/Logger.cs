using System;
using System.IO;

namespace FenneTro
{
	public enum LogEventType
	{
		Information,
		Warning
	}

	/// <summary>
	/// The program's log: one line a message, appended to FenneTro.log in the temp folder.
	/// </summary>
	public class Logger
	{
		private static Logger instance = new Logger();
		private string sPath = Path.Combine(Path.GetTempPath(), "FenneTro.log");

		private Logger() { }

		public static Logger Instance
		{
			get { return instance; }
		}

		public void Write(LogEventType type, string message)
		{
			lock (this)
			{
				File.AppendAllText(sPath, DateTime.Now.ToString("s") + " " + type.ToString() + " " + message + Environment.NewLine);
			}
		}
	}
}
