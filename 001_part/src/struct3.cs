/// <summary>
/// Converts files and FileStreams to and from a 64-symbol text form, in which three input bytes
/// become four output bytes. It can put a fixed header that names a MIME type in front of that
/// text, and it can find such a header in a stream. It also indexes and extracts named entries
/// packed inside the assembly's manifest resources, and writes a packed, 16-byte-aligned blob of
/// files out as generated C# array declarations. The file-level methods of Base64DataUri open the
/// source, get the target FileStream from CursorCatalog.c and hand both to the matching stream
/// method; on failure they truncate the target and pass its path to CursorCatalog.i. The stream
/// methods share encodeTable and decodeTable, which the static constructor builds as inverses of
/// each other, while EmbeddedResourceIndex fills its parallel static arrays once and its two
/// methods only read them.
/// </summary>
sealed class Base64DataUri
{
    /// <summary>
    /// MIME types that ReadDataUriHeader accepts, tried in array order; the bytes after the header
    /// prefix must match one of them exactly, char for byte.
    /// </summary>
    private static string[] supportedMimeTypes;
    
    /// <summary>
    /// Maps a 6-bit value, 0 to 63, to the byte written for it; entry n is the byte that
    /// decodeTable maps back to n.
    /// </summary>
    private static byte[] encodeTable;
    
    /// <summary>
    /// Indexed by any input byte. It gives 0 to 63 for a symbol from encodeTable, 64 for byte 61
    /// (the padding byte the encoder writes) and 255 for every other byte, so one comparison
    /// against 64 separates data symbols from padding and invalid bytes.
    /// </summary>
    private static byte[] decodeTable;
    
    static Base64DataUri()
    {
        int index;
        var mimeTypes = new string[]{"image/bmp", "image/jpeg", "image/png", "image/tiff"};
        supportedMimeTypes = mimeTypes;
        encodeTable = new byte[]{65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 43, 47};
        decodeTable = new byte[256];
        // Every byte starts as 255, so any byte not assigned below is rejected by the decoder.
        for(index = 0; index < 256; index++)
        {
            decodeTable[(int)index] = 255;
        }
        // Each assignment below inverts encodeTable: the byte at position n of encodeTable gets
        // the value n here, so decodeTable[encodeTable[26]] is 26.
        decodeTable[65] = 0;
        decodeTable[66] = 1;
        decodeTable[67] = 2;
        decodeTable[68] = 3;
        decodeTable[69] = 4;
        decodeTable[70] = 5;
        decodeTable[71] = 6;
        decodeTable[72] = 7;
        decodeTable[73] = 8;
        decodeTable[74] = 9;
        decodeTable[75] = 10;
        decodeTable[76] = 11;
        decodeTable[77] = 12;
        decodeTable[78] = 13;
        decodeTable[79] = 14;
        decodeTable[80] = 15;
        decodeTable[81] = 16;
        decodeTable[82] = 17;
        decodeTable[83] = 18;
        decodeTable[84] = 19;
        decodeTable[85] = 20;
        decodeTable[86] = 21;
        decodeTable[87] = 22;
        decodeTable[88] = 23;
        decodeTable[89] = 24;
        decodeTable[90] = 25;
        decodeTable[97] = 26;
        decodeTable[98] = 27;
        decodeTable[99] = 28;
        decodeTable[100] = 29;
        decodeTable[101] = 30;
        decodeTable[102] = 31;
        decodeTable[103] = 32;
        decodeTable[104] = 33;
        decodeTable[105] = 34;
        decodeTable[106] = 35;
        decodeTable[107] = 36;
        decodeTable[108] = 37;
        decodeTable[109] = 38;
        decodeTable[110] = 39;
        decodeTable[111] = 40;
        decodeTable[112] = 41;
        decodeTable[113] = 42;
        decodeTable[114] = 43;
        decodeTable[115] = 44;
        decodeTable[116] = 45;
        decodeTable[117] = 46;
        decodeTable[118] = 47;
        decodeTable[119] = 48;
        decodeTable[120] = 49;
        decodeTable[121] = 50;
        decodeTable[122] = 51;
        decodeTable[48] = 52;
        decodeTable[49] = 53;
        decodeTable[50] = 54;
        decodeTable[51] = 55;
        decodeTable[52] = 56;
        decodeTable[53] = 57;
        decodeTable[54] = 58;
        decodeTable[55] = 59;
        decodeTable[56] = 60;
        decodeTable[57] = 61;
        decodeTable[43] = 62;
        decodeTable[47] = 63;
        // Byte 61 gets 64, one past the last symbol value, so the decoder can tell padding apart
        // from both symbols and invalid bytes.
        decodeTable[61] = 64;
    }
    
    /// <summary>
    /// Writes the header for mimeType followed by the encoded contents of sourcePath into the
    /// stream that CursorCatalog.c returns, and returns true only if EncodeStreamToDataUri
    /// succeeded. targetPath is passed by ref to CursorCatalog.c, so whatever value that call
    /// leaves in it reaches the caller and is also what the later CursorCatalog.i calls receive.
    /// Null or empty paths throw NullArgumentFault; every other failure, including a missing source
    /// file, ends in false.
    /// </summary>
    public static bool EncodeFileToDataUri(string sourcePath, ref string targetPath, string mimeType, bool overwrite, bool exclusive)
    {
        System.IO.FileStream source = null;
        System.IO.FileStream target = null;
        bool result = false;
        if(sourcePath == null || sourcePath == string.Empty)
        {
            throw new NullArgumentFault();
        }
        if(targetPath == null || targetPath == string.Empty)
        {
            throw new NullArgumentFault();
        }
        try
        {
            // Opening happens inside the try, so a missing or unreadable source becomes a false
            // return instead of an exception.
            source = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            target = CursorCatalog.c(ref targetPath, false, overwrite, exclusive);
            if(target == null)
            {
                return false;
            }
            result = EncodeStreamToDataUri(source, target, mimeType);
            if(source != null)
            {
                try
                {
                    source.Close();
                    source = null;
                }
                catch(System.Exception)
                {
                }
            }
            if(target != null)
            {
                // On a failed encode the partial output is cut to zero length before closing, and
                // CursorCatalog.i then receives the same path.
                if(!result)
                {
                    target.SetLength((long)0);
                }
                target.Flush();
                target.Close();
                target = null;
                if(!result)
                {
                    CursorCatalog.i(targetPath);
                }
            }
            return result;
        }
        catch(System.Exception)
        {
            // Any exception after the argument checks lands here. Each stream is closed in its own
            // try, so a failure closing the source does not stop the cleanup of the target.
            if(source != null)
            {
                try
                {
                    source.Close();
                    source = null;
                }
                catch(System.Exception)
                {
                }
            }
            if(target != null)
            {
                try
                {
                    target.SetLength((long)0);
                    target.Flush();
                    target.Close();
                    target = null;
                    CursorCatalog.i(targetPath);
                }
                catch(System.Exception)
                {
                    // If truncating or closing the target throws, the reference is dropped and
                    // CursorCatalog.i is still called with the path.
                    target = null;
                    CursorCatalog.i(targetPath);
                }
            }
            return false;
        }
    }
    
    /// <summary>
    /// Same flow and cleanup as EncodeFileToDataUri, but the target receives only the encoded
    /// bytes, with no header in front.
    /// </summary>
    public static bool EncodeFileToBase64(string sourcePath, ref string targetPath, bool overwrite, bool exclusive)
    {
        System.IO.FileStream source = null;
        System.IO.FileStream target = null;
        bool result = false;
        if(sourcePath == null || sourcePath == string.Empty)
        {
            throw new NullArgumentFault();
        }
        if(targetPath == null || targetPath == string.Empty)
        {
            throw new NullArgumentFault();
        }
        try
        {
            source = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            target = CursorCatalog.c(ref targetPath, false, overwrite, exclusive);
            if(target == null)
            {
                return false;
            }
            result = EncodeStreamToBase64(source, target);
            if(source != null)
            {
                try
                {
                    source.Close();
                    source = null;
                }
                catch(System.Exception)
                {
                }
            }
            if(target != null)
            {
                if(!result)
                {
                    target.SetLength((long)0);
                }
                target.Flush();
                target.Close();
                target = null;
                if(!result)
                {
                    CursorCatalog.i(targetPath);
                }
            }
            return result;
        }
        catch(System.Exception)
        {
            if(source != null)
            {
                try
                {
                    source.Close();
                    source = null;
                }
                catch(System.Exception)
                {
                }
            }
            if(target != null)
            {
                try
                {
                    target.SetLength((long)0);
                    target.Flush();
                    target.Close();
                    target = null;
                    CursorCatalog.i(targetPath);
                }
                catch(System.Exception)
                {
                    target = null;
                    CursorCatalog.i(targetPath);
                }
            }
            return false;
        }
    }
    
    /// <summary>
    /// Writes the header at the target's current position and then appends the encoded source
    /// through EncodeStreamToBase64. The header is five fixed bytes, then the MIME type one byte
    /// per char, then eight fixed bytes, so its length is mimeType.Length + 13. For "image/png"
    /// that is 22 bytes: the MIME type fills indexes 5 to 13 and the suffix fills 14 to 21. Bad
    /// arguments throw NullArgumentFault, including a stream that cannot seek; a failure while
    /// writing returns false and keeps whatever was already written.
    /// </summary>
    public static bool EncodeStreamToDataUri(System.IO.FileStream source, System.IO.FileStream target, string mimeType)
    {
        var header = new byte[1024];
        char[] mimeChars = null;
        if(source == null)
        {
            throw new NullArgumentFault();
        }
        if(!source.CanRead || !source.CanSeek)
        {
            throw new NullArgumentFault();
        }
        if(target == null)
        {
            throw new NullArgumentFault();
        }
        if(!target.CanWrite || !target.CanSeek)
        {
            throw new NullArgumentFault();
        }
        // The upper bound of 1011, which is 1024 - 13, keeps the whole header inside the 1024-byte
        // buffer.
        if(mimeType == null || mimeType == string.Empty || mimeType.Length == 0 || mimeType.Length > (1024 - 13))
        {
            throw new NullArgumentFault();
        }
        try
        {
            header[0] = ((byte)100);
            header[1] = ((byte)97);
            header[2] = ((byte)116);
            header[3] = ((byte)97);
            header[4] = ((byte)58);
            mimeChars = mimeType.ToCharArray();
            // Each char is cast to byte, which keeps only its low eight bits, so a char above 255
            // is written as a different byte.
            for(int i = 0; i < mimeType.Length; i++)
            {
                header[5 + i] = ((byte)mimeChars[(int)i]);
            }
            header[mimeType.Length + 5] = ((byte)59);
            header[mimeType.Length + 6] = ((byte)98);
            header[mimeType.Length + 7] = ((byte)97);
            header[mimeType.Length + 8] = ((byte)115);
            header[mimeType.Length + 9] = ((byte)101);
            header[mimeType.Length + 10] = ((byte)54);
            header[mimeType.Length + 11] = ((byte)52);
            header[mimeType.Length + 12] = ((byte)44);
            // The header goes out first; EncodeStreamToBase64 seeks only the source, so the
            // encoded data follows the header directly in the target.
            target.Write(header, 0, mimeType.Length + 13);
            header = null;
            mimeChars = null;
            return EncodeStreamToBase64(source, target);
        }
        catch(System.Exception)
        {
            header = null;
            mimeChars = null;
            return false;
        }
    }
    
    /// <summary>
    /// Encodes the whole source from offset 0 and writes four output bytes for every three input
    /// bytes at the target's current position. When the length is not a multiple of three, byte 61
    /// pads the final group. It returns true after flushing, including for an empty source, which
    /// writes nothing; any exception returns false and keeps the output already written. For
    /// example, a 7-byte source produces 12 bytes: two full groups, then a final group of two
    /// symbols and two padding bytes.
    /// </summary>
    public static bool EncodeStreamToBase64(System.IO.FileStream source, System.IO.FileStream target)
    {
        // The 12288 input bytes are 4096 groups of three, which exactly fill the 16384-byte output
        // as 4096 groups of four.
        var input = new byte[16384 - 4096];
        var output = new byte[16384];
        int read = 0;
        int groups = 0;
        int triple;
        if(source == null)
        {
            throw new NullArgumentFault();
        }
        if(!source.CanRead || !source.CanSeek)
        {
            throw new NullArgumentFault();
        }
        if(target == null)
        {
            throw new NullArgumentFault();
        }
        if(!target.CanWrite || !target.CanSeek)
        {
            throw new NullArgumentFault();
        }
        try
        {
            // Encoding always restarts at offset 0, wherever the caller left the source.
            source.Seek((long)0, System.IO.SeekOrigin.Begin);
            while((read = source.Read(input, 0, input.Length)) > 0)
            {
                // A full buffer holds a whole number of groups, so it is encoded without a
                // remainder check.
                if(read == (16384 - 4096))
                {
                    for(int i = 0; i < 4096; i++)
                    {
                        // (i << 1) + i is 3i and i << 2 is 4i. The three bytes form a 24-bit value
                        // that is split into four 6-bit indexes, highest bits first; bytes 0x01,
                        // 0x02, 0x03 give 0x010203, whose indexes are 0, 16, 8 and 3.
                        triple = ((int)input[(i << 1) + i]) << 16 | ((int)input[(i << 1) + i + 1]) << 8 | ((int)input[(i << 1) + i + 2]);
                        output[i << 2] = ((byte)encodeTable[(triple >> 18) & 63]);
                        output[(i << 2) + 1] = ((byte)encodeTable[(triple >> 12) & 63]);
                        output[(i << 2) + 2] = ((byte)encodeTable[(triple >> 6) & 63]);
                        output[(i << 2) + 3] = ((byte)encodeTable[triple & 63]);
                    }
                    target.Write(output, 0, 4096 << 2);
                }
                else
                {
                    // A short read is encoded in whole groups only. The one or two leftover bytes
                    // are put back by seeking, so the next read starts with them; with read = 8,
                    // groups is 2, six bytes are encoded and the position moves back by 2.
                    groups = read / 3;
                    if(groups > 0)
                    {
                        for(int i = 0; i < groups; i++)
                        {
                            triple = ((int)input[(i << 1) + i]) << 16 | ((int)input[(i << 1) + i + 1]) << 8 | ((int)input[(i << 1) + i + 2]);
                            output[i << 2] = ((byte)encodeTable[(triple >> 18) & 63]);
                            output[(i << 2) + 1] = ((byte)encodeTable[(triple >> 12) & 63]);
                            output[(i << 2) + 2] = ((byte)encodeTable[(triple >> 6) & 63]);
                            output[(i << 2) + 3] = ((byte)encodeTable[triple & 63]);
                        }
                        target.Write(output, 0, groups << 2);
                        if((read - ((groups << 1) + groups)) > 0)
                        {
                            source.Seek((long)((groups << 1) + groups - read), System.IO.SeekOrigin.Current);
                        }
                    }
                    else
                    {
                        // Fewer than three bytes came back, which ends the data. One byte gives
                        // two symbols and two padding bytes, two bytes give three symbols and one
                        // padding byte, and the loop stops.
                        if(read == 1)
                        {
                            output[0] = ((byte)encodeTable[(int)((input[0] >> 2) & 63)]);
                            // With one byte, its low two bits become the top of the second index;
                            // 0xFF gives the indexes 63 and 48.
                            output[1] = ((byte)encodeTable[(byte)((((uint)((byte)(input[0] & 3))) << 4) & 63)]);
                            output[2] = ((byte)61);
                            output[3] = ((byte)61);
                        }
                        else
                        {
                            output[0] = ((byte)encodeTable[(int)((input[0] >> 2) & 63)]);
                            // With two bytes, the second index takes two bits of the first byte
                            // and four of the second, and the third index takes the second byte's
                            // low four bits shifted up by two; 0xFF, 0xFF gives 63, 63 and 60.
                            output[1] = ((byte)encodeTable[(byte)(((uint)((byte)(((input[0] & 3) << 4) | ((input[1] >> 4) & 15)))) & 63)]);
                            output[2] = ((byte)encodeTable[(byte)(((uint)((byte)((input[1] & 15) << 2))) & 63)]);
                            output[3] = ((byte)61);
                        }
                        target.Write(output, 0, 4);
                        break;
                    }
                }
            }
            target.Flush();
            return true;
        }
        catch(System.Exception)
        {
            return false;
        }
    }
    
    /// <summary>
    /// Decodes sourcePath into the stream from CursorCatalog.c, with the same truncate-and-cleanup
    /// handling as the encode wrappers. The paths are not checked first: a null or empty sourcePath
    /// makes the FileStream constructor throw, and the catch turns that into false.
    /// </summary>
    public static bool DecodeFileFromBase64(string sourcePath, ref string targetPath, bool overwrite, bool exclusive)
    {
        System.IO.FileStream source = null;
        System.IO.FileStream target = null;
        bool result = false;
        try
        {
            source = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            target = CursorCatalog.c(ref targetPath, false, overwrite, exclusive);
            if(target == null)
            {
                return false;
            }
            result = DecodeStreamFromBase64(source, target);
            if(source != null)
            {
                try
                {
                    source.Close();
                    source = null;
                }
                catch(System.Exception)
                {
                }
            }
            if(target != null)
            {
                if(!result)
                {
                    target.SetLength((long)0);
                }
                target.Flush();
                target.Close();
                target = null;
                if(!result)
                {
                    CursorCatalog.i(targetPath);
                }
            }
            return result;
        }
        catch(System.Exception)
        {
            if(source != null)
            {
                try
                {
                    source.Close();
                    source = null;
                }
                catch(System.Exception)
                {
                }
            }
            if(target != null)
            {
                try
                {
                    target.SetLength((long)0);
                    target.Flush();
                    target.Close();
                    target = null;
                    CursorCatalog.i(targetPath);
                }
                catch(System.Exception)
                {
                    target = null;
                    CursorCatalog.i(targetPath);
                }
            }
            return false;
        }
    }
    
    /// <summary>
    /// Decodes from the source's current position, so the source must already be positioned at the
    /// first encoded byte; unlike the encoder, it does not seek to the start. Each group of four
    /// input bytes is mapped through decodeTable and packed back into three bytes. Any byte that
    /// maps to 255, or padding anywhere but the last group of a read, returns false. A valid group
    /// with padding ends decoding with true at once, so bytes after it are never read.
    /// </summary>
    public static bool DecodeStreamFromBase64(System.IO.FileStream source, System.IO.FileStream target)
    {
        // The 16384 input bytes are 4096 groups of four, which decode to at most 12288 output
        // bytes.
        var output = new byte[16384 - 4096];
        var input = new byte[16384];
        int read = 0;
        int groups = 0;
        int triple;
        byte sextet0 = ((byte)0);
        byte sextet1 = ((byte)0);
        byte sextet2 = ((byte)0);
        byte sextet3 = ((byte)0);
        if(source == null)
        {
            throw new NullArgumentFault();
        }
        if(!source.CanRead || !source.CanSeek)
        {
            throw new NullArgumentFault();
        }
        if(target == null)
        {
            throw new NullArgumentFault();
        }
        if(!target.CanWrite || !target.CanSeek)
        {
            throw new NullArgumentFault();
        }
        try
        {
            while((read = source.Read(input, 0, input.Length)) > 0)
            {
                if(read == 16384)
                {
                    for(int i = 0; i < 4096; i++)
                    {
                        sextet0 = ((byte)decodeTable[(int)input[i << 2]]);
                        sextet1 = ((byte)decodeTable[(int)input[(i << 2) + 1]]);
                        sextet2 = ((byte)decodeTable[(int)input[(i << 2) + 2]]);
                        sextet3 = ((byte)decodeTable[(int)input[(i << 2) + 3]]);
                        // All four values below 64 means four data symbols, and the group packs
                        // back into 24 bits, the reverse of the encoder's split.
                        if(sextet0 < 64 && sextet1 < 64 && sextet2 < 64 && sextet3 < 64)
                        {
                            triple = ((int)sextet0) << 18 | ((int)sextet1) << 12 | ((int)sextet2) << 6 | (int)sextet3;
                            output[(i << 1) + i] = ((byte)((triple >> 16) & 255));
                            output[(i << 1) + i + 1] = ((byte)((triple >> 8) & 255));
                            output[(i << 1) + i + 2] = ((byte)(triple & 255));
                        }
                        else
                        {
                            // A group that holds padding (64) or an invalid byte (255) is accepted
                            // only as the last group of a full buffer, i == 4095.
                            if(i != 4095)
                            {
                                return false;
                            }
                            // The first two positions must always be symbols, because even one
                            // output byte needs their 12 bits.
                            if(sextet0 >= 64 || sextet1 >= 64)
                            {
                                return false;
                            }
                            // If the third position is a symbol, the fourth must be padding and
                            // the third's low two bits must be zero, since they carry no data. Two
                            // bytes come out, so 3 * 4095 + 2 = 12287 bytes are written and
                            // decoding stops.
                            if(sextet2 < 64)
                            {
                                if(sextet3 != 64)
                                {
                                    return false;
                                }
                                if((sextet2 & 3) != 0)
                                {
                                    return false;
                                }
                                output[(i << 1) + i] = ((byte)((sextet0 << 2) | ((sextet1 >> 4) & 3)));
                                output[(i << 1) + i + 1] = ((byte)(((sextet1 & 15) << 4) | ((sextet2 >> 2) & 15)));
                                target.Write(output, 0, (16384 - 4096) - 1);
                                target.Flush();
                                return true;
                            }
                            else
                            {
                                // With two padding bytes, the second symbol's low four bits must
                                // be zero and one byte comes out, so 12286 bytes are written. With
                                // sextet0 = 16 and sextet1 = 16, that byte is (16 << 2) | ((16 >>
                                // 4) & 3) = 65.
                                if(sextet2 != 64 || sextet3 != 64)
                                {
                                    return false;
                                }
                                if((sextet1 & 15) != 0)
                                {
                                    return false;
                                }
                                output[(i << 1) + i] = ((byte)((sextet0 << 2) | ((sextet1 >> 4) & 3)));
                                target.Write(output, 0, (16384 - 4096) - 2);
                                target.Flush();
                                return true;
                            }
                        }
                    }
                    // No padding was seen, so all 12288 bytes are written and the loop reads the
                    // next 16384.
                    target.Write(output, 0, 16384 - 4096);
                }
                else
                {
                    // A short read is decoded in whole groups of four, with groups = read / 4;
                    // read = 10 gives 2 groups and 6 output bytes.
                    groups = read >> 2;
                    if(groups > 0)
                    {
                        int i;
                        for(i = 0; i < groups; i++)
                        {
                            sextet0 = ((byte)decodeTable[(int)input[i << 2]]);
                            sextet1 = ((byte)decodeTable[(int)input[(i << 2) + 1]]);
                            sextet2 = ((byte)decodeTable[(int)input[(i << 2) + 2]]);
                            sextet3 = ((byte)decodeTable[(int)input[(i << 2) + 3]]);
                            if(sextet0 < 64 && sextet1 < 64 && sextet2 < 64 && sextet3 < 64)
                            {
                                triple = ((int)sextet0) << 18 | ((int)sextet1) << 12 | ((int)sextet2) << 6 | (int)sextet3;
                                output[(i << 1) + i] = ((byte)((triple >> 16) & 255));
                                output[(i << 1) + i + 1] = ((byte)((triple >> 8) & 255));
                                output[(i << 1) + i + 2] = ((byte)(triple & 255));
                            }
                            else
                            {
                                // Same padding rules as the full-buffer case, with groups - 1 as
                                // the last group index and output lengths of 3 * groups - 1 or 3 *
                                // groups - 2.
                                if(i != groups - 1)
                                {
                                    return false;
                                }
                                if(sextet0 >= 64 || sextet1 >= 64)
                                {
                                    return false;
                                }
                                if(sextet2 < 64)
                                {
                                    if(sextet3 != 64)
                                    {
                                        return false;
                                    }
                                    if((sextet2 & 3) != 0)
                                    {
                                        return false;
                                    }
                                    output[(i << 1) + i] = ((byte)((sextet0 << 2) | ((sextet1 >> 4) & 3)));
                                    output[(i << 1) + i + 1] = ((byte)(((sextet1 & 15) << 4) | ((sextet2 >> 2) & 15)));
                                    target.Write(output, 0, (groups << 1) + groups - 1);
                                    target.Flush();
                                    return true;
                                }
                                else
                                {
                                    if(sextet2 != 64 || sextet3 != 64)
                                    {
                                        return false;
                                    }
                                    if((sextet1 & 15) != 0)
                                    {
                                        return false;
                                    }
                                    output[(i << 1) + i] = ((byte)((sextet0 << 2) | ((sextet1 >> 4) & 3)));
                                    target.Write(output, 0, (groups << 1) + groups - 2);
                                    target.Flush();
                                    return true;
                                }
                            }
                        }
                        target.Write(output, 0, (groups << 1) + groups);
                    }
                    else
                    {
                        // A read of one to three bytes holds no whole group and fails the decode.
                        return false;
                    }
                }
            }
            // Reaching the end of the source without padding returns true, including when nothing
            // was read at all.
            target.Flush();
            return true;
        }
        catch(System.Exception)
        {
            return false;
        }
    }
    
    /// <summary>
    /// Searches the source from its current position for the same five prefix bytes and eight
    /// suffix bytes that EncodeStreamToDataUri writes, with one of supportedMimeTypes between them.
    /// On a match it stores that MIME type, sets dataOffset to the absolute position of the first
    /// byte after the header and returns true. Otherwise it returns false and leaves both ref
    /// arguments untouched. The source position is not restored in either case. A header for
    /// "image/png" at offset 0 gives dataOffset = 0 + 5 + 9 + 8 = 22.
    /// </summary>
    public static bool ReadDataUriHeader(System.IO.FileStream source, ref string mimeType, ref long dataOffset)
    {
        var buffer = new byte[16384];
        int read = 0;
        char[] mimeChars = null;
        bool matches = true;
        int mimeLength = 0;
        bool headerFound;
        if(source == null)
        {
            throw new NullArgumentFault();
        }
        if(!source.CanRead || !source.CanSeek)
        {
            throw new NullArgumentFault();
        }
        try
        {
            while((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // A read of five bytes or fewer cannot hold the prefix plus anything after it, so
                // the search ends with false; reaching the end of the source ends it the same way.
                if(read <= 5)
                {
                    return false;
                }
                headerFound = false;
                int i;
                // Only start positions 0 to read - 6 are tested, so a prefix match always has at
                // least one byte after it in the buffer.
                for(i = 0; i < read - 5; i++)
                {
                    if(buffer[i] == ((byte)100) && buffer[i + 1] == ((byte)97) && buffer[i + 2] == ((byte)116) && buffer[i + 3] == ((byte)97) && buffer[i + 4] == ((byte)58))
                    {
                        // The stream is rewound to the prefix and read again so that the prefix
                        // sits at buffer[0], which the comparisons below assume. After a read the
                        // position is P, so seeking by i - read lands on P - read + i, the
                        // prefix's offset in the file.
                        if(i != 0)
                        {
                            source.Seek((long)(-read + i), System.IO.SeekOrigin.Current);
                            read = source.Read(buffer, 0, buffer.Length);
                        }
                        int m;
                        for(m = 0; m < supportedMimeTypes.Length; m++)
                        {
                            // Length guard: the MIME bytes and the eight suffix bytes must lie
                            // inside the bytes just read; for a 9-char type this requires read >
                            // 22.
                            if(read - 5 > supportedMimeTypes[(int)m].Length + 8)
                            {
                                mimeChars = supportedMimeTypes[(int)m].ToCharArray();
                                matches = true;
                                int k;
                                for(k = 0; k < mimeChars.Length; k++)
                                {
                                    if(buffer[5 + k] != ((byte)mimeChars[(int)k]))
                                    {
                                        matches = false;
                                        break;
                                    }
                                }
                                if(matches)
                                {
                                    mimeLength = mimeChars.Length;
                                    if(buffer[5 + mimeLength] == ((byte)59) && buffer[5 + mimeLength + 1] == ((byte)98) && buffer[5 + mimeLength + 2] == ((byte)97) && buffer[5 + mimeLength + 3] == ((byte)115) && buffer[5 + mimeLength + 4] == ((byte)101) && buffer[5 + mimeLength + 5] == ((byte)54) && buffer[5 + mimeLength + 6] == ((byte)52) && buffer[5 + mimeLength + 7] == ((byte)44))
                                    {
                                        mimeType = supportedMimeTypes[(int)m];
                                        // source.Position - read is the file offset of buffer[0],
                                        // where the prefix sits. Adding the 13 fixed bytes and the
                                        // MIME length gives the payload's offset.
                                        dataOffset = source.Position - read + 5 + mimeLength + 8;
                                        return true;
                                    }
                                }
                            }
                        }
                        // No supported type followed this prefix, so the position moves to one
                        // byte past the prefix start and the next read resumes the scan just after
                        // it.
                        source.Seek((long)(-read + 1), System.IO.SeekOrigin.Current);
                        headerFound = true;
                        break;
                    }
                }
                if(!headerFound)
                {
                    // No prefix in this buffer: the position steps back four bytes, so the next
                    // read overlaps the tail of this one.
                    source.Seek((long)(-4), System.IO.SeekOrigin.Current);
                }
            }
            return false;
        }
        catch(System.Exception)
        {
            return false;
        }
    }
}

sealed partial class EmbeddedResourceIndex
{
    /// <summary>
    /// Set once by the static constructor; ExtractResource reopens resource streams through it.
    /// </summary>
    private static System.Reflection.Assembly assembly;
    
    /// <summary>
    /// Names of the manifest resources that yielded at least one entry. It is never null after the
    /// static constructor and is empty when none did.
    /// </summary>
    private static string[] resourceNames;
    
    /// <summary>
    /// entryNames[i], entryOffsets[i] and entryLengths[i] describe the entries found in
    /// resourceNames[i]; the four arrays share indexes. The three entry arrays are null whenever
    /// resourceNames is empty.
    /// </summary>
    private static string[][] entryNames;
    
    /// <summary>
    /// Start of each entry's bytes, counted from the beginning of its resource stream, which is
    /// where ExtractResource starts reading.
    /// </summary>
    private static uint[][] entryOffsets;
    
    /// <summary>
    /// Byte count of each entry, paired index by index with entryOffsets.
    /// </summary>
    private static uint[][] entryLengths;
    
    private static byte[] resourceSignature;
    
    /// <summary>
    /// Runs once before the class is first used. It lists the assembly's manifest resources and
    /// passes each stream to dcd, which returns entry names and fills lengths and offsets through
    /// its ref arguments. It then keeps only the resources that have entries. A resource that
    /// cannot be opened or read gets empty arrays and is dropped in the compaction step. A failure
    /// while listing the resources leaves the index empty instead of throwing.
    /// </summary>
    static EmbeddedResourceIndex()
    {
        assembly = null;
        resourceNames = null;
        entryNames = null;
        entryOffsets = null;
        entryLengths = null;
        resourceSignature = new byte[]{80, 65, 68, 80, 65, 68, 80};
        System.IO.Stream stream = null;
        uint count;
        try
        {
            assembly = System.Reflection.Assembly.GetExecutingAssembly();
            resourceNames = assembly.GetManifestResourceNames();
        }
        catch(System.Exception)
        {
        }
        // Either the listing failed or there are no resources; the entry arrays stay null, and
        // HasResource checks resourceNames.Length before touching them.
        if(resourceNames == null || resourceNames.Length == 0)
        {
            resourceNames = new string[]{};
            return;
        }
        entryNames = new string[resourceNames.Length][];
        entryOffsets = new uint[resourceNames.Length][];
        entryLengths = new uint[resourceNames.Length][];
        for(int index = 0; index < resourceNames.Length; index++)
        {
            try
            {
                stream = assembly.GetManifestResourceStream(resourceNames[(int)index]);
                if(stream == null)
                {
                    entryNames[(int)index] = new string[]{};
                    entryOffsets[(int)index] = new uint[]{};
                    entryLengths[(int)index] = new uint[]{};
                    continue;
                }
                // dcd's return value becomes the names; the lengths ref argument comes first and
                // the offsets second, both filling the slot at the same index.
                entryNames[(int)index] = dcd(stream, ref entryLengths[(int)index], ref entryOffsets[(int)index]);
                if(stream != null)
                {
                    try
                    {
                        stream.Close();
                        stream = null;
                    }
                    catch(System.Exception)
                    {
                        stream = null;
                    }
                }
            }
            catch(System.Exception)
            {
                entryNames[(int)index] = new string[]{};
                entryOffsets[(int)index] = new uint[]{};
                entryLengths[(int)index] = new uint[]{};
                if(stream != null)
                {
                    try
                    {
                        stream.Close();
                        stream = null;
                    }
                    catch(System.Exception)
                    {
                        stream = null;
                    }
                }
            }
        }
        
        // Counts the resources that yielded entries, to decide whether compaction is needed.
        count = (uint)0;
        for(int index = 0; index < resourceNames.Length; index++)
        {
            if(entryNames[(int)index].Length > 0)
            {
                count++;
            }
        }
        // Nothing to drop when every resource has entries.
        if((long)count == resourceNames.Length)
        {
            return;
        }
        if(count == 0)
        {
            resourceNames = new string[]{};
            entryNames = null;
            entryOffsets = null;
            entryLengths = null;
            return;
        }
        // Copies the kept rows into arrays sized to count, keeping the original order, so index k
        // in all four arrays still refers to one resource. If only resources 0 and 2 of three have
        // entries, the result has two rows holding those two.
        string[] oldNames = resourceNames;
        string[][] oldEntries = entryNames;
        uint[][] oldOffsets = entryOffsets;
        uint[][] oldLengths = entryLengths;
        resourceNames = new string[(long)count];
        entryNames = new string[(long)count][];
        entryOffsets = new uint[(long)count][];
        entryLengths = new uint[(long)count][];
        count = (uint)0;
        for(int index = 0; index < oldNames.Length; index++)
        {
            if(oldEntries[(int)index].Length > 0)
            {
                resourceNames[(int)count] = oldNames[(int)index];
                entryNames[(int)count] = oldEntries[(int)index];
                entryOffsets[(int)count] = oldOffsets[(int)index];
                entryLengths[(int)count] = oldLengths[(int)index];
                count++;
            }
        }
        oldNames = null;
        oldEntries = null;
        oldOffsets = null;
        oldLengths = null;
    }
    
    /// <summary>
    /// Linear search over every entry of every resource, returning true at the first name that
    /// compares equal. A null or empty name throws NullArgumentFault. String.CompareTo is
    /// culture-sensitive, so equality follows the current culture's comparison rules rather than
    /// ordinal comparison.
    /// </summary>
    internal static bool HasResource(string name)
    {
        if(name == null || name == string.Empty)
        {
            throw new NullArgumentFault();
        }
        // With no resources entryNames is null, and this returns before the loops.
        if(resourceNames.Length == 0)
        {
            return false;
        }
        for(int i = 0; i < resourceNames.Length; i++)
        {
            for(int j = 0; j < entryNames[(int)i].Length; j++)
            {
                if(entryNames[(int)i][(int)j].CompareTo(name) == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Writes the bytes of the first entry called name to targetPath, returning true once the
    /// target has been written and closed. A null or empty name, or one not in the index, throws
    /// NullArgumentFault through the HasResource check. The resource is read from its start into a
    /// buffer of offset + length bytes and only the entry's slice is written: offset 32 with length
    /// 100 reads 132 bytes and writes data[32] to data[131].
    /// </summary>
    internal static bool ExtractResource(string name, string targetPath)
    {
        System.IO.FileStream target = null;
        System.IO.Stream stream = null;
        string path = string.Empty;
        byte[] data = null;
        System.Exception fault = null;
        if(!HasResource(name))
        {
            throw new NullArgumentFault();
        }
        for(int i = 0; i < resourceNames.Length; i++)
        {
            for(int j = 0; j < entryNames[(int)i].Length; j++)
            {
                if(entryNames[(int)i][(int)j].CompareTo(name) == 0)
                {
                    // CursorCatalog.c takes the path by ref; the value in path after that call is
                    // what the later CursorCatalog.i calls receive.
                    path = targetPath;
                    try
                    {
                        try
                        {
                            stream = assembly.GetManifestResourceStream(resourceNames[(int)i]);
                            if(stream == null)
                            {
                                return false;
                            }
                            // Reading starts at offset 0, so the offsets from dcd are positions
                            // counted from the start of the resource.
                            stream.Seek((long)0, System.IO.SeekOrigin.Begin);
                            data = new byte[(long)(entryOffsets[(int)i][(int)j] + entryLengths[(int)i][(int)j])];
                            stream.Read(data, 0, data.Length);
                            try
                            {
                                stream.Close();
                                stream = null;
                            }
                            catch(System.Exception)
                            {
                                stream = null;
                            }
                        }
                        catch(System.Exception readError)
                        {
                            // A read failure is wrapped in ObjectFault, with the close error added
                            // when closing also fails, and is rethrown to the outer catch.
                            fault = new ObjectFault(readError);
                            if(stream != null)
                            {
                                try
                                {
                                    stream.Close();
                                    stream = null;
                                }
                                catch(System.Exception closeError)
                                {
                                    fault = new ObjectFault(closeError, readError);
                                    stream = null;
                                }
                            }
                            if(data != null)
                            {
                                data = null;
                            }
                            throw fault;
                        }
                        // Called with overwrite true and exclusive false, in the same argument
                        // positions the Base64DataUri wrappers use.
                        target = CursorCatalog.c(ref path, false, true, false);
                        if(target == null)
                        {
                            data = null;
                            return false;
                        }
                        target.Seek((long)0, System.IO.SeekOrigin.Begin);
                        target.Write(data, (int)entryOffsets[(int)i][(int)j], (int)entryLengths[(int)i][(int)j]);
                        target.Flush();
                        try
                        {
                            target.Close();
                            target = null;
                            return true;
                        }
                        catch(System.Exception)
                        {
                            target = null;
                            CursorCatalog.i(path);
                            return false;
                        }
                    }
                    catch(System.Exception)
                    {
                        data = null;
                        if(target != null)
                        {
                            try
                            {
                                target.Close();
                                target = null;
                                CursorCatalog.i(path);
                                return false;
                            }
                            catch(System.Exception)
                            {
                                target = null;
                                CursorCatalog.i(path);
                                return false;
                            }
                        }
                    }
                }
            }
        }
        // Reached only when every matching entry failed before its target was opened, since
        // HasResource guaranteed at least one match.
        throw new InvalidStateFault();
    }
}

/// <summary>
/// Turns a list of files into generated C# text whose arrays hold the files' lengths, their offsets
/// in a packed blob, and the blob itself in chunks of up to 65536 bytes.
/// </summary>
sealed class ResourceSourceWriter
{
    /// <summary>
    /// In the first pass, packs the files into a temporary stream from CursorCatalog.ecv, each file
    /// starting at a multiple of 16. In the second pass, writes the generated text to the stream
    /// that CursorCatalog.c returns for targetPath. It returns false if a file is missing, a stream
    /// cannot be obtained or an error occurs; bad arguments throw NullArgumentFault. targetPath is
    /// passed by ref to CursorCatalog.c, so the caller sees any value that call leaves in it.
    /// </summary>
    internal static bool WriteEmbeddedDataSource(string[] files, ref string targetPath)
    {
        long[][] layout = null;
        byte[] buffer = null;
        char[] text = null;
        int read = 0;
        System.IO.FileStream source = null;
        System.IO.FileStream target = null;
        string tempPath = string.Empty;
        int chunkCount = 0;
        ChunkedTextWriter writer = null;
        if(files == null || files.Length == 0)
        {
            throw new NullArgumentFault();
        }
        if(targetPath == null || targetPath == string.Empty)
        {
            throw new NullArgumentFault();
        }
        // Every file is checked first, so a missing one returns false before any stream is
        // created.
        for(int i = 0; i < files.Length; i++)
        {
            if(!System.IO.File.Exists(files[(int)i]))
            {
                return false;
            }
        }
        buffer = new byte[1024 * 1024 * 2];
        // layout[0] holds each file's length and layout[1] its offset in the packed stream.
        layout = new long[2][];
        layout[0] = new long[files.Length];
        layout[1] = new long[files.Length];
        int fileIndex;
        try
        {
            target = CursorCatalog.ecv(ref tempPath, ".data", true);
            if(target == null)
            {
                return false;
            }
            for (fileIndex = 0; fileIndex < files.Length; fileIndex ++)
            {
                try
                {
                    source = CursorCatalog.f(files[(int)fileIndex]);
                    source.Seek((long)0, System.IO.SeekOrigin.End);
                    layout[0][fileIndex] = source.Position;
                    source.Seek((long)0, System.IO.SeekOrigin.Begin);
                    if(fileIndex > 0)
                    {
                        // Each offset is the previous offset plus the previous length rounded up
                        // to a multiple of 16; with lengths 20 and 5, the offsets are 0 and 32,
                        // because 20 rounds up to 32.
                        layout[1][fileIndex] = layout[1][fileIndex - 1] + (layout[0][fileIndex - 1] > ((layout[0][fileIndex - 1] >> 4) << 4) ? ((layout[0][fileIndex - 1] >> 4) + 1) << 4 : layout[0][fileIndex - 1]);
                    }
                    else
                    {
                        layout[1][fileIndex] = (long)0;
                    }
                    while((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                    }
                    // Pads the copy up to the next 16-byte boundary with bytes from the front of
                    // buffer (12 of them for a 20-byte file), so the next file starts at its
                    // computed offset.
                    if(layout[0][fileIndex] > ((layout[0][fileIndex] >> 4) << 4))
                    {
                        target.Write(buffer, 0, (int)((((layout[0][fileIndex] >> 4) + 1) << 4) - layout[0][fileIndex]));
                    }
                    source.Close();
                    source = null;
                }
                catch(System.Exception)
                {
                    // A failure on one file abandons the whole temporary stream: it is truncated
                    // and closed, and its path goes to CursorCatalog.i.
                    if(source != null)
                    {
                        try
                        {
                            source.Close();
                            source = null;
                        }
                        catch(System.Exception)
                        {
                        }
                    }
                    try
                    {
                        target.SetLength((long)0);
                        target.Flush();
                        target.Close();
                        target = null;
                        CursorCatalog.i(tempPath);
                    }
                    catch(System.Exception)
                    {
                        target = null;
                        CursorCatalog.i(tempPath);
                    }
                    return false;
                }
            }
        }
        catch(System.Exception)
        {
            return false;
        }
        try
        {
            // The temporary stream becomes the input for the second pass and is read back from its
            // start.
            source = target;
            target = null;
            source.Seek((long)0, System.IO.SeekOrigin.Begin);
            target = CursorCatalog.c(ref targetPath, false, true, false);
            if(target == null)
            {
                try
                {
                    source.SetLength((long)0);
                    source.Flush();
                    source.Close();
                    source = null;
                    CursorCatalog.i(tempPath);
                }
                catch(System.Exception)
                {
                    source = null;
                    CursorCatalog.i(tempPath);
                }
                return false;
            }
            // chunkCount is the padded total size divided by 65536, and the next line adds one
            // when there is a remainder. A padded total of 70000 gives 1 here, then 2 because
            // 65536 < 70000.
            chunkCount = (int)((uint)((layout[1][files.Length - 1] + (layout[0][files.Length - 1] > ((layout[0][files.Length - 1] >> 4) << 4) ? ((layout[0][files.Length - 1] >> 4) + 1) << 4 : layout[0][files.Length - 1])) >> 16));
            chunkCount = (chunkCount << 16) < (layout[1][files.Length - 1] + (layout[0][files.Length - 1] > ((layout[0][files.Length - 1] >> 4) << 4) ? ((layout[0][files.Length - 1] >> 4) + 1) << 4 : layout[0][files.Length - 1])) ? chunkCount + 1 : chunkCount;
            writer = new ChunkedTextWriter(1024 * 1024, 1);
            // The text is built in three steps: the lengths array, then the offsets array, then
            // the jagged array with chunkCount slots, each statement followed by writer.f().
            writer.o("serializabled_info_lengths = new int[] { ");
            for(int i = 0; i < layout[0].Length; i++)
            {
                writer.o(layout[0][i].ToString());
                if((i + 1) != layout[0].Length)
                {
                    writer.o(",");
                }
                // Checked after each number: when the low ten bits of writer.dpx() are 1019 or
                // more, five spaces and writer.f() are emitted. Subtraction binds tighter than &,
                // so the mask is 1023.
                if((writer.dpx() & 1024 - 1) >= (1024 - 5))
                {
                    writer.o("     ");
                    writer.f();
                }
            }
            writer.o(" };");
            writer.f();
            writer.o("serializabled_info_offsets = new int[] { ");
            for(int i = 0; i < layout[1].Length; i++)
            {
                writer.o(layout[1][i].ToString());
                if((i + 1) != layout[1].Length)
                {
                    writer.o(",");
                }
                if((writer.dpx() & 1024 - 1) >= (1024 - 5))
                {
                    writer.o("     ");
                    writer.f();
                }
            }
            writer.o(" };");
            writer.f();
            writer.o("byte[][] real_data_arrays = new byte[");
            writer.o(chunkCount.ToString());
            writer.o("][];");
            writer.f();
            // The chars from writer.dqg() are narrowed to bytes in buffer, reusing the 2 MiB
            // array. Text longer than buffer would throw, and the catch would turn that into
            // false.
            text = writer.dqg();
            writer.h();
            for(int i = 0; i < text.Length; i++)
            {
                buffer[i] = ((byte)text[(int)i]);
            }
            target.Write(buffer, 0, text.Length);
            text = null;
            // One generated array per 65536-byte chunk of the packed stream; the last read may
            // return fewer bytes.
            for(int chunk = 0; chunk < chunkCount; chunk++)
            {
                writer.o("real_data_arrays[");
                writer.o(chunk.ToString());
                writer.o("] = new byte[] { ");

                // The chunk's bytes are all turned into text before that text overwrites buffer
                // below, so this order must be kept.
                read = source.Read(buffer, 0, 65535 + 1);
                for(int i = 0; i < read; i++)
                {
                    writer.o(buffer[(int)i].ToString());
                    if((i + 1) != read)
                    {
                        writer.o(",");
                    }
                    if((writer.dpx() & 1024 - 1) >= (1024 - 5))
                    {
                        writer.o("     ");
                        writer.f();
                    }
                }
                writer.o(" };");
                writer.f();
                text = writer.dqg();
                writer.h();
                for(int i = 0; i < text.Length; i++)
                {
                    buffer[i] = ((byte)text[(int)i]);
                }
                target.Write(buffer, 0, text.Length);
                text = null;
            }
            try
            {
                // The temporary stream is truncated and its path passed to CursorCatalog.i on
                // success too; an error here does not change the true result.
                source.SetLength((long)0);
                source.Flush();
                source.Close();
                source = null;
                CursorCatalog.i(tempPath);
            }
            catch(System.Exception)
            {
                source = null;
                CursorCatalog.i(tempPath);
            }
            target.Flush();
            target.Close();
            target = null;
            return true;
        }
        catch(System.Exception)
        {
            // On any failure in the second pass both streams are truncated and released, and the
            // paths go to CursorCatalog.i: tempPath for the source and targetPath for the target.
            if(source != null)
            {
                try
                {
                    source.SetLength((long)0);
                    source.Flush();
                    source.Close();
                    source = null;
                    CursorCatalog.i(tempPath);
                }
                catch(System.Exception)
                {
                    source = null;
                    CursorCatalog.i(tempPath);
                }
            }
            if(target != null)
            {
                try
                {
                    target.SetLength((long)0);
                    target.Flush();
                    target.Close();
                    target = null;
                    CursorCatalog.i(targetPath);
                }
                catch(System.Exception)
                {
                    target = null;
                    CursorCatalog.i(targetPath);
                }
            }
            return false;
        }
    }
}
