/*
 * Item subclass with no members of its own, exposed in the component menu.
 */
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/GenericItem")]
public class GenericItem : Item
{

}
