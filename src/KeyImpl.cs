/*
 * Key classes that read stored key JSON and then check or decrypt data. Key.ReadKey chooses a
 * subclass by the KeyType name. RSAPublicKey rebuilds an RSA provider from the modulus, public
 * exponent and size, and checks SHA-1 PKCS#1 v1.5 signatures. AESKey holds an AES key and an HMAC
 * key, checks HMAC-SHA1 tags and decrypts IV-prefixed data. Each key gives a short id from
 * GetHash: the first four bytes of a length-prefixed SHA-1 over its key material. Keyczar uses
 * this id to find the key named in a message header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using KeyCzarSharp.Extensions;

namespace KeyCzarSharp {
	public abstract class Key {
		private KeyType keytype;
		private string keystring;
		/// <summary>
		/// The constructor sets this to the key type's first listed size, and the RSAPublicKey
		/// constructors overwrite it.
		/// </summary>
		protected int keysize;
		
		public string KeyString {
			get { return keystring; }
		}
		
		public KeyType KeyType {
			get { return keytype; }
		}
		
		public int KeySize {
			get { return keysize; }
		}
		
		public Key(KeyType keytype) {
			this.keytype = keytype;
			keysize = this.keytype.DefaultSize;
		}
		
		public abstract bool Verify(byte[] data, byte[] signature);
		public abstract string GetHash();
		
		/// <summary>
		/// Only RSA_PUB and AES are handled; any other type name throws NotImplementedException.
		/// </summary>
		public static Key ReadKey(KeyType kt, string key_json) {
			switch (kt.Name) {
				case "RSA_PUB":
					return RSAPublicKey.Read(key_json);
					
				case "AES":
					return AESKey.Read(key_json);
					
				default:
					throw new NotImplementedException("This keytype has not been implemented");
			}
		}
	}
	
	public abstract class AsymmetricKey : Key {
		/// <summary>
		/// For RSA keys this holds the decoded "modulus" and "publicExponent" byte arrays, which
		/// GetHash reads back.
		/// </summary>
		protected Dictionary<string, object> parms;
		
		public AsymmetricKey(KeyType kt, Dictionary<string, object> parms) : base(kt) {
			this.parms = parms;
		}
	}

	public abstract class PublicKey : AsymmetricKey {
		public PublicKey(KeyType kt, Dictionary<string, object> parms) : base(kt, parms) { }
	}

	public class RSAPublicKey : PublicKey {
		private RSACryptoServiceProvider csp;
		/// <summary>
		/// The deformatter is set up for SHA-1 and bound to csp, so Verify must pass it a SHA-1
		/// digest rather than the raw data.
		/// </summary>
		private RSAPKCS1SignatureDeformatter emsa;

		public RSAPublicKey(object csp, Dictionary<string, object> parms) : base(KeyType.GetType("RSA_PUB"), parms) {
			this.csp = csp as RSACryptoServiceProvider;
			keysize = KeyType.DefaultSize;

			emsa = new RSAPKCS1SignatureDeformatter();
			emsa.SetHashAlgorithm("SHA1");
			emsa.SetKey(this.csp);
		}

		public RSAPublicKey(object csp, int size, Dictionary<string, object> parms) : base(KeyType.GetType("RSA_PUB"), parms) {
			this.csp = csp as RSACryptoServiceProvider;
			keysize = size;

			emsa = new RSAPKCS1SignatureDeformatter();
			emsa.SetHashAlgorithm("SHA1");
			emsa.SetKey(this.csp);
		}

		public static RSAPublicKey Read(string key_json) {
			Dictionary<string, object> rsa = key_json.FromJSON();
			// Both values are kept as decoded, untrimmed byte arrays, and they are trimmed again
			// wherever they are used.
			Dictionary<string, object> parms = new Dictionary<string, object>() {
				{ "modulus", Util.Decode(rsa["modulus"].ToString()) },
				{ "publicExponent", Util.Decode(rsa["publicExponent"].ToString()) }
			};
			
			RSAParameters rsaparams = new RSAParameters();
			// Leading zero bytes are stripped, so {0, 5, 7} becomes {5, 7}.
			rsaparams.Modulus = Util.TrimBytes((byte[])parms["modulus"]);
			rsaparams.Exponent = Util.TrimBytes((byte[])parms["publicExponent"]);
			
			// The stored "size" field sizes the provider and also becomes KeySize. A missing or
			// non-numeric field throws.
			RSACryptoServiceProvider rsacsp = new RSACryptoServiceProvider(int.Parse(rsa["size"].ToString()));
			rsacsp.ImportParameters(rsaparams);

			return new RSAPublicKey(rsacsp, int.Parse(rsa["size"].ToString()), parms);			
		}

		public override string GetHash() {
			// The id uses the trimmed modulus and exponent, so an encoding with extra leading zero
			// bytes gives the same id.
			byte[] prefixhash = Util.PrefixHash(Util.TrimBytes((byte[])parms["modulus"]), Util.TrimBytes((byte[])parms["publicExponent"]));
			// KEY_HASH_SIZE is 4, and 4 bytes encode to 6 web-safe Base64 characters once the
			// padding is removed.
			return Util.Encode(prefixhash.Take(Keyczar.KEY_HASH_SIZE).ToArray());
		}

		public override bool Verify(byte[] data, byte[] signature) {
			// The data is hashed here with SHA-1, and the deformatter checks the signature against
			// that digest under the public key.
			return emsa.VerifySignature(Util.Hash(data), signature);
		}
	}

	public class AESKey : Key {
		private byte[] aeskey;
		private byte[] hmackey;

		public AESKey(byte[] aeskey, byte[] hmackey) : base(KeyType.GetType("AES")) {
			this.aeskey = aeskey;
			this.hmackey = hmackey;
		}

		/// <summary>
		/// Expects "aesKeyString" and an "hmacKey" object with "hmacKeyString", both web-safe Base64.
		/// </summary>
		public static AESKey Read(string key_json) {
			Dictionary<string, object> aes = key_json.FromJSON();
			// The HMAC key sits in a nested JSON object, which the deserializer returns as a
			// dictionary.
			Dictionary<string, object> hmac = (Dictionary<string, object>)aes["hmacKey"];
			return new AESKey(Util.Decode(aes["aesKeyString"].ToString()), Util.Decode(hmac["hmacKeyString"].ToString()));
		}

		/// <summary>
		/// Key id is the first KEY_HASH_SIZE (4) bytes of the prefix hash of the AES and HMAC key bytes.
		/// </summary>
		public override string GetHash() {
			return Util.Encode(Util.PrefixHash(aeskey, hmackey).Take(Keyczar.KEY_HASH_SIZE).ToArray());
		}

		/// <summary>
		/// signature must be the HMAC-SHA1 of data under the HMAC key.
		/// </summary>
		public override bool Verify(byte[] data, byte[] signature) {
			// A fresh HMAC is computed and compared byte by byte, so a signature of the wrong
			// length returns false.
			return new HMACSHA1(hmackey).ComputeHash(data).SequenceEqual(signature);
		}

		/// <summary>
		/// ciphertext is the 16-byte IV, then AES-CBC with PKCS#7 padding.
		/// </summary>
		public byte[] Decrypt(byte[] ciphertext) {
			// For a 48-byte input, bytes 0 to 15 are the IV and bytes 16 to 47 are decrypted, and
			// the decryptor strips the padding.
			return Aes.Create().CreateDecryptor(aeskey, ciphertext.Take(16).ToArray()).TransformFinalBlock(ciphertext, 16, ciphertext.Length - 16);
		}
	}
}
