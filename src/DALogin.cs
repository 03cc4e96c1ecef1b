/*
 * Maps the login reply, whose root element is xml, to session facts: class and unlock flags, the
 * API key sent with later requests, the universal ID, and the server time used to align log
 * timestamps. The session also parses the same reply text as DAGameStatus, so both types read one
 * document.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("xml")]
public class DALogin
{
	[XmlElement("InClass")]
	public bool inClass;
	
	[XmlElement("IsGameUnlocked")]
	public bool isGameUnlocked;
	
	[XmlElement("Continued")]
	public bool isContinued;
	
	[XmlElement("ApiKey")]
	public string apiKey;
	
	[XmlElement("UniversalID")]
	public string universalID;

	[XmlElement("ServerTime")]
	public double serverTime;

	public override string ToString()
	{
		string outputText = string.Empty;
		
		outputText += "InClass: " + inClass.ToString();
		outputText += "; IsGameUnlocked: " + isGameUnlocked.ToString();
		outputText += "; Continued: " + isContinued.ToString();
		outputText += "; ApiKey: " + apiKey;
		outputText += "; UniversalID: " + universalID;
		outputText += "; ServerTime: " + serverTime.ToString();
		
		return outputText;
	}
	
	public static DALogin LoadFromText(string inputText)
	{
		XmlSerializer xmlSerialzer = new XmlSerializer(typeof(DALogin));
		return (DALogin)xmlSerialzer.Deserialize(new StringReader(inputText));
	}
}
