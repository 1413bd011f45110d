// Stand-in for ExeConnector.exe, the outside HTTP bridge between a script and a UCI chess engine (it can't be had).
// ExeConnector PORT ENGINE: runs ENGINE and answers on http://localhost:PORT/
//   OUT_BUFFER.txt?OUT_BUFFER=TEXT  writes TEXT to the engine's input; EXIT_EXE ends the engine, then this program.
//   IN_BUFFER.txt                   the engine's lines since the last read.
using System.Diagnostics;
using System.Net;
using System.Text;

public class ExeConnector
{
	public static void Main(string[] args)
	{
		Process engine = new Process();
		engine.StartInfo.FileName = args[1];
		engine.StartInfo.UseShellExecute = false;
		engine.StartInfo.RedirectStandardInput = true;
		engine.StartInfo.RedirectStandardOutput = true;
		StringBuilder inBuffer = new StringBuilder();
		engine.OutputDataReceived += (sender, e) => { lock (inBuffer) inBuffer.Append(e.Data + "\n"); };
		engine.Start();
		engine.BeginOutputReadLine();

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://localhost:" + args[0] + "/");
		listener.Start();
		bool exit = false;
		while (!exit)
		{
			HttpListenerContext context = listener.GetContext();
			string answer;
			if (context.Request.Url.AbsolutePath == "/OUT_BUFFER.txt")
			{
				string tLine = context.Request.QueryString["OUT_BUFFER"];
				exit = tLine == "EXIT_EXE";
				engine.StandardInput.Write(exit ? "quit\n" : tLine + "\n");
				engine.StandardInput.Flush();
				answer = "[OUT-BUFFER-OK]";
			}
			else lock (inBuffer)
			{
				answer = inBuffer + "[IN-BUFFER-OK]";
				inBuffer.Clear();
			}
			context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
			context.Response.Close();
		}
		engine.WaitForExit();
		listener.Stop();
	}
}
