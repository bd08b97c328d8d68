using static Proxy.Log.LogManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace ProxyHelperManaged
{
	/// <summary>
	/// DataContractJsonSerializer only writes members marked DataMember, so the dictionary must
	/// keep that attribute to appear in the encoded bundle context.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	class BundleContextBlob
	{
		[System.Runtime.Serialization.DataMember]
		public Dictionary<String, String> Properties;
	}

	/// <summary>
	/// Methods related to basic install/utility type tasks
	/// </summary>
	public class InstallUtil
	{
		public InstallUtil()
		{

		}

		/// <summary>
		/// A wrapper for ProtectedData.Decrypt
		/// returns string.empty if input string is null, or on error
		/// </summary>
		public String Decrypt(String EncryptedValue)
		{
			byte[] DecryptedData = DecryptToBytes(EncryptedValue);
			if (DecryptedData == null)
			{
				return string.Empty;
			}
			return Encoding.Unicode.GetString(DecryptedData); ;
		}

		/// <summary>
		/// Wrapper for ProtectedData.Decrypt
		/// Returns null if input string is null or on error
		/// </summary>
		public byte[] DecryptToBytes(String EncryptedValue)
		{
			if (EncryptedValue == null)
			{
				return null;
			}
			try
			{
				// Each byte is two hex characters, so "0a1b" becomes two bytes. An odd-length
				// string makes Substring throw ArgumentOutOfRangeException, which is not caught
				// here and reaches the caller.
				byte[] BinaryData = new byte[EncryptedValue.Length / 2];
				for (int i = 0; i < EncryptedValue.Length; i += 2)
				{
					// Byte.Parse throws FormatException on non-hex text; only
					// CryptographicException is caught below, so malformed input throws instead of
					// returning null.
					BinaryData[i / 2] = Byte.Parse(EncryptedValue.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
				}

				// the null second argument leads to some default application-specific entropy, which
				// is just fine here because it doesn't matter 
				return ProtectedData.Unprotect(BinaryData, null, DataProtectionScope.LocalMachine);
			}
			catch (System.Security.Cryptography.CryptographicException CEx)
			{
				// this can happen if the value was incorrectly 
				// encrypted across different machines, different versions of the operating
				// system or different versions of the product
				PrxLog.WriteError("InstallUtil.DecryptToBytes failed in ProtectedData.Unrotect:");
				PrxLog.WriteException(CEx);
			}
			return null;
		}

		/// <summary>
		/// Wrapper for ProtectedData.Encrypt
		/// returns string.empty on error
		/// </summary>
		public String Encrypt(String Value)
		{
			// UTF-16 bytes are encrypted, so Decrypt must read them back with Encoding.Unicode; a
			// different encoding on either side garbles the text.
			return Encrypt(Encoding.Unicode.GetBytes(Value));
		}

		/// <summary>
		/// Wrapper for ProtectedData.Encrypt
		/// returns string.empty on error
		/// </summary>
		public string Encrypt(byte[] Buffer)
		{
			string EncryptedValue = string.Empty;
			try
			{
				// the null second argument leads to some default application-specific entropy, which
				// is just fine here because it doesn't matter 
				byte[] RawValue = ProtectedData.Protect(Buffer, null, DataProtectionScope.LocalMachine);
				// The output is two lowercase hex characters per encrypted byte, which is the
				// format DecryptToBytes parses.
				foreach (byte EncryptedByte in RawValue)
				{
					// lowercase 2 digit hex
					EncryptedValue += String.Format("{0:x2}", EncryptedByte);
				}
			}
			catch (System.Security.Cryptography.CryptographicException CEx)
			{
				PrxLog.WriteError("InstallUtil.Encrypt failed in ProtectedData.Protect:");
				PrxLog.WriteException(CEx);
			}
			return EncryptedValue;
		}

		/// <summary>
		/// Decode the set of key-value pairs ("properties") known as the "bundle context".
		/// Data sent to the wix/msi bundle is serialized, encrypted and sent via command line.
		/// The addition of the bundle context (properties) is a future enhancement, currently we only
		/// save install choices (on +install) or restore them (on -repair).
		/// </summary>
		public Dictionary<String, String> DecodeBundleContext(String EncodedBundleContext)
		{
			// A null or undecryptable value gives an empty dictionary rather than an exception, so
			// callers cannot tell a missing context from an empty one.
			byte[] decrypted = DecryptToBytes(EncodedBundleContext);
			if (decrypted == null)
			{
				PrxLog.WriteError("DecodeBundleContext failed, returning empty set of properties");
				return new Dictionary<String, String>();
			}

			DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BundleContextBlob));
			MemoryStream InputStream = new MemoryStream(decrypted);
			// JSON that does not match BundleContextBlob throws here; the Properties returned may
			// be null if the JSON lacks that member.
			BundleContextBlob Blob = (BundleContextBlob)ser.ReadObject(InputStream);
			return Blob.Properties;
		}

		///
		/// Encode the set of key-value pairs ("properties") known as the "bundle context".
		/// Data sent to the wix/msi bundle is serialized, encrypted and sent via command line.
		/// The addition of the bundle context (properties) is a future enhancement, currently we only
		/// save install choices (on +install) or restore them (on -repair).
		///
		public String EncodeBundleContext(Dictionary<String, String> Properties)
		{
			BundleContextBlob BlobToSerialize = new BundleContextBlob();
			BlobToSerialize.Properties = Properties;

			MemoryStream OutputStream = new MemoryStream();
			DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BundleContextBlob));
			ser.WriteObject(OutputStream, BlobToSerialize);
			// The stream position is at the end after WriteObject, so it must be rewound before
			// reading the serialized bytes back.
			OutputStream.Seek(0, SeekOrigin.Begin);
			byte[] SerializedBytes = new byte[OutputStream.Length];
			OutputStream.Read(SerializedBytes, 0, (int)OutputStream.Length);
			// An encryption failure yields an empty string, which DecodeBundleContext later turns
			// into an empty dictionary.
			return Encrypt(SerializedBytes);
		}
	}
}
