/*
 * Exceptions for signatures shorter than the header and for an unsupported version byte.
 */
using System;

namespace KeyCzarSharp {
	class ShortSignatureException : Exception {
		public ShortSignatureException(int length) : base("Sigature too short:" + length) {}
	}
	class BadVersionException : Exception {
		public BadVersionException(int version) : base("Bad version:" + version) {}
	}
}
