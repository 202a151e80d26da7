/*
 * Drives a turnover overlay on the 3D scene by asking ServicesManager for two kinds of data with
 * one turnover data filter. The first is a colour per sold item, applied by swapping item material
 * shaders for colour-overlay variants. The second is a percentage per user-drawn zone, based on
 * the items whose positions fall inside it. The filter is built either by the nested Form, a chain
 * of combo-box Fields filled step by step from the service, or by ExternalForm, from a JSON config
 * passed to FetchData(string). Colour requests made while a scene is loading or a synchronized
 * command is pending are postponed through a flag and one-shot callbacks. The two in-flight flags
 * together decide when ShowFetchLoading is cleared.
 */
using System;
using System.Collections.Generic;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LORREDOR.Displayer.Turnover {
	public class TurnoverController {
		/// <summary>
		/// InternalPanel builds its filter through Form and is the only mode that turns the loading
		/// indicator on and off here; ExternalPanel builds it through ExternalForm, which is fed by
		/// FetchData(string).
		/// </summary>
		public enum FilterUIMode : int {
			InternalPanel,
			ExternalPanel
		}

		private GraphicsManager m_graphicsManager = null;
		private SceneManager m_sceneManager = null;
		private CommandManager m_commandManager = null;

		/// <summary>
		/// Maps a scene node id to its turnover colour. It stays null until the first colour
		/// response arrives, and until then both SetItemsColors and ResetItemsColors return at
		/// once.
		/// </summary>
		private Dictionary<int, UnityEngine.Color> m_itemsColors = null;
		/// <summary>
		/// Holds the code1 values of the colour request in flight, each with the node ids that
		/// share it. A non-empty map means a response is still awaited, and the map is cleared when
		/// that response is handled.
		/// </summary>
		private Dictionary<string, List<int>> m_requestedCode1Items = null;
		/// <summary>
		/// Set when a colour request has to wait. While it is set, RequestItemsColors returns at
		/// its first check. It is cleared by the scene-loaded callback, the synchronized-command
		/// callback or the colour response.
		/// </summary>
		private bool m_reportItemsTurnoverColorsRequest = false;
		private bool m_isFetchingColorsData = false;

		/// <summary>
		/// Keeps the shader each material had before SetItemsColors changed it, so ResetItemsColors
		/// can put it back. Because it is keyed by material, a material shared by several items is
		/// replaced and recorded once.
		/// </summary>
		private Dictionary<UnityEngine.Material, UnityEngine.Shader> m_materialReplacedShaders = null;

		private List<Zone> m_zones = null;
		/// <summary>
		/// The zone whose shape is being redrawn. Only one zone can be edited at a time; EditZone
		/// refuses a second one while this is set.
		/// </summary>
		private Zone m_editedZone = null;

		private bool m_isFetchingZonesData = false;

		private TurnoverController.Form m_form = null;
		private TurnoverController.ExternalForm m_externalForm = null;
		private FilterUIMode m_filterUiMode = FilterUIMode.InternalPanel;
		public event Action OnZoneListChanged = null;
		public event Action<Dictionary<string, string>> OnSummaryChanged = null;

		/// <summary>
		/// Item type names that count as sold items. CatalogItem.Type is compared against these
		/// strings both when requesting colours and when adding items to zones.
		/// </summary>
		private List<string> _salesTypes;

		public List<Zone> GetZones(){ return m_zones; }


		#region Singleton
		/// <summary>
		/// Assigned by the first constructor call only.
		/// </summary>
		private static TurnoverController m_instance = null;

		public static TurnoverController GetInstance() {
			return m_instance;
		}
		#endregion //Singleton

		/// <summary>
		/// Watched by the turnover panel. It is raised before requests from the internal panel and
		/// by Form, and lowered by UpdateFetchInfo or when periods arrive.
		/// </summary>
		public PropertyController<bool> ShowFetchLoading = new PropertyController<bool>( false );
		public PropertyController<bool> ShowZones = new PropertyController<bool>( false );
		public PropertyController<bool> ShowColors = new PropertyController<bool>( false );

		/// <summary>
		/// A second construction logs an error and returns before assigning anything, so
		/// GetInstance keeps returning the first instance.
		/// </summary>
		public TurnoverController( FilterUIMode filterUiMode, bool guidelineContext ) {
			if(m_instance != null) {
				Logger.LogError("Turnover controller already exists!\n");
				return;
			}
			m_instance = this;
			m_filterUiMode = filterUiMode;

			m_graphicsManager = GraphicsManager.GetInstance();
			m_sceneManager = SceneManager.GetInstance();
			m_commandManager = CommandManager.GetInstance();

			InitSalesTypes();

			// Turning colours on re-applies the cached m_itemsColors without a new request;
			// turning them off restores the original shaders.
			ShowColors.OnValueChanged += ( bool x ) => {
				if( x ) {
					SetItemsColors();
				} else {
					ResetItemsColors();
				}
			};
			// Applies the new visibility to each zone currently in m_zones.
			ShowZones.OnValueChanged += ( bool x ) => {
				for( int i = 0; i < m_zones.Count; i++ ) {
					m_zones[ i ].Show = x;
				}
			};

			m_itemsColors = null;
			m_requestedCode1Items = new Dictionary<string, List<int>>();
			m_materialReplacedShaders = new Dictionary<Material, Shader>();
			m_zones = new List<Zone>();
			// This overrides the -1 field initializer, so the first RegisterNewZone call creates
			// id 1, named "Zone_1".
			_currentMaxZoneId = 0;

			// Outside the guideline context no dataset is fetched and no form is created, so every
			// colour and zone request stops at its filter check.
			if( guidelineContext ) {
				ServicesManager.GetInstance().GetTurnoverDatasets( OnTurnoverDatasetsAvailable );
			}
		}

		/// <summary>
		/// The list is built from the names in ItemTypes at construction time; later checks compare
		/// catalog types against these names.
		/// </summary>
		void InitSalesTypes(){
			ItemTypes itemTypes = ItemTypes.GetInstance();
			_salesTypes = new List<string>(){
				itemTypes.Shoes.Name, itemTypes.Cosmetic.Name, itemTypes.Product.Name, itemTypes.Bottle.Name,
				itemTypes.Tobacco.Name, itemTypes.Watch.Name, itemTypes.CosmeticTester.Name, itemTypes.Tester.Name,
				itemTypes.Cloth.Name, itemTypes.TextileAccessory.Name
			};
		}

		/// <summary>
		/// The dataset array has one slot per element. An element that is not a Turnover_Dataset_VO
		/// is logged and its slot stays null. Only the form for the current mode is created, so the
		/// other form field remains null.
		/// </summary>
		private void OnTurnoverDatasetsAvailable( List<IElement> elements, List<string> unavailableElementIds ) {
			if( (elements != null) && (elements.Count > 0) ) {
				Turnover_Dataset_VO[] datasets = new Turnover_Dataset_VO[ elements.Count ];
				for( int i = 0; i < elements.Count; i++ ) {
					Turnover_Dataset_VO dataset = elements[i] as Turnover_Dataset_VO;
					if( dataset != null ) {
						datasets[i] = dataset;
					}
					else {
						Logger.LogError( "dataset is null\n" );						
					}
				}

				if( m_filterUiMode == FilterUIMode.InternalPanel ) {
					m_form = new TurnoverController.Form( datasets );					
				}
				else {
					m_externalForm = new TurnoverController.ExternalForm( datasets );
				}
			} else {
				Logger.LogWarning( "No turnover datasets found\n" );
			}
		}

		/// <summary>
		/// Each kind of request starts only if no request of that kind is already in flight.
		/// </summary>
		private void FetchData() {
			if( !m_isFetchingColorsData ) {
				RequestItemsColors( m_sceneManager.GetAllNodes() );
			}
			if( !m_isFetchingZonesData ) {
				RequestZonesPercents();
			}
		}

		/// <summary>
		/// The summary event fires only when SetFilterConfig returns non-null. When the dataset id
		/// is not found, SetFilterConfig returns null without touching its previous filter, and the
		/// fetch below then runs with that earlier filter, or stops at the filter check if there
		/// was none.
		/// </summary>
		public void FetchData( string filterConfigJson ) {
			if( m_externalForm != null ) {
				Dictionary<string, string> summary = m_externalForm.SetFilterConfig( filterConfigJson );
				if( ( summary != null ) && ( OnSummaryChanged != null ) ) {
					OnSummaryChanged( summary );
				}
				FetchData();
			}
			else {
				Logger.LogError( "Unable to set turnover filter JSON as external form is undefined\n" );
			}
		}

		/// <summary>
		/// The indicator is lowered only once neither the colour nor the zone request is still in
		/// flight.
		/// </summary>
		private void UpdateFetchInfo() {
			if( !m_isFetchingZonesData && !m_isFetchingColorsData ) {
				if( ShowFetchLoading.Value ) {
					ShowFetchLoading.Value = false;
				}
			}
		}

		/// <summary>
		/// One-shot: it unsubscribes itself, and only a successful load with colours shown restores
		/// the shaders and requests colours for the nodes now in the scene.
		/// </summary>
		private void OnGuidelineSceneLoaded( bool success ) {
			m_reportItemsTurnoverColorsRequest = false;
			m_sceneManager.RemoveOnSceneItemsLoadedCallback( OnGuidelineSceneLoaded );
			if( success ) {
				if( ShowColors.Value ) {
					Logger.Log( "Run reported items turnover colors request\n" );
					ResetItemsColors();
					RequestItemsColors( m_sceneManager.GetAllNodes() );
				}
			}
		}

		/// <summary>
		/// One-shot counterpart for synchronized commands. It reruns the postponed request only if
		/// colours are still shown.
		/// </summary>
		private void OnSynchronizedCommandEnd() {
			m_reportItemsTurnoverColorsRequest = false;
			m_commandManager.RemoveOnSynchronizedCommandEndCallback( OnSynchronizedCommandEnd );
			if( ShowColors.Value ) {
				Logger.Log( "Run postponed items turnover colors request\n" );
				RequestItemsColors( m_sceneManager.GetAllNodes() );
			}
		}

		/// <summary>
		/// Runs its checks in this order: a pending postponement, a missing filter, scene loading,
		/// a synchronized command, a response still awaited. Only after all of them pass does it
		/// group sale items by code1 and send one request.
		/// </summary>
		private void RequestItemsColors( List<Node> nodes ) {
			if( m_reportItemsTurnoverColorsRequest ) {
				// Request already processing
				return;
			}

			// Check errors
			if( ( ( (m_filterUiMode == FilterUIMode.InternalPanel) && ( (m_form == null) || ( m_form.UserDataFilter == null ) ) ) ||
				( ( m_filterUiMode == FilterUIMode.ExternalPanel ) && ( (m_externalForm == null) || ( m_externalForm.UserDataFilter == null ) ) ) ) ) {
				// With no filter for the active mode the request is dropped, not postponed, so a
				// later call has to ask again.
				Logger.Log( "Unable to request items turnover colors as user filter is not defined yet\n" );
				return;
			}
			// The request waits for the scene items to finish loading, because the node list is
			// not final yet.
			if( m_sceneManager.IsLoadingGuidelineScene ) {
				// Report colors request after scene loaded
				Logger.Log( "Report items turnover colors request while loading scene\n" );
				m_reportItemsTurnoverColorsRequest = true;
				m_sceneManager.AddOnSceneItemsLoadedCallback( OnGuidelineSceneLoaded );
				return;
			}
			if( m_commandManager.IsWaitingForSynchronizedCommandEnd ) {
				// Report colors request after synchronized command end
				Logger.Log( "Report items turnover colors request while waiting for synchronized command end\n" );
				m_reportItemsTurnoverColorsRequest = true;
				m_commandManager.AddOnSynchronizedCommandEndCallback( OnSynchronizedCommandEnd );
				return;
			}

			// Check if processing already (ergo couldn't end previous process yet)
			if( m_requestedCode1Items.Count > 0 ) {
				// A response is still awaited. Setting the flag makes OnItemsColorsAvailable issue
				// a fresh request once that response has been handled.
				m_reportItemsTurnoverColorsRequest = true;
				return;
			}
			// Prepare items requestable
			// Prepare all items code1
			List<string> code1s = new List<string>();
			// Each node is cast to Item by the foreach, which throws InvalidCastException for any
			// other node type. Items sharing a code1 are sent once: ids 5 and 9 with code1 "A"
			// give the map {"A": [5, 9]} and the list ["A"].
			foreach( Item node in nodes ) {
				if( node != null && node != null && node.m_id != -1 && node.Model.LibEntry != null ) {
					if( !string.IsNullOrEmpty( node.Model.LibEntry.CatalogItem.Code1 ) && _salesTypes.Contains( node.Model.LibEntry.CatalogItem.Type ) ) {
						if( m_requestedCode1Items.ContainsKey( node.Model.LibEntry.CatalogItem.Code1 ) ) {
							m_requestedCode1Items[ node.Model.LibEntry.CatalogItem.Code1 ].Add( node.m_id );
						} else {
							m_requestedCode1Items.Add( node.Model.LibEntry.CatalogItem.Code1, new List<int>() { node.m_id } );
							code1s.Add( node.Model.LibEntry.CatalogItem.Code1 );
						}
					}
				}
			}

			// If no item qualifies, nothing is sent and the in-flight flag is not set.
			if( code1s.Count > 0 ) {
				if( m_filterUiMode == FilterUIMode.InternalPanel ) {
					// Show loading indicator in turnover panel
					ShowFetchLoading.Value = true;

					Debug.LogWarning( "TODO: get start and end dates from turnoverpanel" );
				}

				// Request items turnover color
				m_isFetchingColorsData = true;
				// The filter is taken from the form of the active mode, and the answer comes back
				// through OnItemsColorsAvailable.
				ServicesManager.GetInstance().GetItemsTurnoverColors( code1s, m_filterUiMode == FilterUIMode.InternalPanel ? m_form.UserDataFilter : m_externalForm.UserDataFilter, OnItemsColorsAvailable );
			}
		}

		/// <summary>
		/// Turns the code1-keyed answer into per-node colours, using the ids recorded when the
		/// request was made. A code1 missing from the answer leaves its nodes uncoloured, and a
		/// null or empty answer clears every colour after a warning notification.
		/// </summary>
		private void OnItemsColorsAvailable( Dictionary<string, UnityEngine.Color> itemsColors ) {
			if( (itemsColors == null) || (itemsColors.Count == 0) ) {
				NotificationFactory.NotificationController.DisplayNotification( new NotificationDataBasic( CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.noSalesData", 3 ), NotificationSkin.Basic, true );
				if( itemsColors == null ) {
					itemsColors = new Dictionary<string, UnityEngine.Color>();
				}
			}

			// Prepare items colors after requests returned
			if( m_itemsColors == null ) {
				m_itemsColors = new Dictionary<int, UnityEngine.Color>( itemsColors.Count );
			}
			// Colours from the previous response are dropped, so only items in this answer keep a
			// colour.
			m_itemsColors.Clear();

			foreach( KeyValuePair<string, UnityEngine.Color> itemColor in itemsColors ) {
				string code1 = itemColor.Key;
				UnityEngine.Color color = itemColor.Value;
				List<int> itemsIds;
				if( m_requestedCode1Items.TryGetValue( code1, out itemsIds ) ) {
					foreach( int itemId in itemsIds ) {
						m_itemsColors.Add( itemId, color );
					}
				}
			}
			// Clearing the map marks the request as finished; the rerun below would otherwise stop
			// at the in-flight check.
			m_requestedCode1Items.Clear();

			// A postponed request is issued here, before the colours just received are applied
			// below.
			if( m_reportItemsTurnoverColorsRequest ) {
				m_reportItemsTurnoverColorsRequest = false;
				if( ShowColors.Value ) {
					RequestItemsColors( m_sceneManager.GetAllNodes() );
				}
			}
			if( ShowColors.Value ) {
				SetItemsColors();
			}

			m_isFetchingColorsData = false;

			// Hide loading indicator in turnover panel
			if( m_filterUiMode == FilterUIMode.InternalPanel ) {
				UpdateFetchInfo();
			}
		}

		/// <summary>
		/// Looks each coloured id up in the scene and switches every material of its renderers to
		/// the overlay variant of its current shader. Shaders the graphics manager does not list
		/// fall back to the diffuse overlay. A material already in the map is skipped, so for
		/// shared materials the first item processed sets the colour.
		/// </summary>
		private void SetItemsColors() {
			if( m_itemsColors == null ) {
				return;
			}

			// Reset previous materials if any
			if( m_materialReplacedShaders.Count > 0 ) {
				ResetItemsColors();
			}

			// Set up new shaders and colors overlays
			foreach( KeyValuePair<int, UnityEngine.Color> idColor in m_itemsColors ) {
				Node node = m_sceneManager.GetNode( idColor.Key );
				UnityEngine.Color color = idColor.Value;
				// The colour from the service keeps its RGB, but its alpha is replaced by the
				// global overlay alpha.
				color.a = m_graphicsManager.m_colorOverlayAlpha;
				foreach( NodeObject nodeObject in node.NodeObjects ) {
					if( nodeObject.Renderer != null ) {
						foreach( Material nodeObjectMaterial in nodeObject.Renderer.materials ) {
							if( !m_materialReplacedShaders.ContainsKey( nodeObjectMaterial ) ) {
								Shader initialShader = nodeObjectMaterial.shader;
								m_materialReplacedShaders.Add( nodeObjectMaterial, initialShader );
								if( initialShader == m_graphicsManager.m_diffuseShader ) {
									nodeObjectMaterial.shader = m_graphicsManager.m_diffuseColorOverlayShader;
								} else if( initialShader == m_graphicsManager.m_transparentShader ) {
									nodeObjectMaterial.shader = m_graphicsManager.m_transparentColorOverlayShader;
								} else if( initialShader == m_graphicsManager.m_transparentCutoutShader ) {
									nodeObjectMaterial.shader = m_graphicsManager.m_transparentCutoutColorOverlayShader;
								} else {

									nodeObjectMaterial.shader = m_graphicsManager.m_diffuseColorOverlayShader;
								}

								// Only a shader exposing _ColorOverlay receives the colour; the
								// shader swap above happens either way.
								if( nodeObjectMaterial.HasProperty( "_ColorOverlay" ) ) {
									nodeObjectMaterial.SetColor( "_ColorOverlay", color );
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns each recorded material to its original shader and empties the map. Materials
		/// whose original shader name contains "Standard" also go through StandardMaterialUtils to
		/// set them up again.
		/// </summary>
		private void ResetItemsColors() {
			if( m_itemsColors == null || m_materialReplacedShaders.Count == 0 ) {
				return;
			}
			foreach( KeyValuePair<Material, Shader> materialInitialShader in m_materialReplacedShaders ) {
				materialInitialShader.Key.shader = materialInitialShader.Value;
				if( materialInitialShader.Value.name.Contains( "Standard" ) ) {
					StandardMaterialUtils.SetUpStandardLORREDORMaterial( materialInitialShader.Key );
				}
			}
			m_materialReplacedShaders.Clear();
		}

		#region Zones
		/// <summary>
		/// Linear scan over all zones; with no zones every id is unique.
		/// </summary>
		private bool IsIdUnique( int id ) {
			foreach( Zone z in m_zones ) {
				if( id == z.id ) {
					return false;
				}
			}
			return true;
		}

		private int _currentMaxZoneId = -1;
		/// <summary>
		/// Registers the new zone. The _currentMaxZoneId must be initialized to -1 or the max id used.
		/// </summary>
		public void RegisterNewZone() {
			// With _currentMaxZoneId at 4 this adds id 5 named "Zone_5". AddZone raises the
			// maximum to 5.
			AddZone( _currentMaxZoneId + 1, "Zone_" + ( _currentMaxZoneId + 1 ).ToString() );
		}


		/// <summary>
		/// A colliding id is replaced by one above the current maximum, while the given name is
		/// kept. With zones 1 and 2 and maximum 2, AddZone(1, "Front") creates id 3 named "Front".
		/// A larger unused id raises the maximum; a smaller unused id is used as given and leaves
		/// the maximum unchanged.
		/// </summary>
		public void AddZone( int id, string name ) {
			if( IsIdUnique( id ) == false ) {
				_currentMaxZoneId++;
				id = _currentMaxZoneId;
			} else if( id > _currentMaxZoneId ) {
				_currentMaxZoneId = id;
			}

			Zone newZone = new Zone( id, name );
			m_zones.Add( newZone );

			if( OnZoneListChanged != null ) {
				OnZoneListChanged();
			}
		}

		/// <summary>
		/// Returns the first zone with that id, or null when none matches.
		/// </summary>
		private Zone GetZonebyId( int zoneId ) {
			foreach( Zone z in m_zones ) {
				if( z.id.Equals( zoneId ) ) {
					return z;
				}
			}
			return null;
		}

		public void SetZoneColor( int zoneId, UnityEngine.Color color ) {
			Zone z = GetZonebyId( zoneId );
			if( z != null ) {
				z.Color = color;
				if( OnZoneListChanged != null ) {
					OnZoneListChanged();
				}
			} else {
				Logger.LogError( "Zone with id : " + zoneId.ToString() + " not found! Can't set zone color.\n" );
			}
		}

		/// <summary>
		/// Visibility follows ShowZones. Unlike SetEditedZonePoints, this neither recomputes the
		/// zone's items nor requests percentages.
		/// </summary>
		public void SetZoneShape( int zoneId, List<Vector3> zonePoints ) {
			Zone z = GetZonebyId( zoneId );
			if( z != null ) {
				z.SetShape( zonePoints, ShowZones.Value );
			} else {
				Logger.LogError( "Zone with id : " + zoneId.ToString() + " not found! Can't set zone points.\n" );
			}
		}

		/// <summary>
		/// Ends an edit started by EditZone. It shows the new shape, recomputes which items lie
		/// inside, asks for fresh percentages, then clears the edited zone.
		/// </summary>
		public void SetEditedZonePoints( List<Vector3> zonePoints ) {
			if( m_editedZone != null ) {
				m_editedZone.SetShape( zonePoints, true );
				SetNodesForZone( m_editedZone );
				RequestZonesPercents();

				m_editedZone = null;

				if( OnZoneListChanged != null ) {
					OnZoneListChanged();
				}
			} else {
				Logger.LogError( "Edited zone is undefined! Can't set zone points.\n" );
			}
		}

		/// <summary>
		/// Shows the zone again with its shape unchanged; it is safe to call when nothing is being
		/// edited.
		/// </summary>
		public void StopZoneEdition() {
			if( m_editedZone != null ) {
				m_editedZone.Show = true;
			}
			m_editedZone = null;
		}

		/// <summary>
		/// Hides the zone while its new outline is drawn. It switches manipulation to Zone mode and
		/// turns ShowZones on so the other zones are visible as reference.
		/// </summary>
		public void EditZone( int zoneId ) {
			if( m_editedZone != null ) {
				Logger.LogWarning( "Can't edit zone id : " + zoneId.ToString() + " as zone : " + m_editedZone.name + " is already in edit mode!\n" );
				return;
			}

			Zone z = GetZonebyId( zoneId );
			if( z != null ) {
				m_editedZone = z;
				z.Show = false;
				ManipulationsManager.GetInstance().ManipMode = ManipMode.Zone;
				ShowZones.Value = true;
			} else {
				Logger.LogError( "Zone with id : " + zoneId.ToString() + " not found! Can't edit zone points.\n" );
			}
		}

		/// <summary>
		/// If the removed zone was being edited, manipulation goes back to Select. Percentages are
		/// requested again because the set of zones sent changes.
		/// </summary>
		public void RemoveZone( int zoneId ) {
			Zone z = GetZonebyId( zoneId );
			if( z != null ) {
				m_zones.Remove( z );
				z.Destroy();

				if( m_editedZone == z ) {
					m_editedZone = null;
					ManipulationsManager.GetInstance().ManipMode = ManipMode.Select;
				}


				if( OnZoneListChanged != null ) {
					OnZoneListChanged();
				}
				RequestZonesPercents();
			} else {
				Logger.LogError( "Zone with id : " + zoneId.ToString() + " not found! Can't delete zone.\n" );
			}
		}

		public void RenameZone( int zoneId, string name ) {
			Zone z = GetZonebyId( zoneId );
			if( z != null ) {
				z.name = name;
				if( OnZoneListChanged != null ) {
					OnZoneListChanged();
				}
			} else {
				Logger.LogError( "Zone with id : " + zoneId.ToString() + " not found! Can't rename zone.\n" );
			}
		}

		/// <summary>
		/// Tests the node's world position against the zone outline projected on the XZ plane, so
		/// height plays no part. A zone with no shape contains nothing.
		/// </summary>
		private bool IsNodeOnZone( Node node, Zone zone ) {
			List<Vector3> zonePoints = zone.ShapePoints;
			if( zonePoints != null ) {
				if( MathUtils.IsPoint3InsidePolygon3ProjXZ( zonePoints, node.Transform.position ) ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same item criteria as the colour request: an id other than -1, a catalog entry,
		/// a non-empty code1 and a sale type.
		/// </summary>
		public bool IsValidItemForSales( Item item ) {
			if( item != null && item != null && item.m_id != -1 && item.Model?.LibEntry != null ) {
				if( !string.IsNullOrEmpty( item.Model.LibEntry.CatalogItem.Code1 ) && _salesTypes.Contains( item.Model.LibEntry.CatalogItem.Type ) ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The explicit cast throws InvalidCastException if the node is not an Item.
		/// </summary>
		private void AddNodeOnZone( Zone zone, Node node ) {
			Item item = (Item)node;
			if( IsValidItemForSales( item ) ) {
				zone.AddNode( node );
			}
		}

		private void RemoveNodeFromZone( Zone zone, Node node ) {
			zone.RemoveNode( node );
		}

		/// <summary>
		/// Rebuilds the zone's membership from scratch: it empties the zone, then adds each root
		/// child that lies inside the outline and is a valid sale item.
		/// </summary>
		public void SetNodesForZone( Zone zone ) {
			List<Node> nodes = new List<Node>();
			m_sceneManager.GetRootNode().GetChildren( ref nodes, false );

			zone.CleanNodes();

			foreach( Node node in nodes ) {
				if( IsNodeOnZone( node, zone ) ) {
					AddNodeOnZone( zone, node );
				} else {
					RemoveNodeFromZone( zone, node );
				}
			}
		}

		/// <summary>
		/// Recomputes membership for every zone, for example after the scene content changed.
		/// </summary>
		public void InitNodesZones() {
			foreach( Zone zone in m_zones ) {
				SetNodesForZone( zone );
			}
		}

		/// <summary>
		/// When no zone holds any item, no request is made: every percentage is set to 0 and
		/// listeners are notified at once.
		/// </summary>
		public void RequestZonesPercents() {
			if( (((m_filterUiMode == FilterUIMode.InternalPanel) && (m_form?.UserDataFilter == null)) || ((m_filterUiMode == FilterUIMode.ExternalPanel) && ( m_externalForm?.UserDataFilter == null ))) ) {
				Logger.Log( "Unable to request items turnover colors as user filter is not defined yet\n" );
				return;
			}

			// Prepare all items code1 by zone id
			SerializableDictionary<int, List<string>> code1ByZoneId = GetNodesCodes1ByZoneId();

			if( code1ByZoneId.Count == 0 ) {
				ResetZonesPercents();
				OnZoneListChanged?.Invoke();
			} else {
				if( m_filterUiMode == FilterUIMode.InternalPanel ) {
					// Show loading indicator in turnover panel
					ShowFetchLoading.Value = true;

					Debug.LogWarning( "TODO: get start and end dates from turnoverpanel" );
				}

				// Request zones percent
				m_isFetchingZonesData = true;
				// The map sent here is rebuilt in OnZonesPercentsAvailable to pair each returned
				// value with its zone.
				ServicesManager.GetInstance().GetTurnoverPerZone( code1ByZoneId, m_filterUiMode == FilterUIMode.InternalPanel ? m_form.UserDataFilter : m_externalForm.UserDataFilter, OnZonesPercentsAvailable );
			}
		}

		/// <summary>
		/// Used before every percentage update, so zones missing from a response show 0.
		/// </summary>
		private void ResetZonesPercents() {
			foreach( Zone zone in m_zones ) {
				zone.percent = 0;
			}
		}

		/// <summary>
		/// Only zones with items get an entry, and code1 values are not repeated within a zone.
		/// Items A, A, B in zone 3 give {3: ["A", "B"]}. Each node is cast to Item and read through
		/// its catalog entry.
		/// </summary>
		private SerializableDictionary<int, List<string>> GetNodesCodes1ByZoneId() {
			SerializableDictionary<int, List<string>> code1ByZoneId = new SerializableDictionary<int, List<string>>();
			foreach( Zone zone in m_zones ) {
				if( zone.Nodes.Count > 0 ) {
					code1ByZoneId.Add( zone.id, new List<string>() );
					foreach( Node node in zone.Nodes ) {
						if( !code1ByZoneId[ zone.id ].Contains( ( (Item)node ).Model.LibEntry.CatalogItem.Code1 ) ) {
							code1ByZoneId[ zone.id ].Add( ( (Item)node ).Model.LibEntry.CatalogItem.Code1 );
						}
					}
				}
			}
			return code1ByZoneId;
		}

		/// <summary>
		/// Same shape as the code1 map but with catalog ids; it is used only to build
		/// GenerateZonesXml's result.
		/// </summary>
		private SerializableDictionary<int, List<string>> GetNodesExternalIdByZoneId() {
			SerializableDictionary<int, List<string>> externalIdByZoneId = new SerializableDictionary<int, List<string>>();
			foreach( Zone zone in m_zones ) {
				if( zone.Nodes.Count > 0 ) {
					externalIdByZoneId.Add( zone.id, new List<string>() );
					foreach( Node node in zone.Nodes ) {
						if( !( externalIdByZoneId[ zone.id ].Contains( ( (Item)node ).Model.LibEntry.CatalogItem.Id ) ) ) {
							externalIdByZoneId[ zone.id ].Add( ( (Item)node ).Model.LibEntry.CatalogItem.Id );
						}
					}
				}
			}
			return externalIdByZoneId;
		}

		/// <summary>
		/// "12" gives 12, "Zone_12" gives 12 after the prefix is removed, and "Zone_x" or "abc"
		/// gives -1.
		/// </summary>
		public int ConvertId(string sid){
			int result;
			if( int.TryParse( sid, out result ) ){ return result; }
			if( sid.Contains( "Zone_" ) ){ sid = sid.Replace( "Zone_", "" ); }
			if( int.TryParse( sid, out result ) ){ return result; }
			return -1;
		}

		/// <summary>
		/// The values are positional. The code1 map is rebuilt and the i-th value goes to the i-th
		/// zone that has items, which relies on the rebuilt map enumerating zones in the order
		/// sent. Zones without items keep the 0 set by ResetZonesPercents.
		/// </summary>
		private void OnZonesPercentsAvailable( List<float> zonesPercents ) {
			// Init percent for each zone
			ResetZonesPercents();
			int index = 0;
			foreach( KeyValuePair<int, List<string>> code1 in GetNodesCodes1ByZoneId() ) {
				GetZonebyId( code1.Key ).percent = zonesPercents[ index ];
				index++;
			}
			OnZoneListChanged?.Invoke();

			m_isFetchingZonesData = false;

			// Hide loading indicator in turnover panel
			if( m_filterUiMode == FilterUIMode.InternalPanel ) {
				UpdateFetchInfo();
			}
		}

		/// <summary>
		/// Maps each zone name to the catalog ids of its items, skipping zones without items. A
		/// repeated name gets "(1)" appended, so two zones named "Shelf" give the keys "Shelf" and
		/// "Shelf(1)".
		/// </summary>
		public Dictionary<string, List<string>> GenerateZonesXml() {
			Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
			foreach( KeyValuePair<int, List<string>> externalId in GetNodesExternalIdByZoneId() ) {
				string zoneName = GetZonebyId( externalId.Key )?.name;
				if( !string.IsNullOrEmpty( zoneName ) && result.ContainsKey( zoneName ) ) {
					zoneName += "(1)";
				}
				result.Add( zoneName, externalId.Value );
			}
			return result;
		}
		#endregion

		#region Turnover
		/// <summary>
		/// True only in ExternalPanel mode once a filter has been set from JSON.
		/// </summary>
		private bool IsTurnoverFilterActive() {
			if(m_filterUiMode == FilterUIMode.ExternalPanel ) {
				if(m_externalForm?.UserDataFilter != null) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing unless the external filter exists. Zone membership is recomputed before
		/// percentages are requested so the request reflects the current scene, and colours are
		/// requested only on demand.
		/// </summary>
		public void UpdateTurnover( bool updateColor = false ) {
			if( IsTurnoverFilterActive() ) {
				InitNodesZones();
				RequestZonesPercents();
				if(updateColor) {
					RequestItemsColors(m_sceneManager.GetAllNodes());
				}
			}
		}
		#endregion //Turnover

		/// <summary>
		/// True as soon as one zone holds at least one item.
		/// </summary>
		public bool HasValidZone() {
			foreach(Zone z in m_zones) {
				if(z.Nodes?.Count > 0) {
					return true;
				}
			}
			return false;
		}

		#region ComboFilter
		/// <summary>
		/// Lets a Field report a selection change to the form that owns it.
		/// </summary>
		public interface IFieldListener {
			void OnFieldChanged( Field field );
		}

		/// <summary>
		/// Model of one combo box. Labels and their keys sit in parallel arrays, and the combo
		/// index is shifted by one when a leading "ALL" entry exists, in which case combo index 0
		/// means no filter on this field.
		/// </summary>
		public class Field {
			private string m_id;
			private string m_name;
			private string[] m_values;
			private string[] m_valueIndices;
			private IFieldListener m_listener;
			private int m_selectedValueComboIndex;
			private bool m_hasAnyValue;

			public bool HasAnyValue {
				get { return m_hasAnyValue; }
			}

			public string Id {
				get { return m_id; }
			}

			public string Name {
				get { return m_name; }
			}

			/// <summary>
			/// Keys and labels are copied in the dictionary's enumeration order, so index i in both
			/// arrays refers to the same entry. A null or empty dictionary clears both arrays and
			/// sets the combo index to -1.
			/// </summary>
			public SerializableDictionary<string, string> Values {
				set {
					if( value != null && value.Count > 0 ) {
						m_values = new string[ value.Count ];
						m_valueIndices = new string[ value.Count ];
						value.Values.CopyTo( m_values, 0 );
						value.Keys.CopyTo( m_valueIndices, 0 );
					} else {
						m_values = null;
						m_valueIndices = null;
						m_selectedValueComboIndex = -1;
					}
				}
			}

			/// <summary>
			/// Gives the key sent in the filter. With an "ALL" entry, combo index 2 becomes array
			/// index 1, giving m_valueIndices[1]. An index out of range, or -1, gives null.
			/// </summary>
			public string SelectedValueIndex {
				get {
					if( m_hasAnyValue && m_selectedValueComboIndex == 0 ) {
						// No filter on that field
						return null;
					} else {
						int index = ( ( m_hasAnyValue ) ? m_selectedValueComboIndex - 1 : m_selectedValueComboIndex );
						if( m_valueIndices != null && index >= 0 && index < m_valueIndices.Length ) {
							return m_valueIndices[ index ];
						}
					}
					return null;
				}
			}

			/// <summary>
			/// Same mapping as SelectedValueIndex, but returns the label shown in the combo.
			/// </summary>
			public string SelectedValue {
				get {
					if( m_hasAnyValue && m_selectedValueComboIndex == 0 ) {
						// No filter on that field
						return null;
					} else {
						int index = ( ( m_hasAnyValue ) ? m_selectedValueComboIndex - 1 : m_selectedValueComboIndex );
						if( m_values != null && index >= 0 && index < m_values.Length ) {
							return m_values[ index ];
						}
					}
					return null;
				}
			}

			public int SelectedValueComboIndex {
				get { return m_selectedValueComboIndex; }
			}

			public Field( string id, string name, IFieldListener listener, bool hasAnyValue ) {
				m_id = id;
				m_name = name;
				m_values = null;
				m_valueIndices = null;
				m_listener = listener;
				m_hasAnyValue = hasAnyValue;
				m_selectedValueComboIndex = 0;
			}
		}

		/// <summary>
		/// Builds the internal-panel filter through an ordered chain of Fields. The dataset field
		/// comes first, then one field per granularity entry of the chosen dataset. Changing a
		/// field clears every later field and fetches values for the next one, one request at a
		/// time through a queue, until the last level where available periods are requested.
		/// </summary>
		public class Form : IFieldListener {
			private List<Field> m_fields;
			private Turnover_Dataset_VO[] m_datasets;
			private Turnover_Dataset_VO m_selectedDataset;
			private Turnover_Data_Filter_VO m_userDataFilter;
			private string m_datasetFieldId = "dataset";
			private string m_posCodeFieldId = "pos_code";
			private string m_posClusterFieldId = "pos_cluster";
			private string m_allString = "ALL";
			/// <summary>
			/// The head is the field whose values request is in flight; it is removed only when
			/// that response arrives.
			/// </summary>
			private Queue<Field> m_fieldsWaitingForSegmentationValues;
			/// <summary>
			/// While set, OnFieldChanged ignores changes caused by rebuilding the dataset combo.
			/// </summary>
			private bool m_overrideOnFieldChanged;

			public Turnover_Data_Filter_VO UserDataFilter {
				get { return m_userDataFilter; }
			}

			/// <summary>
			/// The localized "ALL" label must be set before any field values are built, since
			/// SetFieldValues prepends it.
			/// </summary>
			public Form( Turnover_Dataset_VO[] datasets ) {
				//datasets
				m_fields = new List<Field>();
				m_fieldsWaitingForSegmentationValues = new Queue<Field>();
				m_allString = Localizer.GetInstance().Localize( "guideline.3d.win.turnover.all" );
				InitDatasets( datasets, true );
			}

			/// <summary>
			/// Keys and labels are both dataset names, so two datasets with the same name make
			/// Dictionary.Add throw. The "---" placeholder is added only on the first call. Later
			/// calls reuse field 0, which is always the dataset field.
			/// </summary>
			private void InitDatasets( Turnover_Dataset_VO[] datasets, bool addDummyValue ) {
				if( datasets != null ) {
					m_datasets = datasets;
					// Construct dataset values
					SerializableDictionary<string, string> dict = new SerializableDictionary<string, string>();
					if( addDummyValue ) {
						dict.Add( "---", "---" );
					}
					for( int i = 0; i < datasets.Length; i++ ) {
						string dataset = datasets[ i ].name;
						dict.Add( dataset, dataset );
					}

					// Create dataset field
					Field datasetField = null;
					int selectedIndex = -1;
					if( m_fields.Count == 0 ) {
						datasetField = AddField( m_datasetFieldId, Localizer.GetInstance().Localize( "guideline.3d.win.turnover." + m_datasetFieldId ), false );
					} else {
						datasetField = m_fields[ 0 ];
						selectedIndex = datasetField.SelectedValueComboIndex - 1;
					}
					SetFieldValues( datasetField, dict, false );
					if( selectedIndex > 0 ) {
						Debug.LogWarning( "Need to inform turnover panel, to update combo" );
					}
				}
			}

			/// <summary>
			/// Builds the filter and the segmentation fields for a chosen dataset, or handles
			/// clearing when the dataset is null.
			/// </summary>
			private void SetCurrentDataset( Turnover_Dataset_VO dataset ) {
				// Update initial datasets if the selected one is cleared
				if( m_selectedDataset == null ) {
					// On the first choice the dataset list is rebuilt without "---", with field
					// changes suppressed so the rebuild does not re-enter OnFieldChanged.
					m_overrideOnFieldChanged = true;
					// Reinit datasets as selected dataset was resetted
					InitDatasets( m_datasets, false );
				}
				m_selectedDataset = dataset;
				if( dataset != null ) {
					// The user filter starts as a copy built from the dataset's own filter;
					// selections are written into it later by UpdateUserDataFilter.
					m_userDataFilter = new Turnover_Data_Filter_VO( m_selectedDataset.filter );
					// Create fields according to the selected dataset
					if( dataset.filter != null ) {
						if( dataset.filter.granularity != null && dataset.filter.granularity.Count > 0 ) {
							bool needToAddSegmentationField = false;
							// One field per granularity entry in its order. A pos_code entry is
							// preceded by a pos_cluster field with no values.
							foreach( KeyValuePair<int, string> segmentationIndex in dataset.filter.granularity ) {
								// Add additional fields if granularity = pos_code
								string segmentationId = segmentationIndex.Value;
								if( segmentationId.Equals( m_posCodeFieldId ) ) {
									Field posField = AddField( m_posClusterFieldId, Localizer.GetInstance().Localize( "guideline.3d.win.turnover.segmentation." + m_posClusterFieldId ), true );
									SetFieldValues( posField, null, false );
									needToAddSegmentationField = true;
								}

								// Create field according to granularity
								Field field = AddField( segmentationId, Localizer.GetInstance().Localize( "guideline.3d.win.turnover.segmentation." + segmentationId ), true );
								// Set field values according to existing segmentations values of the selected dataset
								if( dataset.filter.segmentation != null ) {
									SerializableDictionary<string, string> dict = null;
									SerializableDictionary<int, string> segmentationValuesIndexed;
									// Values are preloaded only for the first field whose
									// segmentation exists in the dataset, and only if no pos_code
									// came before it. After that the flag is true, so later fields
									// get null values and wait for RequestFieldValues.
									if( !needToAddSegmentationField && dataset.filter.segmentation.TryGetValue( segmentationId, out segmentationValuesIndexed ) ) {
										dict = new SerializableDictionary<string, string>();
										foreach( KeyValuePair<int, string> segIndex in segmentationValuesIndexed ) {
											dict.Add( segIndex.Value, segIndex.Value );										
										}
										needToAddSegmentationField = true;
									}
									SetFieldValues( field, dict, false );
								} else {
									Logger.LogError( "Dataset : " + dataset.name + " segmentation is undefined!\n" );
								}
							}
						} else {
							// A dataset without granularity has nothing to choose, so available
							// periods are requested straight away.
							Logger.LogWarning( "No granularity found on dataset : " + dataset.name + "\n" );
							TurnoverController.GetInstance().ShowFetchLoading.Value = true;
							ServicesManager.GetInstance().GetTurnoverFilteredPeriods( m_userDataFilter, OnTurnoverFilteredPeriodAvailable );
						}
					} else {
						Logger.LogError( "Note data filter found on dataset : " + dataset.name + "\n" );
					}
				} else {
					// Clear all fields
					if( m_fields.Count > 1 ) {
						for( int i = 1; i < m_fields.Count; i++ ) {
							Field field = m_fields[ i ];
							if( !field.Id.Equals( m_datasetFieldId ) ) {
								Debug.LogWarning( "TODO: remove combo field from turnover panel " + field.Id );
							}
						}
					}
				}
				if( m_overrideOnFieldChanged ) {
					m_overrideOnFieldChanged = false;
				}
			}

			/// <summary>
			/// Rebuilds the filter from the dataset and, for each field with a real selection (not
			/// the "ALL" entry), stores {field position: selected key} under the field id,
			/// replacing earlier values. Selecting key "R1" in field 2 "region" gives
			/// segmentation["region"] = {2: "R1"}.
			/// </summary>
			private void UpdateUserDataFilter() {
				m_userDataFilter = new Turnover_Data_Filter_VO( m_selectedDataset.filter );
				for( int i = 0; i < m_fields.Count; i++ ) {
					Field field = m_fields[ i ];
					if( ( field.HasAnyValue && field.SelectedValueComboIndex != 0 ) || !field.HasAnyValue ) {
						if( !field.Id.Equals( m_datasetFieldId ) && field.SelectedValue != null) {
							SerializableDictionary<int, string> segmentationValues = null;
							if( m_userDataFilter.segmentation.TryGetValue( field.Id, out segmentationValues ) ) {
								segmentationValues.Clear();
								segmentationValues.Add( i, field.SelectedValueIndex );
							} else {
								m_userDataFilter.segmentation.Add( field.Id, new SerializableDictionary<int, string>() { { i, field.SelectedValueIndex } } );
							}
						}
					}
				}
			}

			private Field GetField( string id ) {
				for( int i = 0; i < m_fields.Count; i++ ) {
					Field field = m_fields[ i ];
					if( field.Id.Equals( id ) ) {
						return field;
					}
				}
				return null;
			}

			/// <summary>
			/// Matches by reference and returns null for the last field or a field not in the list.
			/// </summary>
			private Field GetNextField( Field field ) {
				int n = m_fields.Count;
				for( int i = 0; i < n; i++ ) {
					if( m_fields[ i ] == field ) {
						if( i < n - 1 ) {
							return m_fields[ i + 1 ];
						}
					}
				}
				return null;
			}

			private Field GetPreviousField( Field field ) {
				int n = m_fields.Count;
				for( int i = 0; i < n; i++ ) {
					if( m_fields[ i ] == field ) {
						if( i > 0 ) {
							return m_fields[ i - 1 ];
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Empties this field and, by recursion, every field after it to the end of the chain.
			/// </summary>
			private void ClearFieldAndNextFields( Field field ) {
				if( field != null ) {
					field.Values = null;
					Debug.LogWarning( "TODO: set combo fields in turnover panel" );

					Field nextField = GetNextField( field );
					if( nextField != null ) {
						ClearFieldAndNextFields( nextField );
					}
				}
			}

			/// <summary>
			/// The order of AddField calls defines the chain order that GetNextField and
			/// UpdateUserDataFilter use.
			/// </summary>
			private Field AddField( string id, string name, bool hasAnyValue ) {
				Field field = new Field( id, name, this, hasAnyValue );
				m_fields.Add( field );
				Debug.LogWarning( "TODO: add combo fields to turnover panel " );
				return field;
			}

			/// <summary>
			/// Stores the values and builds the display list. For fields with an "ALL" entry the
			/// label is prepended unless it is already there: {a: A, b: B} gives ["ALL", "A", "B"].
			/// Combo index 1 then maps to array index 0, matching Field's offset.
			/// </summary>
			private void SetFieldValues( Field field, SerializableDictionary<string, string> values, bool containsAnyValueAlready ) {
				field.Values = values;
				string[] valuesToAdd = null;
				if( values != null ) {
					if( field.HasAnyValue && !containsAnyValueAlready ) {
						valuesToAdd = new string[ values.Count + 1 ];
						valuesToAdd[ 0 ] = m_allString;
						values.Values.CopyTo( valuesToAdd, 1 );
					} else {
						valuesToAdd = new string[ values.Count ];
						values.Values.CopyTo( valuesToAdd, 0 );
					}
				}

				Debug.LogWarning( "TODO: update combo fields in turnover panel" );
			}

			/// <summary>
			/// Called when a field value changed.
			/// </summary>
			/// <param name="field">Field.</param>
			public void OnFieldChanged( Field field ) {
				// Changes made while datasets are being rebuilt are ignored.
				if( m_overrideOnFieldChanged ) {
					return;
				}

				// A null label covers both "ALL" and an empty or out-of-range selection; either
				// way every later field loses its values.
				if( field.SelectedValue == null ) {
					// No value selected for this field, clear next fields
					Field nextField = GetNextField( field );
					if( nextField != null ) {
						ClearFieldAndNextFields( nextField );
					}
					Debug.LogWarning( "TODO: hide dates to turnover panel " );
				} else {
					// A value is selected, generate next combos according to
					// next segmentations values in selected dataset if any
					if( field.Id.Equals( m_datasetFieldId ) ) {
						// Remove all fields (Temporarily like this, may resex this algo later...)
						for( int i = 0; i < m_fields.Count; i++ ) {
							if( !m_fields[ i ].Id.Equals( m_datasetFieldId ) ) {
								Debug.LogWarning( "TODO: remove combo field from turnover panel" );
							}
						}
						// A newly chosen dataset resets the chain to the dataset field alone
						// before SetCurrentDataset adds fields for it.
						m_fields.Clear();
						m_fields.Add( field );
						// Dataset selected, generate segmentations values inputs accordingly
						Debug.LogWarning( "TODO: hide dates in turnover panel" );

						for( int i = 0; i < m_datasets.Length; i++ ) {
							Turnover_Dataset_VO dataset = m_datasets[ i ];
							if( dataset.name.Equals( field.SelectedValue ) ) {
								// Dataset chosen, retrieve all filters to exploit with next combobox
								SetCurrentDataset( dataset );
								break;
							}
						}
					} else {
						// For a segmentation field, later fields are cleared and the filter
						// rebuilt before asking for the next field's values. At the last field the
						// available periods are requested with the current filter.
						Field nextField = GetNextField( field );
						if( nextField != null ) {
							// Clear next
							ClearFieldAndNextFields( nextField );

							// Update user data filter
							UpdateUserDataFilter();

							// Retrieve datas of next field Giving current filter
							RequestFieldValues( nextField );
							Debug.LogWarning( "TODO: hide dates in turnover panel" );
						} else {
							TurnoverController.GetInstance().ShowFetchLoading.Value = true;
							ServicesManager.GetInstance().GetTurnoverFilteredPeriods( m_userDataFilter, OnTurnoverFilteredPeriodAvailable );
						}
					}
				}
			}

			/// <summary>
			/// Each period entry is read as two values at keys 0 and 1, the start and the end. The
			/// loading indicator is lowered whether or not any period came back.
			/// </summary>
			private void OnTurnoverFilteredPeriodAvailable( SerializableDictionary<int, SerializableDictionary<int, double>> periods ) {
				TurnoverController.GetInstance().ShowFetchLoading.Value = false;
				if( periods != null && periods.Count > 0 ) {
					double[] dateStart = new double[ periods.Count ];
					double[] dateEnd = new double[ periods.Count ];
					int index = 0;
					foreach( KeyValuePair<int, SerializableDictionary<int, double>> period in periods ) {
						dateStart[ index ] = period.Value[ 0 ];
						dateEnd[ index ] = period.Value[ 1 ];
						index++;
					}

					Debug.LogWarning( "TODO: show available dates in turnover panel" );
				} else {
					Logger.Log( "No periods available with the current filter\n" );

					Debug.LogWarning( "TODO: hide available dates in turnover ppanel" );
				}
			}

			private void RequestFieldValues( Field field ) {
				// Run requests one at a time to avoid to ignore further field value selection
				// if field value combo was changed after a first request, we need to cancel all
				// previous requests on next fields values while re-requesting for the current one
				// when first request response comes
				m_fieldsWaitingForSegmentationValues.Enqueue( field );
				// Only an empty queue starts a request. Otherwise the response to the request in
				// flight goes on to the next queued field.
				if( m_fieldsWaitingForSegmentationValues.Count == 1 ) {
					ProcessFieldValuesRequests();
				}
			}

			/// <summary>
			/// Peek rather than Dequeue keeps the field at the head, so
			/// OnSegmentationValuesAvailable can pair the response with it.
			/// </summary>
			private void ProcessFieldValuesRequests() {
				if( m_fieldsWaitingForSegmentationValues.Count > 0 ) {
					// Field values not available, need to retrieve them
					Field field = m_fieldsWaitingForSegmentationValues.Peek();
					Debug.LogWarning( "TODO: show combo field loading" );
					ServicesManager.GetInstance().GetSegmentationValues( field.Id, m_userDataFilter, OnSegmentationValuesAvailable );
				}
			}

			/// <summary>
			/// The response belongs to the head of the queue. If values came back they fill the
			/// field, and a field with no "ALL" entry also queues the next field. If not, the field
			/// gets a lone "ALL" option and the chain moves on, or periods are requested at the
			/// last field. Any queued field then gets its own request.
			/// </summary>
			private void OnSegmentationValuesAvailable( SerializableDictionary<string, string> values ) {
				if( m_fieldsWaitingForSegmentationValues.Count > 0 ) {
					Field field = m_fieldsWaitingForSegmentationValues.Dequeue();
					Debug.LogWarning( "TODO: hide combo field loading" );
					if( field == null ) {
						// Should not occur as we're using a Queue
						Logger.LogError( "Processed field is undefined!\n" );
						return;
					} else {
						if( values != null ) {
							// Field values retrieved, update field values and continue processing next requests if any
							SetFieldValues( field, values, false );

							if( !field.HasAnyValue ) {
								// Continue process of next fields if current field contains any value
								Field nextField = GetNextField( field );
								if( nextField != null ) {
									m_fieldsWaitingForSegmentationValues.Enqueue( nextField );
								}
							}
						} else {
							// Field values not retrieved yet, Request next field value then request this one again which should be
							// retrieved then if ever the user didn't relaunch a refiltering while previous request is sent
							Logger.Log( "Segmentation : " + field.Id + " values are undefined. Process next field...\n" );

							SetFieldValues( field, new SerializableDictionary<string, string>() { { m_allString, m_allString } }, true );

							Field nextField = GetNextField( field );
							if( nextField != null ) {
								m_fieldsWaitingForSegmentationValues.Enqueue( nextField );
							} else {
								// Get periods only if we reached timeline datastructure level
								TurnoverController.GetInstance().ShowFetchLoading.Value = true;
								ServicesManager.GetInstance().GetTurnoverFilteredPeriods( m_userDataFilter, OnTurnoverFilteredPeriodAvailable );
							}
						}

						if( m_fieldsWaitingForSegmentationValues.Count > 0 ) {
							ProcessFieldValuesRequests();
						}
					}
				} else {
					// Should not occur as we are using a Q
					Logger.LogError( "Fields waiting for segmentation values queue is empty!\n" );
				}
			}
		}

		/// <summary>
		/// Builds the turnover filter from a JSON config sent by an outside panel instead of from
		/// combo selections.
		/// </summary>
		public class ExternalForm {
			private Turnover_Dataset_VO[] m_datasets;
			private Turnover_Data_Filter_VO m_filter;

			public Turnover_Data_Filter_VO UserDataFilter {
				get { return m_filter; }
			}

			public ExternalForm( Turnover_Dataset_VO[] datasets ) {
				m_datasets = datasets;
			}

			/// <summary>
			/// Expects "datasetId" as a string, an optional "segmentationValues" object of string
			/// arrays, and a "dates" object with string "startDate" and "endDate" timestamps.
			/// JObject.Parse throws on malformed JSON. An unknown or missing dataset id returns
			/// null and leaves the previous filter in place.
			/// </summary>
			public Dictionary<string, string> SetFilterConfig( string filterConfigJson ) {
				JObject jObject = JObject.Parse( filterConfigJson );
				JToken datasetIdToken = jObject.SelectToken( "datasetId" );
				Dictionary<string, string> summary = new Dictionary<string, string>();

				Turnover_Dataset_VO dataset = null;
				if( ( datasetIdToken != null ) && ( datasetIdToken.Type == JTokenType.String ) ) {
					for( int i = 0; i < m_datasets.Length; i++ ) {
						Turnover_Dataset_VO dataVo = m_datasets[ i ];
						if( dataVo.id == datasetIdToken.Value<string>() ) {
							dataset = dataVo;
							break;
						}
					}
					if( dataset == null ) {
						Logger.LogError( "Unable to find the selected dataset id : " + datasetIdToken.Value<string>() + " in datasets list\n" );
						return null;
					}
				} else {
					Logger.LogError( "filter config datasetId key is undefined or invalid\n" );
					return null;
				}
				// Each call starts again from the dataset's filter, so segmentations from an
				// earlier config do not carry over.
				m_filter = new Turnover_Data_Filter_VO( dataset.filter );
				summary.Add( Localizer.GetInstance().Localize( "guideline.3d.win.turnover.dataset" ), dataset.name );

				JToken segmentationValuesToken = jObject.SelectToken( "segmentationValues" );
				if( segmentationValuesToken != null && segmentationValuesToken.Type == JTokenType.Object && segmentationValuesToken.HasValues ) {
					foreach( JToken segmentationToken in segmentationValuesToken ) {
						string segmentationName = segmentationToken.ToObject<JProperty>().Name;
						JToken valuesToken = segmentationToken.ToObject<JProperty>().Value;
						if( valuesToken != null && valuesToken.Type == JTokenType.Array ) {
							// The index counts every array element, skipped ones included, so
							// stored positions match the JSON array: ["a", 5, "b"] gives {0: "a",
							// 2: "b"}.
							int index = -1;
							bool segmentationCleared = false;
							foreach( JToken valueToken in valuesToken ) {
								index++;
								if( valueToken != null && valueToken.Type == JTokenType.String ) {
									string value = valueToken.Value<string>();
									SerializableDictionary<int, string> segmentationIndexValue = null;
									if( m_filter.segmentation.TryGetValue( segmentationName, out segmentationIndexValue ) ) {
										// The first valid value clears the segmentation copied
										// from the dataset, so the config replaces those values
										// rather than adding to them.
										if( !segmentationCleared ) {
											segmentationIndexValue.Clear();
										}
										segmentationIndexValue.Add( index, value );
									} else {
										m_filter.segmentation.Add( segmentationName, new SerializableDictionary<int, string>() { { index, value } } );
									}
									segmentationCleared = true;

									string localizedSegName = Localizer.GetInstance().Localize( "guideline.3d.win.turnover.segmentation." + segmentationName );
									// Several values of one segmentation are joined in the
									// summary, for example "a, b".
									if( summary.ContainsKey( localizedSegName ) ) {
										summary[ localizedSegName ] += ", " + value;
									} else {
										summary.Add( localizedSegName, value );
									}
								} else {
									Logger.Log( "Segmentation value is undefined or invalid\n" );
								}
							}
						} else {
							Logger.LogError( "Segmentation values array is undefined or invalid\n" );
						}
					}
				}

				JToken datesToken = jObject.SelectToken( "dates" );
				if( datesToken != null && datesToken.Type == JTokenType.Object ) {
					JToken startDateToken = datesToken.SelectToken( "startDate" );
					if( ( startDateToken != null ) && ( startDateToken.Type == JTokenType.String ) ) {
						m_filter.dateStart = startDateToken.Value<string>();
						// The timestamp string goes through double.Parse, which throws
						// FormatException if it is not numeric.
						summary.Add( Localizer.GetInstance().Localize( "guideline.3d.win.turnover.analysis.from" ), Localizer.GetInstance().UnixTimeStampToLocalizedDate( double.Parse(startDateToken.Value<string>()) ) );
					}
					else {
						Logger.LogError( "Turnover filter start date is invalid\n" );
					}

					JToken endDateToken = datesToken.SelectToken( "endDate" );
					if( ( endDateToken != null ) && ( endDateToken.Type == JTokenType.String ) ) {
						m_filter.dateEnd = endDateToken.Value<string>();
						summary.Add( Localizer.GetInstance().Localize( "guideline.3d.win.turnover.analysis.to" ), Localizer.GetInstance().UnixTimeStampToLocalizedDate( double.Parse(endDateToken.Value<string>()) ) );
					} else {
						Logger.LogError( "Turnover filter end date is invalid\n" );
					}
				} else {
					Logger.LogError( "Turnover filter dates are invalid\n" );
				}

				// The dataset entry is always added earlier, so at this point the summary is never
				// empty and is returned.
				return (summary.Count > 0 ) ? summary : null;
			}
		}
		#endregion
	}
}
