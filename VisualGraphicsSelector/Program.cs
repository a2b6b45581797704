/*
 * Checks that exactly three arguments were passed, then opens the selector form in display mode
 * for the ROM path, ROM directory and level.
 */
using System;
using System.Windows.Forms;

namespace VisualGraphicsSelector
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			if (args.Length != 3)
			{
				MessageBox.Show("Internal error: Program must be launched with three arguments: the ROM path name, the ROM directory path, and the level number.");
				return;
			}

			// The level number is parsed as hexadecimal, so an argument of "105" becomes 0x105
			// (261).
			Application.Run(new VisualGraphicsSelectorForm(args[0], args[1], Convert.ToInt32(args[2], 16),
				VisualGraphicsSelectorForm.Mode.Display));
		}
	}
}
