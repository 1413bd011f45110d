// Stand-in for CraftyCall.exe, the outside wrapper that runs Crafty on input.txt (it can't be had).
// CraftyCall SELF ENGINEFILE: in its own folder (SELF up to the last "\", as Windows finds it) it writes return0.txt
// when ENGINEFILE can't be started, else return1.txt; it gives the engine input.txt and writes return2.txt once it has ended.
using System;
using System.Diagnostics;
using System.IO;

public class CraftyCall
{
	public static void Main(string[] args)
	{
		string folder = args[0].Substring(0, args[0].LastIndexOf("\\") + 1);
		Process crafty = new Process();
		crafty.StartInfo.FileName = folder + args[1];
		crafty.StartInfo.UseShellExecute = false;
		crafty.StartInfo.RedirectStandardInput = true;
		try
		{
			crafty.Start();
		}
		catch (Exception)
		{
			File.WriteAllText(folder + "return0.txt", string.Empty);
			return;
		}
		File.WriteAllText(folder + "return1.txt", string.Empty);
		crafty.StandardInput.Write(File.ReadAllText(folder + "input.txt"));
		crafty.StandardInput.Close();
		crafty.WaitForExit();
		File.WriteAllText(folder + "return2.txt", string.Empty);
	}
}
