/*
 * Turns an arrow image around Z to match a Toggle. It uses rotation when the toggle is on and
 * rotationOff when it is off, both at Start and on every change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class SectionToggle : MonoBehaviour
{
    public Image arrow;
    public float rotation = -90;
    public float rotationOff = 0;

    private void Start()
    {
        Toggle toggle = GetComponent<Toggle>();

        toggle.onValueChanged.AddListener(RotateArrow);
        RotateArrow(toggle.isOn);
    }
    
    private void RotateArrow(bool state)
    {
        arrow.transform.localRotation = Quaternion.Euler(0, 0, state ? rotation : rotationOff);
    }
}
