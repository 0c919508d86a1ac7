/*
 * Edits the verify key set's metadata, checks it survives a ToString then Read round trip, and
 * checks the errors for removing an absent version or adding an existing one.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace KeyCzarSharp.Tests {
	public class KeyMetadataTests {
		static KeyMetadata ReadMeta() {
			return KeyMetadata.Read(File.ReadAllText(Path.Combine(VerifierTests.Data("verify"), "meta")));
		}

		[Fact]
		public void EditedMetadataReadsBack() {
			KeyMetadata km = ReadMeta();
			km.AddVersion(new KeyVersion(3, KeyStatus.ACTIVE, false));
			km.Versions.Single(v => v.Version == 2).SetStatus(KeyStatus.INACTIVE);
			// Versions 1 and 2 are in the unedited set, so only 2 and 3 should survive the round
			// trip.
			km.RemoveVersion(1);

			KeyMetadata read = KeyMetadata.Read(km.ToString());
			Assert.Equal(km.KeyType, read.KeyType);
			Assert.Equal(km.KeyPurpose, read.KeyPurpose);
			Assert.Equal(km.Encrypted, read.Encrypted);
			// Sorted, so version order is not asserted.
			Assert.Equal(new[] { "2 INACTIVE", "3 ACTIVE" }, read.Versions.Select(v => v.Version + " " + v.Status).OrderBy(s => s));
		}

		[Fact]
		public void AbsentOrPresentVersionThrows() {
			KeyMetadata km = ReadMeta();
			Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => km.RemoveVersion(3));
			Assert.Throws<ArgumentException>(() => km.AddVersion(new KeyVersion(1, KeyStatus.ACTIVE, false)));
		}
	}
}
