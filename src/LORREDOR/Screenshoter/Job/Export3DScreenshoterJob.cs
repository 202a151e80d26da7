/*
 * Exports the selected scene nodes, or the whole scene, as a COLLADA file instead of rendering an
 * image. The constructor builds the node list from the ColladaSettings selection and then calls
 * SetupRender. SetupNormalRender moves the chosen nodes under a temporary root centred on their
 * mean position and prepares an ExportCOLLADA instance. Shoot finishes the export and reports
 * through OnScreenshotDone. The temporary root, the original parents and the original positions
 * are shared state that RestoreNodes uses to put every moved node back, whether the export
 * succeeds or fails.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LORREDOR.Screenshoter.Job
{
    public class Export3DScreenshoterJob : ScreenshoterJob
    {
        private ColladaSettings m_colladaSettings;
        private List<Node>      m_nodesToExport;
        private ExportCOLLADA   _exporter;
        private Transform       m_tempRoot;
        /// <summary>
        /// Parallel to m_nodesToExport: entry i holds the parent that node i had before it was
        /// moved under m_tempRoot, and m_originalPositions holds its world position at that moment.
        /// </summary>
        private List<Transform> m_originalParents;
        private List<Vector3>   m_originalPositions;

        public Export3DScreenshoterJob(IJobSettings settings, Action<bool, string> onDoneCallback)
        {
            // A failed Initialize stops construction here, so SetupRender is never reached.
            if (!Initialize(settings, onDoneCallback)) return;

            if (settings != null)
            {
                // The as-cast yields null for any other settings type, which then falls through to
                // exporting every child of the scene root.
                m_colladaSettings = (settings as ColladaSettings);
                if(m_colladaSettings != null && m_colladaSettings.SelectedItems != null && m_colladaSettings.SelectedItems.Count > 0)
                {
                    m_nodesToExport = new List<Node>();
                    for(int i = 0; i < m_colladaSettings.SelectedItems.Count; i++)
                    {
                        // Any selected id that resolves to no node fails the whole job, rather
                        // than exporting part of the selection.
                        Node nodeToExport = SceneManager.GetInstance().GetNode(m_colladaSettings.SelectedItems[i]);
                        if (nodeToExport != null)
                        {
                            m_nodesToExport.Add(nodeToExport);
                        }
                        else
                        {
                            string error = "Node : " + m_colladaSettings.SelectedItems[i].ToString() + " is undefined\n";
                            OnScreenshotDone(false, error);
                            return;
                        }
                    }
                }
                else
                {
                    Logger.LogError("Selected item list is undefined -> selecting all nodes\n");
                    // With no usable selection, all direct children of the scene root are
                    // exported.
                    m_nodesToExport = SceneManager.GetInstance().GetRootNode().Children;
                }
            }
            else
            {
                string error = "ColladaSettings is undefined\n";
                OnScreenshotDone(false, error);
                return;
            }

            SetupRender();
        }

        protected override bool SetupNormalRender()
        {
            // scene transformation
            Transform sceneRoot = null;

            // Only the selected-node path creates m_tempRoot; the whole-scene path leaves it null,
            // so RestoreNodes does nothing there.
            if (m_nodesToExport != null && m_nodesToExport.Count > 0)
            {
                // Get reference position
                Vector3 offset = Vector3.zero;
                for (int i = 0; i < m_nodesToExport.Count; i++)
                {
                    Node node = m_nodesToExport[i];
                    offset += node.Transform.position;
                }
                // Offset is the mean world position: nodes at (0,0,0) and (4,0,2) give (2,0,1), so
                // after the move below they sit at (-2,0,-1) and (2,0,1), centred on the temporary
                // root at the origin.
                offset /= m_nodesToExport.Count;

                // select nodes to export
                sceneRoot = new GameObject("TempRoot").transform;
                m_tempRoot = sceneRoot;
                m_originalParents = new List<Transform>();
                m_originalPositions = new List<Vector3>();
                sceneRoot.position = Vector3.zero;
                sceneRoot.rotation = Quaternion.identity;

                for (int i = 0; i < m_nodesToExport.Count; i++)
                {
                    Node node = m_nodesToExport[i];
                    Vector3 initial = node.Transform.position;
                    // Parent and position are recorded before reparenting so that RestoreNodes can
                    // undo exactly this step.
                    m_originalParents.Add(node.Transform.parent);
                    m_originalPositions.Add(initial);
                    node.Transform.parent = sceneRoot;
                    node.Transform.position = initial - offset;
                }
            }
            else
            {
                Logger.Log("Item list to export is undefined, export whole scene\n");
                    
                Node sceneRootNode = SceneManager.GetInstance().GetRootNode();
                sceneRootNode.AssetTransform.parent = null;
                sceneRoot = sceneRootNode.Transform;
            }
            
            _exporter = new ExportCOLLADA();
            string exportPath = m_imagesPath[m_currentRenderIndex];
            string fileName   = null;
            // Splits the output path at its last backslash: "exports\scene.dae" gives folder
            // "exports" and file "scene.dae"; with no backslash the whole string is the folder and
            // fileName stays null.
            int lastBackSlashIndex = m_imagesPath[m_currentRenderIndex].LastIndexOf('\\');
            if (lastBackSlashIndex >= 0)
            {
                exportPath = m_imagesPath[m_currentRenderIndex].Substring(0, lastBackSlashIndex);
                fileName = m_imagesPath[m_currentRenderIndex].Substring(lastBackSlashIndex + 1);
            }
            Logger.Log("Export 3D  exportPath : " + exportPath + "  fileName : " + fileName + "\n");

            // ExportHierarchy only prepares the export; it is completed by DoExport in Shoot, so
            // the moved nodes must stay in place until then.
            bool exportSuccess = _exporter.ExportHierarchy(sceneRoot, exportPath, fileName, "textures", true);
            if (!exportSuccess)
            {
                Logger.LogError("Export 3D error: could not export hierarchy");
                // On failure the nodes are put back here, so the scene is not left rearranged.
                RestoreNodes();
            }
            return exportSuccess;
        }

        protected override bool SetupHDRender()
        {
            Debug.LogWarning("HD Render for Collada export makes not much sense -> Setting up the standard Collada export\n");
            return SetupNormalRender();
        }

        protected override bool PrepareShoot()
        {
            // No camera setup is needed, because nothing is rendered.
            return true;
        }

        protected override bool PrepareShootHD()
        {
            return true;
        }

        protected override void Shoot()
        {
            bool exportSuccess = false;
            // A null exporter, meaning SetupNormalRender never created one, counts as a failed
            // export.
            if(_exporter != null) {
                exportSuccess = _exporter.DoExport();
            }
            // Nodes are restored before the completion callback, so the scene is back as it was
            // when the result is reported.
            RestoreNodes();

            string error = exportSuccess ? null : "Collada export failed in DoExport()";
            OnScreenshotDone(exportSuccess, error);
        }

        protected override void ShootHD()
        {
            Shoot();
        }

        private void RestoreNodes()
        {
            // Returns when nothing was moved or the nodes were already restored, so a second call
            // is harmless.
            if (m_tempRoot == null)
            {
                return;
            }
            for (int i = 0; i < m_originalParents.Count; i++)
            {
                Transform t = m_nodesToExport[i].Transform;
                t.parent = m_originalParents[i];
                t.position = m_originalPositions[i];
            }
            GameObject.Destroy(m_tempRoot.gameObject);
            m_tempRoot = null;
        }
    }
}
