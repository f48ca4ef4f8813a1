/*
 * Sends a file to the operating system's print action for its file type.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Printer
{
	public static void PrintFile(string path)
	{
		// Verbs such as "print" work only through shell execution, so UseShellExecute is set.
		ProcessStartInfo startInfo = new ProcessStartInfo
		{
			CreateNoWindow = false,
			WindowStyle = ProcessWindowStyle.Hidden,
			UseShellExecute = true,
			FileName = path,
			Verb = "print"
		};
		new Process{StartInfo = startInfo
		}.Start();
	}
}
