using System;
using System.IO;

namespace CalleZo.Common.Utilities
{
    public static class ByteArrayConvertors
    {
        /// <summary>
        /// Takes a string representation of a hexadecimal value (converts character by character) and converts to an array of bytes.
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] ConvertHexStringToByteArray(string hex)
        {
            // Two characters per byte, so any odd final character is ignored: "ABC" yields one
            // byte, 0xAB.
            int byteCount = hex.Length / 2;
            byte[] bytes = new byte[byteCount];
            // Throws NullReferenceException on null input. Convert.ToByte throws FormatException
            // for non-hex characters.
            using (var sr = new StringReader(hex))
            {
                for (int i = 0; i < byteCount; i++)
                {
                    bytes[i] =
                         Convert.ToByte(new string(new char[2] { (char)sr.Read(), (char)sr.Read() }), 16);
                }
            }
            return bytes;
        }

        /// <summary>
        /// Converts a byte array into a string object.
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public static string ConvertByteArrayToHexString(byte[] ba)
        {
            // Produces uppercase hex with no separators, e.g. {0x0A, 0xFF} becomes "0AFF". Null
            // input throws ArgumentNullException.
            return BitConverter.ToString(ba).Replace("-", "");
        }
    }
}
