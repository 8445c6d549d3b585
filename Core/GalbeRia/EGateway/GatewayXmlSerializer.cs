using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace GalbeRia.EGateway
{
    /// <summary>
    /// This class encapsulates Xml serialization of objects. It ensures the use of
    /// a Fragment type xml writer as well as registering an Unknown Node event handler.
    /// </summary>
    public class GatewayXmlSerializer
    {
        /// <summary>
        /// Serializes the object, which makes its public members, into an Xml format
        /// and writes that Xml data to a file.
        /// </summary>
        /// <param name="o">The object to be serialized.</param>
        /// <param name="filename">The filename to write the Xml data to.</param>
        public void Serialize(object o, string filename)
        {
            // Open the file for writing
            Stream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);

            // Get a serializer
            XmlSerializer ser = CreateSerializer(o.GetType());
            // CreateWriter sets CloseOutput, so this writer owns fs and closing it also closes the
            // file. The output has no XML declaration and is indented.
            XmlWriter xw = CreateWriter(fs);
            // An empty whitespace node moves the writer out of its start state, where
            // XmlSerializer would call WriteStartDocument, which a Fragment writer refuses.
            xw.WriteWhitespace("");

            // Serialize the object, closes the Fragment-type writer
            ser.Serialize(xw, o);
            // Close flushes the writer's buffer before closing fs. Without it the file can be left
            // short or still open.
            xw.Close();
        }

        /// <summary>
        /// Serializes the object, which makes its public members, into an Xml format
        /// and writes that Xml data using an XmlWriter passed in by the caller.
        /// <para>The caller is responsible for closing the XmlWriter.</para>
        /// </summary>
        /// <param name="o">The object to serialize.</param>
        /// <param name="writer">An XmlWriter to write data to.</param>
        public void Serialize(object o, XmlWriter writer)
        {
            // Get a serializer
            XmlSerializer ser = CreateSerializer(o.GetType());

            // Serialize the object
            ser.Serialize(writer, o);
        }

        /// <summary>
        /// Deserializes an object from Xml data in a file.
        /// </summary>
        /// <param name="t">The system type of the object to create.</param>
        /// <param name="filename">The fully qualified file path of a file with Xml
        /// data.</param>
        /// <returns>The deserialized object.</returns>
        public object Deserialize(Type t, string filename)
        {
            // The serializer rejects any attribute, element or node it does not map to a member of
            // t, by way of the handlers attached in CreateSerializer.
            XmlSerializer ser = CreateSerializer(t);
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            // The reader settings include CloseInput, so this reader now owns fs and closing it
            // releases the file.
            XmlReader r = CreateReader(fs);

            // An exception thrown from an Unknown* handler stops deserialization at the first
            // unmapped item. XmlSerializer surfaces it as an InvalidOperationException, with the
            // handler's message in the inner exception.
            object o = ser.Deserialize(r);

            r.Close();

            return o;
        }

        /// <summary>
        /// Reads a string from an XmlReader for the specified start tag name.
        /// <exception cref="GatewayXmlReadException">
        /// <para>GatewayXmlReadException is thrown if read error occurs in the XmlReader.</para>
        /// </exception>
        /// </summary>
        /// <remarks>This function reads the value of a start tag, assuming the end tag immediately
        /// follows the start tag.
        /// <para>This function will generate an xml exception
        /// if the start tag contains no value but instead contains embedded xml data.</para>
        /// </remarks>
        public string ReadElementString(XmlReader reader, string xmlElement)
        {
            string s = null;
            try
            {
                // The reader must be on a start tag named xmlElement that holds only text. An
                // empty element such as <Amount/> returns an empty string. The reader is left past
                // the end tag.
                s = reader.ReadElementString(xmlElement);
            }
            catch (XmlException e)
            {
                // The XmlException is kept as the inner exception. The constructor appends its
                // line number straight after this text, e.g. Error reading element "Amount"Line
                // number: 12.
                throw new GatewayXmlReadException(string.Format("Error reading element \"{0}\"",
                                                                                xmlElement), e);
            }
            return s;
        }

        /// <summary>
        /// Reads an element from an XmlReader for the specified element tag name.
        /// <exception cref="GatewayXmlReadException">
        /// <para>GatewayXmlReadException is thrown if read error occurs in the XmlReader.</para>
        /// </exception>
        /// </summary>
        /// <remarks>This function reads past an element tag.</remarks>
        public void ReadStartElement(XmlReader reader, string xmlElement)
        {
            try
            {
                // This moves past the start tag only if it is named xmlElement. Any other node
                // throws and is rewrapped below.
                reader.ReadStartElement(xmlElement);
            }
            catch (XmlException e)
            {
                throw new GatewayXmlReadException(string.Format("Error reading start tag \"{0}\"",
                                                               xmlElement), e);
            }
        }

        /// <summary>
        /// Reads a end tag from an XmlReader for the specified end tag name.
        /// <exception cref="GatewayXmlReadException">
        /// <para>GatewayXmlReadException is thrown if read error occurs in the XmlReader.</para>
        /// </exception>
        /// </summary>
        public void ReadEndElement(XmlReader reader)
        {
            try
            {
                // The current node must be an end tag of any name. Pair each call with an earlier
                // ReadStartElement.
                reader.ReadEndElement();
            }
            catch (XmlException e)
            {
                throw new GatewayXmlReadException("Error reading end tag", e);
            }
        }

        /// <summary>
        /// Deserializes an object of type t from Xml data read using an XmlReader
        /// passed in by the caller.
        /// <para>The caller is responsible for closing the XmlReader.</para>
        /// </summary>
        /// <param name="reader">An XmlReader to read data from.</param>
        /// <param name="t">The system type of the object to create.</param>
        public object Deserialize(Type t, XmlReader reader)
        {
            XmlSerializer ser = CreateSerializer(t);
            // Unlike the file overload, this leaves the caller's reader open and positioned after
            // the object it read.
            return ser.Deserialize(reader);
        }

        /// <summary>
        /// Handler for receiving UnknownNode events during a Xml Serialization.
        /// </summary>
        protected void XmlGatewaySerializer_UnknownNode(object sender,
                                                        XmlNodeEventArgs e)
        {
            // Throwing here, instead of logging, makes deserialization strict: content the target
            // type does not declare fails the whole read rather than being dropped.
            throw new Exception("Unknown Node: " + e.Name + " (line " + e.LineNumber + ")");
        }

        /// <summary>
        /// Handler for receiving UnknownElements events during a Xml Serialization.
        /// </summary>
        protected void XmlGatewaySerializer_UnknownElement(object sender,
                                                    XmlElementEventArgs e)
        {
            throw new Exception("Unknown Element: " + e.Element.Name + " (line " + e.LineNumber + ")");
        }

        /// <summary>
        /// Handler for receiving UnknownAttribute events during a Xml Serialization.
        /// </summary>
        protected void XmlGatewaySerializer_UnknownAttribute(object sender,
                                                XmlAttributeEventArgs e)
        {
            throw new Exception("Unknown Attribute: " + e.Attr.Name + " (line " + e.LineNumber + ")");
        }

        /// <summary>
        /// Creates a serializer with event handlers registered for UnknownNode/UnknownElement/Attribute events. 
        /// </summary>
        public XmlSerializer CreateSerializer(Type t)
        {
            // This constructor form reuses the framework's cached generated serializer for t, so
            // building one per call does not regenerate code each time.
            XmlSerializer ser = new XmlSerializer(t);

            // The handlers are instance methods, so each serializer keeps a reference to this
            // GatewayXmlSerializer.
            ser.UnknownAttribute += new XmlAttributeEventHandler(
                                            XmlGatewaySerializer_UnknownAttribute);
            ser.UnknownElement += new XmlElementEventHandler(
                                            XmlGatewaySerializer_UnknownElement);
            ser.UnknownNode += new XmlNodeEventHandler(
                                            XmlGatewaySerializer_UnknownNode);

            return ser;
        }

        /// <summary>
        /// Creates an XmlTextWriter object that is used to write xml strings to
        /// a stream. 
        /// </summary>
        public XmlWriter CreateWriter(Stream s)
        {
            // Set up the writer to work as a Fragment, not a full Xml doc
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            xws.OmitXmlDeclaration = true;
            // Fragment conformance lets several top-level elements, or none, be written to one
            // stream without a single root.
            xws.ConformanceLevel = ConformanceLevel.Fragment;
            // With CloseOutput, disposing the writer also closes the stream passed in.
            // Serialize(object, string) relies on this to release the file.
            xws.CloseOutput = true;

            return XmlWriter.Create(s, xws);
        }

        /// <summary>
        /// Creates an XmlTextReader object that is used to parse xml strings 
        /// from a stream. 
        /// </summary>
        public XmlReader CreateReader(Stream s)
        {
            // The returned reader closes s when it is closed, because the settings set CloseInput.
            XmlReader reader = XmlReader.Create(s, CreateReaderSettings());

            return reader;
        }

        /// <summary>
        /// Creates an XmlTextReader object that is used to parse xml
        /// from an XML string.
        /// </summary>
        public XmlReader CreateReader(string xmlData)
        {
            System.IO.StringReader sr = new System.IO.StringReader(xmlData);
            XmlReader reader = XmlReader.Create(sr, CreateReaderSettings());
            return reader;
        }

        /// <summary>
        /// Creates the set of readersettings used to create an Xml Reader.
        /// </summary>
        private XmlReaderSettings CreateReaderSettings()
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();

            // Fragment conformance accepts input with several top-level elements, matching what
            // CreateWriter produces.
            readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
            readerSettings.IgnoreComments = true;
            // The indentation written by CreateWriter then never shows up as whitespace nodes.
            // ReadStartElement, ReadElementString and ReadEndElement can therefore step from tag
            // to tag with no skipping.
            readerSettings.IgnoreWhitespace = true;
            readerSettings.IgnoreProcessingInstructions = true;
            readerSettings.CloseInput = true;

            return readerSettings;
        }

        /// <summary>
        /// This is the main method to call when you want to generated a pre-compiled
        /// Xml serializer DLL based on selected types.
        /// <para>For example:</para>
        /// <para>GatewayXmlSerializer.CreateSerializerNow(typeof(MyClass));</para>
        /// <param name="type">The object type to generate a pre-compiled serialization dll for..</param>
        /// </summary>
        public static void CreateSerializerNow(Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
        }

        /// <summary>
        /// This function gets the xml representation of a serializable object as a string.
        /// </summary>
        public static string ObjectToString(object obj)
        {
            // obj must not be null here, since GetType runs before the null check in the overload
            // below.
            return ObjectToString(obj, obj.GetType());
        }
        /// <summary>
        /// This function gets the xml representation of a serializable object as a string.
        /// Use this function when the object to convert to xml is of a type derived
        /// from type.  In this case just pass in the object and type to the function.
        /// </summary>
        public static string ObjectToString(object obj, Type type)
        {
            // A null object gives null, not an empty XML document.
            if (obj != null)
            {
                // Create an in-memory stream
                var stream = new MemoryStream();

                // Create an XML serializer
                var xmlSerializer = new XmlSerializer(type);

                // Use an xml writer to control the format of the xml data in the memory stream;
                // without a byte order mark, the string starts with the XML itself
                var xmlWriter = new XmlTextWriter(stream, new UTF8Encoding(false));

                // Serialize the input object into the memory stream
                xmlSerializer.Serialize(xmlWriter, obj);

                // Get the data from the memory stream
                stream = (MemoryStream)xmlWriter.BaseStream;
                return Encoding.UTF8.GetString(stream.ToArray());
            }
            return null;
        }

        /// <summary>
        /// This function converts a string of xml data into an object of returnType.
        /// </summary>
        public static object StringToObject(string s, Type returnType)
        {
            // Null or empty input gives null without parsing.
            if (s != null && s.Length > 0)
            {
                // Create an XML serializer
                var xmlSerializer = new XmlSerializer(returnType);

                // Create an in-memory stream
                Byte[] encodedString = Encoding.UTF8.GetBytes(s);
                var stream = new MemoryStream(encodedString);

                // Use an xml writer to control the format of the xml data in the memory stream
                new XmlTextWriter(stream, Encoding.UTF8);

                // This serializer has none of the Unknown* handlers that CreateSerializer
                // attaches. Unmapped elements and attributes are therefore skipped here rather
                // than rejected.
                return xmlSerializer.Deserialize(stream);
            }
            return null;
        }
    }

    /// <summary>
    /// This exception is thrown when an exception occurs reading XML data from a
    /// GatewayXmlReader.
    /// </summary>
    public class GatewayXmlReadException : Exception
    {
        public string myMessage;
        public int lineNumber;
        /// <summary>
        /// XmlException.LineNumber is 0 when no line information is available, so the message then
        /// ends in "Line number: 0".
        /// </summary>
        public GatewayXmlReadException(string message, XmlException e)
            : base(message + "Line number: " + e.LineNumber)
        {
        }
    }
}
