/*
 * Two static helpers. One reads the serial number of a physical disk through WMI. The other
 * recovers data encrypted block by block with an RSA private key: it raises each block to the
 * public exponent and removes the PKCS#1 type 1 padding.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Numerics;
using System.Security.Cryptography;

namespace LiquidCore
{
    public class Utils
    {
        /// <summary>
        /// 第一块物理硬盘的序列号，没有WMI或序列号时为空
        /// </summary>
        public static string GetHddSerial()
        {
            // Returns the first disk whose SerialNumber is not null, trimmed. Any exception, such
            // as WMI being unavailable, falls through to the empty string.
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMedia"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        var serial = disk["SerialNumber"];
                        if (serial != null)
                        {
                            return serial.ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// 公钥解密私钥加密的数据（PKCS#1 v1.5 类型1填充，按块）
        /// </summary>
        public static byte[] decryptByPublicKey(string data, string publicKey)
        {
            RSAParameters key;
            using (var rsa = RSA.Create())
            {
                rsa.ImportFromPem(publicKey);
                key = rsa.ExportParameters(false);
            }
            // Only the public modulus and exponent are used, read as unsigned big-endian. size is
            // the block length in bytes, 128 for a 1024-bit key, so the input must be whole
            // blocks.
            var modulus = new BigInteger(key.Modulus, true, true);
            var exponent = new BigInteger(key.Exponent, true, true);
            int size = key.Modulus.Length;
            var input = Convert.FromBase64String(data);
            if (input.Length == 0 || input.Length % size != 0)
            {
                throw new CryptographicException("数据长度错误");
            }
            var result = new List<byte>();
            for (int offset = 0; offset < input.Length; offset += size)
            {
                var block = new byte[size];
                var plain = BigInteger.ModPow(new BigInteger(new ReadOnlySpan<byte>(input, offset, size), true, true), exponent, modulus).ToByteArray(true, true);
                // ToByteArray drops leading zero bytes, so the result is right-aligned into block,
                // which restores the leading 00.
                plain.CopyTo(block, size - plain.Length);
                // 00 01 FF..FF 00 数据
                int end = Array.IndexOf(block, (byte)0, 2);
                // end is the first zero at or after index 2. It must be at least 10, meaning eight
                // or more FF bytes. When no zero exists, IndexOf gives -1, which also fails.
                if (block[0] != 0 || block[1] != 1 || end < 10)
                {
                    throw new CryptographicException("填充错误");
                }
                for (int i = 2; i < end; i++)
                {
                    if (block[i] != 0xFF)
                    {
                        throw new CryptographicException("填充错误");
                    }
                }
                // For a 128-byte block carrying 117 data bytes, end is 10 and bytes 11 to 127 are
                // kept.
                result.AddRange(new ArraySegment<byte>(block, end + 1, size - end - 1));
            }
            return result.ToArray();
        }
    }
}
