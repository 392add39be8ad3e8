/*
 * Writes the pixel buffer out as JPEG, EXIF, PNG or BMP files or streams, puts bitmaps on the
 * clipboard, and copies pixels in from another buffer. Each TrySave method normalizes the
 * extension of the given path, opens the file through ProgramHost.CreateNumberedStream, and hands
 * the stream to the matching Write method. It then reports the final length and truncates and
 * deletes the file when writing fails. JPEG and EXIF encode the bitmap returned by r4 through GDI+
 * codecs, while PNG first writes a temporary BMP with the class's own BMP writer and re-encodes
 * that. The BMP writer counts distinct 24-bit colors and picks a 1, 4, 8 or 24 bit layout from the
 * count. Most failures come back as false, but a null or empty path, or a null or unsuitable
 * stream, throws IndexFault instead.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;


internal abstract partial class PixelBuffer : IDisposable {

  /// <summary>
  /// Copies the whole of source into this buffer through MaskedBlender.qx. It returns false without
  /// calling qx when either buffer is disposed, when source is null, or when the sizes differ in
  /// either dimension. Any exception from qx also becomes false, so true means qx ran to
  /// completion.
  /// </summary>
  internal unsafe bool TryCopyFrom(PixelBuffer source) {
    if (this.IsDisposed)
      return false;
    if (source == null)
      return false;
    if (source.IsDisposed)
      return false;
    if (source.Width != this.Width)
      return false;
    if (source.Height != this.Height)
      return false;
    try {
      MaskedBlender.qx(this.Pixels, source.Pixels, this.Width, this.Height);
      return true;
    } catch (System.Exception) {
      return false;
    }
  }

  /// <summary>
  /// Like TryCopyFrom, but the source only has to be at least as wide and as tall as this buffer,
  /// so a 100x80 source may feed a 64x64 target. offsetX and offsetY go to MaskedBlender.qy
  /// unchecked here, together with both sizes, and any exception it throws becomes false.
  /// </summary>
  internal unsafe bool TryCopyRegionFrom(PixelBuffer source, int offsetX, int offsetY) {
    if (this.IsDisposed)
      return false;
    if (source == null)
      return false;
    if (source.IsDisposed)
      return false;
    if (source.Width < this.Width)
      return false;
    if (source.Height < this.Height)
      return false;
    try {
      MaskedBlender.qy(this.Pixels, this.Width, this.Height, source.Pixels, source.Width, source.Height, offsetX, offsetY);
      return true;
    } catch (System.Exception) {
      return false;
    }
  }

  /// <summary>
  /// A null image clears the clipboard instead of setting one. Every exception is turned into
  /// false, including the one Windows Forms clipboard calls throw when the calling thread is not a
  /// single-threaded apartment.
  /// </summary>
  internal static bool TrySetClipboardImage(Bitmap image) {
    try {
      if (image == null)
        System.Windows.Forms.Clipboard.Clear();
      else
        System.Windows.Forms.Clipboard.SetImage(image);

      return true;
    } catch (System.Exception) {
      return false;
    }
  }

  /// <summary>
  /// Saves as JPEG at path, which is rewritten in place so the caller learns the name actually
  /// used, and reports the written length in fileSize. A null or empty path throws IndexFault
  /// before any file work. All later failures return false and try to remove the partial file, and
  /// firstOption and secondOption pass straight to ProgramHost.CreateNumberedStream.
  /// </summary>
  internal bool TrySaveJpeg(ref string path, bool firstOption, bool secondOption, ref long fileSize) {
    int dotIndex = 0;
    FileStream stream = null;
    bool ok = false;
    if (path == null)
      throw new IndexFault();
    if (path.Length == 0)
      throw new IndexFault();
    dotIndex = path.LastIndexOf('.');
    // A dot before the last directory separator belongs to a folder name, so it is ignored. For
    // "C:\a.b\photo" the dot falls before the last backslash, the index becomes -1, and the name
    // gets ".jpeg" appended. With no separator at all, LastIndexOfAny gives -1 and any dot counts.
    if (dotIndex < path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) dotIndex = -1;
    // Only the length of an existing extension decides the result, not its text. "shot.png" (four
    // characters with the dot) becomes "shot.jpg" and "shot.tiff" (five) becomes "shot.jpeg".
    // "shot.jp" or "shot.webp2" return false without creating a file. A dot at index 0 counts as
    // no extension.
    if (dotIndex > 0) {
      if (path.Length - dotIndex == 4) {
        path = path.Substring(0, dotIndex);
        path = path + ".jpg";
      } else if (path.Length - dotIndex == 5) {
        path = path.Substring(0, dotIndex);
        path = path + ".jpeg";
      } else {
        return false;
      }
    } else {
      path = path + ".jpeg";
    }
    try {
      // The path is passed by reference, so CreateNumberedStream can change the name the file is
      // created under. The later delete and the value handed back to the caller both use whatever
      // it leaves there. A null stream means no file was opened, so there is nothing to clean up.
      stream = ProgramHost.CreateNumberedStream(ref path, true, firstOption, secondOption);
      if (stream == null)
        return false;
      ok = this.WriteJpeg(stream);
      if (stream != null) {
        // A failed write is truncated to zero bytes before the length is read, so fileSize reports
        // 0 for it. The empty file is deleted only after the handle is closed, so this stream
        // cannot block the delete.
        if (ok == false)
          stream.SetLength(0L);

        // Seeking to the end makes Position equal to the stream length, which is what fileSize
        // receives.
        stream.Seek(0L, System.IO.SeekOrigin.End);
        fileSize = stream.Position;
        stream.Flush();
        stream.Close();
        stream.Dispose();
        stream = null;
        if (ok == false) ProgramHost.DeleteFileWithRetry(path);
      }
      return ok;
    } catch (System.Exception) {
      // Cleanup after an exception truncates, closes and deletes, like the failure path. If
      // closing itself throws, the delete is still attempted, and fileSize keeps whatever value
      // the caller passed in.
      if (stream != null) {
        try {
          stream.SetLength(0L);
          stream.Flush();
          stream.Close();
          stream.Dispose();
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        } catch (System.Exception) {
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        }
      }
      return false;
    }
  }

  /// <summary>
  /// The stream must be non-null, readable, writable and seekable, or IndexFault is thrown. The
  /// method returns false when JpegCodec is null, when r4 gives null, or when Save throws. The
  /// bitmap is disposed on both the success and failure paths, and HighQualityParams supply the
  /// encoder settings.
  /// </summary>
  internal bool WriteJpeg(System.IO.Stream stream) {
    System.Drawing.Bitmap bitmap = null;
    if (stream == null)
      throw new IndexFault();
    if (stream.CanRead == false || stream.CanWrite == false ||
        stream.CanSeek == false)
      throw new IndexFault();
    if (PixelBuffer.JpegCodec != null) {
      try {
        bitmap = this.r4();
        if (bitmap == null)
          return false;

        bitmap.Save(stream, PixelBuffer.JpegCodec, PixelBuffer.HighQualityParams);
        bitmap.Dispose();
        bitmap = null;
        System.GC.Collect();
        return true;
      } catch (System.Exception) {
        if (bitmap != null) {
          try {
            bitmap.Dispose();
            bitmap = null;
            System.GC.Collect();
          } catch (System.Exception) {
          }
        }
        return false;
      }
    } else {
      return false;
    }
  }

  /// <summary>
  /// Same flow as TrySaveJpeg, but any existing extension is dropped whatever its length and
  /// ".exiff" is appended. So "scan.tif" and plain "scan" both become "scan.exiff".
  /// </summary>
  internal bool TrySaveExif(ref string path, bool firstOption, bool secondOption, ref long fileSize) {
    int dotIndex = 0;
    FileStream stream = null;
    bool ok = false;
    if (path == null)
      throw new IndexFault();
    if (path.Length == 0)
      throw new IndexFault();
    dotIndex = path.LastIndexOf('.');
    if (dotIndex < path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) dotIndex = -1;
    if (dotIndex > 0)
      path = path.Substring(0, dotIndex);

    path = path + ".exiff";
    try {
      stream = ProgramHost.CreateNumberedStream(ref path, true, firstOption, secondOption);
      if (stream == null)
        return false;
      ok = this.WriteExif(stream);
      if (stream != null) {
        if (ok == false)
          stream.SetLength(0L);

        stream.Seek(0L, System.IO.SeekOrigin.End);
        fileSize = stream.Position;
        stream.Flush();
        stream.Close();
        stream.Dispose();
        stream = null;
        if (ok == false) ProgramHost.DeleteFileWithRetry(path);
      }
      return ok;
    } catch (System.Exception) {
      if (stream != null) {
        try {
          stream.SetLength(0L);
          stream.Flush();
          stream.Close();
          stream.Dispose();
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        } catch (System.Exception) {
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Works exactly like WriteJpeg but encodes with ExifCodec. A null ExifCodec returns false before
  /// r4 is called.
  /// </summary>
  internal bool WriteExif(System.IO.Stream stream) {
    System.Drawing.Bitmap bitmap = null;
    if (stream == null)
      throw new IndexFault();
    if (stream.CanRead == false || stream.CanWrite == false ||
        stream.CanSeek == false)
      throw new IndexFault();
    if (PixelBuffer.ExifCodec != null) {
      try {
        bitmap = this.r4();
        if (bitmap == null)
          return false;

        bitmap.Save(stream, PixelBuffer.ExifCodec, PixelBuffer.HighQualityParams);
        bitmap.Dispose();
        bitmap = null;
        System.GC.Collect();
        return true;
      } catch (System.Exception) {
        if (bitmap != null) {
          try {
            bitmap.Dispose();
            bitmap = null;
            System.GC.Collect();
          } catch (System.Exception) {
          }
        }
        return false;
      }
    } else {
      return false;
    }
  }

  /// <summary>
  /// Same flow as TrySaveExif with ".png" as the new extension, so "pic.jpeg" becomes "pic.png".
  /// The encoding happens in WritePng.
  /// </summary>
  internal bool TrySavePng(ref string path, bool firstOption, bool secondOption, ref long fileSize) {
    int dotIndex = 0;
    FileStream stream = null;
    bool ok = false;
    if (path == null)
      throw new IndexFault();
    if (path.Length == 0)
      throw new IndexFault();
    dotIndex = path.LastIndexOf('.');
    if (dotIndex < path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) dotIndex = -1;
    if (dotIndex > 0)
      path = path.Substring(0, dotIndex);

    path = path + ".png";
    try {
      stream = ProgramHost.CreateNumberedStream(ref path, true, firstOption, secondOption);
      if (stream == null)
        return false;
      ok = this.WritePng(stream);
      if (stream != null) {
        if (ok == false)
          stream.SetLength(0L);

        stream.Seek(0L, System.IO.SeekOrigin.End);
        fileSize = stream.Position;
        stream.Flush();
        stream.Close();
        stream.Dispose();
        stream = null;
        if (ok == false) ProgramHost.DeleteFileWithRetry(path);
      }
      return ok;
    } catch (System.Exception) {
      if (stream != null) {
        try {
          stream.SetLength(0L);
          stream.Flush();
          stream.Close();
          stream.Dispose();
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        } catch (System.Exception) {
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Produces PNG by a round trip through a temporary BMP file. WriteBmpFile writes the pixels at
  /// the palette depth chosen from the color count, the file is reloaded as a Bitmap, and the
  /// reloaded pixel format selects the encoder parameter set. A null PngCodec returns false before
  /// any file is made, and the temporary file is deleted on every path after it is created.
  /// </summary>
  internal bool WritePng(System.IO.Stream stream) {
    bool written = false;
    string tempPath = string.Empty;
    System.Drawing.Bitmap bitmap = null;
    if (stream == null)
      throw new IndexFault();
    if (stream.CanRead == false || stream.CanWrite == false ||
        stream.CanSeek == false)
      throw new IndexFault();
    if (PixelBuffer.PngCodec != null) {
      // useTempFile is true, so tempPath starts empty and WriteBmpFile picks a unique ".bmp" name
      // through CreateUniqueStream. The two option flags only matter on the numbered-file branch
      // there.
      written = this.WriteBmpFile(ref tempPath, true, true, false);
      if (written == false)
        return false;

      try {
        bitmap = new Bitmap(tempPath);
        if (bitmap == null) {
          ProgramHost.DeleteFileWithRetry(tempPath);
          return false;
        }
        // The 24-bit, 8-bit and 4-bit layouts that WriteBmpPixels produces load as Format24bppRgb,
        // Format8bppIndexed and Format4bppIndexed, and each gets its own parameter set. A
        // two-color image loads in a 1-bit format and, like any other format, falls through to
        // TrueColorParams.
        if (bitmap.PixelFormat == PixelFormat.Format24bppRgb)
          bitmap.Save(stream, PixelBuffer.PngCodec, PixelBuffer.HighQualityParams);
        else if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
          bitmap.Save(stream, PixelBuffer.PngCodec, PixelBuffer.Indexed8Params);
        else if (bitmap.PixelFormat == PixelFormat.Format4bppIndexed)
          bitmap.Save(stream, PixelBuffer.PngCodec, PixelBuffer.Indexed4Params);
        else
          bitmap.Save(stream, PixelBuffer.PngCodec, PixelBuffer.TrueColorParams);

        bitmap.Dispose();
        bitmap = null;
        System.GC.Collect();
        ProgramHost.DeleteFileWithRetry(tempPath);
        return true;
      } catch (System.Exception) {
        if (bitmap != null) {
          try {
            bitmap.Dispose();
            bitmap = null;
            System.GC.Collect();
          } catch (System.Exception) {
          }
        }
        ProgramHost.DeleteFileWithRetry(tempPath);
        return false;
      }
    } else {
      return false;
    }
  }

  /// <summary>
  /// Same flow as TrySavePng with ".bmp" appended, writing through WriteBmp.
  /// </summary>
  internal bool TrySaveBmp(ref string path, bool firstOption, bool secondOption, ref long fileSize) {
    int dotIndex = 0;
    FileStream stream = null;
    bool ok = false;
    if (path == null)
      throw new IndexFault();
    if (path.Length == 0)
      throw new IndexFault();
    dotIndex = path.LastIndexOf('.');
    if (dotIndex < path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) dotIndex = -1;
    if (dotIndex > 0)
      path = path.Substring(0, dotIndex);

    path = path + ".bmp";
    try {
      stream = ProgramHost.CreateNumberedStream(ref path, true, firstOption, secondOption);
      if (stream == null)
        return false;
      ok = this.WriteBmp(stream);
      if (stream != null) {
        if (ok == false)
          stream.SetLength(0L);

        stream.Seek(0L, System.IO.SeekOrigin.End);
        fileSize = stream.Position;
        stream.Flush();
        stream.Close();
        stream.Dispose();
        stream = null;
        if (ok == false) ProgramHost.DeleteFileWithRetry(path);
      }
      return ok;
    } catch (System.Exception) {
      if (stream != null) {
        try {
          stream.SetLength(0L);
          stream.Flush();
          stream.Close();
          stream.Dispose();
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        } catch (System.Exception) {
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        }
      }
      return false;
    }
  }

  /// <summary>
  /// The stream must be readable as well as writable and seekable, a stricter check than
  /// WriteBmpPixels makes on its own.
  /// </summary>
  internal bool WriteBmp(System.IO.Stream stream) {
    if (stream == null)
      throw new IndexFault();
    if (stream.CanRead == false || stream.CanWrite == false ||
        stream.CanSeek == false)
      throw new IndexFault();
    return this.WriteBmpPixels(stream);
  }

  /// <summary>
  /// Writes a BMP file either to a fresh unique temporary name, where path is output only, or to a
  /// numbered file at path, which must then be non-empty or IndexFault is thrown. On success the
  /// stream is flushed and closed and the file kept. On failure or exception the file is truncated,
  /// closed and deleted, and a nested fallback still closes and deletes if truncating throws.
  /// </summary>
  private bool WriteBmpFile(ref string path, bool useTempFile, bool firstOption, bool secondOption) {
    System.IO.FileStream stream = null;
    bool ok = false;
    if (useTempFile == false) {
      if (path == null || path == string.Empty)
        throw new IndexFault();
    }
    try {
      if (useTempFile)
        stream = ProgramHost.CreateUniqueStream(ref path, ".bmp", true);
      else
        stream = ProgramHost.CreateNumberedStream(ref path, true, firstOption, secondOption);

      if (stream == null)
        return false;

      ok = this.WriteBmpPixels(stream);
      if (ok == false) {
        stream.SetLength(0L);
        stream.Flush();
        stream.Close();
        stream.Dispose();
        stream = null;
        ProgramHost.DeleteFileWithRetry(path);
      } else {
        stream.Flush();
        stream.Close();
        stream.Dispose();
        stream = null;
      }
      return ok;
    } catch (System.Exception) {
      if (stream != null) {
        try {
          stream.SetLength(0L);
          stream.Flush();
          stream.Close();
          stream.Dispose();
          stream = null;
          ProgramHost.DeleteFileWithRetry(path);
        } catch (System.Exception) {
          try {
            stream.Close();
            stream.Dispose();
            stream = null;
            ProgramHost.DeleteFileWithRetry(path);
          } catch (System.Exception) {
            stream = null;
            ProgramHost.DeleteFileWithRetry(path);
          }
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Writes the buffer as an uncompressed top-down BMP. It uses the smallest of 1, 4 or 8 bits per
  /// pixel that can index every distinct color, or 24 bits when there are more than 256. The
  /// NativeBuffer from LookupTables.wr is used through its dhc pointer as one byte per 24-bit
  /// color, first as a seen flag and then as that color's palette index. It is handed back through
  /// LookupTables.ws on every path once obtained, and an exception truncates the stream and returns
  /// false.
  /// </summary>
  private unsafe bool WriteBmpPixels(System.IO.Stream stream) {
    NativeBuffer lookup = null;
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
      throw new IndexFault();
    if (stream.CanWrite == false || stream.CanSeek == false)
      throw new IndexFault();
    lookup = LookupTables.wr();
    if (lookup == null)
      return false;
    table = lookup.dhc;
    source = this.Pixels;
    colorCount = 0;
    // In the counting pass, each pixel's low 24 bits index the table, and a zero entry marks a new
    // color. The count is only right if every entry is zero on arrival. The loop stops at the
    // 257th distinct color, since any count above 256 already forces the 24-bit layout.
    for (int index = 0; index < this.PixelCount; index++) {
      if (table[*source & 16777215U] == 0) {
        colorCount++;
        table[*source & 16777215U] = 1;
        if (colorCount > 256)
          break;
      }
      source++;
    }
    try {
      // The palette build walks all 16,777,216 entries in ascending color order and overwrites
      // each entry flagged 1 with the next palette index, so the palette ends up sorted by color
      // value. For 0x000000 and 0xFFFFFF the palette becomes {0x000000, 0xFFFFFF} and the table
      // maps them to 0 and 1. Writing index 1 over a flag of 1 is harmless because the walk never
      // revisits an entry.
      if (colorCount <= 2) {
        value = 0;
        table = lookup.dhc;
        palette = new uint[2];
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
        // Bytes per row are ceil(Width/8) rounded up to a multiple of 4, as BMP rows require.
        // Width 10 gives 2 bytes, padded to 4, and Width 33 gives 5, padded to 8.
        rowSize = this.Width == (this.Width >> 3 << 3) ? (this.Width >> 3) : ((this.Width >> 3) + 1);
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? (rowSize) : ((rowSize >> 2) + 1 << 2);
        // The row buffer also holds the header and the palette before any pixels, so it is never
        // smaller than the 54-byte header.
        if (rowSize < 54)
          row = new byte[54];
        else
          row = new byte[rowSize];

        // The header starts with the "BM" signature and the total size of header, 8-byte two-entry
        // palette and pixel data, then gives pixel data offset 62 and the 40-byte info header
        // size. For a 10x3 image the size is 4*3+62 = 74 bytes.
        row[0] = 66; row[1] = 77;
        value = rowSize * this.Height + 54 + 8;
        row[2] = (byte)(value & 255);
        row[3] = (byte)((value >> 8) & 255);
        row[4] = (byte)((value >> 16) & 255);
        row[5] = (byte)((value >> 24) & 255);
        row[6] = 0; row[7] = 0; row[8] = 0; row[9] = 0;
        row[10] = 54 + 8; row[11] = 0; row[12] = 0; row[13] = 0; row[14] = 40; row[15] = 0; row[16] = 0; row[17] = 0;
        row[18] = (byte)(this.Width & 255);
        row[19] = (byte)((this.Width >> 8) & 255);
        row[20] = (byte)((this.Width >> 16) & 255);
        row[21] = (byte)((this.Width >> 24) & 255);
        // A negative height tells BMP readers the rows run top to bottom, so the buffer's first
        // row is stored first and needs no reordering.
        value = -this.Height;
        row[22] = (byte)(value & 255);
        row[23] = (byte)((value >> 8) & 255);
        row[24] = (byte)((value >> 16) & 255);
        row[25] = (byte)((value >> 24) & 255);
        // Plane count 1 and bit count 1 come next, followed by a zero compression field meaning
        // uncompressed. The image size field then holds the padded pixel data length.
        row[26] = 1; row[27] = 0; row[28] = 1; row[29] = 0; row[30] = 0; row[31] = 0; row[32] = 0; row[33] = 0;
        value = rowSize * this.Height;
        row[34] = (byte)(value & 255);
        row[35] = (byte)((value >> 8) & 255);
        row[36] = (byte)((value >> 16) & 255);
        row[37] = (byte)((value >> 24) & 255);
        // Resolution and color-count fields stay zero. Zero colors-used lets readers assume the
        // full 2^bitcount palette, which matches the palette length written in every indexed
        // branch.
        row[38] = 0; row[39] = 0; row[40] = 0; row[41] = 0; row[42] = 0; row[43] = 0; row[44] = 0; row[45] = 0; row[46] = 0; row[47] = 0; row[48] = 0; row[49] = 0; row[50] = 0; row[51] = 0; row[52] = 0; row[53] = 0;
        stream.Write(row, 0, 54);
        // Palette entries are written blue, green, red, reserved, so the low byte of each 24-bit
        // color goes to the blue slot and bits 16 to 23 to red.
        for (int i = 0; i < palette.Length; i++) {
          row[i << 2] = (byte)(palette[i] & 255);
          row[(i << 2) + 1] = (byte)((palette[i] >> 8) & 255);
          row[(i << 2) + 2] = (byte)((palette[i] >> 16) & 255);
          row[(i << 2) + 3] = (byte)0;
        }
        stream.Write(row, 0, palette.Length << 2);
        table = lookup.dhc;
        current = this.Pixels;
        column = 0;
        // Each group of eight pixels packs into one byte with the leftmost pixel in the high bit,
        // and each table lookup yields 0 or 1 here.
        for (int i = 0; i < this.Height; i++) {
          column = 0;
          for (int j = 0; j < (this.Width >> 3); j++) {
            row[column] = (byte)((table[*current & 16777215U] << 7) | (table[*(current + 1) & 16777215U] << 6) | (table[*(current + 2) & 16777215U] << 5) |
                                 (table[*(current + 3) & 16777215U] << 4) | (table[*(current + 4) & 16777215U] << 3) | (table[*(current + 5) & 16777215U] << 2) |
                                 (table[*(current + 6) & 16777215U] << 1) | (table[*(current + 7) & 16777215U]));
            column++;
            current += 8;
          }
          // A leftover of 1 to 7 pixels fills the top bits of one more byte. With Width 11, three
          // pixels remain and take bits 7, 6 and 5, leaving the low five bits 0.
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
          // Padding bytes up to rowSize are cleared because the buffer may still hold header,
          // palette or previous-row bytes.
          for (int j = column; j < rowSize; j++) {
            row[j] = 0;
          }
          stream.Write(row, 0, rowSize);
        }
        LookupTables.ws(lookup);
        lookup = null;
        stream.Flush();
        return true;
      } else if (colorCount <= 16) {
        value = 0;
        table = lookup.dhc;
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
        rowSize = this.Width == (this.Width >> 1 << 1) ? (this.Width >> 1) : ((this.Width >> 1) + 1);
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? (rowSize) : ((rowSize >> 2) + 1 << 2);
        // At least 64 bytes, so the 16-entry palette at 4 bytes each fits in the same buffer.
        if (rowSize < 64)
          row = new byte[64];
        else
          row = new byte[rowSize];

        row[0] = 66; row[1] = 77;
        // The 64-byte palette puts the pixel data at offset 54 + 64 = 118, and the bit count field
        // below is 4.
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
        table = lookup.dhc;
        current = this.Pixels;
        column = 0;
        for (int i = 0; i < this.Height; i++) {
          column = 0;
          for (int j = 0; j < (this.Width >> 1); j++) {
            // The first pixel of each pair goes in the high nibble, and an odd last pixel takes
            // the high nibble of a final byte whose low nibble is zero.
            row[column] = (byte)((table[*current & 16777215U] << 4) | (table[*(current + 1) & 16777215U]));
            column++;
            current += 2;
          }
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
        LookupTables.ws(lookup);
        lookup = null;
        stream.Flush();
        return true;
      } else if (colorCount <= 256) {
        value = 0;
        table = lookup.dhc;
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
        rowSize = this.Width;
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? rowSize : ((rowSize >> 2) + 1 << 2);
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
        table = lookup.dhc;
        current = this.Pixels;
        column = 0;
        for (int i = 0; i < this.Height; i++) {
          column = 0;
          for (int j = 0; j < this.Width; j++) {
            row[column] = (byte)(table[*current & 16777215U]);
            column++;
            current++;
          }
          for (int j = column; j < rowSize; j++) {
            row[j] = 0;
          }
          stream.Write(row, 0, rowSize);
        }
        LookupTables.ws(lookup);
        lookup = null;
        stream.Flush();
        return true;
      } else {
        LookupTables.ws(lookup);
        lookup = null;
        rowSize = (this.Width << 1) + this.Width;
        rowSize = (rowSize == (rowSize >> 2 << 2)) ? (rowSize) : ((rowSize >> 2) + 1 << 2);
        if (rowSize < 54)
          row = new byte[54];
        else
          row = new byte[rowSize];

        row[0] = 66; row[1] = 77;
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
        // pixelBytes views the local pixel as bytes. On a little-endian machine, bytes 0, 1 and 2
        // are the low, middle and high bytes of the color, written in the same blue, green, red
        // order as the palette entries, and the top byte is dropped.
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
      // An exception releases the table if it is still held and tries to truncate what was
      // written. The stream itself stays open for the caller to close.
      if (lookup != null) {
        LookupTables.ws(lookup);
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
