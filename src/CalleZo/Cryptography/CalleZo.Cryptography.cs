/*
 * Offers symmetric Triple DES text encryption, hex-encoded hash helpers, and RSA public-key
 * operations on keys supplied as Base64 strings. RSAProcessing parses each new key once by walking
 * its bytes in a fixed order. It caches the result in two static dictionaries under the key
 * string. Later signature checks and modPow decryptions reuse the cached values under a shared
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CalleZo.Cryptography {
    public static class TalvivioCryptography {
        /// <summary>
        /// Serves as both the Triple DES key and the IV in both directions, so EncryptTextToMemory
        /// and DecryptTextFromMemory only round-trip while this array is unchanged.
        /// </summary>
        public static byte[] CryptKey = Encoding.UTF8.GetBytes("CHANGE_ME_24_BYTE_KEY_00");

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it, and returns the ciphertext bytes, or null if any
        /// step throws.
        /// </summary>
        public static byte[] EncryptTextToMemory(string text) {
            try {
                var memoryStream = new MemoryStream();
                var cryptoStream = new CryptoStream(memoryStream, new TripleDESCryptoServiceProvider().CreateEncryptor(CryptKey, CryptKey), CryptoStreamMode.Write);
                var buffer = Encoding.UTF8.GetBytes(text);
                cryptoStream.Write(buffer, 0, buffer.Length);
                // Writes the final padded block, so ToArray must run after this; read earlier, the
                // last block would be missing.
                cryptoStream.FlushFinalBlock();
                var buffer2 = memoryStream.ToArray();
                cryptoStream.Close();
                try {
                    memoryStream.Close();
                } catch { }
                memoryStream = null;
                return buffer2;
            } catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Reverses EncryptTextToMemory and returns null on any exception, for example a bad pad or
        /// a wrong key.
        /// </summary>
        public static string DecryptTextFromMemory(byte[] data) {
            try {
                var cryptoStream = new CryptoStream(new MemoryStream(data), new TripleDESCryptoServiceProvider().CreateDecryptor(CryptKey, CryptKey), CryptoStreamMode.Read);
                // The buffer is sized to the ciphertext length, which is never less than the
                // plaintext length after padding is removed, so unused bytes stay zero.
                var buffer = new byte[data.Length];
                cryptoStream.Read(buffer, 0, buffer.Length);
                // Trim('\0') strips the unfilled zero bytes at the end, and also any zero
                // characters at either end of the real text.
                return Encoding.UTF8.GetString(buffer).Trim('\0');
            } catch (Exception) { }
            return null;
        }

        public static string GetHashMd5(byte[] buffer) {
            using (var md5 = MD5.Create()) {
                // Aggregate appends two lowercase hex digits per hash byte, so byte 0x0a becomes
                // "0a" and the 16-byte MD5 hash becomes 32 characters.
                return md5.ComputeHash(buffer).Aggregate(string.Empty, (current, b) => current + string.Format("{0:x2}", b));
            }
        }

        public static string GetHashSha1(byte[] buffer) {
            using (var sha1 = new SHA1Cng()) {
                return sha1.ComputeHash(buffer).Aggregate(string.Empty, (current, b) => current + string.Format("{0:x2}", b));
            }
        }

        public static string GetHashSha256(byte[] buffer) {
            using (var sha256 = new SHA256CryptoServiceProvider()) {
                return sha256.ComputeHash(buffer).Aggregate(string.Empty, (current, b) => current + string.Format("{0:x2}", b));
            }
        }

        public static string GetHashSha256ForUnicodeString(string unicodeString) {
            // Null and empty input both return an empty string rather than the hash of zero bytes.
            if (string.IsNullOrEmpty(unicodeString))
                return string.Empty;
            // Encoding.Unicode is UTF-16 little-endian, so "A" is hashed as the two bytes 41 00.
            return GetHashSha256(Encoding.Unicode.GetBytes(unicodeString));
        }
    }

    public class RSAProcessing {
        /// <summary>
        /// Both dictionaries are keyed by the exact Base64 key string and are filled together in
        /// Add_RSACryptoServiceProvider_And_ModulusAndExponent. Access goes through a lock on the
        /// first dictionary.
        /// </summary>
        private static Dictionary<string, RSACryptoServiceProvider> _publicKey_RSACryptoServiceProvider = new Dictionary<string, RSACryptoServiceProvider>();
        private static Dictionary<string, ModulusAndExponent> _publicKey_ModulusAndExponent = new Dictionary<string, ModulusAndExponent>();

        public static bool SHA512VerifyDigitalSignature(string publicKey, byte[] signedData, byte[] rsaSignature) {
            lock (_publicKey_RSACryptoServiceProvider) {
                if (!_publicKey_RSACryptoServiceProvider.ContainsKey(publicKey)) // Not in the dictionary so create and initialize values.
                    Add_RSACryptoServiceProvider_And_ModulusAndExponent(publicKey);
                // The provider holds only modulus and exponent, enough for verification.
                // VerifyData hashes signedData with SHA-512 and checks rsaSignature against that
                // digest.
                return _publicKey_RSACryptoServiceProvider[publicKey].VerifyData(signedData, CryptoConfig.MapNameToOID("SHA512"), rsaSignature);
            }
        }

        /// <summary>
        /// Parse failures and bad Base64 throw out of this method, and the lock is released on the
        /// way out.
        /// </summary>
        public static byte[] Decrypt(string publicKey, string dataEncryptedBase64) {
            lock (_publicKey_RSACryptoServiceProvider) {
                if (!_publicKey_RSACryptoServiceProvider.ContainsKey(publicKey)) // Not in the dictionary so create and initialize values.
                    Add_RSACryptoServiceProvider_And_ModulusAndExponent(publicKey);
                var dataEncrypted = new BigInteger(Convert.FromBase64String(dataEncryptedBase64));
                // Computes dataEncrypted raised to the key's exponent modulo its modulus, using
                // the values cached for this key string.
                var dataDecrypted = dataEncrypted.modPow(_publicKey_ModulusAndExponent[publicKey].RSAExponent, _publicKey_ModulusAndExponent[publicKey].RSAModulus);
                return dataDecrypted.getBytes();
            }
        }

        /// <summary>
        /// Called by the methods above while they hold the lock. If parsing throws, nothing is
        /// cached and the next call parses again. A second call for an already cached key throws
        /// from Dictionary.Add.
        /// </summary>
        public static void Add_RSACryptoServiceProvider_And_ModulusAndExponent(string publicKey) {
            byte[] data = Convert.FromBase64String(publicKey);
            MemoryStream memoryStream = null;
            BinaryReader binaryReader = null;
            try {
                memoryStream = new MemoryStream(data);
                binaryReader = new BinaryReader(memoryStream);

                ushort littleEndianOrderCode = 72;
                ushort bigEndianOrderCode = 328;

                // Each check reads a little-endian UInt16 and compares it with 33000 plus a code.
                // Here that is 33072 or 33328.
                if (!EndianessProcessing(binaryReader, littleEndianOrderCode, bigEndianOrderCode))
                    throw new Exception("First " + nameof(EndianessProcessing) + "() failed.");

                ushort littleEndianOrderCodeSendByte = 27;
                ushort bigEndianOrderCodeSendByte = 283;
                ushort littleEndianOrderCodeSendUInt16 = 26;
                ushort bigEndianOrderCodeSendUInt16 = 282;

                byte[] cryptographicOiD = { 0x30, 0x0d, 0x06, 0x09, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01, 0x05, 0x00 };
                {
                    // The key bytes must continue with exactly this 15-byte sequence, or parsing
                    // stops.
                    byte[] cryptographicOiD_Temp = binaryReader.ReadBytes(cryptographicOiD.Length);
                    if (!cryptographicOiD.SequenceEqual(cryptographicOiD_Temp))
                        throw new Exception("The required cryptographic OiD does not match the public key cryptographic OiD.");
                }

                if (!EndianessProcessing(binaryReader, littleEndianOrderCodeSendByte, bigEndianOrderCodeSendByte))
                    throw new Exception("Second " + nameof(EndianessProcessing) + "() failed.");

                byte byteRead = binaryReader.ReadByte(); // read 0x00

                if (byteRead != 0x00)
                    throw new Exception("Expected byte value 0x00 but read " + byteRead.ToString());

                if (!EndianessProcessing(binaryReader, littleEndianOrderCode, bigEndianOrderCode))
                    throw new Exception("Third " + nameof(EndianessProcessing) + "() failed.");

                UInt16 sendUInt16 = binaryReader.ReadUInt16();

                byte rsaModulusSizeByte;
                byte rsaModulusSizeExByte = 0;
                // The two values are 33026 and 33282. The first means one size byte follows, and
                // the second means two.
                if (sendUInt16 == 33000 + littleEndianOrderCodeSendUInt16)
                    rsaModulusSizeByte = binaryReader.ReadByte();
                else if (sendUInt16 == 33000 + bigEndianOrderCodeSendUInt16)
                {
                    rsaModulusSizeExByte = binaryReader.ReadByte();
                    rsaModulusSizeByte = binaryReader.ReadByte();
                }
                else
                    throw new Exception("Unexpected modulus size byte order value " + sendUInt16.ToString());

                // With two size bytes, the first read is the high byte. Bytes 0x01 0x01 therefore
                // give 257. A single byte 0x81 gives 129.
                byte[] rsaModulusSizeBytes = { rsaModulusSizeByte, rsaModulusSizeExByte, 0x00, 0x00 };
                Int32 rsaModulusSize = BitConverter.ToInt32(rsaModulusSizeBytes, 0);

                // A 0x00 right after the size is consumed and not counted, so 257 becomes 256. Any
                // other byte is pushed back by seeking one position.
                if (binaryReader.ReadByte() == 0x00) // Was byte 0x00 a really byte or starting byte of next item?
                    rsaModulusSize -= 1;
                else
                    binaryReader.BaseStream.Seek(-1, SeekOrigin.Current);

                byte[] rsaModulus = binaryReader.ReadBytes(rsaModulusSize);

                byteRead = binaryReader.ReadByte(); // read 0x02

                if (byteRead != 0x02)
                    throw new Exception("Expected byte value 0x02 but read " + byteRead.ToString());

                // The exponent length is a single byte, for example 3 followed by three exponent
                // bytes.
                int rsaExponentSize = binaryReader.ReadByte();
                byte[] rsaExponent = binaryReader.ReadBytes(rsaExponentSize);

                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider();
                var rsaParameters = new RSAParameters {
                    Modulus = rsaModulus,
                    Exponent = rsaExponent
                };
                rsaCryptoServiceProvider.ImportParameters(rsaParameters);

                // Both adds run only after every read above has succeeded, so the two dictionaries
                // receive entries for the same key together.
                _publicKey_RSACryptoServiceProvider.Add(publicKey, rsaCryptoServiceProvider);

                _publicKey_ModulusAndExponent.Add(publicKey, new ModulusAndExponent(new BigInteger(rsaModulus), new BigInteger(rsaExponent)));
            } finally {
                // Closing either object closes the same MemoryStream. Errors from the second close
                // are swallowed.
                if (memoryStream != null) {
                    try {
                        memoryStream.Close();
                    } catch { }
                    memoryStream = null;
                }

                if (binaryReader != null) {
                    try {
                        binaryReader.Close();
                    } catch { }
                    binaryReader = null;
                }
            }
        }

        /// <summary>
        /// Reads two bytes in little-endian order. A match with the first code skips one more byte
        /// and a match with the second skips two. On no match it returns false with only those two
        /// bytes consumed.
        /// </summary>
        private static bool EndianessProcessing(BinaryReader binaryReader, ushort littleEndianOrderCode, ushort bigEndianOrderCode) {
            UInt16 sendUInt16 = binaryReader.ReadUInt16();

            if (sendUInt16 == 33000 + littleEndianOrderCode) {
                binaryReader.ReadByte(); // read 0x00
                return true;
            }
            else if (sendUInt16 == 33000 + bigEndianOrderCode) {
                binaryReader.ReadInt16(); // read 0x00 0x00
                return true;
            }

            return false;
        }
    }

    internal class ModulusAndExponent {
        public BigInteger RSAModulus {
            get;
            internal set;
        }
        public BigInteger RSAExponent {
            get;
            internal set;
        }

        public ModulusAndExponent(BigInteger rsaModulus, BigInteger rsaExponent) {
            // Each throw expression turns a null argument into ArgumentNullException before the
            // property is set.
            RSAModulus = rsaModulus ?? throw new ArgumentNullException(nameof(rsaModulus));
            RSAExponent = rsaExponent ?? throw new ArgumentNullException(nameof(rsaExponent));
        }
    }
}
