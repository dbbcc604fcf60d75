/*
 * Encrypts and decrypts byte arrays with Rijndael, deriving both key and IV from a password
 * through PBKDF2 with a fixed salt and 1000 iterations. The same password therefore reproduces the
 * same key and IV for decryption.
 */
using System.Security.Cryptography;
using System.Text;

public class CryptionHelper
{
    // Key/IV for encrypt decrypt.
    // You can change this to other parameters (e.g. ramdom).

    public static byte[] Encrypt(byte[] data, string password)
    {
        using (RijndaelManaged encryption = new RijndaelManaged())
        {
            byte[] key, iv;
            GenerateKeyFromPassword(password, encryption.KeySize, out key, encryption.BlockSize, out iv);
            encryption.Key = key;
            encryption.IV = iv;

            using (ICryptoTransform encryptor = encryption.CreateEncryptor())
            {
                // The whole buffer, padding included, is processed in one call.
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }

        }
    }
    public static byte[] Decrypt (byte[] data, string password)
    {
        using (RijndaelManaged encryption = new RijndaelManaged())
        {
            byte[] key, iv;
            GenerateKeyFromPassword(password, encryption.KeySize, out key, encryption.BlockSize, out iv);
            encryption.Key = key;
            encryption.IV = iv;

            using (ICryptoTransform decryptor = encryption.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
    
    private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
    {
        byte[] salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
        Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(password, salt);
        rfc.IterationCount = 1000;
        // KeySize and BlockSize are in bits, hence the division by 8. The key is read before the
        // IV from one derived stream; swapping these reads changes both and breaks decryption of
        // existing data.
        key = rfc.GetBytes(keySize / 8);
        iv = rfc.GetBytes(blockSize / 8);
        rfc.Dispose();
    }
}
