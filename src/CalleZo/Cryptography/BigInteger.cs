using System;
using System.Linq;

namespace CalleZo.Cryptography {
    /// <summary>
    /// Unsigned big integer as RSAProcessing uses it: built from big-endian bytes (an RSA modulus,
    /// exponent or cryptogram) and read back the same way. The arithmetic is System.Numerics'.
    /// </summary>
    public class BigInteger {
        private readonly System.Numerics.BigInteger _value;

        private BigInteger(System.Numerics.BigInteger value) {
            _value = value;
        }

        public BigInteger(byte[] bigEndianBytes) {
            // System.Numerics reads little-endian two's complement, so the bytes are reversed and
            // a zero sign byte is appended.
            _value = new System.Numerics.BigInteger(Enumerable.Reverse(bigEndianBytes).Concat(new byte[] { 0 }).ToArray());
        }

        public BigInteger modPow(BigInteger exponent, BigInteger modulus) {
            return new BigInteger(System.Numerics.BigInteger.ModPow(_value, exponent._value, modulus._value));
        }

        /// <summary>
        /// Big-endian bytes without leading zero bytes.
        /// </summary>
        public byte[] getBytes() {
            byte[] bytes = Enumerable.Reverse(_value.ToByteArray()).SkipWhile(b => b == 0).ToArray();
            return bytes.Length == 0 ? new byte[] { 0 } : bytes;
        }
    }
}
