/*
 * Copies pixel data between buffers, puts images on the clipboard, and saves the buffer as JPEG,
 * EXIF, PNG or BMP files or streams. Each Save method rewrites the path's extension and opens a
 * stream through AppEnvironment.CreateUniqueFileStream. It then hands that stream to the matching
 * Write*Stream method, reports the resulting file length, and truncates and deletes the file when
 * writing fails. JPEG and EXIF are encoded from ToBitmap by a GDI+ codec. PNG is produced by
 * writing a temporary BMP with WriteBmpData, reloading it as a Bitmap and re-encoding it. BMP
 * output comes straight from WriteBmpData, which picks 1, 4, 8 or 24 bits per pixel from the
 * number of distinct colors. Most failures come back as false, but null or empty paths and
 * unusable streams raise InvalidArgumentException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

internal abstract partial class PixelBuffer : IDisposable
{
    /// <summary>
    /// Hands both pixel pointers to BandInterleaver.CopyPixels together with this buffer's size. A
    /// disposed buffer, a null or disposed source, or any size difference gives false without
    /// touching Pixels. Any exception from the copy is also turned into false.
    /// </summary>
    internal unsafe bool CopyFrom(PixelBuffer source)
    {
        bool sizeMismatch;
        bool result;

        if (this.IsDisposed) return false;

        if (source == null) return false;

        if (source.IsDisposed) return false;

        // Both dimensions must match exactly, because only this buffer's width and height are
        // passed on to the copy.
        sizeMismatch = ((source.Width != this.Width) || (source.Height != this.Height));

        if (sizeMismatch)
        {
            result = false;
        }
        else
        {
            try
            {
                BandInterleaver.CopyPixels(this.Pixels, source.Pixels, this.Width, this.Height);
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Index of the dot that starts the file name's extension, or -1 when the last dot lies in a
    /// folder name (so "/a/x.d/pic" has none).
    /// </summary>
    private static int ExtensionDotIndex(string path)
    {
        int dotIndex = path.LastIndexOf('.');
        // LastIndexOfAny returns -1 when there is no separator, so "pic.png" keeps its dot at 3.
        // In "pics/v1.2/shot" the dot at 7 lies before the separator at 9, so -1 comes back. With
        // no dot at all, -1 < -1 is false and the dot index of -1 is returned.
        return dotIndex < path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) ? -1 : dotIndex;
    }

    /// <summary>
    /// Copies into this buffer from a source that is at least as large in each dimension, passing
    /// both sizes and the dx, dy offsets to BandInterleaver.CopyRegion. The offsets are not
    /// range-checked here. A disposed buffer, a null or too-small source, or any exception from the
    /// copy gives false.
    /// </summary>
    internal unsafe bool CopyRegionFrom(PixelBuffer source, int dx, int dy)
    {
        if (this.IsDisposed) return false;
        if (source == null) return false;
        if (source.IsDisposed) return false;
        if (source.Width < this.Width) return false;
        if (source.Height < this.Height) return false;
        try
        {
            BandInterleaver.CopyRegion(this.Pixels, this.Width, this.Height, source.Pixels, source.Width, source.Height, dx, dy);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// A null image clears the clipboard instead of setting it. Clipboard calls throw when they are
    /// not made on an STA thread or when the clipboard is busy, and any such exception is reported
    /// as false.
    /// </summary>
    internal static bool SetClipboardImage(Bitmap image)
    {
        try
        {
            if (image == null)
                Clipboard.Clear();
            else
                Clipboard.SetImage(image);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// Saves the buffer as JPEG under a rewritten path and returns whether the encoder succeeded.
    /// path and fileLength are ref: the caller gets back the name actually used and, when a file
    /// was written, its length in bytes.
    /// </summary>
    internal bool SaveJpeg(ref string path, bool fileAppend, bool compress, ref long fileLength)
    {
        int dotIndex = 0;
        bool saved = false;
        FileStream fileStream = null;
        if (path == null)
        {
            throw new InvalidArgumentException();
        }
        if (path.Length == 0)
        {
            throw new InvalidArgumentException();
        }
        // Only a dot inside the file name counts, and one at index 0 is ignored. So ".hidden" has
        // no extension here and becomes ".hidden.jpeg".
        dotIndex = ExtensionDotIndex(path);
        if (dotIndex > 0)
        {
            // Length minus the dot index includes the dot, so 4 means a three-letter extension.
            // For example, "photo.png" becomes "photo.jpg".
            if (path.Length - dotIndex == 4)
            {
                path = path.Substring(0, dotIndex);
                path = path + ".jpg";
            }
            else
            {
                // A four-letter extension becomes ".jpeg", as in "photo.tiff" to "photo.jpeg". Any
                // other length, such as "photo.gz", returns false before any file is opened, and
                // path keeps its original value.
                if (path.Length - dotIndex != 5)
                {
                    return false;
                }
                path = path.Substring(0, dotIndex);
                path = path + ".jpeg";
            }
        }
        else
        {
            path = path + ".jpeg";
        }
        try
        {
            // path is passed by ref, so whatever name the helper leaves there is the one deleted
            // on failure and returned to the caller. A null stream means nothing was opened and
            // false is returned.
            fileStream = AppEnvironment.CreateUniqueFileStream(ref path, true, fileAppend, compress);
            if (fileStream == null)
            {
                return false;
            }
            saved = WriteJpegStream(fileStream);
            if (fileStream != null)
            {
                if (!saved)
                {
                    // A failed encode first cuts the file to zero bytes, so fileLength is reported
                    // as 0 before the file is removed.
                    fileStream.SetLength(0L);
                }
                // Seeking to the end makes Position equal the file's length, whatever position the
                // encoder left behind.
                fileStream.Seek(0L, SeekOrigin.End);
                fileLength = fileStream.Position;
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                // The delete comes after Close, once the stream no longer holds the file open.
                if (!saved)
                {
                    AppEnvironment.TryDeleteFile(path);
                }
            }
            return saved;
        }
        catch (Exception)
        {
            // On this path fileLength keeps the caller's value. If truncating or closing throws,
            // the inner catch still attempts the delete.
            if (fileStream != null)
            {
                try
                {
                    fileStream.SetLength(0L);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
                catch (Exception)
                {
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Encodes the ToBitmap snapshot into source with JpegCodec and QualityParams2. The stream must
    /// be readable, writable and seekable, or InvalidArgumentException is thrown. False comes back
    /// when JpegCodec is null, when ToBitmap gives null, or when encoding throws.
    /// </summary>
    internal bool WriteJpegStream(Stream source)
    {
        Bitmap bitmap = null;
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if ((!source.CanRead) || (!source.CanWrite) || (!source.CanSeek))
        {
            throw new InvalidArgumentException();
        }
        if (JpegCodec != null)
        {
            try
            {
                bitmap = this.ToBitmap();
                if (bitmap == null)
                {
                    return false;
                }
                bitmap.Save(source, JpegCodec, QualityParams2);
                bitmap.Dispose();
                bitmap = null;
                // The bitmap is disposed and a collection forced at once, so the memory of the
                // full-size bitmap is reclaimed now rather than at a later collection.
                GC.Collect();
                return true;
            }
            catch (Exception)
            {
                // Cleanup errors are swallowed so the method still returns false rather than
                // throwing.
                if (bitmap != null)
                {
                    try
                    {
                        bitmap.Dispose();
                        bitmap = null;
                        GC.Collect();
                    }
                    catch (Exception)
                    {
                    }
                }
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Follows the same flow as SaveJpeg, except that any extension in the file name is dropped
    /// whatever its length and ".exiff" is appended. So "shot.jpg" and "shot" both become
    /// "shot.exiff", and there is no early false for odd extensions.
    /// </summary>
    internal bool SaveExiff(ref string path, bool fileAppend, bool compress, ref long fileLength)
    {
        int dotIndex = 0;
        bool saved = false;
        FileStream fileStream = null;
        if (path == null)
        {
            throw new InvalidArgumentException();
        }
        if (path.Length == 0)
        {
            throw new InvalidArgumentException();
        }
        dotIndex = ExtensionDotIndex(path);
        if (dotIndex > 0)
        {
            path = path.Substring(0, dotIndex);
        }
        path = path + ".exiff";
        try
        {
            fileStream = AppEnvironment.CreateUniqueFileStream(ref path, true, fileAppend, compress);
            if (fileStream == null)
            {
                return false;
            }
            saved = WriteExiffStream(fileStream);
            if (fileStream != null)
            {
                if (!saved)
                {
                    fileStream.SetLength(0L);
                }

                fileStream.Seek(0L, SeekOrigin.End);
                fileLength = fileStream.Position;
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                if (!saved)
                {
                    AppEnvironment.TryDeleteFile(path);
                }
            }
            return saved;
        }
        catch (Exception)
        {
            if (fileStream != null)
            {
                try
                {
                    fileStream.SetLength(0L);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
                catch (Exception)
                {
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Same as WriteJpegStream but encoded with ExifCodec. A null ExifCodec gives false without
    /// writing anything.
    /// </summary>
    internal bool WriteExiffStream(Stream source)
    {
        Bitmap bitmap = null;
        if (source == null)
        {
            throw new InvalidArgumentException();
        }

        if ((!source.CanRead) || (!source.CanWrite) || (!source.CanSeek))
        {
            throw new InvalidArgumentException();
        }
        if (ExifCodec != null)
        {
            try
            {
                bitmap = this.ToBitmap();
                if (bitmap == null)
                {
                    return false;
                }
                bitmap.Save(source, ExifCodec, QualityParams2);
                bitmap.Dispose();
                bitmap = null;
                GC.Collect();
                return true;
            }
            catch (Exception)
            {
                if (bitmap != null)
                {
                    try
                    {
                        bitmap.Dispose();
                        bitmap = null;
                        GC.Collect();
                    }
                    catch (Exception)
                    {
                    }

                }

                return false;
            }

        }
        return false;

    }
    /// <summary>
    /// Follows the SaveJpeg flow with ".png" replacing any extension in the file name: "scan.tiff"
    /// becomes "scan.png", while "pics/v1.2/shot" becomes "pics/v1.2/shot.png". The data comes from
    /// WritePngStream.
    /// </summary>
    internal bool SavePng(ref string path, bool fileAppend, bool compress, ref long fileLength)
    {
        int dotIndex = 0;
        bool saved = false;
        FileStream fileStream = null;
        if (path == null)
        {
            throw new InvalidArgumentException();
        }
        if (path.Length == 0)
        {
            throw new InvalidArgumentException();
        }
        dotIndex = ExtensionDotIndex(path);
        if (dotIndex > 0)
        {
            path = path.Substring(0, dotIndex);
        }
        path = path + ".png";
        try
        {
            fileStream = AppEnvironment.CreateUniqueFileStream(ref path, true, fileAppend, compress);
            if (fileStream == null)
            {
                return false;
            }
            saved = WritePngStream(fileStream);
            if (fileStream != null)
            {
                if (!saved)
                {
                    fileStream.SetLength(0L);
                }
                fileStream.Seek(0L, SeekOrigin.End);
                fileLength = fileStream.Position;
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                if (!saved)
                {
                    AppEnvironment.TryDeleteFile(path);
                }

            }
            return saved;
        }
        catch (Exception)
        {
            if (fileStream != null)
            {
                try
                {
                    fileStream.SetLength(0L);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
                catch (Exception)
                {
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Works through the file system. The buffer is first written as a BMP to a temporary file,
    /// that file is reloaded as a Bitmap, and the Bitmap is encoded into source with PngCodec. The
    /// temporary file is deleted on both the success and the failure path.
    /// </summary>
    internal bool WritePngStream(Stream source)
    {
        bool flag = false;
        string text = string.Empty;
        Bitmap bitmap = null;
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (!source.CanRead || !source.CanWrite || !source.CanSeek)
        {
            throw new InvalidArgumentException();
        }
        if (PngCodec == null)
        {
            return false;
        }
        // text starts empty and receives the temporary file's name through ref. When writing
        // fails, WriteToFile itself removes the file it made, so there is nothing to delete here.
        flag = WriteToFile(ref text, doTempFile: true, doOverwrite: true, doHidden: false);
        if (!flag)
        {
            return false;
        }
        try
        {
            // Bitmap(string) keeps the file open until disposal, so the temp file is deleted only
            // after Dispose. The native image reader takes the name with this system's separator
            // (the temporary folder is written with backslashes).
            bitmap = new Bitmap(text.Replace('\\', Path.DirectorySeparatorChar));

            if (bitmap == null)
            {
                AppEnvironment.TryDeleteFile(text);
                return false;
            }
            // A BMP from WriteBmpData is 24, 8, 4 or 1 bit per pixel depending on its color count,
            // and that depth chooses the parameter set. The 1-bit case falls through to
            // DefaultParams.
            if (bitmap.PixelFormat == PixelFormat.Format24bppRgb)
            {
                bitmap.Save(source, PngCodec, QualityParams2);
            }
            else if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                bitmap.Save(source, PngCodec, AlternateParams);
            }
            else if (bitmap.PixelFormat == PixelFormat.Format4bppIndexed)
            {
                bitmap.Save(source, PngCodec, ArgbParams);
            }
            else
            {
                bitmap.Save(source, PngCodec, DefaultParams);
            }
            bitmap.Dispose();
            bitmap = null;
            GC.Collect();
            AppEnvironment.TryDeleteFile(text);
            return true;
        }
        catch (Exception)
        {
            if (bitmap != null)
            {
                try
                {
                    bitmap.Dispose();
                    bitmap = null;
                    GC.Collect();
                }
                catch (Exception)
                {
                }
            }
            // The temporary file is removed on the failure path too, after the bitmap has released
            // it.
            AppEnvironment.TryDeleteFile(text);
            return false;
        }
    }
    /// <summary>
    /// Follows the SaveJpeg flow with ".bmp" replacing any extension in the file name. The bytes
    /// come from WriteBmpStream, so the bit depth depends on the image's color count.
    /// </summary>
    internal bool SaveBmp(ref string path, bool fileAppend, bool compress, ref long fileLength)
    {
        int dotIndex = 0;
        bool saved = false;
        FileStream fileStream = null;
        if (path == null)
        {
            throw new InvalidArgumentException();
        }
        if (path.Length == 0)
        {
            throw new InvalidArgumentException();
        }
        dotIndex = ExtensionDotIndex(path);
        if (dotIndex > 0)
        {
            path = path.Substring(0, dotIndex);
        }
        path = path + ".bmp";
        try
        {
            fileStream = AppEnvironment.CreateUniqueFileStream(ref path, true, fileAppend, compress);
            if (fileStream == null)
            {
                return false;
            }
            saved = WriteBmpStream(fileStream);
            if (fileStream != null)
            {
                if (!saved)
                {
                    fileStream.SetLength(0L);
                }
                fileStream.Seek(0L, SeekOrigin.End);
                fileLength = fileStream.Position;
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                if (!saved)
                {
                    AppEnvironment.TryDeleteFile(path);
                }

            }
            return saved;
        }
        catch (Exception)
        {
            if (fileStream != null)
            {
                try
                {
                    fileStream.SetLength(0L);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
                catch (Exception)
                {
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Adds the CanRead requirement on top of WriteBmpData's own write-and-seek checks, then writes
    /// the BMP from the stream's current position.
    /// </summary>
    internal bool WriteBmpStream(Stream source)
    {
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if ((!source.CanRead) || (!source.CanWrite) || (!source.CanSeek))
        {
            throw new InvalidArgumentException();
        }
        return WriteBmpData(source);
    }
    /// <summary>
    /// Writes this buffer as BMP, either to a new temporary ".bmp" file when doTempFile is set, or
    /// to path through CreateUniqueFileStream with doOverwrite and doHidden. path may be null or
    /// empty only in the temporary case, and it receives the name used through ref. On success the
    /// file is flushed, closed and kept. On failure it is truncated, closed and deleted, and false
    /// is returned.
    /// </summary>
    private bool WriteToFile(ref string path, bool doTempFile, bool doOverwrite, bool doHidden)
    {
        FileStream fileStream = null;
        bool fileOk = false;
        if (!doTempFile && ((path == null) || (path == string.Empty)))
        {
            throw new InvalidArgumentException();
        }
        try
        {
            fileStream = (doTempFile ? AppEnvironment.CreateUniqueTempFile(ref path, ".bmp", true) : AppEnvironment.CreateUniqueFileStream(ref path, true, doOverwrite, doHidden));
            if (fileStream == null)
            {
                return false;
            }
            fileOk = WriteBmpData(fileStream);
            if (!fileOk)
            {
                fileStream.SetLength(0L);
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                AppEnvironment.TryDeleteFile(path);
            }
            else
            {
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
            }

            return fileOk;
        }
        catch (Exception)
        {
            // Each cleanup step can throw too, so the nested catches retry a plain Close and at
            // least attempt the delete before returning false.
            if (fileStream != null)
            {
                try
                {
                    fileStream.SetLength(0L);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                    AppEnvironment.TryDeleteFile(path);
                }
                catch (Exception)
                {
                    try
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                        fileStream = null;
                        AppEnvironment.TryDeleteFile(path);
                    }
                    catch (Exception)
                    {
                        fileStream = null;
                        AppEnvironment.TryDeleteFile(path);
                    }
                }
            }
            return false;
        }
    }


  /// <summary>
  /// Writes an uncompressed, top-down BMP using the smallest depth that fits the number of distinct
  /// colors: 1 bit for up to 2, 4 for up to 16, 8 for up to 256, and otherwise 24 with no palette.
  /// Only the low 24 bits of each pixel are used. A pooled 16M-byte table first marks which colors
  /// occur, then maps each color to its palette index.
  /// </summary>
  private unsafe bool WriteBmpData(System.IO.Stream stream) {
    PooledBlock lookup = null;
    int colorCount = 0;
    uint pixel = 0;
    byte* pixelBytes = null;
    uint* source = null;
    byte* table = null;
    byte[] row = null;
    int rowSize = 0;
    int value = 0;
    uint[] palette = null;
    int column = 0;
    uint* current = null;
    if (stream == null)
      throw new InvalidArgumentException();
    if (stream.CanWrite == false || stream.CanSeek == false)
      throw new InvalidArgumentException();
    // The table has one byte per possible 24-bit color. Counting treats 0 as unseen, so it relies
    // on the rented block starting zeroed. A null rent means no table, and false is returned
    // before anything is written.
    lookup = ImageLookupTables.Rent16MBuffer();
    if (lookup == null)
      return false;
    table = lookup.baseAddress;
    source = this.Pixels;
    colorCount = 0;
    // Counting stops at the 257th distinct color, because any count above 256 already selects the
    // 24-bit layout.
    for (int index = 0; index < this.Width * this.Height; index++) {
      if (table[*source & 16777215U] == 0) {
        colorCount++;
        table[*source & 16777215U] = 1;
        if (colorCount > 256)
          break;
      }
      source++;
    }
    try {
      // An empty image counts 0 colors and also lands in this branch.
      if (colorCount <= 2) {
        value = 0;
        table = lookup.baseAddress;
        palette = new uint[2];
        // Walks the table in ascending color order, replacing each marker 1 with the next palette
        // index and storing the color in palette, so the lowest color present gets index 0. For
        // colors 0x000000 and 0xFFFFFF, the indices are 0 and 1, and the loop ends once every
        // counted color is numbered.
        for (int i = 0; i < 16777216; i++) {
          if (*table == 1) {
            *table = (byte)value;
            palette[value] = (uint)i;
            value++;
            if (value == colorCount)
              break;
          }
          table++;
        }
        // Bytes per row are ceil(Width/8), rounded up to a multiple of four because BMP rows are
        // padded to 4-byte boundaries. Width 10 gives 2 bytes, padded to 4.
        rowSize = this.Width == (this.Width >> 3 << 3) ? (this.Width >> 3) : ((this.Width >> 3) + 1);
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? (rowSize) : ((rowSize >> 2) + 1 << 2);
        // row doubles as the header buffer, so it holds at least 54 bytes: the 14-byte file header
        // plus the 40-byte info header. The 8-byte two-entry palette fits as well.
        if (rowSize < 54)
          row = new byte[54];
        else
          row = new byte[rowSize];

        // The "BM" signature is followed by the total file size, made of header, 8 palette bytes
        // and pixel rows. Width 10 and Height 3 give 4*3+54+8 = 74, stored low byte first.
        row[0] = 66; row[1] = 77;
        value = rowSize * this.Height + 54 + 8;
        row[2] = (byte)(value & 255);
        row[3] = (byte)((value >> 8) & 255);
        row[4] = (byte)((value >> 16) & 255);
        row[5] = (byte)((value >> 24) & 255);
        row[6] = 0; row[7] = 0; row[8] = 0; row[9] = 0;
        // Pixel data starts at offset 62, after the header and the palette. The 40 that follows is
        // the info header's own size.
        row[10] = 54 + 8; row[11] = 0; row[12] = 0; row[13] = 0; row[14] = 40; row[15] = 0; row[16] = 0; row[17] = 0;
        row[18] = (byte)(this.Width & 255);
        row[19] = (byte)((this.Width >> 8) & 255);
        row[20] = (byte)((this.Width >> 16) & 255);
        row[21] = (byte)((this.Width >> 24) & 255);
        // A negative height marks the rows as top-down, so they are written in the buffer's order
        // without flipping.
        value = -this.Height;
        row[22] = (byte)(value & 255);
        row[23] = (byte)((value >> 8) & 255);
        row[24] = (byte)((value >> 16) & 255);
        row[25] = (byte)((value >> 24) & 255);
        // Sets one plane, 1 bit per pixel and compression 0, meaning none. The image-size field
        // below is padded row bytes times Height. The resolution and color-count fields stay 0.
        row[26] = 1; row[27] = 0; row[28] = 1; row[29] = 0; row[30] = 0; row[31] = 0; row[32] = 0; row[33] = 0;
        value = rowSize * this.Height;
        row[34] = (byte)(value & 255);
        row[35] = (byte)((value >> 8) & 255);
        row[36] = (byte)((value >> 16) & 255);
        row[37] = (byte)((value >> 24) & 255);
        row[38] = 0; row[39] = 0; row[40] = 0; row[41] = 0; row[42] = 0; row[43] = 0; row[44] = 0; row[45] = 0; row[46] = 0; row[47] = 0; row[48] = 0; row[49] = 0; row[50] = 0; row[51] = 0; row[52] = 0; row[53] = 0;
        stream.Write(row, 0, 54);
        for (int i = 0; i < palette.Length; i++) {
          // Each palette entry goes out as blue, green, red, then a reserved zero, taken from the
          // color's low three bytes, low byte first.
          row[i << 2] = (byte)(palette[i] & 255);
          row[(i << 2) + 1] = (byte)((palette[i] >> 8) & 255);
          row[(i << 2) + 2] = (byte)((palette[i] >> 16) & 255);
          row[(i << 2) + 3] = (byte)0;
        }
        stream.Write(row, 0, palette.Length << 2);
        table = lookup.baseAddress;
        current = this.Pixels;
        column = 0;
        for (int i = 0; i < this.Height; i++) {
          column = 0;
          for (int j = 0; j < (this.Width >> 3); j++) {
            // Packs eight pixels per byte, with the leftmost pixel in the high bit. Each bit is
            // the pixel's palette index (0 or 1), looked up by its low 24 bits.
            row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6) | (table[*(current + 2) & 16777215U] << 5) |
                                 (table[*(current + 3) & 16777215U] << 4) | (table[*(current + 4) & 16777215U] << 3) | (table[*(current + 5) & 16777215U] << 2) |
                                 (table[*(current + 6) & 16777215U] << 1) | (table[*(current + 7) & 16777215U]));
            column++;
            current += 8;
          }
          // The leftover 1 to 7 pixels fill the top bits of one more byte, and the lower bits stay
          // 0. With Width 10, the 2 leftover pixels land in bits 7 and 6.
          if (this.Width != (this.Width >> 3 << 3)) {
            if (this.Width - (this.Width >> 3 << 3) == 7) {
              row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6) | (table[*(current + 2) & 16777215U] << 5) |
                                 (table[*(current + 3) & 16777215U] << 4) | (table[*(current + 4) & 16777215U] << 3) | (table[*(current + 5) & 16777215U] << 2) |
                                 (table[*(current + 6) & 16777215U] << 1));
              current += 7;
            } else if (this.Width - (this.Width >> 3 << 3) == 6) {
              row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6) | (table[*(current + 2) & 16777215U] << 5) |
                                 (table[*(current + 3) & 16777215U] << 4) | (table[*(current + 4) & 16777215U] << 3) | (table[*(current + 5) & 16777215U] << 2));
              current += 6;
            } else if (this.Width - (this.Width >> 3 << 3) == 5) {
              row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6) | (table[*(current + 2) & 16777215U] << 5) |
                                 (table[*(current + 3) & 16777215U] << 4) | (table[*(current + 4) & 16777215U] << 3));
              current += 5;
            } else if (this.Width - (this.Width >> 3 << 3) == 4) {
              row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6) | (table[*(current + 2) & 16777215U] << 5) |
                                 (table[*(current + 3) & 16777215U] << 4));
              current += 4;
            } else if (this.Width - (this.Width >> 3 << 3) == 3) {
              row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6) | (table[*(current + 2) & 16777215U] << 5));
              current += 3;
            } else if (this.Width - (this.Width >> 3 << 3) == 2) {
              row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6));
              current += 2;
            } else {
              row[column] = (byte)((table[*current & 16777215U] << 7));
              current++;
            }
            column++;
          }
          // Padding bytes are cleared on every row, because row still holds header and palette
          // bytes from the earlier writes.
          for (int j = column; j < rowSize; j++) {
            row[j] = 0;
          }
          stream.Write(row, 0, rowSize);
        }
        // The table goes back to the pool on each completed branch. The catch returns it if an
        // exception came first.
        ImageLookupTables.Return16MBuffer(lookup);
        lookup = null;
        stream.Flush();
        return true;
      } else if (colorCount <= 16) {
        value = 0;
        table = lookup.baseAddress;
        palette = new uint[16];
        for (int i = 0; i < 16777216; i++) {
          if (*table == 1) {
            *table = (byte)value;
            palette[value] = (uint)i;
            value++;
            if (value == colorCount)
              break;
          }
          table++;
        }
        // Two pixels per byte, so ceil(Width/2) is rounded up to four. Width 7 gives 4 bytes, and
        // Width 9 gives 5, padded to 8.
        rowSize = this.Width == (this.Width >> 1 << 1) ? (this.Width >> 1) : ((this.Width >> 1) + 1);
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? (rowSize) : ((rowSize >> 2) + 1 << 2);
        // At least 64 bytes, so the 16-entry, 64-byte palette fits in row. The 54-byte header does
        // too.
        if (rowSize < 64)
          row = new byte[64];
        else
          row = new byte[rowSize];

        row[0] = 66; row[1] = 77;
        // Pixel data starts at offset 118, after 54 header bytes and 64 palette bytes. All 16
        // entries are written even when fewer colors exist, and unused ones stay 0.
        value = rowSize * this.Height + 54 + 64;
        row[2] = (byte)(value & 255);
        row[3] = (byte)((value >> 8) & 255);
        row[4] = (byte)((value >> 16) & 255);
        row[5] = (byte)((value >> 24) & 255);
        row[6] = 0; row[7] = 0; row[8] = 0; row[9] = 0;
        row[10] = 54 + 64; row[11] = 0; row[12] = 0; row[13] = 0; row[14] = 40; row[15] = 0; row[16] = 0; row[17] = 0;
        row[18] = (byte)(this.Width & 255);
        row[19] = (byte)((this.Width >> 8) & 255);
        row[20] = (byte)((this.Width >> 16) & 255);
        row[21] = (byte)((this.Width >> 24) & 255);
        value = -this.Height;
        row[22] = (byte)(value & 255);
        row[23] = (byte)((value >> 8) & 255);
        row[24] = (byte)((value >> 16) & 255);
        row[25] = (byte)((value >> 24) & 255);
        // Same header layout as the 1-bit case, but with a bit count of 4.
        row[26] = 1; row[27] = 0; row[28] = 4; row[29] = 0; row[30] = 0; row[31] = 0; row[32] = 0; row[33] = 0;
        value = rowSize * this.Height;
        row[34] = (byte)(value & 255);
        row[35] = (byte)((value >> 8) & 255);
        row[36] = (byte)((value >> 16) & 255);
        row[37] = (byte)((value >> 24) & 255);
        row[38] = 0; row[39] = 0; row[40] = 0; row[41] = 0; row[42] = 0; row[43] = 0; row[44] = 0; row[45] = 0; row[46] = 0; row[47] = 0; row[48] = 0; row[49] = 0; row[50] = 0; row[51] = 0; row[52] = 0; row[53] = 0;
        stream.Write(row, 0, 54);
        for (int i = 0; i < palette.Length; i++) {
          row[i << 2] = (byte)(palette[i] & 255);
          row[(i << 2) + 1] = (byte)((palette[i] >> 8) & 255);
          row[(i << 2) + 2] = (byte)((palette[i] >> 16) & 255);
          row[(i << 2) + 3] = (byte)0;
        }
        stream.Write(row, 0, palette.Length << 2);
        table = lookup.baseAddress;
        current = this.Pixels;
        column = 0;
        for (int i = 0; i < this.Height; i++) {
          column = 0;
          for (int j = 0; j < (this.Width >> 1); j++) {
            // The high nibble holds the left pixel's index and the low nibble the right pixel's.
            row[column] = (byte)((table[*current & 16777215U] << 4) | (table[*(current + 1) & 16777215U]));
            column++;
            current += 2;
          }
          // An odd width leaves one pixel, which goes in the high nibble of a final byte with the
          // low nibble 0.
          if (this.Width != (this.Width >> 1 << 1)) {
            row[column] = (byte)((table[*current & 16777215U] << 4));
            column++;
            current++;
          }
          for (int j = column; j < rowSize; j++) {
            row[j] = 0;
          }
          stream.Write(row, 0, rowSize);
        }
        ImageLookupTables.Return16MBuffer(lookup);
        lookup = null;
        stream.Flush();
        return true;
      } else if (colorCount <= 256) {
        value = 0;
        table = lookup.baseAddress;
        palette = new uint[256];
        for (int i = 0; i < 16777216; i++) {
          if (*table == 1) {
            *table = (byte)value;
            palette[value] = (uint)i;
            value++;
            if (value == colorCount)
              break;
          }
          table++;
        }
        // One byte per pixel, with Width rounded up to a multiple of four. Width 10 gives 12.
        rowSize = this.Width;
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? rowSize : ((rowSize >> 2) + 1 << 2);
        // 1024 bytes hold the full 256-entry palette, which is also why the pixel data offset
        // below is 54+1024 = 1078.
        if (rowSize < 1024)
          row = new byte[1024];
        else
          row = new byte[rowSize];

        row[0] = 66; row[1] = 77;
        value = rowSize * this.Height + 54 + 1024;
        row[2] = (byte)(value & 255);
        row[3] = (byte)((value >> 8) & 255);
        row[4] = (byte)((value >> 16) & 255);
        row[5] = (byte)((value >> 24) & 255);
        row[6] = 0; row[7] = 0; row[8] = 0; row[9] = 0;
        // The offset needs more than one byte here, so it is split low byte first like the other
        // 32-bit fields.
        value = 1078; row[10] = (byte)(value & 255); row[11] = (byte)((value >> 8) & 255); row[12] = (byte)((value >> 16) & 255); row[13] = (byte)((value >> 24) & 255); row[14] = 40; row[15] = 0; row[16] = 0; row[17] = 0;
        row[18] = (byte)(this.Width & 255);
        row[19] = (byte)((this.Width >> 8) & 255);
        row[20] = (byte)((this.Width >> 16) & 255);
        row[21] = (byte)((this.Width >> 24) & 255);
        value = -this.Height;
        row[22] = (byte)(value & 255);
        row[23] = (byte)((value >> 8) & 255);
        row[24] = (byte)((value >> 16) & 255);
        row[25] = (byte)((value >> 24) & 255);
        row[26] = 1; row[27] = 0; row[28] = 8; row[29] = 0; row[30] = 0; row[31] = 0; row[32] = 0; row[33] = 0;
        value = rowSize * this.Height;
        row[34] = (byte)(value & 255);
        row[35] = (byte)((value >> 8) & 255);
        row[36] = (byte)((value >> 16) & 255);
        row[37] = (byte)((value >> 24) & 255);
        row[38] = 0; row[39] = 0; row[40] = 0; row[41] = 0; row[42] = 0; row[43] = 0; row[44] = 0; row[45] = 0; row[46] = 0; row[47] = 0; row[48] = 0; row[49] = 0; row[50] = 0; row[51] = 0; row[52] = 0; row[53] = 0;
        stream.Write(row, 0, 54);
        for (int i = 0; i < palette.Length; i++) {
          row[i << 2] = (byte)(palette[i] & 255);
          row[(i << 2) + 1] = (byte)((palette[i] >> 8) & 255);
          row[(i << 2) + 2] = (byte)((palette[i] >> 16) & 255);
          row[(i << 2) + 3] = (byte)0;
        }
        stream.Write(row, 0, palette.Length << 2);
        table = lookup.baseAddress;
        current = this.Pixels;
        column = 0;
        for (int i = 0; i < this.Height; i++) {
          column = 0;
          for (int j = 0; j < this.Width; j++) {
            // Each byte is the pixel's palette index straight from the table.
            row[column] = (byte)(table[*current & 16777215U]);
            column++;
            current++;
          }
          for (int j = column; j < rowSize; j++) {
            row[j] = 0;
          }
          stream.Write(row, 0, rowSize);
        }
        ImageLookupTables.Return16MBuffer(lookup);
        lookup = null;
        stream.Flush();
        return true;
      } else {
        // With more than 256 colors the table is no longer needed, so it goes back to the pool
        // before the 24-bit write.
        ImageLookupTables.Return16MBuffer(lookup);
        lookup = null;
        // Three bytes per pixel, with Width*3 computed as (Width<<1)+Width and padded to four.
        // Width 5 gives 15, padded to 16.
        rowSize = (this.Width << 1) + this.Width;
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? (rowSize) : ((rowSize >> 2) + 1 << 2);
        if (rowSize < 54)
          row = new byte[54];
        else
          row = new byte[rowSize];

        row[0] = 66; row[1] = 77;
        // There is no palette, so the pixel data starts right after the 54-byte header.
        value = rowSize * this.Height + 54;
        row[2] = (byte)(value & 255);
        row[3] = (byte)((value >> 8) & 255);
        row[4] = (byte)((value >> 16) & 255);
        row[5] = (byte)((value >> 24) & 255);
        row[6] = 0; row[7] = 0; row[8] = 0; row[9] = 0;
        row[10] = 54; row[11] = 0; row[12] = 0; row[13] = 0; row[14] = 40; row[15] = 0; row[16] = 0; row[17] = 0;
        row[18] = (byte)(this.Width & 255);
        row[19] = (byte)((this.Width >> 8) & 255);
        row[20] = (byte)((this.Width >> 16) & 255);
        row[21] = (byte)((this.Width >> 24) & 255);
        value = -this.Height;
        row[22] = (byte)(value & 255);
        row[23] = (byte)((value >> 8) & 255);
        row[24] = (byte)((value >> 16) & 255);
        row[25] = (byte)((value >> 24) & 255);
        row[26] = 1; row[27] = 0; row[28] = 24; row[29] = 0; row[30] = 0; row[31] = 0; row[32] = 0; row[33] = 0;
        value = rowSize * this.Height;
        row[34] = (byte)(value & 255);
        row[35] = (byte)((value >> 8) & 255);
        row[36] = (byte)((value >> 16) & 255);
        row[37] = (byte)((value >> 24) & 255);
        row[38] = 0; row[39] = 0; row[40] = 0; row[41] = 0; row[42] = 0; row[43] = 0; row[44] = 0; row[45] = 0; row[46] = 0; row[47] = 0; row[48] = 0; row[49] = 0; row[50] = 0; row[51] = 0; row[52] = 0; row[53] = 0;
        stream.Write(row, 0, 54);
        current = this.Pixels;
        // pixelBytes views the local pixel as bytes. On a little-endian machine bytes 0, 1 and 2
        // are its low three bytes, which BMP reads as blue, green and red.
        pixelBytes = (byte*)&pixel;
        column = 0;
        for (int i = 0; i < this.Height; i++) {
          column = 0;
          for (int j = 0; j < this.Width; j++) {
            pixel = *current;
            row[column] = (pixelBytes[0]);
            row[column + 1] = (pixelBytes[1]);
            row[column + 2] = (pixelBytes[2]);
            column += 3;
            current++;
          }
          stream.Write(row, 0, rowSize);
        }
        stream.Flush();
        return true;
      }
    } catch (System.Exception) {
      // On failure, the table is returned if it is still held and the stream is cut to zero
      // length, which also discards anything it held before this call. Errors during that
      // truncation are ignored, and false is returned.
      if (lookup != null) {
        ImageLookupTables.Return16MBuffer(lookup);
        lookup = null;
      }
      if (stream != null) {
        try {
          stream.SetLength(0L);
          stream.Flush();
        } catch (System.Exception) {
        }
      }
      return false;
    }
  }
}
