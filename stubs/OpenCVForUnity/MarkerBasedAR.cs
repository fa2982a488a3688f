// Stand-in for the MarkerBasedAR sample shipped with OpenCV for Unity (OpenCVMarkerBasedAR: MarkerDetector,
// Marker, MarkerDesign, MarkerSettings, ARUtils). The detector finds, in the 8-bit frame it is given, upright square
// markers: a dark square region whose (gridSize + 2) x (gridSize + 2) cells have a dark border and inner cells
// (light = true) matching a design in one of its four turns; the marker's pose is its centre and size seen through
// the camera matrix (marker side 1). The settings hold their AR object; ARUtils applies a pose matrix to a transform.
using System;
using System.Collections.Generic;
using OpenCVForUnity.CoreModule;
using UnityEngine;

namespace OpenCVMarkerBasedAR
{
    [Serializable]
    public class MarkerDesign
    {
        public int gridSize = 5;
        public bool[] data = new bool[25];
    }

    public class Marker
    {
        public int id;
        public Matrix4x4 transformation = Matrix4x4.identity;
    }

    public class MarkerSettings : MonoBehaviour
    {
        public MarkerDesign markerDesign = new MarkerDesign();
        public GameObject ARGameObject;

        // The design's cells read row by row as the bits of an integer, first cell highest.
        public int getMarkerId()
        {
            int id = 0;
            bool[] cells = markerDesign?.data ?? Array.Empty<bool>();
            foreach (bool cell in cells) id = (id << 1) | (cell ? 1 : 0);
            return id;
        }

        public GameObject getARGameObject() => ARGameObject;

        public void setAllARGameObjectsDisable()
        {
            if (ARGameObject != null) ARGameObject.SetActive(false);
        }
    }

    public class MarkerDetector
    {
        private readonly Mat m_CamMatrix;
        private readonly Mat m_DistCoeffs;
        private readonly MarkerDesign[] m_Designs;
        private readonly List<Marker> m_Found = new List<Marker>();
        private Mat m_LastFrame;
        private float m_Scale = 1f;

        public MarkerDetector(Mat camMatrix, Mat distCoeff, MarkerDesign[] markerDesigns)
        {
            m_CamMatrix = camMatrix;
            m_DistCoeffs = distCoeff;
            m_Designs = markerDesigns ?? Array.Empty<MarkerDesign>();
        }

        public void processFrame(Mat mat, float scale)
        {
            m_LastFrame = mat ?? throw new ArgumentNullException(nameof(mat));
            m_Scale = scale;
            List<Marker> found = Detect(mat);
            lock (m_Found)
            {
                m_Found.Clear();
                m_Found.AddRange(found);
            }
        }

        private const int Dark = 100, MinSide = 14;

        private List<Marker> Detect(Mat mat)
        {
            int w = mat.cols(), h = mat.rows(), ch = mat.Channels;
            var dark = new bool[w * h];
            for (int i = 0; i < w * h; i++)
            {
                int o = i * ch;
                double grey = ch >= 3 ? 0.299 * mat.Data[o] + 0.587 * mat.Data[o + 1] + 0.114 * mat.Data[o + 2] : mat.Data[o];
                dark[i] = grey < Dark;
            }
            var found = new List<Marker>();
            var seen = new bool[w * h];
            var stack = new Stack<int>();
            for (int start = 0; start < w * h; start++)
            {
                if (!dark[start] || seen[start]) continue;
                int minX = w, minY = h, maxX = -1, maxY = -1;
                seen[start] = true;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int p = stack.Pop(), x = p % w, y = p / w;
                    minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                    foreach (int n in new[] { x > 0 ? p - 1 : -1, x < w - 1 ? p + 1 : -1, y > 0 ? p - w : -1, y < h - 1 ? p + w : -1 })
                        if (n >= 0 && dark[n] && !seen[n]) { seen[n] = true; stack.Push(n); }
                }
                int side = maxX - minX + 1, other = maxY - minY + 1;
                if (side < MinSide || Math.Abs(side - other) * 5 > side) continue;
                Marker marker = Read(dark, w, minX, minY, side, other);
                if (marker != null) found.Add(marker);
            }
            return found;
        }

        // The cells of the square at (x, y), read at their centres; a design in one of its turns gives the marker.
        private Marker Read(bool[] dark, int w, int x, int y, int sizeX, int sizeY)
        {
            for (int d = 0; d < m_Designs.Length; d++)
            {
                MarkerDesign design = m_Designs[d];
                int n = design.gridSize, cells = n + 2;
                if (design.data == null || design.data.Length != n * n || sizeX < cells * 2) continue;
                var light = new bool[cells, cells];
                bool border = true;
                for (int r = 0; r < cells; r++)
                    for (int c = 0; c < cells; c++)
                    {
                        int px = x + (2 * c + 1) * sizeX / (2 * cells), py = y + (2 * r + 1) * sizeY / (2 * cells);
                        light[r, c] = !dark[py * w + px];
                        if ((r == 0 || c == 0 || r == cells - 1 || c == cells - 1) && light[r, c]) border = false;
                    }
                if (!border) continue;
                for (int turn = 0; turn < 4; turn++)
                {
                    bool match = true;
                    for (int r = 0; r < n && match; r++)
                        for (int c = 0; c < n && match; c++)
                        {
                            // the design's cell (r, c) seen turned by turn * 90 degrees
                            int rr = r, cc = c;
                            for (int t = 0; t < turn; t++) { int tmp = rr; rr = cc; cc = n - 1 - tmp; }
                            match = light[rr + 1, cc + 1] == design.data[r * n + c];
                        }
                    if (!match) continue;
                    int id = 0;
                    foreach (bool cell in design.data) id = (id << 1) | (cell ? 1 : 0);
                    return new Marker { id = id, transformation = Pose(x + sizeX / 2f, y + sizeY / 2f, sizeX, turn) };
                }
            }
            return null;
        }

        // Camera-space pose of a marker of side 1 centred at pixel (u, v) and sizePx wide, turned about the view axis.
        private Matrix4x4 Pose(float u, float v, float sizePx, int turn)
        {
            double fx = m_CamMatrix.GetValue(0), cx = m_CamMatrix.GetValue(2), fy = m_CamMatrix.GetValue(4), cy = m_CamMatrix.GetValue(5);
            float z = (float)(fx / sizePx);
            var position = new Vector3((float)((u - cx) * z / fx), (float)((v - cy) * z / fy), z);
            return Matrix4x4.TRS(position, Quaternion.Euler(0, 0, 90 * turn), Vector3.one);
        }

        public List<Marker> getFindMarkers()
        {
            lock (m_Found) return new List<Marker>(m_Found);
        }
    }

    public static class ARUtils
    {
        public static void SetTransformFromMatrix(Transform transform, ref Matrix4x4 matrix)
        {
            Vector3 forward = matrix.GetColumn(2);
            Vector3 up = matrix.GetColumn(1);
            transform.localPosition = matrix.GetColumn(3);
            if (forward != Vector3.zero && up != Vector3.zero) transform.localRotation = Quaternion.LookRotation(forward, up);
            transform.localScale = new Vector3(((Vector3)matrix.GetColumn(0)).magnitude, up.magnitude, forward.magnitude);
        }
    }
}
