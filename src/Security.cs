/*
 * Encrypts and decrypts strings with Rijndael in CBC mode with PKCS7 padding, using a 256-bit key
 * and a 256-bit block. Both methods build the key from the first 32 characters of the given key
 * and the IV from the iv field, each padded with spaces to 32 characters and turned into UTF-8
 * bytes. Encryption turns UTF-8 text into Base64 ciphertext; decryption reverses it with the same
 * key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.IO;

public class Security
{
    static string iv = "YOUR_AES_IV_HERE";

    public static string AES_encrypt(string input, string key)
    {

        RijndaelManaged RMCrypto = new RijndaelManaged();

        RMCrypto.KeySize = 256;
        RMCrypto.BlockSize = 256;

        RMCrypto.Mode = CipherMode.CBC;
        RMCrypto.Padding = PaddingMode.PKCS7;

        // A key shorter than 32 characters makes Substring throw ArgumentOutOfRangeException;
        // non-ASCII characters give more than 32 bytes, which the Key setter rejects.
        RMCrypto.Key = Encoding.UTF8.GetBytes(string.Format("{0,-32}", key.Substring(0, 32)));
        RMCrypto.IV = Encoding.UTF8.GetBytes(string.Format("{0,-32}", iv));

        ICryptoTransform encryptor = RMCrypto.CreateEncryptor(RMCrypto.Key, RMCrypto.IV);

        byte[] result = null;

        using (MemoryStream mStream = new MemoryStream())
        {
            using (CryptoStream cryptoStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write))
            {
                byte[] data = Encoding.UTF8.GetBytes(input);
                cryptoStream.Write(data, 0, data.Length);
            }

            // Read only after the inner using block has disposed the CryptoStream, which writes
            // the final padded block.
            result = mStream.ToArray();
        }

        string output = System.Convert.ToBase64String(result);

        return output;
    }

    public static string AES_decrypt(string input, string key)
    {

        RijndaelManaged RMCrypto = new RijndaelManaged();

        RMCrypto.KeySize = 256;
        RMCrypto.BlockSize = 256;

        RMCrypto.Mode = CipherMode.CBC;
        RMCrypto.Padding = PaddingMode.PKCS7;

        RMCrypto.Key = Encoding.UTF8.GetBytes(string.Format("{0,-32}", key.Substring(0, 32)));
        RMCrypto.IV = Encoding.UTF8.GetBytes(string.Format("{0,-32}", iv));

        ICryptoTransform decryptor = RMCrypto.CreateDecryptor();

        byte[] result = null;


        using (MemoryStream mStream = new MemoryStream())
        {
            using (CryptoStream cryptoStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Write))
            {
                // Input that is not valid Base64 throws FormatException; a wrong key or damaged
                // data usually fails at padding removal with CryptographicException.
                byte[] data = System.Convert.FromBase64String(input);
                cryptoStream.Write(data, 0, data.Length);
            }

            result = mStream.ToArray();
        }

        string output = Encoding.UTF8.GetString(result);

        return output;
    }
}
