using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.UI
{
	public class LoadingWheelController : MonoBehaviour, ILoadingWheelController
	{
		public LoadingWheel loadingWheel2D, loadingWheel3D;

		private void Awake()
		{
			// Registers in Awake, so UIMainController.Instance must already exist when this
			// component wakes.
			UIMainController.Instance.RegisteLoadingWheelController(this);
		}

		/// <summary>
		/// Create a GameObject containing the loading wheel image. 
		/// </summary>
		/// <param name="parentUi">The parend of the GameObject created</param>
		public GameObject Create(Transform parentUi)
		{
			LoadingWheel loadingWheel = Instantiate(loadingWheel2D, parentUi);
			// Forces unit scale, whatever the template's own scale is.
			loadingWheel.transform.localScale = Vector3.one;
			return loadingWheel.gameObject;
		}

		/// <summary>
		/// Create a GameObject containing the loading wheel image in a specified world position. 
		/// </summary>
		/// <param name="worldPosition">The world position at which to place the image.</param>
		public GameObject Create(Vector3 worldPosition)
		{
			var loadingWheel = Instantiate(loadingWheel3D, UIMainController.Instance.MainCanvas.transform);
			loadingWheel.transform.localScale = Vector3.one;
			// Runs after parenting to the main canvas, so the first placement happens within that
			// canvas.
			loadingWheel.SetWorldPosition(worldPosition);

			return loadingWheel.gameObject;
		}
	}
}
