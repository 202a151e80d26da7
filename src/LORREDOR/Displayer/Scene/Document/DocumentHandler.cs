/*
 * Wraps one scene XML source, either a string or an existing XmlReader, and hands out readers or a
 * parsed XmlDocument on demand. Reader returns one cached forward-only reader, so every caller
 * sharing a handler advances the same position. NewReader restarts from the stored string and
 * replaces that cache. Document parses lazily, succeeds at most once, and stops retrying after a
 * failure.
 */
using System;
using System.IO;
using System.Xml;

namespace LORREDOR.Displayer.Scene.Document
{
    public class DocumentHandler
    {
        private string m_documentString;
        public string DocumentString
        {
            get
            {
                return m_documentString;
            }
        }

        private XmlReader m_reader;
        /// <summary>
        /// Built from the stored string on first use when none was supplied; a handler built from
        /// an XmlReader returns that reader itself.
        /// </summary>
        public XmlReader Reader
        {
            get
            {
                if (m_reader == null)
                {
                    m_reader = new XmlTextReader(new StringReader(m_documentString));
                }
                return m_reader;
            }
        }

        /// <summary>
        /// Always starts over at the beginning of the stored string and becomes the cached Reader,
        /// so it needs a handler that was built from a string.
        /// </summary>
        public XmlReader NewReader
        {
            get
            {
                m_reader = new XmlTextReader(new StringReader(m_documentString));
                return m_reader;
            }
        }

        private bool m_documentIsValid;

        private XmlDocument m_document;
        public XmlDocument Document
        {
            get
            {
                // Loads from the string when it has text, otherwise from the cached reader; with
                // neither, an empty XmlDocument is kept and returned.
                if (m_document == null && m_documentIsValid)
                {
                    try
                    {
                        m_document = new XmlDocument();
                        if (!string.IsNullOrEmpty(m_documentString))
                        {
                            m_document.LoadXml(m_documentString);
                        }
                        else if (m_reader != null)
                        {
                            m_document.Load(m_reader);
                        }
                        else
                        {
                            Logger.LogError("Unable to load XML Document as there is nothing to load!\n");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Error while loading Scene XML document :\n" + e);
                        // Clearing validity makes every later call return null without parsing
                        // again.
                        m_documentIsValid = false;
                        m_document = null;
                    }
                }
                return m_document;
            }
        }

        public DocumentHandler(ref string documentString)
        {
            m_documentString = documentString;
            if (string.IsNullOrEmpty(m_documentString))
            {
                Logger.LogError("Scene document is empty!\n");
            }
            m_reader = null;
            m_documentIsValid = true;
            m_document = null;
        }

        public DocumentHandler(XmlReader reader)
        {
            m_reader = reader;
            m_documentIsValid = true;
            m_document = null;
            m_documentString = null;
        }
    }
}
