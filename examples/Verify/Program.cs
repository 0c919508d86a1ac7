using System;
using System.Text;

namespace KeyCzarSharp.Examples {
	/// <summary>
	/// Verify &lt;key set folder&gt; &lt;message&gt; &lt;signature&gt;: prints True or False.
	/// </summary>
	public class Program {
		public static void Main(string[] args) {
			Console.WriteLine(Verifier.Read(args[0]).Verify(Encoding.UTF8.GetBytes(args[1]), args[2]));
		}
	}
}
