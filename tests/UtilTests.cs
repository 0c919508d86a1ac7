/*
 * Pins down Util's Base64 coding, byte conversions, EMSA message layout and key type lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace KeyCzarSharp.Tests {
	public class UtilTests {
		[Fact]
		public void DecodeTakesUnpaddedWebSafeBase64() {
			// 0xfb 0xff give Base64 values 62 and 63, where web-safe and standard alphabets
			// differ; padded, four bytes would end in two '='.
			byte[] data = { 0xfb, 0xff, 0x01, 0x02 };
			string encoded = Util.Encode(data);
			Assert.DoesNotContain("=", encoded);
			Assert.Equal(data, Util.Decode(encoded.Insert(2, " ")));
			Assert.ThrowsAny<Exception>(() => Util.Decode("abcde"));
		}

		[Fact]
		public void BytesAreBigEndianAndTrimmed() {
			Assert.Equal(new byte[] { 0, 0, 0, 1 }, Util.IntToBytes(1));
			Assert.Equal(new byte[] { 0x7f, 0 }, Util.TrimBytes(new byte[] { 0, 0, 0x7f, 0 }));
			Assert.Equal(new byte[] { 0 }, Util.TrimBytes(new byte[] { 0, 0 }));
		}

		[Fact]
		public void EmsaMessageFillsTheModulus() {
			byte[] message = Util.MakeEmsaMessage(new byte[] { 1, 2, 3 }, 2048);
			// 255 bytes, one short of a 2048-bit modulus; the hash fills bytes 235 to 254.
			Assert.Equal(255, message.Length);
			Assert.Equal(218, message.Skip(1).TakeWhile(b => b == 0xff).Count());
			Assert.Equal(Util.Hash(new byte[] { 1, 2, 3 }), message.Skip(235).ToArray());
		}

		[Fact]
		public void UnknownKeyTypeThrows() {
			// Lookup is case-sensitive: lowercase rsa_pub is unknown.
			Assert.Throws<KeyNotFoundException>(() => KeyType.GetType("rsa_pub"));
		}
	}
}
