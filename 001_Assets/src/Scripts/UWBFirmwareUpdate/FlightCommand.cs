/*
 * Static builders for firmware packets and outgoing frames. GetWifiPackage and
 * GetOtherOtherWifiPackage build 255-byte chunk packets with the same layout as the WiFi firmware
 * tool, and the second wraps its packet with GetDataByUWB. SendDataNewFirm frames a data block and
 * hands it to the SendBytes delegate, doing nothing when none is set. SendDataByProtocol frames
 * data for a list of ids and returns the frame instead of sending it.
 */
using System;
using System.Collections.Generic;
using csmatio.common;
using UnityEngine;

namespace UWBFirmwareUpdate
{


	public static  class FlightCommand 
	{
		public static  Action<byte[]> SendBytes;



		public static int SEND_UWB { get; set; }


		public static byte[] GetWifiPackage(byte[] wifiData, int number)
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
        public static byte[] GetOtherOtherWifiPackage(byte[] wifiData, int number)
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
            return GetDataByUWB(bytes, 255, 1);
        }

        /// <summary>
        /// 通过UWB发送数据
        /// </summary>
        /// <param name="mavData">mav数据包</param>
        /// <param name="number">编号</param>
        /// <param name="type">0 不wifi传输 1 wifi传输</param>
        /// <returns></returns>
        private static byte[] GetDataByUWB(byte[] mavData, byte number, byte type)
        {
			if (mavData == null) return null;
			byte[] packages = new byte[11 + mavData.Length];

			packages[0] = 0x54;
			packages[1] = 0xF1;
			packages[2] = 0xFF;
			packages[3] = 0xFF;
			packages[4] = 0xFF;
			packages[5] = 0xFF;
			packages[6] = type;
			packages[7] = number;
			// ShortToBytes puts the low byte first whatever the machine's byte order.
			var length = ByteUtil.ShortToBytes((short)mavData.Length);
			packages[8] = length[0];
			packages[9] = length[1];
			Array.Copy(mavData, 0, packages, 10, mavData.Length);
			packages[packages.Length - 1] = GetCalibration(packages);
			return packages;
        }

        /// <summary>
        /// Byte addition wraps, so the result is the sum of all bytes but the last, modulo 256.
        /// </summary>
        public static byte GetCalibration(byte[] bytes)
        {
			byte result = 0;
			int end = bytes.Length - 1;
			for (int i = 0; i < end; i++)
			{
				result += bytes[i];
			}
			return result;
		
		}

		//发送新固件数据
		public static void SendDataNewFirm(int mode,byte[] index, byte[] data) {
			// The capacity covers the seven fixed bytes plus a two-byte index. The layout is two
			// 0x7b bytes, mode, the data length low byte first, index, data and two 0x7d bytes.
			ByteBuffer byteBuffer = new ByteBuffer(data.Length + 9);
			byteBuffer.Put(0x7b);
			byteBuffer.Put(0x7b);
			byteBuffer.Put((byte)mode);
			byte[] length = ByteUtil.ShortToBytes((short)data.Length);
		
			byteBuffer.Put(length);
			byteBuffer.Put(index);
			byteBuffer.Put(data);
			byteBuffer.Put(0x7d);
			byteBuffer.Put(0x7d);
			byte[] bytes = byteBuffer.Array();
			SendBytes?.Invoke(bytes);
		}


        public static byte[] SendDataByProtocol(byte[] sendData,List<byte[]> uuids,
            int targetChannel, int targetType, int distance, int sendPoint)
        {
            // The size counts 8 bytes for each id.
            ByteBuffer byteBuffer = new ByteBuffer(28 + sendData.Length + uuids.Count * 8);

            byteBuffer.Put((byte)0xAF);
            byteBuffer.Put((byte)0xAA);
            // Only the low two bytes of each length are written, low byte first on little-endian
            // hardware.
            byte[] length = System.BitConverter.GetBytes(28 + sendData.Length + uuids.Count * 8);
            byteBuffer.Put(length[0]);
            byteBuffer.Put(length[1]);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)targetChannel);
            byteBuffer.Put((byte)targetType);
            byteBuffer.Put((byte)distance);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0xff);
            byteBuffer.Put((byte)0xff);

            // The count and the int arguments cast to byte keep only their low 8 bits, so 300 ids
            // would be recorded as 44.
            byteBuffer.Put((byte)uuids.Count);
            byte[] length1 = System.BitConverter.GetBytes(26 + uuids.Count * 8);
            byteBuffer.Put(length1[0]);
            byteBuffer.Put(length1[1]);
            byte[] length2 = System.BitConverter.GetBytes(sendData.Length);
            byteBuffer.Put(length2[0]);
            byteBuffer.Put(length2[1]);
            byteBuffer.Put((byte)sendPoint);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0x1a);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0x00);
            byteBuffer.Put((byte)0x00);
            
            // Ids are written whole and in list order, while the length fields assume each one is
            // 8 bytes.
            foreach (byte[] item in uuids)
            {
                byteBuffer.Put(item);
            }

            byteBuffer.Put(sendData);
            byteBuffer.Put((byte)0x00);
            byte[] bytes = byteBuffer.Array();
            // Index 21 falls within the six zero bytes written after 0x1a, so one of them becomes
            // 0x08 once the buffer is built.
            bytes[21] = 0x08;
            byte cal = 0;
            // The sum runs over every byte, the final slot included, before the 8-bit result is
            // stored in that slot.
            foreach (byte item in bytes)
            {

                cal += item;

            }
            bytes[bytes.Length - 1] = cal;
            return bytes;
        }
    }
}
