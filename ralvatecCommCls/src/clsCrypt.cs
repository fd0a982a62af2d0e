/*
 * Encrypts and decrypts strings with TripleDES and produces MD5 digests, all working on the UTF-16
 * bytes of the text. The constructor turns a single key string into both the TripleDES key and the
 * IV by repeating its characters, so two instances built from the same string can decode each
 * other's output. DesEncode and DesDecode each make a fresh encryptor or decryptor over a memory
 * stream. Md5EncodeStr builds on Md5Encode and a hex formatter to give a lowercase hex string.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace ralvatecCommCls
{
    public class clsCrypt
    {
        private TripleDESCryptoServiceProvider g_tDes;
        private MD5 g_Md5;
        private string p_key;

        public clsCrypt(string key)
        {
            g_tDes = new TripleDESCryptoServiceProvider();
            g_Md5 = new MD5CryptoServiceProvider();
            p_key = key;

            // The key's characters are repeated to fill the key length; for "ab" the bytes run
            // 'a','b','a','b' and so on. An empty key makes strIn.Length zero, and the modulo in
            // CnvToFixSizeBytes then throws.
            byte[] byteKey = CnvToFixSizeBytes(key, g_tDes.Key.Length, 0);
            // A key whose characters repeat every 8 (a key of 1, 2, 4 or 8 characters) gives three equal
            // DES keys, which TripleDES refuses as weak: then the second and third are shifted by 2 and 4,
            // as DES leaves out each byte's lowest bit.
            if (TripleDES.IsWeakKey(byteKey))
            {
                for (int cnt = 8; cnt < byteKey.Length; cnt++)
                {
                    // Integer division picks the shift: positions 8 to 15 get cnt/8*2 = 2 and
                    // positions 16 to 23 get 4.
                    byteKey[cnt] += (byte)(cnt / 8 * 2);
                }
            }
            g_tDes.Key = byteKey;
            // The IV comes from the same repeated characters, each raised by 1, so it differs from
            // the first key bytes.
            g_tDes.IV = CnvToFixSizeBytes(key, g_tDes.IV.Length, 1);
        }

        private static byte[] CnvToFixSizeBytes(String strIn, int size, int shift)
        {
            int cnt;
            byte[] byteRe = new byte[size];

            for (cnt = 0; cnt < size; cnt++)
            {
                // Casting the shifted character to byte keeps only its low 8 bits, so characters
                // above 255 lose their high byte.
                byteRe[cnt] = (byte)(strIn[cnt % strIn.Length] + shift);
            }

            return byteRe;
        }

        public byte[] DesEncode(String strSource)
        {
            byte[] byteSource = Encoding.Unicode.GetBytes(strSource);
            byte[] byteRe;

            MemoryStream msSource = new MemoryStream();
            CryptoStream cs = new CryptoStream(msSource, g_tDes.CreateEncryptor(),
                CryptoStreamMode.Write);

            cs.Write(byteSource, 0, byteSource.Length);
            // Closing the CryptoStream writes the final padded block, so ToArray must come after
            // it or the output would be incomplete.
            cs.Close();

            byteRe = msSource.ToArray();
            msSource.Close();

            return byteRe;
        }

        public String DesDecode(byte[] byteSource)
        {
            String strRe;
            byte[] byteRe;

            MemoryStream msRe = new MemoryStream();
            CryptoStream cs = new CryptoStream(msRe, g_tDes.CreateDecryptor(),
                CryptoStreamMode.Write);

            cs.Write(byteSource, 0, byteSource.Length);
            // Closing removes the padding; ciphertext made with another key or IV can fail here or
            // give wrong text.
            cs.Close();

            byteRe = msRe.ToArray();
            msRe.Close();

            // Decoded bytes are read as UTF-16, matching the encoding DesEncode used.
            strRe = Encoding.Unicode.GetString(byteRe);

            return strRe;
        }

        public byte[] Md5Encode(String strSource)
        {
            byte[] byteSource = Encoding.Unicode.GetBytes(strSource);
            byte[] byteRe;

            // MD5 always yields 16 bytes, taken over the UTF-16 bytes rather than single-byte
            // text.
            byteRe = g_Md5.ComputeHash(byteSource);

            return byteRe;
        }

        private string BytesToStr(byte[] bytes)
        {
            string strRe = "";

            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so a 16-byte digest gives 32
                // characters.
                strRe += bytes[i].ToString("x2");
            }

            return strRe;
        }

        public String Md5EncodeStr(String strSource)
        {
            byte[] byteEnc;
            String strRe;

            // Empty input returns an empty string instead of the hash of zero bytes.
            if (strSource.Length > 0)
            {
                byteEnc = Md5Encode(strSource);
                strRe = BytesToStr(byteEnc);
            }
            else
            {
                strRe = "";
            }

            return strRe;
        }
    }
}
