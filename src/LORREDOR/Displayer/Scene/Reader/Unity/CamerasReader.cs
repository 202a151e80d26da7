/*
 * Restores cameras from the document's cameras section. The entry named Camera_Authoring_View
 * becomes the controller's authoring camera, and every other entry becomes an animation waypoint
 * unless an equal one already exists. Skipped entries are counted and reported in one warning
 * after the loop. An absent list returns true without touching the scene.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    public class CamerasReader : ISceneReaderComponent
    {
        public bool Read(Document.DocumentHandler sceneDocument)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(SourceCameras));
                var xmlData = xmlSerializer.Deserialize(sceneDocument.Reader) as SourceCameras;
                if (xmlData != null && xmlData.List != null)
                {
                    var failCount = 0;
                    // The cast throws when the main camera controller is not an
                    // AnimatedCameraController, and the catch below turns that into a false
                    // result.
                    var controller = (AnimatedCameraController)CameraController.Main;
                    for (var i = 0; i < xmlData.List.Count ; ++i)
                    {
                        var sourceCamera = xmlData.List[i];
                        if (sourceCamera.Name == "Camera_Authoring_View")
                        {
                            // Authoring View is a default camera of Guidelines
                            controller.SourceAuthoringCamera = sourceCamera;
                        }
                        else
                        {
                            // Addition of custom Camera Waypoints
                            System.String name;
                            // A true result means the controller already holds a waypoint with the
                            // same position, rotation, field of view and near clip plane, so this
                            // entry is counted rather than added.
                            if (controller.FindWaypoint(sourceCamera.Translate, Quaternion.Euler(sourceCamera.Rotate), 
                                sourceCamera.HFov, sourceCamera.NearClipPlane, out name))
                            {
                                failCount++;
                            }
                            else
                            {
                                controller.AddAnimWayPoint(sourceCamera.Name, sourceCamera.Translate, 
                                    Quaternion.Euler(sourceCamera.Rotate), 
                                    sourceCamera.HFov, sourceCamera.NearClipPlane, -1);
                            }
                        }
                    }
                    if (failCount > 0)
                    {
                        // For a failCount of 1 this logs "1 camera was not loaded (duplicates)",
                        // and for 3 it logs "3 cameras were not loaded (duplicates)".
                        Logger.LogWarning(failCount + (failCount > 1 ? " cameras were" : " camera was") + " not loaded (duplicates)");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in CamerasReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
