/*
 * Runs the three engine scripts end to end through Game's helpers in a stub run folder, and checks
 * the Stockfish and Rybka scripts in isolation through subclasses that replace their server calls.
 * The tests change the process-wide current folder, and Game and GameObject keep static lists, so
 * tests run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
	/// <summary>
	/// White's rook on a1 mates on a8, past the king's own pawns, so every engine must answer a1a8.
	/// </summary>
	const string MateInOne = "6k1/5ppp/8/8/8/8/8/R5K1 w - - 0 1";

	// A StockfishCall with no connector: it keeps what it would send.
	class StockfishNoServer : StockfishCall
	{
		public string Sent = string.Empty;
		/// <summary>
		/// Appends each line, so an assertion sees the whole sequence in order.
		/// </summary>
		public override void SendToServer(string tLine) { Sent += tLine; }
		/// <summary>
		/// Reads nothing, so no engine answer ever arrives.
		/// </summary>
		public override void ReadFromServer() { }
	}

	class RybkaNoServer : RybkaCall
	{
		public string Sent = string.Empty;
		public override void SendToServer(string tLine) { Sent += tLine; }
		public override void ReadFromServer() { }
	}

	// The run folder that the start uses, made by stubs/run.sh in a new folder that becomes the current one.
	static void MakeRunFolder()
	{
		string run = Directory.CreateTempSubdirectory().FullName;
		// The script path is taken from the test binary's folder; waiting lets the folder be
		// complete before Create looks at it.
		Process.Start("bash", new[] { Path.Combine(AppContext.BaseDirectory, "../../../../stubs/run.sh"), run }).WaitForExit();
		Directory.SetCurrentDirectory(run);
	}

	[Fact]
	public void WithoutEngineFoldersEachScriptAnswersNo()
	{
		// An empty new folder has no engine folders, so each script answers NO during Start.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		Script2 script2 = Game.Create();
		Assert.Equal(new[] { "StockfishAccess: NO", "RybkaAccess: NO", "CraftyAccess: NO" }, script2.Messages);
	}

	[Theory]
	[InlineData("Stockfish")]
	[InlineData("Rybka")]
	public void ConnectorEngineAnswersMateInOneAndEndsAtQuit(string name)
	{
		MakeRunFolder();
		Script2 script2 = Game.Create();
		// Ask upper-cases the first letter to find the object, so "stockfish" finds "Stockfish".
		Game.Ask(script2, name.ToLower(), "1", MateInOne);
		Game.Quit();
		Assert.Equal(new[] { "StockfishAccess: YES", "RybkaAccess: YES", "CraftyAccess: YES", "EngineAnswer: " + name + ": a1a8" }, script2.Messages);
		GameObject engine = GameObject.Find(name);
		Assert.Equal("a1a8", engine.components.OfType<TextMesh>().Single().text);
		dynamic script = engine.components.Single(c => c.GetType().Name == name + "Call");
		// After Quit, the engine process must end within ten seconds.
		Assert.True(((Process)script.pEngine).WaitForExit(10000));
	}

	[Fact]
	public void CraftyAnswersMateInOneFromItsInputFile()
	{
		MakeRunFolder();
		Script2 script2 = Game.Create();
		Game.Ask(script2, "crafty", "2", MateInOne);
		Assert.Equal("EngineAnswer: Crafty: a1a8", script2.Messages[^1]);
		Assert.Equal("a1a8", GameObject.Find("Crafty").components.OfType<TextMesh>().Single().text);
		string ini = File.ReadAllText("crafty_engine\\Crafty.ini");
		// Level "2" must give "st  4", written after the ini's contents.
		Assert.Equal(ini + "st  4\nsetboard " + MateInOne + "\ngo\n", File.ReadAllText("crafty_engine\\input.txt"));
	}

	[Fact]
	public void CraftyAnswersNoWhenItsWrapperCannotStartTheEngine()
	{
		MakeRunFolder();
		Script2 script2 = Game.Create();
		// Deleted after Create, so access was YES at Start and only the wrapper's start fails.
		File.Delete("crafty_engine\\crafty-22.0-win32.exe");
		// The second FEN is never sent: Ask stops once "CraftyAccess: NO" is in the messages.
		Game.Ask(script2, "crafty", "1", MateInOne, MateInOne);
		Assert.Equal("CraftyAccess: NO", script2.Messages[^1]);
		Assert.True(File.Exists("crafty_engine\\return0.txt"));
	}

	[Fact]
	public void DepthSentForALevel()
	{
		StockfishNoServer stockfish = new StockfishNoServer { Accessible = true, EngineStarted = true };
		RybkaNoServer rybka = new RybkaNoServer { Accessible = true, EngineStarted = true };
		stockfish.SetDeepLevel("2");
		rybka.SetDeepLevel("2");
		stockfish.SetRequestFEN(MateInOne);
		rybka.SetRequestFEN(MateInOne);
		stockfish.Update();
		rybka.Update();
		// The same level gives a different depth to each engine: 8 for Stockfish and 4 for Rybka.
		Assert.Equal("position fen " + MateInOne + "\ngo depth 8\n", stockfish.Sent);
		Assert.Equal("position fen " + MateInOne + "\ngo depth 4\n", rybka.Sent);
	}

	[Fact]
	public void MoveReadFromBestmoveLine()
	{
		foreach (dynamic script in new MonoBehaviour[] { new StockfishCall(), new RybkaCall() })
		{
			script.ProcessLineIN("bestmove a1a8 ponder g8h7");
			Assert.Equal("a1a8", script.Answer);
			Assert.Equal(20, script.EngineStatus);
			script.ProcessLineIN("bestmove e2e4");
			Assert.Equal("e2e4", script.Answer);
		}
	}

	[Fact]
	public void NoAnswerFor60SecondsAnswersNo()
	{
		Script2 script2 = new GameObject("Script2").AddComponent<Script2>();
		StockfishNoServer stockfish = new StockfishNoServer { Accessible = true, EngineStarted = true };
		stockfish.SetRequestFEN(MateInOne);
		stockfish.Update();
		stockfish.Update();
		Assert.Empty(script2.Messages);
		// Moves the deadline back 61 seconds instead of waiting.
		stockfish.EngineTimeout -= 61;
		stockfish.Update();
		Assert.Equal(new[] { "StockfishAccess: NO" }, script2.Messages);
	}
}
