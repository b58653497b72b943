using System;

namespace WizUtilities {
    /// <summary>
    /// Turns hex text into bytes, two hex digits a byte; "0011AAFF" gives 00 11 AA FF.
    /// </summary>
    public static class HexEncoding {
        public static byte[] GetBytes(string hexString, out int bytesCreated) {
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++) {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            bytesCreated = bytes.Length;
            return bytes;
        }
    }
}
