using System;
using System.Diagnostics;

namespace RalvaVanUtil
{
	/// <summary>
	/// Starts a program from a command line, as the content objects' open methods write it: the
	/// program, quoted or not, up to and with its ".exe", then its arguments.
	/// </summary>
	public class Launcher
	{
		/// <summary>
		/// The program path may hold spaces unquoted ("C:\Program Files\...\X.exe args"). A
		/// program that is not there throws, as Process.Start does.
		/// </summary>
		public static void Launch(string commandLine)
		{
			string program, arguments;
			int end;

			if (commandLine.StartsWith("\""))
			{
				end = commandLine.IndexOf('"', 1);
				program = commandLine.Substring(1, end - 1);
				end = end + 1;
			}
			else
			{
				end = commandLine.ToLower().IndexOf(".exe");
				end = (end == -1) ? commandLine.IndexOf(' ') : end + 4;
				if (end == -1)
					end = commandLine.Length;
				program = commandLine.Substring(0, end);
			}
			arguments = commandLine.Substring(end).Trim();

			Process.Start(program, arguments);
		}
	}
}
