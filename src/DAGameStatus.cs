/*
 * Maps an XML reply with root element xml to four feature flags that the session checks before
 * sending requests, and renders them as one line of text for logging. LoadFromText builds a new
 * serializer on each call and throws on malformed XML. Elements missing from the reply leave their
 * flag false.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("xml")]
public class DAGameStatus
{
	[XmlElement("IsDataArcadeEnabled")]
	public bool dataArcadeEnabled;
	
	[XmlElement("IsGameLoggingEnabled")]
	public bool gameLoggingEnabled;
	
	[XmlElement("IsAnonymousLoggingEnabled")]
	public bool anonymousLoggingEnabled;

	[XmlElement("ShowOfflineWarning")]
	public bool showOfflineWarning;

	public override string ToString()
	{
		string outputText = string.Empty;
		
		outputText += "DataArcadeEnabled: " + dataArcadeEnabled.ToString();
		outputText += "; IsGameLoggingEnabled: " + gameLoggingEnabled.ToString();
		outputText += "; IsAnonymousLoggingEnabled: " + anonymousLoggingEnabled.ToString();
		outputText += "; ShowOfflineWarning: " + showOfflineWarning.ToString();
		
		return outputText;
	}
	
	public static DAGameStatus LoadFromText(string inputText)
	{
		XmlSerializer xmlSerialzer = new XmlSerializer(typeof(DAGameStatus));
		return (DAGameStatus)xmlSerialzer.Deserialize(new StringReader(inputText));
	}
}
