/*
 * Looks for a BluePrintEffect on its own game object, or adds one, when it starts or is enabled. A
 * RenderConfig is chosen from the inspector list to match the current render quality. On Disable
 * it turns the effect off and adds the stored focus nodes back to the selection. It does nothing
 * per frame itself.
 */
using LORREDOR.Input;
using UnityEngine;
using System.Collections.Generic;
using System;
using LORREDOR.Utils;

namespace Guideline3d
{
	[AddComponentMenu("LORREDOR/Camera/Modes/Blueprint camera mode")]
	public class BlueprintCameraMode : CameraMode
	{		
		public bool m_displayItemCount = false;
		
		public BlueprintSettings.BlueprintJobItemTypes m_exportedItems;
		public bool m_exportModules = true;
		
		public bool m_useShadeIndexedCaption = false;
		
		public Shader m_blueprintEffectShader;
		public Shader m_indexBufferShader;
		public Shader m_erosionDilatationShader;
		public GameObject m_textPrefab;
		public GameObject m_stickerTextPrefab;

		[Serializable]
		public class RenderConfig
		{
			public BluePrintEffect.RenderQuality renderQuality = default(BluePrintEffect.RenderQuality);
			public Font font = null;
			public int exportDpiResolution = 20;
			public int fontSize = 14;
		}		

		public List<RenderConfig> m_renderConfigs;
		public BluePrintEffect.RenderQuality m_renderQuality = default(BluePrintEffect.RenderQuality);
		private BlueprintCameraMode.RenderConfig m_currentRenderConfig = null;

		public BluePrintEffect.RenderQuality RenderQuality 
		{
			get
			{
				return m_renderQuality;
			}
			set
			{
				// The value is stored only while no GuidelineManager instance exists; once one
				// exists, assignments are silently ignored.
				if (GuidelineManager.GetInstance() == null)
				{
					m_renderQuality = value;
                }
				//else Do nothing, to setup the render quality globally use directly the BluePrintEffect
			}
		}

		/// <summary>
		/// The cached config is looked up again when it is missing or its quality no longer matches
		/// m_renderQuality, so changing the quality is picked up on the next read. It can still
		/// return null when no config matches.
		/// </summary>
		public RenderConfig CurrentRenderConfig
		{
			get
			{
				//Safe guard			
				if (m_currentRenderConfig == null || m_currentRenderConfig.renderQuality != m_renderQuality)
				{
					m_currentRenderConfig = GetRenderConfig(m_renderQuality);
				}

				return m_currentRenderConfig;
			}
		}

		/// <summary>
		/// Linear scan in which the first entry with a matching quality wins. If none matches, it
		/// logs an error and returns null, so callers must handle null.
		/// </summary>
		public RenderConfig GetRenderConfig(BluePrintEffect.RenderQuality renderQuality)
		{
			for(int id = 0; id < m_renderConfigs.Count; ++id)
			{
				RenderConfig renderConfig = m_renderConfigs[id];
				if (renderQuality == renderConfig.renderQuality)
				{
					return renderConfig;
				}
			}
			
			Logger.LogError("Unable to find a render config for render quality : " + renderQuality + "\n");
			return null;
		}

		private BluePrintEffect m_blueprintEffect;
		
		// focused nodes to be restored after blueprint process
		private List<Node> m_focusNodes;

		#region Init
		private void Start()
		{
			InitEffect();
		}		
		
		public void InitEffect()
		{		
			m_blueprintEffect = gameObject.GetComponent<BluePrintEffect>();
			
			// Init is called only on an effect that this method adds; an effect already on the
			// object is reused as it is.
			if (m_blueprintEffect == null)
			{
				m_blueprintEffect = gameObject.AddComponent<BluePrintEffect>();
				m_blueprintEffect.Init(this);
			}			
		}
		#endregion
		
		#region Update
		
		public override void Enable ()
		{
			base.Enable();
			
			if (m_blueprintEffect == null)
			{
				InitEffect();
			}
		}

		public override void Disable ()
		{
			base.Disable ();
			
			// The focus nodes are restored only when an effect exists; without one, the selection
			// is left unchanged.
			if (m_blueprintEffect != null)
			{
				m_blueprintEffect.Disable();
				
				// reset node state
				if (m_focusNodes != null)
				{
					for (int iter = 0; iter < m_focusNodes.Count; ++iter)
					{ 
						ManipulationsManager.GetInstance().AddToSelection(m_focusNodes[iter]);
					}
				}			
			}
		}
		
		protected override void Update ()
		{
		}
		
		#endregion				
	}
}
