/*
 * Runs a chess engine through a local HTTP bridge. Start looks for a connector executable on
 * Windows and reports availability to the object named Script2. Update steps a state machine on
 * EngineStatus: 0 idle, 8 launch the connector, 10 send the position, 15 poll for output, 20
 * deliver the move, -1 disabled. SetRequestFEN queues work, and a missing acknowledgement marker
 * from either buffer disables the engine through LetKnow3D.
 */
using UnityEngine;
using System.Diagnostics;
using System.Net;
using System.IO;

[System.Serializable]

public class StockfishCall : MonoBehaviour
{

	public string Name;
	public bool Accessible;
	public string ExeConn;
	public string ExePath;
	public string Request_FEN;
	public string Answer;
	public int EngineStatus;
	public int EngineStN;
	public float EngineTimeout;
	public Process pEngine;
	public bool EngineStarted;



	public StockfishCall()
	{
		Name = "Stockfish chess engine linking script";
		ExeConn = string.Empty;
		ExePath = string.Empty;
		Request_FEN = string.Empty;
		Answer = string.Empty;
		EngineStN = 3;
		pEngine = new Process();
	}


	public virtual void Start ()
	{
		Accessible = false;

		if (Application.platform.ToString().IndexOf("Win") >= 0)
		{
			var path = Application.dataPath;

			// In the editor the folder is cut from dataPath at "Assets": "C:/Proj/Assets" becomes
			// "C:/Proj/standalone\Windows\". In a build the path stays relative to the working
			// directory.
			if (Application.platform.ToString().IndexOf("WindowsEditor") >= 0) path = path.Substring(0, path.LastIndexOf("Assets")) + "standalone\\Windows\\";
			else path = string.Empty;

			ExeConn = path + "stockfish_engine\\ExeConnector.exe";
			Accessible = File.Exists(ExeConn);

			if (Accessible) 
			{
				// ExePath keeps the trailing backslash and becomes the process working directory.
				int slash = ExeConn.LastIndexOf("\\");
				ExePath = slash >= 0 ? ExeConn.Substring(0, slash + 1) : string.Empty;
				pEngine = null;
			}
		}


		LetKnow3D();
	}



	public virtual void Update ()
	{
		if (Accessible)
		{
			// The 60-second limit counts from when the request was accepted, so a slow search in
			// state 15 also disables the engine.
			if (EngineStatus > 0) 
			if (Time.time - EngineTimeout > 60)
			{
				Accessible = false;
				LetKnow3D();
			}


			if (EngineStatus == 0)
			if (Request_FEN.Length > 0) 
			{
				// The connector is launched only once, and later requests skip straight to
				// sending.
				if (EngineStarted) EngineStatus = 10;
				else EngineStatus = 8;

				EngineTimeout = Time.time;
			}
			

			if (EngineStatus == 8)
			{
				pEngine = new Process();
				pEngine.StartInfo.CreateNoWindow = true;
				pEngine.StartInfo.WorkingDirectory = ExePath;
				pEngine.StartInfo.FileName = ExeConn;
				pEngine.StartInfo.Arguments = string.Empty;
				pEngine.StartInfo.UseShellExecute = false;
				pEngine.Start();

				if (pEngine == null)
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
				// The search depth is twice EngineStN, so the default of 3 gives "go depth 6".
				SendToServer("position fen " + Request_FEN + "\n" + "go depth " + (EngineStN * 2).ToString() + "\n");
				EngineStatus = 15;
				// Clearing the FEN stops the same position from being resent when the status
				// returns to 0.
				Request_FEN = string.Empty;
				Answer = string.Empty;
			}
			

			// ReadFromServer runs every frame until ProcessLineIN finds a bestmove line and moves
			// the status to 20.
			if (EngineStatus == 15) ReadFromServer();

			if (EngineStatus == 20)
			{
				if (Answer.Length > 0)
				{
					((TextMesh)GetComponent("TextMesh")).text = Answer;
					GameObject.Find("Script2").SendMessage("EngineAnswer", "Stockfish: " + Answer);
				}
				EngineStatus = 0;
			}
		}
	}



	public virtual void LetKnow3D()
	{
		GameObject.Find("Script2").SendMessage("StockfishAccess", !Accessible ? "NO" : "YES");
		// Once the status is -1 and Accessible is false, Update does nothing further.
		if (!Accessible) {EngineStatus = -1; Request_FEN = string.Empty; Answer = string.Empty;}
	}



	public virtual void SetDeepLevel(string strength)
	{
		// Level "1" gives 3 and level "4" gives 6. Non-numeric text makes Convert.ToInt32 throw.
		EngineStN = 3 + (System.Convert.ToInt32(strength)-1);
	}



	public virtual void SetRequestFEN(string FENs)
	{
		Request_FEN = FENs;
	}


	public virtual void ReadFromServer()
	{
		string tLine = string.Empty;

		HttpWebRequest req = WebRequest.Create("http://localhost:5052/IN_BUFFER.txt") as HttpWebRequest;

		if (req != null)
		{
			HttpWebResponse response = (HttpWebResponse)req.GetResponse();

			if (response != null)
			{
				StreamReader readStream = new StreamReader(response.GetResponseStream());
				if (readStream != null) {tLine = readStream.ReadToEnd(); readStream.Close();}
			}

			// Lines already read are still parsed after this failure.
			if (response == null || tLine.IndexOf("[IN-BUFFER-OK]") < 0) {Accessible = false; LetKnow3D();}


			string rLine = string.Empty;

			while (tLine.Length > 0)
			{
				int newline = tLine.IndexOf("\n");

				if (newline < 0) { rLine = tLine; tLine = string.Empty; }
				else {rLine = tLine.Substring(0, newline); tLine = tLine.Substring(newline+1); }

				// Empty lines and acknowledgement lines are skipped.
				if (rLine.Length > 0) if (rLine.IndexOf("[IN-BUFFER-OK]") < 0) ProcessLineIN(rLine);
			}

			if (response != null) response.Close();

			req.Abort();
		}
	}



	public virtual void ProcessLineIN(string sLine)
	{
		int index = sLine.IndexOf("bestmove");
		if (index >= 0) 
		{
			// Skipping 9 characters passes "bestmove ". For "bestmove e2e4 ponder e7e5" the answer
			// becomes "e2e4".
			Answer = sLine.Substring(index+9);
			index = Answer.IndexOf(" ");
			if (index > 0) Answer = Answer.Substring(0, index);
				       
			                 EngineStatus = 20;
		}
	}






	public virtual void SendToServer(string tLine)
	{
		string sLine = string.Empty;

		// The command travels unescaped in the query string.
		HttpWebRequest req = WebRequest.Create("http://localhost:5052/OUT_BUFFER.txt?OUT_BUFFER=" + tLine + "\n") as HttpWebRequest;

		if (req != null)
		{
			HttpWebResponse response = (HttpWebResponse)req.GetResponse();

			if (response != null)
			{
				StreamReader readStream = new StreamReader(response.GetResponseStream());
				if (readStream != null) {sLine = readStream.ReadToEnd(); readStream.Close();}
			}


			if (response == null || sLine.IndexOf("[OUT-BUFFER-OK]") < 0) {Accessible = false; LetKnow3D();}

			if (response != null) response.Close();

			req.Abort();
		}
	}






	public virtual void OnApplicationQuit()
	{
		// EXIT_EXE goes through the same output buffer, and only if the connector was launched.
		if (EngineStarted) SendToServer("EXIT_EXE");
	}
}
