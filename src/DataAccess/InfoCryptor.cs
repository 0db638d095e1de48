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
			cryptoProvider.Key = Gen.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
	
			encryptedArr = System.Convert.FromBase64String(encryptedBase64Value);

			CryptoStream StreamReader;
			System.IO.MemoryStream MemoryBuffer = new System.IO.MemoryStream(encryptedBase64Value.Length);
			StreamReader = new CryptoStream(MemoryBuffer,cryptoProvider.CreateDecryptor(),CryptoStreamMode.Write);
			StreamReader.Write(encryptedArr, 0, encryptedArr.Length);
			StreamReader.FlushFinalBlock();
			resultArr = new Byte[(int)MemoryBuffer.Length]; 
            MemoryBuffer.Position = 0;
			MemoryBuffer.Read(resultArr, 0, (int)MemoryBuffer.Length); 
			StreamReader.Close();

			result = System.Text.Encoding.UTF8.GetString(resultArr);
			return result;
		}

		public string EncryptData(string data)
		{
			string Key;
			if (OnKeyGen != null) Key = OnKeyGen(1);
			else return "";
			string result;
			byte[] encryptedArr, resultArr;

			TripleDES cryptoProvider = TripleDES.Create();
			cryptoProvider.IV = new byte[8];

			PasswordDeriveBytes Gen = new PasswordDeriveBytes(Key, new byte[0]);
			cryptoProvider.Key = Gen.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
	
			CryptoStream StreamReader;
			System.IO.MemoryStream MemoryBuffer = new System.IO.MemoryStream(data.Length*2);
			StreamReader = new CryptoStream(MemoryBuffer,cryptoProvider.CreateEncryptor(),CryptoStreamMode.Write);
			encryptedArr = System.Text.Encoding.UTF8.GetBytes(data);
			StreamReader.Write(encryptedArr, 0, encryptedArr.Length);
			StreamReader.FlushFinalBlock();
			resultArr = new Byte[(int)MemoryBuffer.Length]; 
            MemoryBuffer.Position = 0;
			MemoryBuffer.Read(resultArr, 0, (int)MemoryBuffer.Length); 
			StreamReader.Close();

			result = System.Convert.ToBase64String(resultArr);
			return result;
		}
	}
}
