/*
 * Encrypts bytes or UTF-8 text with AES in ECB mode and PKCS7 padding, keyed by the 16 bytes of a
 * GUID string, and returns Base64 or uppercase hex text. Decoding reverses only the Base64 path.
 * Each public method uses a provider just to derive the key and a random IV, then passes them to a
 * private transform helper.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TelroLia.Utils
{
	public static class DataCoderUtils
	{
		// byte array to hex string
		static private string ByteArrayToHexString(byte[] byteArray)
		{
			// Each byte becomes two uppercase hex digits, so byte 10 gives "0A" and the text is
			// twice as long as the input.
			var stringBuilder = new StringBuilder();
			foreach (var _byte in byteArray)
			{
				stringBuilder.Append(_byte.ToString("X2"));
			}

			return stringBuilder.ToString();
		}

		static private byte[] EncryptBytesToBytes_Aes(byte[] data ,byte[] Key, byte[] IV)
		{

			// Check arguments.
			if (Key == null || Key.Length == 0)
				throw new ArgumentNullException("Key");
			if (IV == null || IV.Length == 0)
				throw new ArgumentNullException("IV");

			byte[] encrypted;

			using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
			{
				aesAlg.Key = Key;
				aesAlg.IV = IV;

				// ECB uses no IV, so the random IV passed in has no effect and decoding with a
				// different random IV still matches; a chaining mode would break that pairing.
				aesAlg.Mode = CipherMode.ECB;
				aesAlg.Padding = PaddingMode.PKCS7;

				// Create an encryptor to perform the transform.
				ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

				// PKCS7 pads up to the next 16-byte block, so 5 input bytes give 16 output bytes
				// and 16 give 32.
				encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
			}

			// Return the encrypted bytes.
			return encrypted;
		}

		static public string Coder(byte[] data ,string key, bool base64=true)
		{
			var coded = string.Empty;

			using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
			{
				// The key string must parse as a GUID or this throws; its 16 bytes form an AES-128
				// key, and the same string must be given to DecoderArray.
				aesAlg.Key = new Guid(key).ToByteArray();
				aesAlg.GenerateIV();

				var encryptedArray =  EncryptBytesToBytes_Aes(data, aesAlg.Key, aesAlg.IV);
									
				if (base64)
				{
					coded = Convert.ToBase64String(encryptedArray, 0, encryptedArray.Length);
				}
				else
				{
					coded = ByteArrayToHexString(encryptedArray);
				}
				
			}

			return coded;
		}

		static public string Coder(string str,string key, bool base64 = true)
		{
			var coded = string.Empty;

			// Null, empty or whitespace-only text returns an empty string without encrypting.
			if(!string.IsNullOrWhiteSpace(str))
			{
				coded = Coder(Encoding.UTF8.GetBytes(str), key, base64);
			}
			
			return coded;
		}

		static private byte[] DecryptBytesFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
		{

			// Check arguments.
			if (cipherText == null || cipherText.Length == 0)
				throw new ArgumentNullException("cipherText");
			if (Key == null || Key.Length == 0)
				throw new ArgumentNullException("Key");
			if (IV == null || IV.Length == 0)
				throw new ArgumentNullException("IV");

			// Declare the array used to hold
			// the decrypted data.
			byte[] plaintext = null;
			// Create an AesCryptoServiceProvider object
			// with the specified key and IV.
			using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
			{
				aesAlg.Key = Key;
				aesAlg.IV = IV;
			
				aesAlg.Mode = CipherMode.ECB;
				aesAlg.Padding = PaddingMode.PKCS7;
				// Create a decrytor to perform the transform.
				ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
	
				plaintext = decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
			}
			return plaintext;
		}

		static public  byte[] DecoderArray(string str , string key)
		{
			byte[] decryptedArray = null;
			// Only Base64 input is accepted, so hex made with base64 set to false cannot be
			// decoded here; an empty string yields no bytes, and the argument check in
			// DecryptBytesFromBytes_Aes then throws.
			var codeArray = Convert.FromBase64String(str);
			using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
			{
				aesAlg.Key = new Guid(key).ToByteArray();
				aesAlg.GenerateIV();
															
				 decryptedArray=DecryptBytesFromBytes_Aes( codeArray, aesAlg.Key, aesAlg.IV);
				
			}

			return decryptedArray;
		}

		static public  string Decoder(string str, string key)
		{
			 return Encoding.UTF8.GetString(DecoderArray(str, key));
		}

	}

}
