/*
 * Loads a key set through a Reader and decodes messages with it. The base constructor reads the
 * metadata and checks the purpose through the subclass. It requires an EncryptedReader when the
 * metadata is marked encrypted, then indexes every version's key both by KeyVersion and by hash.
 * Verifier and Crypter decode web-safe Base64, read a 5-byte header (a version byte and a 4-byte
 * key hash), find the key by that hash and pass the remainder on to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Text;
using KeyCzarSharp.Extensions;

namespace KeyCzarSharp {
	public interface Reader {
		string GetMetadata();
		string GetKey(int version);
	}

	public abstract class Keyczar {
		public const int VERSION = 0;
		public const byte VERSION_BYTE = 0;
		public const int KEY_HASH_SIZE = 4;
		public const int HEADER_SIZE = 5;

		public abstract bool IsAcceptablePurpose(KeyPurpose purpose);

		private KeyMetadata metadata;
		private int defaultsize;
		private KeyVersion primaryversion;
		private Dictionary<string, Key> keysbyhash;
		/// <summary>
		/// KeyVersion does not override equality, so a lookup here needs the same instances that
		/// Versions returns.
		/// </summary>
		private Dictionary<KeyVersion, Key> keysbyversion;
		
		public Keyczar(Reader reader) {
			metadata = KeyMetadata.Read(reader.GetMetadata());
			defaultsize = metadata.KeyType.DefaultSize; keysbyhash = new Dictionary<string, Key>(); keysbyversion = new Dictionary<KeyVersion, Key>();
			// This call runs inside the base constructor before any subclass constructor body, so
			// an override must not rely on subclass fields.
			if (!IsAcceptablePurpose(metadata.KeyPurpose))
				throw new Exception("Unacceptable purpose: " + metadata.KeyPurpose.ToString());
			
			if (metadata.Encrypted && !(reader is EncryptedReader))
				throw new Exception("Need encrypted reader");

			// A second PRIMARY version throws, and with no PRIMARY version at all, PrimaryKey
			// throws.
			foreach(KeyVersion kv in metadata.Versions) {
				if (kv.Status == KeyStatus.PRIMARY) {
					if (primaryversion != null)
						throw new Exception("Key sets may only have a single primary version");
					primaryversion = kv;
				}
				
				Key key = Key.ReadKey(metadata.KeyType, reader.GetKey(kv.Version));
				AddKey(kv, key);
			}
		}
		
		public List<KeyVersion> Versions {
			get {
				return keysbyversion.Keys.ToList();
			}
		}
		
		public Key PrimaryKey {
			get {
				return GetKey(primaryversion);
			}
		}
		
		public Key ParseHeader(byte[] header) {
			int version = header[0];
			if (version != VERSION)
				throw new BadVersionException(version);

			// The 4 hash bytes encode to the same 6-character string that GetHash produced.
			string hash = Util.Encode(header.Skip(1).ToArray());
			
			return GetKey(hash);
		}
		
		public Key GetKey(object id_or_hash) {
			if (id_or_hash is string)
				return keysbyhash[(string)id_or_hash];
				
			else if (id_or_hash is KeyVersion)
				return keysbyversion[id_or_hash as KeyVersion];
				
			throw new Exception("No such key:" + id_or_hash.ToString());
		}
		
		private void AddKey(KeyVersion version, Key key) {
			keysbyversion.Add(version, key);
			// Two keys with the same hash make Add throw, which stops construction of the whole
			// set.
			keysbyhash.Add(key.GetHash(), key);
		}
	}

	public class Verifier : Keyczar {
		public Verifier(Reader reader) : base(reader) { }

		public static Verifier Read(string path) {
			return new Verifier(new FileReader(path));
		}

		public override bool IsAcceptablePurpose(KeyPurpose purpose) {
			return purpose == KeyPurpose.VERIFY || purpose == KeyPurpose.SIGN_AND_VERIFY;
		}

		public bool Verify(byte[] data, string signature) {
			byte[] sig = Util.Decode(signature);

			List<byte> list = data.ToList();
			// The key checks the data followed by one 0 byte, so a signature is valid only over
			// that extended form.
			list.Add(0);

			byte[] header = sig.Take(Keyczar.HEADER_SIZE).ToArray();
			if (sig.Length < Keyczar.HEADER_SIZE)
				throw new ShortSignatureException(sig.Length);

			Key key = ParseHeader(header);
			byte[] rest = sig.Skip(Keyczar.HEADER_SIZE).ToArray();

			return key.Verify(list.ToArray(), rest);
		}
	}

	public class Crypter : Keyczar {
		public Crypter(Reader reader) : base(reader) { }

		public override bool IsAcceptablePurpose(KeyPurpose purpose) {
			return purpose == KeyPurpose.DECRYPT_AND_ENCRYPT;
		}

		/// <summary>
		/// Ciphertext layout is HEADER_SIZE (5) header bytes, the IV and AES-CBC ciphertext, then the
		/// 20-byte HMAC-SHA1 of all before it. Throws if the HMAC does not match.
		/// </summary>
		public string Decrypt(string ciphertext) {
			byte[] data = Util.Decode(ciphertext);
			AESKey key = (AESKey)ParseHeader(data.Take(Keyczar.HEADER_SIZE).ToArray());
			// The last 20 bytes are the HMAC tag. For example, a 73-byte input gives 53 signed
			// bytes (5 header, 16 IV, 32 ciphertext).
			byte[] signed = data.Take(data.Length - 20).ToArray();
			if (!key.Verify(signed, data.Skip(signed.Length).ToArray()))
				throw new Exception("HMAC does not match");

			return Encoding.UTF8.GetString(key.Decrypt(signed.Skip(Keyczar.HEADER_SIZE).ToArray()));
		}
	}

	public class Util {
		public static SHA1 SHA {
			get { return SHA1.Create(); }
		}

		public static byte[] Decode(string data) {
			data = data.Replace(" ", String.Empty);
			// A length of 1 mod 4 cannot be Base64, so it throws. Otherwise "abc" becomes "abc="
			// and "ab" becomes "ab==".
			if (data.Length % 4 == 1)
				throw new Exception("Base64 gone bad");
			while (data.Length % 4 != 0) {
				data += "=";  //Pad the input if it is not a multiple of 4
			}
			return Convert.FromBase64String(data.Replace("-", "+").Replace("_", "/"));
		}

		public static string Encode(byte[] data) {
			return Convert.ToBase64String(data).Replace("+", "-").Replace("/", "_").Replace("=", String.Empty);
		}

		public static byte[] PrefixHash(params object[] objs) {
			List<byte> tohash = new List<byte>();
			
			foreach (var obj in objs) {
				// Each array is preceded by its length as 4 big-endian bytes, so {1,2},{3} hashes
				// differently from {1},{2,3}.
				tohash.AddRange(IntToBytes(((byte[])obj).Length));
				tohash.AddRange((byte[])obj);
			}
			return SHA.ComputeHash(tohash.ToArray());
		}

		public static byte[] IntToBytes(int n) {
			// On a little-endian host, the swap followed by low-byte-first extraction gives
			// big-endian bytes, so 5 becomes {0,0,0,5}.
			n = IPAddress.HostToNetworkOrder(n); //bitwise switch
			var bytes = new byte[4];

			for (int i = 0; i <= 3; i++) {
				bytes[i] = (byte)((n >> (i * 8)) & 0xff);
			}

			return bytes;
		}

		public static byte[] TrimBytes(byte[] bytestotrim) {
			// An empty or all-zero input becomes a single zero byte.
			byte[] noleadingnulls = bytestotrim.SkipWhile(s => s == 0).ToArray();
			if (noleadingnulls.Length == 0) {
				return new byte[1];
			}
			else 
				return noleadingnulls;
		}

		public static byte[] MakeEmsaMessage(byte[] data, int modulus_size) {
			//Hash the data using SHA1
			
			List<byte> ret = new List<byte>();
			byte[] hashid = new byte[]{48, 33, 48, 9, 6, 5, 43, 14, 3, 2, 26, 5, 0, 4, 20};
			byte[] hash = Util.Hash(data);

			ret.Add(1);
			for (int i = 0; i < modulus_size/8 - hashid.Length - hash.Length - 3; i++)
				ret.Add(255);
			ret.Add(0);
			ret.AddRange(hashid);
			ret.AddRange(hash);

			return ret.ToArray();
		}

		public static byte[] Hash(byte[] data) {
			return SHA.ComputeHash(data);
		}
	}
}
