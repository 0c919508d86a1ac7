/*
 * Holds a key set's metadata and its versions, and converts both to and from JSON.
 * KeyMetadata.Read parses the name, purpose, type, encrypted flag and a versions array, and
 * creates a KeyVersion for each entry. ToString writes the same fields back and nests each version
 * as an object. Versions are indexed by version number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyCzarSharp.Extensions;

namespace KeyCzarSharp {
	public class KeyMetadata {
		private string name;
		private KeyType keytype;
		private KeyPurpose purpose;
		private bool encrypted;
		
		private Dictionary<int, KeyVersion> versions;
	
		public KeyType KeyType { 
			get { return keytype; }
		}
		
		public KeyPurpose KeyPurpose { 
			get { return purpose; }
		}
		
		public bool Encrypted {
			get { return encrypted; }
		}
		
		public List<KeyVersion> Versions {
			// Each call returns a new list, so changing the list leaves the set as it is, but the
			// KeyVersion objects in it are shared.
			get { return versions.Values.ToList(); }
		}
		
		public KeyMetadata(string name, KeyPurpose purpose, KeyType keytype, bool encrypted) {
			this.name = name;
			this.purpose = purpose;
			this.keytype = keytype;
			this.encrypted = encrypted;
			versions = new Dictionary<int, KeyVersion>();
		}
		
		public override string ToString() {
			// Each version is serialized and then parsed back, so it nests as a JSON object rather
			// than a quoted string. The flag is written as "True" or "False", which bool.Parse in
			// Read accepts.
			return new Dictionary<string, object>() {
				{ "name", name },
				{ "purpose", purpose.ToString() },
				{ "type", keytype.Name },
				{ "encrypted", encrypted.ToString() },
				{ "versions", versions.Values.Select(s=>s.ToString().FromJSON()).ToList() }
			}.ToJSON();
			
		}
		
		public bool AddVersion(KeyVersion kv) {
			// Dictionary.Add throws ArgumentException on a version number that is already present.
			versions.Add(kv.Version, kv);
			return true;
		}
		
		public KeyVersion RemoveVersion(int version) {
			if (!versions.ContainsKey(version)) 
				throw new KeyNotFoundException("No such version number: " + version);
			
			KeyVersion kv = versions[version];
			versions.Remove(version);
			return kv;
		}
		
		public static KeyMetadata Read(string json) {
			Dictionary<string, object> dict = json.FromJSON();
			KeyMetadata km = new KeyMetadata(
				dict["name"].ToString(), 
				(KeyPurpose)Enum.Parse(typeof(KeyPurpose), dict["purpose"].ToString()),
				KeyType.GetType(dict["type"].ToString()), bool.Parse(dict["encrypted"].ToString())
			);
			
			// The deserializer returns the JSON array as an ArrayList, and each element as a
			// dictionary.
			foreach (Dictionary<string, object> version in dict["versions"] as System.Collections.ArrayList) {
				km.AddVersion(new KeyVersion(
					int.Parse(version["versionNumber"].ToString()),
					(KeyStatus)Enum.Parse(typeof(KeyStatus), version["status"].ToString()),
					bool.Parse(version["exportable"].ToString())
				));
			}
			
			return km;
		}
	}

	public class KeyVersion {
		private int version;
		private KeyStatus status;
		private bool exportable;
		
		public int Version {
			get { return version; }
		}
		
		public KeyStatus Status {
			get {
				return status;
			}
		}
		
		public KeyVersion(int version, KeyStatus status, bool exportable) {
			this.version = version;
			this.status = status;
			this.exportable = exportable;
		}
		
		public void SetStatus(KeyStatus status) {
			this.status = status;
		}
		
		public override string ToString() {
			return new Dictionary<string, object>() {
				{ "versionNumber", version },
				{ "status", status.ToString() },
				{ "exportable", exportable.ToString() }
			}.ToJSON();
		}
		
		public static KeyVersion Read(string json) {
			Dictionary<string, object> dict = json.FromJSON();
			return new KeyVersion(
				int.Parse(dict["versionNumber"].ToString()), 
				(KeyStatus)Enum.Parse(typeof(KeyStatus), dict["status"].ToString()),
				bool.Parse(dict["exportable"].ToString())
			);
		}
	}
}
