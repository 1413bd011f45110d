// The start: plays Unity's part and the game's for the three engine scripts (see README.md).
// Example ENGINE LEVEL FEN [FEN ...], ENGINE being stockfish, rybka or crafty, run in the run folder that stubs/run.sh makes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

// The game's main script: prints each message the engine scripts send it.
public class Script2 : MonoBehaviour
{
	public List<string> Messages = new List<string>();

	public void StockfishAccess(string answer) { Print("StockfishAccess: " + answer); }
	public void RybkaAccess(string answer) { Print("RybkaAccess: " + answer); }
	public void CraftyAccess(string answer) { Print("CraftyAccess: " + answer); }
	public void EngineAnswer(string answer) { Print("EngineAnswer: " + answer); }

	void Print(string message)
	{
		Messages.Add(message);
		Console.WriteLine(message);
	}
}

public class Game
{
	static Stopwatch clock = Stopwatch.StartNew();
	static List<GameObject> engines;

	public static void Main(string[] args)
	{
		Script2 script2 = Create();
		// With only ENGINE and LEVEL, args[2..] is empty and no FEN is asked; fewer than two
		// arguments throw here.
		Ask(script2, args[0], args[1], args[2..]);
		Quit();
	}

	// Creates "Script2" and the three engine objects, and starts them.
	public static Script2 Create()
	{
		Script2 script2 = new GameObject("Script2").AddComponent<Script2>();
		engines = new List<GameObject>();
		AddEngine<StockfishCall>("Stockfish");
		AddEngine<RybkaCall>("Rybka");
		AddEngine<CraftyCall>("Crafty");
		// Script2 already exists before any Start runs, and the first test expects each Start to
		// leave one Access message with it.
		foreach (GameObject engine in engines) engine.SendMessage("Start");
		return script2;
	}

	static void AddEngine<T>(string name) where T : Component, new()
	{
		GameObject engine = new GameObject(name);
		// Each engine object carries a TextMesh; the tests read the answer move from its text.
		engine.AddComponent<TextMesh>();
		engine.AddComponent<T>();
		engines.Add(engine);
	}

	// Sends the level, then each FEN in turn, running frames until its answer comes or the engine's access is NO.
	public static void Ask(Script2 script2, string engineName, string level, params string[] fens)
	{
		// "rybka" becomes "Rybka" to match the object's name. Only the first letter changes, so
		// "RYBKA" finds nothing and the SendMessage below throws.
		string name = char.ToUpper(engineName[0]) + engineName.Substring(1);
		GameObject engine = GameObject.Find(name);
		engine.SendMessage("SetDeepLevel", level);
		foreach (string fen in fens)
		{
			// A NO is also a new message, so it ends the wait below; the next FEN then stops here.
			if (script2.Messages.Contains(name + "Access: NO")) break;
			int count = script2.Messages.Count;
			// Any new message ends the wait, this FEN's answer or a NO; the loop has no time limit
			// of its own.
			engine.SendMessage("SetRequestFEN", fen);
			while (script2.Messages.Count == count) Frame();
		}
	}

	// One frame: the time, then each engine's Update; what Update throws is printed and the frames go on, as in Unity.
	static void Frame()
	{
		// Seconds since Game was first used, counted as Unity counts from the start.
		Time.time = (float)clock.Elapsed.TotalSeconds;
		foreach (GameObject engine in engines)
		{
			try { engine.SendMessage("Update"); }
			catch (Exception e) { Console.WriteLine(e.GetType().Name + ": " + e.Message); }
		}
		// About 50 frames a second.
		Thread.Sleep(20);
	}

	public static void Quit()
	{
		// Gives each engine script its OnApplicationQuit; a test then waits for the engine process
		// to end.
		foreach (GameObject engine in engines) engine.SendMessage("OnApplicationQuit");
	}
}
