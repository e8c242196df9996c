/*
 * Runs the patch window on a single-threaded apartment UI thread.
 */
using System;
using System.Windows.Forms;

internal static class Program
{
	// 시작점
	[STAThread]
	private static void Main()
	{
		Application.Run(new PatchForm());
	}
}
