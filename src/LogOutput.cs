using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Updated and moved into DebugLogCanvas prefab in MainController.
/// </summary>
public class LogOutput : MonoBehaviour
{

	List<string> _logs;
	List<string> _errors;
	static LogOutput _instance;
	public static LogOutput Instance
	{
		get { return _instance; }
	}

	public string GetLogString(LogPanelType type = LogPanelType.LOG)
	{
		string output = string.Empty;
		
		List<string> strings = _logs;
		if (type == LogPanelType.ERROR)
		{
			strings = _errors;
		}
		
		foreach (string s in strings)
		{
			output += s;
			output += "\n";
		}
		
		return output;
	}
	
	public void ClearLog(LogPanelType type = LogPanelType.LOG)
	{
		if(type == LogPanelType.LOG)
		{
			_logs = new List<string>();
		}
		else
		{
			_errors = new List<string>();
		}
	}
	
	public void ClearAll()
	{
		ClearLog(LogPanelType.LOG);
		ClearLog(LogPanelType.ERROR);
	}
	
	public void RemoveFirstLine(LogPanelType type = LogPanelType.LOG)
	{
		if(type == LogPanelType.LOG) {
			// Throws if that list is empty.
			_logs.RemoveAt(0);
		}
		else {
			_errors.RemoveAt(0);
		}
	}
	
	void Start()
	{
		// The lists are created in OnEnable, which runs first, before logging is hooked up,
		// so a log arriving before Start is kept.
		_instance = this;
	}
	
	void OnEnable()
	{
		if (_logs == null || _errors == null) ClearAll();
		Application.logMessageReceived += HandleLog;
	}
	
	void OnDisable()
	{
		Application.logMessageReceived -= HandleLog;
	}
	
	void HandleLog(string logString, string stackTrace, LogType type)
	{
		// Plain logs go to one list; warnings, asserts, errors and exceptions go to the error
		// list, and only errors and exceptions also carry their stack trace.
		if (type == LogType.Log)
		{
			_logs.Add(logString);
		}
		else
		{
			string output = logString;
			if (type == LogType.Error || type == LogType.Exception)
			{
				output = output + "\n" + stackTrace;
			}
			_errors.Add(output);
		}
	}
}
