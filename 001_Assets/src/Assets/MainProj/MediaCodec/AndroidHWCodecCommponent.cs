/*
 * Converts planar 4:2:0 YUV frames to RGBA pixels on the GPU using a material. The frame's Y, U
 * and V planes are uploaded into three single-channel textures bound to the material. The material
 * is then blitted into a render texture, and the result is read back into a readable Texture2D.
 * resetWidthHeight must run before TransYUVToRGB, because TransYUVToRGB does not check is_inited
 * and depends on the plane arrays and textures it creates. MainTexture2D and GetRGBDatas expose
 * the last converted frame.
 */
using System;
using UnityEngine;

namespace com.zalbevia.f09.videocode
{
    public class AndroidHWCodecCommponent : MonoBehaviour
    {
        private Material mYuvMat;
        public Material MYuvMat { set { mYuvMat = value; } get { return mYuvMat; } }
        private byte[] yuv_buffers;
        private Texture2D yTexture;
        private Texture2D uTexture;
        private Texture2D vTexture;
        private Texture2D mainTexture;
        private byte[] yPtr;
        private byte[] uPtr;
        private byte[] vPtr;
        private int current_width, current_height;
        private long yLength, uvLength;
        private bool is_inited = false;
        private RenderTexture render_texture;
        private Texture2D render_main_texture2d;
        public Texture2D MainTexture2D
        {
            get
            {
                return render_main_texture2d;
            }
        }

        private Rect render_rect;

        void Awake()
        {
            MYuvMat = Resources.Load<Material>("VideoCodecMaterials/AndroidHWCodecMat");
            is_inited = false;
        }

        private void changeInit(int width, int height)
        {
            if (current_width != width || current_height != height)
            {
                releaseTextures();
                current_width = width;
                current_height = height;
                yLength = current_height * current_width;
                // Each chroma plane is a quarter of the luma size. For 1280x720, yLength is 921600
                // and uvLength is 230400.
                uvLength = (current_width * current_height) / 4;
                yPtr = new byte[yLength];
                uPtr = new byte[uvLength];
                vPtr = new byte[uvLength];
                // The U and V textures below are half width and half height, so their byte size
                // matches uvLength and LoadRawTextureData accepts the plane arrays.
                yTexture = new Texture2D(current_width, current_height, TextureFormat.Alpha8, false);
                uTexture = new Texture2D(current_width / 2, current_height / 2, TextureFormat.Alpha8, false);
                vTexture = new Texture2D(current_width / 2, current_height / 2, TextureFormat.Alpha8, false);
                mainTexture = new Texture2D(current_width, current_height, TextureFormat.RGBA32, false);
                // This is sized for a full 4:2:0 frame, luma plus both chroma planes. For 1280x720
                // that is 1382400 bytes.
                yuv_buffers = new byte[current_width * current_height + current_width * current_height / 2];
                render_main_texture2d = new Texture2D(current_width,current_height,TextureFormat.RGBA32, false);
                render_texture = new RenderTexture(current_width, current_height, 0);
                render_rect = new Rect(0, 0, render_texture.width, render_texture.height);
                MYuvMat.SetTexture("_YTexture", yTexture);
                MYuvMat.SetTexture("_UTexture", uTexture);
                MYuvMat.SetTexture("_VTexture", vTexture);
                MYuvMat.SetTexture("_MainTex", mainTexture);
                is_inited = true;
            }
        }

        private void releaseTextures()
        {
            // Nothing has been created before the first size change, so the first call returns
            // here.
            if (yTexture == null) return;
            Destroy(yTexture);
            Destroy(uTexture);
            Destroy(vTexture);
            Destroy(mainTexture);
            Destroy(render_main_texture2d);
            // The active target is cleared before releasing, because TransYUVToRGB leaves
            // render_texture set as RenderTexture.active.
            if (RenderTexture.active == render_texture) RenderTexture.active = null;
            render_texture.Release();
            Destroy(render_texture);
        }

        void OnDestroy()
        {
            releaseTextures();
        }

        private void splitArray(byte[] buffer)
        {
            Array.Copy(buffer, 0, yPtr, 0, yLength);

            // This walks the chroma bytes after the Y plane as an interleaved sequence. Even
            // offsets go to uPtr and odd offsets go to vPtr. For example, offsets 2 and 3 write
            // uPtr[0] and vPtr[1].
            for (long i = 0; i < 2 * uvLength; ++i)
            {
                if (i == 0)
                {
                    uPtr[0] = (buffer[yLength + i]);
                }
                else if (i == 1)
                {
                    vPtr[0] = (buffer[yLength + i]);
                }
                else if (i % 2 == 0)
                {
                    uPtr[(i - 1) / 2] = (buffer[yLength + i]);
                }
                else
                {
                    vPtr[i / 2] = (buffer[yLength + i]);
                }
            }
        }

        public void resetWidthHeight(int width, int height)
        {
            changeInit(width, height);
        }

        public void TransYUVToRGB(byte[] buffer)
        {
            // The input is read as three consecutive planes: all Y bytes, then all U bytes, then
            // all V bytes. The buffer must hold yLength + 2*uvLength bytes.
            Buffer.BlockCopy(buffer, 0, yPtr, 0, yPtr.Length);
            Buffer.BlockCopy(buffer, yPtr.Length, uPtr, 0, uPtr.Length);
            Buffer.BlockCopy(buffer, yPtr.Length + uPtr.Length, vPtr, 0, vPtr.Length);
            yTexture.LoadRawTextureData(yPtr);
            yTexture.Apply();
            uTexture.LoadRawTextureData(uPtr);
            uTexture.Apply();
            vTexture.LoadRawTextureData(vPtr);
            vTexture.Apply();
            // The material renders the frame into render_texture, using its main texture as the
            // blit source.
            Graphics.Blit(MYuvMat.mainTexture, render_texture, MYuvMat);
            // ReadPixels copies from whatever render target is active, so render_texture must be
            // made active first.
            RenderTexture.active = render_texture;
            render_main_texture2d.ReadPixels(render_rect, 0, 0);
            render_main_texture2d.Apply();
        }

        public byte[] GetRGBDatas()
        {
            // After a conversion, this returns the raw RGBA32 bytes of the read-back texture.
            return render_main_texture2d == null ? yuv_buffers : render_main_texture2d.GetRawTextureData();
        }

        public bool HasInited { get { return is_inited; } }
    }

}
