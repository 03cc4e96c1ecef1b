/*
 * Wraps one shared AES (Rijndael, CBC, PKCS7) instance keyed from a UTF-8 string, so session
 * request payloads are encrypted to Base64 and server replies decrypted back to text. Init must
 * run before Encrypt or Decrypt, since both use the static instance it creates.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class DACrypto {
	private static string _key;
	private static byte[] _keyData;
    private static RijndaelManaged myRijndael;

    public DACrypto() {}

    #region Public Functions.
    public static void Init(string key) {
        myRijndael = new RijndaelManaged();
        myRijndael.Padding = PaddingMode.PKCS7;
        myRijndael.Mode = CipherMode.CBC;

        _key = key;
        // The key string's UTF-8 byte count must be a valid AES key size, such as 16 or 32 bytes,
        // or assigning Key throws.
        _keyData = System.Text.Encoding.UTF8.GetBytes(_key);
        myRijndael.Key = _keyData;
        myRijndael.GenerateIV();
    }

    public static string Encrypt(string input) {
        // A filler of x characters is prepended, one per IV byte (16 with the default 128-bit
        // block). A fresh IV is generated below and never sent, so a different IV on the
        // decrypting side only garbles this first CBC block.
        int ivLength = myRijndael.IV.Length;
		string addChars = string.Empty;
		for (int i = 0; i < ivLength; i++) {
			addChars = addChars + "x";
		}
		input = addChars + input;

		byte[] inputData = System.Text.Encoding.UTF8.GetBytes(input);

		myRijndael.GenerateIV();
		ICryptoTransform desencrypt = myRijndael.CreateEncryptor();
		byte[] encrypted = desencrypt.TransformFinalBlock(inputData, 0, inputData.Length);
		desencrypt.Dispose();

		return Convert.ToBase64String(encrypted, 0, encrypted.Length);
    }

    public static string Decrypt(string input) {

		byte[] inputData = Convert.FromBase64String(input);

		ICryptoTransform desencrypt = myRijndael.CreateDecryptor();
		byte[] fin = desencrypt.TransformFinalBlock(inputData, 0, inputData.Length);
		desencrypt.Dispose();

        // Drops the first ivLength bytes. Under CBC these are the only bytes spoiled when the
        // current IV differs from the one used to encrypt.
        int ivLength = myRijndael.IV.Length;
        string text = Encoding.UTF8.GetString(fin, ivLength, fin.Length - ivLength);
		return text;
    }
    #endregion Public Functions.
}
