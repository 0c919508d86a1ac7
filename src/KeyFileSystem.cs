using System;
using System.IO;
namespace KeyCzarSharp {
	public class FileReader : Reader {
		private string path;

		/// <summary>
		/// path is a directory holding "meta" and one file named by each version number.
		/// </summary>
		public FileReader(string path) {
			this.path = path;
		}

		public string GetMetadata() {
			return File.ReadAllText(Path.Combine(path, "meta"));
		}

		/// <summary>
		/// Version 3 is read from the file "3" in the folder.
		/// </summary>
		public string GetKey(int version) {
			return File.ReadAllText(Path.Combine(path, version.ToString()));
		}
	}

	public class EncryptedReader : Reader {
		private Reader reader;
		private Crypter crypter;

		/// <summary>
		/// Key files read by reader are decrypted by crypter; the metadata is read as it is.
		/// </summary>
		public EncryptedReader(Reader reader, Crypter crypter) {
			this.reader = reader;
			this.crypter = crypter;
		}

		public string GetMetadata() {
			return reader.GetMetadata();
		}

		public string GetKey(int version) {
			return crypter.Decrypt(reader.GetKey(version));
		}
	}
}
