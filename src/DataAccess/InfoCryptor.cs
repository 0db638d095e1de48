/*
 * Encrypts text to base64 and back with TripleDES, taking the key passphrase from the handler
 * attached to OnKeyGen; with no handler both methods return an empty string. Each call builds a
 * new cipher from the passphrase, so a value decrypts only if the handler returns the same string
 * as it did at encryption.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Encrypts strings with TripleDES, using the string returned by OnKeyGen as a key.
	/// The output is encoded as base64/text.
	/// </summary>
	internal sealed class InfoCryptor
	{
		public delegate string KeyGenDelegate(int seed);
		public event KeyGenDelegate OnKeyGen = null;
		
		public string DecryptData(string encryptedBase64Value)
		{
			string Key;
			if (OnKeyGen != null) Key = OnKeyGen(1);
			else return "";
			string result;
			byte[] encryptedArr, resultArr;

			TripleDES cryptoProvider = TripleDES.Create();
			cryptoProvider.IV = new byte[8];

			PasswordDeriveBytes Gen = new PasswordDeriveBytes(Key, new byte[0]);
			// Derives a 128-bit (16-byte) key from the passphrase with MD5; EncryptData derives it
			// the same way, so the two keys match.
			cryptoProvider.Key = Gen.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
	
			encryptedArr = System.Convert.FromBase64String(encryptedBase64Value);

			CryptoStream CryptoWriter;
			System.IO.MemoryStream MemoryBuffer = new System.IO.MemoryStream(encryptedBase64Value.Length);
			CryptoWriter = new CryptoStream(MemoryBuffer,cryptoProvider.CreateDecryptor(),CryptoStreamMode.Write);
			CryptoWriter.Write(encryptedArr, 0, encryptedArr.Length);
			CryptoWriter.FlushFinalBlock();
			resultArr = new Byte[(int)MemoryBuffer.Length]; 
            // Writing left the stream position at the end, so rewind before reading.
            MemoryBuffer.Position = 0;
			MemoryBuffer.Read(resultArr, 0, (int)MemoryBuffer.Length); 
			// Closed only after reading, because closing the CryptoStream also closes the memory
			// stream.
			CryptoWriter.Close();

			result = System.Text.Encoding.UTF8.GetString(resultArr);
			return result;
		}

		public string EncryptData(string data)
		{
			string Key;
			if (OnKeyGen != null) Key = OnKeyGen(1);
			else return "";
			string result;
			byte[] dataArr, resultArr;

			TripleDES cryptoProvider = TripleDES.Create();
			cryptoProvider.IV = new byte[8];

			PasswordDeriveBytes Gen = new PasswordDeriveBytes(Key, new byte[0]);
			cryptoProvider.Key = Gen.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
	
			CryptoStream CryptoWriter;
			System.IO.MemoryStream MemoryBuffer = new System.IO.MemoryStream(data.Length*2);
			CryptoWriter = new CryptoStream(MemoryBuffer,cryptoProvider.CreateEncryptor(),CryptoStreamMode.Write);
			dataArr = System.Text.Encoding.UTF8.GetBytes(data);
			CryptoWriter.Write(dataArr, 0, dataArr.Length);
			// Padding fills out the last 8-byte block, so 5 bytes become 8 and 8 become 16; an
			// empty string becomes 8 bytes, or 12 base64 characters.
			CryptoWriter.FlushFinalBlock();
			resultArr = new Byte[(int)MemoryBuffer.Length]; 
            MemoryBuffer.Position = 0;
			MemoryBuffer.Read(resultArr, 0, (int)MemoryBuffer.Length); 
			CryptoWriter.Close();

			result = System.Convert.ToBase64String(resultArr);
			return result;
		}
	}
}
