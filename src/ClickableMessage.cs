/*
 * Splits a UI Text around the one span that matches the pattern into three child texts laid out in
 * a row. The middle piece is a button that raises the serialized click event, and the original
 * Text is hidden.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Component that allow to create notification window with clickable text
/// </summary>
[RequireComponent(typeof(Text))]
public class ClickableText : MonoBehaviour
{
    [Serializable]
    private class ButtonClickedEvent : UnityEvent { }
    /// <summary>
    /// The pattern needs exactly one capturing group, because Regex.Split then puts the captured
    /// text into its result between the surrounding pieces.
    /// </summary>
    [SerializeField]
    private string _regexPattern = @"<color=#8FC7E8>(.*?)<\/color>";

    [SerializeField]
    private GameObject _textPrefab;

    [SerializeField]
    private GameObject _clickableTextPrefab;

    [SerializeField]
    ButtonClickedEvent _onClick;
    private Text _text;

    /// <summary>
    /// Cached here so Start can read it; RequireComponent keeps a Text on this object.
    /// </summary>
    void Awake()
    {
        _text = GetComponent<Text>();
    }

    void Start()
    {
        var regex = new Regex(_regexPattern);
        string text = _text.text;

        if (regex.Match(text).Success)
        {
            // Example: "Read <color=#8FC7E8>more</color> here" splits into "Read ", "more" and "
            // here"; two matches would give five pieces and take the error branch.
            string[] texts = Regex.Split(text, _regexPattern);
            if (texts.Length == 3)
            {
                // The layout group orders the three children left to right by sibling order, and
                // without forced expansion each keeps its preferred size.
                HorizontalLayoutGroup layoutGroup = _text.gameObject.AddComponent<HorizontalLayoutGroup>();
                layoutGroup.spacing = 0;
                layoutGroup.childForceExpandWidth = false;
                layoutGroup.childForceExpandHeight = false;

                GameObject firstPart = Instantiate(_textPrefab, _text.transform);
                firstPart.name = "firsPart";
                firstPart.transform.SetAsLastSibling();
                firstPart.GetComponent<Text>().text = texts[0];
                RectTransform firstPartRectTransfom = firstPart.GetComponent<RectTransform>();
                firstPartRectTransfom.anchoredPosition = _text.transform.position;
                firstPartRectTransfom.anchorMin = new Vector2(0, 1);
                firstPartRectTransfom.anchorMax = new Vector2(1, 1);

                GameObject clickablePart = Instantiate(_clickableTextPrefab, _text.transform);
                clickablePart.name = "clickablePart";
                clickablePart.transform.SetAsLastSibling();
                clickablePart.GetComponent<Text>().text = texts[1];
                // The clickable prefab must carry a Button; the listener skips invoking when the
                // event is null.
                clickablePart.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { _onClick?.Invoke(); });
                RectTransform clickablePartRectTransfom = clickablePart.GetComponent<RectTransform>();
                clickablePartRectTransfom.anchoredPosition = _text.transform.position;
                clickablePartRectTransfom.anchorMin = new Vector2(0, 1);
                clickablePartRectTransfom.anchorMax = new Vector2(1, 1);

                GameObject lastPart = Instantiate(_textPrefab, _text.transform);
                lastPart.name = "lastPart";
                lastPart.transform.SetAsLastSibling();
                lastPart.GetComponent<Text>().text = texts[2];
                RectTransform lastpartRectTransfom = lastPart.GetComponent<RectTransform>();
                lastpartRectTransfom.anchoredPosition = _text.transform.position;
                lastpartRectTransfom.anchorMin = new Vector2(0, 1);
                lastpartRectTransfom.anchorMax = new Vector2(1, 1);

                // disable _text
                _text.enabled = false;

                // Rebuilds the layout now so the new pieces are placed before the next frame
                // draws.
                Canvas.ForceUpdateCanvases();
            }
            else
            {
                Logger.LogError("Too many matches : " + texts.Length + ", for " + _regexPattern + " in " + text);
            }
        }
        else
        {
            Logger.LogError("Couldn't find a match for " + _regexPattern + " in " + text);
        }
    }
}
