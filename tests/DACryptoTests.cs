/*
 * Checks that after Init, two encryptions of one JSON text differ, yet each decrypts back to that
 * text.
 */
using Xunit;

public class DACryptoTests {

	[Fact]
	public void EncryptedTextDecryptsToTheSameTextAndEachEncryptionDiffers() {
		DACrypto.Init("0123456789abcdef0123456789abcdef");
		string text = "{\"GameKey\":\"k\",\"Event\":\"PUZZLE_START\"}";

		string first = DACrypto.Encrypt(text);
		string second = DACrypto.Encrypt(text);

		Assert.NotEqual(first, second);
		Assert.Equal(text, DACrypto.Decrypt(first));
		Assert.Equal(text, DACrypto.Decrypt(second));
	}
}
