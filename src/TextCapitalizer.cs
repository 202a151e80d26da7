/*
 * Keeps the attached Text in upper case by converting it whenever its content differs from the
 * value stored on the previous frame.
 */
using UnityEngine;


using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextCapitalizer : MonoBehaviour
{
    private Text _text;

    private string _currentTextValue = string.Empty;
    private void Awake()
    {
        _text = GetComponent<Text>();
    }

    private void Update()
    {
        if (_text.text.Equals(_currentTextValue) == false)
        {
            _text.text = _text.text.ToUpper();
        }

        _currentTextValue = _text.text;
    }
}
