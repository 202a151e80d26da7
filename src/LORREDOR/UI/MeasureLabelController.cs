/*
 * Registers with the main UI controller on Awake, clones the label template for each Create call
 * and exposes the material for in-front label drawing.
 */
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.UI
{
	public class MeasureLabelController : MonoBehaviour, IMeasureLabelController
	{
		public MeasureLabel template;
		public Material noZTextMaterial;
		public void Awake()
		{
			UIMainController.Instance.RegisterMeasureLabelController(this);
		}

		public IMeasureLabel Create()
		{
			return Instantiate(template);
		}

		public Material NoZTextMaterial
		{
			get
			{
				return noZTextMaterial;
			}
		}
	}
}
