using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Encrypts and decrypts answers with a key supplied by a simple key generator.
	/// </summary>
	class AnswerSecurity
	{
		/// <summary>
		/// Each instance has its own cryptor wired to KeyGenHandler. Without that subscription,
		/// Encrypt and Decrypt return an empty string.
		/// </summary>
		InfoCryptor m_Cryptor;

		//---------------------------------------------------------------------
		// Construction
		//---------------------------------------------------------------------
		public AnswerSecurity()
		{
			m_Cryptor = new InfoCryptor();
			m_Cryptor.OnKeyGen += new InfoCryptor.KeyGenDelegate(KeyGenHandler);
		}

		// For now - a very simple KeyGen handler
		public string KeyGenHandler(int seed)
		{
			// The same string is returned for every seed. Changing it makes every answer encrypted
			// earlier fail to decrypt.
			return "YOUR_ANSWER_ENCRYPTION_KEY";
		}

		public string Encrypt(string Data)
		{
			return m_Cryptor.EncryptData(Data);
		}

		public string Decrypt(string Data)
		{
			return m_Cryptor.DecryptData(Data);
		}
	}
}
