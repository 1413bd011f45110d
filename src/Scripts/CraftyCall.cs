/*
 * Runs an external chess engine on Windows by exchanging files. SetRequestFEN stores a position,
 * and Update moves through status values 0, 8, 15, 22 and 27: it writes input.txt, launches
 * CraftyCall.exe, then polls for the marker files return0/1/2.txt. At the end it reads the move
 * from game.001, shows it on this object's TextMesh and sends it to the Script2 object as
 * EngineAnswer. Changes in engine availability reach Script2 through LetKnow3D.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.IO;

[System.Serializable]
public class CraftyCall : MonoBehaviour {

  public string Name;
  public Boolean CraftyAccessible;
  public String CraftyFile;
  public String CraftyPath;  
  public String CraftyExe;
  public String Request_FEN;
  public String Answer;
  public int CraftyStatus;
  public int CraftyStN;
  public float CraftyTimeout;
  public Process pCrafty;

  public CraftyCall () {
    Name = "Crafty chess engine linking script";
    CraftyFile = String.Empty;
    CraftyPath = String.Empty;
    CraftyExe = String.Empty;
    Request_FEN = String.Empty;
    Answer = String.Empty;
    // Search time written as the "st" command; SetDeepLevel maps strength 1 to this default of 3.
    CraftyStN = 3;
    pCrafty = new Process();
  }

  public void Start(){
    CraftyAccessible = false;
    // On non-Windows platforms CraftyAccessible stays false. In a Windows player p_path is empty,
    // so the engine path is relative.
    if (Application.platform.ToString().IndexOf("Win") >= 0){
      String p_path = Application.dataPath;
      if (Application.platform.ToString().IndexOf("WindowsEditor")<0){
        p_path = String.Empty;
      }
      else{
        // For example, a dataPath of C:/Proj/Assets becomes C:/Proj/standalone\Windows\.
        p_path = p_path.Substring(0, p_path.LastIndexOf("Assets"))
                 + @"standalone\Windows\";
      }
      CraftyFile = p_path + @"crafty_engine\crafty-22.0-win32.exe";
      CraftyAccessible = File.Exists(CraftyFile);
      if (CraftyAccessible){
        // Splits the path at the last backslash into the folder (with its trailing backslash) and
        // the file name. The file name later becomes the helper's argument.
        int sep = CraftyFile.LastIndexOf("\\");
        CraftyPath = (sep < 0) ? String.Empty : CraftyFile.Substring(0,sep+1);
        CraftyExe = (CraftyPath.Length >= CraftyFile.Length) ? CraftyFile :
                                CraftyFile.Substring(CraftyPath.Length);
        pCrafty = null;
      }
    }//Windows platform
    LetKnow3D();
  }//Start

  public void Update(){
    if (CraftyAccessible){
      // A request that stays unfinished for more than 60 seconds turns the engine off. Only Start
      // sets CraftyAccessible back to true.
      if ((CraftyStatus > 0) && (Time.time - CraftyTimeout > 60)){
        CraftyAccessible = false;
        LetKnow3D();
      }
      // process the chess position/moves to make a crafty compatible input string
      if ((CraftyStatus == 0) && (Request_FEN.Length > 0)){
        // clean response files
        if (File.Exists(CraftyPath+"return0.txt")) File.Delete(CraftyPath+"return0.txt");
        if (File.Exists(CraftyPath+"return1.txt")) File.Delete(CraftyPath+"return1.txt");
        if (File.Exists(CraftyPath+"return2.txt")) File.Delete(CraftyPath+"return2.txt");
        if (File.Exists(CraftyPath+"input.txt")) File.Delete(CraftyPath+"input.txt");
        // Old marker files are deleted first, so the polling below only sees files from this run.
        // The status blocks run in sequence, so several steps can happen in one frame.
        CraftyStatus = 8;
        CraftyTimeout = Time.time;
      }
      if (CraftyStatus == 8){
        // input.txt is Crafty.ini followed by the appended st, setboard and go commands.
        File.Copy(CraftyPath+"Crafty.ini", CraftyPath+"input.txt", true);
        StreamWriter writeStream = new StreamWriter(CraftyPath+"input.txt", true);
        if (writeStream == null){
          CraftyAccessible = false;
          LetKnow3D();
        }
        else{
          writeStream.Write("st  "+CraftyStN.ToString()+"\n");
          writeStream.Write("setboard "+Request_FEN+"\n");
          writeStream.Write("go"+"\n");
          writeStream.Close();
          pCrafty = new Process();
          pCrafty.StartInfo.CreateNoWindow = true;
          pCrafty.StartInfo.FileName = CraftyPath+"CraftyCall.exe";
          pCrafty.StartInfo.Arguments = CraftyExe;
          pCrafty.StartInfo.UseShellExecute = false;
          pCrafty.Start();
          if (pCrafty == null){
            CraftyAccessible = false;
            LetKnow3D();
          }
          else{
            CraftyStatus = 15;
          }
        }
        // The request is cleared on every path, so each FEN is sent only once.
        Request_FEN = String.Empty;
        Answer = String.Empty;
      }
      if (CraftyStatus == 15){
        // return0.txt means failure; return1.txt, then return2.txt, advance the status.
        if (File.Exists(CraftyPath+"return0.txt")){
          CraftyAccessible = false;
          LetKnow3D();
        }
        else if (File.Exists(CraftyPath+"return1.txt")){
          CraftyStatus = 22;
        }
      }
      if ((CraftyStatus == 22) && File.Exists(CraftyPath+"return2.txt"))
        CraftyStatus = 27;

      if (CraftyStatus == 27){
        StreamReader readStream = new StreamReader(CraftyPath+"game.001");
        if (readStream == null){
          CraftyAccessible = false;
          LetKnow3D();
        }
        else{
          string strLine = String.Empty;
          // Answer ends up as the last line before the first empty line or the end of the file.
          while (true){
            strLine = readStream.ReadLine();
            if ((strLine == null) || (strLine.Length == 0)) break;
            Answer = strLine;
          }
          readStream.Close();
          Answer = Answer.Replace(" ", String.Empty);
          if (Answer.Length > 0){
            this.GetComponent<TextMesh>().text = Answer;
            GameObject.Find("Script2").SendMessage("EngineAnswer", "Crafty: "+Answer);
          }
        }
        // Status returns to 0 even when no answer was found, so the next request is accepted.
        CraftyStatus = 0;
      }
    }//CraftyAccessible
    else{
      CraftyStatus = 0;
    }
    if ((CraftyStatus == 0) && (pCrafty != null))
      pCrafty = null;
  }//Update

  public void LetKnow3D(){
    GameObject.Find("Script2").SendMessage("CraftyAccess",(CraftyAccessible) ? "YES" : "NO");
  }

  public void SetDeepLevel(String strength){
    // The strength string is parsed as an integer, for example "5" gives 3 + 4 = 7.
    CraftyStN = 3 + (Convert.ToInt32(strength)-1);
  }

  public void SetRequestFEN(String FENs){
    Request_FEN = FENs;
  }

  public void Main(){

  }
}
