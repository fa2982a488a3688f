// Stand-in for the MarkerBasedAR sample shipped with OpenCV for Unity (OpenCVMarkerBasedAR: MarkerDetector,
// Marker, MarkerDesign, MarkerSettings, ARUtils). Plain: the detector keeps the camera parameters, designs and
// last frame it is given and finds no marker; the settings hold their AR object; ARUtils applies a pose matrix
// to a transform.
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
            lock (m_Found) m_Found.Clear();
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
