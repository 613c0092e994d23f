using System.Security.Cryptography;
using System.Text;

namespace ZalteVan.DORVADEX.Crypto {
	public static class HashUtil {
		public static string GetMd5Sum(string str) {
			// First we need to convert the string into bytes, which
			// means using a text encoder.
			Encoder enc = Encoding.Unicode.GetEncoder();

			// Create a buffer large enough to hold the string
			var unicodeText = new byte[str.Length*2];
			enc.GetBytes(str.ToCharArray(), 0, str.Length, unicodeText, 0, true);

			// Now that we have a byte array we can ask the CSP to hash it
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] result = md5.ComputeHash(unicodeText);

			// Build the final string by converting each byte
			// into hex and appending it to a StringBuilder
			var sb = new StringBuilder();
			foreach (byte t in result) {
				sb.Append(t.ToString("X2"));
			}

			// And return it
			return sb.ToString();
		}
	}
}
