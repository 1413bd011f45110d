/*
 * Drives an external chess engine through a helper executable and a local HTTP buffer service,
 * polled once per frame. Start looks for the helper and sets Accessible. Update then steps through
 * EngineStatus: 0 idle, 8 launch the process, 10 send the position, 15 poll for output, 20 report
 * the move, -1 stopped. SetRequestFEN and SetDeepLevel feed requests, and results go by
 * SendMessage to the object named Script2. A failed buffer exchange or a request older than 60
 * seconds disables the engine through LetKnow3D.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class RybkaCall : MonoBehaviour
{
	public RybkaCall()
	{
		Name = "Rybka v.2 chess engine linking script";
		ExeConn = string.Empty;
		ExePath = string.Empty;
		Request_FEN = string.Empty;
		Answer = string.Empty;
		// Default search depth; SetDeepLevel keeps level 1 equal to this depth.
		EngineStN = 3;
		pEngine = new System.Diagnostics.Process();
	}
	
	public virtual void Start()
	{
		Accessible = false;
		if (Application.platform.ToString().IndexOf("Win") >= 0)
		{
			var path = Application.dataPath;
			// In a built Windows player the path is emptied, so the helper is looked up relative
			// to the working directory; in the editor it sits in standalone\Windows beside the
			// Assets folder.
			if (Application.platform.ToString().IndexOf("WindowsEditor") < 0)
			{
				path = string.Empty;
			}
			else
			{
				path = path.Substring(0, path.LastIndexOf("Assets")) + "standalone\\Windows\\";
			}
			ExeConn = path + "rybka_engine\\ExeConnector.exe";
			Accessible = System.IO.File.Exists(ExeConn);
			if (Accessible)
			{
				var slash = ExeConn.LastIndexOf("\\");
				// Keeps the trailing backslash; this folder becomes the process working directory.
				ExePath = slash >= 0 ? ExeConn.Substring(0, slash + 1) : string.Empty;
				pEngine = null;
			}
		}
		LetKnow3D();
	}
	
	public virtual void Update()
	{
		if (Accessible)
		{
			// EngineTimeout is stamped when a request is picked up, so any request still busy 60
			// seconds of game time later turns the engine off for good.
			if (EngineStatus > 0 && (Time.time - EngineTimeout) > 60)
			{
				Accessible = false;
				LetKnow3D();
			}
			if (EngineStatus == 0 && Request_FEN.Length > 0)
			{
				// The helper process is launched only once; later requests go straight to sending.
				if (EngineStarted)
				{
					EngineStatus = 10;
				}
				else
				{
					EngineStatus = 8;
				}
				EngineTimeout = Time.time;
			}
			// These status checks are sequential ifs, so launching, sending and a first poll can
			// all happen in the same frame.
			if (EngineStatus == 8)
			{
				pEngine = new System.Diagnostics.Process();
				pEngine.StartInfo.CreateNoWindow = true;
				pEngine.StartInfo.WorkingDirectory = ExePath;
				pEngine.StartInfo.FileName = ExeConn;
				pEngine.StartInfo.Arguments = string.Empty;
				pEngine.StartInfo.UseShellExecute = false;
				pEngine.Start();
				if (null == pEngine)
				{
					Accessible = false;
					LetKnow3D();
				}
				else
				{
					EngineStarted = true;
					EngineStatus = 10;
				}
			}
			if (EngineStatus == 10)
			{
				SendToServer("position fen " + Request_FEN + "\n" + "go depth " + EngineStN.ToString() + "\n");
				EngineStatus = 15;
				// Clearing the request stops it being resent, and clearing Answer drops any stale
				// move.
				Request_FEN = string.Empty;
				Answer = string.Empty;
			}
			if (EngineStatus == 15)
			{
				ReadFromServer();
			}
			if (EngineStatus == 20)
			{
				// An empty answer still returns to idle, just without notifying anyone.
				if (Answer.Length > 0)
				{
					RuntimeServices.SetProperty(GetComponent("TextMesh"), "text", Answer);
					GameObject.Find("Script2").SendMessage("EngineAnswer", "Rybka: " + Answer);
				}
				EngineStatus = 0;
			}
		}
	}
	
	public virtual void LetKnow3D()
	{
		GameObject.Find("Script2").SendMessage("RybkaAccess", (!Accessible ? "NO" : "YES"));
		if (!Accessible)
		{
			// -1 matches no branch in Update, so the state machine halts until Accessible is set
			// again.
			EngineStatus = -1;
			Request_FEN = string.Empty;
			Answer = string.Empty;
		}
	}
	
	public virtual void SetDeepLevel(string strength)
	{
		// For example "1" gives depth 3 and "4" gives depth 6; text that is not a number makes
		// Convert.ToInt32 throw.
		EngineStN = 3 + (Convert.ToInt32(strength) - 1);
	}
	
	public virtual void SetRequestFEN(string FENs)
	{
		Request_FEN = FENs;
	}
	
	public virtual void ReadFromServer()
	{
		var rBuf = string.Empty;
		var httpWebRequest = System.Net.WebRequest.Create("http://localhost:5051/IN_BUFFER.txt") as System.Net.HttpWebRequest;
		if (null != httpWebRequest)
		{
			var httpWebResponse = (System.Net.HttpWebResponse) httpWebRequest.GetResponse();
			if (null != httpWebResponse)
			{
				var streamReader = new System.IO.StreamReader(httpWebResponse.GetResponseStream());
				if (null != streamReader)
				{
					rBuf = streamReader.ReadToEnd();
					streamReader.Close();
				}
			}
			// A reply without the marker disables the engine, yet any lines received are still
			// parsed below.
			if ((null == httpWebResponse) || rBuf.IndexOf("[IN-BUFFER-OK]") < 0)
			{
				Accessible = false;
				LetKnow3D();
			}
			var bufLine = string.Empty;
			while (rBuf.Length > 0)
			{
				var newline = rBuf.IndexOf("\n");
				if (newline < 0)
				{
					bufLine = rBuf;
					rBuf = string.Empty;
				}
				else
				{
					bufLine = rBuf.Substring(0, newline);
					rBuf = rBuf.Substring(newline + 1);
				}
				if (bufLine.Length > 0 && bufLine.IndexOf("[IN-BUFFER-OK]") < 0)
				{
					ProcessLineIN(bufLine);
				}
			}
			if (null != httpWebResponse)
			{
				httpWebResponse.Close();
			}
			httpWebRequest.Abort();
		}
	}
	
	public virtual void ProcessLineIN(string sLine)
	{
		var index = sLine.IndexOf("bestmove");
		if (index >= 0)
		{
			// Skips "bestmove" and its following space; for example "bestmove e2e4 ponder e7e5"
			// gives "e2e4".
			Answer = sLine.Substring(index + 9);
			index = Answer.IndexOf(" ");
			if (index > 0)
			{
				Answer = Answer.Substring(0, index);
			}
			// Because Update checks status 20 after 15, the move is reported in the same frame it
			// is read.
			EngineStatus = 20;
		}
	}
	
	public virtual void SendToServer(string tLine)
	{
		var tBuf = string.Empty;
		// The command travels in the query string with a newline appended.
		var httpWebRequest = System.Net.WebRequest.Create("http://localhost:5051/OUT_BUFFER.txt?OUT_BUFFER=" + tLine + "\n") as System.Net.HttpWebRequest;
		if (null != httpWebRequest)
		{
			var httpWebResponse = (System.Net.HttpWebResponse) httpWebRequest.GetResponse();
			if (null != httpWebResponse)
			{
				var streamReader = new System.IO.StreamReader(httpWebResponse.GetResponseStream());
				if (null != streamReader)
				{
					tBuf = streamReader.ReadToEnd();
					streamReader.Close();
				}
			}
			if ((null == httpWebResponse) || (tBuf.IndexOf("[OUT-BUFFER-OK]") < 0))
			{
				Accessible = false;
				LetKnow3D();
			}
			if (null != httpWebResponse)
			{
				httpWebResponse.Close();
			}
			httpWebRequest.Abort();
		}
	}
	
	public virtual void OnApplicationQuit()
	{
		if (EngineStarted)
		{
			// Asks the helper to exit over the same buffer channel, only if it was launched.
			SendToServer("EXIT_EXE");
		}
	}
	
	public string Name;
	
	public bool Accessible;
	
	public string ExeConn;
	
	public string ExePath;
	
	public string Request_FEN;
	
	public string Answer;
	
	public int EngineStatus;
	
	public int EngineStN;
	
	/// <summary>
	/// Time.time when the current request was picked up.
	/// </summary>
	public float EngineTimeout;
	
	public System.Diagnostics.Process pEngine;
	
	public bool EngineStarted;
}
