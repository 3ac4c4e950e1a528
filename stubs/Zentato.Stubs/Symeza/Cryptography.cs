// Stand-in for the vendor's cryptography library (Symeza.Cryptography): encrypts a text with AES,
// the key derived from the given key text, and writes the IV followed by the cipher text.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Symeza.Cryptography
{
    public class Cryptographer
    {
        private readonly byte[] _key;

        public Cryptographer(string key)
        {
            using (var sha = SHA256.Create())
            {
                _key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }

        public void WriteEncryptedFile(string text, string path)
        {
            using (var aes = Aes.Create())
            using (var file = File.Create(path))
            {
                aes.Key = _key;
                aes.GenerateIV();
                file.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
