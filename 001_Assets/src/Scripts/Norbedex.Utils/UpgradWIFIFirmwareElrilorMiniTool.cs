/*
 * Splits a firmware file into numbered 255-byte packets and builds a matching info frame, and
 * initPackage must run first. It turns the version code into a dotted version and decodes the
 * file's 96-byte base64 header into md5Bytes. It then cuts the rest into 248-byte chunks, adding
 * each as a plain packet to allFirmPackage and as a packet wrapped in an outer frame to
 * allOtherFirmPackage. GetFirmwareInfo then reads the fsLen, dataCount, version and md5Bytes that
 * initPackage left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Norbedex.Utils
{
    public class UpgradWIFIFirmwareElrilorMiniTool
    {
        /// <summary>
        /// 数据长度
        /// </summary>
        public int dataCount;

        /// <summary>
        /// 待发送长度
        /// </summary>
        public int trans_remain_fslen;

        /// <summary>
        /// 版本
        /// </summary>
        public string version;

        /// <summary>
        /// 文件md5
        /// </summary>
        public byte[] md5Bytes;

        /// <summary>
        /// Index i of both lists holds the same chunk, and initPackage clears both before refilling
        /// them.
        /// </summary>
        public List<byte[]> allFirmPackage = new List<byte[]>();
        public List<byte[]> allOtherFirmPackage = new List<byte[]>();

        /// <summary>
        /// 文件大小
        /// </summary>
        public int fsLen;

        public void initPackage(string fileName, string path,int versionCode)
        {
            version = (versionCode / 1000).ToString() + "." + (versionCode / 100 % 10).ToString() + "." + (versionCode / 10 % 10).ToString()
                + "." + (versionCode % 10).ToString();
            allFirmPackage.Clear();
            allOtherFirmPackage.Clear();
            Debug.Log("发送的数据: version==" + version);
            string filePath = Path.Combine(path, fileName);

            FileInfo fileInfo = new FileInfo(filePath);
            byte[] bytes = new byte[96];
            using (FileStream fileToRead = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // A file shorter than 96 bytes stops here with both lists empty and with the
                // earlier md5Bytes, fsLen and dataCount unchanged.
                if (fileToRead.Read(bytes, 0, 96) != 96)
                {
                    Debug.LogError("读取文件失败");
                    return;
                }
                try
                {
                    // A decode failure is only logged, so md5Bytes keeps its previous value and
                    // packaging goes on.
                    md5Bytes = Convert.FromBase64String(Encoding.UTF8.GetString(bytes));
                }
                catch (Exception E)
                {
                    Debug.LogError(E);
                }
                byte[] wifiData = new byte[248];

                int count_wireless = 0;
                //获取文件大小（BIN文件前96字节为md5）
                fsLen = (int)fileInfo.Length - 96;
                // This rounds up, so an fsLen of 500 gives 2 full chunks plus 4 bytes and a
                // dataCount of 3.
                dataCount = fsLen % 248 == 0 ? fsLen / 248 : (fsLen / 248) + 1;

                byte[] fsBytes = new byte[fsLen];
                Debug.Log("发送的数据: fsLen==" + fsLen);
                try
                {
                    fileToRead.Read(fsBytes, 0, fsLen);

                    trans_remain_fslen = fsLen;
                    while (trans_remain_fslen > 0)
                    {
                        Debug.Log("发送的数据: count_wireless===" + count_wireless);
                        if (trans_remain_fslen > 248)
                        {
                            // The buffer is reused for every full chunk; each packet builder
                            // copies it into its own new array, so the list entries do not share
                            // it.
                            Buffer.BlockCopy(fsBytes, (fsLen - trans_remain_fslen), wifiData, 0, 248);

                            byte[] wifiPackage = GetWifiPackage(wifiData, count_wireless);
                            byte[] otherPackage = GetOtherOtherWifiPackage(wifiData, count_wireless);
                            trans_remain_fslen -= 248;

                            count_wireless++;
                            allFirmPackage.Add(wifiPackage);
                            allOtherFirmPackage.Add(otherPackage);

                        }
                        else
                        {
                            // A fresh zeroed buffer pads the last chunk to 248 bytes, and this
                            // includes a last chunk of exactly 248 bytes. count_wireless is not
                            // advanced because the loop ends here.
                            wifiData = new byte[248];
                            Buffer.BlockCopy(fsBytes, (fsLen - trans_remain_fslen), wifiData, 0, trans_remain_fslen);

                            byte[] wifiPackage = GetWifiPackage(wifiData, count_wireless);
                            byte[] otherPackage = GetOtherOtherWifiPackage(wifiData, count_wireless);
                            trans_remain_fslen = 0;
                            allFirmPackage.Add(wifiPackage);
                            allOtherFirmPackage.Add(otherPackage);
                        }
                    }
                }
                catch (Exception E)
                {

                    Debug.LogError(E.Message);
                }
            }


        }

        /// <summary>
        /// Packet layout: three fixed bytes, the low 16 bits of number high byte first, 248 data
        /// bytes at offsets 5 to 252, an 8-bit sum of bytes 2 to 252 at offset 253, and a fixed
        /// last byte. Data longer than 248 bytes makes Array.Copy throw.
        /// </summary>
        private byte[] GetWifiPackage(byte[] wifiData, int number)
        {
            byte[] bytes = new byte[255];
            bytes[0] = 0x68;
            bytes[1] = 0xFF;
            bytes[2] = 0x07;
            byte[] transfertypebytes = BitConverter.GetBytes(number);
            bytes[3] = transfertypebytes[1];
            bytes[4] = transfertypebytes[0];
            Array.Copy(wifiData, 0, bytes, 5, wifiData.Length);
            int sum = 0;
            for (int i = 2; i < 253; i++)
            {
                sum += bytes[i];
            }
            bytes[253] = (byte)sum;
            bytes[254] = 22;
            return bytes;
        }
        /// <summary>
        /// Builds the same packet with a different third byte, then wraps it with GetDataByUWB
        /// using number 0xFF and type 1, giving 266 bytes.
        /// </summary>
        private byte[] GetOtherOtherWifiPackage(byte[] wifiData, int number)
        {
            byte[] bytes = new byte[255];
            bytes[0] = 0x68;
            bytes[1] = 0xFF;
            bytes[2] = 0x08;
            byte[] transfertypebytes = BitConverter.GetBytes(number);
            bytes[3] = transfertypebytes[1];
            bytes[4] = transfertypebytes[0];
            Array.Copy(wifiData, 0, bytes, 5, wifiData.Length);
            int sum = 0;
            for (int i = 2; i < 253; i++)
            {
                sum += bytes[i];
            }
            bytes[253] = (byte)sum;
            bytes[254] = 22;
            return GetDataByUWB(bytes, (byte)0xFF, 1);
        }

        /// <summary>
        /// 通过UWB发送数据
        /// </summary>
        /// <param name="mavData">mav数据包</param>
        /// <param name="number">编号</param>
        /// <param name="type">0 不wifi传输 1 wifi传输</param>
        /// <returns></returns>
        private byte[] GetDataByUWB(byte[] mavData, byte number, byte type)
        {
            if (mavData == null) return null;
            // The frame puts 11 bytes around the payload: six fixed bytes, type, number, and the
            // payload length in BitConverter order (low byte first on little-endian hardware). The
            // payload starts at offset 10, and the GetCalibration sum is the last byte.
            byte[] packages = new byte[11 + mavData.Length];

            packages[0] = 0x54;
            packages[1] = 0xF1;
            packages[2] = 0xFF;
            packages[3] = 0xFF;
            packages[4] = 0xFF;
            packages[5] = 0xFF;
            packages[6] = type;
            packages[7] = number;
            var length = BitConverter.GetBytes((short)mavData.Length);
            packages[8] = length[0];
            packages[9] = length[1];
            Array.Copy(mavData, 0, packages, 10, mavData.Length);
            packages[packages.Length - 1] = GetCalibration(packages);
            return packages;
        }

        /// <summary>
        /// Returns the 8-bit wrapping sum of every byte except the last, which is the slot the
        /// result is written into.
        /// </summary>
        private byte GetCalibration(byte[] bytes)
        {
            var result = (byte)0;
            var end = bytes.Length - 1;

            for (int i = 0; i < end; ++i)
            {
                result = (byte)(result + bytes[i]);
            }

            return result;
        }



        /// <summary>
        /// This is valid only after initPackage. A version code of 256000 or more makes the first
        /// part exceed 255, and byte.Parse throws. md5Bytes beyond 16 bytes is overwritten by the
        /// sum and the last byte, and beyond 18 bytes makes Array.Copy throw.
        /// </summary>
        public byte[] GetFirmwareInfo()
        {
            byte[] bytes = new byte[31];
            bytes[0] = 0x68;
            bytes[1] = 0x1F;
            bytes[2] = 0x05;
            byte[] lengthbytes = BitConverter.GetBytes(fsLen);
            bytes[3] = lengthbytes[3];
            bytes[4] = lengthbytes[2];
            bytes[5] = lengthbytes[1];
            bytes[6] = lengthbytes[0];
            byte[] pagebytes = BitConverter.GetBytes(dataCount);
            bytes[7] = pagebytes[1];
            bytes[8] = pagebytes[0];
            string[] strs = version.Split('.');
            bytes[9] = byte.Parse(strs[0]);
            bytes[10] = byte.Parse(strs[1]);
            bytes[11] = byte.Parse(strs[2]);
            bytes[12] = byte.Parse(strs[3]);
            Array.Copy(md5Bytes, 0, bytes, 13, md5Bytes.Length);
            int sum = 0;
            for (int i = 2; i < 29; i++)
            {
                sum += bytes[i];
            }
            bytes[29] = (byte)sum;
            bytes[30] = 22;

            return bytes;
        }

    }
}
