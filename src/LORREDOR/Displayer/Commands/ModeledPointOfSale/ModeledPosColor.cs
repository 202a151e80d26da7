/*
 * Enumerates four surface categories of a modeled point of sale: external walls, internal walls,
 * floor and ceiling.
 */
using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Displayer.Scene.Reader;
using LORREDOR.Displayer.Scene.Writer;
using LORREDOR.Utils;
using UnityEngine;


namespace LORREDOR.Displayer.Commands.ModeledPointOfSale
{
    /// <summary>
    /// Members take the implicit values 0 to 3.
    /// </summary>
    public enum ModeledPosColor
    {
        ExternalWalls,
        InternalWalls,
        Floor,
        Ceiling,
    }
}
