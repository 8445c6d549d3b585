/*
 * Exercises the gateway support library through its public calls: the graph and histogram text
 * writer, the byte and string conversions, the binary wire records and message frames, request
 * contexts, settings and XML persistence, and a WinForms thread bridge. Each test builds its own
 * objects and writes temp files under unique GUID names, so tests share no files. AppSettings is
 * the exception: it is a process-wide instance, and the test redirects its FilePath. Most checks
 * are round trips, where one call writes a value and its counterpart reads it back, after which
 * malformed input is fed in to show it is rejected.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CalnoNia;
using Elmetor.TotalsPosting;
using GalbeRia.EGateway;
using GalbeRia.Utilities;
using Xunit;

namespace Tests
{
    public class GatewayTests
    {
        /// <summary>
        /// Writes the record into a fresh MemoryStream and reads it into a new instance, which the
        /// new() constraint supplies. Rewinding Position to 0 is required because writing leaves
        /// the stream at its end, where Deserialize would find nothing to read.
        /// </summary>
        private static T RoundTrip<T>(T record) where T : GalbeRia.EGateway.ISerializable, new()
        {
            MemoryStream ms = new MemoryStream();
            record.Serialize(ms);
            ms.Position = 0;
            T read = new T();
            read.Deserialize(ms);
            return read;
        }

        [Fact]
        public void GraphGeneratorSavesDataSummaryAndHistogramText()
        {
            GraphGenerator graphs = new GraphGenerator();
            graphs.CreateGraph("latency");
            graphs.AddData(new decimal[] { 1, 2, 3, 4 });
            // CreateGraph returns the new graph's index, and AddData appends to the most recently
            // created graph, so 10 lands in the second graph, which SetName has already renamed by
            // that index.
            int other = graphs.CreateGraph("other");
            graphs.SetName(other, "size");
            graphs.AddData(10m);
            graphs.IncludeHistogram(new decimal[] { 2, 5 });
            // The file sits in a new GUID-named directory that does not exist yet, so reading it
            // back shows that SaveData creates missing directories.
            string file = Path.Combine(Path.GetTempPath(), "graphs" + Guid.NewGuid().ToString("N"), "out.txt");
            graphs.SaveData(file);

            string text = File.ReadAllText(file);
            // Each data row is the name followed by its values, tab-separated and ended by CRLF.
            Assert.Contains("latency\t1\t2\t3\t4\r\n", text);
            Assert.Contains("size\t10\r\n", text);
            // The population deviation of 1 to 4 is sqrt(5 / 4), to the 15 digits of a double.
            Assert.Contains("latency\t4\t1\t4\t2.5\t1.11803398874989", text);
            // Bounds 2 and 5 give three buckets: 1 and 2 fall in <= 2, 3 and 4 in 2...5, and none
            // lie above 5. That gives the counts 2, 2 and 0 for the latency values.
            Assert.Contains("<= 2:\t\t2\r\n2...5:\t\t2\r\n> 5:\t\t0\r\n", text);
            // A standalone Histogram with the same bounds and values yields exactly that text, so
            // the saved section is that histogram's own ToString.
            Assert.Equal("<= 2:\t\t2\r\n2...5:\t\t2\r\n> 5:\t\t0\r\n", new Histogram(new decimal[] { 2, 5 }).Let(h => h.AddValues(new decimal[] { 1, 2, 3, 4 })).ToString());

            graphs.ExcludeHistogram();
            graphs.IncludeSummary = false;
            // With the histogram and the summary turned off, only the data rows remain.
            Assert.Equal("latency\t1\t2\t3\t4\r\nsize\t10\r\n", graphs.ToString());
            // ClearData drops the values but keeps every graph and its name.
            graphs.ClearData();
            Assert.Equal(2, graphs.NumGraphs);
            Assert.Equal("size", graphs.GetName(1));
            Assert.Equal(0, graphs.GetNumValues(1));
            // Removing index 0 shifts the size graph down, and an empty graph still prints its
            // name line.
            graphs.RemoveGraph(0);
            Assert.Equal("size\r\n", graphs.ToString());
        }

        [Fact]
        public void DefaultGraphGeneratorGivesItsTextBeforeAndAfterClearing()
        {
            GraphGenerator graphs = new GraphGenerator();
            graphs.CreateGraph("a");
            graphs.AddData(new decimal[] { 1, 3 });
            graphs.CreateGraph("b");
            graphs.AddData(2m);
            string file = Path.Combine(Path.GetTempPath(), "graphs" + Guid.NewGuid().ToString("N") + ".txt");
            graphs.SaveData(file);
            // Only the start is checked, since a default generator writes more after the data
            // rows.
            Assert.StartsWith("a\t1\t3\r\nb\t2\r\n", File.ReadAllText(file));

            // An even histogram of three buckets is requested, but once ClearData empties every
            // graph the output holds no histogram text, only the bare name lines.
            graphs.IncludeHistogram(HistogramType.EVEN, 3);
            graphs.ClearData();
            Assert.StartsWith("a\r\nb\r\n", graphs.ToString());
            Assert.DoesNotContain("Histogram", graphs.ToString());
            // Clear, unlike ClearData, removes the graphs themselves, leaving an empty string.
            graphs.Clear();
            Assert.Equal(0, graphs.NumGraphs);
            Assert.Equal("", graphs.ToString());
        }

        [Fact]
        public void ConversionsRoundTripAndCutToLength()
        {
            // A negative value with four decimal places survives the trip into the RDB number
            // record and back.
            Assert.Equal(-1234.5678m, ConvertUtils.CGwRDBNumber2Decimal(ConvertUtils.Decimal2CGwRDBNumber(-1234.5678m)));
            string druid = "0123456789abcdef0123456789abcdef01234567";
            // A 40-character hex DRUID string round-trips through the record form unchanged, lower
            // case included.
            Assert.Equal(druid, ConvertUtils.CGwDruidToString(ConvertUtils.StringToCGwDruid(druid)));
            // Sixteen bits pack into two bytes, and the length argument tells how many bits to
            // print back.
            Assert.Equal("1010000100000001", ConvertUtils.BytesToBitString(ConvertUtils.BitStringToBytes("1010000100000001"), 16));
            // Packed BCD keeps two decimal digits per byte, so three bytes hold the four digits of
            // 1234 with room to spare.
            Assert.Equal(1234L, ConvertUtils.PBCD2Int(ConvertUtils.Int2PBCD(1234, 3), 3));
            // Hex for two bytes, parsed into a three-byte buffer, comes back zero-padded at the
            // end.
            Assert.Equal(new byte[] { 0x1A, 0xFF, 0x00 }, ConvertUtils.HexToBytes(ConvertUtils.BytesToHex(new byte[] { 0x1A, 0xFF }, 2), 3));
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // The UTC time maps to whole seconds since the Unix epoch, with no local offset
            // applied.
            Assert.Equal(1714979289L, ConvertUtils.DateTimeToTimeT(when));
            decimal amount;
            // The last argument is the count of implied decimal places, so 12345 with 2 becomes
            // 123.45.
            ConvertUtils.Amt4ToDecimal(12345, out amount, 2);
            Assert.Equal(123.45m, amount);
            byte[] message = System.Text.Encoding.ASCII.GetBytes("MSG");
            // Driver data appended to a message is found again by NewDriverData in the message's
            // text.
            ConvertUtils.AppendDriverData(ref message, "driver");
            Assert.Equal("driver", ConvertUtils.NewDriverData(System.Text.Encoding.ASCII.GetString(message)));
            // Text that holds no masked card data gives null.
            Assert.Null(ConvertUtils.NewMaskedCardDataData("no markers"));
            // A null element becomes an empty field, so three items give two commas.
            Assert.Equal("1,,x", ConvertUtils.ArrayListToCSV(new ArrayList { 1, null, "x" }));
            // AsciiBytesToString cuts the input to the given length, or pads a shorter input with
            // NUL characters up to it.
            Assert.Equal("abc", ConvertUtils.AsciiBytesToString(System.Text.Encoding.ASCII.GetBytes("abcdef"), 3));
            Assert.Equal("ab\0\0", ConvertUtils.AsciiBytesToString(System.Text.Encoding.ASCII.GetBytes("ab"), 4));
            // The search ignores case, and the replacement is inserted as given.
            Assert.Equal("select Name from t", ConvertUtils.ReplaceNoCase("select name from t", "NAME", "Name"));

            Assert.Equal("abc", StringUtil.Truncate("abcdef", 3));
            Assert.True(StringUtil.IsBlank("  "));
            Assert.Equal("", StringUtil.BlankIfNull(null));
            Assert.Equal("report", FilenameManipulator.StripFilePathExt(@"C:\logs\report.txt"));
            // A dot in a directory name is not taken for the extension; only the file name part is
            // trimmed.
            Assert.Equal("report", FilenameManipulator.StripFilePathExt(@"C:\logs.old\report.txt"));
            Assert.Equal("report.txt", FilenameManipulator.StripFilePath(@"C:\logs\report.txt"));
        }

        [Fact]
        public void WireRecordsRoundTripAndBadInputIsRejected()
        {
            // The node bytes and the process ID survive the trip through Serialize and
            // Deserialize.
            CGwDruid druid = RoundTrip(new CGwDruid(1, 2, 3, new byte[] { 1, 2, 3, 4, 5, 6 }, 7));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, druid.mNode);
            Assert.Equal(7u, druid.mProcessID);
            Assert.Equal(5ul, RoundTrip(new CGwRDBNumber(0, 5, true, 2)).nLo);
            Assert.Equal("failed", RoundTrip(new CGwCommonErrorDesc("failed")).mErrorDesc);
            Assert.Equal(42L, RoundTrip(new CInterfaceMessageHeader { mWorkstationId = 42 }).mWorkstationId);
            Assert.Equal(99L, RoundTrip(new CSecureDetailHeader { mKeyID = 99, mCRC = 5 }).mKeyID);
            CIFDef def = RoundTrip(new CIFDef { mIntfcName = "PMS", mNumber = 3, mTCPPort = 5000 });
            Assert.Equal("PMS", def.mIntfcName);
            Assert.Equal((ushort)5000, def.mTCPPort);

            // One datagram of message type 5 carrying three bytes goes into the container that the
            // frame packs.
            NetDatagramContainer container = new NetDatagramContainer(new NetDatagram(5, 1, EGatewayDefs.EServiceClass.SC_DEFAULT, new byte[] { 9, 8, 7 }, 0, 3));
            // Pack flattens the frame into bytes, and Unpack on a fresh frame rebuilds the
            // container from them.
            byte[] packed = new MsgFrame(container).Pack();
            MsgFrame frame = new MsgFrame();
            frame.Unpack(packed);
            Assert.Equal(5, frame.mContainer[0].mMsgType);
            Assert.Equal(new byte[] { 9, 8, 7 }, frame.mContainer[0].mData);

            // A frame cut to its first 12 bytes ends mid-record, and Unpack reports that with
            // DeserializerException.
            Assert.Throws<MemoryStreamSerializer.DeserializerException>(() => new MsgFrame().Unpack(packed.AsSpan(0, 12).ToArray()));
            MemoryStream text = new MemoryStream();
            MemoryStreamSerializer.Serialize(text, "cut short");
            string read;
            // A stream exposing only 10 of the serialized string's bytes also throws, rather than
            // returning a partial string.
            Assert.Throws<MemoryStreamSerializer.DeserializerException>(() => MemoryStreamSerializer.Deserialize(new MemoryStream(text.ToArray(), 0, 10), out read));
            // Inverting the first byte corrupts the start of the frame. ThrowsAny accepts any
            // exception derived from SerializerBaseException.
            packed[0] ^= 0xFF;
            Assert.ThrowsAny<MemoryStreamSerializer.SerializerBaseException>(() => new MsgFrame().Unpack(packed));
        }

        [Fact]
        public void RequestContextsTravelAsNameValuePairsAndTrackTheirState()
        {
            // The context is flattened into name/value pairs and rebuilt from them, keeping its
            // RID and human-readable id.
            RequestContext request = new RequestContext(12, 3, "order 7", 60, false, "rid-1");
            Assert.True(request.IsValid());
            NameValuePairCollection pairs = new NameValuePairCollection();
            request.ToNameValuePairs(pairs);
            RequestContext copy = new RequestContext(pairs);
            Assert.True(copy.IsValid());
            Assert.Equal("rid-1", copy.mRIDString);
            Assert.Equal("order 7", copy.mHumanReadableId);

            // These hand-built pairs name the endpoint by EndPointGuidId. The rebuilt context
            // marks its endpoint as GUID-identified and still counts as valid.
            pairs = new NameValuePairCollection();
            pairs.Insert("ClientId", 12);
            pairs.Insert("EndPointGuidId", Guid.NewGuid().ToString());
            foreach (string name in new[] { "HRID", "RID" }) pairs.Insert(name, "x");
            pairs.Insert("ReqTimeout", 30);
            pairs.Insert("ClientState", 0);
            foreach (string name in new[] { "ResetZombie", "MayRetxOOR", "OORRetx" }) pairs.Insert(name, false);
            pairs.Insert("TxCounter", 0);
            pairs.Insert("TimeCreated", 0);
            RequestContext byGuid = new RequestContext(pairs);
            Assert.True(byGuid.mEndPoint.mIsGuidId);
            Assert.True(byGuid.IsValid());
            // A zero first argument makes the context invalid.
            Assert.False(new RequestContext(0, 3, "x", 60, false, null).IsValid());

            // When no RID is passed, the context generates one, which the test expects to be 36
            // characters long, the length of a hyphenated GUID string.
            AsynchRequestContext asynch = new AsynchRequestContext(null, null, 4, 5, "asynch", 30, null);
            Assert.True(asynch.IsValid());
            Assert.Equal(36, asynch.mRIDString.Length);
            // With no send time recorded, Pause returns false at once instead of waiting.
            Assert.False(asynch.Pause("nothing sent yet"));
            // Recording a send time makes the following Pause wait.
            asynch.mLastTxTime = MTimer.GetTickCount();
            // RequestCancel, called here before any Pause is waiting, returns false.
            Assert.False(asynch.RequestCancel());
            // A second thread cancels after 100 ms, which releases the Pause on the next line and
            // makes it return true.
            new Thread(() => { Thread.Sleep(100); asynch.RequestCancel(); }).Start();
            Assert.True(asynch.Pause("cancelled"));
            // Repriming sets a fresh request start time, which must be positive.
            asynch.ReprimeRequestTimer();
            Assert.True(asynch.mRequestStartTime > 0);

            string reason;
            int verbosity;
            // The handler state starts out as able to process the request.
            Assert.True(asynch.GetHandlerRequestState(out reason, out verbosity));
            // Marking the request as not processable stores the reason and the verbosity.
            // GetHandlerRequestState then returns them, with the reason in the prefixed form
            // shown.
            asynch.RequestCannotBeProcessedByHandlerAtThisTime("busy", 2);
            Assert.False(asynch.GetHandlerRequestState(out reason, out verbosity));
            Assert.Equal("Handler Error: Reason = [busy]", reason);
            Assert.Equal(2, verbosity);
        }

        /// <summary>
        /// XmlSerializer needs a public type with a parameterless constructor, and it writes the
        /// type's public fields as elements.
        /// </summary>
        public class Settings
        {
            public string Name;
            public int Count;
        }

        [Fact]
        public void XmlSerializedToAFileReadsBack()
        {
            GatewayXmlSerializer xml = new GatewayXmlSerializer();
            string file = Path.Combine(Path.GetTempPath(), "xml" + Guid.NewGuid().ToString("N") + ".xml");
            // The path overload writes the file itself, and the path overload of Deserialize reads
            // it back.
            xml.Serialize(new Settings { Name = "file", Count = 5 }, file);
            Settings read = (Settings)xml.Deserialize(typeof(Settings), file);
            Assert.Equal("file", read.Name);
            Assert.Equal(5, read.Count);
        }

        [Fact]
        public void SettingsAndXmlAreWrittenReadAndChecked()
        {
            // AppSettings is a process-wide instance, so the test points its FilePath at a fresh
            // temp file before touching any values.
            AppSettings settings = AppSettings.GetInstance();
            settings.FilePath = Path.Combine(Path.GetTempPath(), "app" + Guid.NewGuid().ToString("N") + ".config");
            // Defaults come as key and value pairs in the rows of a two-column array.
            settings.InitWithDefaults(new string[,] { { "Mode", "fast" } });
            settings.SetValue("Retries", 3);
            settings.SetValue("Enabled", true);
            // Write followed by Read shows the values survive the file and come back typed like
            // the default argument.
            settings.Write();
            settings.Read();
            Assert.Equal(3, settings.GetValue("Retries", 0));
            Assert.True(settings.GetValue("Enabled", false));
            settings.RemoveKey("Retries");
            // After RemoveKey, the caller's default is returned.
            Assert.Equal(9, settings.GetValue("Retries", 9));
            settings.SetValue("Mode", "slow");
            settings.Write();
            // Applying the defaults again leaves the written Mode alone, while RestoreDefaults
            // puts the default back.
            settings.InitWithDefaults(new string[,] { { "Mode", "fast" } });
            Assert.Equal("slow", settings.GetValue("Mode", ""));
            settings.RestoreDefaults();
            Assert.Equal("fast", settings.GetValue("Mode", ""));

            GatewayXmlSerializer xml = new GatewayXmlSerializer();
            string file = Path.Combine(Path.GetTempPath(), "xml" + Guid.NewGuid().ToString("N") + ".xml");
            // The using block disposes the writer, so the file is flushed and closed before it is
            // read back.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(file))
                xml.Serialize(new Settings { Name = "gw", Count = 2 }, writer);
            Settings read = (Settings)xml.Deserialize(typeof(Settings), file);
            Assert.Equal("gw", read.Name);
            Assert.Equal(2, read.Count);
            // Adding an element the Settings type lacks makes Deserialize throw, although a plain
            // XmlSerializer skips unknown elements.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Count>", "<Extra>1</Extra><Count>"));
            Assert.ThrowsAny<InvalidOperationException>(() => xml.Deserialize(typeof(Settings), file));
            // The string forms round-trip too, and the text starts right at the first tag, with no
            // byte-order mark or whitespace before it.
            Assert.Equal("gw", ((Settings)GatewayXmlSerializer.StringToObject(GatewayXmlSerializer.ObjectToString(read), typeof(Settings))).Name);
            Assert.Equal('<', GatewayXmlSerializer.ObjectToString(read)[0]);

            // A default EndPointID prints zero IDs, IsGuid False and an empty Guid.
            Assert.Equal("EID: WSID [0] SSID [0] IsGuid [False] Guid []", new EndPointID().ToString());
            // Only the host is taken from the URL, without scheme, port or path; text that is not
            // a URL gives an empty string.
            Assert.Equal("gw.test", new NetCredentials("u", "p", "https://gw.test:8443/EGateway").GetHostFromUrl());
            Assert.Equal("", new NetCredentials("u", "p", "not a url").GetHostFromUrl());

            string root = Path.GetTempPath();
            EGatewayAppParams app = new EGatewayAppParams(null, root, null);
            // Relative paths are joined to the root given at construction, while a path starting
            // with a slash is returned unchanged.
            Assert.Equal(Path.Combine(root, "logs"), app.MapPath("logs"));
            Assert.Equal("/abs", app.MapPath("/abs"));
            Assert.Equal("elmetor", app.GetDbSettings("default").mUsername);
            // The client ID is stored in the token as text and comes back from Clone as the
            // workstation ID 77.
            AuthTokenHelper token = new AuthTokenHelper();
            token.SetValue(AuthTokenHelper.TKN_CLIENTID, "77");
            Assert.Equal(77L, app.Clone(token).mWsId);
        }

        [Fact]
        public void ThreadBridgeRunsTheDelegateOnItsOwnThread()
        {
            ThreadBridge bridge = null;
            int uiThread = 0;
            // The context lets another thread end the message loop later through ExitThread.
            ApplicationContext context = new ApplicationContext();
            Thread ui = new Thread(() =>
            {
                uiThread = Thread.CurrentThread.ManagedThreadId;
                // The delegate echoes its state, the data and the ID of the thread it runs on, so
                // the result shows where it ran.
                bridge = new ThreadBridge("state", (state, data) => state + ":" + data + ":" + Thread.CurrentThread.ManagedThreadId);
                // Mono posts ExitThread's quit to the main form's thread, or else to the first UI thread.
                context.MainForm = bridge;
                Application.Run(context);
                bridge.Dispose();
            });
            // WinForms needs a single-threaded apartment, and a background thread will not keep
            // the test process alive if the loop never ends.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Waits up to 100 × 50 ms, which is 5 seconds, until the bridge exists and has a
            // window handle; it needs the handle before it can marshal calls.
            for (int i = 0; i < 100 && (bridge == null || !bridge.IsHandleCreated); i++)
                Thread.Sleep(50);
            // FireDelegate runs the delegate on the UI thread, so that thread's ID appears in the
            // result.
            Assert.Equal("state:in:" + uiThread, bridge.FireDelegate("in"));
            // FireDelegateDirectly runs the delegate on the calling test thread instead.
            Assert.Equal("state:direct:" + Thread.CurrentThread.ManagedThreadId, bridge.FireDelegateDirectly("direct"));
            // ExitThread is invoked on the UI thread, so Application.Run returns and the bridge is
            // disposed there. Join then waits up to 10 seconds for that thread to end.
            bridge.Invoke(new Action(context.ExitThread));
            Assert.True(ui.Join(10000));
        }
    }
}
