using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Symmetric TripleDES helpers. Decrypt only reverses Encrypt when both calls use the same key and
/// the same useHashing flag.
/// </summary>
public class Encryptor
{

    // Encrypt

    // the Key to encrypt and decrypt (must be the same)
    private const string key = "REPLACE_WITH_KEY";

    public static string Encrypt(string toEncrypt, bool useHashing)
    {
        byte[] keyArray;
        byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);


        //If hashing use get hashcode regards to your key
        if (useHashing)
        {
            // With hashing, the key becomes a 16-byte MD5 digest, which is a key length TripleDES
            // accepts.
            MD5CryptoServiceProvider hashmd5 =
                new MD5CryptoServiceProvider();
            keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

            //Always release the resources and flush data
            //of the Cryptographic service provide. Best Practice
            hashmd5.Clear();
        }
        else
            keyArray = UTF8Encoding.UTF8.GetBytes(key);

        //set the secret key for the tripleDES algorithm
        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
        // Without hashing, the raw UTF-8 key must be 16 or 24 bytes long, or this setter throws.
        tdes.Key = keyArray;

        //mode of operation. there are other 4 modes.
        //We choose ECB(Electronic code Book)
        tdes.Mode = CipherMode.ECB;
        //padding mode(if any extra byte added)
        tdes.Padding = PaddingMode.PKCS7;

        // PKCS7 always adds 1 to 8 bytes of padding, so 5 input bytes give one 8-byte block and 8
        // input bytes give two.
        ICryptoTransform cTransform = tdes.CreateEncryptor();
        //transform the specified region of bytes array to resultArray
        byte[] resultArray =
          cTransform.TransformFinalBlock(toEncryptArray, 0,
          toEncryptArray.Length);

        //Release resources held by TripleDes Encryptor
        tdes.Clear();

        //Return the encrypted data into unreadable string format
        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    /// <summary>
    /// Throws on text that is not Base64. A different key or flag usually fails the padding check
    /// and throws as well.
    /// </summary>
    public static string Decrypt(string cipherString, bool useHashing)
    {
        byte[] keyArray;
        //get the byte code of the string

        byte[] toEncryptArray = Convert.FromBase64String(cipherString);

        if (useHashing)
        {
            //if hashing was used get the hash code with regards to your key
            MD5CryptoServiceProvider hashmd5 =
                new MD5CryptoServiceProvider();
            keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

            //release any resource held by the MD5CryptoServiceProvider

            hashmd5.Clear();
        }
        else
        {
            //if hashing was not implemented get the byte code of the key
            keyArray = UTF8Encoding.UTF8.GetBytes(key);
        }

        //set the secret key for the tripleDES algorithm
        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
        tdes.Key = keyArray;
        //mode of operation. there are other 4 modes. 
        //We choose ECB(Electronic code Book)

        tdes.Mode = CipherMode.ECB;
        //padding mode(if any extra byte added)
        tdes.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = tdes.CreateDecryptor();
        // The decoded input must be a multiple of 8 bytes, the TripleDES block size.
        byte[] resultArray = cTransform.TransformFinalBlock(
                             toEncryptArray, 0, toEncryptArray.Length);
        //Release resources held by TripleDes Encryptor                
        tdes.Clear();
        //return the Clear decrypted TEXT
        return UTF8Encoding.UTF8.GetString(resultArray);
    }
}
