// Stand-in for crafty-22.0-win32.exe, the Crafty chess engine (served by no registry); a UCI engine plays its part.
// Crafty SELF ENGINE: reads Crafty's commands from its input, "st N" (seconds a move), "setboard FEN" and "go", and skips
// the others. On "go" ENGINE searches the position for N seconds, and the move is written as a line of game.001 in this
// program's folder (SELF up to the last "\", as Windows finds it). It ends at the end of its input.
using System;
using System.Diagnostics;
using System.IO;

public class Crafty
{
	public static void Main(string[] args)
	{
		string folder = args[0].Substring(0, args[0].LastIndexOf("\\") + 1);
		string seconds = "1";
		string fen = string.Empty;
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.StartsWith("st ")) seconds = line.Substring(3).Trim();
			else if (line.StartsWith("setboard ")) fen = line.Substring(9);
			else if (line == "go") File.WriteAllText(folder + "game.001", Search(args[1], fen, seconds) + "\n");
		}
	}

	static string Search(string enginePath, string fen, string seconds)
	{
		Process engine = new Process();
		engine.StartInfo.FileName = enginePath;
		engine.StartInfo.UseShellExecute = false;
		engine.StartInfo.RedirectStandardInput = true;
		engine.StartInfo.RedirectStandardOutput = true;
		engine.Start();
		engine.StandardInput.Write("position fen " + fen + "\ngo movetime " + seconds + "000\n");
		engine.StandardInput.Flush();
		string line;
		while ((line = engine.StandardOutput.ReadLine()) != null && !line.StartsWith("bestmove")) { }
		engine.StandardInput.Write("quit\n");
		engine.StandardInput.Close();
		engine.WaitForExit();
		return line.Split(' ')[1];
	}
}
