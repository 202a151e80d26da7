/*
 * Holds the display settings of a control outline that are written to and read from XML: wall
 * height, four packed color values for the outer walls, inner walls, floor and ceiling, and a flag
 * for showing the mesh. Each setting is a private field with a public property that the XML
 * serializer reads and writes under its lowercase element name.
 */
using System;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using UIControlAttributes;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale
{
    public class ControlOutlineManipulator : Manipulator
    {
        /// <summary>
        /// Wall height starts at 3.0, and each constructor sets it to 3.0 again after the base
        /// constructor has run.
        /// </summary>
        private float m_wallsHeight = 3.0f;
        [System.Xml.Serialization.XmlElementAttribute("wallsHeight")]
        public float WallsHeight { get { return m_wallsHeight; } set { m_wallsHeight = value; } }
        /// <summary>
        /// Colors are stored as unsigned integers and default to 0 until XML or a caller supplies a
        /// value.
        /// </summary>
        private uint m_wallsExternalColor = 0;
        [System.Xml.Serialization.XmlElementAttribute("wallsExternalColor")]
        public uint WallsExternalColor { get { return m_wallsExternalColor; } set { m_wallsExternalColor = value; } }
        private uint m_wallsInternalColor = 0;
        [System.Xml.Serialization.XmlElementAttribute("wallsInternalColor")]
        public uint WallsInternalColor { get { return m_wallsInternalColor; } set { m_wallsInternalColor = value; } }
        private uint m_floorColor = 0;
        [System.Xml.Serialization.XmlElementAttribute("floorColor")]
        public uint FloorColor { get { return m_floorColor; } set { m_floorColor = value; } }
        private uint m_ceilingColor = 0;
        [System.Xml.Serialization.XmlElementAttribute("ceilingColor")]
        public uint CeilingColor { get { return m_ceilingColor; } set { m_ceilingColor = value; } }
        private bool m_showMesh = true;
        [System.Xml.Serialization.XmlElementAttribute("showMesh")]
        public bool ShowMesh { get { return m_showMesh; } set { m_showMesh = value; } }

        public ControlOutlineManipulator(int id, String name) : base(id, name) { m_wallsHeight = 3.0f; }
        public ControlOutlineManipulator(String name) : base(name) { m_wallsHeight = 3.0f; }
        public ControlOutlineManipulator() : base() { m_wallsHeight = 3.0f; }
    }
}
