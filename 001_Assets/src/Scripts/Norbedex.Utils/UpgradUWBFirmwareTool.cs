/*
 * Builds a 31-byte firmware-info frame: fixed leading bytes, the total length and the low 16 bits
 * of the package count each in reversed BitConverter order, four dot-separated version numbers,
 * the md5 bytes from offset 13, an 8-bit sum of bytes 2 to 28, and a fixed final byte.
 */
using System;
using UnityEngine;
namespace Norbedex.Utils {


	public class UpgradUWBFirmwareTool {

		//升级固件
		public static byte[] GetFirmwareInfo(int length, int dataCount, string version, byte[] md5) {



			byte[] bytes = new byte[31];
			bytes[0] = 0x68;
			bytes[1] = 0x1F;
			bytes[2] = 0x05;
			byte[] lengthbytes = BitConverter.GetBytes(length);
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
			Array.Copy(md5, 0, bytes, 13, md5.Length);
			int sum = 0;
			for (int i = 2; i < 29; i++) {
				sum += bytes[i];
			}
			bytes[29] = (byte)sum;
			bytes[30] = 22;

			return bytes;
		}
	}
}
