using LORREDOR.Command;
using LORREDOR.Displayer.CommandsItems;
using LORREDOR.Displayer.GenericDisplayer;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Reader.Document;
using LORREDOR.Displayer.Items.Writer.Document;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Displayer.Scene.Reader;
using LORREDOR.Displayer.Scene.Writer;
using LORREDOR.Utils;
using UnityEngine;


namespace LORREDOR.Displayer.Commands.ModeledPointOfSale
{
    public enum ModeledPosColor
    {
        ExternalWalls,
        InternalWalls,
        Floor,
        Ceiling,
    }
}
