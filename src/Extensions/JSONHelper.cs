/*
 * Extension methods that turn any object into a JSON string, and a JSON object string into a
 * string-keyed dictionary. Each call uses a new JavaScriptSerializer. Nested objects come back as
 * dictionaries and arrays come back as ArrayList.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace KeyCzarSharp.Extensions {
	public static class JSONHelper {
		public static string ToJSON(this object obj) {
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			return serializer.Serialize(obj);
		}

		public static string ToJSON(this object obj, int recursionDepth) {
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			serializer.RecursionLimit = recursionDepth; return serializer.Serialize(obj);
		}

		public static Dictionary<string, object>  FromJSON(this string s)  {
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			return serializer.Deserialize<Dictionary<string, object>>(s);
		}
	}
}
