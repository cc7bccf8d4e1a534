/*
 * Converts a DataTable to and from one string that holds its XML data followed by its XML schema,
 * and parses XML text into an XmlDocument. DeserializeTable expects text in the form
 * SerializeTable produces. LoadXmlDocument reports parse errors through LastError instead of
 * throwing them.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;

namespace App.Data
{
    class XmlHelper
    {
        public string XmlText;
        /// <summary>
        /// Set by the DataTable constructor and replaced on each DeserializeTable call.
        /// </summary>
        public DataTable Table = null;
        /// <summary>
        /// Holds the most recent LoadXmlDocument parse failure and is not cleared after a later
        /// success.
        /// </summary>
        public Exception LastError;

        /// <summary>
        /// 初始化
        /// </summary>
        public XmlHelper() { }
        public XmlHelper(DataTable _data) { this.Table = _data; }
        /// <summary>
        /// 以xml字符串初始化
        /// </summary>
        /// <param name="xml"></param>
        public XmlHelper(string xml) { this.XmlText = xml; }

        /// <summary>
        /// 返回xmlstring字符串格式，相当于将DataTable格式转为string格式
        /// </summary>
        public string SerializeTable(DataTable data)
        {
            TextWriter writer = new StringWriter();
            // WriteXml throws on a table with no name, so an unnamed table gets one first; this
            // renames the caller's own table.
            if (data.TableName.Length == 0)
            {
                data.TableName = "Table";
            }
            data.WriteXml(writer);
            data.WriteXmlSchema(writer);
            return writer.ToString();
        }
        /// <summary>
        /// 将string类型转为DataTable类型
        /// </summary>
        public DataTable DeserializeTable(string xml)
        {
            // The first "<?xml version=" marks where the schema begins. If it is absent, IndexOf
            // gives -1 and Substring throws ArgumentOutOfRangeException.
            TextReader reader = new StringReader(xml.Substring(xml.IndexOf("<?xml version=")));
            Table = new DataTable();
            // The schema is loaded before the rows so the columns exist when ReadXml parses the
            // data text that precedes the marker.
            Table.ReadXmlSchema(reader);
            Table.ReadXml(new StringReader(xml.Substring(0, xml.IndexOf("<?xml version="))));
            return Table;
        }

        /// <summary>
        /// 将string转为XmlDocument
        /// </summary>
        public XmlDocument LoadXmlDocument(string xmls)
        {
            XmlDocument xm = new XmlDocument();
            // With no resolver, DTDs and external entities named in the text are not fetched.
            xm.XmlResolver = null;
            try
            {
                xm.LoadXml(xmls);
            }
            catch (Exception err)
            {
                // On failure the returned document is empty, so SelectSingleNode on it yields
                // null.
                LastError = err;
            }
            return xm;
        }
    }
}
