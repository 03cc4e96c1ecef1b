/*
 * Shows the executing assembly's version, without its last dotted part, in the attached Text, only
 * when debug content is on.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Reflection;

public class VersionNumber : MonoBehaviour {

	string _version;
	public string Version
	{
		get
		{
			if(_version == null) {
				_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			return _version;
		}
	}

	void Start() {
		if (DataManager.Instance.ShowDebugContent) {
			Text theText = GetComponent<Text>();
			string versionWithoutRevisionNumber = Version.Substring(0, Version.LastIndexOf('.'));
			theText.text = string.Format("v{0}", versionWithoutRevisionNumber);
		}
	}
}
