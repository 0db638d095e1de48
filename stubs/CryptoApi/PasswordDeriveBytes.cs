// Stand-in for the Windows CryptoAPI key derivation of PasswordDeriveBytes.CryptDeriveKey, which
// Mono does not provide and .NET refuses off Windows. Compiled into the library only where the build
// is not on Windows; being in InfoCryptor's namespace, it is found before
// System.Security.Cryptography.PasswordDeriveBytes.
using System.Security.Cryptography;
using System.Text;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Derives a key from a password as CryptoAPI does for a key no longer than the hash.
	/// </summary>
	internal class PasswordDeriveBytes
	{
		private readonly string m_Password;

		public PasswordDeriveBytes(string password, byte[] salt)
		{
			m_Password = password;
		}

		/// <summary>
		/// Hashes the password's UTF-8 bytes with the named hash and returns the first keySize/8 bytes.
		/// </summary>
		public byte[] CryptDeriveKey(string algname, string alghashname, int keySize, byte[] rgbIV)
		{
			using (HashAlgorithm hash = HashAlgorithm.Create(alghashname))
			{
				byte[] digest = hash.ComputeHash(Encoding.UTF8.GetBytes(m_Password));
				byte[] key = new byte[keySize / 8];
				System.Array.Copy(digest, key, key.Length);
				return key;
			}
		}
	}
}
