/*
 * Lets the user draw, select, drag and delete closed outlines with walls and wall openings on an
 * item, and keeps them in step with the item's ControlOutlineManipulator data. Each outline is a
 * ControlOutline holding ControlPoints, ControlEdges, ControlWalls and ControlOpenings. Every
 * frame, Update runs UpdatePicking to find what is under the cursor, then the handler for the
 * current EditionMode, then UpdateRendering for hover and selection feedback. Edits go through the
 * CommandManager as undoable commands; the manipulators call back into the listener methods near
 * the end, and those methods create or remove the matching ControlPoints and outlines. Init must
 * run after the constructor and after m_model is set: it builds outlines from the saved
 * manipulators right away, after the scene finishes loading, or two frames after a clone.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LORREDOR.Displayer.Layers;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Commands.ModeledPoinOfSale;
using LORREDOR.Displayer.Commands.ModeledPointOfSale;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Utils;
using LORREDOR.Modifier;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Manipulation.Listener;
using LORREDOR.Command;
using LORREDOR.Input;
using LORREDOR.UI.Interface;
using LORREDOR.Collision;

namespace LORREDOR.Displayer.Modifier
{
	/// <summary>
	/// Visual state follows the manipulator data instead of being edited directly. AddOutline and
	/// DrawOutline read the last entry of m_controlOutlines right after issuing
	/// AddManipulatorCommand, so they depend on that command calling back into OnAddManipulator
	/// synchronously, which appends the new outline.
	/// </summary>
	[Serializable]
	public class ModeledPointOfSaleModifier : ItemModifier, IManipulatorControllerListener, IManipulatorListener
	{
		/// <summary>
		/// Returns the live list field rather than a copy, so a caller that adds or removes entries
		/// changes the outlines this modifier iterates every frame.
		/// </summary>
		[XmlIgnoreAttribute] public List<ControlOutline> ControlOutlines { get { return m_controlOutlines; } }

		/// <summary>
		/// Both flags are static, so one toggle affects every instance. IsSnapEnabled gates
		/// TrySnapDrawingPoint, TrySnapOpening, TrySnapOutlinePoint and TrySnapToPoint, and each of
		/// them returns without moving anything while it is false.
		/// </summary>
		[XmlIgnoreAttribute] public static bool IsSnapEnabled { get { return m_isSnapEnabled; } set { m_isSnapEnabled = value; }}
	    [XmlIgnoreAttribute] public static bool AreMeasureAngleHelpersEnabled { get { return m_areMeasureAngleHelpersEnabled; } set { m_areMeasureAngleHelpersEnabled = value; }}
	    private static bool m_isSnapEnabled = true;
	    private static bool m_areMeasureAngleHelpersEnabled = true;
	    /// <summary>
	    /// Stays null until the first instance is built, then holds the user's unit, or "mm" when
	    /// no GuidelineManager exists; TrySnapDrawingPoint uses metric steps only for exactly "mm"
	    /// and imperial steps for any other value.
	    /// </summary>
	    private static string m_measureUnit = null;

		private List<ControlOutline> m_controlOutlines;
		/// <summary>
		/// The one outline whose points, edges and openings can be picked and edited; null means
		/// only whole outlines can be picked. EditOutline is the only method that assigns it, so
		/// fading and line styles stay consistent.
		/// </summary>
		private ControlOutline m_editedOutline;
		/// <summary>
		/// The outline under the cursor from the latest UpdatePicking. It is cleared at the start
		/// of every pick, after its line color has been put back to normal or selected.
		/// </summary>
		private ControlOutline m_pickedControlOutline;
		/// <summary>
		/// World position under the cursor, written by UpdatePicking. Its meaning depends on the
		/// mode: a hit on the drawing plane, on the nearest visible wall, on the moved opening's
		/// wall plane, or on an outline plane.
		/// </summary>
		private Vector3 m_pickPosition;
		/// <summary>
		/// Says which point, edge or opening of the edited outline the cursor ray hits. It is reset
		/// whenever no outline is edited or the active input mode is not the modify-item mode, so
		/// its type then reads as no hit.
		/// </summary>
		private ControlOutline.HitInfo m_controlOutlineHitInfo;
		private ControlWall m_pickedControlWall;
		private ControlShape m_selectedShape;
		/// <summary>
		/// The shape under the cursor at left mouse-down. BeginDrag selects this shape, so a drag
		/// acts on what was pressed, not on what lies under the cursor once the 5-pixel drag
		/// threshold is crossed.
		/// </summary>
		private ControlShape m_onClickPickedControlShape;
		/// <summary>
		/// Together with m_hasDoubleClick this detects a double click in UpdateOutlineEdition from
		/// the Time.time of successive left button releases.
		/// </summary>
		private float m_lastClickTime;
		private bool m_hasDoubleClick;
		private bool m_isDragEnabled;
		/// <summary>
		/// Pick position when the drag began; UpdateDrag passes the total offset from it, not a
		/// per-frame delta, to DragMove.
		/// </summary>
		private Vector3 m_onDragBeginPickPosition;
		/// <summary>
		/// Index of the dragged point or edge inside the edited outline at drag start, or -1.
		/// EndDrag compares it with the edge's start index to choose which controllers to
		/// translate.
		/// </summary>
		private int m_onDragBeginShapeIndex;
		
		private InputController m_inputController;
        private InputEventListener m_inputEventListener;
        /// <summary>
        /// Name of the input mode in which hover colors and outline hit tests are active;
        /// UpdatePicking compares the active mode name with it.
        /// </summary>
        private string m_modifyItemInputMode = "modifyItem";
        /// <summary>
        /// Screen position of the last left press, used to decide when a press becomes a drag.
        /// </summary>
        private Vector3 m_onMouseButtonDownCursorPosition = Vector3.zero;
        
        /// <summary>
        /// Points that TrySnapToPoint aligned the effector with on the world X and Z axes; the two
        /// can be different points or the same one. Both are reset at the start of every
        /// TrySnapToPoint call.
        /// </summary>
        private ControlPoint m_snapPointOnX;
        private ControlPoint m_snapPointOnZ;
        
		/// <summary>
		/// m_selectedPoint and the two selected line renderers are shared feedback objects drawn
		/// over the selected shape; they are moved and shown rather than recreated for each
		/// selection.
		/// </summary>
		private ControlPoint m_selectedPoint;
		private HUDLineRenderer m_selectedEdgeLineRenderer;
		private HUDLineRenderer m_selectedOpeningLineRenderer;
		/// <summary>
		/// Hover feedback objects, shown by UpdateRendering only while an outline is edited and
		/// nothing is being dragged.
		/// </summary>
		private ControlPoint m_hoveredPoint;
		private HUDLineRenderer m_hoveredEdgeLineRenderer;
		private HUDLineRenderer m_hoveredOpeningLineRenderer;
		/// <summary>
		/// Spheres drawn on the points found by TrySnapToPoint; EndDrag and EndOutlineDrawing hide
		/// them.
		/// </summary>
		private ControlPoint m_feedbackSnapPointOnX;
		private ControlPoint m_feedbackSnapPointOnZ;
        
		private static Color m_snapRulersColor = new Color(1f, 1f, 0.0f);
		private static Color m_pointColor = new Color(0.0f, 0.0f, 1.0f);
		/// <summary>
		/// The colors built from four values divided by 255.0f are given as 0-255 channels and
		/// scaled to Unity's 0-1 range.
		/// </summary>
		private static Color m_hoveredPointColor = new Color(143.0f, 199.0f, 232.0f, 255.0f) / 255.0f;
		private static Color m_selectedPointColor = new Color(0.2f, 1.0f, 0.0f);
		private static Color m_lineColor = new Color(0.0f, 118.0f, 198.0f, 255.0f) / 255.0f;
		private static Color m_hoveredLineColor = new Color(143.0f, 199.0f, 232.0f, 255.0f) / 255.0f;
		private static Color m_selectedLineColor = new Color(0.2f, 1.0f, 0.0f);
		private static Color m_hoveredControlOutlineColor = new Color(143.0f, 199.0f, 232.0f, 255.0f) / 255.0f;
		private static Color m_snapColor = new Color(1f, 1f, 0.0f);

		/// <summary>
		/// Default wall, floor and ceiling colors; CreateEmptyOutline puts them in the new
		/// materials and CreateDefaultOutlineManipulator stores them in the manipulator as packed
		/// integers.
		/// </summary>
		private static Color m_wallFrontColor = new Color(0.9f, 0.9f, 0.9f, 1.0f);
		private static Color m_wallBackColor = new Color(0.9f, 0.9f , 0.9f, 0.5f);
		private static Color m_floorColor = new Color(0.95f, 0.95f, 0.95f, 1.0f);
		private static Color m_ceilingColor = new Color(0.95f, 0.95f, 0.95f, 1.0f);
		
        /// <summary>
        /// Snap distance in screen pixels. The snap methods turn it into a world distance at the
        /// tested point, so snapping feels the same at any zoom level.
        /// </summary>
        private float m_snapPixelThreshold = 10.0f;
        
		/// <summary>
		/// Control point and line sizes are in pixels; GetWorldSizeFromPixelSizeAtPoint and
		/// UpdateRadius turn them into world radii so points keep a steady screen size.
		/// </summary>
		private float m_pointPixelRadius = 6.0f;
		private float m_hoveredPointPixelRadius = 8.0f;
		private float m_selectedPointPixelRadius = 8.0f;
		private float m_linePixelWidth = 2.0f;
		private float m_hoveredLinePixelWidth = 3.0f;
		private float m_selectedLinePixelWidth = 3.0f;
		
		private float m_rimLightingIntensity;
		private float m_rimLightCoefficient = 1.0f;
		
		/// <summary>
		/// Managers and the camera are static caches filled by the first instance built; later
		/// instances keep these same objects.
		/// </summary>
		private static AssetManager m_assetManager = null;
		private static GraphicsManager m_graphicsManager = null;
		private static CommandManager m_commandManager = null;
		private static Camera m_camera = null;
		private static Transform m_cameraTransform = null;
		private static GuidelineCameraController m_cameraController = null;
		
		/// <summary>
		/// Update dispatches on this value: Default and MoveWallOpening share UpdateOutlineEdition,
		/// and each other mode has its own handler.
		/// </summary>
		private enum EditionMode
		{
			Default,
			DrawOutline,
			AddWallOpening,
			MoveWallOpening,
			EditWallOpening,
		}
		
		#region Edition mode setter encapsuler

		/// <summary>
		/// The setter logs every change and reads m_model.Item. The constructor therefore writes
		/// m_editionMode directly instead of going through this property.
		/// </summary>
		private EditionMode CurrentEditionMode { get { return m_editionMode; }
			set { Logger.Log("Modeled POS : " + m_model.Item.m_id.ToString() + " set edition mode : " + value.ToString() + "  previous : " + m_editionMode.ToString() + "\n", m_model.Item); m_editionMode = value; } }

		#endregion
		
		private EditionMode m_editionMode = EditionMode.Default; 
		/// <summary>
		/// True when the last TrySnapToPoint call aligned the effector on at least one axis.
		/// </summary>
		private bool HasSnappedPoint { get { return m_snapPointOnX != null || m_snapPointOnZ != null; } }
		
		/// <summary>
		/// Sets up empty state, cached managers and the hidden feedback objects. The outlines
		/// themselves are only built later by Init and the manipulator callbacks.
		/// </summary>
		public ModeledPointOfSaleModifier()
		{
			m_controlOutlines = new List<ControlOutline>();
			m_editedOutline = null;
			m_pickedControlOutline = null;
			
			m_controlOutlineHitInfo = new ControlOutline.HitInfo();
			
			m_lastClickTime = 0.0f;
			m_hasDoubleClick = false;

			m_parentCompositeItem = null;
			
			// Without a GuidelineManager no input controller is set; Update then skips all picking
			// and mode handling and only renders.
			if( GuidelineManager.GetInstance() != null )
			{
				m_inputController = InputController.Main;
				m_inputEventListener = new InputEventListener(m_inputController, m_modifyItemInputMode);
			}
			
			if( m_assetManager == null )
			{
				m_assetManager = AssetManager.GetInstance();
			}
			if( m_graphicsManager == null )
			{
				m_graphicsManager = GraphicsManager.GetInstance();
			}
			if( m_commandManager == null )
			{
				m_commandManager = CommandManager.GetInstance();
			}
			// The camera, its transform and controller are read only while the static camera is
			// still null, so every instance uses the camera found by the first one.
			if( m_camera == null )
			{
				m_camera = CameraController.Main.Camera;
				m_cameraTransform = m_camera.transform;
				m_cameraController = CameraController.Main as GuidelineCameraController;
			}
			
			// The measure unit is resolved once for all instances and falls back to "mm" when no
			// GuidelineManager exists.
			if( m_measureUnit == null )
			{
			    if( GuidelineManager.GetInstance() != null )
			    {
					m_measureUnit = GuidelineManager.GetInstance().GetUserMeasureUnit();
				}
				else
				{
				    m_measureUnit = "mm";
				}
			}
			
			m_editionMode = EditionMode.Default;

			m_propertyController = new ModeledPosPropertyController(this);
			
			// The feedback objects start hidden and unparented. Raising their render queue orders
			// their drawing: selected point and edge at +1, hovered point, hovered edge and
			// selected opening at +2, and hovered opening and snap spheres at +3, so hover and
			// snap feedback draw over the selection.
			m_hoveredPoint = CreateControlPoint(Vector3.zero, null, "hoveredPoint");
			m_hoveredPoint.IsVisible = false;
			m_hoveredPoint.Color = m_hoveredPointColor;
			m_hoveredPoint.SphereRenderer.Material.renderQueue += 2;
			
			m_hoveredEdgeLineRenderer = HUDLineRenderer.Create("hoveredLine", null, Vector3.zero, m_hoveredLineColor, m_hoveredLinePixelWidth );
			m_hoveredEdgeLineRenderer.IsEnabled = false;
			m_hoveredEdgeLineRenderer.Overlay = true;
			m_hoveredEdgeLineRenderer.Material.renderQueue += 2;
			
			m_hoveredOpeningLineRenderer = HUDLineRenderer.Create("hoveredOpening", null, Vector3.zero, m_hoveredLineColor, m_hoveredLinePixelWidth );
			m_hoveredOpeningLineRenderer.IsEnabled = false;
			m_hoveredOpeningLineRenderer.Overlay = true;
			m_hoveredOpeningLineRenderer.Material.renderQueue += 3;
			
			m_selectedPoint = CreateControlPoint(Vector3.zero, null, "selectedPoint");
			m_selectedPoint.IsVisible = false;
			m_selectedPoint.Color = m_selectedPointColor;
			m_selectedPoint.SphereRenderer.Material.renderQueue += 1;
			
			m_selectedEdgeLineRenderer = HUDLineRenderer.Create("selectedLine", null, Vector3.zero, m_selectedLineColor, m_selectedLinePixelWidth );
			m_selectedEdgeLineRenderer.IsEnabled = false;
			m_selectedEdgeLineRenderer.Overlay = true;
			m_selectedEdgeLineRenderer.Material.renderQueue += 1;
			
			m_selectedOpeningLineRenderer = HUDLineRenderer.Create("selectedOpening", null, Vector3.zero, m_selectedLineColor, m_selectedLinePixelWidth );
			m_selectedOpeningLineRenderer.IsEnabled = false;
			m_selectedOpeningLineRenderer.Overlay = true;
			m_selectedOpeningLineRenderer.Material.renderQueue += 2;
			
			m_feedbackSnapPointOnX = CreateControlPoint(Vector3.zero, null, "feedbackSnapPointOnX");
			m_feedbackSnapPointOnX.IsVisible = false;
			m_feedbackSnapPointOnX.Color = m_snapColor;
			m_feedbackSnapPointOnX.SphereRenderer.Material.renderQueue += 3;
			
			m_feedbackSnapPointOnZ = CreateControlPoint(Vector3.zero, null, "feedbackSnapPointOnZ");
			m_feedbackSnapPointOnZ.IsVisible = false;
			m_feedbackSnapPointOnZ.Color = m_snapColor;
			m_feedbackSnapPointOnZ.SphereRenderer.Material.renderQueue += 3;
		}
		
        /// <summary>
        /// Picks one of three paths to build outlines from the saved manipulators. While a scene is
        /// loading, the work waits for OnSceneLoaded. After OnClone it runs in a coroutine two
        /// frames later. Otherwise ParseManipulators runs now, without ApplyModel.
        /// </summary>
        public void Init()
        {
			// A parent that is not a Composite3dItem leaves m_parentCompositeItem null, because
			// the cast uses as.
			if( m_model.Item.Parent != null )
			{
				m_parentCompositeItem = m_model.Item.Parent as Composite3dItem;
			}
			
		    if( SceneManager.GetInstance().IsLoadingGuidelineScene )
		    {
				SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(OnSceneLoaded);
			}
			else
			{
				if( m_applyModelAfterClone )
    			{
    				m_model.Item.StartCoroutine(ApplyModelAfterClone());
    			}
    			else
    			{
					ParseManipulators();
				}
			}
        }
        
		/// <summary>
		/// Returns true only when the list is not empty and its last point sits at the same world
		/// position as the new one. Unity's Vector3 == allows a tiny tolerance, so nearly identical
		/// positions also count as overlapping.
		/// </summary>
		private bool OverlapsLastPoint(List<ControlPoint> controlPoints, ControlPoint controlPoint)
		{
		    if( (controlPoints.Count > 0) && (controlPoints[controlPoints.Count - 1].WorldPosition == controlPoint.WorldPosition) )
		    {
                return true;
            }
            
			return false;
		}

		/// <summary>
		/// Builds one closed ControlOutline for every ControlOutlineManipulator in the gizmo that
		/// has controllers. Each controller gets a ControlPoint parented to the outline transform.
		/// A controller whose point repeats the previous point's position is collected and removed
		/// from the manipulator once the loop ends. For example, positions A, A, B, C flag the
		/// second controller. Manipulators of any other type are skipped.
		/// </summary>
		private void ParseManipulators()
		{
		    if( Gizmo == null )
		    {
                return;
            }
            
			List<BaseManipulator> manipulators = Gizmo.Manipulators;
           
            if( (manipulators != null) && (manipulators.Count > 0) )
            {
                for(int i = 0, iCount = manipulators.Count; i < iCount; ++i )
                {
                    ControlOutlineManipulator manipulator = manipulators[i] as ControlOutlineManipulator;
                    
                    if( manipulator != null )
                    {
						List<ManipulatorController> manipulatorControllers = manipulator.Controllers;
						
						if( (manipulatorControllers != null) && (manipulatorControllers.Count > 0) )
						{
							ControlOutline controlOutline = CreateEmptyOutline(manipulator);
							
							List<ControlPoint> controlPoints = new List<ControlPoint>();
							List<ManipulatorController> overlappingControllers = new List<ManipulatorController>();
							
							for(int j = 0, jCount = manipulatorControllers.Count; j < jCount; ++j )
							{
								ControlOutlineManipulatorController manipulatorController = manipulatorControllers[j] as ControlOutlineManipulatorController;
									
								if( manipulatorController != null )
				                {
				                	ControlPoint controlPoint = CreateControlPoint(manipulatorController, controlOutline.Transform, "point_" + j.ToString());
									
									if( OverlapsLastPoint(controlPoints, controlPoint) )
									{
										overlappingControllers.Add(manipulatorController);
									}
				                
									controlPoints.Add(controlPoint);
				                }
							}
			                
			                // Fewer than three points can form no closed area, but the outline is
			                // still built and closed; the only effect is the warning.
			                if( controlPoints.Count <= 2 )
			                {
                                Logger.LogWarning("Control outline " + controlOutline.Transform.name + " has insufficient points: " + controlPoints.Count.ToString());
                            }
			                
							controlOutline.SetPoints(controlPoints);
							controlOutline.IsClosed = true;
			                
							// Delete overlapping controllers afterwards so the hierarchy is not modified while iterating over it
			                for(int j = 0, jCount = overlappingControllers.Count; j < jCount; ++j )
							{
								manipulator.RemoveController(overlappingControllers[j]);
							}
			            }
			        }
		        }
			}
		}

        /// <summary>
        /// Unregisters itself first so it runs once per load. On failure nothing is parsed and the
        /// outlines stay empty.
        /// </summary>
        public void OnSceneLoaded(bool success)
        {
            SceneManager.GetInstance().RemoveOnSceneItemsLoadedCallback(OnSceneLoaded);
            
            if( success )
            {
				// The parent may not have been set when Init ran during loading, so it is looked
				// up again here.
				if( (m_parentCompositeItem == null) && (m_model.Item.Parent != null) )
				{
					m_parentCompositeItem = m_model.Item.Parent as Composite3dItem;
				}
				
                ParseManipulators();
                ApplyModel();
            }
        }
        
        /// <summary>
        /// Set by OnClone so Init defers the rebuild. It must still be true while ApplyModel runs,
        /// since ApplyModel then looks up opening nodes in m_attachedOpeningNodes instead of the
        /// scene.
        /// </summary>
        private bool m_applyModelAfterClone = false;
        /// <summary>
        /// Maps a saved opening's attached node id to the child node found under this item by
        /// OnClone; it is filled only between OnClone and the end of ApplyModelAfterClone.
        /// </summary>
        private Dictionary<int, Node> m_attachedOpeningNodes;
        
        /// <summary>
        /// Waits for the end of two frames before parsing, then rebuilds and applies the saved wall
        /// data. Only after ApplyModel is done does it clear the clone flag and drop the node map.
        /// </summary>
        private IEnumerator ApplyModelAfterClone()
        {
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			
			ParseManipulators();
			ApplyModel();
			
			m_applyModelAfterClone = false;
			
			m_attachedOpeningNodes.Clear();
			m_attachedOpeningNodes = null;
        }
        
        /// <summary>
        /// Copies saved per-wall data into the ControlWalls. Controller j of a manipulator is
        /// paired with wall j of the same outline, so the wall list must follow controller order.
        /// It restores each wall's visibility and openings, resets its line style and links the
        /// controller to the wall, then rebuilds the outline and refreshes the item's bounds.
        /// </summary>
        private void ApplyModel()
        {
			// Copy model data to controlled objects
			if( (m_controlOutlines != null) && (m_controlOutlines.Count > 0) )
			{
				SceneManager sceneManager = SceneManager.GetInstance();
				
				for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
				{
					ControlOutline controlOutline = m_controlOutlines[i];
						
					if( controlOutline.Manipulator != null )
					{
						List<ManipulatorController> manipulatorControllers = controlOutline.Manipulator.Controllers;
					
						if( (manipulatorControllers != null) && (manipulatorControllers.Count > 0) )
						{
							for(int j = 0, jCount = manipulatorControllers.Count; j < jCount; ++j )
							{
								ControlOutlineManipulatorController manipulatorController = manipulatorControllers[j] as ControlOutlineManipulatorController;
									
				                // Walls beyond the outline's wall count are skipped, so a
				                // controller without a matching wall keeps no link to a wall.
				                if( (manipulatorController != null) && (controlOutline.ControlWalls.Count > j) )
				                {
				                    ControlWall controlWall = controlOutline.ControlWalls[j];
				                    
				                    if( manipulatorController.GetSavedControlWallData() != null )
				                    {
				                        var savedControlWallData = manipulatorController.GetSavedControlWallData();
				                        controlWall.IsVisible = savedControlWallData.isVisible;
				                        
				                        if( savedControlWallData.openings != null )
				                        {
					                        for(int k = 0, kCount = savedControlWallData.openings.Count; k < kCount; ++k )
					                        {
					                            var savedControlOpeningData = savedControlWallData.openings[k];
					                            
					                            Node node = null;
					                            
					                            // After a clone the opening nodes come from the map
					                            // built in OnClone; otherwise they are looked up in
					                            // the scene by the saved id. A missing node is
					                            // logged and that opening is skipped.
					                            if( m_applyModelAfterClone )
					                            {
					                                if( !m_attachedOpeningNodes.TryGetValue(savedControlOpeningData.attachedNodeId, out node) )
					                                {
					                                    Logger.Log("Unable to find opening attached node\n");
					                                }
					                            }
					                            else
					                            {
					                                node = sceneManager.GetNode(savedControlOpeningData.attachedNodeId);
					                            }

					                            if( node != null )
					                            {
													// Modular items attached as openings are put in
													// Anchor control mode, the same mode
													// OnWallOpeningItemLoadedCallback sets on newly
													// added openings.
													if( node is ModularItem )
													{
			                                            ModularItem attachedItem = node as ModularItem;
			                                            
				                                        if( attachedItem.ControlMode != ControlMode.Anchor )
				                                        {
				                                            attachedItem.ControlMode = ControlMode.Anchor;
				                                        }
				                                    }
			                                        
					                                controlWall.AddOpening(node, OnWallOpeningChange);
					                            }
					                            else
					                            {
					                                Logger.LogError("Unable to find opening attached node : " + savedControlOpeningData.attachedNodeId.ToString() + "\n");
					                            }
					                        }
					                    }
				                    }
									
									SetWallDefaultLinesState(controlWall);
				                    
				                    // Keeping the wall on the controller lets
				                    // OnInsertManipulatorController restore this wall's openings
				                    // and hidden state when the controller is inserted again.
				                    manipulatorController.ControlWall = controlWall;
				                }
							}
			                
							controlOutline.UpdateTransform();
							controlOutline.UpdateMesh();
						}
					}
		        }
		    }

			// Bounds are refreshed from the inside out: the pickable collider, then the item, then
			// the composite parent, which depends on the item's bounds.
			Pickable pickable = m_model.Item.GetFirstNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
			
			if( pickable != null )
			{
				pickable.RefreshBounds();
			}
			
			m_model.Item.UpdateBoundsFull();
			
			if( m_parentCompositeItem != null )
			{
				m_parentCompositeItem.RecalculateBounds();
			}
		}
		
		#region Manipulator edition
		
		/// <summary>
		/// Starts drawing a new outline. It leaves any edited outline, clears the selection, adds
		/// an empty manipulator as an undoable command and then pushes a nested undo stack, so
		/// every point added while drawing lands on that nested stack. EndOutlineDrawing later pops
		/// it and merges it into one undo step. Calling it again while already drawing does
		/// nothing.
		/// </summary>
		public void DrawOutline()
		{
			if( CurrentEditionMode == EditionMode.DrawOutline )
			{
				return;
			}
			
			if( m_editedOutline != null )
			{
				EditOutline(null);
			}
			
			if( m_selectedShape != null )
			{
				SelectShape(null);
			}
			
			CurrentEditionMode = EditionMode.DrawOutline;
            BaseManipulator.EnableMeasureEditing = false;
            UIMainController.Instance.Cursor.SetCursor("zone");

            m_commandManager.SetCommand<AddManipulatorCommand>(m_model.Item, 0, CreateDefaultOutlineManipulator("outline_" + m_controlOutlines.Count.ToString()));
            m_commandManager.PushUndoStack();
            
			// The new outline is the one OnAddManipulator just appended to the end of the list.
			m_drawnOutline = m_controlOutlines[m_controlOutlines.Count - 1];
			m_drawnOutline.ShowPoints = true;
			m_drawnOutline.ShowLines(true, m_lineColor, m_selectedLinePixelWidth);
			m_drawnOutline.ToggleMeasures(true);
			
			// Drawing happens on the plane through the outline transform's origin with its up
			// vector as normal, and the cursor is projected onto that plane.
			m_outlineDrawingPlane = new MathUtils.Plane3(m_drawnOutline.Transform.up, m_drawnOutline.Transform.position);
			
            Ray cursorRay = m_camera.ScreenPointToRay(UIMainController.Instance.Cursor.MousePosition);
            
			Vector3 worldPosition;
			
			MathUtils.GetRay3Plane3Intersection(cursorRay, m_outlineDrawingPlane, out worldPosition);
			
			// This first point is the effector that follows the cursor. Its controller is new and
			// not part of the manipulator, so it only becomes data when a click issues an
			// add-controller command.
			ControlPoint controlPoint = CreateControlPoint(worldPosition, m_drawnOutline.Transform, "point_0");
			m_drawnOutline.AddPoint(controlPoint);
		}
		
        /// <summary>
        /// State used only while drawing: the drawn outline, its plane, the edge whose measure
        /// popup is open, and whether the effector was removed while a camera mode is active.
        /// </summary>
        private ControlOutline m_drawnOutline;
		private MathUtils.Plane3 m_outlineDrawingPlane;
		private ControlEdge m_drawnEdgeWithMeasurePopupVisible;
		private bool m_stopDrawingWhileCameraModeEnabled;
		
		/// <summary>
		/// Adds a closed outline from world points as one undo step. An inner undo stack is pushed,
		/// the manipulator, one controller per point and a close command are issued, and those
		/// commands are then moved into a MacroCommand pushed on the outer stack. A null or empty
		/// list logs an error and changes nothing. The new outline ends up selected but not edited.
		/// </summary>
		public void AddOutline(List<Vector3> points)
		{
			if( (points == null) || (points.Count == 0) )
			{
				Logger.LogError("Undefined outline\n");
				return;
			}
			
			m_commandManager.PushUndoStack();

            m_commandManager.SetCommand<AddManipulatorCommand>(m_model.Item, 0, CreateDefaultOutlineManipulator("outline_" + m_controlOutlines.Count.ToString()));
            
            var controlOutline = m_controlOutlines[m_controlOutlines.Count - 1];
            
			for (int i = 0, iCount = points.Count; i < iCount; ++i)
			{
				m_commandManager.SetCommand<AddControlOutlineManipulatorControllerCommand>(controlOutline.Manipulator, -1, points[i]);
			}
			
			m_commandManager.SetCommand<CloseControlOutlineCommand>(m_model.Item, controlOutline.Manipulator, true);

			// The nested stack is copied out and emptied before it is popped, so its commands
			// survive only inside the macro.
			ICommand[] commands = new ICommand[m_commandManager.GetUndoStack().Count];
			
			m_commandManager.GetUndoStack().CopyTo(commands);
			m_commandManager.GetUndoStack().Clear();
			m_commandManager.PopUndoStack();
			
			MacroCommand macroCommand = new MacroCommand();

			// The copied array is walked from its end, reversing the copy order; for a Stack<T>,
			// which copies top first, this adds the oldest command first.
			for (int i = commands.Length - 1; i >= 0; --i)
			{
				macroCommand.AddCommand(commands[i]);
			}

        	m_commandManager.GetUndoStack().Push(macroCommand);
        	
			if( m_editedOutline != null )
			{
				EditOutline(null);
			}
			
			SelectShape(controlOutline);
		}
		
		
		private ControlOutline CreateEmptyOutline()
		{
			return CreateEmptyOutline(null);
		}
		
		/// <summary>
		/// Creates the GameObject, mesh, materials, collider, Snapable and Pickable for one outline
		/// and registers it. The object goes under the item's asset transform with an identity
		/// local pose. A null manipulator is replaced by a default one named after the object, and
		/// this modifier is added as its listener so controller changes come back here.
		/// </summary>
		private ControlOutline CreateEmptyOutline(ControlOutlineManipulator manipulator)
		{
			// Without a manipulator the name uses the current outline count, for example
			// "outline_2" when two outlines already exist.
			GameObject outlineObject = new GameObject(manipulator != null ? manipulator.Name : "outline_" + m_controlOutlines.Count.ToString());
			Transform outlineTransform = outlineObject.transform;
			outlineTransform.parent = m_model.Item.AssetTransform;
			outlineTransform.localPosition = Vector3.zero;
			outlineTransform.localRotation = Quaternion.identity;

			MeshFilter filter = outlineObject.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh();
			filter.sharedMesh.name = outlineObject.name + "_mesh";

			MeshRenderer renderer = outlineObject.AddComponent<MeshRenderer>();

			// Two-sided walls use separate front and back colors; the back color has alpha 0.5.
			Material wall2SidedMaterial = new Material(m_graphicsManager.m_pos2sidedWallShader);
			wall2SidedMaterial.name = "Walls_2sides";
			wall2SidedMaterial.SetColor("_FrontColor", m_wallFrontColor);
			wall2SidedMaterial.SetColor("_BackColor", m_wallBackColor);
			wall2SidedMaterial.SetTexture("_Cube", m_graphicsManager.m_envDiffuseCubeMap);
			wall2SidedMaterial.SetFloat("_RimIntensity", m_rimLightingIntensity);
			wall2SidedMaterial.SetFloat("_RimCoeff", m_rimLightCoefficient);
			
			Material wall1SidedMaterial = new Material(m_graphicsManager.m_pos1sidedWallShader);
			wall1SidedMaterial.name = "Walls_1side";
			wall1SidedMaterial.SetColor("_Color", m_wallFrontColor);
			wall1SidedMaterial.SetTexture("_Cube", m_graphicsManager.m_envDiffuseCubeMap);
			wall1SidedMaterial.SetFloat("_RimIntensity", m_rimLightingIntensity);
			wall1SidedMaterial.SetFloat("_RimCoeff", m_rimLightCoefficient);
			
			Material floorMaterial = new Material(m_graphicsManager.m_diffuseShader);
			floorMaterial.name = "Floor";
			floorMaterial.SetColor("_Color", m_floorColor);
			floorMaterial.SetTexture("_Cube", m_graphicsManager.m_envDiffuseCubeMap);

			Material ceilingMaterial = new Material(m_graphicsManager.m_diffuseShader);
			ceilingMaterial.name = "Ceiling";
			ceilingMaterial.SetColor("_Color", m_ceilingColor);
			ceilingMaterial.SetTexture("_Cube", m_graphicsManager.m_envDiffuseCubeMap);
			
			// With standard shaders enabled, the one-sided wall, floor and ceiling materials are
			// converted. The two-sided wall material keeps its custom shader.
			if( StandardMaterialUtils.useStandardShaders )
			{
			    StandardMaterialUtils.SetStandardShader(wall1SidedMaterial);
			    
			    StandardMaterialUtils.SetUpStandardLORREDORMaterial(wall1SidedMaterial, 0.2f);
			    
			    StandardMaterialUtils.SetStandardShader(floorMaterial);
			    
			    StandardMaterialUtils.SetUpStandardLORREDORMaterial(floorMaterial, 0.2f);
			    
			    StandardMaterialUtils.SetStandardShader(ceilingMaterial);
			    
			    StandardMaterialUtils.SetUpStandardLORREDORMaterial(ceilingMaterial, 0.2f);
			}
			
			// Unity draws submesh i with material slot i, so the outline mesh must order its
			// submeshes as one-sided walls, two-sided walls, floor, ceiling.
			renderer.sharedMaterials = new Material[]{ wall1SidedMaterial, wall2SidedMaterial, floorMaterial, ceilingMaterial };

			outlineObject.AddComponent<CustomMeshCollider>();
			outlineObject.AddComponent<Snapable>();

			Pickable nodeObject = outlineObject.AddComponent<Pickable>();
			// The pickable layer and node registration let the item pick and take bounds from this
			// outline like its other node objects.
			nodeObject.gameObject.layer = LayerDefines.pickable;
			m_model.Item.AddNodeObject(nodeObject, true);
			
			if( manipulator == null )
			{
				manipulator = CreateDefaultOutlineManipulator(outlineObject.name);
			}
			
			manipulator.AddListener(this);
			
			ControlOutline controlOutline = new ControlOutline(manipulator, this, m_propertyController, outlineTransform, m_lineColor, m_linePixelWidth);

			m_controlOutlines.Add(controlOutline);
			
			// Lines are visible at creation only while the modifier is enabled.
			controlOutline.ShowLines(IsEnabled);

			Logger.Log("Created empty outline : " + controlOutline.Manipulator.Name + "\n");

			return controlOutline;
		}
		
        /// <summary>
        /// Creates a manipulator with no controllers whose stored colors match the default
        /// materials, packed into integers.
        /// </summary>
        private ControlOutlineManipulator CreateDefaultOutlineManipulator(string name)
        {
			// Set pos manipulator default values
			ControlOutlineManipulator manipulator = new ControlOutlineManipulator(name);
			
			manipulator.WallsExternalColor = MiscUtils.RGBColorToInteger(m_wallFrontColor);
			manipulator.WallsInternalColor = MiscUtils.RGBColorToInteger(m_wallBackColor);
			manipulator.FloorColor = MiscUtils.RGBColorToInteger(m_floorColor);
			manipulator.CeilingColor = MiscUtils.RGBColorToInteger(m_ceilingColor);
			
			return manipulator;
        }

		/// <summary>
		/// Creates a point at a world position with a new controller that wraps the point's
		/// transform and belongs to no manipulator. The radius comes from the point pixel radius at
		/// that position.
		/// </summary>
		private ControlPoint CreateControlPoint(Vector3 position, Transform parent, string name)
		{
			GameObject pointObject = new GameObject(name);
			Transform pointTransform = pointObject.transform;
			pointTransform.parent = parent;
			pointTransform.position = position;
			pointTransform.localRotation = Quaternion.identity;

			return new ControlPoint(new ControlOutlineManipulatorController(pointTransform), pointTransform,
                MiscUtils.GetWorldSizeFromPixelSizeAtPoint(position, m_pointPixelRadius, m_camera), m_pointColor);
		}
		
		/// <summary>
		/// Wraps an existing manipulator controller in a new point. The radius is computed from the
		/// controller's position before ControlledTransform is switched to the new point transform.
		/// </summary>
		private ControlPoint CreateControlPoint(ControlOutlineManipulatorController manipulatorController, Transform parent, string name)
		{
			GameObject pointObject = new GameObject(name);
			Transform pointTransform = pointObject.transform;
			pointTransform.parent = parent;
			pointTransform.localRotation = Quaternion.identity;
			
			ControlPoint controlPoint = new ControlPoint(manipulatorController, pointTransform,
				MiscUtils.GetWorldSizeFromPixelSizeAtPoint(manipulatorController.ControlledTransformPosition, m_pointPixelRadius, m_camera), m_pointColor);
				
			manipulatorController.ControlledTransform = pointTransform;
			
			return controlPoint;
		}
		
		#endregion

		#region Update
		
		/// <summary>
		/// Runs every frame. Picking and mode handling are skipped while the input mode is
		/// "cameraNav", but rendering still runs so feedback keeps its screen size while the camera
		/// moves.
		/// </summary>
		public void Update()
		{
			if( m_inputController != null )
			{
				string inputModeName = m_inputController.GetActiveInputModeName();
				if(inputModeName != "cameraNav")
				{
		            UpdatePicking();

					switch( CurrentEditionMode )
					{
						case EditionMode.Default:
						case EditionMode.MoveWallOpening:
							UpdateOutlineEdition();
							break;
						case EditionMode.DrawOutline:
							UpdateDrawOutline();
							break;
						case EditionMode.AddWallOpening:
							UpdateAddWallOpening();
							break;
						case EditionMode.EditWallOpening:
							UpdateEditWallOpening();
							break;
					}
				}
			}
			
			UpdateRendering();
		}
		
		/// <summary>
		/// Handles clicks while an opening's item is inspected. A press on another opening than the
		/// selected one is dropped. On release, an active drag ends; otherwise a new selection is
		/// tried unless OnWallOpeningChange marked the selected opening's item as changing. That
		/// mark is cleared on every frame without a held left button.
		/// </summary>
		private void UpdateEditWallOpening()
		{
			if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left) )
            {
                m_onMouseButtonDownCursorPosition = UIMainController.Instance.Cursor.MousePosition;
                
                m_onClickPickedControlShape = m_controlOutlineHitInfo.InterControlOpening;
                
                if( (m_onClickPickedControlShape != null) && (m_onClickPickedControlShape != m_selectedShape) )
                {
                    m_onClickPickedControlShape = null;
                    return;
                }
            }
			else if( !m_inputEventListener.GetInputEvent(InputEventType.MouseButtonPressed, MouseButton.Left) )
			{
				if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left) )
				{
					if( m_isDragEnabled )
					{
						EndDrag();
					}
	                else
	                {
	                    if(m_isSelectedOpeningItemChanging == false)
	                    {
						    TrySelectShape();
	                    }
					}
				}
                m_isSelectedOpeningItemChanging = false;
			}
		}
		
		/// <summary>
		/// On left button release over a picked visible wall, stores the wall and its outline and
		/// starts loading the chosen opening item there; releases away from walls do nothing.
		/// </summary>
		private void UpdateAddWallOpening()
		{
			if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left) )
			{
				if( m_pickedControlWall != null )
				{
				    m_editedControlWall = m_pickedControlWall;
				    
				    m_editedWallParentControlOutline = m_pickedControlOutline;
				    
				    CreateWallOpeningItem();
				}
			}
		}
		
		/// <summary>
		/// Per-frame drawing step. The effector point follows the pick position and snaps to
		/// existing points and, unless Ctrl is held, to round edge lengths. A left press either
		/// closes the outline, when the effector snaps to the first point on both axes, or adds a
		/// controller at the effector's index. A right release ends drawing.
		/// </summary>
		private void UpdateDrawOutline()
		{
			// While an edge's measure popup is open drawing is frozen. Once the popup is closed, a
			// new effector is created at the pick position, replacing the one removed when the
			// popup opened.
			if( m_drawnEdgeWithMeasurePopupVisible != null )
			{
				if( m_drawnEdgeWithMeasurePopupVisible.ShowMeasurePopup )
				{
                	return;
				}
				
				m_drawnEdgeWithMeasurePopupVisible.ShowMeasurePopup = false;
				m_drawnEdgeWithMeasurePopupVisible = null;
				
				m_drawnOutline.AddPoint(CreateControlPoint(m_pickPosition, m_drawnOutline.Transform, "point_0"));
			}
			
            // While a camera mode is active the effector is removed once and drawing stops. When
            // camera modes end, a new effector is created and the drawing cursor is restored.
            if( m_cameraController.AnyCameraModeEnabled )
            {
                if( !m_stopDrawingWhileCameraModeEnabled )
                {
                    m_stopDrawingWhileCameraModeEnabled = true;
                    
                    m_drawnOutline.RemovePoint(m_drawnOutline.LastControlPoint);
                }
            }
            else if( m_stopDrawingWhileCameraModeEnabled )
            {
                m_stopDrawingWhileCameraModeEnabled = false;
                
                m_drawnOutline.AddPoint(CreateControlPoint(m_pickPosition, m_drawnOutline.Transform, "point_0"));
				
				UIMainController.Instance.Cursor.SetCursor("zone");
            }
            
            if( m_stopDrawingWhileCameraModeEnabled )
            {
                return;
            }
            
			ControlPoint effectorPoint = m_drawnOutline.LastControlPoint;
			effectorPoint.WorldPosition = m_pickPosition;
			
			bool snapped = TrySnapToPoint(m_drawnOutline, effectorPoint, null);
			
			if( !(m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.LeftControl) ||
				  m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.RightControl)) )
			{
			    if( m_drawnOutline.ControlPoints.Count > 1 )
			    {
					if( !snapped )
					{
					    TrySnapDrawingPoint();
					}
					else
					{
					    ControlPoint previousControlPoint = m_drawnOutline.ControlPoints[m_drawnOutline.ControlPoints.Count - 2];
					    
					    // If the only snap is to the previous point on a single axis, the new edge
					    // is aligned with that axis, so length snapping can still run along it. A
					    // snap on both axes, or to another point, takes precedence and clears the
					    // length tooltip.
					    if( ((m_snapPointOnX == previousControlPoint)  && (m_snapPointOnZ == null)) || ((m_snapPointOnZ == previousControlPoint) && (m_snapPointOnX == null)) )
					    {
					        TrySnapDrawingPoint();
					    }
					    else
					    {
                            UIMainController.Instance.TooltipController.IntermediateTooltip = null;
                        }
					}
				} 
				else
				{
 				    UIMainController.Instance.TooltipController.IntermediateTooltip = null;
				}
			}
			else
			{
 				UIMainController.Instance.TooltipController.IntermediateTooltip = null;
			}

			if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left) )
			{
				if( snapped )
				{
					ControlPoint firstControlPoint = m_drawnOutline.FirstControlPoint;
					
					// Only a snap on both axes to the first point closes the outline; a snap to it
					// on one axis just aligns the effector.
					if( (firstControlPoint != null) && (m_snapPointOnX == firstControlPoint) && (m_snapPointOnZ == firstControlPoint) )
					{
						EndOutlineDrawing();
						return;
					}
				}

				// The effector's index is its place in the outline, which is last, so the new
				// controller goes in at that index and the effector, still outside the
				// manipulator, keeps following the cursor.
				m_commandManager.SetCommand<AddControlOutlineManipulatorControllerCommand>(m_drawnOutline.Manipulator, m_drawnOutline.GetPointIndex(effectorPoint), effectorPoint.WorldPosition);

				// With Alt held and at least two edges, the second-to-last edge gets its measure
				// popup, so a length can be typed, and the effector is removed until the popup
				// closes.
				if( (m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.LeftAlt) || m_inputEventListener.GetInputEvent(InputEventType.KeyPressed, KeyCode.RightAlt))
					&& (m_drawnOutline.ControlEdges.Count >= 2) )
				{
					m_drawnEdgeWithMeasurePopupVisible = m_drawnOutline.ControlEdges[m_drawnOutline.ControlEdges.Count - 2];
					m_drawnEdgeWithMeasurePopupVisible.ShowMeasurePopup = true;

					m_drawnOutline.RemovePoint(effectorPoint);
				}
			}
			else if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Right) )
			{
				EndOutlineDrawing();
				return;
			}

			m_drawnOutline.UpdateTransform();
			m_drawnOutline.UpdateMesh();
		}
		
		/// <summary>
		/// Rounds the last edge's length to a step picked from the world size of one screen pixel
		/// along the edge. For metric with snapMeasure 0.004, the step is 0.01 ("1 cm"): 1.2345
		/// becomes Round(123.45) * 0.01 = 1.23. The change of 0.0045 is under 2 * 0.004, so the
		/// point moves to 1.23 and the result is true. A change above twice snapMeasure keeps the
		/// raw length and returns false. The step label is shown in the tooltip whenever the edge
		/// has length.
		/// </summary>
		private bool TrySnapDrawingPoint()
		{
			if( !m_isSnapEnabled )
			{
				return false;
			}
			
			bool drawingPointLocked = false;
			
			if( m_drawnOutline.ControlPoints.Count > 1 )
			{
				ControlPoint effectorPoint = m_drawnOutline.LastControlPoint;
				ControlPoint previousControlPoint = m_drawnOutline.ControlPoints[m_drawnOutline.ControlPoints.Count - 2];
				
				Vector3 displacement = effectorPoint.WorldPosition - previousControlPoint.WorldPosition;
				float displacementMag = displacement.magnitude;
				
				// A zero-length edge has no direction to normalize, so nothing is snapped and no
				// tooltip is set.
				if( displacementMag > Mathf.Epsilon )
				{
				    displacement /= displacementMag;
				    
					float snapMeasure = MiscUtils.WorldSnapThresholdAtPoint(m_pickPosition, displacement, 1.0f, m_camera);
                    float mmSnappedDisplacementMag = displacementMag;
					
					string snapMeasureText = string.Empty;
					
					if( m_measureUnit == "mm" )
					{
						float snapDivider = 1.0f;
						
						if( snapMeasure < 0.001f )
						{
						    snapDivider = 1.0f;
						    snapMeasureText = "1 mm";
						}
						else if( snapMeasure < 0.01f )
						{
						    snapDivider = 10.0f;
						    snapMeasureText = "1 cm";
						}
						else if( snapMeasure < 0.1f )
						{
						    snapDivider = 100.0f;
						    snapMeasureText = "1 dm";
						}
						else
						{
						    snapDivider = 1000.0f;
						    snapMeasureText = "1 m";
						}

						mmSnappedDisplacementMag = Mathf.Round(1000.0f / snapDivider * displacementMag) * (snapDivider / 1000.0f);
					}
					else
					{
						// Imperial steps are 2.54 * snapDivider / 100 world units: divider 0.1
						// gives 0.00254 ("0.1 inch"), 1 gives 0.0254, 12 gives 0.3048 ("1 foot")
						// and 120 gives 3.048 ("10 feet").
						float snapDivider = 0.1f;
						
						if( snapMeasure < 0.00254f )
						{
						    snapDivider = 0.1f;
						    snapMeasureText = "0.1\"";
						}
						else if( snapMeasure < 0.0254f )
						{
						    snapDivider = 1.0f;
						    snapMeasureText = "1\"";
						}
						else if( snapMeasure < 0.3048f )
						{
						    snapDivider = 12.0f;
						    snapMeasureText = "1'";
						}
						else
						{
						    snapDivider = 120.0f;
						    snapMeasureText = "10'";
						}

						mmSnappedDisplacementMag = Mathf.Round(100.0f / (2.54f *snapDivider) * displacementMag) * (2.54f * snapDivider / 100.0f);
					}
					
					float deltaMeasure = Mathf.Abs((displacementMag - mmSnappedDisplacementMag));

					if( deltaMeasure > 2.0f * snapMeasure )
					{
					    mmSnappedDisplacementMag = displacementMag;
					}
                    else if( deltaMeasure > Mathf.Epsilon )
                    {
                        drawingPointLocked = true;
                    }

				    effectorPoint.WorldPosition = previousControlPoint.WorldPosition + mmSnappedDisplacementMag * displacement;
				    
				    UIMainController.Instance.TooltipController.IntermediateTooltip = "p: " + snapMeasureText;
				}
			}
			
			return drawingPointLocked;
		}

		/// <summary>
		/// Leaves drawing mode and turns the drawn outline into either one undo step or nothing.
		/// With three or more points the close command goes onto the nested stack, and the nested
		/// commands plus the add-manipulator command below them become one MacroCommand. With fewer
		/// points, everything done while drawing is undone and the redo stack is cleared, so the
		/// cancelled outline cannot be redone.
		/// </summary>
		private void EndOutlineDrawing()
		{
            BaseManipulator.EnableMeasureEditing = true;
			UIMainController.Instance.Cursor.SetCursor("select");
			UIMainController.Instance.TooltipController.IntermediateTooltip = null;
			
			// The trailing effector is removed unless the Alt popup or a camera mode already
			// removed it.
			if( m_drawnOutline.ControlPoints.Count > 0 && m_drawnEdgeWithMeasurePopupVisible == null && !m_stopDrawingWhileCameraModeEnabled )
			{
				m_drawnOutline.RemovePoint(m_drawnOutline.LastControlPoint);
			}

			if( m_drawnEdgeWithMeasurePopupVisible != null )
			{
				if( m_drawnEdgeWithMeasurePopupVisible.ShowMeasurePopup )
				{
					m_drawnEdgeWithMeasurePopupVisible.ShowMeasurePopup = false;
				}
	
				m_drawnEdgeWithMeasurePopupVisible = null;
			}
			
			m_stopDrawingWhileCameraModeEnabled = false;
			
            CurrentEditionMode = EditionMode.Default;

            bool drawnOutlineReverted = false;
            
			if( m_drawnOutline.ControlPoints.Count < 3 )
			{
                drawnOutlineReverted = true;
			}
			else
			{
				// The close command is issued before the nested stack is copied, so it also ends
				// up inside the macro.
				m_commandManager.SetCommand<CloseControlOutlineCommand>(m_model.Item, m_drawnOutline.Manipulator, true);

				m_drawnOutline.ShowPoints = false;
				m_drawnOutline.ShowLines(true, m_lineColor, m_linePixelWidth);
				m_drawnOutline.ToggleMeasures(false);
				
				SelectShape(m_drawnOutline);
			}
			
			m_drawnOutline = null;
			
			if( m_feedbackSnapPointOnX.IsVisible )
			{
				m_feedbackSnapPointOnX.IsVisible = false;
			}
			if( m_feedbackSnapPointOnZ.IsVisible )
			{
				m_feedbackSnapPointOnZ.IsVisible = false;
			}

			GuidelineUIManager.GetInstance().SetManipMode(ManipMode.ModifyItem);
			
            if( !drawnOutlineReverted )
			{
				ICommand[] commands = new ICommand[m_commandManager.GetUndoStack().Count];
				m_commandManager.GetUndoStack().CopyTo(commands);
				m_commandManager.GetUndoStack().Clear();
				m_commandManager.PopUndoStack();

				// The command under the nested stack is the AddManipulatorCommand issued by
				// DrawOutline before the push, so it runs first in the macro.
				ICommand addControlPointCommand = m_commandManager.GetUndoStack().Pop();
				
				MacroCommand macroCommand = new MacroCommand();
				
			    macroCommand.AddCommand(addControlPointCommand);

				for (int i = commands.Length - 1; i >= 0; --i)
				{
					macroCommand.AddCommand(commands[i]);
				}

	        	m_commandManager.GetUndoStack().Push(macroCommand);
        	}
			else
			{
				// UndoAll reverts the points on the nested stack; after the pop, Undo reverts the
				// add-manipulator command, which removes the empty outline through
				// OnRemoveManipulator.
				m_commandManager.UndoAll();

				m_commandManager.PopUndoStack();
				m_commandManager.Undo();
				
				m_commandManager.GetRedoStack().Clear();
			}
		}
		
		/// <summary>
		/// Handles clicks in default mode and while an opening is moved. The press records its
		/// target: the picked outline when none is edited, otherwise the point, edge or opening
		/// hit. Holding the button past a 5-pixel move (squared distance 25) starts a drag. On
		/// release, a drag ends or a selection is tried, and double clicks are detected.
		/// </summary>
		private void UpdateOutlineEdition()
		{
			if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonDown, MouseButton.Left) )
			{
			    m_onMouseButtonDownCursorPosition = UIMainController.Instance.Cursor.MousePosition;

			    if( m_editedOutline == null )
			    {
                    m_onClickPickedControlShape = m_pickedControlOutline;
                }
                else
                {
					switch (m_controlOutlineHitInfo.intersectionType)
					{
						case OutlineIntersectionType.Point: m_onClickPickedControlShape = m_controlOutlineHitInfo.InterControlPoint; break;
						case OutlineIntersectionType.Edge: m_onClickPickedControlShape = m_controlOutlineHitInfo.InterControlEdge; break;
						case OutlineIntersectionType.Opening: 
							m_onClickPickedControlShape = m_controlOutlineHitInfo.InterControlOpening;
                            Logger.Log("On click picked opening\n");
						    break;
						default: m_onClickPickedControlShape = null; break;
					}
				}
			}
			
			if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonPressed, MouseButton.Left) )
			{
				if( !m_isDragEnabled )
				{
				    Vector3 originfisplacement = UIMainController.Instance.Cursor.MousePosition - m_onMouseButtonDownCursorPosition;
				    
				    float displacementToOriginSqrMag = originfisplacement.sqrMagnitude;

					if( displacementToOriginSqrMag >= 25.0f )
					{
						BeginDrag();
					}
				}
				
			    if( m_isDragEnabled )
			    {
			        UpdateDrag();
			    }
			}
			
			if( m_inputEventListener.GetInputEvent(InputEventType.MouseButtonUp, MouseButton.Left) )
			{
				if( m_isDragEnabled )
				{
					EndDrag();
				}
				else
				{
				    ControlEdge controlEdge = m_selectedShape as ControlEdge;
				    
				    // A release over the selected edge's measure text keeps the current selection
				    // instead of reselecting.
				    if( (! (m_selectedShape is ControlEdge)) || (! controlEdge.IsMouseOverMeasureText) )
				    {
					    TrySelectShape();
				    }
				}
				
				// Releases closer together than 0.35 s form a double click, and the release after
				// a double click only clears the flag. For example, releases at 1.00 s, 1.20 s and
				// 1.40 s give one double click at 1.20 s, not a second one at 1.40 s.
				if( !m_hasDoubleClick )
				{
					if( (Time.time - m_lastClickTime) < 0.35f )
					{
						m_hasDoubleClick = true;
						OnDoubleClick();
					}
				}
				else
				{
					m_hasDoubleClick = false;
				}
				
				m_lastClickTime = Time.time;
			}
		}
		
		/// <summary>
		/// Deletes the selected shape through commands. A whole outline is removed. A point, or an
		/// edge by removing its start controller, is removed only while the edited outline has more
		/// than three controllers, so an outline keeps at least three. An opening is removed only
		/// while an outline is edited. Picking runs again afterwards because the last hit info can
		/// refer to removed shapes.
		/// </summary>
		public void DeleteSelection()
		{
			if( m_selectedShape != null )
			{
				// Clearing the stored press target keeps a later drag from selecting the deleted
				// shape.
				if( m_selectedShape == m_onClickPickedControlShape )
				{
					m_onClickPickedControlShape = null;
				}
				
				if( m_selectedShape is ControlOutline )
				{
				    if( m_editedOutline != null )
				    {
				        EditOutline(null);
				    }
					ControlOutline controlOutline = m_selectedShape as ControlOutline;
					SelectShape(null);
					
					m_commandManager.SetCommand<RemoveManipulatorCommand>(m_model.Item, 0, controlOutline.Manipulator);
				}
				else if( m_selectedShape is ControlEdge )
				{
					// With a selected edge or point and no edited outline, or with three or fewer
					// controllers, nothing is deleted.
					if( (m_editedOutline != null) && (m_editedOutline.Manipulator.Controllers.Count > 3) )
					{
						ControlEdge controlEdge = m_selectedShape as ControlEdge;
						
						m_commandManager.SetCommand<RemoveManipulatorControllerCommand>(m_editedOutline.Manipulator, m_editedOutline.Manipulator.GetControllerIndex(controlEdge.Start.ManipulatorController));
						
						SelectShape(null);
						
						m_editedOutline.UpdateTransform();
						m_editedOutline.UpdateMesh();
					}
				}
				else if( m_selectedShape is ControlPoint )
				{
					if( (m_editedOutline != null) && (m_editedOutline.Manipulator.Controllers.Count > 3) )
					{
						m_commandManager.SetCommand<RemoveManipulatorControllerCommand>(m_editedOutline.Manipulator, m_editedOutline.Manipulator.GetControllerIndex((m_selectedShape as ControlPoint).ManipulatorController));
						
						SelectShape(null);
						
						m_editedOutline.UpdateTransform();
						m_editedOutline.UpdateMesh();
                    }
				}
				else if( (m_selectedShape is ControlOpening) && (m_editedOutline != null) )
				{
					ControlOpening controlOpening = m_selectedShape as ControlOpening;
					
					m_commandManager.SetCommand<RemoveModeledPosOpeningCommand>(m_model.Item, controlOpening.ControlWall.ControlOutline.Manipulator,
						m_editedOutline.Manipulator.GetControllerIndex(controlOpening.ControlWall.ControlEdge.Start.ManipulatorController), controlOpening.AttachedNode);
						
					SelectShape(null);
					
					m_editedOutline.UpdateTransform();
					m_editedOutline.UpdateMesh();
				}
				
				UpdatePicking();
			}
		}
		
		/// <summary>
		/// Draws a closed rectangle around an opening on its wall. The node center is moved onto
		/// the wall plane, then offset by the node's x and y extents along its right and up axes.
		/// For example, center (0, 1, 0.05) on the plane z = 0 becomes (0, 1, 0); with extents
		/// (0.5, 1) the corners span x from -0.5 to 0.5 and y from 0 to 2.
		/// </summary>
		private void UpdateOpeningLineRenderer(HUDLineRenderer openingLineRenderer, ControlOpening controlOpening)
		{
            Vector3 openingCenter = controlOpening.AttachedNode.GetCenter();
            
            var pt = controlOpening.ControlWall.Plane;
            
            openingCenter -= pt.DistanceTo(openingCenter) * pt.normal;
            
            Vector3 openingExtents = controlOpening.AttachedNode.GetExtents();

            Vector3 openingRight = controlOpening.AttachedNode.Transform.right;
            Vector3 openingUp = controlOpening.AttachedNode.Transform.up;
            
            Vector3 v1 = openingCenter - openingExtents.x * openingRight - openingExtents.y * openingUp;
            Vector3 v2 = openingCenter + openingExtents.x * openingRight - openingExtents.y * openingUp;
            Vector3 v3 = openingCenter + openingExtents.x * openingRight + openingExtents.y * openingUp;
            Vector3 v4 = openingCenter - openingExtents.x * openingRight + openingExtents.y * openingUp;
            
            List<Vector3> vertices = new List<Vector3>(){ v1, v2, v3, v4 };
            
            openingLineRenderer.UpdateMesh(vertices, true);
		}
		
		/// <summary>
		/// Updates the hover and selection feedback after input handling. Hover feedback for
		/// points, edges and openings shows only while an outline is edited and nothing is dragged,
		/// and it is placed when it is switched on. Selected feedback follows the shape during a
		/// drag. Point radii are recomputed every frame from their pixel sizes at the current
		/// camera distance.
		/// </summary>
		private void UpdateRendering()
		{
			if( m_editedOutline != null )
			{
				if( !m_isDragEnabled )
				{
					if( m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.Point )
					{
						if( !m_hoveredPoint.IsVisible )
						{
							m_hoveredPoint.IsVisible = true;
							m_hoveredPoint.WorldPosition = m_controlOutlineHitInfo.InterControlPoint.WorldPosition;
							m_hoveredPoint.Radius = MiscUtils.GetWorldSizeFromPixelSizeAtPoint(m_hoveredPoint.WorldPosition, m_hoveredPointPixelRadius, m_camera);
	                    }
					}
					else if( m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.Edge )
					{
						if( !m_hoveredEdgeLineRenderer.IsEnabled )
						{
							m_hoveredEdgeLineRenderer.IsEnabled = true;
							List<Vector3> vertices = new List<Vector3>(){ m_controlOutlineHitInfo.InterControlEdge.Start.WorldPosition, m_controlOutlineHitInfo.InterControlEdge.End.WorldPosition };
	                        m_hoveredEdgeLineRenderer.UpdateMesh(vertices, false);
						}
					}
					else if( m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.Opening )
					{
						if( !m_hoveredOpeningLineRenderer.IsEnabled )
						{
                            // In EditWallOpening mode the opening being inspected already has its
                            // selected outline, so hovering it shows no second outline.
                            if( (CurrentEditionMode != EditionMode.EditWallOpening) || (m_controlOutlineHitInfo.interControlShape != m_selectedShape) )
						    {
    							m_hoveredOpeningLineRenderer.IsEnabled = true;
    
    							ControlOpening controlOpening = m_controlOutlineHitInfo.interControlShape as ControlOpening;
    							
                                UpdateOpeningLineRenderer(m_hoveredOpeningLineRenderer, controlOpening);
                            }
						}
					}
					
					if( m_controlOutlineHitInfo.intersectionType != OutlineIntersectionType.Point )
					{
						if( m_hoveredPoint.IsVisible )
						{
							m_hoveredPoint.IsVisible = false;
	                    }
					}
						
					if( m_controlOutlineHitInfo.intersectionType != OutlineIntersectionType.Edge )
					{
						if( m_hoveredEdgeLineRenderer.IsEnabled )
						{
							m_hoveredEdgeLineRenderer.IsEnabled = false;
						}
					}
						
					if( m_controlOutlineHitInfo.intersectionType != OutlineIntersectionType.Opening )
					{
						if( m_hoveredOpeningLineRenderer.IsEnabled )
						{
							m_hoveredOpeningLineRenderer.IsEnabled = false;
						}
					}
          		}
				else
				{
					if( m_hoveredPoint.IsVisible )
					{
						m_hoveredPoint.IsVisible = false;
                	}
					if( m_hoveredEdgeLineRenderer.IsEnabled )
					{
						m_hoveredEdgeLineRenderer.IsEnabled = false;
					}
					if( m_hoveredOpeningLineRenderer.IsEnabled )
					{
						m_hoveredOpeningLineRenderer.IsEnabled = false;
					}
				}
				
				m_editedOutline.UpdateRadius(m_pointPixelRadius, m_camera);
			}
			else
			{
				if( m_hoveredPoint.IsVisible )
				{
				    m_hoveredPoint.IsVisible = false;
                }
				if( m_hoveredEdgeLineRenderer.IsEnabled )
				{
					m_hoveredEdgeLineRenderer.IsEnabled = false;
				}
			}
			
			if( m_selectedShape != null )
			{
				if( m_isDragEnabled )
				{
					if( m_selectedShape is ControlPoint )
					{
                        m_selectedPoint.WorldPosition = (m_selectedShape as ControlPoint).WorldPosition;
					}
					else if( m_selectedShape is ControlEdge )
					{
						ControlEdge controlEdge = m_selectedShape as ControlEdge;
						
						List<Vector3> vertices = new List<Vector3>(){ controlEdge.Start.WorldPosition, controlEdge.End.WorldPosition };
                        m_selectedEdgeLineRenderer.UpdateMesh(vertices, false);
					}
				}
				
				if( m_selectedShape is ControlPoint )
				{
					m_selectedPoint.Radius = MiscUtils.GetWorldSizeFromPixelSizeAtPoint(m_selectedPoint.WorldPosition, m_selectedPointPixelRadius, m_camera);
				}
			}
			
			// The drawn outline's points also keep their pixel size while drawing.
			if( CurrentEditionMode == EditionMode.DrawOutline )
			{
				m_drawnOutline.UpdateRadius(m_pointPixelRadius, m_camera);
			}
		}
		
		/// <summary>
		/// Removes the outline from the list before destroying its objects, so picking and
		/// rendering stop using it.
		/// </summary>
		private void DestroyOutline(ControlOutline controlOutline)
		{
			Logger.Log("Destroy outline : " + controlOutline.Manipulator.Name + "\n");
			
			m_controlOutlines.Remove(controlOutline);
			
			controlOutline.Destroy();
		}

		/// <summary>
		/// On a double click inside the edited outline: on an edge it inserts a controller at the
		/// hit position right after the edge's start and selects it, so edge 2 gives index 3. On a
		/// point it removes that point if more than three controllers remain. On an opening whose
		/// node is a ModifiableItem it shows that item in the inspector and enters EditWallOpening.
		/// With no edited outline, a double click on a selected outline starts editing it.
		/// </summary>
		private void OnDoubleClick()
		{
			if( m_editedOutline != null )
			{
				if( m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.Edge )
				{
				    int edgePointIndex = m_editedOutline.GetEdgeIndex(m_controlOutlineHitInfo.InterControlEdge);

				    Logger.Log("Insert controller at : " + (edgePointIndex + 1).ToString() + "\n");
                    
					m_commandManager.SetCommand<AddControlOutlineManipulatorControllerCommand>(m_editedOutline.Manipulator, edgePointIndex + 1, m_controlOutlineHitInfo.inter);

					SelectShape(m_editedOutline.ControlPoints[edgePointIndex + 1]);
				}
				else if( m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.Point )
				{
					if( m_editedOutline.Manipulator.Controllers.Count > 3 )
					{
						m_commandManager.SetCommand<RemoveManipulatorControllerCommand>(m_editedOutline.Manipulator, m_editedOutline.Manipulator.GetControllerIndex(m_controlOutlineHitInfo.InterControlPoint.ManipulatorController));

						SelectShape(null);
					}
				}
				else if( m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.Opening )
				{
					ModifiableItem modifiableItem = m_controlOutlineHitInfo.InterControlOpening.AttachedNode as ModifiableItem;
					
					if( modifiableItem != null )
					{
						m_selectedOpeningLineRenderer.IsEnabled = false;
						
						(m_model.Item as ModifiableItem).OverrideInspectItem(modifiableItem, true);
						
						CurrentEditionMode = EditionMode.EditWallOpening;
					}
				}
			}
			else if( m_selectedShape != null && (m_selectedShape is ControlOutline) )
			{
				EditOutline(m_selectedShape as ControlOutline);
			}
		}
		
		/// <summary>
		/// Selects the shape recorded at mouse-down and prepares it for dragging. An opening
		/// switches to MoveWallOpening and takes the wall hit point as its drag origin. A point or
		/// edge needs an edited outline, otherwise it logs an error and no drag starts. The
		/// adjacent edges' measures are shown when the outline does not already show all of them.
		/// </summary>
		private void BeginDrag()
		{
		    Logger.Log("Begin drag  pick pos : " + m_pickPosition.ToString() + "\n");
		    
		    m_onDragBeginPickPosition = m_pickPosition;
		    
		    m_onDragBeginShapeIndex = -1;
		    

			SelectShape(m_onClickPickedControlShape);
			
			if( m_selectedShape != null )
			{
				if( m_selectedShape is ControlOpening )
				{
					CurrentEditionMode = EditionMode.MoveWallOpening;

					// The opening is dragged on its wall plane, so its origin is the hit point on
					// the opening, not the outline plane position.
					m_onDragBeginPickPosition = m_controlOutlineHitInfo.inter;

					(m_selectedShape as ControlOpening).ControlWall.ShowLines(true, ControlWall.selectedWallLineColor, ControlWall.selectedWallLinePixelWidth);
					
                    m_selectedOpeningLineRenderer.IsEnabled = false;
				}
				else if( m_selectedShape is ControlPoint )
				{
    				if( m_editedOutline != null )
    				{
                        m_onDragBeginShapeIndex = m_editedOutline.GetPointIndex(m_selectedShape as ControlPoint);
                        
                        
                        // Point i starts edge i and ends the previous edge, which wraps around.
                        // With five points, point 0 shows edges 0 and 4.
                        int previousPointIndex = m_onDragBeginShapeIndex - 1;
                        
                    	if( previousPointIndex < 0 )
                    	{
                    		previousPointIndex = m_editedOutline.ControlPoints.Count - 1;
                        }
                        
                        if( !m_editedOutline.GUIShowEdgeMeasures )
                        {
						    m_editedOutline.ControlEdges[m_onDragBeginShapeIndex].ToggleMeasure(true);
						    m_editedOutline.ControlEdges[previousPointIndex].ToggleMeasure(true);
						}
    				}
    				else
    				{
    				    Logger.LogError("BeginDrag point  edited outline is undefined\n");
    				    return;
    				}
				}
				else if( m_selectedShape is ControlEdge )
				{
    				if( m_editedOutline != null )
    				{
                        m_onDragBeginShapeIndex = m_editedOutline.GetEdgeIndex(m_selectedShape as ControlEdge);
                        
                        // The edges on both sides of edge i wrap around the outline. With five
                        // points, edge 4 uses edges 3 and 0, and edge 0 uses edges 4 and 1.
                        int previousPointIndex = m_onDragBeginShapeIndex - 1;
                        
                    	if( previousPointIndex < 0 )
                    	{
                    		previousPointIndex = m_editedOutline.ControlPoints.Count - 1;
                        }
                        
                        int nextPointIndex = m_onDragBeginShapeIndex + 1;
                        
                        if( nextPointIndex >= m_editedOutline.ControlPoints.Count )
                        {
                            nextPointIndex = 0;
                        }
                        
                        if( !m_editedOutline.GUIShowEdgeMeasures )
                        {
						    m_editedOutline.ControlEdges[previousPointIndex].ToggleMeasure(true);
						    m_editedOutline.ControlEdges[nextPointIndex].ToggleMeasure(true);
						}

						(m_selectedShape as ControlEdge).ToggleMeasure(true);
    				}
    				else
    				{
    				    Logger.LogError("BeginDrag point  edited outline is undefined\n");
    				    return;
    				}
				}
				
				// Set only after a valid target was found. The early returns above leave it false,
				// so UpdateDrag is not called for them.
				m_isDragEnabled = true;
				
				m_selectedShape.OnDragBegin();
			}
		}
		
		/// <summary>
		/// Moves the selected shape by the total offset from the drag start, then snaps it. A point
		/// snaps to other points. An edge snaps its start, or failing that its end, and moves the
		/// other end by the same correction so the edge keeps its shape. A whole outline moves by
		/// the first point of any other outline that one of its points reaches. An opening snaps to
		/// the other openings on its wall.
		/// </summary>
		private void UpdateDrag()
		{
			if( m_selectedShape != null )
			{
				m_selectedShape.DragMove(m_pickPosition - m_onDragBeginPickPosition);
				
				// Snap moved control points
				if( m_selectedShape is ControlPoint )
				{
					TrySnapToPoint(m_editedOutline, m_selectedShape as ControlPoint, null);
					
					if( m_editedOutline != null )
					{
						m_editedOutline.UpdateTransform();
						m_editedOutline.UpdateMesh();
                	}
				}
				else if( m_selectedShape is ControlEdge )
				{
					ControlEdge controlEdge = m_selectedShape as ControlEdge;
				
                    var startSnapPosition = controlEdge.Start.WorldPosition;
                    
					if( TrySnapToPoint(m_editedOutline, controlEdge.Start, controlEdge.End) )
					{
                        controlEdge.End.WorldPosition += controlEdge.Start.WorldPosition - startSnapPosition;
					}
					else
					{
                        var endSnapPosition = controlEdge.End.WorldPosition;
                        
						if( TrySnapToPoint(m_editedOutline, controlEdge.End, controlEdge.Start) )
						{
						    controlEdge.Start.WorldPosition += controlEdge.End.WorldPosition - endSnapPosition;
						}
					}
					
					if( m_editedOutline != null )
					{
						m_editedOutline.UpdateTransform();
						m_editedOutline.UpdateMesh();
                	}
				}
				else if( m_selectedShape is ControlOutline )
				{
					ControlOutline controlOutline = m_selectedShape as ControlOutline;
					
					List<ControlPoint> controlPoints = controlOutline.ControlPoints;

					// Try to snap all outline points
					for(int i = 0, iCount = controlPoints.Count; i < iCount; ++i )
					{
						ControlPoint controlPoint = controlPoints[i];
                    
                        var snappedPosition = controlPoint.WorldPosition;
                        
						ControlOutline snapOutline;
						// Points are tried in order and the first that snaps fixes the offset; the
						// rest of the outline follows it and the loop stops, so at most one snap
						// applies per frame.
						if( TrySnapOutlinePoint(controlPoint, controlOutline, out snapOutline) )
						{
						    // Move all other outline points
						    
                            Vector3 snapDisplacement = controlPoint.WorldPosition - snappedPosition;
                            
                            for(int j = 0, jCount = controlPoints.Count; j < jCount; ++j )
                            {
                                ControlPoint controlPointToMove = controlPoints[j];
                                
                                if( controlPointToMove != controlPoint )
                                {
                                    controlPointToMove.WorldPosition += snapDisplacement;
                                }
                            }

						    break;
						}
					}

					controlOutline.UpdateTransform();
					controlOutline.UpdateMesh();
				}
				else if( m_selectedShape is ControlOpening )
				{
					ControlOpening controlOpening = (ControlOpening)m_selectedShape;
					
					TrySnapOpening(controlOpening, controlOpening.ControlWall);

					(m_selectedShape as ControlOpening).OnNodePositionChanged();
					
					if( m_editedOutline != null )
					{
						m_editedOutline.UpdateMesh();
                	}
				}
			}
		}
		
		/// <summary>
		/// Ends a drag by turning the move into commands. The shape's dragged position is read
		/// before OnDragEnd, which can move the shape again: the outline and edge branches measure
		/// that move as before minus after. A dragged point that lands on another point of the
		/// outline removes its own controller and so merges the two points. In every case the
		/// outline is rebuilt and the snap spheres are hidden.
		/// </summary>
		private void EndDrag()
		{
			Logger.Log("End drag\n");
			
			m_isDragEnabled = false;
			
			if( m_selectedShape != null )
			{
				if( m_selectedShape is ControlPoint )
				{
					ControlPoint controlPoint = m_selectedShape as ControlPoint;
					
					Vector3 dragEndPointWorldPosition = controlPoint.WorldPosition;
					
					int controlPointIndex = m_editedOutline.Manipulator.GetControllerIndex(controlPoint.ManipulatorController);
					
					controlPoint.OnDragEnd();
					
					if( m_editedOutline.FindOverlappingPoint(controlPointIndex, dragEndPointWorldPosition) )
					{
						m_commandManager.SetCommand<RemoveManipulatorControllerCommand>(m_editedOutline.Manipulator, controlPointIndex);
						
						SelectShape(null);
						
						m_editedOutline.UpdateTransform();
						m_editedOutline.UpdateMesh();
						
						UpdatePicking();
					}
					else
					{
    					// The command receives the position captured before OnDragEnd, so the
    					// dragged place becomes an undoable change.
    					m_commandManager.SetCommand<SetTranslateControllerPositionCommand>(m_editedOutline.Manipulator, controlPointIndex, dragEndPointWorldPosition);
    					
    					int previousPointIndex = controlPointIndex - 1;
    					
                    	if( previousPointIndex < 0 )
                    	{
                    		previousPointIndex = m_editedOutline.ControlPoints.Count - 1;
                        }
                        
                        if( !m_editedOutline.GUIShowEdgeMeasures )
                        {
						    m_editedOutline.ControlEdges[controlPointIndex].ToggleMeasure(false);
						    m_editedOutline.ControlEdges[previousPointIndex].ToggleMeasure(false);
						}
					}
				}
				else if( m_selectedShape is ControlOutline )
				{
					ControlOutline controlOutline = m_selectedShape as ControlOutline;
					
					// The offset is the first point's position before OnDragEnd minus its position
					// after, and all controllers are then translated by it. A first point at (3,
					// 0, 2) before and (1, 0, 2) after gives (2, 0, 0).
					Vector3 deltaPosition = controlOutline.FirstControlPoint.WorldPosition;
					
					controlOutline.OnDragEnd();
					
					deltaPosition -= controlOutline.FirstControlPoint.WorldPosition;
					
					m_commandManager.SetCommand<SetTranslateControllersOffsetCommand>(controlOutline.Manipulator, deltaPosition, 0, controlOutline.Manipulator.Controllers.Count);
					
					controlOutline.UpdateTransform();
					controlOutline.UpdateMesh();
				}
				else if( m_selectedShape is ControlEdge )
				{
					ControlEdge controlEdge = m_selectedShape as ControlEdge;
					
					Vector3 deltaPosition = controlEdge.Start.WorldPosition;

					controlEdge.OnDragEnd();
					
					deltaPosition -= controlEdge.Start.WorldPosition;
		
					int onBeginDragEdgeStartControlIndex = m_editedOutline.GetPointIndex(controlEdge.Start);
                    int controllerIndexToTranslate = -1;
                    
                    // If the edge's start still has its drag-start index, the two controllers from
                    // its start index are translated; otherwise translation begins at the end
                    // point's controller index.
                    if( onBeginDragEdgeStartControlIndex == m_onDragBeginShapeIndex )
                    {
                        controllerIndexToTranslate = m_editedOutline.Manipulator.GetControllerIndex(controlEdge.Start.ManipulatorController);
                    }
                    else
                    {
                        controllerIndexToTranslate = m_editedOutline.Manipulator.GetControllerIndex(controlEdge.End.ManipulatorController);
                    }
					
					m_commandManager.SetCommand<SetTranslateControllersOffsetCommand>(m_editedOutline.Manipulator, deltaPosition, controllerIndexToTranslate, 2);
					
					int previousPointIndex = onBeginDragEdgeStartControlIndex - 1;
					
                	if( previousPointIndex < 0 )
                	{
                		previousPointIndex = m_editedOutline.ControlPoints.Count - 1;
                    }
                    
                    int nextPointIndex = onBeginDragEdgeStartControlIndex + 1;
                    
                    if( nextPointIndex >= m_editedOutline.ControlPoints.Count )
                    {
                        nextPointIndex = 0;
                    }
                    
                    if( !m_editedOutline.GUIShowEdgeMeasures )
                    {
					    m_editedOutline.ControlEdges[previousPointIndex].ToggleMeasure(false);
					    m_editedOutline.ControlEdges[nextPointIndex].ToggleMeasure(false);
					}

					(m_selectedShape as ControlEdge).ToggleMeasure(true, true);
				}
				else if( m_selectedShape is ControlOpening )
				{
					CurrentEditionMode = EditionMode.Default;

					ControlOpening controlOpening = m_selectedShape as ControlOpening;
					// The anchor is read before OnDragEnd so the command knows the opening's
					// position at the start of the drag.
					Vector3 startPosition = controlOpening.AttachedNode.GetAnchor();
					controlOpening.OnDragEnd();
					m_commandManager.SetCommand<SetModeledPosOpeningPositionCommand>(m_model.Item, controlOpening.ControlWall.ControlOutline.Manipulator, controlOpening.AttachedNode, startPosition);
				    
				    controlOpening.ControlWall.ShowLines( true, ControlWall.editedWallLineColor, ControlWall.editedWallLinePixelWidth);
				    
                    m_selectedOpeningLineRenderer.IsEnabled = true;
                    
                    UpdateOpeningLineRenderer(m_selectedOpeningLineRenderer, controlOpening);

				}
				else
				{
					m_selectedShape.OnDragEnd();
				}
			}
			
			if( m_editedOutline != null )
			{
				m_editedOutline.UpdateTransform();
				m_editedOutline.UpdateMesh();
        	}
        	
			if( m_feedbackSnapPointOnX.IsVisible )
			{
				m_feedbackSnapPointOnX.IsVisible = false;
			}
			if( m_feedbackSnapPointOnZ.IsVisible )
			{
				m_feedbackSnapPointOnZ.IsVisible = false;
			}
		}
		
		/// <summary>
		/// Aligns a dragged opening with another opening on the same wall, using wall-local
		/// coordinates. Each opening is reduced to its (max x, max y) and (min x, min y) corners,
		/// and every corner pair is compared. The first difference under the pixel threshold on x
		/// moves the opening along the wall's right vector, and the first on y moves it along the
		/// wall's up vector. For example, a corner x difference of 0.02 with a threshold of 0.03
		/// shifts the opening by -0.02 along the wall. It returns once both axes have snapped.
		/// </summary>
		private void TrySnapOpening(ControlOpening controlOpening, ControlWall controlWall)
		{
		    if( !m_isSnapEnabled )
		    {
		        return;
		    }
		
            if( controlWall.HasOpenings )
            {
	            // Snapping needs a second opening; a wall with one opening leaves the dragged one
	            // where it is.
	            if( controlWall.ControlOpenings.Count > 1 )
	            {
	                Vector3 openingCenter = controlOpening.AttachedNode.GetCenter();
                    
                    float snapThresholdX = MiscUtils.WorldSnapThresholdAtPoint(openingCenter, Vector3.right, m_snapPixelThreshold, m_camera);
                    float snapThresholdY = MiscUtils.WorldSnapThresholdAtPoint(openingCenter, Vector3.up, m_snapPixelThreshold, m_camera);
	                
	                ControlOpening snappedOpeningOnX = null;
	                ControlOpening snappedOpeningOnY = null;
	                
	                Vector3 wallWorldRightVector = controlWall.LocalToWorldMatrix * Vector3.right;
	                Vector3 wallWorldUpVector = controlWall.LocalToWorldMatrix * Vector3.up;
	                
	                Vector3 openingWallSpaceCenter = controlWall.WorldToLocalMatrix * openingCenter;
	                
	                // Compute control opening extents and their planes, right and up so there are four planes
	                Vector3 openingExtents = controlOpening.AttachedNode.GetExtents();
	                Vector2[] openingPlanes = new Vector2[]{ new Vector2(openingWallSpaceCenter.x + openingExtents.x, openingWallSpaceCenter.y + openingExtents.y), new Vector2(openingWallSpaceCenter.x - openingExtents.x, openingWallSpaceCenter.y - openingExtents.y)  };

	                for (int i = 0, iCount = controlWall.ControlOpenings.Count; i < iCount; ++i)
		            {
						ControlOpening otherControlOpening = controlWall.ControlOpenings[i];

                        if( otherControlOpening == controlOpening )
                        {
                            continue;
                        }
                        
		                Vector3 otherOpeningCenter = controlWall.WorldToLocalMatrix * otherControlOpening.AttachedNode.GetCenter();
		                
		                Vector3 otherOpeningExtents = otherControlOpening.AttachedNode.GetExtents();
		                
		                Vector2[] otherOpeningPlanes = new Vector2[]{ new Vector2(otherOpeningCenter.x + otherOpeningExtents.x, otherOpeningCenter.y + otherOpeningExtents.y), new Vector2(otherOpeningCenter.x - otherOpeningExtents.x, otherOpeningCenter.y - otherOpeningExtents.y)  };
		                
		                // Try to snap all extents planes
		                for(int j = 0; j < 2; ++j )
		                {
		                    Vector2 openingPlane = openingPlanes[j];
		                    
		                    for(int k = 0; k < 2; ++k )
		                    {
		                        Vector2 otherOpeningPlane = otherOpeningPlanes[k];
		                        
		                        Vector2 planeDelta = openingPlane - otherOpeningPlane;

		                        if( (snappedOpeningOnX == null) && (Mathf.Abs(planeDelta.x) < snapThresholdX) )
		                        {
		                            controlOpening.AttachedNode.Transform.position -= planeDelta.x * wallWorldRightVector;
		                            
		                            snappedOpeningOnX = otherControlOpening;
		                        }
		                        
		                        if( (snappedOpeningOnY == null) && (Mathf.Abs(planeDelta.y) < snapThresholdY) )
		                        {
		                            controlOpening.AttachedNode.Transform.position -= planeDelta.y * wallWorldUpVector;
		                            
		                            snappedOpeningOnY = otherControlOpening;
		                        }
		                        
		                        if( (snappedOpeningOnX != null) && (snappedOpeningOnY != null) )
		                        {
		                            return;
		                        }
		                    }
		                }
		            }
		        }
            }
		}
		
		/// <summary>
		/// Moves the effector exactly onto the first point, of any outline except the ignored one,
		/// that lies within the X and Z pixel thresholds, and reports that point's outline.
		/// Outlines are scanned in list order and points in outline order, so the first match wins,
		/// not the closest. It returns false and leaves the effector in place when nothing is in
		/// range.
		/// </summary>
		private bool TrySnapOutlinePoint(ControlPoint effectorPoint, ControlOutline ignoreOutline, out ControlOutline snapOutline)
		{
			snapOutline = null;

			if( !m_isSnapEnabled || (m_controlOutlines.Count == 0) )
			{
				return false;
			}

			Vector3 effectorWorldPosition = effectorPoint.WorldPosition;
			float snapThresholdX = MiscUtils.WorldSnapThresholdAtPoint(effectorWorldPosition, Vector3.right, m_snapPixelThreshold, m_camera);
			float snapThresholdZ = MiscUtils.WorldSnapThresholdAtPoint(effectorWorldPosition, Vector3.forward, m_snapPixelThreshold, m_camera);
			
			for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
			{
				ControlOutline controlOutline = m_controlOutlines[i];
				
				if( controlOutline == ignoreOutline )
				{
					continue;
				}

				List<ControlPoint> controlPoints = controlOutline.ControlPoints;

				if((controlPoints == null) || (controlPoints.Count == 0))
				{
					continue;
				}

				Vector3 effectorDelta;
				
				for(int j = 0, jCount = controlPoints.Count; j < jCount; ++j )
				{
					ControlPoint controlPoint = controlPoints[j];
					Vector3 controlPointWorldPosition = controlPoint.WorldPosition;
					
					effectorDelta = effectorWorldPosition - controlPointWorldPosition;

					if( (Mathf.Abs(effectorDelta.x) <= snapThresholdX) && (Mathf.Abs(effectorDelta.z) <= snapThresholdZ) )
					{
						effectorPoint.WorldPosition -= effectorDelta;
						
						snapOutline = controlOutline;
						
						return true;
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// Snaps the effector separately on world X and Z to the points of every outline, skipping
		/// the effector and the ignored point. For each axis the smallest difference within the
		/// threshold wins, a tie goes to the point closer in full 3D distance, and while drawing
		/// the drawn outline's first point always wins when in range. The effector then moves by
		/// both corrections, and ruler lines and spheres show the points it aligned with. It
		/// returns true when at least one axis snapped.
		/// </summary>
		private bool TrySnapToPoint(ControlOutline effectorOutline, ControlPoint effectorPoint, ControlPoint ignoredPoint)
		{
			if( !m_isSnapEnabled || (m_controlOutlines.Count == 0) )
			{
				return false;
			}

			Vector3 effectorWorldPosition = effectorPoint.WorldPosition;
			float snapThresholdX = MiscUtils.WorldSnapThresholdAtPoint(effectorWorldPosition, Vector3.right, m_snapPixelThreshold, m_camera);
			float snapThresholdZ = MiscUtils.WorldSnapThresholdAtPoint(effectorWorldPosition, Vector3.forward, m_snapPixelThreshold, m_camera);
			// Each axis starts at infinity, so the tie test, which reads the current snap point,
			// can only pass once that axis already has a point.
			Vector2 minSnapDelta = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
			Vector3 snapWorldPositionDelta = Vector3.zero;
			
			m_snapPointOnX = null;
			m_snapPointOnZ = null;
			
			ControlOutline snapOutline = null;

			for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
			{
				ControlOutline controlOutline = m_controlOutlines[i];

				List<ControlPoint> controlPoints = controlOutline.ControlPoints;

				if((controlPoints == null) || (controlPoints.Count == 0))
				{
					continue;
				}

				Vector3 controlPointWorldPositionDelta;
				float deltaX, deltaZ;
				for(int j = 0, jCount = controlPoints.Count; j < jCount; ++j )
				{
					ControlPoint controlPoint = controlPoints[j];

					if( (controlPoint == effectorPoint) || (controlPoint == ignoredPoint) )
					{
						continue;
					}

					Vector3 controlPointWorldPosition = controlPoint.WorldPosition;
					
					controlPointWorldPositionDelta = effectorWorldPosition - controlPointWorldPosition;
					
					deltaX = Mathf.Abs(controlPointWorldPositionDelta.x);
					deltaZ = Mathf.Abs(controlPointWorldPositionDelta.z);

					if( deltaX <= snapThresholdX )
					{
						if( (deltaX < minSnapDelta.x) || (deltaX >= minSnapDelta.x - Mathf.Epsilon && deltaX <= minSnapDelta.x + Mathf.Epsilon && controlPointWorldPositionDelta.sqrMagnitude < (m_snapPointOnX.WorldPosition - effectorWorldPosition).sqrMagnitude) ||
							((CurrentEditionMode == EditionMode.DrawOutline) && (controlPoint == effectorOutline.FirstControlPoint)) )
						{
							m_snapPointOnX = controlPoint;
							minSnapDelta.x = deltaX;
							snapWorldPositionDelta.x = -controlPointWorldPositionDelta.x;
                            snapOutline = controlOutline;
						}
					}

					if( deltaZ <= snapThresholdZ )
					{
						if( (deltaZ < minSnapDelta.y) || (deltaZ >= minSnapDelta.y - Mathf.Epsilon && deltaZ <= minSnapDelta.y + Mathf.Epsilon && controlPointWorldPositionDelta.sqrMagnitude < (m_snapPointOnZ.WorldPosition - effectorWorldPosition).sqrMagnitude ||
							((CurrentEditionMode == EditionMode.DrawOutline) && (controlPoint == effectorOutline.FirstControlPoint))) )
						{
							m_snapPointOnZ = controlPoint;
							minSnapDelta.y = deltaZ;
							snapWorldPositionDelta.z = -controlPointWorldPositionDelta.z;
                            snapOutline = controlOutline;
						}
					}
				}
			}

			// While drawing, a snap on both axes to one point of the drawn outline other than the
			// first would stack two points. The call then returns false without moving the
			// effector or updating the feedback.
			if( (CurrentEditionMode == EditionMode.DrawOutline) && (m_snapPointOnX != null) && (m_snapPointOnX != effectorOutline.FirstControlPoint) && (m_snapPointOnX == m_snapPointOnZ) && (snapOutline == effectorOutline) )
			{
				return false;
			}

			// Example: an effector at (1.02, 0, 2.5), point A at (1.0, 0, 0) within the X
			// threshold and point B at (3, 0, 2.49) within the Z threshold give a correction of
			// (-0.02, 0, -0.01), moving the effector to (1.0, 0, 2.49).
			effectorPoint.WorldPosition += snapWorldPositionDelta;
			effectorWorldPosition = effectorPoint.WorldPosition;

			if( m_snapPointOnX != null )
			{
			    // DrawUtils.DrawLine is called every frame the snap holds, so the rulers follow
			    // the effector.
			    DrawUtils.DrawLine(effectorWorldPosition, m_snapPointOnX.WorldPosition, m_snapRulersColor, true);

                if( !m_feedbackSnapPointOnX.IsVisible )
				{
					m_feedbackSnapPointOnX.IsVisible = true;
				}
				m_feedbackSnapPointOnX.WorldPosition = m_snapPointOnX.WorldPosition;
				m_feedbackSnapPointOnX.Radius = MiscUtils.GetWorldSizeFromPixelSizeAtPoint(m_feedbackSnapPointOnX.WorldPosition, m_pointPixelRadius, m_camera);
            }
            else
            {
				if( m_feedbackSnapPointOnX.IsVisible )
				{
					m_feedbackSnapPointOnX.IsVisible = false;
				}
            }
            
			if( m_snapPointOnZ != null )
			{
				DrawUtils.DrawLine(effectorWorldPosition, m_snapPointOnZ.WorldPosition, m_snapRulersColor, true);

				if( !m_feedbackSnapPointOnZ.IsVisible )
				{
					m_feedbackSnapPointOnZ.IsVisible = true;
				}
				m_feedbackSnapPointOnZ.WorldPosition = m_snapPointOnZ.WorldPosition;
				m_feedbackSnapPointOnZ.Radius = MiscUtils.GetWorldSizeFromPixelSizeAtPoint(m_feedbackSnapPointOnZ.WorldPosition, m_pointPixelRadius, m_camera);
			}
			else
			{
				if( m_feedbackSnapPointOnZ.IsVisible )
				{
					m_feedbackSnapPointOnZ.IsVisible = false;
				}
			}
			
			if( (m_snapPointOnX != null) || (m_snapPointOnZ != null) )
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Switches which outline is edited. The old edited outline hides its points and restores
		/// its walls' default lines. The new one shows points and thicker lines, and its wall lines
		/// are drawn on top. While any outline is edited the others fade and hide their lines, and
		/// passing null brings every outline back to normal.
		/// </summary>
		private void EditOutline(ControlOutline outlineToEdit)
		{
		    Logger.Log("EditOutline  current : " + (m_editedOutline != null ? m_editedOutline.Transform.name : "undefined") +
                       "  next : " + (outlineToEdit != null ? outlineToEdit.Transform.name : "undefined") + "\n");
		    
			for(int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i )
			{
				ControlOutline controlOutline = m_controlOutlines[i];
				
				if( m_editedOutline == controlOutline )
				{
					m_editedOutline.ShowPoints = false;
					m_editedOutline.ShowLines(outlineToEdit == null, m_lineColor, m_linePixelWidth);
					
					List<ControlWall> controlWalls = m_editedOutline.ControlWalls;

					for (int j = 0, jCount = controlWalls.Count; j < jCount; ++j)
					{
						SetWallDefaultLinesState(controlWalls[j]);
					}

					controlOutline.Fade = outlineToEdit != null;
				}
				else if( controlOutline == outlineToEdit )
				{
					controlOutline.ShowPoints = true;
	                controlOutline.ShowLines(true, m_lineColor, m_selectedLinePixelWidth);
	                
		            List<ControlWall> controlWalls = controlOutline.ControlWalls;
		            
		            for (int j = 0, jCount = controlWalls.Count; j < jCount; ++j)
		            {
		                ControlWall wall = controlWalls[j];
		                wall.ShowLines(true, ControlWall.editedWallLineColor, ControlWall.editedWallLinePixelWidth);
		                wall.LinesOverlay = true;
		            }
		            
        			if( controlOutline.Fade )
        			{
        				controlOutline.Fade = false;
        			}
				}
				else
				{
					controlOutline.ShowLines(outlineToEdit == null, m_lineColor, m_linePixelWidth);
    				controlOutline.Fade = outlineToEdit != null;
				}
			}
			
			m_editedOutline = outlineToEdit;
		}

		/// <summary>
		/// Selects from the last pick on mouse release. With no edited outline, it selects the
		/// outline under the cursor, or clears the selection when there is none. With an edited
		/// outline, a click that hits no part of it and is not on it ends editing, then the hit
		/// point, edge or opening is selected, and otherwise the picked outline.
		/// </summary>
		private void TrySelectShape()
		{
		    Logger.Log("TrySelectShape  edited outline : " + (m_editedOutline != null ? m_editedOutline.Transform.name : "undefined") + "\n");
		    
			if( m_editedOutline == null )
			{
				SelectShape(m_pickedControlOutline);
			}
			else
			{
				if( (m_editedOutline != m_pickedControlOutline) && (m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.None) )
				{
					EditOutline(null);
				}

				switch (m_controlOutlineHitInfo.intersectionType)
				{
					case OutlineIntersectionType.Point:
					    Logger.Log("Try select point\n");
					    SelectShape(m_controlOutlineHitInfo.interControlShape);
					    break;
					case OutlineIntersectionType.Edge:
					    Logger.Log("Try select edge\n");
					    SelectShape(m_controlOutlineHitInfo.interControlShape);
					    break;
					case OutlineIntersectionType.Opening:
					    Logger.Log("Try select opening\n");
					    SelectShape(m_controlOutlineHitInfo.interControlShape);
					    break;
					default:
					    Logger.Log("Try select default : control outline\n");
					    SelectShape(m_pickedControlOutline);
					    break;
				}
			}
		}
		
		/// <summary>
		/// Moves the selection to another shape, or to none. Selecting the current shape again does
		/// nothing. The previous shape's feedback and inspector override are removed first. The new
		/// shape then gets its own feedback, and an edge or outline is also shown in the item
		/// inspector.
		/// </summary>
		private void SelectShape(ControlShape controlShape)
		{
			if( m_selectedShape == controlShape )
			{
				return;
			}
			
			Logger.Log("Select shape type : " + (controlShape != null ? controlShape.GetType().ToString() : "undefined") + "\n");

			#region Selected visibity

			if( m_selectedShape != null )
			{
				m_selectedShape.IsSelected = false;
				
				if( m_selectedShape is ControlPoint )
				{
					m_selectedPoint.IsVisible = false;
				}
				else if( m_selectedShape is ControlEdge )
				{
					m_selectedEdgeLineRenderer.IsEnabled = false;
					
		            ControlEdge controlEdge = m_selectedShape as ControlEdge;

		            if( !controlEdge.ControlOutline.GUIShowEdgeMeasures )
		            {
		                controlEdge.ToggleMeasure(false);
		            }
		            
                    (m_model.Item as ModifiableItem).OverrideInspectObjects(new object[]{controlEdge}, false);
				}
				else if( m_selectedShape is ControlOpening )
				{
					m_selectedOpeningLineRenderer.IsEnabled = false;
					
					ControlOpening controlOpening = m_selectedShape as ControlOpening;
					
					// Leaving an opening whose item was inspected in EditWallOpening mode gives
					// the inspector back to this item and returns to Default mode.
					ModifiableItem attachedItem = controlOpening.AttachedNode as ModifiableItem;
					
					if( (attachedItem != null) &&  (CurrentEditionMode == EditionMode.EditWallOpening) )
					{
                        (m_model.Item as ModifiableItem).OverrideInspectItem(attachedItem, false);
                        
						CurrentEditionMode = EditionMode.Default;
					}
				}
				else if( m_selectedShape is ControlOutline )
				{
				    ControlOutline controlOutline = m_selectedShape as ControlOutline;
				    // A deselected outline returns to normal line color, keeping the thicker width
				    // if it is the edited one.
				    controlOutline.ShowLines(true, m_lineColor, m_editedOutline == controlOutline ? m_selectedLinePixelWidth : m_linePixelWidth);
					
                    (m_model.Item as ModifiableItem).OverrideInspectObjects(new object[]{m_selectedShape as ControlOutline}, false);
				}
			}
			
			#endregion

            m_selectedShape = controlShape;
            
			if( m_selectedShape != null )
            {
                m_selectedShape.IsSelected = true;
                				
				if( m_selectedShape is ControlPoint )
				{
					ControlPoint controlPoint = m_selectedShape as ControlPoint;

					m_selectedPoint.WorldPosition = controlPoint.WorldPosition;
					m_selectedPoint.IsVisible = true;
				}
				else if( m_selectedShape is ControlEdge )
				{
					ControlEdge controlEdge = m_selectedShape as ControlEdge;
					m_selectedEdgeLineRenderer.IsEnabled = true;
					
					List<Vector3> vertices = new List<Vector3>(){ controlEdge.Start.WorldPosition, controlEdge.End.WorldPosition };
                    m_selectedEdgeLineRenderer.UpdateMesh(vertices, false);
                    
		            controlEdge.ToggleMeasure(true, true);
                    (m_model.Item as ModifiableItem).OverrideInspectObjects(new object[]{controlEdge}, true);
				}
				else if( m_selectedShape is ControlOpening )
				{
                    m_selectedOpeningLineRenderer.IsEnabled = true;

					ControlOpening controlOpening = m_selectedShape as ControlOpening;

                    UpdateOpeningLineRenderer(m_selectedOpeningLineRenderer, controlOpening);
				}
				else if( m_selectedShape is ControlOutline )
				{
                    ControlOutline controlOutline = m_selectedShape as ControlOutline;
				    controlOutline.ShowLines(true, m_selectedLineColor, m_selectedLinePixelWidth);
                    (m_model.Item as ModifiableItem).OverrideInspectObjects(new object[]{controlOutline}, true);
				}
				else
				{
					if( m_selectedPoint.IsVisible )
					{
						m_selectedPoint.IsVisible = false;
					}
					if( m_selectedEdgeLineRenderer.IsEnabled )
					{
						m_selectedEdgeLineRenderer.IsEnabled = false;
					}
					if( m_selectedOpeningLineRenderer.IsEnabled )
					{
						m_selectedOpeningLineRenderer.IsEnabled = false;
					}
				}
			}
			else
			{
				if( m_selectedPoint.IsVisible )
				{
					m_selectedPoint.IsVisible = false;
				}
				if( m_selectedEdgeLineRenderer.IsEnabled )
				{
					m_selectedEdgeLineRenderer.IsEnabled = false;
				}
				if( m_selectedOpeningLineRenderer.IsEnabled )
				{
					m_selectedOpeningLineRenderer.IsEnabled = false;
				}
			}
		}
		
		#endregion

		#region Wall openings handling
		
		/// <summary>
		/// State kept while an opening item loads: the item id, the loading icon whose presence
		/// marks a pending load, the target wall and its outline.
		/// </summary>
		private string m_wallOpeningToImportItemId;
		private GameObject m_loadOpeningIcon;
		private ControlOutline m_editedWallParentControlOutline;
		private ControlWall m_editedControlWall;
		
		/// <summary>
		/// Gets ready to place an opening item with the given id on the next wall click. A second
		/// call while an item is still loading is ignored. Camera modes are turned off, and the
		/// selection is cleared before entering AddWallOpening.
		/// </summary>
		public void BeginAddWallOpening(string itemExtId)
		{
			if( m_loadOpeningIcon != null )
			{
				return;
			}
			
			Logger.Log("BeginAddWallOpening create item : " + itemExtId + "\n");
			
			UIMainController.Instance.Cursor.SetCursor("createItem");
            
            if( m_cameraController != null )
            {
                m_cameraController.DisableAllCameraModes();
            }
			
			m_wallOpeningToImportItemId = itemExtId;
			
			if( CurrentEditionMode != EditionMode.AddWallOpening )
			{
				SetDefaultMode();
				
				CurrentEditionMode = EditionMode.AddWallOpening;
			}
		}
		
		/// <summary>
		/// Places a loading icon and starts loading the opening item at the picked wall point. If
		/// the item has no composite parent, a composite root item is created first. It takes the
		/// item's parent and local pose, and the item moves under it with an identity local pose,
		/// so the item stays in place in the world. The opening item loads asynchronously and
		/// OnWallOpeningItemLoadedCallback finishes the job.
		/// </summary>
		private void CreateWallOpeningItem()
		{
			CurrentEditionMode = EditionMode.Default;
			
			m_loadOpeningIcon = UIMainController.Instance.LoadingWheelController.Create(m_pickPosition);
			
			if( m_parentCompositeItem == null )
			{
				GameObject compositeObject = new GameObject("composite3d");
				DummyLibItem dummyLibItem = compositeObject.AddComponent<DummyLibItem>();
				DummyLibItemModel dummyLibItemModel = new DummyLibItemModel();
				dummyLibItemModel.IsCompositeBreakable = false;
				dummyLibItemModel.IsKnownComposite3DItem = true;
				dummyLibItemModel.IsPOSWithOpening = true;
				
				dummyLibItem.AddOnLoadedCallback(OnCompositeRootItemLoadedCallback);

				dummyLibItem.Init(-1, dummyLibItemModel);

				// Assign item parent to new composite3d item parent
				dummyLibItem.Parent = m_model.Item.Parent;
				
				dummyLibItem.Transform.localPosition = m_model.Item.Transform.localPosition;
				dummyLibItem.Transform.localRotation = m_model.Item.transform.localRotation;

				// Assign item parent to new composite3d item
				m_model.Item.Parent = dummyLibItem;
				
				m_model.Item.Transform.localPosition = Vector3.zero;
				m_model.Item.Transform.localRotation = Quaternion.identity;
			}
			
			GameObject dummyObject = new GameObject("dummy");
			dummyObject.transform.parent = m_model.Item.Transform;
			dummyObject.transform.position = m_pickPosition;
			
			Matrix4x4 localToWordMatrix = m_pickedControlWall.LocalToWorldMatrix;
			// Column 2 of the wall matrix is the wall's local z axis and column 1 its local y.
			// LookAt points the placeholder's forward along the wall's z axis and its up along the
			// wall's y axis.
			Vector3 wallRight = localToWordMatrix.GetColumn(2);
			Vector3 wallUp = localToWordMatrix.GetColumn(1);
			
			dummyObject.transform.LookAt(m_pickPosition + new Vector3(wallRight.x, wallRight.y, wallRight.z), new Vector3(wallUp.x, wallUp.y, wallUp.z));
			
			DummyLibItem dummyItem = dummyObject.AddComponent<DummyLibItem>();
			DummyLibItemModel dummyItemModel = new DummyLibItemModel();
			dummyItemModel.ExternalId = m_wallOpeningToImportItemId;
			dummyItem.Init(-1, dummyItemModel);
			dummyItem.AddOnLoadedCallback(OnWallOpeningItemLoadedCallback);
		}
		
		/// <summary>
		/// Runs when the composite root has loaded: it becomes the parent composite, this item is
		/// marked as its part, and its bounds are computed.
		/// </summary>
		private void OnCompositeRootItemLoadedCallback(ItemLoadInfo loadInfo)
		{
			// Assign loaded item as parent
			m_parentCompositeItem = loadInfo.loadedItem as Composite3dItem;
			
			m_model.SetCompositePart(true, m_parentCompositeItem.Reference);
			
    		m_parentCompositeItem.RecalculateBounds();
		}
		
		/// <summary>
		/// Runs when the opening item has loaded, only while a load is pending. It raises or lowers
		/// the item's anchor along the wall's up axis, adds it to the wall through an undoable
		/// command, makes it a composite part in Anchor mode, edits the wall's outline and selects
		/// the new opening, which is the last one on the wall. The cursor goes back to select in
		/// all cases.
		/// </summary>
		private void OnWallOpeningItemLoadedCallback(ItemLoadInfo loadInfo)
		{
			if( m_loadOpeningIcon != null )
			{
				UnityEngine.Object.Destroy(m_loadOpeningIcon);
				m_loadOpeningIcon = null;

				if( m_editedControlWall != null && loadInfo.loadedItem != null)
				{
					Vector3 wallUp = m_editedControlWall.LocalToWorldMatrix.GetColumn(1);
					
					// The anchor moves by its own offset from the item center, measured along the
					// wall's up axis. With an anchor at height 0 and the center at height 1, the
					// new anchor height is -1.
					Vector3 itemAnchor = loadInfo.loadedItem.GetAnchor() + Vector3.Project(loadInfo.loadedItem.GetAnchor() - loadInfo.loadedItem.GetCenter(), wallUp);

					loadInfo.loadedItem.SetAnchor(itemAnchor);
					
        			m_commandManager.SetCommand<AddModeledPosOpeningCommand>(m_model.Item, m_editedControlWall.ControlOutline.Manipulator, m_editedControlWall.ControlOutline.Manipulator.GetControllerIndex(m_editedControlWall.ControlEdge.Start.ManipulatorController), loadInfo.loadedItem);

					loadInfo.loadedItem.Model.SetCompositePart(true, m_parentCompositeItem.Reference);
					
					ModularItem modularItem = loadInfo.loadedItem as ModularItem;
					if( modularItem != null )
					{
						modularItem.ControlMode = ControlMode.Anchor;
					}

					if( m_editedOutline == null || m_editedOutline != m_editedControlWall.ControlOutline )
					{
						EditOutline(m_editedControlWall.ControlOutline);
					}
					
					SelectShape(m_editedControlWall.ControlOpenings[m_editedControlWall.ControlOpenings.Count - 1]);
				}
				else
				{
					Logger.LogError("Edited wall is undefined\n");
				}
				
				if( m_editedWallParentControlOutline != null )
				{
					m_editedWallParentControlOutline.UpdateMesh();
               	}
               	else
               	{
					Logger.LogError("Edited wall parent control outline is undefined\n");
               	}
			}
			
			UIMainController.Instance.Cursor.SetCursor("select");
		}
		
		#endregion

		#region Picking
		
		/// <summary>
		/// Finds what lies under the cursor for the current mode and writes m_pickPosition,
		/// m_pickedControlOutline, m_pickedControlWall and m_controlOutlineHitInfo. The previous
		/// hover colors and wall lines are restored first. In default and edit modes the nearest
		/// outline wins, measured from the camera, testing its mesh when shown and its flat surface
		/// otherwise.
		/// </summary>
		private void UpdatePicking()
		{
			Ray cursorRay = m_camera.ScreenPointToRay(UIMainController.Instance.Cursor.MousePosition);
			
            if (m_pickedControlOutline != null)
            {
                if(m_pickedControlOutline == m_selectedShape && m_pickedControlOutline != m_editedOutline)
                {
                    m_pickedControlOutline.LineColor = m_selectedLineColor;
                }
                else
                {
				    m_pickedControlOutline.LineColor = m_lineColor;
			    }
			}
			
			m_pickedControlOutline = null;
			
			if( m_pickedControlWall != null )
			{
				if( m_pickedControlWall.ControlOutline == m_editedOutline )
				{
				    m_pickedControlWall.ShowLines(true, ControlWall.editedWallLineColor, ControlWall.editedWallLinePixelWidth);
				}
				else
				{
    				m_pickedControlWall.ShowLines(false);
    			}
			}
			
			m_pickedControlWall = null;

			// While drawing only the drawing plane is used, and nothing is picked or highlighted.
			if( CurrentEditionMode == EditionMode.DrawOutline )
			{
				MathUtils.GetRay3Plane3Intersection(cursorRay, m_outlineDrawingPlane, out m_pickPosition);
				return;
			}

			// Only visible walls are tested, and the hit nearest to the ray origin, by squared
			// distance, wins and is highlighted.
			if( CurrentEditionMode == EditionMode.AddWallOpening )
			{
				float minWallDistance = float.PositiveInfinity;

				for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
				{
					ControlOutline controlOutline = m_controlOutlines[i];

					List<ControlWall> controlWalls = controlOutline.ControlWalls;

					for (int j = 0, jCount = controlWalls.Count; j < jCount; ++j)
					{
						ControlWall wall = controlWalls[j];

						if (wall.IsVisible == false)
						{
							continue;
						}

						Vector3 p;
						if (wall.GetRayIntersection(cursorRay, out p))
						{
							float distance = (p - cursorRay.origin).sqrMagnitude;

							if (distance < minWallDistance)
							{
								minWallDistance = distance;
								m_pickedControlWall = wall;
								m_pickedControlOutline = controlOutline;
								
								m_pickPosition = p;
							}
						}
					}
				}
				
				if( m_pickedControlWall != null )
				{
         			m_pickedControlWall.ShowLines(true, m_hoveredLineColor, m_linePixelWidth);
				}
			}
			else if( CurrentEditionMode == EditionMode.MoveWallOpening )
			{
			    ControlOpening controlOpening = m_selectedShape as ControlOpening;
				controlOpening.ControlWall.GetPlaneRayIntersection(cursorRay, out m_pickPosition);
			}
			else
			{
				Vector3 cameraPosition = m_cameraTransform.position;
				float minMeshDistance = float.PositiveInfinity;
				Vector3 meshPickPosition = Vector3.zero;

				for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
				{
					bool intersected = false;
					ControlOutline controlOutline = m_controlOutlines[i];

					if (controlOutline.Transform == null)
					{
						continue;
					}

					if (controlOutline.ShowMesh && controlOutline.GetRayOutlineMeshIntersection(cursorRay, out meshPickPosition))
					{
						intersected = true;
					}

					if (!intersected && controlOutline.GetRayOutlineSurfaceIntersection(cursorRay, out meshPickPosition))
					{
						intersected = true;
					}

					if (intersected)
					{
						float meshDistance = (meshPickPosition - cameraPosition).sqrMagnitude;
						if (meshDistance < minMeshDistance)
						{
							minMeshDistance = meshDistance;
							m_pickedControlOutline = controlOutline;
							controlOutline.GetRayOutlinePlaneIntersection(cursorRay, out m_pickPosition);
						}
					}
				}

				// With no outline hit, the position is whatever the last intersection call wrote
				// to meshPickPosition, or Vector3.zero when there are no outlines.
				if( m_pickedControlOutline == null )
				{
					m_pickPosition = meshPickPosition;
				}
				else if( m_editedOutline != m_pickedControlOutline && !m_isDragEnabled && InputController.Main.GetActiveInputModeName() == m_modifyItemInputMode )
				{
					m_pickedControlOutline.LineColor = m_hoveredControlOutlineColor;
				}

				// When editing, the position is taken again on the edited outline's plane and the
				// hit test runs on that outline only, so drags and selections measure against it
				// even when another outline is nearer.
				if( m_editedOutline != null && m_editedOutline.Transform != null && InputController.Main.GetActiveInputModeName() == m_modifyItemInputMode )
				{
					m_editedOutline.GetRayOutlinePlaneIntersection(cursorRay, out m_pickPosition);
					m_editedOutline.GetRayOutlineIntersection(cursorRay, ref m_controlOutlineHitInfo);
				}
				else
				{
					m_controlOutlineHitInfo.Reset();
				}
			}
		}
		#endregion

		/// <summary>
		/// Shows every outline's lines again and rebuilds its transform and mesh when the modifier
		/// is enabled.
		/// </summary>
		protected override void OnEnable()
		{
			for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
			{
				ControlOutline controlOutline = m_controlOutlines[i];
				controlOutline.ShowLines(true);
				
				controlOutline.UpdateTransform();
				controlOutline.UpdateMesh();
			}
		}
		
		/// <summary>
		/// Moves the item's pivot, or the composite parent's position, to the center of the
		/// outlines whose mesh is shown. The points are then shifted back by the same offset so
		/// they stay put in the world. For example, an anchor at the origin and a center of (2, 0,
		/// 1) give a displacement of (-2, 0, -1). Child items are shifted back as well, except
		/// those in this item's own composite. Nothing happens when no shown outline gives valid
		/// bounds.
		/// </summary>
		public void RecalculateItemPivot()
		{
		    AABB outlinesBounds = new AABB();
		    
			for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
			{
				ControlOutline controlOutline = m_controlOutlines[i];
				
				if( controlOutline.ShowMesh )
				{
					outlinesBounds.Encapsulate(controlOutline.AABB);
				}
			}
			
			if( outlinesBounds.IsValid() )
			{
				Vector3 displacement = Vector3.zero;

				if( m_parentCompositeItem != null )
				{
					Logger.Log("Composite anchor : " + m_parentCompositeItem.GetAnchor().ToString() + "\n");
					displacement = m_parentCompositeItem.Transform.position - outlinesBounds.Center;
					m_parentCompositeItem.Transform.position = outlinesBounds.Center;
				}
				else
				{
					displacement = m_model.Item.GetAnchor() - outlinesBounds.Center;
					m_model.Item.SetAnchor(outlinesBounds.Center);
				}
				
				for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
				{
					ControlOutline controlOutline = m_controlOutlines[i];
					
					List<ControlPoint> controlPoints = controlOutline.ControlPoints;
					
					for(int j = 0, jCount = controlPoints.Count; j < jCount; ++j )
					{
						controlPoints[j].WorldPosition += displacement;
					}
					
					controlOutline.UpdateTransform();
					controlOutline.UpdateMesh();
				}

				// apply modification of parent item position to children
				List<Node> children = m_model.Item.AllChildren;

				if( (children != null) && (children.Count > 0) )
				{
					for(int i = 0, iCount = children.Count; i < iCount; ++i )
					{
						Item child = children[i] as Item;
						
						if( child != null )
						{
							// Children in the same composite root are skipped when this item is a
							// composite part.
							if( !m_model.IsCompositePart || (child.Model.CompositeRootNode != m_model.CompositeRootNode) )
							{
								child.SetAnchor(child.GetAnchor() + displacement);
							}
						}
					}
				}

				Pickable pickable = m_model.Item.GetFirstNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
				
				if( pickable != null )
				{
					pickable.RefreshBounds();
				}
				
				m_model.Item.UpdateBoundsFull();
				
				if( m_parentCompositeItem != null )
				{
					m_parentCompositeItem.RecalculateBounds();
				}
			}
		}
		
		/// <summary>
		/// Draws wall lines in the outline's internal wall color, darkened or lightened so they
		/// stand out from it: a grayscale above 0.5 is scaled by 0.7, for example 0.9 to 0.63, and
		/// otherwise by 1.3. The lines show only while the item is visible and are not drawn on
		/// top.
		/// </summary>
		private void SetWallDefaultLinesState(ControlWall controlWall)
		{
		    Color wallColor = controlWall.ControlOutline.WallsInternalColor;
		    
		    // Revert pos's wall internal color so it's different from gray
		    wallColor = wallColor.grayscale > 0.5f ? wallColor * 0.7f : wallColor * 1.3f;
		    
			controlWall.ShowLines(m_model.Item.IsVisible, wallColor, 1.0f);
			controlWall.LinesOverlay = false;
		}

		/// <summary>
		/// Leaves every editing state in order before disabling: drawing ends, editing ends, and
		/// the selection is cleared. Then all outline lines are hidden and wall lines reset. If
		/// some outline shows its mesh, the pivot is recalculated. If none does, a warning is shown
		/// and the first outline's mesh is turned on, so the item is not left with no visible
		/// model.
		/// </summary>
		protected override void OnDisable()
		{
			Logger.Log("ModeledPointOfSaleModifier OnDisable\n");

			if( CurrentEditionMode == EditionMode.DrawOutline )
			{
				EndOutlineDrawing();
			}

			if( m_editedOutline != null )
			{
				EditOutline(null);
			}

			if( m_selectedShape != null )
			{
				SelectShape(null);
			}
			
			bool oneOutlineShowsMesh = false;
			
			for (int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i)
			{
				ControlOutline controlOutline = m_controlOutlines[i];
				controlOutline.ShowLines(false);
				
				List<ControlWall> controlWalls = controlOutline.ControlWalls;

				for (int j = 0, jCount = controlWalls.Count; j < jCount; ++j)
				{
					SetWallDefaultLinesState(controlWalls[j]);
				}
				
				if( !oneOutlineShowsMesh && controlOutline.ShowMesh )
				{
				    oneOutlineShowsMesh = true;
				}
			}
			
			if( oneOutlineShowsMesh )
			{
				RecalculateItemPivot();
			}
			else
			{
				if( m_controlOutlines.Count > 0 )
				{
                    Logger.LogWarning("There should be at least one outline mesh visible\n");
					NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.posEdition.noVisible3DModel", 3.0f), NotificationSkin.Basic);

					m_controlOutlines[0].ShowMesh = true;
				}
			}
		}
		
		/// <summary>
		/// Called by a wall when its attached opening changes. For a live node it refreshes the
		/// node's bounds and pickable, moves the opening's cut-out, rebuilds the outline and
		/// redraws any opening outline that belongs to this opening. It also marks a change of the
		/// selected opening's item, so UpdateEditWallOpening does not treat the next release as a
		/// new selection.
		/// </summary>
		public void OnWallOpeningChange(ControlOpening controlOpening)
		{
			if( !controlOpening.AttachedNode.IsDeleted )
			{
				ControlOpening selectedControlOpening = m_selectedShape as ControlOpening;
				
				if( (selectedControlOpening != null) && (selectedControlOpening == controlOpening) )
				{
				    m_isSelectedOpeningItemChanging = true;
				}
				
				controlOpening.AttachedNode.UpdateBoundsFull();
				
				// The attached node is cast to Item here, so an opening node has to be an Item.
				Pickable openingPickable = (controlOpening.AttachedNode as Item).GetFirstNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
				
				if( openingPickable != null )
				{
					openingPickable.RefreshBounds();
				}
				
				controlOpening.OnNodePositionChanged();
					
				controlOpening.ControlWall.ControlOutline.UpdateTransform();
				controlOpening.ControlWall.ControlOutline.UpdateMesh();
				
                if( m_selectedOpeningLineRenderer.IsEnabled )
                {
                    UpdateOpeningLineRenderer(m_selectedOpeningLineRenderer, controlOpening);
                }
                
                if( (m_hoveredOpeningLineRenderer.IsEnabled) && (m_controlOutlineHitInfo.intersectionType == OutlineIntersectionType.Opening) )
                {
                    ControlOpening controlOpeningHit = m_controlOutlineHitInfo.interControlShape as ControlOpening;
                    
                    if( controlOpening == controlOpeningHit )
                    {
                        UpdateOpeningLineRenderer(m_hoveredOpeningLineRenderer, controlOpening);
                    }
                }
			}
			else
			{
			    // When the pos is loaded : 'AttachedNode.IsDeleted' should be false, but it can also happen that modifier is updated when loading a scene
			    // maybe due to selection history restoring
			    // In this case, item can be deleted and updated afterwards
				controlOpening.ControlWall.ControlOutline.UpdateMesh();

                if( (m_selectedOpeningLineRenderer.IsEnabled && (m_selectedShape != null) &&
                    (m_selectedShape is ControlOpening) && ((m_selectedShape as ControlOpening) == controlOpening)) )
                {
				    SelectShape(null);
                }
			}
		}

        #region Manipulator events
	    
		/// <summary>
		/// Refreshes the selected shape's feedback after any manipulator change, including changes
		/// made by commands. While the modifier is disabled it also refreshes the item's and
		/// composite's bounds, since no edit pass runs then.
		/// </summary>
		public void OnChange(Manipulation.Manipulator manipulator, ManipulatorController controller)
		{
			// Apply visual change to selected shape if it is a control point
			// Needed for undo control point command and remove point shortcut
            if( m_selectedShape != null )
            {
			    if( m_selectedShape is ControlPoint )
			    {
    			    m_selectedPoint.WorldPosition = (m_selectedShape as ControlPoint).WorldPosition;
			    }
			    else if( m_selectedShape is ControlEdge )
			    {
					ControlEdge controlEdge = m_selectedShape as ControlEdge;
					
					List<Vector3> vertices = new List<Vector3>(){ controlEdge.Start.WorldPosition, controlEdge.End.WorldPosition };
                    m_selectedEdgeLineRenderer.UpdateMesh(vertices, false);
			    }
			    else if( m_selectedShape is ControlOpening )
			    {
                    ControlOpening controlOpening = m_selectedShape as ControlOpening;

                    UpdateOpeningLineRenderer(m_selectedOpeningLineRenderer, controlOpening);
                }
            }
            
			if( !IsEnabled )
			{
                Pickable pickable = m_model.Item.GetFirstNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                
                if( pickable != null )
                {
                    pickable.RefreshBounds();
                }
                
			    m_model.Item.UpdateBoundsFull();

			    if( m_parentCompositeItem != null )
			    {
				    m_parentCompositeItem.RecalculateBounds();
			    }
			}
		}
        
        /// <summary>
        /// Finds an outline by manipulator with a linear search; null when none matches.
        /// </summary>
        public ControlOutline GetManipulatorOutline(Manipulation.Manipulator manipulator)
        {
            if( (m_controlOutlines != null) && (m_controlOutlines.Count > 0) )
            {
                for(int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i )
                {
                    ControlOutline controlOutline = m_controlOutlines[i];
                
                    if( controlOutline.Manipulator == manipulator )
                    {
    				    return controlOutline;
    			    }
                }
            }
            
            return null;
        }

		/// <summary>
		/// Appends a point for a controller added to the end of an outline's manipulator and names
		/// it after the point count.
		/// </summary>
		public void OnAddManipulatorController(Manipulation.Manipulator manipulator, ManipulatorController controller)
		{
		    Logger.Log("OnAddManipulatorController manipulator : " + manipulator.Name + "  controller  count : " + manipulator.Controllers.Count.ToString() + "\n");
		    
		    ControlOutline controlOutline = GetManipulatorOutline(manipulator);
		    
		    if( controlOutline != null )
		    {
                Logger.Log("Create control point at : " + (controller as ControlOutlineManipulatorController).ControlledTransformPosition.ToString() + "\n");
		        ControlPoint controlPoint = CreateControlPoint(controller as ControlOutlineManipulatorController, controlOutline.Transform, "point_" + controlOutline.ControlPoints.Count.ToString());
		        
				controlOutline.AddPoint(controlPoint);
			}
			else
			{
				Logger.LogError("Unable to find control outline corresponding to manipulator : " + manipulator.Name + "\n");
			}
		}

		/// <summary>
		/// Removes the point at the given controller index and first drops the selection when it is
		/// that point or the edge starting there. An index past the last edge while a selected edge
		/// lies on the edited outline also drops the selection.
		/// </summary>
		public void OnRemoveManipulatorController(Manipulation.Manipulator manipulator, int controllerIndex)
		{
		    Logger.Log("OnRemoveManipulatorController manipulator : " + manipulator.Name + "  controller at : " + controllerIndex.ToString() + "  count : " + manipulator.Controllers.Count.ToString() + "\n");
		    
		    ControlOutline controlOutline = GetManipulatorOutline(manipulator);

		    if( controlOutline != null )
		    {
                Logger.Log("Remove control point at : " + controlOutline.ControlPoints[controllerIndex].WorldPosition.ToString() + "\n");
                
                ControlPoint controlPointToRemove = controlOutline.ControlPoints[controllerIndex];

				if( m_selectedShape != null )
				{
					if( (m_selectedShape is ControlPoint) && ((m_selectedShape as ControlPoint) == controlPointToRemove) )
					{
                        SelectShape(null);
                    }
					if( m_selectedShape is ControlEdge )
					{
					    if( controllerIndex < controlOutline.ControlEdges.Count )
					    {
					        if( controlOutline.ControlEdges[controllerIndex] == m_selectedShape as ControlEdge )
					        {
                                SelectShape(null);
                            }
                        }
                        else if( controlOutline == m_editedOutline )
                        {
                            SelectShape(null);
                        }
                    }
				}

				controlOutline.RemovePoint(controlPointToRemove);
			}
			else
			{
				Logger.LogError("Unable to find control outline corresponding to manipulator : " + manipulator.Name + "\n");
			}
		}

		/// <summary>
		/// Inserts a point at the controller's index. A controller still linked to a wall passes
		/// that wall's openings and hidden state to the wall now at that index, so reinserting a
		/// controller brings its wall back as it was.
		/// </summary>
		public void OnInsertManipulatorController(Manipulation.Manipulator manipulator, ManipulatorController controller)
		{
		    int controllerIndex = manipulator.GetControllerIndex(controller);

		    Logger.Log("OnInsertManipulatorController manipulator : " + manipulator.Name + "  controller at : " + controllerIndex.ToString() + "  count : " + manipulator.Controllers.Count.ToString() + "\n");
		    
		    ControlOutline controlOutline = GetManipulatorOutline(manipulator);
		    
		    if( controlOutline != null )
		    {
				ControlOutlineManipulatorController controlOutlineManipulatorController = controller as ControlOutlineManipulatorController;
				
				ControlWall oldControlWall = controlOutlineManipulatorController.ControlWall;
				
                Logger.Log("Create control point at : " + controlOutlineManipulatorController.ControlledTransformPosition.ToString() + "\n");
		        ControlPoint controlPoint = CreateControlPoint(controlOutlineManipulatorController, controlOutline.Transform, "point_" + controlOutline.ControlPoints.Count.ToString());
		        
				controlOutline.InsertPoint(controlPoint, controllerIndex);
				
				// Restore opening + visiblity on ControlWall
				if(oldControlWall != null)
				{
				    ControlWall newControlWall = controlOutline.ControlWalls[controllerIndex];
				    
				    if( oldControlWall.HasOpenings )
				    {
				        Logger.Log("Restore wall openings\n");
				        
				        List<ControlOpening> oldControlOpenings = oldControlWall.ControlOpenings;
				        for(int i = 0, iCount = oldControlOpenings.Count; i < iCount; ++i )
				        {
    				        Node controlOpeningNode = oldControlOpenings[i].AttachedNode;
    				        
    				        newControlWall.AddOpening(controlOpeningNode, OnWallOpeningChange);
                        }
				        
						controlOutline.UpdateMesh();
			        }
				    
				    if( !oldControlWall.IsVisible )
				    {
				        newControlWall.IsVisible = false;
				        controlOutline.UpdateMesh();
				    }
				}
			}
			else
			{
				Logger.LogError("Unable to find control outline corresponding to manipulator : " + manipulator.Name + "\n");
			}
		}

		public void OnClearManipulatorControllers(Manipulation.Manipulator manipulator)
		{
	        Logger.LogError("OnAddManipulatorController not implemented\n");
		}

		/// <summary>
		/// Builds a closed outline for each ControlOutlineManipulator added to the gizmo, with one
		/// point per controller. Unlike ParseManipulators it does not drop repeated points.
		/// Manipulators of other types only log an error.
		/// </summary>
		protected override void OnAddManipulator(BaseManipulator manipulator)
		{
		    Logger.Log("OnAddManipulator : " + manipulator.Name + "\n");
			
			ControlOutlineManipulator controlOutlineManipulator = manipulator as ControlOutlineManipulator;
			
			if( controlOutlineManipulator != null )
			{
				ControlOutline controlOutline = CreateEmptyOutline(controlOutlineManipulator);
				
				if( (controlOutlineManipulator.Controllers.Count > 0) )
				{
					List<ControlPoint> controlPoints = new List<ControlPoint>();
					
					for(int i = 0, iCount = controlOutlineManipulator.Controllers.Count; i < iCount; ++i )
					{
						ControlOutlineManipulatorController controlOutlineManipulatorController = controlOutlineManipulator.Controllers[i] as ControlOutlineManipulatorController;
						ControlPoint controlPoint = CreateControlPoint(controlOutlineManipulatorController, controlOutline.Transform, "point_" + controlPoints.Count.ToString());
						controlPoints.Add(controlPoint);
					}
					
					controlOutline.SetPoints(controlPoints);
					controlOutline.IsClosed = true;
				}
			}
			else
			{
				Logger.LogError("OnRemoveManipulator manipulator is not ControlOutlineManipulator\n");
			}
		}
		
		/// <summary>
		/// Leaves editing and clears the selection when they refer to the removed manipulator's
		/// outline, then destroys that outline.
		/// </summary>
		protected override void OnRemoveManipulator(BaseManipulator manipulator)
		{
		    Logger.Log("OnRemoveManipulator : " + manipulator.Name + "\n");
			
			ControlOutlineManipulator controlOutlineManipulator = manipulator as ControlOutlineManipulator;
			
			if( controlOutlineManipulator != null )
			{
				ControlOutline controlOutline = GetManipulatorOutline(controlOutlineManipulator);
				
				if( controlOutline != null )
				{
				    if( m_editedOutline == controlOutline )
				    {
                        EditOutline(null);
                    }
                	if( m_selectedShape != null && (m_selectedShape is ControlOutline) && ((m_selectedShape as ControlOutline) == controlOutline) )
            		{
                        SelectShape(null);
                    }

					DestroyOutline(controlOutline);
				}
			}
			else
			{
				Logger.LogError("OnRemoveManipulator manipulator is not ControlOutlineManipulator\n");
			}
		}

		#endregion
		
		/// <summary>
		/// Prepares a clone to rebuild later. It sets the deferred-apply flag and, for every saved
		/// opening, stores the first direct child whose id equals the saved node id. Init then
		/// starts ApplyModelAfterClone, which reads this map.
		/// </summary>
		public override void OnClone()
		{
		    Logger.Log("ModeledPointOfSaleModifier OnClone\n", m_model.Item);
		    
		    m_applyModelAfterClone = true;
		    
		    m_attachedOpeningNodes = new Dictionary<int, Node>();
		    
			List<BaseManipulator> manipulators = Gizmo.Manipulators;
           
            if( (manipulators != null) && (manipulators.Count > 0) )
            {
                for(int i = 0, iCount = manipulators.Count; i < iCount; ++i )
                {
                    var manipulator = manipulators[i] as ControlOutlineManipulator;
                    
                    if( manipulator != null )
                    {
						List<ManipulatorController> manipulatorControllers = manipulator.Controllers;
						
						if( (manipulatorControllers != null) && (manipulatorControllers.Count > 0) )
						{
							for(int j = 0, jCount = manipulatorControllers.Count; j < jCount; ++j )
							{
								ControlOutlineManipulatorController manipulatorController = manipulatorControllers[j] as ControlOutlineManipulatorController;
									
				                if( manipulatorController != null )
				                {
				                    ControlOutlineManipulatorController.Wall controlWallData = manipulatorController.GetSavedControlWallData();
				                    
				                    if( controlWallData != null )
				                    {
				                        if( controlWallData.openings != null )
				                        {
				                            // Find attached opening nodes to restore them decoupled
				                            for(int k = 0, kCount = controlWallData.openings.Count; k < kCount; ++k )
					                        {
					                            ControlOutlineManipulatorController.Wall.Opening controlWallOpeningData = controlWallData.openings[k];

                                                List<Node> children = m_model.Item.Children;

                                                for(int l = 0, lCount = children.Count; l < lCount; ++l )
										        {
										            Node childNode = children[l];
										            
										            if( controlWallOpeningData.attachedNodeId == childNode.m_id )
										            {
										                m_attachedOpeningNodes.Add(controlWallOpeningData.attachedNodeId, childNode);
						                                Logger.Log("Found opening node to attach in children : " + controlWallOpeningData.attachedNodeId.ToString() + "\n");
										                break;
										            }
										        }
					                        }
					                    }
				                    }
				                }
							}
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Shows or hides every wall's lines with the item's visibility.
		/// </summary>
		public void OnSetItemVisibility(bool isVisible)
		{			
			if( (m_controlOutlines != null) && (m_controlOutlines.Count > 0) )
			{
                for(int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i )
            	{
    				List<ControlWall> controlOutlineWalls = m_controlOutlines[i].ControlWalls;
    				
    				if( (controlOutlineWalls != null) && (controlOutlineWalls.Count > 0) )
    				{
    					for(int j = 0, jCount = controlOutlineWalls.Count; j < jCount; ++j )
    					{
    						controlOutlineWalls[j].ShowLines(isVisible);
    					}
    				}
    			}
			}
		}

		/// <summary>
		/// Scales each point's offset from the item anchor component by component. For example,
		/// anchor (0, 0, 0), point (2, 0, 1) and scale (1.5, 1, 2) give (3, 0, 2). Transforms are
		/// updated before reading positions and again before rebuilding meshes.
		/// </summary>
		public void OnSetItemScale(Vector3 scale)
		{
			if( (m_controlOutlines != null) && (m_controlOutlines.Count > 0) )
			{
                Vector3 itemAnchor = m_model.Item.GetAnchor();
                
                for(int i = 0, iCount = m_controlOutlines.Count; i < iCount; ++i )
            	{
    				ControlOutline controlOutline = m_controlOutlines[i];
    				
    				controlOutline.UpdateTransform();
    				
    				List<ControlPoint> controlPoints = controlOutline.ControlPoints;
    				
    				if( (controlPoints != null) && (controlPoints.Count > 0) )
    				{
    					for(int j = 0, jCount = controlPoints.Count; j < jCount; ++j )
    					{
    						ControlPoint controlPoint = controlPoints[j];
    						Vector3 wp = controlPoint.WorldPosition - itemAnchor;
    						
    						wp.Scale(scale);
    						
    						controlPoint.WorldPosition = itemAnchor + wp;
    					}
    				}
    				
    				controlOutline.UpdateTransform();
    				controlOutline.UpdateMesh();
    			}
			}
		}

        /// <summary>
        /// Ends drawing if active, clears the selection and returns to Default mode;
        /// BeginAddWallOpening calls it before entering AddWallOpening.
        /// </summary>
        public void SetDefaultMode()
        {
            if( CurrentEditionMode == EditionMode.DrawOutline )
			{
				EndOutlineDrawing();
			}
			
			SelectShape(null);
			
            CurrentEditionMode = EditionMode.Default;
        }
	    
	    /// <summary>
	    /// Destroys the item and then the composite parent that holds it, if any.
	    /// </summary>
	    public void DestroyItem()
	    {
	        m_model.Item.DestroySelf(true);
            
			if( m_parentCompositeItem != null )
			{
				m_parentCompositeItem.DestroySelf(true);
			}
	    }
	    
		/// <summary>
		/// Set by Init, OnSceneLoaded or the composite load callback. While it is null, the first
		/// wall opening creates a composite root for this item.
		/// </summary>
		private Composite3dItem m_parentCompositeItem = null;
		
		/// <summary>
		/// Set by OnWallOpeningChange for the selected opening and cleared by UpdateEditWallOpening
		/// whenever the left button is not held.
		/// </summary>
		private bool m_isSelectedOpeningItemChanging = false;
		
		/// <summary>
		/// Created in the constructor and handed to every ControlOutline built by
		/// CreateEmptyOutline.
		/// </summary>
		private ModeledPosPropertyController m_propertyController;
	}
}
