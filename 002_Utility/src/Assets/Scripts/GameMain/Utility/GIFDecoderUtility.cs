/*
 * Decodes a GIF file frame by frame inside a Unity coroutine, then shows the frames on a RawImage
 * in an endless loop, waiting each frame's own delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MG.GIF;
using Image = MG.GIF.Image;
using System.IO;

namespace GameMain
{
    public static class GIFDecoderUtility
    {
        /// <summary>
        /// Appends to the given lists in step, one entry per decoded frame, and yields once per
        /// frame so decoding is spread over several game frames.
        /// </summary>
        static IEnumerator DecodeGIF(string filePath, List<Texture2D> frames, List<float> frameDelays, List<Color32[]> imageColors)
        {
            // 1. 找到文件路径
            if (!File.Exists(filePath))
            {
                Debug.LogError("当前路径下文件不存在,路径:" + filePath);
                // The lists stay empty, so the player stops at its count check.
                yield break;
            }

            byte[] bytes = File.ReadAllBytes(filePath);

            // 使用结束后关闭资源
            using (var decoder = new Decoder(bytes))//创建Decoder对象并将Byte传入参数
            {
                Image raw = decoder.NextImage();

                while (raw != null)
                {
                    frames.Add(raw.CreateTexture());// 传参创建Texture2D
                    // Divides Delay by 1000 for WaitForSeconds: a Delay of 100 becomes 0.1
                    // seconds.
                    frameDelays.Add(raw.Delay / 1000.0f);// 传参创建动画每帧delay
                    imageColors.Add(raw.RawImage);      // 传参创建动画每帧颜色

                    raw = decoder.NextImage();

                    yield return null;
                }
            }
        }


        public static IEnumerator RawImagePlayGIF(string filePath, RawImage rawImage, List<Texture2D> frames, List<Color32[]> imageColors)
        {
            frames = new List<Texture2D>();

            //延迟列表
            var frameDelays = new List<float>();

            imageColors = new List<Color32[]>();     //图像数据

            // Unity runs the nested enumerator to its end before continuing.
            yield return DecodeGIF(filePath, frames, frameDelays, imageColors);

            if (frames.Count <= 0 || frames.Count != frameDelays.Count)
            {
                yield break;
            }

            //循环播放动画
            int index = 0;
            while (true)
            {
                rawImage.texture = frames[index];

                yield return new WaitForSeconds(frameDelays[index]);

                index++;
                // Wraps back to the first frame: with 3 frames, index 2 becomes 3, then 0.
                index = (index >= frames.Count) ? 0 : index;

            }
        }
    }
}
