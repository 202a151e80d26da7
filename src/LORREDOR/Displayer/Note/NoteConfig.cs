/*
 * Holds two colour palettes, one for text and one for notes. Each palette is exposed as Unity
 * Color arrays for code and as hexadecimal string arrays that XmlSerializer reads and writes under
 * TextColors/TextColor and NoteColors/NoteColor. The string setters rebuild the Color arrays, so
 * deserializing replaces both palettes whole.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

using LORREDOR.Displayer;

using LORREDOR.Utils;

namespace LORREDOR.Displayer.Note
{
    [System.Serializable]
	public class NoteConfig
	{
		Color[] m_textColors;
		Color[] m_noteColors;

		#region Properties

		[XmlIgnore]
		public Color[] TextColors
		{
			get
            {
				return m_textColors;
            }
			set
            {
				m_textColors = value;
            }
		}

		/// <summary>
		/// Each colour passes through RGBColorToInteger and is written as uppercase hex with no
		/// prefix or padding ("{0:X}"). A null palette gives null.
		/// </summary>
		private string[] ColorsToStrings(Color[] colors)
        {
			if (colors != null)
            {
				string[] sColors = new string[colors.Length];

				for (int i = 0; i < colors.Length; i++)
                {
					sColors[i] = string.Format("{0:X}", MiscUtils.RGBColorToInteger(colors[i]));
                }

				return sColors;
            }

			return null;
        }

		/// <summary>
		/// Parses each string as a base-16 uint, so a non-hex entry makes Convert.ToUInt32 throw. A
		/// null or empty list yields null rather than an empty array.
		/// </summary>
		private Color[] StringsToColors(string[] sColors)
        {
			if (sColors != null && sColors.Length > 0)
            {
				Color[] colors = new Color[sColors.Length];

				for (int i = 0; i < sColors.Length; i++)
                {
					colors[i] = MiscUtils.ParseRGBColorInteger(System.Convert.ToUInt32(sColors[i], 16));
                }

				return colors;
            }

			return null;
        }

		[XmlArray("TextColors")]
		[XmlArrayItem("TextColor")]
		public string[] sTextColors
        {
			get
            {
				return ColorsToStrings(m_textColors);
            }
			set
            {
				m_textColors = StringsToColors(value);
            }
        }

		[XmlIgnore]
		public Color[] NoteColors
		{
			get
			{
				return m_noteColors;
			}
			set
			{
				m_noteColors = value;
			}
		}

		[XmlArray("NoteColors")]
		[XmlArrayItem("NoteColor")]
		public string[] sNoteColors
		{
			get
			{
				return ColorsToStrings(m_noteColors);
			}
			set
			{
				m_noteColors = StringsToColors(value);
			}
		}

		#endregion
	}
}
