/*
 * Loads a flat XML settings file into a name-to-text table and answers typed lookups with
 * defaults. Read resolves the path through SimphonySettings, removes a leading declaration and
 * stores the inner text of each child of the root element under that child's node name. GetInt32
 * and GetBool build on GetString, so a missing name always falls back to the given default.
 */
using System;
using System.Xml;
using System.Collections;
using System.Data.SqlClient;

using Microsoft.Win32;
using System.IO;

namespace SimphonyUtilities.Settings
{
    /// <summary>
    /// Summary description for XmlSettings.
    /// </summary>
    public class XmlSettings
    {
        Hashtable m_NameValueList = new Hashtable();

        public void Read( string applicationName )
        {
            // Cleared first, so entries from an earlier file are dropped even if opening or
            // parsing this one then fails.
            m_NameValueList.Clear();
            string name = SimphonySettings.GetSettingsFileName( applicationName + ".xml" );

            // A missing file makes File.OpenText throw, and the exception reaches the caller.
            StreamReader streamReader = File.OpenText( name );
            string text = streamReader.ReadToEnd();
            streamReader.Close();

            // Remove the xml header because the XmlDocument object will complain
            //
            try
            {
                if ( text.Trim().StartsWith( "<?" ) )
                {
                    int i = text.IndexOf( "?>" );
                    if ( i > 0 )
                    {
                        // For example, "<?xml version="1.0"?>\n<Common>...</Common>" becomes
                        // "<Common>...</Common>".
                        text = text.Substring( i+2 ).Trim();
                    }
                }
            }
            catch {}

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml( text );

            // The root element, whatever comments or document type come before it.
            XmlNode xmlNode = xmlDocument.DocumentElement;

            string elementName;
            string value;

            foreach ( XmlNode node in xmlNode.ChildNodes )
            {
                elementName = node.Name;
                value = node.InnerText;
                // Later children with the same name overwrite earlier ones, and a child with
                // nested elements stores all of its descendant text joined together.
                m_NameValueList[ elementName ] = value;
            }
        }
        public string GetString( string name, string defaultValue )
        {
            if ( m_NameValueList.ContainsKey( name ) )
            {
                return (string)m_NameValueList[name];
            }
            else
            {
                return defaultValue;
            }
        }
        public int GetInt32( string name, int defaultValue )
        {
            string value = GetString( name, defaultValue.ToString() );
            // A stored value that is not an integer makes Int32.Parse throw a FormatException.
            return Int32.Parse( value );
        }
        public bool GetBool( string name, bool defaultValue )
        {
            // Any non-zero integer is true; a stored word such as "true" fails in GetInt32
            // instead.
            int i = GetInt32( name, defaultValue ? 1 : 0 );
            return i == 0 ? false : true;
        }
    }
}
