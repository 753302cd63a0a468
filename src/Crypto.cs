using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

static class Crypto
{
  private static string DICKey = "KEY-HERE";
  private static string cr2_k = "YOUR-32-BYTE-AES-KEY-PLACEHOLDER";

  private static ICryptoTransform CreateEncryptor()
  {
    return new DESCryptoServiceProvider()
    {
      Key = Encoding.ASCII.GetBytes(DICKey),
      IV = Encoding.ASCII.GetBytes(DICKey)
    }.CreateEncryptor();
  }

  private static ICryptoTransform CreateDecryptor()
  {
    return new DESCryptoServiceProvider()
    {
      Key = Encoding.ASCII.GetBytes(DICKey),
      IV = Encoding.ASCII.GetBytes(DICKey)
    }.CreateDecryptor();
  }

  public static void Encrypt(byte[] buffer, string dest_file)
  {
    FileStream fs = new FileStream(dest_file, FileMode.Create);
    CryptoStream cs = new CryptoStream(fs, CreateEncryptor(), CryptoStreamMode.Write);
    cs.Write(buffer, 0, buffer.Length);
    cs.Close();
    fs.Close();
  }

  public static string EncryptString(string s)
  {
    byte[] input = Encoding.ASCII.GetBytes(s);
    byte[] enc = CreateEncryptor().TransformFinalBlock(input, 0, input.Length);
    StringBuilder Sb = new StringBuilder();
    for (int i = 0; i < enc.Length; i++)
      Sb.AppendFormat("{0:X2}", enc[i]);
    return Sb.ToString();
  }

  public static void Decrypt(byte[] buffer, string dest_file)
  {
    FileStream fs = new FileStream(dest_file, FileMode.Create);
    CryptoStream cs = new CryptoStream(fs, CreateDecryptor(), CryptoStreamMode.Write);
    cs.Write(buffer, 0, buffer.Length);
    cs.Close();
    fs.Close();
  }

  public static Stream Decrypt(string source_file)
  {
    byte[] input = File.ReadAllBytes(source_file);
    byte[] dec = CreateDecryptor().TransformFinalBlock(input, 0, input.Length);
    return new MemoryStream(dec);
  }

  public static string DecryptString(string s)
  {
    byte[] input = Encoding.ASCII.GetBytes(s);
    byte[] buff = new byte[input.Length/2];
    for (int i = 0; i < buff.Length; i++)
    {
      Byte H = Atoi(input[i * 2]);
      Byte L = Atoi(input[(i * 2) + 1]);
      buff[i] = (byte)((L) | (H << 4));
    }
    byte[] dec = CreateDecryptor().TransformFinalBlock(buff, 0, buff.Length);
    return Encoding.ASCII.GetString(dec);
  }
  static Byte Atoi(Byte c)
  {
    if ((c >= '0') && (c <= '9'))
      return (Byte)(c - 0x30);
    if ((c >= 'A') && (c <= 'F'))
      return (Byte)((c - 0x41) + 0x0A);
    if ((c >= 'a') && (c <= 'f'))
      return (Byte)((c - 0x61) + 0x0A);
    return 0;
  }

  public class AesEncryptResult
  {
    private const int IVSize = 16;
    public byte[] IV;
    public byte[] EncryptedMsg;

    public byte[] Merge()
    {
      if (IV == null || EncryptedMsg == null)
        return null;

      byte[] data = new byte[IV.Length + EncryptedMsg.Length];
      Array.Copy(IV, data, IV.Length);
      Array.Copy(EncryptedMsg, 0, data, IV.Length, EncryptedMsg.Length);
      return data;
    }

    public AesEncryptResult(byte[] data)
    {
      if (data == null || data.Length < IVSize)
        throw new Exception("AES Wrong data");

      IV = new byte[IVSize];
      Array.Copy(data, IV, IVSize);

      EncryptedMsg = new byte[data.Length - IVSize];
      Array.Copy(data, IVSize, EncryptedMsg, 0, EncryptedMsg.Length);
    }

    public AesEncryptResult(byte[] iv, byte[] enc_msg)
    {
      IV = iv;
      EncryptedMsg = enc_msg;
    }
  }

  public static byte[] AesEncryptData(byte[] rawData)
  {
    return AesEncrypt(rawData).Merge();
  }

  public static byte[] AesDecryptData(byte[] encData)
  {
    AesEncryptResult res = new AesEncryptResult(encData);
    return AesDecrypt(res.EncryptedMsg, res.IV);
  }

  static AesEncryptResult AesEncrypt(byte[] rawData)
  {
    using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider())
    {
      myAes.Key = Encoding.ASCII.GetBytes(cr2_k);
      myAes.Mode = CipherMode.CBC;
      myAes.Padding = PaddingMode.PKCS7;
      using (MemoryStream mstream = new MemoryStream())
      {
        CryptoStream cstream = new CryptoStream(mstream, myAes.CreateEncryptor(), CryptoStreamMode.Write);
        cstream.Write(rawData, 0, rawData.Length);
        cstream.FlushFinalBlock();
        return new AesEncryptResult(myAes.IV, mstream.ToArray());
      }
    }
  }

  static byte[] AesDecrypt(byte[] encMsg, byte[] iv)
  {
    using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider())
    {
      myAes.Key = Encoding.ASCII.GetBytes(cr2_k);
      myAes.IV = iv;
      myAes.Mode = CipherMode.CBC;
      myAes.Padding = PaddingMode.PKCS7;
      using (MemoryStream mstream = new MemoryStream())
      {
        CryptoStream cstream = new CryptoStream(mstream, myAes.CreateDecryptor(), CryptoStreamMode.Write);
        cstream.Write(encMsg, 0, encMsg.Length);
        cstream.FlushFinalBlock();
        return mstream.ToArray();
      }
    }
  }

  public static void AesEncrypt(byte[] data, string dest_file)
  {
    byte[] enc_data = AesEncryptData(data);
    FileStream fs = new FileStream(dest_file, FileMode.Create);
    fs.Write(enc_data, 0, enc_data.Length);
    fs.Close();
  }

  public static void AesDecrypt(byte[] enc_data, string dest_file)
  {
    byte[] dec_data = AesDecryptData(enc_data);
    FileStream fs = new FileStream(dest_file, FileMode.Create);
    fs.Write(dec_data, 0, dec_data.Length);
    fs.Close();
  }

  public static string AesEncryptString(string s)
  {
    byte[] enc = AesEncryptData(Encoding.ASCII.GetBytes(s));
    StringBuilder Sb = new StringBuilder();
    for (int i = 0; i < enc.Length; i++)
      Sb.AppendFormat("{0:X2}", enc[i]);
    return Sb.ToString();
  }

  public static string AesDecryptString(string s)
  {
    byte[] input = Encoding.ASCII.GetBytes(s);
    byte[] buff = new byte[input.Length / 2];
    for (int i = 0; i < buff.Length; i++)
    {
      Byte H = Atoi(input[i * 2]);
      Byte L = Atoi(input[(i * 2) + 1]);
      buff[i] = (byte)((L) | (H << 4));
    }
    byte[] dec = AesDecryptData(buff);
    return Encoding.ASCII.GetString(dec);
  }
}
