/// <summary>
/// Converts files and FileStreams to and from base64 text, and writes or finds a header that places
/// one MIME type between two fixed byte runs ahead of the encoded body. The path-based methods
/// check their paths, open the source, have ProgramHost create the output and run one stream
/// method. They then close both streams, and empty and delete the output whenever that method
/// reports false or anything throws. The encoder and decoder share the lookup tables built once in
/// the static constructor. WriteDataUriEncoded emits the header and then hands off to the encoder.
/// FindDataUriMimeType scans a stream for that same header but accepts only the types in MimeTypes.
/// </summary>
internal sealed class DataUriCodec
{
    /// <summary>
    /// The only header types FindDataUriMimeType accepts; WriteDataUriEncoded writes any
    /// caller-supplied type and does not consult this list.
    /// </summary>
    private static string[] MimeTypes;
    /// <summary>
    /// Indexed by a 6-bit value 0..63 to get the output byte for it; the encoder masks every index
    /// to 6 bits first, so lookups are always in range.
    /// </summary>
    private static byte[] EncodeTable;
    /// <summary>
    /// The inverse of EncodeTable over all 256 byte values, which the decoder reads as follows:
    /// below 64 is data, exactly 64 is padding, and 255 is invalid input.
    /// </summary>
    private static byte[] DecodeTable;

    static DataUriCodec()
    {
        int index;

        string[] mimeTypes = new string[4];
        mimeTypes[0] = "image/bmp";
        mimeTypes[1] = "image/jpeg";
        mimeTypes[2] = "image/png";
        mimeTypes[3] = "image/tiff";
        MimeTypes = mimeTypes;

        EncodeTable = new byte[] {
            65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90,
            97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117,
            118, 119, 120, 121, 122, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 43, 47
        };

        DecodeTable = new byte[256];
        // Filling with 255 first means any byte not assigned below, including spaces and line
        // breaks, makes DecodeStreamFromBase64 fail.
        for (index = 0; index < 256; index++) DecodeTable[index] = (byte)255;
        // Each assignment undoes one EncodeTable entry, mapping that byte back to its index, so
        // the two tables must be edited together.
        DecodeTable[65] = (byte)0; DecodeTable[66] = (byte)1; DecodeTable[67] = (byte)2; DecodeTable[68] = (byte)3; DecodeTable[69] = (byte)4;
        DecodeTable[70] = (byte)5; DecodeTable[71] = (byte)6; DecodeTable[72] = (byte)7; DecodeTable[73] = (byte)8; DecodeTable[74] = (byte)9;
        DecodeTable[75] = (byte)10; DecodeTable[76] = (byte)11; DecodeTable[77] = (byte)12; DecodeTable[78] = (byte)13; DecodeTable[79] = (byte)14;
        DecodeTable[80] = (byte)15; DecodeTable[81] = (byte)16; DecodeTable[82] = (byte)17; DecodeTable[83] = (byte)18; DecodeTable[84] = (byte)19;
        DecodeTable[85] = (byte)20; DecodeTable[86] = (byte)21; DecodeTable[87] = (byte)22; DecodeTable[88] = (byte)23; DecodeTable[89] = (byte)24;
        DecodeTable[90] = (byte)25; DecodeTable[97] = (byte)26; DecodeTable[98] = (byte)27; DecodeTable[99] = (byte)28; DecodeTable[100] = (byte)29;
        DecodeTable[101] = (byte)30; DecodeTable[102] = (byte)31; DecodeTable[103] = (byte)32; DecodeTable[104] = (byte)33; DecodeTable[105] = (byte)34;
        DecodeTable[106] = (byte)35; DecodeTable[107] = (byte)36; DecodeTable[108] = (byte)37; DecodeTable[109] = (byte)38; DecodeTable[110] = (byte)39;
        DecodeTable[111] = (byte)40; DecodeTable[112] = (byte)41; DecodeTable[113] = (byte)42; DecodeTable[114] = (byte)43; DecodeTable[115] = (byte)44;
        DecodeTable[116] = (byte)45; DecodeTable[117] = (byte)46; DecodeTable[118] = (byte)47; DecodeTable[119] = (byte)48; DecodeTable[120] = (byte)49;
        DecodeTable[121] = (byte)50; DecodeTable[122] = (byte)51; DecodeTable[48] = (byte)52; DecodeTable[49] = (byte)53; DecodeTable[50] = (byte)54;
        DecodeTable[51] = (byte)55; DecodeTable[52] = (byte)56; DecodeTable[53] = (byte)57; DecodeTable[54] = (byte)58; DecodeTable[55] = (byte)59;
        // The last assignment gives the padding byte 61, which the encoder writes after a short
        // final group, the value 64, distinct from both data and the invalid marker.
        DecodeTable[56] = (byte)60; DecodeTable[57] = (byte)61; DecodeTable[43] = (byte)62; DecodeTable[47] = (byte)63; DecodeTable[61] = (byte)64;

    }

    /// <summary>
    /// Writes a header naming mimeType and then the base64 of the file at sourcePath into a new
    /// file, and returns true only if every step succeeded. A null or empty path throws IndexFault
    /// before any file is opened. A bad mimeType instead makes WriteDataUriEncoded throw inside the
    /// try, so it becomes a false return with the output removed. targetPath goes by ref to
    /// ProgramHost.CreateNumberedStream, so whatever path that helper leaves there is the one
    /// deleted on failure and the one the caller sees afterwards.
    /// </summary>
    public static bool EmbedFileAsDataUri(
        string sourcePath, ref string targetPath, string mimeType,
        bool createOptionA, bool createOptionB)
    {
        System.IO.FileStream source = null;
        System.IO.FileStream target = null;
        bool succeeded = false;

        if (sourcePath == null ||
            sourcePath == string.Empty)
            throw new IndexFault();
        if (targetPath == null ||
            targetPath == string.Empty)
            throw new IndexFault();

        try
        {
            source = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // A null stream from the helper is reported as false without encoding anything.
            target = ProgramHost.CreateNumberedStream(ref targetPath, false, createOptionA, createOptionB);
            if (target == null)
                return false;

            succeeded = WriteDataUriEncoded(source, target, mimeType);

            if (source != null)
            {
                try
                {
                    // Errors while closing the source are ignored; the result already rests on
                    // succeeded and the output still has to be finished below.
                    source.Close();
                    source.Dispose();
                    source = null;
                }
                catch (System.Exception)
                {
                    ;
                }
            }

            if (target != null)
            {
                // On failure the output is cut to zero length before it is closed and deleted, so
                // no partial header or body survives even if the later delete does not go through.
                if (!succeeded)
                    target.SetLength(0);
                target.Flush();
                target.Close();
                target.Dispose();
                target = null;
                // The delete comes after Dispose, once this method no longer holds the file open.
                if (!succeeded)
                    ProgramHost.DeleteFileWithRetry(targetPath);
            }

            return succeeded;
        }
        catch (System.Exception)
        {
            // Reached when opening a file throws, when WriteDataUriEncoded's argument checks
            // throw, or when finishing the output throws; the source is closed best-effort.
            if (source != null)
            {
                try
                {
                    source.Close();
                    source.Dispose();
                    source = null;
                }
                catch (System.Exception)
                {
                    ;
                }
            }

            // The same truncate, close and delete sequence as the normal path; if any step of it
            // throws, the delete is still attempted with the current targetPath.
            if (target != null)
            {
                try
                {
                    target.SetLength(0);
                    target.Flush();
                    target.Close();
                    target.Dispose();
                    target = null;
                    ProgramHost.DeleteFileWithRetry(targetPath);
                }
                catch (System.Exception)
                {
                    target = null;
                    ProgramHost.DeleteFileWithRetry(targetPath);
                }
            }

            return false;
        }

    }

    /// <summary>
    /// Uses the same open, convert and clean-up sequence as EmbedFileAsDataUri, but the output
    /// holds only the base64 text of the whole source with no header. A null or empty path throws
    /// IndexFault; every later failure returns false and empties and deletes the output.
    /// </summary>
    public static bool EncodeFileToBase64(
        string sourcePath, ref string targetPath,
        bool createOptionA, bool createOptionB)
    {
        System.IO.FileStream source = null;
        System.IO.FileStream target = null;
        bool succeeded = false;

        if (sourcePath == null ||
            sourcePath == string.Empty)
            throw new IndexFault();
        if (targetPath == null ||
            targetPath == string.Empty)
            throw new IndexFault();

        try
        {
            source = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            target = ProgramHost.CreateNumberedStream(ref targetPath, false, createOptionA, createOptionB);
            if (target == null)
                return false;

            succeeded = EncodeStreamToBase64(source, target);

            if (source != null)
            {
                try
                {
                    source.Close();
                    source.Dispose();
                    source = null;
                }
                catch (System.Exception)
                {
                    ;
                }
            }

            if (target != null)
            {
                // A failed encode leaves no partial text: the file is emptied, closed, and then
                // deleted by the path the helper may have changed.
                if (!succeeded)
                    target.SetLength(0);
                target.Flush();
                target.Close();
                target.Dispose();
                target = null;
                if (!succeeded)
                    ProgramHost.DeleteFileWithRetry(targetPath);
            }

            return succeeded;
        }
        catch (System.Exception)
        {
            if (source != null)
            {
                try
                {
                    source.Close();
                    source.Dispose();
                    source = null;
                }
                catch (System.Exception)
                {
                    ;
                }
            }

            if (target != null)
            {
                try
                {
                    // If any of these steps throws, the handler below still tries the delete.
                    target.SetLength(0);
                    target.Flush();
                    target.Close();
                    target.Dispose();
                    target = null;
                    ProgramHost.DeleteFileWithRetry(targetPath);
                }
                catch (System.Exception)
                {
                    target = null;
                    ProgramHost.DeleteFileWithRetry(targetPath);
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Writes the header at target's current position, then the base64 of the entire source, and
    /// returns the encoder's result. Both streams must be seekable, the source readable and the
    /// target writable, and mimeType must have 1 to 1011 characters; otherwise IndexFault is thrown
    /// before anything is written. If encoding fails after the header is written, this returns
    /// false but leaves the header in place; the file-level caller removes it by truncating.
    /// </summary>
    public static bool WriteDataUriEncoded(
        System.IO.FileStream source, System.IO.FileStream target,
        string mimeType)
    {
        // 1024 bytes is exactly the 5 prefix bytes plus the longest allowed type (1011) plus the 8
        // suffix bytes, which is why the length check stops at 1011.
        byte[] header = new byte[1024];
        char[] mimeChars = null;

        if (source == null)
            throw new IndexFault();
        if (!source.CanRead || !source.CanSeek)
            throw new IndexFault();
        if (target == null)
            throw new IndexFault();
        if (!target.CanWrite || !target.CanSeek)
            throw new IndexFault();
        if (mimeType == null ||
            mimeType == string.Empty ||
            mimeType.Length == 0 ||
            mimeType.Length > 1011)
            throw new IndexFault();

        try
        {
            header[0] = (byte)100;
            header[1] = (byte)97;
            header[2] = (byte)116;
            header[3] = (byte)97;
            header[4] = (byte)58;
            mimeChars = mimeType.ToCharArray();
            // Each char is narrowed to its low 8 bits, one byte per character, so characters above
            // 255 are not written unchanged.
            for (int i = 0; i < mimeType.Length; i++)
                header[5 + i] = (byte)mimeChars[i];
            // The suffix starts right after the type, so its offsets move with mimeType.Length.
            // For a 9-character type, the suffix fills bytes 14 to 21 and 22 bytes are written.
            header[mimeType.Length + 5] = (byte)59;
            header[mimeType.Length + 6] = (byte)98;
            header[mimeType.Length + 7] = (byte)97;
            header[mimeType.Length + 8] = (byte)115;
            header[mimeType.Length + 9] = (byte)101;
            header[mimeType.Length + 10] = (byte)54;
            header[mimeType.Length + 11] = (byte)52;
            header[mimeType.Length + 12] = (byte)44;
            target.Write(header, 0, mimeType.Length + 13);

            header = null;
            mimeChars = null;

            // EncodeStreamToBase64 rewinds the source, so the whole file is encoded wherever the
            // source was positioned.
            return EncodeStreamToBase64(source, target);
        }
        catch (System.Exception)
        {
            header = null;
            mimeChars = null;
            return false;
        }
    }

    /// <summary>
    /// Reads the source from its start in 12288-byte chunks and writes four table bytes for every
    /// three input bytes, ending with one padded group when the length is not a multiple of three.
    /// Returns true once input ends and target is flushed, and false if a read, seek or write
    /// throws; bytes already written stay in target. An empty source writes nothing and returns
    /// true.
    /// </summary>
    public static bool EncodeStreamToBase64(
        System.IO.FileStream source, System.IO.FileStream target)
    {
        // 0x3000 is 4096 groups of three bytes, and 0x4000 is the 4096 groups of four they encode
        // into, so a full chunk fills encoded exactly.
        byte[] plain = new byte[0x3000];
        byte[] encoded = new byte[0x4000];
        int bytesRead = 0;
        int groupCount = 0;
        int triple = 0;

        if (source == null)
            throw new IndexFault();
        if (!source.CanRead || !source.CanSeek)
            throw new IndexFault();
        if (target == null)
            throw new IndexFault();
        if (!target.CanWrite || !target.CanSeek)
            throw new IndexFault();

        try
        {
            // Encoding always starts at byte 0 of the source, not at its current position.
            source.Seek(0, System.IO.SeekOrigin.Begin);
            while ((bytesRead = source.Read(plain, 0, plain.Length)) > 0)
            {
                // A full chunk is always a whole number of groups, so it needs no remainder
                // handling.
                if (bytesRead == 0x3000)
                {
                    for (int group = 0; group < 0x1000; group++)
                    {
                        // (group<<1)+group is group*3 and group<<2 is group*4. The three bytes
                        // form a 24-bit value that is cut into four 6-bit indices from the top
                        // down; bytes 1, 2, 3 give 0x010203 and indices 0, 16, 8, 3.
                        triple = (plain[((group << 1) + group)] << 16) | (plain[((group << 1) + group) + 1] << 8) | plain[((group << 1) + group) + 2];
                        encoded[(group << 2)] = EncodeTable[((triple >> 18) & 63)];
                        encoded[((group << 2) + 1)] = EncodeTable[((triple >> 12) & 63)];
                        encoded[((group << 2) + 2)] = EncodeTable[((triple >> 6) & 63)];
                        encoded[((group << 2) + 3)] = EncodeTable[(triple & 63)];
                    }
                    target.Write(encoded, 0, 0x4000);
                }
                else
                {
                    // A short chunk encodes only its whole groups; for 10 bytes read, groupCount
                    // is 3 and 12 bytes are written.
                    if ((groupCount = bytesRead / 3) > 0)
                    {
                        for (int group = 0; group < groupCount; group++)
                        {
                            triple = (plain[((group << 1) + group)] << 16) |
                                (plain[((group << 1) + group) + 1] << 8) | plain[((group << 1) + group) + 2];
                            encoded[(group << 2)] = EncodeTable[((triple >> 18) & 63)];
                            encoded[((group << 2) + 1)] = EncodeTable[((triple >> 12) & 63)];
                            encoded[((group << 2) + 2)] = EncodeTable[((triple >> 6) & 63)];
                            encoded[((group << 2) + 3)] = EncodeTable[(triple & 63)];
                        }
                        target.Write(encoded, 0, groupCount << 2);
                        // The 1 or 2 leftover bytes are returned to the stream by seeking back
                        // that many, so the next read starts with them. With 10 bytes read, the
                        // stream steps back 1 and the next read begins with that byte.
                        if (bytesRead - ((groupCount << 1) + groupCount) > 0)
                            source.Seek(((groupCount << 1) + groupCount) - bytesRead, System.IO.SeekOrigin.Current);
                    }
                    else
                    {
                        // A read of 1 or 2 bytes is treated as the end of the data, and the loop
                        // breaks after writing it. One byte gives two table bytes and two 61s; two
                        // bytes give three table bytes and one 61. A lone 0xFF gives indices 63
                        // and 48.
                        if (bytesRead == 1)
                        {
                            encoded[0] = EncodeTable[((plain[0] >> 2) & 63)];
                            encoded[1] = EncodeTable[((plain[0] & 3) << 4)];
                            encoded[2] = (byte)61;
                            encoded[3] = (byte)61;
                        }
                        else
                        {
                            encoded[0] = EncodeTable[((plain[0] >> 2) & 63)];
                            encoded[1] = EncodeTable[(((plain[0] & 3) << 4) | ((plain[1] >> 4) & 15))];
                            encoded[2] = EncodeTable[((plain[1] & 15) << 2)];
                            encoded[3] = (byte)61;
                        }
                        target.Write(encoded, 0, 4);
                        break;
                    }
                }
            }
            target.Flush();

            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Decodes a base64 file into a new file using the same open, convert and clean-up sequence as
    /// the encoding wrappers. It does not check its paths first, so a null or empty sourcePath
    /// makes the FileStream constructor throw inside the try. The call then returns false instead
    /// of throwing IndexFault.
    /// </summary>
    public static bool DecodeFileFromBase64(
        string sourcePath, ref string targetPath,
        bool createOptionA, bool createOptionB)
    {
        System.IO.FileStream source = null;
        System.IO.FileStream target = null;
        bool succeeded = false;

        try
        {
            source = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            target = ProgramHost.CreateNumberedStream(ref targetPath, false, createOptionA, createOptionB);
            if (target == null)
                return false;

            succeeded = DecodeStreamFromBase64(source, target);

            if (source != null)
            {
                try
                {
                    source.Close();
                    source.Dispose();
                    source = null;
                }
                catch (System.Exception)
                {
                    ;
                }
            }

            if (target != null)
            {
                // A rejected decode may already have written whole chunks, so the output is
                // emptied and deleted rather than left partly decoded.
                if (!succeeded)
                    target.SetLength(0);
                target.Flush();
                target.Close();
                target.Dispose();
                target = null;
                if (!succeeded)
                    ProgramHost.DeleteFileWithRetry(targetPath);
            }

            return succeeded;
        }
        catch (System.Exception)
        {
            if (source != null)
            {
                try
                {
                    source.Close();
                    source.Dispose();
                    source = null;
                }
                catch (System.Exception)
                {
                    ;
                }
            }

            if (target != null)
            {
                try
                {
                    target.SetLength(0);
                    target.Flush();
                    target.Close();
                    target.Dispose();
                    target = null;
                    ProgramHost.DeleteFileWithRetry(targetPath);
                }
                catch (System.Exception)
                {
                    target = null;
                    ProgramHost.DeleteFileWithRetry(targetPath);
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Decodes base64 text from the source's current position into target, 16384 characters per
    /// read; it does not rewind. It returns true at end of input or at the first group that holds
    /// padding. It returns false for: a byte outside the alphabet (spaces and line breaks
    /// included), padding anywhere but the last group of a read, non-zero bits under padding, a
    /// read of fewer than four characters, or an I/O exception. Chunks decoded before a rejection
    /// remain in target.
    /// </summary>
    public static bool DecodeStreamFromBase64(
        System.IO.FileStream source, System.IO.FileStream target)
    {
        byte[] decoded = new byte[0x3000];
        byte[] encoded = new byte[0x4000];
        int bytesRead = 0;
        int groupCount = 0;
        int quad = 0;
        byte c0 = 0;
        byte c1 = 0;
        byte c2 = 0;
        byte c3 = 0;

        if (source == null)
            throw new IndexFault();
        if (!source.CanRead || !source.CanSeek)
            throw new IndexFault();
        if (target == null)
            throw new IndexFault();
        if (!target.CanWrite || !target.CanSeek)
            throw new IndexFault();

        try
        {
            while ((bytesRead = source.Read(encoded, 0, encoded.Length)) > 0)
            {
                if (bytesRead == 0x4000)
                {
                    for (int group = 0; group < 0x1000; group++)
                    {
                        // DecodeTable yields 0..63 for data, 64 for padding and 255 for anything
                        // else, so one < 64 test on all four values covers the normal case.
                        c0 = DecodeTable[encoded[group << 2]];
                        c1 = DecodeTable[encoded[(group << 2) + 1]];
                        c2 = DecodeTable[encoded[(group << 2) + 2]];
                        c3 = DecodeTable[encoded[(group << 2) + 3]];
                        if (c0 < 64 && c1 < 64 && c2 < 64 && c3 < 64)
                        {
                            // The four 6-bit values rebuild the 24-bit group, which splits back
                            // into three bytes; indices 0, 16, 8, 3 give 0x010203 and bytes 1, 2,
                            // 3.
                            quad = (c0 << 18) | (c1 << 12) | (c2 << 6) | c3;
                            decoded[(group << 1) + group] = (byte)((quad >> 16) & 255);
                            decoded[((group << 1) + group) + 1] = (byte)((quad >> 8) & 255);
                            decoded[((group << 1) + group) + 2] = (byte)(quad & 255);
                        }
                        else
                        {
                            // Padding is accepted only in the last group of a 16384-character
                            // read, and never in the first two positions of a group.
                            if (group != 4095 || c0 >= 64 || c1 >= 64)
                                return false;
                            // With one padding character the group carries two bytes, and c2's low
                            // 2 bits must be clear because they would fall past the second byte.
                            // 4095 whole groups plus 2 bytes make 0x2fff (12287) bytes. Decoding
                            // stops here even if the source has more.
                            if (c2 < 64)
                            {
                                if (c3 != 64)
                                    return false;
                                if ((c2 & 3) != 0)
                                    return false;
                                decoded[(group << 1) + group] = (byte)((c0 << 2) | ((c1 >> 4) & 3));
                                decoded[((group << 1) + group) + 1] = (byte)(((c1 & 15) << 4) | ((c2 >> 2) & 15));
                                target.Write(decoded, 0, 0x2fff);
                                target.Flush();
                                return true;
                            }
                            else
                            {
                                // With two padding characters the group carries one byte, and c1's
                                // low 4 bits, which would begin a second byte, must be zero.
                                // 4095*3 + 1 gives 0x2ffe bytes.
                                if (c2 != 64 || c3 != 64)
                                    return false;
                                if ((c1 & 15) != 0)
                                    return false;
                                decoded[(group << 1) + group] = (byte)((c0 << 2) | ((c1 >> 4) & 3));
                                target.Write(decoded, 0, 0x2ffe);
                                target.Flush();
                                return true;
                            }
                        }
                    }
                    // With no padding in the chunk, all 4096 groups give 12288 bytes and the loop
                    // reads on.
                    target.Write(decoded, 0, 0x3000);
                }
                else
                {
                    // A short read decodes its whole groups of four; a read of fewer than four
                    // characters is rejected.
                    if ((groupCount = bytesRead >> 2) > 0)
                    {
                        for (int group = 0; group < groupCount; group++)
                        {
                            c0 = DecodeTable[encoded[group << 2]];
                            c1 = DecodeTable[encoded[(group << 2) + 1]];
                            c2 = DecodeTable[encoded[(group << 2) + 2]];
                            c3 = DecodeTable[encoded[(group << 2) + 3]];
                            if (c0 < 64 && c1 < 64 && c2 < 64 && c3 < 64)
                            {
                                quad = (c0 << 18) | (c1 << 12) | (c2 << 6) | c3;
                                decoded[(group << 1) + group] = (byte)((quad >> 16) & 255);
                                decoded[((group << 1) + group) + 1] = (byte)((quad >> 8) & 255);
                                decoded[((group << 1) + group) + 2] = (byte)(quad & 255);
                            }
                            else
                            {
                                // The same padding rules as for a full chunk apply, with the last
                                // group of this read in place of 4095. For 8 characters ending in
                                // two padding bytes, groupCount is 2 and 6 - 2 = 4 bytes are
                                // written.
                                if (group != groupCount - 1 || c0 >= 64 || c1 >= 64)
                                    return false;
                                if (c2 < 64)
                                {
                                    if (c3 != 64)
                                        return false;
                                    if ((c2 & 3) != 0)
                                        return false;
                                    decoded[(group << 1) + group] = (byte)((c0 << 2) | ((c1 >> 4) & 3));
                                    decoded[((group << 1) + group) + 1] = (byte)(((c1 & 15) << 4) | ((c2 >> 2) & 15));
                                    target.Write(decoded, 0, ((groupCount << 1) + groupCount) - 1);
                                    target.Flush();
                                    return true;
                                }
                                else
                                {
                                    if (c2 != 64 || c3 != 64)
                                        return false;
                                    if ((c1 & 15) != 0)
                                        return false;
                                    decoded[(group << 1) + group] = (byte)((c0 << 2) | ((c1 >> 4) & 3));
                                    target.Write(decoded, 0, ((groupCount << 1) + groupCount) - 2);
                                    target.Flush();
                                    return true;
                                }
                            }
                        }
                        // Without padding, a short read writes 3 bytes per group and goes on
                        // reading, so input that ends without padding also finishes with true when
                        // the next read returns 0.
                        target.Write(decoded, 0, (groupCount << 1) + groupCount);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            target.Flush();
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Searches the source, from its current position, for the header WriteDataUriEncoded writes,
    /// with one of the MimeTypes between the fixed prefix and suffix. On a match it sets mimeType
    /// and sets dataOffset to the absolute position just past the suffix, then returns true. The
    /// stream is left where the last read ended, not at dataOffset, so decoding from there needs a
    /// seek first. It returns false if no accepted header is found, a read returns five bytes or
    /// fewer, or an exception occurs.
    /// </summary>
    public static bool FindDataUriMimeType(
        System.IO.FileStream source, ref string mimeType,
        ref long dataOffset)
    {
        byte[] buffer = new byte[0x4000];
        int bytesRead = 0;
        char[] mimeChars = null;
        bool matches = true;
        int mimeLength = 0;

        if (source == null)
            throw new IndexFault();
        if (!source.CanRead || !source.CanSeek)
            throw new IndexFault();

        try
        {
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Five bytes or fewer cannot hold the prefix plus anything after it. This test
                // also ends the search at end of file: after the 4-byte step back below, the final
                // read returns just those 4 bytes.
                if (bytesRead <= 5)
                    return false;
                bool markerSeen = false;
                // Candidate positions stop at bytesRead - 6, leaving at least one byte after each
                // 5-byte prefix.
                for (int position = 0; position < bytesRead - 5; position++)
                {
                    if (buffer[position] == 100 && buffer[position + 1] == 97 && buffer[position + 2] == 116 && buffer[position + 3] == 97 &&
                        buffer[position + 4] == 58)
                    {
                        // The type and suffix checks index from buffer[0], so the stream moves
                        // back to the prefix and the buffer is refilled to start there; bytesRead
                        // then counts from the prefix.
                        if (position != 0)
                        {
                            source.Seek(-bytesRead + position, System.IO.SeekOrigin.Current);
                            bytesRead = source.Read(buffer, 0, buffer.Length);
                        }
                        for (int typeIndex = 0; typeIndex < MimeTypes.Length; typeIndex++)
                        {
                            // Requires room for the type, the 8-byte suffix and at least one byte
                            // more, so the suffix reads stay inside what was read; a buffer cut
                            // short near end of file simply fails this test.
                            if (bytesRead - 5 > MimeTypes[typeIndex].Length + 8)
                            {
                                mimeChars = MimeTypes[typeIndex].ToCharArray();
                                matches = true;
                                for (int charIndex = 0; charIndex < mimeChars.Length; charIndex++)
                                {
                                    if (buffer[5 + charIndex] != (byte)mimeChars[charIndex])
                                    {
                                        matches = false;
                                        break;
                                    }
                                }
                                if (matches)
                                {
                                    mimeLength = mimeChars.Length;
                                    if (buffer[5 + mimeLength] == 59 && buffer[5 + mimeLength + 1] == 98 && buffer[5 + mimeLength + 2] == 97 &&
                                        buffer[5 + mimeLength + 3] == 115 && buffer[5 + mimeLength + 4] == 101 && buffer[5 + mimeLength + 5] == 54 &&
                                        buffer[5 + mimeLength + 6] == 52 && buffer[5 + mimeLength + 7] == 44)
                                    {
                                        mimeType = MimeTypes[typeIndex];
                                        // Position minus bytesRead is the prefix's absolute
                                        // offset, because the buffer now starts there. A prefix at
                                        // offset 100 with a 9-character type gives 100 + 5 + 9 + 8
                                        // = 122.
                                        dataOffset = source.Position - bytesRead + 5 + mimeLength + 8;
                                        return true;
                                    }
                                }
                            }
                        }
                        // No accepted type after this prefix, so the search resumes one byte past
                        // it and can find a later header.
                        source.Seek(-bytesRead + 1, System.IO.SeekOrigin.Current);
                        markerSeen = true;
                        break;
                    }
                }
                // Stepping back 4 bytes lets the next read see a prefix that was split across two
                // reads.
                if (!markerSeen)
                    source.Seek(-4, System.IO.SeekOrigin.Current);
            }
            return false;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

}
