/*
 * Offers reversible transformation of strings and byte arrays chosen by an EncryptionMethod value,
 * dispatching from the public Encrypt and Decrypt overloads to two private schemes. The Simple
 * scheme rearranges the data's bits with XOR and NOT. It takes no password and has no random part,
 * so equal inputs give equal outputs. Aes and DES share one password-based routine that stores a
 * random salt ahead of the ciphertext, so the same text encrypts differently each time. String
 * overloads accept all four methods; byte-array overloads accept only None and Simple.
 */
using System;
using RaltaRix.Serialization;
using System.Text;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace RaltaRix.Utils
{
	/// <summary>
	/// Provides simple reversible encryption of strings and byte arrays.
	/// </summary>
	public static class Encryptor
	{
        /// <summary>
        /// Encryption exception format.
        /// </summary>
        private const string INVALID_METHOD = "Invalid encryption method: {0}";

        /// <summary>
        /// Converting a byte array to bits.
        /// </summary>
		private static BitArray ToBits( byte[] data)
		{
            // BitArray(byte[]) places bit 0 of byte 0 at index 0, so bits follow byte order with
            // the least significant bit first within each byte.
            BitArray b = new BitArray(data);

            return b;
		}

        /// <summary>
        /// Gets a sub-array.
        /// </summary>
        /// <param name="data">Original array.</param>
        /// <param name="start">Start for new array.</param>
        /// <param name="length">Length of new array.</param>
        /// <returns>New array with specified start and end.</returns>
        private static BitArray SubBits(BitArray data, int start, int length)
        {
            BitArray d = new BitArray(length);

            // The indexer is range-checked, so start + length beyond data.Length throws; callers
            // only ever take the two halves of an array.
            for (int i = 0; i < d.Length; i++)
            {
                d[i] = data[i + start];
            }

            return d;
        }

        /// <summary>
        /// Concatenates two bit arrays.
        /// </summary>
        /// <param name="lhh">Left BitArray.</param>
        /// <param name="rhh">Right BitArray.</param>
        /// <returns>Concatenated BitArray.</returns>
        private static BitArray AddBits(BitArray lhh, BitArray rhh)
        {
            BitArray b = new BitArray(lhh.Length + rhh.Length);

            // The result is lhh's bits followed by rhh's, so the total length is the sum of both.
            for (int i = 0; i < lhh.Length; i++)
            {
                b[i] = lhh[i];
            }
            for (int i = 0; i < rhh.Length; i++)
            {
                b[i + lhh.Length] = rhh[i];
            }

            return b;
        }

        /// <summary>
        /// Simple encryption.
        /// </summary>
        /// <param name="data">Original data.</param>
        /// <returns>Encrypted data.</returns>
        private static byte[] SimpleEncrypt(byte[] data)
        {
            BitArray b = ToBits(data);

            // Both halves are b.Length / 2 bits. Since b.Length is a multiple of 8, together they
            // cover every bit, splitting mid-byte when the byte count is odd (one byte gives two
            // 4-bit halves).
            BitArray lhh = SubBits(b, 0, b.Length / 2);
            BitArray rhh = SubBits(b, b.Length / 2, b.Length / 2);

            // BitArray.Xor and Not change the instance they are called on and return it, so t is
            // lhh itself, now holding L xor R, and the next two lines also invert in place.
            BitArray t = lhh.Xor(rhh);

            rhh = rhh.Not();
            t = t.Not();

            // The output is NOT(L xor R) followed by NOT(R). For bytes {0x0F, 0x33}: L xor R =
            // 0x3C, inverted 0xC3, and NOT R = 0xCC, giving {0xC3, 0xCC}.
            b = AddBits(t, rhh);

            // The output has the same byte count as the input.
            data = new byte[b.Length / 8];
            b.CopyTo(data, 0);

            return data;
        }

        /// <summary>
        /// Simple decryption.
        /// </summary>
        /// <param name="data">Encrypted data.</param>
        /// <returns>Decrypted data.</returns>
        private static byte[] SimpleDecrypt(byte[] data)
        {
            BitArray b = new BitArray(data);

            BitArray lhh = SubBits(b, 0, b.Length / 2);
            // Inverting both halves recovers L xor R in lhh and R in rhh.
            lhh = lhh.Not();
            BitArray rhh = SubBits(b, b.Length / 2, b.Length / 2);
            rhh = rhh.Not();

            // XOR with R restores L. For {0xC3, 0xCC}: inverting gives 0x3C and 0x33, 0x3C xor
            // 0x33 = 0x0F, and the output is {0x0F, 0x33}.
            BitArray t = lhh.Xor(rhh);

            b = AddBits(t, rhh);

            data = new byte[b.Length / 8];
            b.CopyTo(data, 0);

            return data;
        }

        /// <summary>
        /// Simple encryption over strings.
        /// </summary>
        /// <param name="data">Original data.</param>
        /// <param name="encrypt">Encrypting or decrypting.</param>
        /// <returns>Encrypted or decrypted data.</returns>
        private static string SimpleEncrypt(string data, bool encrypt)
        {
            byte[] bdata;
            if (encrypt)
            {
                // Encoding.Unicode is UTF-16 little-endian with two bytes per char, and the
                // encrypted bytes are carried as Base64 text.
                bdata = Encoding.Unicode.GetBytes(data);
                bdata = SimpleEncrypt(bdata);

                return Convert.ToBase64String(bdata);
            }
            try
            {
                // If data is not valid Base64, the catch falls back to the string's own UTF-16
                // bytes and decrypts those instead, so this path returns some string rather than
                // throwing.
                bdata = Convert.FromBase64String(data);
            }
            catch
            {
                bdata = Encoding.Unicode.GetBytes(data);
            }
            bdata = SimpleDecrypt(bdata);

            return Encoding.Unicode.GetString(bdata);
        }

        // AES (or the given cipher) with a key and IV drawn from the password and a random salt; the text is base64 of salt + cipher.
        private static string AesEncrypt(string data, string password, bool encrypt, SymmetricAlgorithm cipher = null)
        {
            // A cipher passed in is disposed here together with the default one; Encrypt and
            // Decrypt pass a fresh DES.Create() on every call.
            using (var aes = cipher ?? Aes.Create())
            {
                // In decrypt mode, text that is not Base64 throws FormatException; unlike the
                // Simple path, there is no fallback.
                byte[] bdata = encrypt ? Encoding.Unicode.GetBytes(data) : Convert.FromBase64String(data);
                byte[] salt = new byte[16];
                if (encrypt)
                {
                    using (var rng = RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(salt);
                    }
                }
                else
                {
                    // The salt is read back from the first 16 bytes that the encrypt branch wrote;
                    // input shorter than 16 bytes makes Array.Copy throw.
                    Array.Copy(bdata, salt, salt.Length);
                }

                // Rfc2898DeriveBytes runs PBKDF2 with 10000 iterations. A null password is treated
                // as the empty string, so null and "" are interchangeable between Encrypt and
                // Decrypt.
                using (var key = new Rfc2898DeriveBytes(password ?? string.Empty, salt, 10000))
                {
                    // The key is taken before the IV from the same derived stream, so both
                    // directions must request them in this order and size. Default Aes (256-bit
                    // key, 128-bit block) takes 32 then 16 bytes; DES takes 8 then 8.
                    aes.Key = key.GetBytes(aes.KeySize / 8);
                    aes.IV = key.GetBytes(aes.BlockSize / 8);
                }

                if (encrypt)
                {
                    using (var stream = new MemoryStream())
                    {
                        stream.Write(salt, 0, salt.Length);
                        // Disposing the CryptoStream at the end of this block writes the padded
                        // final block. ToArray runs only after that, so the output is complete,
                        // and MemoryStream.ToArray still works after the stream has been closed.
                        using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            crypto.Write(bdata, 0, bdata.Length);
                        }

                        return Convert.ToBase64String(stream.ToArray());
                    }
                }

                using (var decryptor = aes.CreateDecryptor())
                {
                    // Decrypts everything after the salt prefix in one call, which also strips the
                    // padding.
                    byte[] plain = decryptor.TransformFinalBlock(bdata, salt.Length, bdata.Length - salt.Length);
                    return Encoding.Unicode.GetString(plain);
                }
            }
        }

        /// <summary>
        /// Encrypts a string.
        /// </summary>
        /// <param name="data">String to encrypt.</param>
        /// <param name="password">Password for encryption.</param>
        /// <param name="method">EncryptionMethod to use.</param>
        /// <returns>Encrypted string.</returns>
        public static string Encrypt(string data, string password, EncryptionMethod method)
        {
            // Null or empty input is returned unchanged before the method is examined, so even an
            // unrecognised method does not throw here.
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            switch (method)
            {
                case EncryptionMethod.None:
                    return data;
                case EncryptionMethod.Simple:
                    return SimpleEncrypt(data, true);
                case EncryptionMethod.Aes:
                    return AesEncrypt(data, password, true);
                case EncryptionMethod.DES:
                    // DES runs through the same salted routine, with its own key and block sizes.
                    return AesEncrypt(data, password, true, DES.Create());
                default:
                    throw new ArgumentException(string.Format(INVALID_METHOD, method));
            }
        }

        /// <summary>
        /// Encrypts a byte array.
        /// </summary>
        /// <param name="data">Data to encrypt.</param>
        /// <param name="password">Password for encryption.</param>
        /// <param name="method">EncryptionMethod to use.</param>
        /// <returns>Returns an encrypted array of bytes</returns>
        public static byte[] Encrypt(byte[] data, string password, EncryptionMethod method)
        {
            // Unlike the string overload, null or empty arrays give null rather than the input.
            if (data == null || data.Length == 0)
            {
                return null;
            }

            switch (method)
            {
                case EncryptionMethod.None:
                    return data;
                case EncryptionMethod.Simple:
                    return SimpleEncrypt(data);
                // Aes and DES are not available for byte arrays and throw the same
                // ArgumentException as an unknown method.
                default:
                    throw new ArgumentException(string.Format(INVALID_METHOD, method));
            }
        }

        /// <summary>
        /// Decrypts a string.
        /// </summary>
        /// <param name="data">String to decrypt.</param>
        /// <param name="password">Password for decryption.</param>
        /// <param name="method">EncryptionMethod to use.</param>
        /// <returns>Decrypted string.</returns>
        public static string Decrypt(string data, string password, EncryptionMethod method)
        {
            // Mirrors Encrypt: null or empty text comes back unchanged whatever the method.
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            switch (method)
            {
                case EncryptionMethod.None:
                    return data;
                case EncryptionMethod.Simple:
                    return SimpleEncrypt(data, false);
                case EncryptionMethod.Aes:
                    return AesEncrypt(data, password, false);
                case EncryptionMethod.DES:
                    return AesEncrypt(data, password, false, DES.Create());
                default:
                    throw new ArgumentException(string.Format(INVALID_METHOD, method));
            }
        }

        /// <summary>
        /// Decrypts an array.
        /// </summary>
        /// <param name="data">Data to decrypt.</param>
        /// <param name="password">Password for decryption.</param>
        /// <param name="method">EncryptionMethod to use.</param>
        /// <returns>Decrypted array.</returns>
        public static byte[] Decrypt(byte[] data, string password, EncryptionMethod method)
        {
            // As with Encrypt, null or empty arrays give null.
            if (data == null || data.Length == 0)
            {
                return null;
            }

            switch (method)
            {
                case EncryptionMethod.None:
                    return data;
                case EncryptionMethod.Simple:
                    return SimpleDecrypt(data);
                default:
                    // Aes and DES throw here as well, since byte arrays support only None and
                    // Simple.
                    throw new ArgumentException(string.Format(INVALID_METHOD, method));
            }
        }
	}
}
