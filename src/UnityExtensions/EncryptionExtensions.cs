/*
 * The encoding of the strings the game keeps on the device (save file, settings, tokens, version
 * files): RC4 under BH6Constants.ENCRYPTION_SALT over the UTF-8 text, then Base64.
 */
using System;
using System.Text;

namespace UnityExtensions
{
	public static class EncryptionExtensions
	{
		public static string Encrypt(this string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
			return Convert.ToBase64String(new RC4(BH6Constants.ENCRYPTION_SALT).Encrypt(data));
		}

		public static string Decrypt(this string text)
		{
			byte[] data = Convert.FromBase64String(text ?? string.Empty);
			return Encoding.UTF8.GetString(new RC4(BH6Constants.ENCRYPTION_SALT).Decrypt(data));
		}
	}
}
