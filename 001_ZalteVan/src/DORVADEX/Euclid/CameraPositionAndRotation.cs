/*
 * Holds a camera's horizontal and vertical rotation and its position, and can be reset in place to
 * a fixed preset view.
 */
using System;
using Microsoft.Xna.Framework;
using ZalteVan.DORVADEX.XML;

namespace ZalteVan.DORVADEX.Euclid
{
    [Serializable]
    public class CameraPositionAndRotation
    {
        public float LeftrightRot = 0;
        public float UpdownRot = 0;
        public Vector3 CameraPosition = new Vector3(0,0,0);

        public CameraPositionAndRotation()
        {
        }

        public CameraPositionAndRotation(float _leftrightRot, float _updownRot, Vector3 _cameraPosition)
        {
            LeftrightRot = _leftrightRot;
            UpdownRot = _updownRot;
            CameraPosition = _cameraPosition;
        }

        /// <summary>
        /// Copies the values into this instance rather than replacing it, so anything holding a
        /// reference to this object sees the change.
        /// </summary>
        public void Set(CameraPositionAndRotation value)
        {
            LeftrightRot = value.LeftrightRot;
            UpdownRot = value.UpdownRot;
            CameraPosition.X = value.CameraPosition.X;
            CameraPosition.Y = value.CameraPosition.Y;
            CameraPosition.Z = value.CameraPosition.Z;
        }

        public void ToCenter()
        {
            // The preset is kept as XML and parsed on each call; if the parse does not yield a
            // CameraPositionAndRotation, the as-cast gives null and Set throws
            // NullReferenceException.
            const string xml = @"
<CameraPositionAndRotation xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <LeftrightRot>3.14159274</LeftrightRot>
  <UpdownRot>-0.632699132</UpdownRot>
  <CameraPosition>
    <X>122</X>
    <Y>50</Y>
    <Z>-207</Z>
  </CameraPosition>
</CameraPositionAndRotation>";
            var obj = XmlStringerizer.ToObject(xml, typeof(CameraPositionAndRotation)) as CameraPositionAndRotation;
            Set(obj);

        }
    }
}
