/*
 * Builds UWB firmware-update packets from a packed update file and hands them out one target at a
 * time through the static FlightCommand sender. ReadInfo loads the file, reads the two version
 * strings, unmasks the body and slices out bootloader, tag-app and anchor-app images, each in two
 * parts. UpdateAllNew then builds, for each selected target (tag, other station, self station), a
 * 64-byte start command and a list of 512-byte-chunk data packets. SendUpdateCmdAsync,
 * SendFirmIndex and UpdateFinishOne all pick the first pending target in the same order, so
 * clearing one target moves the other two on to the next.
 */
using csmatio.common;
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using System.Text;
using System.Text.RegularExpressions;

namespace UWBFirmwareUpdate
{
    public class ElrilorMiniUWBFirmwareUpdateTool
    {
        private string filePath;
        byte[] data;
        private bool isUpdateFile;
        public string appVersion;
        public string bootloaderVersion;
        /// <summary>
        /// When true, byte 46 of every start command is set to 1, which asks for bootloader and app
        /// to be downgraded together.
        /// </summary>
        private readonly bool m_Downgrade;//是否降级
        byte[] bootloadBin0;
        byte[] bootloadBin1;
        byte[] appTagBin0;
        byte[] appTagBin1;
        byte[] appAnchorBin0;
        byte[] appAnchorBin1;
        /// <summary>
        /// The 64-byte offset/length table read from the unmasked body at offset 640.
        /// </summary>
        byte[] len;
        /// <summary>
        /// Finished data packets per target, filled by SendBinBytes and indexed by SendFirmIndex.
        /// </summary>
        private List<byte[]> allTagBin = new List<byte[]>();
        private List<byte[]> allOtherStationBin = new List<byte[]>();
        private List<byte[]> allSelfStationBin = new List<byte[]>();
        /// <summary>
        /// The pending start command per target; a non-null value means that target still needs
        /// updating.
        /// </summary>
        byte[] tagApdateCmd;
        byte[] otherStationCmd;
        byte[] selfrStationCmd;
        private Func<byte[], bool, UniTask> waitSendBytes;
        private Func<byte[], UniTask> waitSendBytes1;

        public ElrilorMiniUWBFirmwareUpdateTool(string filePath, bool downgrade, Action<byte[]> waitSendBytes)
        {
            this.filePath = filePath;
            m_Downgrade = downgrade;
            // FlightCommand.SendBytes is static, so this replaces the send callback for every
            // FlightCommand user, not only this instance.
            FlightCommand.SendBytes = waitSendBytes;//发送数据操作
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        public void ReadInfo()
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                    // Files of 700 bytes or less are not parsed at all, and the version fields
                    // keep their previous values; on a new instance they stay null, so
                    // UpdateAllNew stops.
                    if (data.Length > 700)
                    {
                        //头文件12个字符
                        byte[] headData = new byte[12];
                        Array.Copy(data, 0, headData, 0, headData.Length);
                        isUpdateFile = Encoding.UTF8.GetString(headData) == "[UWB UPDATA]";

                        byte[] appData = new byte[17];
                        Array.Copy(data, 0 + 12, appData, 0, appData.Length);
                        //读取文件,获取应用程序版本号，隔离一些错误数据字节
                        appVersion = Regex.Replace(Encoding.UTF8.GetString(appData), "[^0-9\\\\.]", "");

                        byte[] bootlodData = new byte[24];
                        Array.Copy(data, 0 + 12 + 17, bootlodData, 0, bootlodData.Length);
                        //读取文件,获取bootloader版本号，隔离一些错误数据字节
                        bootloaderVersion = Regex.Replace(Encoding.UTF8.GetString(bootlodData), "[^0-9\\\\.]", "");

                        // Bytes from 640 on are XORed with (2i²+2i+1) times a key byte, mod 256,
                        // where the key cycles through the 512 bytes at 128..639. The key region
                        // lies below 640 and is never changed by the loop, so every byte is
                        // unmasked with the original key values.
                        for (int i = 0 + 128 * 5; i < data.Length; i++)
                        {
                            data[i] = (byte)(data[i] ^ (byte)((2 * i * i + 2 * i + 1)
                                    * data[128 + ((i - (0 + 128 * 5)) % 512)] % 256));
                        }

                        len = new byte[64];
                        // The table is read only after unmasking, because it sits at the start of
                        // the masked region.
                        Array.Copy(data, 0 + 128 * 5, len, 0, len.Length);

                        UnityEngine.Debug.Log($"ElrilorMiniUWBFirmwareUpdateTool isUpdateFile: {isUpdateFile}, appVersion: {appVersion}, bootloaderVersion: {bootloaderVersion}");

                        int[] values = ByteUtil.BytesToInts(len);
                        UnityEngine.Debug.Log("ElrilorMiniUWBFirmwareUpdateTool Values: " + string.Join(", ", values));
                        // The first twelve values form offset/length pairs: bootloader parts 0 and
                        // 1, tag app parts 0 and 1, then anchor app parts 0 and 1.
                        bootloadBin0 = new byte[values[1]];
                        Array.Copy(data, values[0], bootloadBin0, 0, bootloadBin0.Length);
                        bootloadBin1 = new byte[values[3]];
                        Array.Copy(data, values[2], bootloadBin1, 0, bootloadBin1.Length);

                        appTagBin0 = new byte[values[5]];
                        Array.Copy(data, values[4], appTagBin0, 0, appTagBin0.Length);
                        appTagBin1 = new byte[values[7]];
                        Array.Copy(data, values[6], appTagBin1, 0, appTagBin1.Length);

                        appAnchorBin0 = new byte[values[9]];
                        Array.Copy(data, values[8], appAnchorBin0, 0, appAnchorBin0.Length);
                        appAnchorBin1 = new byte[values[11]];
                        Array.Copy(data, values[10], appAnchorBin1, 0, appAnchorBin1.Length);
                    }
                }
            }
            catch (Exception event_args)
            {
                Debug.LogError($"ReadInfo error: {event_args.Message}");
                // Any failure, such as a missing file or a table entry that runs past the data,
                // nulls both versions, which UpdateAllNew treats as "nothing to do".
                appVersion = null;
                bootloaderVersion = null;
            }
        }
        public bool IsNeedUpdate()
        {
            return tagApdateCmd != null || otherStationCmd != null || selfrStationCmd != null;
        }

        /// <summary>
        /// Clears only the first pending target, in the order tag, other station, self station, so
        /// the next SendUpdateCmdAsync or SendFirmIndex call works on the next target.
        /// </summary>
        public void UpdateFinishOne()
        {
            if (null != tagApdateCmd)
            {
                tagApdateCmd = null;
            }
            else if (null != otherStationCmd)
            {
                otherStationCmd = null;
            }
            else if (null != selfrStationCmd)
            {
                selfrStationCmd = null;
            }
        }

        /// <summary>
        /// 开启固件升级
        /// </summary>
        public void SendUpdateCmdAsync()
        {
            // Not asynchronous: it sends the current target's start command at once, with FF FF in
            // place of a packet index.
            if (null != tagApdateCmd)
            {
                FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, new byte[] { 0xff, 0xff }, tagApdateCmd);
            }
            else if (null != otherStationCmd)
            {
                FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, new byte[] { 0xff, 0xff }, otherStationCmd);
            }
            else if (null != selfrStationCmd)
            {
                FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, new byte[] { 0xff, 0xff }, selfrStationCmd);
            }
        }

        /// <summary>
        ///  发送包序号固件升级数据
        /// </summary>
        /// <param name="index"></param>
        public bool SendFirmIndex(int index)
        {
            if (null != tagApdateCmd)
            {
                if (null == allTagBin || index >= allTagBin.Count)
                {
                    return false;
                }
                // The last packet is marked with FE FF instead of its index. For a list of 3
                // packets, indexes 0 and 1 send their own index, index 2 sends FE FF, and index 3
                // returns false.
                if (index == allTagBin.Count - 1)
                {
                    FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, new byte[] { 0xFE, 0xff }, allTagBin[index]);
                }
                else
                {
                    byte[] count = ByteUtil.ShortToBytes((short)index);
                    FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, count, allTagBin[index]);
                }
            }
            else if (null != otherStationCmd)
            {
                if (null == allOtherStationBin || index >= allOtherStationBin.Count)
                {
                    return false;
                }
                if (index == allOtherStationBin.Count - 1)
                {
                    FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, new byte[] { 0xFE, 0xff }, allOtherStationBin[index]);
                }
                else
                {
                    byte[] count = ByteUtil.ShortToBytes((short)index);
                    FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, count, allOtherStationBin[index]);
                }
            }
            else if (null != selfrStationCmd)
            {
                if (null == allSelfStationBin || index >= allSelfStationBin.Count)
                {
                    return false;
                }
                if (index == allSelfStationBin.Count - 1)
                {
                    FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, new byte[] { 0xFE, 0xff }, allSelfStationBin[index]);
                }
                else
                {
                    byte[] count = ByteUtil.ShortToBytes((short)index);
                    FlightCommand.SendDataNewFirm(FlightCommand.SEND_UWB, count, allSelfStationBin[index]);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 升级
        /// </summary>
        public void UpdateAllNew(bool isUpdateStationApp, bool isUpdateTagApp, bool isUpdateStationSelfApp, bool isUpdateStationBoot, bool isUpdateTagBoot, bool isUpdateStationSelfBoot)
        {
            // The file is re-read on every call, so the images and versions always match the file
            // as it is now.
            ReadInfo();
            if (appVersion == null || bootloaderVersion == null)
            {
                return;
            }
            // Targets map to (way, device type) pairs: tag is (0, 1), other station is (0, 2), and
            // self station is (1, 2).
            int tagUpdateType = GetType(isUpdateTagBoot, isUpdateTagApp);
            if (tagUpdateType > 0)
            {
                UpdateOnlyNew(0, 1, tagUpdateType);
            }
            int stationOtherUpdateType = GetType(isUpdateStationBoot, isUpdateStationApp);

            if (stationOtherUpdateType > 0)
            {
                UpdateOnlyNew(0, 2, stationOtherUpdateType);
            }

            int stationSelfUpdateType = GetType(isUpdateStationSelfBoot, isUpdateStationSelfApp);
            if (stationSelfUpdateType > 0)
            {
                UpdateOnlyNew(1, 2, stationSelfUpdateType);
            }
        }

        /// <summary>
        /// Clearing the list first keeps a repeated call from appending a second copy of the
        /// packets; the device range is fixed at 0 to 100.
        /// </summary>
        private void UpdateOnlyNew(int connectType, int deviceType, int updateType)
        {
            if (connectType == 0 && deviceType == 1)
            {
                allTagBin.Clear();
                //固件升级命令
                tagApdateCmd = GetUpdateCmd(updateType, deviceType, connectType, 0, 100);
                SendBin(updateType, deviceType, connectType, 0, 100, allTagBin);
            }
            else if (connectType == 0 && deviceType == 2)
            {
                allOtherStationBin.Clear();
                otherStationCmd = GetUpdateCmd(updateType, deviceType, connectType, 0, 100);
                SendBin(updateType, deviceType, connectType, 0, 100, allOtherStationBin);
            }
            else if (connectType == 1 && deviceType == 2)
            {
                allSelfStationBin.Clear();
                selfrStationCmd = GetUpdateCmd(updateType, deviceType, connectType, 0, 100);
                SendBin(updateType, deviceType, connectType, 0, 100, allSelfStationBin);
            }
        }

        /// <summary>
        /// Layout of the 64 bytes: a 13-byte marker and 7 zero bytes, then device type at 20,
        /// update type at 21, min/max device at 22–25, a zero at 26, bootloader major/minor at
        /// 27–28, way at 29, app major/minor at 30–31, and padding up to the 2-byte checksum at
        /// 62–63.
        /// </summary>
        public byte[] GetUpdateCmd(int update, int devType, int way, short mindev, short maxdev)
        {
            ByteBuffer bufferOfAck02 = new ByteBuffer(64);
            bufferOfAck02.Put(Encoding.UTF8.GetBytes("<OTA>[UPDATA]"));
            bufferOfAck02.Put(new byte[7]);
            bufferOfAck02.Put((byte)devType);
            bufferOfAck02.Put((byte)update);
            bufferOfAck02.Put(ByteUtil.ShortToBytes(mindev));
            bufferOfAck02.Put(ByteUtil.ShortToBytes(maxdev));
            bufferOfAck02.Put((byte)0);
            byte[] bytess = new byte[2];
            // Each version string must contain a dot, or Split(...)[1] throws; "2.10" gives bytes
            // 2 and 10, and any part above 255 is truncated by the byte cast.
            bytess[0] = (byte)int.Parse(bootloaderVersion.Split('.')[0]);
            bytess[1] = (byte)int.Parse(bootloaderVersion.Split('.')[1]);
            bufferOfAck02.Put(bytess);
            bufferOfAck02.Put((byte)way);
            byte[] bytess1 = new byte[2];
            bytess1[0] = (byte)int.Parse(appVersion.Split('.')[0]);
            bytess1[1] = (byte)int.Parse(appVersion.Split('.')[1]);
            bufferOfAck02.Put(bytess1);
            bufferOfAck02.Put(new byte[30]);

            byte[] cmd = bufferOfAck02.Array();//拿到固件升级命令数据
            //降级标志，bootloader 和 app 一起降级处理
            cmd[46] = (byte)(m_Downgrade ? 1 : 0);

            // The checksum is the sum of all bytes, cut to 16 bits by the short cast; for example,
            // a sum of 70000 becomes 4464. It is computed after the downgrade flag is set.
            int sum = 0;
            foreach (byte b in cmd)
            {
                sum += b & 0xff;
            }
            byte[] size = ByteUtil.ShortToBytes((short)(sum));
            cmd[cmd.Length - 2] = size[0];
            cmd[cmd.Length - 1] = size[1];

            return cmd;
        }


        /// <summary>
        /// Returns a bit mask: app is 1, bootloader is 2, and both give 3.
        /// </summary>
        private int GetType(bool isUpdateBoot, bool isUpdateApp)
        {
            if (isUpdateApp && isUpdateBoot)
            {
                return 3;
            }
            if (isUpdateApp)
            {
                return 1;
            }
            if (isUpdateBoot)
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// The bootloader images are shared by all device types and are queued before the app
        /// images, so for update type 3 the list holds all bootloader packets first. App images are
        /// chosen by device type, and any device type other than 1 or 2 gets no app packets.
        /// </summary>
        public void SendBin(int update, int devType, int way, short mindev, short maxdev, List<byte[]> bins)
        {
            byte[] cmdBin0 = null, cmdBin1 = null;
            if (update == 2 || update == 3)
            {
                cmdBin0 = bootloadBin0;
                cmdBin1 = bootloadBin1;
            }
            if (cmdBin0 != null && cmdBin1 != null)
            {
                SendData(2, devType, way, mindev, maxdev, cmdBin0, cmdBin1, bins);
            }
            cmdBin0 = null;
            cmdBin1 = null;

            if (update == 1 || update == 3)
            {
                if (devType == 1)
                {
                    cmdBin0 = appTagBin0;
                    cmdBin1 = appTagBin1;
                }
                else if (devType == 2)
                {
                    cmdBin0 = appAnchorBin0;
                    cmdBin1 = appAnchorBin1;
                }
            }
            if (cmdBin0 != null && cmdBin1 != null)
            {
                SendData(1, devType, way, mindev, maxdev, cmdBin0, cmdBin1, bins);
            }
        }

        public void SendData(int update, int devType, int way, short mindev, short maxdev,
                             byte[] cmdBin0, byte[] cmdBin1, List<byte[]> bins)
        {
            // The 42-byte header: an 11-byte marker and 9 zero bytes, then device type at 20,
            // image kind (1 for app, 2 for bootloader) at 21, min/max device at 22–25, part number
            // at 26, the version of that image at 27–28, way at 29, and 12 zero bytes.
            ByteBuffer buffer = new ByteBuffer(42);
            buffer.Put(Encoding.UTF8.GetBytes("<OTA>[data]"));
            buffer.Put(new byte[9]);
            buffer.Put((byte)devType);
            buffer.Put((byte)update);
            buffer.Put(ByteUtil.ShortToBytes(mindev));
            buffer.Put(ByteUtil.ShortToBytes(maxdev));
            buffer.Put((byte)0);
            byte[] bytess = new byte[2];
            //固件版本
            if (update == 1)
            {
                bytess[0] = (byte)int.Parse(appVersion.Split('.')[0]);
                bytess[1] = (byte)int.Parse(appVersion.Split('.')[1]);
            }
            else
            {
                bytess[0] = (byte)int.Parse(bootloaderVersion.Split('.')[0]);
                bytess[1] = (byte)int.Parse(bootloaderVersion.Split('.')[1]);
            }
            buffer.Put(bytess);
            buffer.Put((byte)way);
            buffer.Put(new byte[12]);
            byte[] header = buffer.Array();
            // One header array is used for both parts: byte 26 is 0 while part 0's packets are
            // built, then 1 for part 1.
            header[26] = 0;
            SendBinBytes(cmdBin0, header, way, bins);
            header[26] = 1;
            SendBinBytes(cmdBin1, header, way, bins);
        }


        /// <summary>
        /// 固件升级数据分包
        /// </summary>
        /// <param name="cmdBin"></param>
        /// <param name="header"></param>
        /// <param name="way"></param>
        public void SendBinBytes(byte[] cmdBin, byte[] header, int way, List<byte[]> bins)
        {
            // Each packet is 57 bytes plus the chunk: header, total image length, a zero, chunk
            // offset, chunk length, two zero bytes, the data, then a 2-byte checksum. A 1200-byte
            // image gives chunks of 512, 512 and 176 at offsets 0, 512 and 1024, and an empty
            // image gives no packets.
            int size = 512;
            int length = cmdBin.Length;
            int start = 0;
            while (start < length)
            {
                int currSize = start + size < length ? size : length - start;
                byte[] bytesTake = new byte[currSize];
                Array.Copy(cmdBin, start, bytesTake, 0, currSize);
                ByteBuffer buffer = new ByteBuffer(header.Length + 4 + 1 + 4 + 2 + 2 + currSize + 2);
                buffer.Put(header);
                buffer.Put(ByteUtil.IntToBytesLH(cmdBin.Length));
                buffer.Put((byte)0);
                buffer.Put(ByteUtil.IntToBytesLH(start));
                buffer.Put(ByteUtil.ShortToBytes((short)(currSize)));
                buffer.Put(new byte[2]);
                buffer.Put(bytesTake);
                byte[] bytes = buffer.Array();
                if (way == 1)
                {
                    // For self-station packets (way 1), bytes from 55 up to the checksum are XORed
                    // with a value built from the index and bytes 0..54 plus 0x55. Those key bytes
                    // are below 55, so the loop never changes them before they are read.
                    for (int i = 0 + 16 + 39; i < bytes.Length - 2; i++)
                    {
                        bytes[i] = (byte)(bytes[i] ^ (byte)((3 * i * i + 2 * i + 1) * (bytes[(i - (0 + 16 + 39)) % 55] + 0x55)));
                    }
                }

                // The checksum is taken after masking, so it covers the bytes as they are sent.
                int sum = 0;
                foreach (byte b in bytes)
                {
                    sum += b & 0xff; // 将byte类型转换为unsigned char  
                }
                byte[] size1 = ByteUtil.ShortToBytes((short)(sum));
                bytes[bytes.Length - 2] = size1[0];
                bytes[bytes.Length - 1] = size1[1];

                bins.Add(bytes);

                start += currSize;
            }
        }

    }
}
