/*
 * Key version statuses and key purposes, which metadata names by exact member name.
 */
namespace KeyCzarSharp {
	public enum KeyStatus { PRIMARY, ACTIVE, INACTIVE }
	public enum KeyPurpose { DECRYPT_AND_ENCRYPT, ENCRYPT, SIGN_AND_VERIFY, VERIFY }
}
