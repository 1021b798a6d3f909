/*
 * Tests the Main form by doing what its buttons do after a file dialog returns: private fields
 * stream and filePath are set by reflection and then the named private method is invoked. Every
 * body runs on one shared STA thread, fed through a queue. A WinForms timer there closes each
 * message box, recording its text, and presses the progress dialog's Cancel while pressCancel is
 * set. Each test writes its input files into its own temporary folder, which is deleted
 * afterwards, and parallelization is turned off so only one Main is live at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Terragen2Sandbox.Tests
{
    /// <summary>
    /// Drives Main as its buttons do once the file dialog has returned: the fields stream and
    /// filePath are set, then the button's method is called.
    /// </summary>
    public class MainTests : IDisposable
    {
        /// <summary>
        /// Reflection flags for Main's non-public instance fields and methods, and for the message
        /// box's text field.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Every test runs on this one thread: Mono hands BackgroundWorker's completion to the
        /// thread that made the process's first control.
        /// </summary>
        private static readonly BlockingCollection<Action> uiWork = StartUiThread();

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh folder under the
        /// temp path.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// Filled on the UI thread by the timer, in the order boxes appear; tests compare it only
        /// after OnUiThread has returned.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Read by each timer tick; tests set it inside the body, on the same thread, before the
        /// call that should be cancelled.
        /// </summary>
        private bool pressCancel;

        public MainTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive flag also removes the input and output files the test wrote.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OpenRaw_ShowsSizeAndPreviewAndEnablesSaves()
        {
            // 256 × 256 zero heights, 131072 bytes: a square, power-of-two, 16-bit map.
            string path = Write("map.raw", Raw(new ushort[256 * 256]));

            OnUiThread(main =>
            {
                Open(main, "ReadRawFile", path);

                Assert.Equal("Map size: 256, 256", Get<Label>(main, "label1").Text);
                AssertPreviewShownAndSavesEnabled(main);
            });
        }

        [Fact]
        public void OpenTer_ShowsMapInfoAndPreviewAndEnablesSaves()
        {
            // 25 heights make a 5 × 5 grid with SIZE 4.
            string path = Write("map.ter", Ter("TERRAGENTERRAIN ", "", 30, TerHeights()));

            OnUiThread(main =>
            {
                Open(main, "ReadTerFile", path);

                // Each line matches a chunk Ter writes: SIZE 4, XPTS and YPTS 5, SCAL 30, CRAD
                // 6370, CRVM 0 shown as false, ALTW 100 and 10, then the path.
                string[] lines = { "Map size: 4, 4", "Num of x points: 5", "Num of y points: 5",
                    "Metres per terrain unit: 30", "Radius of planet: 6370", "Spherical projection: false",
                    "Height scale: 100", "BaseHeight: 10", path };
                // The label separates its lines with a blank line.
                string gap = Environment.NewLine + Environment.NewLine;
                Assert.Equal(string.Join(gap, lines), Get<Label>(main, "label1").Text);
                AssertPreviewShownAndSavesEnabled(main);
            });
        }

        /// <summary>
        /// The .ter's heights come second, after a .raw that reaches higher, so the header must
        /// carry the .ter's own maximum. Its file's last row is the grid's row 0, the first written.
        /// A larger .ter refused after it leaves its size in place.
        /// </summary>
        [Fact]
        public void SavePgm_WritesHeaderAndHeightsOfTheMapOpenedLast()
        {
            short[] heights = TerHeights();
            string raw = Write("high.raw", Raw(Enumerable.Repeat((ushort)60000, 256 * 256).ToArray()));
            string ter = Write("map.ter", Ter("TERRAGENTERRAIN ", "", 30, heights));
            // 81 heights give a 9 × 9 grid with SIZE 8; ALTW is written as XXXX, so the open
            // fails.
            string refused = Write("refused.ter", Ter("TERRAGENTERRAIN ", "ALTW", 30, new short[81]));
            string pgm = Path.Combine(folder, "map.pgm");

            OnUiThread(main =>
            {
                Open(main, "ReadRawFile", raw);
                Open(main, "ReadTerFile", ter);
                Open(main, "ReadTerFile", refused);
                Save(main, "WritePgmFile", pgm);
            });

            // Plain PGM tokens: magic, width, height and maxval. 34168 is the largest of all 25
            // heights, 1400 at index 24, plus 32768, although column 4 is never written.
            var expected = new List<string> { "P2", "4", "4", "34168" };
            // File rows 4 down to 1, four columns each: the grid's row 0 comes first and the
            // file's first row is left out.
            for (int row = 4; row > 0; row--)
            {
                for (int col = 0; col < 4; col++)
                {
                    // File rows are 5 heights wide.
                    short height = heights[row * 5 + col];
                    expected.Add(height == -32768 ? "0" : (height + 32768).ToString());
                }
            }
            string[] lines = File.ReadAllLines(pgm);
            // The header's line layout is checked here, because the token comparison below ignores
            // line breaks.
            Assert.Equal("P2", lines[0]);
            Assert.Equal("4 4", lines[1]);
            // A null separator array with RemoveEmptyEntries splits on any run of whitespace.
            Assert.Equal(expected, File.ReadAllText(pgm).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void SaveRaw_WritesTheOpenedRawBackUnchanged()
        {
            var heights = new ushort[256 * 256];
            // The cast wraps, e.g. i = 10000 gives 70000 − 65536 = 4464, so the bytes vary across
            // the file.
            for (int i = 0; i < heights.Length; i++)
                heights[i] = (ushort)(i * 7);
            string opened = Write("map.raw", Raw(heights));
            string saved = Path.Combine(folder, "saved.raw");

            OnUiThread(main =>
            {
                Open(main, "ReadRawFile", opened);
                Save(main, "WriteRawFile", saved);
            });

            Assert.Equal(File.ReadAllBytes(opened), File.ReadAllBytes(saved));
        }

        /// <summary>
        /// Each cancelled open follows a good one, so the Save buttons are enabled before it.
        /// </summary>
        [Fact]
        public void Cancel_StopsTheTaskDeletesAPartialSaveAndDisablesSavesAfterAnOpen()
        {
            // 4096 × 4096 heights, 32 MiB, so the task is still running when the 50 ms timer
            // presses Cancel.
            string raw = Write("big.raw", new byte[4096 * 4096 * 2]);
            // 4097 × 4097 zero heights, SIZE 4096.
            string ter = Write("big.ter", Ter("TERRAGENTERRAIN ", "", 30, new short[4097 * 4097]));
            string small = Write("small.raw", new byte[256 * 256 * 2]);
            string pgm = Path.Combine(folder, "big.pgm");
            string saved = Path.Combine(folder, "saved.raw");

            OnUiThread(main =>
            {
                // pressCancel is still false, so this open completes and enables both Save
                // buttons.
                Open(main, "ReadRawFile", raw);
                pressCancel = true;
                Save(main, "WritePgmFile", pgm);
                Save(main, "WriteRawFile", saved);
                // Each Save created its file before the call, so its absence shows the cancelled
                // save removed it.
                Assert.False(File.Exists(pgm));
                Assert.False(File.Exists(saved));

                // The saves are still enabled from the raw open, so their state afterwards comes
                // from this cancelled open.
                Open(main, "ReadTerFile", ter);
                Assert.False(Get<Button>(main, "button2").Enabled);
                Assert.False(Get<Button>(main, "button4").Enabled);

                pressCancel = false;
                // A completed small open re-enables the saves before the next cancelled open.
                Open(main, "ReadRawFile", small);
                pressCancel = true;
                Open(main, "ReadRawFile", raw);
                Assert.False(Get<Button>(main, "button2").Enabled);
                Assert.False(Get<Button>(main, "button4").Enabled);
                // Main must be usable again once the cancelled task ends.
                Assert.True(main.Enabled);
            });

            // One message each for the two cancelled saves and the two cancelled opens.
            Assert.Equal(Enumerable.Repeat("Processing cancelled.", 4), messages);
        }

        [Fact]
        public void Open_RefusesBadFilesWithAMessage()
        {
            // Each file breaks one check; the message list below follows the same order.
            short[] heights = TerHeights();
            // The header and chunks take 80 bytes, so cut.ter keeps 20 bytes, 10 of the 25
            // heights, before the stream ends.
            var files = new[]
            {
                Write("short.raw", new byte[1000]),
                Write("head.ter", Ter("TERRAGANTERRAIN ", "", 30, heights)),
                Write("head2.ter", Ter("TERRAGENSURFACE ", "", 30, heights)),
                Write("size.ter", Ter("TERRAGENTERRAIN ", "SIZE", 30, heights)),
                Write("altw.ter", Ter("TERRAGENTERRAIN ", "ALTW", 30, heights)),
                Write("scal.ter", Ter("TERRAGENTERRAIN ", "", 60, heights)),
                Write("cut.ter", Ter("TERRAGENTERRAIN ", "", 30, heights).Take(100).ToArray()),
            };

            OnUiThread(main =>
            {
                Open(main, "ReadRawFile", files[0]);
                foreach (string ter in files.Skip(1))
                    Open(main, "ReadTerFile", ter);

                // None of these opens succeeded, and the Save buttons are disabled after them.
                Assert.False(Get<Button>(main, "button2").Enabled);
                Assert.False(Get<Button>(main, "button4").Enabled);
            });

            Assert.Equal(new[]
            {
                "Image must be square and power of two e.g. 1024x1024." + Environment.NewLine + "Only 16-bit grayscale heightmaps supported.",
                "Error: Not valid terragen file",
                "Error: Not valid terrain file",
                "Error reading data: Chunk SIZE not found",
                "Error reading data: Chunk ALTW not found",
                "Error reading data: Terrain have non-uniform scaling",
                "Unable to read beyond the end of the stream.",
            }, messages);
        }

        /// <summary>
        /// 5 × 5 heights, the grid of SIZE 4, rising by 100 along the file, with -32768 at the
        /// start of the file's last row.
        /// </summary>
        private static short[] TerHeights()
        {
            var heights = new short[25];
            // Index 0 gives −1000 and index 24 gives 1400.
            for (int i = 0; i < heights.Length; i++)
                heights[i] = (short)(100 * i - 1000);
            heights[20] = -32768;
            return heights;
        }

        /// <summary>
        /// A square terrain of the given heights with every chunk, each value padded to 4 bytes.
        /// The tag named in leftOut is written as "XXXX"; SCAL's y is scalY and its x and z are 30.
        /// </summary>
        private static byte[] Ter(string header, string leftOut, float scalY, short[] heights)
        {
            // Truncating the square root gives the side, 5 for 25 heights; the callers pass square
            // counts.
            var side = (short)Math.Sqrt(heights.Length);
            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory);
            // With leftOut empty, every tag is written under its own name.
            Action<string> tag = name => writer.Write(Encoding.ASCII.GetBytes(name == leftOut ? "XXXX" : name));

            // Sixteen ASCII bytes; the bad-file test changes either half to get a different
            // message.
            writer.Write(Encoding.ASCII.GetBytes(header));
            // SIZE is one less than the points per side, followed by a two-byte pad.
            tag("SIZE"); writer.Write((short)(side - 1)); writer.Write((short)0);
            tag("XPTS"); writer.Write(side); writer.Write((short)0);
            tag("YPTS"); writer.Write(side); writer.Write((short)0);
            // Only the y scale varies; a value other than 30 triggers the non-uniform scaling
            // error.
            tag("SCAL"); writer.Write(30f); writer.Write(scalY); writer.Write(30f);
            tag("CRAD"); writer.Write(6370f);
            tag("CRVM"); writer.Write(0u);
            // The heights follow ALTW's height scale and base height directly, one short each.
            tag("ALTW"); writer.Write((short)100); writer.Write((short)10);
            foreach (short height in heights)
                writer.Write(height);
            // The trailing space fills the four-byte tag.
            tag("EOF ");
            return memory.ToArray();
        }

        private static byte[] Raw(ushort[] heights)
        {
            var bytes = new byte[heights.Length * 2];
            // The shorts are copied in the machine's byte order.
            Buffer.BlockCopy(heights, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        private string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static void Open(Main main, string method, string path)
        {
            // The stream is opened for reading before the read method is invoked.
            Run(main, method, path, File.OpenRead(path));
        }

        private static void Save(Main main, string method, string path)
        {
            // File.Create makes the output file before the write method runs, so a cancelled save
            // must delete it.
            Run(main, method, path, File.Create(path));
        }

        /// <summary>
        /// Stands in for the dialog's result, then invokes the method with no arguments; anything
        /// it throws arrives wrapped in TargetInvocationException.
        /// </summary>
        private static void Run(Main main, string method, string path, Stream stream)
        {
            typeof(Main).GetField("stream", Private).SetValue(main, stream);
            typeof(Main).GetField("filePath", Private).SetValue(main, path);
            typeof(Main).GetMethod(method, Private).Invoke(main, null);
        }

        /// <summary>
        /// What a good open leaves: the preview, both Save buttons and Main enabled, no message.
        /// </summary>
        private void AssertPreviewShownAndSavesEnabled(Main main)
        {
            // The preview is drawn as the panel's background image.
            Assert.NotNull(Get<Panel>(main, "panel1").BackgroundImage);
            Assert.True(Get<Button>(main, "button2").Enabled);
            Assert.True(Get<Button>(main, "button4").Enabled);
            Assert.True(main.Enabled);
            Assert.Empty(messages);
        }

        private static T Get<T>(Main main, string field)
        {
            return (T)typeof(Main).GetField(field, Private).GetValue(main);
        }

        /// <summary>
        /// Shows a new Main and runs body on the UI thread. Meanwhile a timer closes each message
        /// box, keeping its text, and presses the progress dialog's Cancel once pressCancel is set.
        /// </summary>
        private void OnUiThread(Action<Main> body)
        {
            // Written on the UI thread and read here only after done is set.
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                var main = new Main();
                // A WinForms timer ticks on the UI thread, so it can run only while Main's method
                // pumps messages inside a message box or modal dialog.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += delegate { CloseMessagesAndCancel(main); };
                try
                {
                    main.Show();
                    timer.Start();
                    body(main);
                }
                catch (Exception e)
                {
                    // Unwrapping the reflection wrapper makes the test report Main's own
                    // exception.
                    error = ExceptionDispatchInfo.Capture(e is TargetInvocationException ? e.InnerException : e);
                }
                // Cleanup and the signal run even after a failure, so the test thread is never
                // left waiting.
                timer.Dispose();
                main.Dispose();
                done.Set();
            });
            done.Wait();
            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace on the test
            // thread.
            if (error != null)
                error.Throw();
        }

        private void CloseMessagesAndCancel(Main main)
        {
            // A copy is enumerated because closing a form changes Application.OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form is Progress)
                {
                    if (pressCancel)
                        form.Controls.OfType<Button>().Single().PerformClick();
                }
                else if (form != main)
                {
                    // Mono's MessageBox form keeps its text in this field.
                    messages.Add((string)form.GetType().GetField("msgbox_text", Private).GetValue(form));
                    // Closing the box returns control to the code that showed it.
                    form.Close();
                }
            }
        }

        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                // Runs queued bodies one at a time, in order, for the life of the process.
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            // As a background thread it does not keep the test process alive.
            thread.IsBackground = true;
            // WinForms controls and dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }
    }
}
