/*
 * Loads a heightmap from a .ter terrain file or a raw 16-bit file into an elevation grid, shows a
 * scaled grayscale preview, and saves the grid as a plain-text PGM or as raw 16-bit values. Each
 * button handler opens a stream into the shared stream field and calls a read or write method.
 * That method parses any header on the UI thread and hands the bulk loop to RunLongTask.
 * RunLongTask starts the BackgroundWorker with a taskMode and blocks on a modal Progress dialog
 * until the completed handler closes it. The worker fills or writes aElevations, Grays and max,
 * and the caller then draws the preview or cleans up if operationCancel was set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;


namespace Terragen2Sandbox
{
    public partial class Main : Form
    {
        /// <summary>
        /// The first 8 characters of a valid file must match this exactly, followed by the 8
        /// characters of head2, trailing space included.
        /// </summary>
        private const string head = "TERRAGEN";
        private const string head2 = "TERRAIN ";
        /// <summary>
        /// Four-character chunk markers. FindTerChunk returns the position right after a marker,
        /// which is where that chunk's values start.
        /// </summary>
        private const string cSIZE = "SIZE";
        private const string cSCAL = "SCAL";
        private const string cXPTS = "XPTS";
        private const string cYPTS = "YPTS";
        private const string cCRAD = "CRAD";
        private const string cCRVM = "CRVM";
        private const string cALTW = "ALTW";

        /// <summary>
        /// Shared by the button handlers and the read/write methods. A handler opens it, and the
        /// method it calls closes it on every return path.
        /// </summary>
        private Stream stream;
        private BinaryReader bReader;
        private StreamWriter pgmWriter;
        private BinaryWriter rawWriter;
        private string filePath;

        private Bitmap bitmap;
        private Bitmap previewBitmap;
        private BitmapData bData;
        private byte[] bDataArray;

        /// <summary>
        /// Set only while RunLongTask runs. The worker reads its Cancel flag and updates its
        /// progress bar from the other thread.
        /// </summary>
        private Progress progressDialog;
        /// <summary>
        /// Heights indexed [row, column]. The grid is (size + 1) square after a .ter load and size
        /// square after a raw load. It stays set after a save, so the map can be saved again.
        /// </summary>
        private ushort[,] aElevations;
        /// <summary>
        /// 8-bit preview levels matching aElevations. DrawPreview clears it after drawing.
        /// </summary>
        private byte[,] Grays;

        /// <summary>
        /// Each entry is the byte length of a 16-bit square image whose side is at the same index
        /// in imgSizes, e.g. 256 × 256 × 2 = 131072.
        /// </summary>
        private long[] imgSizesInBytes = { 131072, 524288, 2097152, 8388608, 33554432, 134217728 };
        private ushort[] imgSizes = { 256, 512, 1024, 2048, 4096, 8192 };

        /// <summary>
        /// Side length in samples. A .ter file sets it from its SIZE chunk and a raw file from its
        /// byte length. The save loops use it as the grid extent.
        /// </summary>
        private ushort size;
        /// <summary>
        /// Largest height seen during the last load, which becomes the PGM maximum value.
        /// </summary>
        private int max;
        /// <summary>
        /// Passed as the worker argument. DoWork picks its loop by comparing the names of these
        /// values.
        /// </summary>
        private enum taskMode { readTer=0, writePgm, readRaw, writeRaw };
        /// <summary>
        /// Set by the worker when the dialog's Cancel is seen, and on completion when the worker
        /// failed. Callers must clear it after cleaning up, or the next task is treated as
        /// cancelled.
        /// </summary>
        private bool operationCancel;
        private long chunkBegin;
        /// <summary>
        /// Stream position where the next chunk search starts. It moves past each chunk that is
        /// read.
        /// </summary>
        private long prevPos;
        private int xpts;
        private int ypts;
        private float scalX;
        private float scalY;
        private float scalZ;
        private float crad;
        private UInt32 crvm;
        private Int16 HeightScale;
        private Int16 BaseHeight;
        /// <summary>
        /// Scratch value used by the .ter read loop on the worker thread.
        /// </summary>
        private int Elevation;
        private long fileSize;

        public Main()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the header, then the chunks, then the heights. A header or chunk failure shows a
        /// message, closes the reader and stream, and leaves the previously loaded grid and preview
        /// in place.
        /// </summary>
        private void ReadTerFile()
        {
            ushort prevSize = size;
            bReader = new BinaryReader(stream);

            if (!ReadTerHead())
            {
                bReader.Close();
                stream.Close();
                return;
            }

            // A refused file may have read its SIZE already. The loaded map keeps its own size,
            // so its heights are still saved whole.
            if (!ReadTerChunks())
            {
                size = prevSize;
                bReader.Close();
                stream.Close();
                return;
            }

            // The worker rebuilds max from the heights it reads. It must start at 0 so a previous
            // map's peak does not carry over.
            max = 0;
            RunLongTask(taskMode.readTer);

            // On cancel or failure the partial arrays are dropped, and the save buttons are
            // disabled.
            if (operationCancel)
            {
                aElevations = null;
                Grays = null;
                button2.Enabled = false;
                button4.Enabled = false;
                operationCancel = false;
                bReader.Close();
                stream.Close();
                return;
            }

            // Runs only after a complete load, because DrawPreview consumes Grays and then clears
            // it.
            DrawPreview();

            bReader.Close();
            stream.Close();
            button2.Enabled = true;
            button4.Enabled = true;
        }

        /// <summary>
        /// Compares 16 characters one by one against head and head2 and stops at the first
        /// mismatch. On success the stream sits just after the header.
        /// </summary>
        private bool ReadTerHead()
        {
            int token;
            for (int i = 0; i <= 7; i++)
            {
                token = bReader.ReadChar();
                if (head[i] != token)
                {
                    MessageBox.Show("Error: Not valid terragen file");
                    return false;
                }
            }
            for (int i = 0; i <= 7; i++)
            {
                token = bReader.ReadChar();
                if (head2[i] != token)
                {
                    MessageBox.Show("Error: Not valid terrain file");
                    return false;
                }
            }
            chunkBegin = stream.Position;
            return true;
        }

        /// <summary>
        /// SIZE and ALTW are required. XPTS, YPTS, SCAL, CRAD and CRVM are optional, and a missing
        /// one stays 0. The info text shows 0 as "Not found".
        /// </summary>
        private bool ReadTerChunks()
        {
            long pos;
            string info = "";
            // The search starts at the start of the file, so the SIZE marker must lie within the
            // first 100 bytes.
            prevPos = 0;
            xpts = ypts = 0;
            scalX = scalY = scalZ = crad = 0;
            crvm = 0;
            // Chunks are searched in the fixed order SIZE, XPTS, YPTS, SCAL, CRAD, CRVM, ALTW,
            // each from prevPos. Every chunk must therefore begin within 100 bytes after the end
            // of the one read before it.
            pos = FindTerChunk(cSIZE);
            if (pos == -1)
            {
                MessageBox.Show("Error reading data: Chunk SIZE not found");
                return false;
            }
            stream.Seek(pos, SeekOrigin.Begin);
            size = bReader.ReadUInt16();
            prevPos = stream.Position;

            pos = FindTerChunk(cXPTS);
            if (pos != -1)
            {
                stream.Seek(pos, SeekOrigin.Begin);
                xpts = bReader.ReadInt16();
                prevPos = stream.Position;
            }

            pos = FindTerChunk(cYPTS);
            if (pos != -1)
            {
                stream.Seek(pos, SeekOrigin.Begin);
                ypts = bReader.ReadInt16();
                prevPos = stream.Position;
            }

            // If both counts are missing (0 and 0) the terrain counts as square, so no warning is
            // shown.
            if (xpts != ypts)
                MessageBox.Show("Warning: Terrain is not square");

            pos = FindTerChunk(cSCAL);
            if (pos != -1)
            {
                stream.Seek(pos, SeekOrigin.Begin);
                scalX = bReader.ReadSingle();
                scalY = bReader.ReadSingle();
                scalZ = bReader.ReadSingle();
                prevPos = stream.Position;
                // Only uniform scaling is accepted. The info text then shows scalX truncated, e.g.
                // 30.7 is shown as 30.
                if (scalX != scalY || scalY != scalZ || scalX != scalZ)
                {
                    MessageBox.Show("Error reading data: Terrain have non-uniform scaling");
                    return false;
                }
            }

            pos = FindTerChunk(cCRAD);
            if (pos != -1)
            {
                stream.Seek(pos, SeekOrigin.Begin);
                crad = bReader.ReadSingle();
                prevPos = stream.Position;
            }

            pos = FindTerChunk(cCRVM);
            if (pos != -1)
            {
                stream.Seek(pos, SeekOrigin.Begin);
                crvm = bReader.ReadUInt32();
                if (crvm != 0)
                    MessageBox.Show("Terrain projected over sphere not supported, distortion may show up.");
                prevPos = stream.Position;
            }

            pos = FindTerChunk(cALTW);
            if (pos == -1)
            {
                MessageBox.Show("Error reading data: Chunk ALTW not found");
                return false;
            }

            // This leaves the stream just after ALTW's two values, where the height samples begin.
            // The worker reads from this position, so nothing may move the stream between here and
            // RunLongTask.
            stream.Seek(pos, SeekOrigin.Begin);
            HeightScale = bReader.ReadInt16();
            BaseHeight = bReader.ReadInt16();

            info += "Map size: " + size + ", " + size + Environment.NewLine + Environment.NewLine;
            if (xpts == 0)
                info += "Num of x points: Not found" + Environment.NewLine + Environment.NewLine;
            else
                info += "Num of x points: " + xpts + Environment.NewLine + Environment.NewLine;
            if (ypts == 0)
                info += "Num of y points: Not found" + Environment.NewLine + Environment.NewLine;
            else
                info += "Num of y points: " + ypts + Environment.NewLine + Environment.NewLine;
            if (scalX == 0)
                info += "Metres per terrain unit: Not found" + Environment.NewLine + Environment.NewLine;
            else
                info += "Metres per terrain unit: " + (int)scalX + Environment.NewLine + Environment.NewLine;
            if (crad == 0)
                info += "Radius of planet: Not found" + Environment.NewLine + Environment.NewLine;
            else
                info += "Radius of planet: " + crad + Environment.NewLine + Environment.NewLine;
            info += "Spherical projection: " + (crvm == 0 ? "false" : "true") + Environment.NewLine + Environment.NewLine;
            info += "Height scale: " + HeightScale + Environment.NewLine + Environment.NewLine;
            info += "BaseHeight: " + BaseHeight + Environment.NewLine + Environment.NewLine;

            info += filePath;
            label1.Text = info;

            return true;
        }

        /// <summary>
        /// Tries each start from prevPos to prevPos + 99, reading four characters at each and
        /// comparing them to the marker. Returns the position after the marker, or -1 if none of
        /// the 100 starts match. A read that throws is skipped and the next start is tried.
        /// </summary>
        private long FindTerChunk(string chunk)
        {
            int offset = 0; 
            string token = "";
            while (offset < 100)
            {
                stream.Seek(prevPos + offset, SeekOrigin.Begin);

                try
                {
                    token = new string(bReader.ReadChars(4));
                }
                catch
                {
                    offset++;
                    continue;
                }

                if (chunk == token)
                    return stream.Position;

                offset++;
            }
            return -1;
        }

        private void ReadRawFile()
        {
            short i;
            bool validFile = false;

            bReader = new BinaryReader(stream);
            
            // Size calculating
            fileSize = stream.Length;
            // Each valid length is size × size × 2 bytes, so a match picks the side: a
            // 2097152-byte file gives 1024. size is set only on a match, so a refused file leaves
            // the loaded map's size unchanged.
            for (i = 0; i < imgSizesInBytes.Length; i++)
            {
                if (fileSize == imgSizesInBytes[i])
                {
                    size = imgSizes[i];
                    validFile = true;
                }
            }

            if (!validFile)
            {
                MessageBox.Show("Image must be square and power of two e.g. 1024x1024." + Environment.NewLine + "Only 16-bit grayscale heightmaps supported.");
                bReader.Close();
                stream.Close();
                return;
            }

            label1.Text = "Map size: " + size + ", " + size;

            // The worker rebuilds the peak from the file's values, so it starts from 0.
            max = 0;
            RunLongTask(taskMode.readRaw);

            // Same cleanup as a cancelled .ter load. size keeps the value taken from this file's
            // length.
            if (operationCancel)
            {
                aElevations = null;
                Grays = null;
                button2.Enabled = false;
                button4.Enabled = false;
                bReader.Close();
                stream.Close();
                operationCancel = false;
                return;
            }

            DrawPreview();

            button2.Enabled = true;
            button4.Enabled = true;

            bReader.Close();
            stream.Close();
        }

        /// <summary>
        /// Writes a plain-text PGM: the magic P2, then width and height, then max as the largest
        /// value. The worker writes the samples. On cancel or worker failure the partial file is
        /// deleted.
        /// </summary>
        private void WritePgmFile()
        {
            pgmWriter = new StreamWriter(stream);

            // Header
            pgmWriter.WriteLine("P2");
            pgmWriter.WriteLine(Convert.ToString(size) + " " + Convert.ToString(size));
            // max is the highest height found at load, so the brightest sample maps to white.
            pgmWriter.WriteLine(Convert.ToString(max));

            RunLongTask(taskMode.writePgm);

            if (operationCancel)
            {
                pgmWriter.Close();
                stream.Close();
                File.Delete(filePath);
                operationCancel = false;
                return;
            }

            pgmWriter.Close();
            stream.Close();
        }

        /// <summary>
        /// Writes the grid as unsigned 16-bit values with no header, in the order the worker visits
        /// them. On cancel or worker failure the partial file is deleted.
        /// </summary>
        private void WriteRawFile()
        {
            rawWriter = new BinaryWriter(stream);

            RunLongTask(taskMode.writeRaw);

            if (operationCancel)
            {
                rawWriter.Close();
                stream.Close();
                File.Delete(filePath);
                operationCancel = false;
                return;
            }

            rawWriter.Close();
            stream.Close();
        }

        /// <summary>
        /// ShowDialog blocks until RunWorkerCompleted closes the dialog. Code after RunLongTask
        /// therefore runs only once the worker has finished.
        /// </summary>
        private void RunLongTask(taskMode task)
        {
            // A dialog shown modally is not disposed by Close, so it is disposed here.
            using (progressDialog = new Progress())
            {
                // The dialog is created before the worker starts because DoWork reads
                // progressDialog right away.
                asyncWorker.RunWorkerAsync(task);
                progressDialog.ShowDialog(this);
            }
            progressDialog = null;
        }

        /// <summary>
        /// Runs on the worker thread and picks one loop by comparing the taskMode argument's name.
        /// Each loop checks the dialog's Cancel after every sample. Progress updates are marshalled
        /// to the UI thread with Invoke, and the bar value goes from 0 to about 50.
        /// </summary>
        private void asyncWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            int i, rowsSinceUpdate, rowsPerUpdate;
            short valuesOnLine;
            float grayScale;

            rowsSinceUpdate = 0;
            i = 0;
            // Progress is updated every size / 50 rows. For size 1024 that is every 20 rows. Below
            // 50, rowsPerUpdate is 0 and the bar updates every row.
            rowsPerUpdate = size / 50;

            if (e.Argument.ToString() == taskMode.readTer.ToString())
            {
                int rows;
                // The .ter grid is (size + 1) × (size + 1). Rows are filled from size down to 0.
                aElevations = new ushort[size + 1, size + 1];
                Grays = new byte[size + 1, size + 1];
                // Scales 0..65535 to 0..255: 32768 × 256 / 65536 = 128, and 65535 gives 255.996,
                // which the cast turns into 255.
                grayScale = 256.0f / 65536.0f;

                for (rows = size; rows >= 0; rows--)
                {
                    for (i = 0; i < (size + 1); i++)
                    {
                        // Signed file samples are shifted to 0..65535: -32768 becomes 0, -1
                        // becomes 32767 and 32767 becomes 65535.
                        Elevation = bReader.ReadInt16();
                        if (Elevation == -32768)
                            Elevation = 0;
                        else
                            Elevation += 32768;

                        if (max < Elevation)
                            max = Elevation;
                        aElevations[rows, i] = (ushort)Elevation;
                        Grays[rows, i] = (byte)(Elevation * grayScale);
                        if (progressDialog.Cancel)
                        {
                            operationCancel = true;
                            e.Cancel = true;
                            return;
                        }
                    }

                    rowsSinceUpdate++;
                    if (rowsSinceUpdate >= rowsPerUpdate)
                    {
                        // Counts rows done from the top index down. With size 1024 at rows = 512,
                        // |512 - 1024| × 50 / 1024 = 25, and the value reaches 50 at row 0.
                        progressDialog.progressBar1.Invoke(new MethodInvoker(delegate() { progressDialog.progressBar1.Value = Convert.ToInt32((Math.Abs((rows - size)) * (50 / (double)size))); }));
                        rowsSinceUpdate = 0;
                    }
                }
            }

            if (e.Argument.ToString() == taskMode.writePgm.ToString())
            {
                valuesOnLine = 0;
                // Only the first size rows and columns are written, so after a .ter load the
                // grid's row and column at index size are left out.
                for (int rows = 0; rows < size; rows++)
                {
                    for (i = 0; i < size; i++)
                    {
                        pgmWriter.Write(Convert.ToString(aElevations[rows, i]) + " ");
                        valuesOnLine++;

                        // A line break follows every eighth value, which keeps the text lines
                        // short.
                        if (valuesOnLine > 7)
                        {
                            pgmWriter.Write(Environment.NewLine);
                            valuesOnLine = 0;
                        }

                        if (progressDialog.Cancel)
                        {
                            operationCancel = true;
                            e.Cancel = true;
                            return;
                        }
                    }

                    rowsSinceUpdate++;
                    if (rowsSinceUpdate >= rowsPerUpdate)
                    {
                        // With size 1024, row 512 gives 512 × 50 / 1024 = 25.
                        progressDialog.progressBar1.Invoke(new MethodInvoker(delegate() { progressDialog.progressBar1.Value = Convert.ToInt32((rows * (50 / (double)size))); }));
                        rowsSinceUpdate = 0;
                    }
                }
            }

            if (e.Argument.ToString() == taskMode.readRaw.ToString())
            {
                int rows;
                aElevations = new ushort[size, size];
                Grays = new byte[size, size];
                grayScale = 256.0f / 65536.0f;

                for (rows = 0; rows < size; rows++)
                {
                    for (i = 0; i < size; i++)
                    {
                        // ReadUInt16 takes two bytes, low byte first, so the file's samples are
                        // read as little-endian.
                        aElevations[rows, i] = bReader.ReadUInt16();

                        if (max < aElevations[rows, i])
                            max = aElevations[rows, i];
                        // Uses the same scale as the .ter loop, so 65535 becomes gray 255.
                        Grays[rows, i] = (byte)(aElevations[rows, i] * grayScale);
                        if (progressDialog.Cancel)
                        {
                            operationCancel = true;
                            e.Cancel = true;
                            return;
                        }
                    }

                    rowsSinceUpdate++;
                    if (rowsSinceUpdate >= rowsPerUpdate)
                    {
                        progressDialog.progressBar1.Invoke(new MethodInvoker(delegate() { progressDialog.progressBar1.Value = Convert.ToInt32((rows * (50 / (double)size))); }));
                        rowsSinceUpdate = 0;
                    }
                }
            }

            if (e.Argument.ToString() == taskMode.writeRaw.ToString())
            {
                for (int rows = 0; rows < size; rows++)
                {
                    for (i = 0; i < size; i++)
                    {
                        // Each value is written as two little-endian bytes, matching what the raw
                        // read loop expects. A size listed in imgSizes therefore reads back as the
                        // same grid.
                        rawWriter.Write(aElevations[rows, i]);
                        if (progressDialog.Cancel)
                        {
                            operationCancel = true;
                            e.Cancel = true;
                            return;
                        }
                    }

                    rowsSinceUpdate++;
                    if (rowsSinceUpdate >= rowsPerUpdate)
                    {
                        progressDialog.progressBar1.Invoke(new MethodInvoker(delegate() { progressDialog.progressBar1.Value = Convert.ToInt32((rows * (50 / (double)size))); }));
                        rowsSinceUpdate = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a size × size 24-bit bitmap from Grays, then stores a copy scaled to the panel as
        /// the panel's background. It takes Grays from a completed load and clears it afterwards,
        /// so it runs once per load.
        /// </summary>
        private void DrawPreview()
        {
            bitmap = new Bitmap(size, size);
            bData = bitmap.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int byteCount = bData.Height * bData.Stride;
            int pad = bData.Stride - bData.Width * 3;
            bDataArray = new byte[byteCount];
            int offset = 0;

            // The locked pixels are copied out, edited in the managed array, then copied back
            // before UnlockBits.
            Marshal.Copy(bData.Scan0, bDataArray, 0, byteCount);
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    // Each row starts at row × Stride, which can exceed width × 3. Each pixel
                    // takes three bytes, all set to the same gray.
                    offset = row * bData.Stride + col * 3;
                    bDataArray[offset] = Grays[row, col];
                    offset++;
                    bDataArray[offset] = Grays[row, col];
                    offset++;
                    bDataArray[offset] = Grays[row, col];
                }
                offset += pad;
            }

            Marshal.Copy(bDataArray, 0, bData.Scan0, byteCount);
            bDataArray = null;
            Grays = null;
            bitmap.UnlockBits(bData);

            // The old preview is disposed only now, just before the panel is given the new one.
            if (previewBitmap != null)
                previewBitmap.Dispose();
            previewBitmap = ResizeBitmap(bitmap, panel1.ClientSize.Width, panel1.ClientSize.Height);
            bitmap.Dispose();
            panel1.BackgroundImage = previewBitmap;
        }

        /// <summary>
        /// Draws b stretched to the given size into a new bitmap. The caller owns the result and
        /// still has to dispose b.
        /// </summary>
        public System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap b, int nWidth, int nHeight)
        {
            System.Drawing.Bitmap result = new System.Drawing.Bitmap(nWidth, nHeight);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
                g.DrawImage(b, 0, 0, nWidth, nHeight);
            return result;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Both open buttons share one dialog, so each sets its own filter before showing it.
            openFileDialog1.Filter = ".ter file|*.ter";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The opened stream goes into the shared field, which ReadTerFile reads and then
                // closes.
                if ((stream = openFileDialog1.OpenFile()) != null)
                {
                    filePath = openFileDialog1.FileName;
                    ReadTerFile();
                }
                else
                    MessageBox.Show("Error opening file");
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            saveFileDialog1.Filter = ".pgm file|*.pgm";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // OpenFile on the save dialog creates or overwrites the chosen file for writing.
                if ((stream = saveFileDialog1.OpenFile()) != null)
                {
                    filePath = saveFileDialog1.FileName;
                    WritePgmFile();
                }
                else
                    MessageBox.Show("Error opening file");
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = ".raw file|*.raw";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // ReadRawFile takes the stream from the shared field and closes it on every path.
                if ((stream = openFileDialog1.OpenFile()) != null)
                {
                    filePath = openFileDialog1.FileName;
                    ReadRawFile();
                }
                else
                    MessageBox.Show("Error opening file");
            }
        }

        private void button4_Click(object sender, EventArgs e)
        {
            saveFileDialog1.Filter = ".raw file|*.raw";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // WriteRawFile writes the current grid into this stream and then closes it.
                if ((stream = saveFileDialog1.OpenFile()) != null)
                {
                    filePath = saveFileDialog1.FileName;
                    WriteRawFile();
                }
                else
                    MessageBox.Show("Error opening file");
            }
        }

        /// <summary>
        /// Closing the dialog ends ShowDialog in RunLongTask and enables Main again. The field is
        /// cleared so no later code uses the closed dialog.
        /// </summary>
        private void asyncWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (progressDialog != null)
            {
                progressDialog.Close();
                progressDialog = null;
            }

            // An exception in DoWork arrives here and is shown. It is then treated as a cancel, so
            // the caller's cleanup after RunLongTask drops the partial data or file.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                operationCancel = true;
                return;
            }

            // Set when DoWork set e.Cancel after seeing the dialog's Cancel.
            if (e.Cancelled)
                MessageBox.Show("Processing cancelled.");
        }
    }
}
