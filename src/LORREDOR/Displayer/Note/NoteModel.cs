/*
 * Models a note attached to a scene node, together with an optional content list of that node's
 * descendants. ContentList mirrors the node tree as ListItem objects carrying selection flags. It
 * flattens that tree into ListItemDisplay rows, merging items that share a catalogue id into one
 * row with an instance count. NoteModel keeps its state in fields and pairs typed properties with
 * string, integer or CDATA properties that XmlSerializer uses, so ToXml and loading go through the
 * same conversions. Setting ParentNode or ShowContentList rebuilds the content list from the
 * parent node reference, and hiding the list drops it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

using LORREDOR.Displayer;
using LORREDOR.Displayer.Resources;

using LORREDOR.Utils;

namespace LORREDOR.Displayer.Note
{
    #region Content List

    /// <summary>
    /// Tree of list items rooted at the note's parent node, built eagerly when the list is created.
    /// </summary>
    public class ContentList
    {
        #region Nested classes

        /// <summary>
        /// One entry per scene node, holding its reference, a selection flag and child entries that
        /// match the node's children.
        /// </summary>
        public class ListItem
        {
            protected NodeReference m_nodeRef;
            bool                    m_isSelected;

            /// <summary>
            /// Filled by the constructor from the node tree; the copy constructor deep-copies it.
            /// </summary>
            List<ListItem>  m_children;

            public NodeReference NodeRef
            {
                get
                {
                    return m_nodeRef;
                }
                set
                {
                    m_nodeRef = value;
                }
            }

            public bool IsSelected
            {
                get
                {
                    return m_isSelected;
                }
                set
                {
                    m_isSelected = value;
                }
            }

            public List<ListItem> Children
            {
                get
                {
                    return m_children;
                }
            }

            /// <summary>
            /// Resolves the catalogue entry through an Item node's model. An Item without a model
            /// logs an error and yields null, and a node that is not an Item yields null silently.
            /// Expects m_nodeRef to be set.
            /// </summary>
            public LibEntry NodeLibEntry
            {
                get
                {
                    Item item = m_nodeRef.Node as Item;

                    if (item != null)
                    {
                        if (item.Model != null)
                        {
                            return item.Model.LibEntry as LibEntry;
                        }
                        else
                        {
                            Logger.LogError("Item : " + item.m_id + " model is undefined\n", item);
                        }
                    }

                    return null;
                }
            }

            #region Constructors

            /// <summary>
            /// Recursively builds the whole subtree through each child's Reference, with every item
            /// starting selected. A null nodeRef gives a leaf with no children.
            /// </summary>
            public ListItem(NodeReference nodeRef)
            {
                m_nodeRef = nodeRef;
                m_isSelected = true;
                m_children = new List<ListItem>();

                if (nodeRef != null && nodeRef.Node.Children.Count > 0)
                {
                    List<Node> children = m_nodeRef.Node.Children;
                    for (int i = 0; i < children.Count; i++)
                    {
                        m_children.Add(new ListItem(children[i].Reference));
                    }
                }
            }

            /// <summary>
            /// Deep copy: the NodeReference is shared, but the children are cloned recursively. A
            /// null source leaves every field at its default, including a null Children list.
            /// </summary>
            public ListItem(ListItem listItem)
            {
                if (listItem != null)
                {
                    m_nodeRef = listItem.m_nodeRef;
                    m_isSelected = listItem.m_isSelected;
                    m_children = listItem.m_children.ConvertAll(child => new ListItem(child));
                }
            }

            #endregion

            public void AddChild(ListItem item)
            {
                m_children.Add(item);
            }

            /// <summary>
            /// Overwrites the flag only for nodes found in the dictionary; the others keep their
            /// current value, which is true right after construction. Walks the entire subtree.
            /// </summary>
            public void UpdateSelectionRecursively(Dictionary<NodeReference, bool> nodesSelectionInfo)
            {
                bool selection = false;

                if (nodesSelectionInfo.TryGetValue(m_nodeRef, out selection))
                {
                    m_isSelected = selection;
                }

                for (int i = 0; i < m_children.Count; i++)
                {
                    m_children[i].UpdateSelectionRecursively(nodesSelectionInfo);
                }
            }
        }

        /// <summary>
        /// Display row: a copy of a list item plus a count of how many items with the same
        /// catalogue id were merged into it.
        /// </summary>
        public class ListItemDisplay : ListItem
        {
            int m_instanceCount = 1;

            #region Constructors

            public ListItemDisplay(ListItem listItem) : base(listItem) { }

            #endregion

            public int InstanceCount
            {
                get
                {
                    return m_instanceCount;
                }
                set
                {
                    m_instanceCount = value;
                }
            }

            public string Display
            {
                get
                {
                    LibEntry libEntry = NodeLibEntry;
                    // A count of 1 shows the catalogue name alone, a count of 3 shows "name (3)",
                    // and a missing entry shows "Undefined item".
                    return libEntry == null ?
                        "Undefined item" : libEntry.CatalogItem.Name + (m_instanceCount > 1 ? " (" + m_instanceCount + ")" : "");
                }
            }
        }

        #endregion

        ListItem m_rootItem;

        #region Properties

        public ListItem RootItem
        {
            get
            {
                return m_rootItem;
            }
        }

        /// <summary>
        /// Rebuilt on every read from the root's children, so the root node itself is never listed.
        /// Selection flags are not consulted. Requires a non-null root item.
        /// </summary>
        public List<ListItemDisplay> DisplayList
        {
            get
            {
                List<ListItemDisplay> displayList = new List<ListItemDisplay>();

                foreach(ListItem item in RootItem.Children)
                {
                    AddItemToDisplay(item, displayList);
                }

                return displayList;
            }
        }

        #endregion

        #region Constructors

        public ContentList(NodeReference rootNodeRef)
        {
            m_rootItem = new ListItem(rootNodeRef);
        }

        public ContentList(NodeReference rootNodeRef, Dictionary<NodeReference, bool> nodesSelectionInfo)
        {
            m_rootItem = new ListItem(rootNodeRef);

            m_rootItem.UpdateSelectionRecursively(nodesSelectionInfo);
        }

        public ContentList(ContentList contentList)
        {
            if (contentList != null)
            {
                m_rootItem = new ListItem(contentList.m_rootItem);
            }
        }

        #endregion

        /// <summary>
        /// Depth-first walk that scans the rows built so far for the same catalogue id. It
        /// increments the first match, or else appends a new row. Items without a catalogue entry
        /// get no row, but their children are still visited. Example: children with ids 5, 7, 5
        /// produce two rows, id 5 with count 2 and id 7 with count 1.
        /// </summary>
        void AddItemToDisplay(ListItem item, List<ListItemDisplay> list)
        {
            bool found = false;

            LibEntry libEntry = item.NodeLibEntry;

            if (libEntry != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    ListItemDisplay itemDisplay = list[i];

                    LibEntry libEntryInstance = itemDisplay.NodeLibEntry;

                    if (libEntryInstance != null)
                    {
                        if (libEntryInstance.CatalogItem.Id == libEntry.CatalogItem.Id)
                        {
                            itemDisplay.InstanceCount++;
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    list.Add(new ListItemDisplay(item));
                }
            }

            // Descendants are merged into the same flat list, so nested items count alongside
            // top-level ones.
            foreach(ListItem child in item.Children)
            {
                AddItemToDisplay(child, list);
            }
        }
    }

    #endregion

	/// <summary>
	/// Serialized as a "Note" element. Typed properties marked XmlIgnore are written through their
	/// string, integer or CDATA twins.
	/// </summary>
	[XmlRootAttribute("Note")]
	public class NoteModel
	{
		// Loaded information

		int				m_id;
		string			m_label;

		/// <summary>
		/// Held as a reference rather than a node; ParentNodeId writes it out through the
		/// referenced node's id.
		/// </summary>
		NodeReference	m_parentNodeRef;
		Vector3			m_worldPosition;
		Vector2			m_screenPositionOffset;

		Size			m_textSize;
		Size			m_thumbnailSize;

		bool			m_isMinimized;

		bool			m_isPinned;

		BackgroundStyle	m_backgroundStyle;

		Color			m_backgroundColor;
		Color			m_fontColor;

		bool			m_showLabel;
		bool			m_showItemName;
		bool			m_showItemCode;

		bool			m_showItemThumbnail;

		bool			m_showContentList;
		bool			m_showComment;
		bool			m_showWebLink;

		string			m_comment;
		string			m_webLink;

		string			m_author;

		double			m_lastModificationDate;

		/// <summary>
		/// Null unless ShowContentList is true. UpdateContentList replaces it whole, discarding
		/// earlier selection flags.
		/// </summary>
		ContentList		m_contentList;

        #region Properties

		[XmlAttribute("internalId")]
		public int Id
		{
			get
			{
				return m_id;
			}
			set
            {
				m_id = value;
            }
		}

		[XmlAttribute("label")]
		public string Label
		{
			get
			{
				return m_label;
			}
			set
            {
				m_label = value;
            }
		}

		[XmlIgnore]
		public Node ParentNode
		{
			get
			{
				if (m_parentNodeRef != null)
                {
					return m_parentNodeRef.Node;
                }

				return null;
			}
			// Null clears the reference without touching the content list, so a list built earlier
			// stays in place. A non-null node stores its reference and rebuilds the list.
			set
            {
				if (value == null)
                {
					m_parentNodeRef = null;
                    return;
                }

				m_parentNodeRef = value.Reference;

				UpdateContentList();
            }
		}

		[XmlIgnore]
		public Vector3 WorldPosition
		{
			get
			{
				return m_worldPosition;
			}
			set
            {
				m_worldPosition = value;
            }
		}

		[XmlAttribute("wPosition")]
		public string sWorldPosition
        {
			get
            {
				return VectorUtils.VectorToString(m_worldPosition);
            }
			set
            {
				m_worldPosition = VectorUtils.ParseVector3(value);
            }
        }

		/// <summary>
		/// Written as -1 when there is no parent. On load, the id is looked up in the SceneManager
		/// and applied through the ParentNode setter. Since both this and showContentList rebuild
		/// the list, whichever is applied last builds it with both values in place.
		/// </summary>
		[XmlAttribute("parentNodeId")]
		public int ParentNodeId
		{
			get
			{
				if (m_parentNodeRef != null)
                {
					return m_parentNodeRef.Node.m_id;
                }

				return -1;
			}
			set
			{
				ParentNode = SceneManager.GetInstance().GetNode(value);
			}
		}

		[XmlIgnore]
		public Size TextSize
		{
			get
			{
				return m_textSize;
			}
			set
			{
				m_textSize = value;
			}
		}

		[XmlAttribute("textSize")]
		public string sTextSize
        {
			get
            {
				return m_textSize.ToString();
			}
			set
            {
				// Enum.Parse throws on a name that is not a Size member.
				m_textSize = (Size)System.Enum.Parse(typeof(Size), value);
            }
        }

		[XmlIgnore]
		public Size ThumbnailSize
		{
			get
			{
				return m_thumbnailSize;
			}
			set
			{
				m_thumbnailSize = value;
			}
		}

		[XmlAttribute("thumbnailSize")]
		public string sThumbnailSize
		{
			get
			{
				return m_thumbnailSize.ToString();
			}
			set
			{
				m_thumbnailSize = (Size)System.Enum.Parse(typeof(Size), value);
			}
		}

		[XmlAttribute("isMinimized")]
		public bool IsMinimized
		{
			get
			{
				return m_isMinimized;
			}
			set
            {
				m_isMinimized = value;
            }
		}

		[XmlAttribute("isPinned")]
		public bool IsPinned
		{
			get
            {
				return m_isPinned;
            }
			set
            {
				m_isPinned = value;
            }
		}

		[XmlIgnore]
		public BackgroundStyle BackgroundStyle
		{
			get
            {
				return m_backgroundStyle;
            }
			set
            {
				m_backgroundStyle = value;
            }
		}

		[XmlAttribute("backgroundStyle")]
		public string sBackgroundStyle
        {
			get
            {
				return m_backgroundStyle.ToString();
            }
			set
            {
				m_backgroundStyle = (BackgroundStyle)System.Enum.Parse(typeof(BackgroundStyle), value);
            }
        }

		[XmlIgnore]
		public Color BackgroundColor
		{
			get
			{
				return m_backgroundColor;
			}
			set
			{
				m_backgroundColor = value;
			}
		}

		/// <summary>
		/// Background colour stored in XML as an ARGB integer, converted by MiscUtils in both
		/// directions.
		/// </summary>
		[XmlAttribute("backgroundColor")]
		public uint iBackgroundColor
        {
			get
            {
				return MiscUtils.ARGBColorToInteger(m_backgroundColor);
            }
			set
            {
				m_backgroundColor = MiscUtils.ParseARGBColorInteger(value);
            }
        }

		[XmlIgnore]
		public Color FontColor
		{
			get
			{
				return m_fontColor;
			}
			set
			{
				m_fontColor = value;
			}
		}

		[XmlAttribute("fontColor")]
		public uint iFontColor
		{
			get
			{
				return MiscUtils.ARGBColorToInteger(m_fontColor);
			}
			set
			{
				m_fontColor = MiscUtils.ParseARGBColorInteger(value);
			}
		}

		[XmlAttribute("showLabel")]
		public bool ShowLabel
		{
			get
            {
				return m_showLabel;
            }
			set
            {
				m_showLabel = value;
            }
		}

		[XmlAttribute("showItemName")]
		public bool ShowItemName
        {
			get
            {
				return m_showItemName;
            }
			set
            {
				m_showItemName = value;
            }
        }

		[XmlAttribute("showItemCode")]
		public bool ShowItemCode
		{
			get
			{
				return m_showItemCode;
			}
			set
			{
				m_showItemCode = value;
			}
		}

		[XmlAttribute("showItemThumbnail")]
		public bool ShowItemThumbnail
		{
			get
			{
				return m_showItemThumbnail;
			}
			set
			{
				m_showItemThumbnail = value;
			}
		}

		[XmlAttribute("showContentList")]
		public bool ShowContentList
        {
			get
            {
				return m_showContentList;
            }
			// Setting this rebuilds the list from the current parent, or drops it when false.
			// Toggling it therefore resets every selection flag.
			set
            {
				m_showContentList = value;

				UpdateContentList();
            }
        }

		[XmlAttribute("showComment")]
		public bool ShowComment
		{
			get
			{
				return m_showComment;
			}
			set
			{
				m_showComment = value;
			}
		}

		[XmlAttribute("showWebLink")]
		public bool ShowWebLink
		{
			get
            {
				return m_showWebLink;
            }
			set
            {
				m_showWebLink = value;
            }
		}

		[XmlIgnore]
		public string Comment
		{
			get
			{
				return m_comment;
			}
			set
			{
				m_comment = value;
			}
		}

		/// <summary>
		/// Wrapped in CDATA so comment text containing markup characters is stored verbatim. An
		/// empty comment returns null, so XmlSerializer writes no comment element. An absent
		/// element leaves the comment as the constructor set it.
		/// </summary>
		[XmlElement("comment")]
		public XmlCDataSection CDataComment
		{
			get
            {
                if (!string.IsNullOrEmpty(m_comment))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    return xmlDoc.CreateCDataSection(m_comment);
                }

                return null;
            }
			set
			{
				if (value != null)
				{
					m_comment = (value as XmlNode).Value;
				}
			}
		}

		[XmlIgnore]
		public string WebLink
		{
			get
			{
				return m_webLink;
			}
			set
			{
				m_webLink = value.Trim();

				Uri uri;
				if (!string.IsNullOrEmpty(m_webLink) && !Uri.TryCreate(m_webLink, UriKind.Absolute, out uri))
				{
					Logger.LogError("Invalid Url format! " + value + "\n");

					m_webLink = "http://" + m_webLink;
				}
			}
		}
		
		[XmlElement("webLink")]
		public XmlCDataSection CDataWebLink
		{
			get
			{
                if (!string.IsNullOrEmpty(m_webLink))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    return xmlDoc.CreateCDataSection(m_webLink);
                }

                return null;
			}
			set
			{
				if (value != null)
				{
					// Loading bypasses the WebLink setter, so stored links are kept without
					// trimming or prefixing.
					m_webLink = (value as XmlNode).Value;
				}
			}
		}

		[XmlAttribute("author")]
		public string Author
		{
			get
			{
				return m_author;
			}
			set
			{
				m_author = value;
			}
		}

		/// <summary>
		/// Set by NoteController from MiscUtils.CurrentTimeToUnixTimestamp; 0 means it has never
		/// been stamped.
		/// </summary>
		[XmlAttribute("lastModificationDate")]
		public double LastModificationDate
		{
			get
			{
				return m_lastModificationDate;
			}
			set
			{
				m_lastModificationDate = value;
			}
		}

		[XmlIgnore]
		public string ItemName
		{
			get
            {
				// Returns the catalogue name only when the parent is an Item with a catalogue
				// entry and a non-empty name; otherwise returns the fallback text.
				if (ParentNode != null)
                {
					Item item = ParentNode as Item;
					if (item != null && item.Model.LibEntry != null && !string.IsNullOrEmpty(item.Model.LibEntry.CatalogItem.Name))
                    {
						return item.Model.LibEntry.CatalogItem.Name;
                    }
                }

				return "No name found";
            }
		}

		[XmlIgnore]
		public string ItemCode
        {
			get
            {
                // Same resolution as ItemName, but reads the catalogue's Code1 field.
                if (ParentNode != null)
                {
                    Item item = ParentNode as Item;
                    if (item != null && item.Model.LibEntry != null && !string.IsNullOrEmpty(item.Model.LibEntry.CatalogItem.Code1))
                    {
                        return item.Model.LibEntry.CatalogItem.Code1;
                    }
                }

                return "No code found";
            }
        }

		[XmlIgnore]
		public IImageAsset ItemThumbnail
        {
			get
            {
                // Null when the parent is not an Item or has no catalogue entry.
                if (ParentNode != null)
                {
                    Item item = ParentNode as Item;
                    if (item != null && item.Model.LibEntry != null)
                    {
						return item.Model.LibEntry.CatalogItem.Thumbnail;
                    }
                }

				return null;
            }
        }

		[XmlIgnore]
		public ContentList ContentList
        {
			get
			{
				return m_contentList;
			}
		}

		[XmlIgnore]
		public Vector2 ScreenPositionOffset
        {
			get
            {
				return m_screenPositionOffset;
            }
			set
            {
				m_screenPositionOffset = value;
            }
		}

		[XmlAttribute("screenPositionOffset")]
		public string sScreenPositionOffset
		{
			get
			{
				return VectorUtils.VectorToString(m_screenPositionOffset);
			}
			set
            {
                // An empty attribute keeps the current offset, which is the default (0, 150) on a
                // fresh model.
                if (!string.IsNullOrEmpty(value))
                {
                    m_screenPositionOffset = VectorUtils.ParseVector2(value);
                }
            }
		}

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults: no id (-1), no parent, medium text and thumbnail sizes, black text on a white
        /// bubble-and-arrow background, every section hidden, and no content list.
        /// </summary>
        public NoteModel()
        {
            m_id = -1;
            m_label = string.Empty;
            m_parentNodeRef = null;
            m_worldPosition = Vector3.zero;
            m_screenPositionOffset = new Vector2(0, 150);

            m_textSize = Size.Medium;
            m_thumbnailSize = Size.Medium;

            m_isMinimized = false;
            m_isPinned = false;

            m_backgroundColor = Color.white;
            m_backgroundStyle = BackgroundStyle.BubbleAndArrow;

            m_fontColor = Color.black;

            m_showLabel = false;
            m_showItemName = false;
            m_showItemCode = false;

            m_showItemThumbnail = false;

            m_showContentList = false;
            m_showComment = false;
            m_showWebLink = false;

            m_comment = string.Empty;
            m_webLink = string.Empty;

            m_author = string.Empty;

            m_lastModificationDate = 0;

            m_contentList = null;
        }

        public NoteModel(NoteModel noteModel)
        {
            m_id = noteModel.m_id;
            m_label = noteModel.m_label;
            // The parent reference is shared rather than copied, so the copy and the original keep
            // pointing at the same node.
            m_parentNodeRef = noteModel.m_parentNodeRef;
            m_worldPosition = noteModel.m_worldPosition;
            m_screenPositionOffset = noteModel.m_screenPositionOffset;

            m_textSize = noteModel.m_textSize;
            m_thumbnailSize = noteModel.m_thumbnailSize;

            m_isMinimized = noteModel.m_isMinimized;
            m_isPinned = noteModel.m_isPinned;

			m_backgroundColor = noteModel.m_backgroundColor;
            m_backgroundStyle = noteModel.m_backgroundStyle;

            m_fontColor = noteModel.m_fontColor;

            m_showLabel = noteModel.m_showLabel;
            m_showItemName = noteModel.m_showItemName;
            m_showItemCode = noteModel.m_showItemCode;

            m_showItemThumbnail = noteModel.m_showItemThumbnail;

            m_showContentList = noteModel.m_showContentList;
            m_showComment = noteModel.m_showComment;
            m_showWebLink = noteModel.m_showWebLink;

            m_comment = noteModel.m_comment;
            m_webLink = noteModel.m_webLink;

            m_author = noteModel.m_author;

            m_lastModificationDate = noteModel.m_lastModificationDate;

            // Deep-copies the content list. A source with no list yields a ContentList whose
            // RootItem is null, not a null ContentList.
            m_contentList = new ContentList(noteModel.m_contentList);
        }

        #endregion

        /// <summary>
        /// Builds a fresh tree from m_parentNodeRef whenever the list is shown; with no parent, the
        /// root is a childless item.
        /// </summary>
        void UpdateContentList()
        {
            if (m_showContentList)
            {
                m_contentList = new ContentList(m_parentNodeRef);
            }
            else if (m_contentList != null)
            {
                m_contentList = null;
            }
        }

        /// <summary>
        /// Compares only the user-editable fields. The parent is compared by reference identity,
        /// and colours by their ARGB integers, so float differences that round to the same integer
        /// count as equal. Id, label, positions, author, date and the content list are ignored.
        /// </summary>
        public bool DoDataDifferFrom(NoteModel noteModel)
        {
            if (m_parentNodeRef != noteModel.m_parentNodeRef ||
                m_textSize != noteModel.m_textSize ||
                m_thumbnailSize != noteModel.m_thumbnailSize ||
                m_isMinimized != noteModel.m_isMinimized ||
                m_isPinned != noteModel.m_isPinned ||
                MiscUtils.ARGBColorToInteger(m_backgroundColor) != MiscUtils.ARGBColorToInteger(noteModel.m_backgroundColor) ||
                MiscUtils.ARGBColorToInteger(m_fontColor) != MiscUtils.ARGBColorToInteger(noteModel.m_fontColor) ||
                m_showLabel != noteModel.m_showLabel ||
                m_showItemName != noteModel.m_showItemName ||
                m_showItemCode != noteModel.m_showItemCode ||
                m_showItemThumbnail != noteModel.m_showItemThumbnail ||

                m_showContentList != noteModel.m_showContentList ||
                m_showComment != noteModel.m_showComment ||
                m_showWebLink != noteModel.m_showWebLink ||
                m_comment != noteModel.m_comment ||
                m_webLink != noteModel.m_webLink)
            {
                return true;
			}

            return false;
		}

        public string ToXml()
        {
            System.Text.StringBuilder sbStr = new System.Text.StringBuilder();
            StringWriter StringWriter = new StringWriter(sbStr);

            // An empty namespace mapping keeps the xsi/xsd declarations off the root element.
            XmlSerializer serializer = new XmlSerializer(typeof(NoteModel));
            XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
            xmlNamespaces.Add("", "");
            serializer.Serialize(StringWriter, this, xmlNamespaces);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(sbStr.ToString());

            StringWriter.Close();
            StringWriter.Dispose();

            // The serialized text starts with an XML declaration, so FirstChild is that
            // declaration and its NextSibling is the Note element, returned without it.
            return xmlDoc.FirstChild.NextSibling.OuterXml;
        }
    }
}
