using System;

namespace VideoMediaElementCore
{
    internal partial class APVSockClient
    {
        // Request codes of the stream protocol (the high byte of a SORQ header word)
        enum OpCode : byte
        {
            SET_SRC = 10,
            TERM = 15,
            PLAY = 32,
            GET_I_FRAME = 48,
            GET_P_FRAME = 49
        }

        // Reply codes (the high byte of a SACK header word)
        enum AckType : byte
        {
            VIDEO = 2,
            AUDIO = 3,
            STAT = 4,
            CAMNAME = 5
        }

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
