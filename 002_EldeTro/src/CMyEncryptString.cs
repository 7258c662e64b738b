/*
 * Encrypts and decrypts strings with AES. The key and IV are derived from the given password and
 * the class salt through Rfc2898DeriveBytes, the text is UTF-16 encoded, and the output is Base64.
 * Decrypt reverses Encrypt only when the same password is passed. Thin HttpUtility wrappers
 * provide URL and HTML encoding.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Web;


namespace EldeTro
{
	public static class CMyEncryptString
	{
		private static readonly byte[] _abSalt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C };

        public static string Encrypt(string sEncryptionKey, string sClearText)
		{
			byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(sClearText);
			using (Aes encryptor = Aes.Create())
			{
				Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(sEncryptionKey, _abSalt);
				// The key must be taken before the IV in both methods, because consecutive
				// GetBytes calls continue the same derived stream.
				encryptor.Key = pdb.GetBytes(32);
				encryptor.IV = pdb.GetBytes(16);
				using (MemoryStream ms = new MemoryStream())
				{
					using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(clearBytes, 0, clearBytes.Length);
						cs.Close();
					}
					sClearText = Convert.ToBase64String(ms.ToArray());
				}
			}
			return sClearText;
		}

        public static string Decrypt(string sEncryptionKey, string sCipherText)
		{
			// A Base64 "+" that passed through URL decoding arrives as a space, so it is restored
			// before decoding. Text that is still not valid Base64 makes FromBase64String throw
			// FormatException.
			sCipherText = sCipherText.Replace(" ", "+");
			byte[] cipherBytes = Convert.FromBase64String(sCipherText);
			using (Aes encryptor = Aes.Create())
			{
				Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(sEncryptionKey, _abSalt);
				encryptor.Key = pdb.GetBytes(32);
				encryptor.IV = pdb.GetBytes(16);
				using (MemoryStream ms = new MemoryStream())
				{
					using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cs.Write(cipherBytes, 0, cipherBytes.Length);
						cs.Close();
					}
					sCipherText = System.Text.Encoding.Unicode.GetString(ms.ToArray());
				}
			}
			return sCipherText;
		}

		public static string UrlEncode(string Url)
		{
			return System.Web.HttpUtility.UrlEncode(Url);
		}
		public static string HtmlEncode(string Url)
		{
			return System.Web.HttpUtility.HtmlEncode(Url);
		}

	}
}
