/*
 * Makes a window modal by creating a half-transparent black Image that stretches over the window's
 * parent. The Image is inserted at the window's sibling index, so it sits directly behind the
 * window and covers everything drawn before it. The overlay is destroyed together with this
 * component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
	public class Modal : MonoBehaviour
	{ 
		GameObject clickFilter;
		void Start()
		{
			Image img;
			clickFilter = new GameObject("Click Filter");
			img = clickFilter.AddComponent<Image>();
			img.color = new Color(0, 0, 0, .5f);
            clickFilter.transform.SetParent(transform.parent,true);
            clickFilter.transform.SetSiblingIndex(transform.GetSiblingIndex());
			img.transform.localScale = Vector3.one;
			img.transform.localPosition = Vector3.zero;
			img.rectTransform.anchorMin = Vector2.zero;
			img.rectTransform.anchorMax = Vector2.one;
			img.rectTransform.offsetMin = Vector2.zero;
			img.rectTransform.offsetMax = Vector2.zero;
		}

		void OnDestroy()
		{
			Destroy(clickFilter);
		}
	}
}
