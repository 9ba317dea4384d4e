using System;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace FenneTro
{
	static class Program
	{
		/// <summary>
		/// Starts "Manage Users" unless a copy of it is running already.
		/// </summary>
		[STAThread]
		static void Main()
		{
			if (Utils.RunningInstance() != null)
				return;
			Application.Run(new FormMain());
		}
	}
}
