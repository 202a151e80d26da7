/*
 * Carries an imported document fragment, with its external id, index and format, through XML by
 * implementing IXmlSerializable itself. ReadXml reads the three attributes, logging an error for
 * each one that is missing. It then loads the element's subtree and keeps the first child node as
 * the document. WriteXml writes the attributes back and emits that node's markup raw as the
 * element content. ImportedDocuments wraps a list of them under an importedDocuments root.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

namespace LORREDOR.Displayer.Scene.Document
{
	public class ImportedDocument : IXmlSerializable
	{
		#region Enums

		public enum DocumentFormat
		{
			Guideline2D
		}

		#endregion

		public string externalId;
		public string index;

		public DocumentFormat documentFormat;
		public XmlNode documentNode;

		#region Constructors

		public ImportedDocument(string externalId, DocumentFormat documentFormat, XmlNode documentNode, string index)
		{
			this.externalId = externalId;
			this.index = index;
			this.documentFormat = documentFormat;
			this.documentNode = documentNode;
		}

		/// <summary>
		/// Parameterless constructor used by XmlSerializer; ReadXml then overwrites these defaults.
		/// </summary>
		public ImportedDocument()
		{
			externalId = string.Empty;
            index = string.Empty;
			documentFormat = DocumentFormat.Guideline2D;
            documentNode = null;
        }

		#endregion

		public XmlSchema GetSchema()
		{
			return null;
		}

		#region XML READ/WRITE

		public void ReadXml(XmlReader reader)
		{
			externalId = reader.GetAttribute("externalId");
			if (string.IsNullOrEmpty(externalId))
			{
                Logger.LogError("ImportedDocument externalId is undefined!\n");
			}

			index = reader.GetAttribute("index");
			if (string.IsNullOrEmpty(index))
			{
                Logger.LogError("ImportedDocument index is undefined!\n");
			}

			string sDocFormat = reader.GetAttribute("documentFormat");
			if (!string.IsNullOrEmpty(sDocFormat))
			{
				// Enum.Parse throws for any name other than Guideline2D. A missing attribute keeps
				// the current format.
				documentFormat = (DocumentFormat)System.Enum.Parse(typeof(DocumentFormat), sDocFormat);
			}
			else
			{
                Logger.LogError("Imported document format is undefined!\n");
			}

			XmlDocument xmlDoc = new XmlDocument();
			// Loads the current element with all its content into a document. Its DocumentElement
			// is this element, and FirstChild is the embedded document.
			XmlReader subReader = reader.ReadSubtree();

			xmlDoc.Load(subReader);
			XmlNode node = (xmlDoc.DocumentElement as XmlNode).FirstChild;

			documentNode = node;

			// Steps past the element so the enclosing serializer continues with the next sibling.
			reader.Read();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartAttribute("externalId");
			writer.WriteString(externalId);
			writer.WriteEndAttribute();
			writer.WriteStartAttribute("index");
			writer.WriteString(index);
			writer.WriteEndAttribute();
			writer.WriteStartAttribute("documentFormat");
			writer.WriteString(documentFormat.ToString());
			writer.WriteEndAttribute();

			// Written without escaping; documentNode must be set, or OuterXml cannot be read.
			writer.WriteRaw(documentNode.OuterXml);
		}

		#endregion
	}

	[XmlRootAttribute("importedDocuments")]
	public class ImportedDocuments
	{
		public List<ImportedDocument> list = new List<ImportedDocument>();
	}
}
