using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GameMain
{
    /// <summary>
    /// 数据解析
    /// </summary>
    public static class StationParse
    {
        /// <summary>
        /// 结构体转换成字节数组-用于数据发送
        /// </summary>
        /// <param name="structObj"></param>
        /// <returns></returns>
        public static byte[] StructToBytes(object structObj)
        {
            //得到结构体的大小 
            int size = Marshal.SizeOf(structObj);
            //创建byte数组 
            byte[] bytes = new byte[size];
            //分配结构体大小的内存空间 
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间 
            Marshal.StructureToPtr(structObj, structPtr, false);
            //从内存空间拷到byte数组 
            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间 
            Marshal.FreeHGlobal(structPtr);
            //返回byte数组 
            return bytes;
        }

        /// <summary>
        /// 字节数组转换成结构体-用于数据接收
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object BytesToStuct(byte[] bytes, Type type)
        {
            //得到结构体的大小 
            int size = Marshal.SizeOf(type);
            //byte数组长度小于结构体的大小 
            if (size > bytes.Length)
            {
                //返回空 
                return null;
            }

            //分配结构体大小的内存空间 
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将byte数组拷到分配好的内存空间 
            Marshal.Copy(bytes, 0, structPtr, size);
            //将内存空间转换为目标结构体 
            object obj = Marshal.PtrToStructure(structPtr, type);
            //释放内存空间 
            Marshal.FreeHGlobal(structPtr);
            //返回结构体 
            return obj;
        }

        /// <summary>
        /// If BaseStream has a timeout set, it relies on this.
        /// 如果只有串口总基流时设置此超时。
        ///   We use it in case they DID NOT set the stream's timeout.
        ///   我们在他们没有设置流超时的情况下使用它。
        /// </summary>
        /// <param name="BaseStream">数据缓冲读取</param>
        /// <param name="buffer">读取的数据存放到Buffer里面</param>
        /// <param name="offset">数学意义上理解为数列开始的数。index。   从流中读取字节并存储于读取到的缓存区</param>
        /// <param name="count">需要读取字节的会队数。         从当前位置从流中读取字节的最大数</param>
        public static void ReadWithTimeout(Stream BaseStream, byte[] buffer, int offset, int count)  //读取，超时
        {
            // The default 500 ms applies only to a stream that can neither seek nor time out.
            int defaultTimeOut = 500;//0.5秒

            //if we can't seek, non-seekable streams always time out, go ahead and wait.
            //如果我们找不到，非可寻求的小溪总是超时，继续等待。
            if (BaseStream.CanSeek)
            {
                // A seekable stream fails at once when fewer than count bytes remain, instead of
                // waiting.
                defaultTimeOut = 0;
                //confirm it won't take forever
                if ((BaseStream.Position + count) > BaseStream.Length)
                {
                    throw new EndOfStreamException("End of data");
                }
            }

            if (BaseStream.CanTimeout)
            {
                // The stream's own ReadTimeout overrides both defaults.
                defaultTimeOut = BaseStream.ReadTimeout;//串口的超时可以通过串口工具等工具读取出来
            }


            // Here -1 means infinite, and it is capped at 60 seconds.
            if (defaultTimeOut == -1)
            {
                //use a gigantic sentinel value for "forever".  It'd take a long time to timeout
                //对“永远”使用一个巨大的哨兵值。超时需要很长时间
                defaultTimeOut = 60000;
            }

            //算出，当前时间加上超时时长之后，就是超时时间，超过超时时间就报错
            DateTime timeoutTime = DateTime.Now.AddMilliseconds(defaultTimeOut);

            int toRead = count;  //还剩余多少没有读取?  需要读取的数量

            // numRead is the write position in buffer, so it starts at offset and not at zero.
            int numRead = offset; // 已经读取了多少字节

            //这是一个死循环，读取buffer里全部数据
            while (true)
            {
                // Read may return fewer bytes than asked for, or zero, so the loop keeps going
                // until toRead reaches zero.
                int justgot = BaseStream.Read(buffer, numRead, toRead);//获取数据缓冲区的字节数据且存储到缓存区

                toRead -= justgot;  //还剩余多少  流类型字符

                numRead += justgot; // 已经读取了多少字节

                if (justgot > 0)
                {
                    //We got something, that means we should update the timeout.
                    //我们得到的东西，这意味着我们应该更新超时。
                    timeoutTime = DateTime.Now.AddMilliseconds(defaultTimeOut);//更新超时时间
                }

                if (toRead == 0)
                {
                    //结束while 循环
                    break;
                }
                // 读取超时超时时报错 超时报错
                if (DateTime.Now > timeoutTime)
                {
                    throw new TimeoutException("Timeout waiting for data");
                }

                //1毫秒 读取1次；线程休眠
                Thread.Sleep(1);//synchronized byte data has to be pushed to us.

            }
        }

        public static byte[] ReadPacket(Stream stream)
        {
            const byte byteSize = 255;

            byte[] buffer = new byte[byteSize];

            int i = 0;
            // This scans up to 256 single-byte reads for the 0xAA marker and overwrites buffer[0]
            // each time. An EndOfStreamException or TimeoutException from here reaches the caller.
            for (; i <= byteSize; i++)
            {
                ReadWithTimeout(stream, buffer, 0, 1);
                if (buffer[0] == 0xAA)
                {
                    break;
                }
            }

            // Only a marker found within the first 255 reads is accepted.
            if (i >= byteSize)
            {
                return null;
            }

            int headerLength = 2;

            int startIndex = headerLength + 1;
              
            try
            {
                // The two header bytes go into buffer[1] and buffer[2]; buffer[2] is the length
                // byte.
                ReadWithTimeout(stream, buffer, 1, headerLength);
            }
            catch (EndOfStreamException e)
            {
                Debug.LogError(e);
                return null;
            }  

            // Example: a length byte of 20 gives bufferLength 18 and readCount 22. Bytes 3 to 24
            // are read, and the packet is trimmed to 20 bytes.
            int bufferLength = buffer[2] + startIndex - 5;

            int readCount = bufferLength - (startIndex - 7);

            // A byte is never negative, so in practice only readCount > 252 rejects a packet.
            // Length bytes 0 to 250 pass.
            if (bufferLength + 2 < 0 || readCount < 0 || readCount > buffer.Length - startIndex)
            {
                Debug.LogError($"Packet length out of range: {buffer[2]}");
                return null;
            }

            try
            {
                // A TimeoutException is not caught here and reaches the caller.
                ReadWithTimeout(stream, buffer, startIndex, readCount);
            }
            catch (EndOfStreamException e)
            {
                Debug.LogError(e);
                return null;
            }

            // The result keeps the 0xAA marker at index 0. Its length always equals the length
            // byte, so a length byte of 0 returns an empty array.
            Array.Resize(ref buffer, bufferLength + 2);

            return buffer;
        }
    }
}
