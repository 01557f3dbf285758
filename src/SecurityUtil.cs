/*
 * Wraps .NET symmetric and RSA encryption in a string-to-string form. AES and DES share one
 * encrypt and one decrypt helper, which sets the key, runs CBC with the given IV and disposes the
 * algorithm object. RSA uses PKCS#1 v1.5 padding. Malformed Base64 input makes the Convert calls
 * throw.
 */
using System.Security.Cryptography;
using System.Text;

namespace Qing.Util;

//加密解密：密钥与初始块为Base64，CBC模式PKCS7填充，明文为UTF-8，密文为Base64
static class SecurityUtil
{
    /// <summary>
    /// These are Base64 strings of 16 and 8 bytes, matching the AES and DES block sizes that the IV
    /// argument must have.
    /// </summary>
    public static readonly string DEFAULT_AES_IV = System.Convert.ToBase64String(new byte[16]), DEFAULT_DES_IV = System.Convert.ToBase64String(new byte[8]);

    static string Encrypt(SymmetricAlgorithm a, string data, string key, string iv)
    {
        // Every public wrapper passes a freshly created algorithm, so disposing it here ends its
        // only use.
        using (a)
        {
            // The decoded key must be a size the algorithm accepts (16, 24 or 32 bytes for AES, 8
            // for DES); otherwise setting Key throws.
            a.Key = System.Convert.FromBase64String(key);
            return System.Convert.ToBase64String(a.EncryptCbc(Encoding.UTF8.GetBytes(data), System.Convert.FromBase64String(iv)));
        }
    }

    static string Decrypt(SymmetricAlgorithm a, string data, string key, string iv)
    {
        using (a)
        {
            a.Key = System.Convert.FromBase64String(key);
            return Encoding.UTF8.GetString(a.DecryptCbc(System.Convert.FromBase64String(data), System.Convert.FromBase64String(iv)));
        }
    }

    public static string AesEncrypt(string data, string key, string iv) => Encrypt(Aes.Create(), data, key, iv);
    public static string AesDecrypt(string data, string key, string iv) => Decrypt(Aes.Create(), data, key, iv);
    public static string DesEncrypt(string data, string key, string iv) => Encrypt(DES.Create(), data, key, iv);
    public static string DesDecrypt(string data, string key, string iv) => Decrypt(DES.Create(), data, key, iv);

    //公钥加密、私钥解密，密钥为XML格式
    public static string RsaEncrypt(string data, string key)
    {
        using var r = RSA.Create();
        r.FromXmlString(key);
        // With PKCS#1 v1.5 padding the UTF-8 plaintext must be at least 11 bytes shorter than the
        // key's modulus, or Encrypt throws.
        return System.Convert.ToBase64String(r.Encrypt(Encoding.UTF8.GetBytes(data), RSAEncryptionPadding.Pkcs1));
    }

    public static string RsaDecrypt(string data, string key)
    {
        using var r = RSA.Create();
        r.FromXmlString(key);
        // The XML key must include the private parameters, because a public-only key cannot
        // decrypt.
        return Encoding.UTF8.GetString(r.Decrypt(System.Convert.FromBase64String(data), RSAEncryptionPadding.Pkcs1));
    }
}
