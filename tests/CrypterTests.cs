/*
 * Checks that a Verifier reading keys through EncryptedReader and the crypter test key set
 * verifies both stored signatures, and that altering one character of an encrypted key file makes
 * construction throw.
 */
using System;
using System.IO;
using Xunit;

namespace KeyCzarSharp.Tests {
	public class CrypterTests {
		static Verifier ReadEncrypted(string dir) {
			return new Verifier(new EncryptedReader(new FileReader(dir), new Crypter(new FileReader(VerifierTests.Data("crypter")))));
		}

		[Fact]
		public void EncryptedKeySetVerifiesBothVersions() {
			Verifier verifier = ReadEncrypted(VerifierTests.Data("verify-encrypted"));
			Assert.True(verifier.Verify(VerifierTests.hello, File.ReadAllText(VerifierTests.Data("sig.1"))));
			Assert.True(verifier.Verify(VerifierTests.hello, File.ReadAllText(VerifierTests.Data("sig.2"))));
		}

		[Fact]
		public void ChangedCiphertextFailsTheHmac() {
			string dir = VerifierTests.CopyKeySet("verify-encrypted");
			char[] key = File.ReadAllText(Path.Combine(dir, "1")).ToCharArray();
			// 'A' becomes 'B' and anything else becomes 'A', so the file always changes; it must
			// exceed 100 characters.
			key[100] = key[100] == 'A' ? 'B' : 'A';
			File.WriteAllText(Path.Combine(dir, "1"), new string(key));

			Assert.Throws<Exception>(() => ReadEncrypted(dir));
			Directory.Delete(dir, true);
		}
	}
}
