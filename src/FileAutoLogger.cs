/*
 * Mirrors Unity log output into an HTML file under the persistent data path. Start must run first.
 * It creates the file with a page header, then subscribes WriteToFile to
 * Application.logMessageReceived, which appends each message and its stack trace as a colored
 * paragraph.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class FileAutologger
{
    private static FileAutologger _instance;

    private string _logFullPath;

    /// <summary>
    /// Created lazily on first access; nothing is logged until Start is called.
    /// </summary>
    public static FileAutologger Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FileAutologger();
            }
            return _instance;
        }
    }

    public void Start()
    {
        CreateFile();
        Application.logMessageReceived += WriteToFile;
    }

    void WriteToFile(string msg, string stackTrace, LogType type)
    {
        // Skips messages that arrive before a file path has been set.
        if (string.IsNullOrEmpty(_logFullPath))
            return;

        string logColor = GetColor(type);

        string htmlLog = string.Format("<p><font color=\"{0}\"><b>[MESSAGE]</b><br>{1}<font><br>" +
                                       "<font color=\"808080\"><b>[STACK TRACE]</b><br>{2}</font></p>", logColor, msg, stackTrace);

        File.AppendAllText(_logFullPath, htmlLog);
    }

    string GetColor(LogType type)
    {
        // Errors, asserts and exceptions share red; warnings use cc9900 and every other type uses
        // 3333ff.
        switch (type)
        {
            case LogType.Error:
            case LogType.Assert:
            case LogType.Exception:
                return "red";
            case LogType.Warning:
                return "cc9900";
            default:
                return "3333ff";
        }
    }

    void CreateFile()
    {
        string logPath = Application.persistentDataPath + "/Logs/";

        _logFullPath = logPath + fileName;

        Directory.CreateDirectory(Path.GetDirectoryName(_logFullPath));

        // CreateText empties any existing file of the same name. The writer is closed at once so
        // AppendAllText can reopen the file for the header.
        StreamWriter sr = File.CreateText(_logFullPath);
        sr.Close();

        File.AppendAllText(_logFullPath, htmlHeader);

        Debug.Log("Log file created at path: " + _logFullPath);
    }

    string htmlHeader
    {
        get
        {
            string logPrefix = string.Format("<!DOCTYPE html>" +
                                             "<html>" +
                                             "<head>" +
                                             "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />" +
                                             "<title>{0}</title></head><body>", title);

            return logPrefix;
        }
    }

    string title
    {
        // AppVersion is empty, so the title reads "game v".
        get { return string.Format("{0} v{1}", AppName, AppVersion); }
    }

    string fileName
    {
        get
        {
            CultureInfo culuture = new CultureInfo("ru-RU");

            // Hour, minute and second are passed in as strings, so the HH, mm and ss specifiers
            // have no effect and the values are not zero-padded, e.g. 9:07:05 gives "9h7m5s".
            string html = string.Format("Log for {0} at {1:dd.MM.yy} {2:HH}h{3:mm}m{4:ss}s.html", title, DateTime.Now, System.DateTime.Now.Hour.ToString(culuture), System.DateTime.Now.Minute.ToString(culuture), System.DateTime.Now.Second.ToString(culuture));
            return html;
        }
    }

    string AppName
    {
        get
        {
            string appName = "game";
   
            return appName;
        }
    }

    string AppVersion
    {
        get
        {
            string appVersion = string.Empty;

            return appVersion;
        }
    }
}
