using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

internal abstract partial class PixelBuffer : IDisposable
{
    /// <summary>
    /// The copy runs only when both buffers have exactly the same size. A mismatch, a null or
    /// disposed buffer, or an exception from the copy all return false instead of throwing.
    /// </summary>
    internal unsafe bool CopyFrom(PixelBuffer source)
    {
        bool sizeMismatch;
        bool result;

        if (this.IsDisposed) return false;

        if (source == null) return false;

        if (source.IsDisposed) return false;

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
    /// The source must be at least as large as this buffer in both dimensions. dx and dy are not
    /// checked here; an out-of-range offset surfaces only as a caught exception and a false result.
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
    /// A null image clears the clipboard instead of storing nothing. Clipboard errors, such as it
    /// being held by another process, return false.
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
    /// path is rewritten to the name actually saved. A null or empty path throws instead of
    /// returning false.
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
        // Only the last dot counts, so "a.b.c" keeps "a.b" and swaps the ending. A dot at index 0
        // is taken as part of the name, not as an extension, so ".x" becomes ".x.jpeg".
        dotIndex = path.LastIndexOf('.');
        if (dotIndex > 0)
        {
            // A 4-character tail (dot plus three letters, e.g. "pic.png") becomes ".jpg". A
            // 5-character tail (e.g. "pic.tiff") becomes ".jpeg". Any other length makes the
            // method return false without creating a file, but path may still be unchanged at that
            // point.
            if (path.Length - dotIndex == 4)
            {
                path = path.Substring(0, dotIndex);
                path = path + ".jpg";
            }
            else
            {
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
            // The path is passed by ref, so the caller gets back the name actually used, which may
            // differ from the one built above.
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
                    // On a failed write the partial data is dropped first, so the length reported
                    // below is 0 and the file removed afterwards holds no broken image.
                    fileStream.SetLength(0L);
                }
                // Seeking to the end makes Position the full file length even if the encoder left
                // the stream positioned elsewhere. fileLength is only set on this path; after an
                // exception it keeps the caller's value.
                fileStream.Seek(0L, SeekOrigin.End);
                fileLength = fileStream.Position;
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
                if (!saved)
                {
                    // Delete only after the stream is closed, since an open handle would keep the
                    // file from being removed.
                    AppEnvironment.TryDeleteFile(path);
                }
            }
            return saved;
        }
        catch (Exception)
        {
            if (fileStream != null)
            {
                // Cleanup can throw again (for example on a broken disk); the inner catch still
                // drops the reference and tries the delete so the method returns false instead of
                // throwing.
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
    /// Returns false when no JPEG encoder is available or the bitmap cannot be built. A null or
    /// non-read/write/seek stream throws rather than returning false.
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
                // The bitmap can be large; collecting right away frees its memory before the next
                // save.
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
    /// Unlike SaveJpeg, any extension of any length is replaced here, so this never rejects a path
    /// for its extension.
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
        dotIndex = path.LastIndexOf('.');
        if (dotIndex > 0)
        {
            // The same dot rule as SaveJpeg applies: a leading dot is not treated as an extension.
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
    /// This uses the same quality parameters as the JPEG path, but with the EXIF codec.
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
        dotIndex = path.LastIndexOf('.');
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
    /// The buffer is first written as a temporary bitmap file and read back, so the PNG encoder
    /// sees the pixel format that WriteBmpData produced. Each format gets its own encoder
    /// parameters.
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
        // The temporary name comes back through text. On failure nothing is left to delete,
        // because WriteToFile removes its own file.
        flag = WriteToFile(ref text, doTempFile: true, doOverwrite: true, doHidden: false);
        if (!flag)
        {
            return false;
        }
        try
        {
            // Bitmap(string) keeps the file open until disposal, so the temp file is deleted only
            // after Dispose.
            bitmap = new Bitmap(text);

            if (bitmap == null)
            {
                AppEnvironment.TryDeleteFile(text);
                return false;
            }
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
                // Formats other than 24-bit RGB, 8-bit indexed and 4-bit indexed fall back to the
                // default parameters.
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
            // The temp file is removed on every exit after it has been created, whether the save
            // worked or not.
            AppEnvironment.TryDeleteFile(text);
            return false;
        }
    }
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
        dotIndex = path.LastIndexOf('.');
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
    /// The stream checks match the other writers; encoding is left entirely to WriteBmpData.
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
    /// This writes the buffer as bitmap data. With doTempFile the path is chosen here and any
    /// incoming path is ignored, so null is allowed. Otherwise a non-empty path is required. The
    /// final name is returned through path.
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
            // For a named file, doOverwrite and doHidden go into the same argument positions that
            // the Save methods fill with fileAppend and compress.
            fileStream = (doTempFile ? AppEnvironment.CreateUniqueTempFile(ref path, ".bmp", true) : AppEnvironment.CreateUniqueFileStream(ref path, true, doOverwrite, doHidden));
            if (fileStream == null)
            {
                return false;
            }
            fileOk = WriteBmpData(fileStream);
            if (!fileOk)
            {
                // The file is truncated before deletion, so if the delete fails, an empty file is
                // left instead of partial data.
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
                    // If truncating or flushing throws, the stream is still closed before the
                    // delete, since an open handle would block it.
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

}
