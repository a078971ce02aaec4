/*
 * Implements the AES block steps (substitution, row shifting, column mixing, round-key addition
 * and key expansion) and wraps them in string methods that turn text into hex and back. ap_encrypt
 * appends ap_key_append to the text and copies its bytes into a zeroed 32-byte buffer. It then
 * makes sure a key is set, expands ap_aes_key in place and runs the rounds. ap_decrypt parses hex
 * into the same buffer and runs the inverse rounds. Both paths share ap_aes_key, ap_aes_pri_key
 * and the derived tables that ap_aes_init fills. A separate method returns a lowercase hex MD5
 * digest.
 */
using System;
using System.Text;

namespace MelsaRio
{
    public partial class PridaTroCrypto
    {
        /// <summary>
        /// Last key string accepted by ap_set_key; while it is empty, encrypt and decrypt set a
        /// fixed fallback key before expanding.
        /// </summary>
        private string ap_aes_pri_key = string.Empty;

        /// <summary>
        /// Becomes 1 after the first ap_aes_init, so the derived tables are built once per
        /// instance.
        /// </summary>
        private int aes_inited = 0;

        /// <summary>
        /// Only the value 1 turns on console tracing; nothing in this class changes it from 0.
        /// </summary>
        private int print_dbg_msg = 0;

        /// <summary>
        /// Default for ap_decrypt; unless it is 1, decryption runs only for input of the form
        /// "x:x".
        /// </summary>
        private int enable_decrypted = 0;

        public PridaTroCrypto()
        {
        }

        /// <summary>
        /// Writes the first len bytes as uppercase two-digit hex, e.g. {0x0A, 0xFF} gives "0AFF";
        /// len must not exceed data.Length.
        /// </summary>
        private void ap_print_bytes(byte[] data, int len)
        {
            if (print_dbg_msg == 1 )
            {
                string _hex = string.Empty;
                for (int i = 0; i < len; i++)
                {
                    _hex += string.Format("{0:X2}", data[i]);
                }

                Console.WriteLine("ap_print_bytes\n{0}\n", _hex);
            }
        }

        /// <summary>
        /// Each of the 16 state bytes indexes the box, so the box needs 256 entries to cover every
        /// byte value; passing the inverse box undoes the forward one.
        /// </summary>
        private void ap_aes_sub_bytes(byte[] state, byte[] sbox)
        {
            for (int i = 0; i < 16; i++)
            {
                state[i] = sbox[state[i]];
            }
        }

        /// <summary>
        /// Only the first 16 bytes of rkey are used, so a longer slice of the expanded key works;
        /// XOR is its own inverse, so both directions use this.
        /// </summary>
        private void ap_aes_add_round_key(byte[] state, byte[] rkey)
        {
            for (int i = 0; i < 16; i++)
            {
                state[i] ^= rkey[i];
            }
        }

        /// <summary>
        /// Position i receives the old byte at shifttab[i]; the copy is needed because permuting in
        /// place would read bytes that were already overwritten.
        /// </summary>
        private void ap_aes_shift_rows(byte[] state, byte[] shifttab)
        {
            byte[] h = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                h[i] = state[i];
            }

            for (int i = 0; i < 16; i++)
            {
                state[i] = h[shifttab[i]];
            }
        }

        /// <summary>
        /// Every 4 bytes form one column, and xtime is multiplication by 2 in GF(2^8). New s0 = s0
        /// ^ h ^ 2(s0^s1) = 2s0 ^ 3s1 ^ s2 ^ s3, the forward AES column mix.
        /// </summary>
        private void ap_aes_mix_col(byte[] state)
        {
            for (int i = 0; i < 16; i += 4)
            {
                byte s0 = state[i + 0];
                byte s1 = state[i + 1];
                byte s2 = state[i + 2];
                byte s3 = state[i + 3];

                byte h = (byte)(s0 ^ s1 ^ s2 ^ s3);

                state[i + 0] ^= (byte)(h ^ ap_aes_xtime[s0 ^ s1]);
                state[i + 1] ^= (byte)(h ^ ap_aes_xtime[s1 ^ s2]);
                state[i + 2] ^= (byte)(h ^ ap_aes_xtime[s2 ^ s3]);
                state[i + 3] ^= (byte)(h ^ ap_aes_xtime[s3 ^ s0]);
            }
        }

        /// <summary>
        /// Expanding the terms gives new s0 = 14s0 ^ 11s1 ^ 13s2 ^ 9s3, the inverse column mix; h2
        /// and h3 add 9h plus 4(s0^s2) or 4(s1^s3) to the forward formula. It needs the xtime table
        /// from ap_aes_init.
        /// </summary>
        private void ap_aes_mix_col_inv(byte[] state)
        {
            for (int i = 0; i < 16; i += 4)
            {
                byte s0 = state[i + 0];
                byte s1 = state[i + 1];
                byte s2 = state[i + 2];
                byte s3 = state[i + 3];

                byte h = (byte)(s0 ^ s1 ^ s2 ^ s3);

                byte xh = ap_aes_xtime[h];
                byte h2 = (byte)(ap_aes_xtime[ap_aes_xtime[xh ^ s0 ^ s2]] ^ h);
                byte h3 = (byte)(ap_aes_xtime[ap_aes_xtime[xh ^ s1 ^ s3]] ^ h);

                state[i + 0] ^= (byte)(h2 ^ ap_aes_xtime[s0 ^ s1]);
                state[i + 1] ^= (byte)(h3 ^ ap_aes_xtime[s1 ^ s2]);
                state[i + 2] ^= (byte)(h2 ^ ap_aes_xtime[s2 ^ s3]);
                state[i + 3] ^= (byte)(h3 ^ ap_aes_xtime[s3 ^ s0]);
            }
        }

        /// <summary>
        /// Inverts the forward S-box and shift table by index (if sbox[i] = v then inverse[v] = i).
        /// Entries 128 and up of xtime are reduced by 0x1b, e.g. xtime[0x80] = 0x00 ^ 0x1b = 0x1b.
        /// </summary>
        private void ap_aes_init()
        {
            if (aes_inited == 0)
            {
                for (int i = 0; i < 256; i++)
                {
                    ap_aes_sbox_Inv[ap_aes_sbox[i]] = (byte)i;
                }

                for (int i = 0; i < 16; i++)
                {
                    ap_aes_shiftrowtab_Inv[ap_aes_shiftrowtab[i]] = (byte)i;
                }

                for (int i = 0; i < 128; i++)
                {
                    ap_aes_xtime[i] = (byte)(i << 1);
                    ap_aes_xtime[128 + i] = (byte)((i << 1) ^ 0x1b);
                }
            }

            aes_inited = 1;
        }

        private void ap_aes_release()
        {
        }

        /// <summary>
        /// The first keylen bytes of key are the cipher key and are only read; each later 4-byte
        /// word is written after them. The return value is the expanded length: 16 gives 176 (11
        /// round keys), 24 gives 208, 32 gives ap_max_aes_key_len. Any other keylen leaves the size
        /// 0, so the loop does not run and 0 is returned.
        /// </summary>
        private int ap_aes_expand_key(byte[] key, int keylen)
        {
            int blocksize = keylen;
            int rotate;

            int r = 0;
            int c = blocksize;
            int sizeExpandedKey = 0;

            byte[] blockkey = new byte[4];
            byte[] blockkeys = new byte[4];

            // Round constant; it starts at 1 and is doubled after each key-length boundary.
            rotate = 1;

            switch (c)
            {
                case 16:
                    sizeExpandedKey = 176;
                    break;
                case 24:
                    sizeExpandedKey = 208;
                    break;
                case 32:
                    sizeExpandedKey = ap_max_aes_key_len;
                    break;
            }

            for (; c < sizeExpandedKey; c += 4)
            {
                for (int i = 0; i < 4; ++i)
                {
                    blockkey[i] = key[c - 4 + i];
                }

                // At each key-length boundary the previous word is rotated left one byte, passed
                // through the S-box, and its first byte is XORed with the round constant.
                if (c % blocksize == 0)
                {
                    blockkeys[0] = (byte)(ap_aes_sbox[blockkey[1]] ^ rotate);
                    blockkeys[1] = ap_aes_sbox[blockkey[2]];
                    blockkeys[2] = ap_aes_sbox[blockkey[3]];
                    blockkeys[3] = ap_aes_sbox[blockkey[0]];

                    for (int i = 0; i < 4; ++i)
                    {
                        blockkey[i] = blockkeys[i];
                    }

                    // Doubles the constant in GF(2^8): after 0x80 the shift gives 0x100, and XOR
                    // with 0x11b gives 0x1b.
                    if ((rotate = rotate << 1) >= 0x100)
                    {
                        rotate = rotate ^ 0x11b;
                    }
                }
                else
                {
                    // Only for 32-byte keys, the word 16 bytes into each 32-byte group is
                    // substituted without rotation or constant.
                    if (blocksize > 24 && c % blocksize == 16)
                    {
                        blockkeys[0] = ap_aes_sbox[blockkey[0]];
                        blockkeys[1] = ap_aes_sbox[blockkey[1]];
                        blockkeys[2] = ap_aes_sbox[blockkey[2]];
                        blockkeys[3] = ap_aes_sbox[blockkey[3]];

                        for (int i = 0; i < 4; ++i)
                        {
                            blockkey[i] = blockkeys[i];
                        }
                    }
                }

                for (int i = 0; i < 4; ++i)
                {
                    // For a 16-byte key, bytes 16–19 become bytes 0–3 XOR the transformed bytes
                    // 12–15.
                    key[c + i] = (byte)(key[c + i - blocksize] ^ blockkey[i]);
                }
            }

            return sizeExpandedKey;
        }

        /// <summary>
        /// Round keys are taken at offsets 0, 16, …, keylen-16, and only the first 16 bytes of
        /// block change. For keylen 176 that gives 9 full rounds at offsets 16 to 144, then a final
        /// round at 160 without column mixing.
        /// </summary>
        private void ap_aes_encrypt(byte[] block, byte[] key, int keylen)
        {
            int key_index = 0;
            int sizeExpandedKey = keylen;

            ap_print_bytes(block, 16);

            ap_aes_add_round_key(block, key);

            for (key_index = 16; key_index < sizeExpandedKey - 16; key_index += 16)
            {
                ap_aes_sub_bytes(block, ap_aes_sbox);
                ap_aes_shift_rows(block, ap_aes_shiftrowtab);
                ap_aes_mix_col(block);

                // The copy runs from key_index to the end of the schedule; ap_aes_add_round_key
                // reads only its first 16 bytes.
                byte[] key_ = new byte[keylen - key_index];
                for (int i = 0; i < (keylen - key_index); i++)
                {
                    key_[i] = key[key_index + i];
                }

                ap_aes_add_round_key(block, key_);
            }

            // Here key_index equals keylen-16, the last round key.
            ap_aes_sub_bytes(block, ap_aes_sbox);
            ap_aes_shift_rows(block, ap_aes_shiftrowtab);

            byte[] key_2 = new byte[keylen - key_index];

            for (int i = 0; i < (keylen - key_index); i++)
            {
                key_2[i] = key[key_index + i];
            }

            ap_aes_add_round_key(block, key_2);
        }

        /// <summary>
        /// Runs ap_aes_encrypt backwards, from the last round key down to offset 0; it needs the
        /// inverse tables built by ap_aes_init. The inverse shift and substitution commute, so
        /// doing them in this order gives the same result.
        /// </summary>
        private void ap_aes_decrypt(byte[] block, byte[] key, int keylen)
        {
            int key_index = 0;

            byte[] key_ = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                key_[i] = key[keylen - 16 + i];
            }

            ap_aes_add_round_key(block, key_);
            ap_aes_shift_rows(block, ap_aes_shiftrowtab_Inv);
            ap_aes_sub_bytes(block, ap_aes_sbox_Inv);

            key_index = keylen - 32;
            for (; key_index >= 16; key_index -= 16)
            {
                byte[] key_A = new byte[keylen - key_index];
                for (int i = 0; i < (keylen - key_index); i++)
                {
                    key_A[i] = key[key_index + i];
                }

                ap_aes_add_round_key(block, key_A);
                ap_aes_mix_col_inv(block);
                ap_aes_shift_rows(block, ap_aes_shiftrowtab_Inv);
                ap_aes_sub_bytes(block, ap_aes_sbox_Inv);
            }

            ap_aes_add_round_key(block, key);
        }

        /// <summary>
        /// Returns -1 for null, empty or overlong keys and 0 otherwise. Positions from key.Length
        /// up to ap_aes_key_len are filled with their own index, e.g. a 10-character key gets bytes
        /// 10–15 set to 0x0A–0x0F when ap_aes_key_len is 16.
        /// </summary>
        public int ap_set_key(string key)
        {
            int err = 0;

            if (string.IsNullOrEmpty(key) || key.Length > ap_max_input_len)
            {
                return -1;
            }

            ap_aes_pri_key = key;

            for (int i = 0; i < ap_max_aes_key_len; i++)
            {
                ap_aes_key[i] = 0;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(ap_aes_pri_key);
            // The count copied is the number of characters, which equals the encoded length only
            // for single-byte characters.
            Buffer.BlockCopy(bytes, 0, ap_aes_key, 0, key.Length);


            for (int i = key.Length; i < ap_aes_key_len; i++)
            {
                ap_aes_key[i] = (byte)i;
            }

            return err;
        }

        /// <summary>
        /// Returns 64 uppercase hex digits for the 32-byte buffer, or an empty string for null,
        /// empty or overlong input, or when input plus suffix exceeds 32 characters.
        /// </summary>
        public string ap_encrypt(string input)
        {
            if (print_dbg_msg == 1 )
            {
                Console.WriteLine("ap_encrypt input: {0}", input);
            }

            if (string.IsNullOrEmpty(input) || input.Length > ap_max_input_len)
            {
                return string.Empty;
            }

            ap_aes_init();

            // The fixed suffix is what ap_decrypt strips by length when it gets the "x:x" form.
            string _input = input + ap_key_append;
            string _output = string.Empty;

            int keylen = 0;

            byte[] block = new byte[32];
            for (int i = 0; i < 32; i++)
            {
                block[i] = 0;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(_input);

            if (_input.Length > block.Length)
            {
                return string.Empty;
            }

            Buffer.BlockCopy(bytes, 0, block, 0, _input.Length);

            ap_print_bytes(block, 32);

            if (string.IsNullOrEmpty(ap_aes_pri_key))
            {
                string _key = "YOUR_DEFAULT_KEY";
                ap_set_key(_key);
            }

            if (print_dbg_msg == 1 )
            {
                Console.WriteLine("key original:");
                ap_print_bytes(ap_aes_key, 32);
            }

            // Only bytes after the first ap_aes_key_len of ap_aes_key are rewritten, so repeated
            // calls rebuild the same schedule from the same key.
            keylen = ap_aes_expand_key(ap_aes_key, ap_aes_key_len);

            if (print_dbg_msg == 1 )
            {
                Console.WriteLine("key expanded:");
                ap_print_bytes(ap_aes_key, keylen);
            }

            // Only bytes 0–15 go through the rounds; bytes 16–31 enter the hex output as they were
            // copied.
            ap_aes_encrypt(block, ap_aes_key, keylen);

            for (int i = 0; i < 32; i++)
            {
                _output += string.Format("{0:X2}", block[i]);
            }

            if (print_dbg_msg == 1 )
            {
                Console.WriteLine("ap_encrypt output: {0}", _output);
            }

            return _output;
        }

        /// <summary>
        /// Input shorter than 65 characters is returned unchanged. Two equal 64-digit halves joined
        /// by ':' (129 characters) force decryption of one half even when enable_decrypted is 0.
        /// </summary>
        public string ap_decrypt(string input)
        {
            if (input.Length < 65)
            {
                return input;
            }

            string output = string.Empty;

            int en_dec = enable_decrypted;

            string crypted = input;
            string[] tokens = input.Split(':');
            if (tokens.Length == 2 && tokens[0] == tokens[1])
            {
                en_dec = 1;
                crypted = tokens[0];
            }
            

            if (en_dec == 1)
            {
                if (print_dbg_msg == 1 )
                {
                    Console.WriteLine("ap_decrypt input: {0}", crypted);
                }

                if (string.IsNullOrEmpty(crypted))
                {
                    return string.Empty;
                }

                ap_aes_init();

                int keylen = 0;
                int i = 0;

                byte[] block = new byte[32];

                // Reads two hex digits per byte, and missing positions become 0. Non-hex digits
                // make Convert.ToInt32 throw, and a trailing single digit makes Substring throw.
                for (i = 0; i < 32; i++)
                {
                    if (crypted.Length > i * 2)
                    {
                        string str = crypted.Substring(i * 2, 2);
                        Int32 int32 = Convert.ToInt32(str, 16);
                        block[i] = (byte)int32;
                    }
                    else
                    {
                        block[i] = 0;
                    }
                }

                if (print_dbg_msg == 1 )
                {
                    Console.WriteLine("dec_input: {0}", crypted);
                    ap_print_bytes(block, 32);
                }

                if (string.IsNullOrEmpty(ap_aes_pri_key))
                {
                    string key_ = "YOUR_DEFAULT_KEY";
                    ap_set_key(key_);
                }

                if (print_dbg_msg == 1)
                {
                    Console.WriteLine("key original:");
                    ap_print_bytes(ap_aes_key, 32);
                }

                keylen = ap_aes_expand_key(ap_aes_key, ap_aes_key_len);

                if (print_dbg_msg == 1) 
                {
                    Console.WriteLine("key expanded:");
                    ap_print_bytes(ap_aes_key, keylen);
                }

                ap_aes_decrypt(block, ap_aes_key, keylen);

                // i stops at the first zero byte, or at 32 if there is none; the zero padding that
                // ap_encrypt placed after the suffix marks where the text ends.
                for (i = 0; i < 32; i++)
                {
                    if (block[i] == 0)
                        break;
                }

                Console.WriteLine("ap_decrypt i={0}", i);

                // All 32 bytes are decoded, so trailing zeros appear as NUL characters when the
                // whole string is returned.
                string out_ = Encoding.Default.GetString(block);

                if (tokens.Length != 2)
                {
                    output = out_;
                }
                else
                {
                    // For "abc" plus a suffix of length n, the first zero is at 3+n, so this
                    // returns "abc". A first zero earlier than the suffix length gives a negative
                    // length, and Substring throws.
                    output = out_.Substring(0, i - ap_key_append.Length);
                }
            }
            else
            {
                // The fixed placeholder is returned whenever decryption is not enabled.
                output = "----------";
            }
            

            return output;
        }

        /// <summary>
        /// Substitutes 0..15 through a box holding 16 down to 1, so each byte i becomes 16-i; it
        /// prints only when debug output is on.
        /// </summary>
        public void ap_test()
        {
            byte[] state = new byte[16];
            byte[] key = new byte[16];

            for (byte i = 0; i < 16; i++)
            {
                state[i] = i;
            }

            for (byte i = 0; i < 16; i++)
            {
                key[i] = (byte)(16 - i);
            }

            ap_print_bytes(state, 16);
            ap_print_bytes(key, 16);

            ap_aes_sub_bytes(state, key);

            ap_print_bytes(state, 16);
        }

        /// <summary>
        /// BitConverter gives "AB-CD-…", and removing dashes and lowering gives 32 lowercase hex
        /// digits of the MD5 of the UTF-8 bytes.
        /// </summary>
        public String ap_crypt_enc_m(String input)
        {
            String output = String.Empty;

            System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] data = md5Hash.ComputeHash(bytes);
            output = BitConverter.ToString(data).Replace("-", "").ToLower();

            return output;
        }
    }
}
