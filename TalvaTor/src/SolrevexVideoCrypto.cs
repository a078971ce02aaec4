/*
 * Turns short strings into 64-character hex tokens and back with a hand-built 16-byte block cipher
 * under a 32-byte key, plus an MD5 hex helper. ap_set_key stores the key, or a built-in default is
 * installed when none is set. ap_encrypt appends a fixed suffix, pads to 32 bytes, expands the key
 * with ap_aes_expand_key and runs ap_aes_encrypt. ap_decrypt reverses this for input given as two
 * identical hex halves joined by ':'. The static tables are shared by all instances, and
 * ap_aes_init fills the derived ones before use.
 */
using System.Text;
using System;
using System.Security.Cryptography;

namespace TalvaTor
{
    public class SolrevexVideoCrypto
    {
        /// <summary>
        /// Longest plaintext or key string accepted, counted in characters.
        /// </summary>
        private const int max_input_len = 32;
        /// <summary>
        /// Byte length of the raw key and of the padded plaintext buffer.
        /// </summary>
        private const int aes_key_len = 32;
        /// <summary>
        /// Byte length of the fully expanded key: 15 round keys of 16 bytes.
        /// </summary>
        private const int max_aes_key_len = 240;
        /// <summary>
        /// Substitution table indexed by byte value. ap_aes_init builds ap_aes_sbox_Inv from it so
        /// each lookup can be undone in decryption.
        /// </summary>
        static byte[] ap_aes_sbox = new byte[256]
        {
            0x63, 0x7C, 0x77, 0x7B, 0xF2, 0x6B, 0x6F, 0xC5, 0x30, 0x01, 0x67, 0x2B, 0xFE, 0xD7, 0xAB, 0x76,
            0xCA, 0x82, 0xC9, 0x7D, 0xFA, 0x59, 0x47, 0xF0, 0xAD, 0xD4, 0xA2, 0xAF, 0x9C, 0xA4, 0x72, 0xC0,
            0xB7, 0xFD, 0x93, 0x26, 0x36, 0x3F, 0xF7, 0xCC, 0x34, 0xA5, 0xE5, 0x6D, 0x71, 0xD8, 0x31, 0x15,
            0x04, 0xC7, 0x23, 0xE4, 0x18, 0x96, 0x05, 0x9A, 0x07, 0x12, 0x80, 0xE2, 0xEB, 0x27, 0xB2, 0x75,
            0x09, 0x83, 0x2C, 0x1A, 0x1B, 0x6E, 0x5A, 0xA0, 0x52, 0x3B, 0x0A, 0xB3, 0x29, 0xE3, 0x2F, 0x84,
            0x53, 0xD1, 0x00, 0xED, 0x20, 0xFC, 0xB1, 0x5B, 0x6A, 0xCB, 0xBE, 0x39, 0x4A, 0x4C, 0x58, 0xCF,
            0x0F, 0xEF, 0xAA, 0xFB, 0x43, 0x4D, 0x33, 0x85, 0x45, 0xF9, 0x02, 0x7F, 0x50, 0x3C, 0x9F, 0xA8,
            0x51, 0xA3, 0x40, 0x8F, 0x92, 0x9D, 0x38, 0xF5, 0xBC, 0xB6, 0xDA, 0x21, 0x10, 0xFF, 0xF3, 0xD2,
            0xCD, 0x0C, 0x13, 0xEC, 0x5F, 0x97, 0x44, 0x17, 0xC4, 0xA7, 0x7E, 0x3D, 0x64, 0x5D, 0x19, 0x73,
            0x60, 0x81, 0x4F, 0xDC, 0x22, 0x2A, 0x90, 0x88, 0x46, 0xEE, 0xB8, 0x14, 0xDE, 0x5E, 0x0B, 0xDB,
            0xE0, 0x32, 0x3A, 0xD6, 0x49, 0x06, 0x24, 0x5C, 0xC2, 0xD3, 0xAC, 0x62, 0x91, 0x95, 0xC3, 0x79,
            0xE7, 0xC8, 0x37, 0xF1, 0x8D, 0xD5, 0x4E, 0xA9, 0x6C, 0x56, 0xF4, 0xEA, 0x65, 0x7A, 0xAE, 0x08,
            0xBA, 0x78, 0x25, 0x2E, 0x1C, 0xA6, 0xB4, 0xC6, 0xE8, 0xDD, 0x74, 0x1F, 0x4B, 0xBD, 0x8B, 0x8A,
            0x70, 0x3E, 0xB5, 0x66, 0x48, 0x03, 0xF6, 0x0E, 0x61, 0x35, 0x57, 0xB9, 0x86, 0xC1, 0x1D, 0x9E,
            0xE1, 0xF8, 0x98, 0x11, 0x69, 0xD9, 0x8E, 0x94, 0x9B, 0x1E, 0x87, 0xE9, 0xCE, 0x55, 0x28, 0xDF,
            0x8C, 0xA1, 0x89, 0x0D, 0xBF, 0xE6, 0x42, 0x68, 0x41, 0x99, 0x2D, 0xD0, 0xB0, 0x54, 0xBB, 0x16
        };
        /// <summary>
        /// Permutation of the 16 state positions used by ap_aes_shift_rows. Its inverse is built in
        /// ap_aes_init.
        /// </summary>
        static byte[] ap_aes_shiftrowtab = new byte[16]
        {
            0, 5, 10, 15, 4, 9, 14, 3, 8, 13, 2, 7, 12, 1, 6, 11
        };
        static byte[] ap_aes_sbox_Inv = new byte[256];
        static byte[] ap_aes_shiftrowtab_Inv = new byte[16];
        static byte[] ap_aes_xtime = new byte[256];
        /// <summary>
        /// Bytes 0-31 hold the raw key. ap_aes_expand_key writes the round keys into bytes 32-239
        /// in place on every call.
        /// </summary>
        byte[] ap_aes_key = new byte[max_aes_key_len];    // use byte array as aes key

        /// <summary>
        /// An instance flag, but the tables it guards are static, so each new instance refills them
        /// once with identical values.
        /// </summary>
        int aes_inited = 0;
        /// <summary>
        /// Starts at 0. All debug output, including ap_print_bytes, runs only when it is 1.
        /// </summary>
        int print_dbg_msg = 0;

        string ap_aes_pri_key = string.Empty;


        /// <summary>
        /// Starts at 0. ap_decrypt decrypts only when this is 1 or the input uses the doubled X:X
        /// form.
        /// </summary>
        int enable_decrypted = 0;


        /// <summary>
        /// Appended before encryption and cut off after decryption; its 6 characters account for
        /// the i-6 in ap_decrypt.
        /// </summary>
        static string ap_key_append = ":coded";
        void ap_print_bytes(byte[] data, int len)
        {
            if (print_dbg_msg != 1)
                return;

            string input_data = string.Empty;
            for (int i = 0; i < len; i++)
            {
                input_data += string.Format("{0:X2}", data[i]);
            }
            Console.WriteLine("ap_print_bytes\n{0}\n", input_data);
        }

        /// <summary>
        /// Replaces each of the first 16 bytes b with sbox[b]. Longer arrays keep bytes 16 onward
        /// untouched.
        /// </summary>
        void ap_aes_sub_bytes(byte[] state, byte[] sbox)
        {
            for (int i = 0; i < 16; i++)
                state[i] = sbox[state[i]];
        }

        /// <summary>
        /// Only the first 16 bytes of rkey are used, so callers may pass a longer key tail.
        /// </summary>
        void ap_aes_add_round_key(byte[] state, byte[] rkey)
        {
            for (int i = 0; i < 16; i++)
                state[i] ^= rkey[i];
        }

        /// <summary>
        /// Copies the state first so every read sees the old bytes: state[i] = old[shifttab[i]].
        /// </summary>
        void ap_aes_shift_rows(byte[] state, byte[] shifttab)
        {
            byte[] h = new byte[16];
            for (int i = 0; i < 16; i++)
                h[i] = state[i];

            for (int i = 0; i < 16; i++)
                state[i] = h[shifttab[i]];
        }

        /// <summary>
        /// Works on each 4-byte column in place. Since s0 ^ h ^ xtime[s0^s1] = 2·s0 ⊕ 3·s1 ⊕ s2 ⊕
        /// s3 over GF(2^8), each byte becomes that combination of itself and the next three in
        /// rotation.
        /// </summary>
        void ap_aes_mix_col(byte[] state)
        {
            for (int i = 0; i < 16; i+=4)
            {
                byte s0 = state[i]; byte s1 = state[i+1]; byte s2 = state[i+2]; byte s3 = state[i+3];
                byte h = (byte)(s0 ^ s1 ^ s2 ^ s3);
                state[i] ^= (byte)(h ^ ap_aes_xtime[s0 ^ s1]);
                state[i+1] ^= (byte)(h ^ ap_aes_xtime[s1 ^ s2]);
                state[i+2] ^= (byte)(h ^ ap_aes_xtime[s2 ^ s3]);
                state[i+3] ^= (byte)(h ^ ap_aes_xtime[s3 ^ s0]);
            }
        }

        /// <summary>
        /// h1 and h2 add terms doubled twice through xtime, one shared by bytes 0 and 2 and one by
        /// bytes 1 and 3, on top of the forward formula, so that the result undoes ap_aes_mix_col.
        /// </summary>
        void ap_aes_mix_col_inv(byte[] state)
        {
            for (int i = 0; i < 16; i += 4)
            {
                byte s0 = state[i]; byte s1 = state[i + 1]; byte s2 = state[i + 2]; byte s3 = state[i + 3];
                byte h = (byte)(s0 ^ s1 ^ s2 ^ s3);
                byte xh = ap_aes_xtime[h];
                byte h1 = (byte)(ap_aes_xtime[ap_aes_xtime[xh ^ s0 ^ s2]] ^ h);
                byte h2 = (byte)(ap_aes_xtime[ap_aes_xtime[xh ^ s1 ^ s3]] ^ h);
                state[i] ^= (byte)(h1 ^ ap_aes_xtime[s0 ^ s1]);
                state[i + 1] ^= (byte)(h2 ^ ap_aes_xtime[s1 ^ s2]);
                state[i + 2] ^= (byte)(h1 ^ ap_aes_xtime[s2 ^ s3]);
                state[i + 3] ^= (byte)(h2 ^ ap_aes_xtime[s3 ^ s0]);
            }
        }

        void ap_aes_init()
        {
            if (aes_inited == 0)
            {
                for (int i = 0; i < 256; i++)
                    ap_aes_sbox_Inv[ap_aes_sbox[i]] = (byte)i;

                for (int i = 0; i < 16; i++)
                    ap_aes_shiftrowtab_Inv[ap_aes_shiftrowtab[i]] = (byte)i;

                // xtime[b] is b doubled in GF(2^8): values below 128 are shifted, and larger ones
                // are shifted and XORed with 0x1b, the byte cast dropping bit 8; for example, 0x80
                // gives 0x11b, stored as 0x1b.
                for (int i = 0; i < 128; i++)
                {
                    ap_aes_xtime[i] = (byte)(i << 1);
                    ap_aes_xtime[i+128] = (byte)((i << 1) ^ 0x1b);
                }
            }
            aes_inited = 1;
        }

        void ap_aes_release()
        {

        }

        /// <summary>
        /// Despite its name, rounds is the expanded key's byte length: 176, 208 or 240 for keylen
        /// 16, 24 or 32. Any other keylen returns 0 and expands nothing. key must hold at least
        /// that many bytes.
        /// </summary>
        int ap_aes_expand_key(byte[] key, int keylen)
        {
            int blocksize = keylen;
            int rounds = 0;


            int rconpointer = 1;
            int i;
            int j;
            byte[] h = new byte[4];
            byte[] r = new byte[4];


            switch (blocksize)
            {
                case 16:
                    rounds = 176; break;
                case 24:
                    rounds = 208; break;
                case 32:
                    rounds = max_aes_key_len; break;
            }
            // Each pass derives one 4-byte word by XORing the word keylen bytes back with a
            // transformed copy of the previous word. For keylen 32, at i = 32, 64, … the copy is
            // rotated, substituted and XORed with constant 1, 2, 4, …; at i = 48, 80, … it is only
            // substituted.
            for (i = blocksize; i < rounds; i += 4)
            {
                for (j = 0; j < 4; j++)
                    h[j] = key[i - 4 + j];

                if (i % blocksize == 0)
                {
                    r[0] = (byte)(ap_aes_sbox[h[1]] ^ rconpointer);
                    r[1] = ap_aes_sbox[h[2]];
                    r[2] = ap_aes_sbox[h[3]];
                    r[3] = ap_aes_sbox[h[0]];

                    for (j = 0; j < 4; j++)
                        h[j] = r[j];

                    // Doubles the constant, reducing by 0x11b once it reaches 256.
                    if ((rconpointer = rconpointer << 1) >= 256)
                        rconpointer = rconpointer ^ 0x11b;
                }
                else if (blocksize > 24 && i % blocksize == 16)
                {
                    r[0] = ap_aes_sbox[h[0]];
                    r[1] = ap_aes_sbox[h[1]];
                    r[2] = ap_aes_sbox[h[2]];
                    r[3] = ap_aes_sbox[h[3]];

                    for (j = 0; j < 4; j++)
                        h[j] = r[j];
                }
                for (j = 0; j < 4; j++)
                    key[i + j] = (byte)(key[i + j - blocksize] ^ h[j]);
            }

            return rounds;
        }

        /// <summary>
        /// keylen is the expanded length, e.g. 240. After the first XOR with key[0..15], the loop
        /// runs at i = 16…208 (13 full rounds), and the final round without column mixing uses
        /// key[224..239].
        /// </summary>
        void ap_aes_encrypt(byte[] block, byte[] key, int keylen)
        {

            int i = 0;
            int rounds = keylen;

            ap_print_bytes(block, 16);
            ap_aes_add_round_key(block, key);

            i = 16;
            while (i < rounds - 16)
            {
                ap_aes_sub_bytes(block, ap_aes_sbox);
                ap_aes_shift_rows(block, ap_aes_shiftrowtab);
                ap_aes_mix_col(block);
                // k is the key tail from offset i; only its first 16 bytes, this round's key, are
                // XORed in.
                byte[] k = new byte[keylen - i];
                for (int j = 0; j < keylen - i; j++)
                    k[j] = key[i + j];
                ap_aes_add_round_key(block, k);
                i += 16;
            }
            ap_aes_sub_bytes(block, ap_aes_sbox);
            ap_aes_shift_rows(block, ap_aes_shiftrowtab);
            byte[] h = new byte[keylen - i];
            for (int j = 0; j < keylen - i; j++)
                h[j] = key[i + j];
            ap_aes_add_round_key(block, h);
        }

        /// <summary>
        /// Mirrors ap_aes_encrypt: with keylen 240 it starts with key[224..239], loops at i = 208
        /// down to 16 (13 rounds) with the inverse tables, and ends with key[0..15].
        /// </summary>
        void ap_aes_decrypt(byte[] block, byte[] key, int keylen)
        {
            int i = 0;

            byte[] k = new byte[16];
            for (int j = 0; j < 16; j++)
                k[j] = key[keylen - 16 + j];
            ap_aes_add_round_key(block, k);
            ap_aes_shift_rows(block, ap_aes_shiftrowtab_Inv);
            ap_aes_sub_bytes(block, ap_aes_sbox_Inv);
            i = keylen - 32;
            while (i >= 16)
            {
                byte[] h = new byte[keylen - i];
                for (int j = 0; j < keylen - i; j++)
                    h[j] = key[i + j];

                ap_aes_add_round_key(block, h);

                ap_aes_mix_col_inv(block);
                ap_aes_shift_rows(block, ap_aes_shiftrowtab_Inv);
                ap_aes_sub_bytes(block, ap_aes_sbox_Inv);
                i -= 16;
            }
            ap_aes_add_round_key(block, key);
        }

        /// <summary>
        /// Returns -1 and changes nothing for a null, empty or over-32-character key, and 0 once
        /// the key is stored and padded.
        /// </summary>
        public int ap_set_key(string key)
        {
            int ret = 0;
            if (string.IsNullOrEmpty(key) || key.Length > max_input_len)
                return -1;

            ap_aes_pri_key = key;
            for (int i = 0; i < max_aes_key_len; i++)
                ap_aes_key[i] = 0x00;

            // BlockCopy counts bytes but key.Length counts characters, so for a non-ASCII key only
            // the first key.Length bytes of its UTF-8 encoding are copied.
            Buffer.BlockCopy(Encoding.UTF8.GetBytes(ap_aes_pri_key), 0, ap_aes_key, 0, key.Length);

            // Pads with each byte's own index; for example, a 10-character key fills bytes 10-31
            // with 10, 11, …, 31.
            for (int i = key.Length; i < aes_key_len; i++)
                ap_aes_key[i] = (byte)i;

            return ret;
        }

        public string ap_encrypt(string input)
        {
            if (print_dbg_msg == 1)
                Console.WriteLine("ap_encrypt input: {0}", input);

            if (string.IsNullOrEmpty(input) || input.Length > max_input_len)
                return string.Empty;

            ap_aes_init();
            string input_enc = input + ap_key_append;

            string encrypted = string.Empty;

            int ap_aes_key_len;

            byte[] input_bytes = new byte[aes_key_len];
            for (int i = 0; i < aes_key_len; i++)
                input_bytes[i] = 0x00;

            // The suffix adds 6 characters, so inputs of 27-32 characters pass the first check but
            // are rejected here.
            if (input_enc.Length > aes_key_len)
                return string.Empty;

            Buffer.BlockCopy(Encoding.UTF8.GetBytes(input_enc), 0, input_bytes, 0, input_enc.Length);
            ap_print_bytes(input_bytes, aes_key_len);

            // The default key is stored through ap_set_key, so later calls reuse it instead of
            // reinstalling it.
            if (string.IsNullOrEmpty(ap_aes_pri_key))
            {
                string key = "DEFAULT_KEY_PLACEHOLDER"; // default key
                ap_set_key(key);
            }

            //input key string
            if (print_dbg_msg == 1)
            {
                Console.WriteLine("key original:");
                ap_print_bytes(ap_aes_key, aes_key_len);
            }

            // Re-expanding on each call gives the same round keys, because bytes 0-31 are never
            // overwritten.
            ap_aes_key_len = ap_aes_expand_key(ap_aes_key, aes_key_len);

            if (print_dbg_msg == 1)
            {
                Console.WriteLine("key expanded:");
                ap_print_bytes(ap_aes_key, ap_aes_key_len);
            }

            // The round steps touch only bytes 0-15 of input_bytes, so bytes 16-31 reach the
            // output as padded. For "abc", "abc:coded" is 9 bytes followed by zeros, and the last
            // 32 hex digits are all 0.
            ap_aes_encrypt(input_bytes, ap_aes_key, ap_aes_key_len);

            // Two uppercase hex digits per byte give a 64-character result.
            for (int i = 0; i < aes_key_len; i++)
                encrypted += string.Format("{0:X2}", input_bytes[i]);

            if (print_dbg_msg == 1)
                Console.WriteLine("ap_encrypt output: {0}", encrypted);

            return encrypted;
        }

        public string ap_decrypt(string input)
        {
            // Strings shorter than 65 characters are returned unchanged, so a bare 64-character
            // token is not decrypted.
            if (input.Length < 65)
                return input;

            string decrypted = string.Empty;
            int dec_flag = enable_decrypted;

            string dec_in = input;
            char[] delimiterChars = { ':' };
            string[] vals = input.Split(delimiterChars);

            // A 64-character token T passed as T + ":" + T (129 characters) splits into equal
            // halves, which forces decryption of T.
            if (vals.Length == 2 && vals[0] == vals[1])
            {
                dec_flag = 1;
                dec_in = vals[0];
            }

            if (dec_flag == 1)
            {
                if (print_dbg_msg == 1)
                    Console.WriteLine("ap_decrypt input: {0}", dec_in);
                if (string.IsNullOrEmpty(dec_in))
                    return string.Empty;

                ap_aes_init();

                int ap_aes_key_len = 0;
                int i = 0;
                byte[] dec_input_bytes = new byte[aes_key_len];

                i = 0;
                // Two hex digits per byte; if dec_in has fewer than 64 characters the remaining
                // bytes stay 0. A non-hex pair, or an odd length below 64, throws here uncaught.
                while (i < aes_key_len)
                {
                    if (dec_in.Length > i * 2)
                    {
                        int val = Convert.ToInt32(dec_in.Substring(i * 2, 2), 16);
                        dec_input_bytes[i] = (byte)val;
                    }
                    else
                    {
                        dec_input_bytes[i] = 0;
                    }
                    i++;
                }

                if (print_dbg_msg == 1)
                {
                    Console.WriteLine("dec_input: {0}", dec_in);
                    ap_print_bytes(dec_input_bytes, aes_key_len);
                }

                if (string.IsNullOrEmpty(ap_aes_pri_key))
                {
                    string key = "DEFAULT_KEY_PLACEHOLDER"; // default key
                    ap_set_key(key);
                }

                //input key string
                if (print_dbg_msg == 1)
                {
                    Console.WriteLine("key original:");
                    ap_print_bytes(ap_aes_key, aes_key_len);
                }


                ap_aes_key_len = ap_aes_expand_key(ap_aes_key, aes_key_len);

                if (print_dbg_msg == 1)
                {
                    Console.WriteLine("key expanded:");
                    ap_print_bytes(ap_aes_key, ap_aes_key_len);
                }

                // Only bytes 0-15 are deciphered; bytes 16-31 keep the values parsed from the hex.
                ap_aes_decrypt(dec_input_bytes, ap_aes_key, ap_aes_key_len);

                i = 0;
                // The first zero byte ends the padded plaintext; i stays 32 when there is none.
                while (i < aes_key_len)
                {
                    if (dec_input_bytes[i] == 0x00)
                        break;
                    i++;
                }
                Console.WriteLine("ap_decrypt i={0}", i);
                // Decodes with Encoding.Default, while ap_encrypt wrote UTF-8; the two give the
                // same text for ASCII.
                string transform_str = System.Text.Encoding.Default.GetString(dec_input_bytes);
                // Drops the suffix: for "abc:coded" the first zero is at i = 9, leaving "abc". An
                // i below 6 makes Substring throw.
                decrypted = transform_str.Substring(0, (i-6));

            } // end of if (dec_flag == 1)
            else
            {
                // Inputs of 65 or more characters that are not in the doubled form come back
                // masked.
                decrypted = "----------";
            }

            return decrypted;
        }


        /// <summary>
        /// Runs ap_aes_sub_bytes with tbl2 as the lookup table, so tbl1[i] becomes 16 - i (tbl1[0]
        /// = 0 maps to 16). The results appear only when print_dbg_msg is 1.
        /// </summary>
        public void ap_test()
        {
            byte[] tbl1 = new byte[16];
            byte[] tbl2 = new byte[16];
            byte i;

            for (i = 0; i < 16; i++)
                tbl1[i] = i;

            for (i = 0; i < 16; i++)
                tbl2[i] = (byte)(16-i);

            ap_print_bytes(tbl1, 16);
            ap_print_bytes(tbl2, 16);

            ap_aes_sub_bytes(tbl1, tbl2);
            ap_print_bytes(tbl1, 16);
        }
        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex digits. A null input throws from
        /// GetBytes.
        /// </summary>
        public string ap_crypt_enc_m(string input) // this function is helper for kbs security key md5
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
