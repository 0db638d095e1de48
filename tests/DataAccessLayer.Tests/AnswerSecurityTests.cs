/*
 * Checks that AnswerSecurity turns an answer with a non-ASCII character into different Base64 text
 * of 16 bytes that decrypts back.
 */
using System;
using Xunit;

namespace Quariza.UAMS.DataAccess.Tests
{
	public class AnswerSecurityTests
	{
		[Fact]
		public void AnAnswerIsStoredAsBase64AndDecryptsBack()
		{
			AnswerSecurity security = new AnswerSecurity();

			string encrypted = security.Encrypt("Mÿ first cat");

			Assert.NotEqual("Mÿ first cat", encrypted);
			Assert.Equal(16, Convert.FromBase64String(encrypted).Length);
			Assert.Equal("Mÿ first cat", security.Decrypt(encrypted));
		}
	}
}
