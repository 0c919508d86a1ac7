/*
 * Names and numbers the supported key types, and keeps a fixed registry of the six of them by
 * name, each with its allowed sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KeyCzarSharp {
	public abstract class NameID {
		private string name;
		private int id;
		
		public string Name {
			get { return name; }
		}
		
		public int ID {
			get { return id; }
		}
		
		public NameID(string name, int id) {
			this.id = id;
			this.name = name;
		}
	}
	
	public class KeyType : NameID {
		static Dictionary<string, KeyType> types = new Dictionary<string, KeyType>() {
			{ "AES", new KeyType("AES", 0, new List<int>() { 128, 192, 256 }, 0) },
			{ "HMAC_SHA1", new KeyType("HMAC_SHA1", 1, new List<int>() { 256 }, 20) },
			{ "DSA_PRIV", new KeyType("DSA_PRIV", 2, new List<int>() { 1024 }, 48) },
			{ "DSA_PUB", new KeyType("DSA_PUB", 3, new List<int>() { 1024 }, 48) },
			{ "RSA_PRIV", new KeyType("RSA_PRIV", 4, new List<int>() { 2048, 4096, 1024, 768, 512 }, 256) },
			{ "RSA_PUB", new KeyType("RSA_PUB", 5, new List<int>() { 2048, 4096, 1024, 768, 512 }, 256) }
		};

		private List<int> sizes;
		private int outputsize;
		
		public KeyType(string name, int id, List<int> sizes, int outputsize) : base(name, id) {
			this.sizes = sizes;
			this.outputsize = outputsize;
		}

		public int DefaultSize {
			// The first listed size is the default, so AES defaults to 128 and both RSA types
			// default to 2048.
			get { return sizes[0]; }
		}
		
		public bool IsValidSize(int size) {
			return sizes.Contains(size);
		}
		
		public static KeyType GetType(string name) {
			// An unknown name throws KeyNotFoundException, so metadata whose type is not one of
			// the six registered names is rejected.
			return types[name];
		}
	}
}
