/*
 * Shows popup windows on the overlay canvas, with at most one instance per skin at a time. The
 * skin selects a template from the serialized mapping list. The window is created through the
 * injected Zenject factory and initialised with the caller's context. The skin stays recorded as
 * displayed until the window raises OnDestroyEvent. Awake must run before DisplayPopup, because it
 * creates the set of displayed skins.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace LORREDOR.UI
{
	public class PopupController : MonoBehaviour, Interface.IPopupController
	{
		public class PopupWindowFactory : PlaceholderFactory<UnityEngine.Object, PopupWindow>
		{
		}

		[System.Serializable]
		public class Mapping
		{
			public Interface.PopupSkin skin;
			public PopupWindow template;
		}

		public List<Mapping> popupTemplates;

		private PopupWindowFactory _popupWindowFactory;

		private HashSet<Interface.PopupSkin> _displayedPopupSkins = null;

		[Inject]
		[UsedImplicitly]
		private void Init(PopupWindowFactory popupWindowFactory)
		{
			_popupWindowFactory = popupWindowFactory;
		}

		private void Awake()
		{
			UI.Interface.UIMainController.Instance.RegisterPopupController(this);
			_displayedPopupSkins = new HashSet<Interface.PopupSkin>();
		}

		public GameObject DisplayPopup(Interface.PopupContext context, Interface.PopupSkin skin = Interface.PopupSkin.Default)
		{
			// A second request for a skin that is still open returns null and creates nothing.
			if (_displayedPopupSkins.Contains(skin))
			{
				Logger.LogWarning("PopupController.DisplayPopup: Cannot display skin= " + skin + ", because it is already displayed.", null);
				return null;
			}
			PopupWindow template = null;
			for (int i = 0; i < popupTemplates.Count; ++i)
			{
				if (popupTemplates[i].skin == skin)
				{
					template = popupTemplates[i].template;
					_displayedPopupSkins.Add(skin);
					break;
				}
			}
			if (template == null)
			{
				// Falls back to the first mapping, so popupTemplates must not be empty.
				Logger.LogError("No popup template declared for skin=" + skin + ", using default instead", null);
				template = popupTemplates[0].template;
				_displayedPopupSkins.Add(popupTemplates[0].skin);
			}
			PopupWindow go = _popupWindowFactory.Create(template);
			go.transform.SetParent(UI.Interface.UIMainController.Instance.OverlayCanvas.transform, false);
			go.transform.localScale = Vector3.one;
			go.Init(context);
			// When the window is destroyed, the requested skin is freed so it can be displayed
			// again.
			go.OnDestroyEvent += delegate ()
			{
				_displayedPopupSkins.Remove(skin);
			};
			return go.gameObject;
		}
	}
}
