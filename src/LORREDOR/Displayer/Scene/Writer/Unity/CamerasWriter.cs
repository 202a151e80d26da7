/*
 * Serializes the main guideline camera's authoring view and its centering-animation waypoints as
 * one cameras list in the scene XML. The authoring view comes first under a fixed name, and each
 * waypoint follows it. Serialization errors are logged, but the method still returns true.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class CamerasWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            // Requires CameraController.Main to be a GuidelineCameraController, since its fov,
            // clip plane and transform are read with no null check and outside the try.
            var cameraController = CameraController.Main as GuidelineCameraController;
            SourceCameras xmlCameras = new SourceCameras();

            xmlCameras.List.Add(new SourceCamera("Camera_Authoring_View", "Camera_Authoring_View",
                cameraController.HorizontalFov,
                cameraController.Camera.nearClipPlane,
                cameraController.transform.position,
                cameraController.transform.rotation.eulerAngles));

            // Guideline Camera Centering Anim
            List<CameraWayPoint> animPointAbstracts = ((GuidelineCameraController)CameraController.Main).GetAnimWaypoints();
            if (animPointAbstracts != null && animPointAbstracts.Count > 0)
            {
                for (int i = 0; i < animPointAbstracts.Count; i++)
                {
                    CameraWayPoint point = animPointAbstracts[i];
                    // A waypoint's id is its position in the list, while its own name is kept
                    // separately; for example, the third waypoint gets id "2".
                    xmlCameras.List.Add(new SourceCamera(i.ToString(), point.name, point.fov, point.nearClipPlane, point.position, point.rotation.eulerAngles));
                }
            }

            try
            {
                var serializer = new XmlSerializer(typeof(SourceCameras));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, xmlCameras, ns);
            }
            catch (System.Exception e)
            {
                Logger.LogError("Error in CamerasWriter :\n" + e);
            }
           
            return true;
        }
    }
}
