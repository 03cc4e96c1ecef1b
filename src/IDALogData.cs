/*
 * Contract for log payloads that flatten themselves into string key/value pairs.
 */
using UnityEngine;
using System.Collections.Generic;


public interface IDALogData {
	Dictionary<string,string> ToDictionary();
}
