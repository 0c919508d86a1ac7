/*
 * Tests Verifier against the checked-in verify key set and two stored signatures, and provides
 * shared helpers: Data locates test files under the output directory's testdata folder, and
 * CopyKeySet makes a throwaway copy that a test may edit and must delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace KeyCzarSharp.Tests {
	public class VerifierTests {
		public static string Data(string name) {
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testdata", name);
		}

		public static string CopyKeySet(string name) {
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			foreach (string file in Directory.GetFiles(Data(name)))
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
			return dir;
		}

		public static readonly byte[] hello = Encoding.UTF8.GetBytes("hello world");

		[Fact]
		public void VerifiesBothVersionsAndRejectsOtherData() {
			Verifier verifier = Verifier.Read(Data("verify"));
			Assert.True(verifier.Verify(hello, File.ReadAllText(Data("sig.1"))));
			Assert.True(verifier.Verify(hello, File.ReadAllText(Data("sig.2"))));
			Assert.False(verifier.Verify(Encoding.UTF8.GetBytes("hello world!"), File.ReadAllText(Data("sig.1"))));
		}

		[Fact]
		public void VerifiesOnManyThreadsAtOnce() {
			Verifier verifier = Verifier.Read(Data("verify"));
			string sig = File.ReadAllText(Data("sig.1"));
			// 500 parallel checks against one Verifier instance; every one must return true.
			Assert.True(Enumerable.Range(0, 500).AsParallel().All(i => verifier.Verify(hello, sig)));
		}

		[Fact]
		public void MalformedSignaturesThrow() {
			Verifier verifier = Verifier.Read(Data("verify"));
			byte[] sig = Util.Decode(File.ReadAllText(Data("sig.1")));
			Assert.ThrowsAny<Exception>(() => verifier.Verify(hello, Util.Encode(new byte[] { 0, 1, 2, 3 })));

			// Setting the first byte of an otherwise valid signature to 1 must throw rather than
			// return false.
			sig[0] = 1;
			Assert.ThrowsAny<Exception>(() => verifier.Verify(hello, Util.Encode(sig)));

			sig[0] = 0;
			// With byte 0 set back to 0, flipping byte 1 must fail the key lookup, so that byte
			// takes part in choosing the key.
			sig[1] ^= 0xff;
			Assert.Throws<KeyNotFoundException>(() => verifier.Verify(hello, Util.Encode(sig)));
		}

		/// <summary>
		/// Each row edits one value in a copied meta file; Assert.IsType needs that exact exception
		/// type, and Record.Exception gives null, failing the check, if construction succeeds.
		/// </summary>
		[Theory]
		[InlineData("\"VERIFY\"", "\"DECRYPT_AND_ENCRYPT\"", typeof(Exception))]
		[InlineData("\"encrypted\": false", "\"encrypted\": true", typeof(Exception))]
		[InlineData("\"ACTIVE\"", "\"PRIMARY\"", typeof(Exception))]
		[InlineData("\"RSA_PUB\"", "\"DSA_PUB\"", typeof(NotImplementedException))]
		public void LoadRefusesBadMetadata(string from, string to, Type expected) {
			string dir = CopyKeySet("verify");
			File.WriteAllText(Path.Combine(dir, "meta"), File.ReadAllText(Path.Combine(dir, "meta")).Replace(from, to));

			Assert.IsType(expected, Record.Exception(() => new Verifier(new FileReader(dir))));
			Directory.Delete(dir, true);
		}
	}
}
