/*
 * The RC4 stream cipher, used for the call_data of server replies (key HttpTask.e_token) and by
 * EncryptionExtensions for the saved strings. Each instance starts from the key, so use a new one
 * for each message.
 */
using System.Text;

namespace UnityExtensions
{
	public class RC4
	{
		byte[] m_state = new byte[256];
		int m_i;
		int m_j;

		public RC4(string key)
		{
			byte[] k = Encoding.UTF8.GetBytes(key ?? string.Empty);
			for (int i = 0; i < 256; i++)
			{
				m_state[i] = (byte)i;
			}
			for (int i = 0, j = 0; i < 256 && k.Length > 0; i++)
			{
				j = (j + m_state[i] + k[i % k.Length]) & 255;
				Swap(i, j);
			}
		}

		public byte[] Encrypt(byte[] data)
		{
			byte[] result = new byte[data.Length];
			for (int n = 0; n < data.Length; n++)
			{
				m_i = (m_i + 1) & 255;
				m_j = (m_j + m_state[m_i]) & 255;
				Swap(m_i, m_j);
				result[n] = (byte)(data[n] ^ m_state[(m_state[m_i] + m_state[m_j]) & 255]);
			}
			return result;
		}

		/// <summary>
		/// The same keystream undoes Encrypt.
		/// </summary>
		public byte[] Decrypt(byte[] data)
		{
			return Encrypt(data);
		}

		void Swap(int a, int b)
		{
			byte t = m_state[a];
			m_state[a] = m_state[b];
			m_state[b] = t;
		}
	}
}
