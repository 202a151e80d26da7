using LORREDOR.Command;
using LORREDOR.Displayer.CommandsItems;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Behaviours;
using LORREDOR.Displayer.Items.Reader.Document;
using LORREDOR.Displayer.Items.Writer.Document;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale.Domain;
using LORREDOR.Displayer.Modifier.Opening;
using LORREDOR.Displayer.Modifier.Story;
using LORREDOR.Displayer.Scene.Reader;
using LORREDOR.Displayer.Scene.Writer;
using System;
using UnityEngine;
using BackgroundCanvas = LORREDOR.Displayer.Note.BackgroundController.BackgroundCanvas;
using Object = System.Object;

namespace LORREDOR.Displayer.Note 
{
    /// <summary>
    /// Defines the style of the background
    /// </summary>
    [Serializable]
    public enum BackgroundStyle
    {
        None = 0,
        Bubble,
        BubbleAndArrow,
        Arrow,
    }
}
