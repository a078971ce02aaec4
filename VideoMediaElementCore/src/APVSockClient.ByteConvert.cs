using System;

namespace VideoMediaElementCore
{
    internal partial class APVSockClient
    {
        /// <summary>
        /// A byte array of len bytes holding the words in host order; bytes past the words stay 0.
        /// </summary>
        private static byte[] ConvertU32toBytes(uint[] words, int len)
        {
            byte[] bytes = new byte[len];
            Buffer.BlockCopy(words, 0, bytes, 0, Math.Min(len, words.Length * 4));
            return bytes;
        }
    }
}
