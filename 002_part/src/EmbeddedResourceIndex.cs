/// <summary>
/// Builds one table, per process, of the named entries stored inside the executing assembly's
/// manifest resources, and lets callers test for an entry by name or copy its bytes into a new
/// file. The static constructor parses each resource with ParseIndex, which checks a binary index
/// format and returns entry names plus absolute content offsets and lengths. A resource that fails
/// or has no entries is dropped. The result lives in parallel static arrays indexed by resource,
/// then by entry. ContainsEntry and ExtractEntryTo walk those arrays in the same order, and
/// ExtractEntryTo reopens the resource to copy an entry's bytes.
/// </summary>
internal sealed class EmbeddedResourceIndex
{
    /// <summary>
    /// Kept so ExtractEntryTo can reopen the same resources later.
    /// </summary>
    private static System.Reflection.Assembly ResourceAssembly;
    /// <summary>
    /// Never null after the static constructor; when it is empty the three entry arrays may be
    /// null, so readers must check its length first.
    /// </summary>
    private static string[] ResourceNames;
    /// <summary>
    /// EntryNames[i][j], EntryOffsets[i][j] and EntryLengths[i][j] together describe entry j of
    /// resource ResourceNames[i].
    /// </summary>
    private static string[][] EntryNames;
    /// <summary>
    /// The absolute byte offset of each entry's content within its resource stream, past the
    /// entry's 5-byte record header.
    /// </summary>
    private static uint[][] EntryOffsets;
    /// <summary>
    /// The content length in bytes, read from the entry's record header and checked to end inside
    /// the resource.
    /// </summary>
    private static uint[][] EntryLengths;
    /// <summary>
    /// ParseIndex compares the alignment bytes before the entry tables with the first padLength
    /// bytes of this array; seven bytes cover the largest possible pad.
    /// </summary>
    private static byte[] AlignmentPadding;

    /// <summary>
    /// Exceptions while listing, opening or parsing resources are caught, so one broken resource is
    /// left out of the index instead of failing the type's initialisation.
    /// </summary>
    static EmbeddedResourceIndex()
    {
        System.IO.Stream stream = null;
        uint keptCount = 0;
        string[] oldResourceNames = new string[0];
        string[][] oldEntryNames = null;
        uint[][] oldEntryOffsets = null;
        uint[][] oldEntryLengths = null;

        AlignmentPadding = new byte[] { 80, 65, 68, 80, 65, 68, 80 };

        try
        {
            ResourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            ResourceNames = ResourceAssembly.GetManifestResourceNames();
        }
        catch (System.Exception)
        {
            ;
        }
        // With no resources the entry arrays stay null; ContainsEntry checks ResourceNames.Length
        // first and so never touches them.
        if (ResourceNames == null || ResourceNames.Length == 0)
        {
            ResourceNames = new string[0];
            return;
        }

        EntryNames = new string[ResourceNames.Length][];
        EntryOffsets = new uint[ResourceNames.Length][];
        EntryLengths = new uint[ResourceNames.Length][];

        for (int resourceIndex = 0; resourceIndex < ResourceNames.Length; resourceIndex++)
        {
            try
            {
                stream = ResourceAssembly.GetManifestResourceStream(ResourceNames[resourceIndex]);
                // Empty arrays keep the three tables parallel for a resource that cannot be
                // opened, and the counting pass below treats it as having no entries.
                if (stream == null)
                {
                    EntryNames[resourceIndex] = new string[0];
                    EntryOffsets[resourceIndex] = new uint[0];
                    EntryLengths[resourceIndex] = new uint[0];
                    continue;
                }

                // ParseIndex returns the names and fills this resource's lengths and offsets
                // through its ref parameters, in that order.
                EntryNames[resourceIndex] = ParseIndex(stream, ref EntryLengths[resourceIndex], ref EntryOffsets[resourceIndex]);

                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                        stream.Dispose();
                        stream = null;
                    }
                    catch (System.Exception)
                    {
                        stream = null;
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception from opening or parsing leaves this resource with empty entries,
                // so it is dropped below.
                EntryNames[resourceIndex] = new string[0];
                EntryOffsets[resourceIndex] = new uint[0];
                EntryLengths[resourceIndex] = new uint[0];
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                        stream.Dispose();
                        stream = null;
                    }
                    catch (System.Exception)
                    {
                        stream = null;
                    }
                }
            }
        }

        // Only resources with at least one entry are kept; afterwards every remaining
        // ResourceNames[i] has a non-empty EntryNames[i].
        keptCount = 0;
        for (int resourceIndex = 0; resourceIndex < ResourceNames.Length; resourceIndex++)
        {
            if (EntryNames[resourceIndex].Length > 0)
                keptCount++;
        }
        // Nothing needs removing; the arrays already satisfy that rule.
        if (keptCount == ResourceNames.Length)
            return;
        else if (keptCount == 0)
        {
            // With no usable resources the state matches having none at all, with null entry
            // arrays.
            ResourceNames = new string[0];
            EntryNames = null;
            EntryOffsets = null;
            EntryLengths = null;
            return;
        }

        // The surviving rows are copied, in their original order, into arrays sized keptCount;
        // with 3 resources where the second failed, rows 0 and 2 become rows 0 and 1.
        oldResourceNames = ResourceNames;
        oldEntryNames = EntryNames;
        oldEntryOffsets = EntryOffsets;
        oldEntryLengths = EntryLengths;
        ResourceNames = new string[keptCount];
        EntryNames = new string[keptCount][];
        EntryOffsets = new uint[keptCount][];
        EntryLengths = new uint[keptCount][];
        keptCount = 0;
        for (int resourceIndex = 0; resourceIndex < oldResourceNames.Length; resourceIndex++)
        {
            if (oldEntryNames[resourceIndex].Length > 0)
            {
                ResourceNames[keptCount] = oldResourceNames[resourceIndex];
                EntryNames[keptCount] = oldEntryNames[resourceIndex];
                EntryOffsets[keptCount] = oldEntryOffsets[resourceIndex];
                EntryLengths[keptCount] = oldEntryLengths[resourceIndex];
                keptCount++;
            }
        }

        oldResourceNames = null;
        oldEntryNames = null;
        oldEntryOffsets = null;
        oldEntryLengths = null;
    }

    /// <summary>
    /// Reads the whole stream and walks a little-endian index in this order: a 12-byte header, a
    /// skipped run of length-prefixed blocks, a table header, type names, padding to 8 bytes, hash
    /// and name-position tables, a data-section offset, name records, and each entry's data record.
    /// Every field is bounds-checked against the data length. Any mismatch returns an empty name
    /// array with empty lengths and offsets, so all three always match in length. A stream that
    /// cannot be read throws FormatFault instead.
    /// </summary>
    private static string[] ParseIndex(
        System.IO.Stream stream, ref uint[] lengths, ref uint[] offsets)
    {
        byte[] data = null;
        long streamLength = 0;
        uint magic = 0;
        uint headerFormat = 0;
        uint skipLength = 0;
        uint tableFormat = 0;
        uint entryCount = 0;
        uint typeCount = 0;
        uint skipped = 0;
        uint blockLength = 0;
        uint typeNameLength = 0;
        System.Exception fault = null;
        int padLength = 0;
        int position = 0;
        uint[] nameHashes = null;
        uint[] namePositions = null;
        uint dataSectionOffset = 0;
        uint nameSectionStart = 0;
        string[] names = null;
        char[] nameChars = null;
        int nameByteLength = 0;

        if (stream == null)
            throw new IndexFault();
        if (!stream.CanRead || !stream.CanSeek)
            throw new IndexFault();

        try
        {
            // The stream is read from its start; a length above int.MaxValue throws LimitFault,
            // which the catch below wraps in FormatFault together with any read error.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            streamLength = stream.Length;
            if (streamLength > 0x7fffffffL)
                throw new LimitFault();
            data = new byte[streamLength];
            stream.Read(data, 0, data.Length);
        }
        catch (System.Exception readFault)
        {
            fault = new FormatFault(readFault);
            if (data != null)
                data = null;
            throw fault;
        }

        if (12 > data.Length)
        {
            data = null;
            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }
        // Multi-byte fields are assembled low byte first. The first field must equal a fixed magic
        // value, and the second must be 1.
        magic = ((uint)data[3] << 24) | ((uint)data[2] << 16) | ((uint)data[1] << 8) | ((uint)data[0]);
        if (magic != 0xbeadbdce)
        {
            data = null;
            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }
        headerFormat = ((uint)data[7] << 24) | ((uint)data[6] << 16) | ((uint)data[5] << 8) | ((uint)data[4]);
        if (headerFormat != 0x0001)
        {
            data = null;
            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }

        // skipLength counts the bytes in the length-prefixed blocks after the 12-byte header, and
        // those blocks must fit in the data.
        skipLength = ((uint)data[11] << 24) | ((uint)data[10] << 16) | ((uint)data[9] << 8) | ((uint)data[8]);
        if (skipLength >= (uint)data.Length || (12 + skipLength) > (uint)data.Length)
        {
            data = null;
            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }
        skipped = 0;
        position = 12;
        // Each block is one length byte plus that many bytes, and the blocks must add up to
        // exactly skipLength; for skipLength 7, blocks of 2 and 3 bytes consume 3 + 4 = 7. A block
        // that would overrun rejects the index. A skipLength of 0 never parses, because every
        // block consumes at least its length byte.
        do
        {
            blockLength = data[position];
            if ((skipped + (blockLength + 1)) > skipLength)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }
            skipped += blockLength + 1;
            position += (int)blockLength + 1;
        } while (skipped != skipLength);

        if ((position + 12) > data.Length)
        {
            data = null;
            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }

        // The 12-byte table header holds the format (1 or 2), the entry count, and the type count,
        // which may not exceed the entry count.
        tableFormat = ((uint)data[position + 3] << 24) | ((uint)data[position + 2] << 16) |
            ((uint)data[position + 1] << 8) | ((uint)data[position + 0]);
        if (tableFormat < 0x00000001 || tableFormat > 0x00000002)
        {
            data = null;
            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }

        entryCount = ((uint)data[position + 7] << 24) | ((uint)data[position + 6] << 16) |
            ((uint)data[position + 5] << 8) | ((uint)data[position + 4]);

        typeCount = ((uint)data[position + 11] << 24) | ((uint)data[position + 10] << 16) |
            ((uint)data[position + 9] << 8) | ((uint)data[position + 8]);

        if (typeCount > entryCount)
        {
            data = null;
            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }

        // Type names are length-prefixed and only skipped; a zero length, or a name that runs past
        // the data, rejects the index.
        position += 12;
        for (int typeIndex = 0; typeIndex < typeCount; typeIndex++)
        {
            if ((position + 1) > data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }
            typeNameLength = data[position];
            if (typeNameLength == 0)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }
            if ((position + (1 + typeNameLength)) > data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }
            position += 1 + (int)typeNameLength;
        }

        // Position, measured from the start of the data, is aligned to a multiple of 8. Position
        // 45 gives 45 & 7 = 5 and a pad of 3, while an aligned position gives 8, meaning no pad.
        // The pad bytes must match the start of AlignmentPadding.
        padLength = 8 - (position & 7);
        if (padLength != 8)
        {
            if ((position + padLength) > data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }

            for (int padIndex = 0; padIndex < padLength; padIndex++)
            {
                if (data[position + padIndex] != AlignmentPadding[padIndex])
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }
            }

            position += padLength;
        }

        if (entryCount > 0)
        {
            // Room is needed for entryCount 4-byte hashes, entryCount 4-byte name positions and
            // the 4-byte data-section offset, which is 8 bytes per entry plus 4.
            if ((position + ((entryCount << 2) << 1) + 4) > data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }

            nameHashes = new uint[entryCount];
            for (int entryIndex = 0; entryIndex < entryCount; entryIndex++)
            {
                nameHashes[entryIndex] = ((uint)data[position + 3] << 24) | ((uint)data[position + 2] << 16) |
                    ((uint)data[position + 1] << 8) | ((uint)data[position + 0]);
                position += 4;
            }

            // Name positions are relative to the start of the name section, which begins right
            // after the data-section offset.
            namePositions = new uint[entryCount];
            for (int entryIndex = 0; entryIndex < entryCount; entryIndex++)
            {
                namePositions[entryIndex] = ((uint)data[position + 3] << 24) | ((uint)data[position + 2] << 16) |
                    ((uint)data[position + 1] << 8) | ((uint)data[position + 0]);
                position += 4;
            }

            // dataSectionOffset is absolute within the data; the entry offsets read later are
            // relative to it.
            dataSectionOffset = ((uint)data[position + 3] << 24) | ((uint)data[position + 2] << 16) |
                ((uint)data[position + 1] << 8) | ((uint)data[position + 0]);
            position += 4;
            nameSectionStart = (uint)position;

            for (int entryIndex = 0; entryIndex < entryCount; entryIndex++)
            {
                if ((nameSectionStart + namePositions[entryIndex]) > data.Length)
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }
            }

            if (dataSectionOffset > data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }

            names = new string[entryCount];
            lengths = new uint[entryCount];
            offsets = new uint[entryCount];
            for (int entryIndex = 0; entryIndex < entryCount; entryIndex++)
            {
                // A name record is a length byte, that many bytes of little-endian UTF-16 text,
                // then a 4-byte offset. The length must be non-zero and even so it covers whole
                // characters; 8 bytes give a 4-character name.
                nameByteLength = data[nameSectionStart + namePositions[entryIndex]];
                if (nameByteLength == 0 || (nameByteLength & 1) == 1)
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }
                if (((nameSectionStart + namePositions[entryIndex] + 1 + 4) + nameByteLength) > data.Length)
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }

                nameChars = new char[nameByteLength >> 1];
                position = (int)(nameSectionStart + namePositions[entryIndex]) + 1;
                for (int charIndex = 0; charIndex < nameChars.Length; charIndex++)
                {
                    nameChars[charIndex] = (char)((data[position + 1] << 8) | data[position]);
                    position += 2;
                }
                names[entryIndex] = new string(nameChars);
                nameChars = null;

                // The offset follows the name directly, and the loop above has left position on
                // the byte after the name's last character.
                offsets[entryIndex] = ((uint)data[position + 3] << 24) | ((uint)data[position + 2] << 16) |
                    ((uint)data[position + 1] << 8) | ((uint)data[position + 0]);
                position += 4;
                if (offsets[entryIndex] > data.Length)
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }
                if ((offsets[entryIndex] + dataSectionOffset) > data.Length)
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }

                // Made absolute here. The record there is one byte, a 4-byte content length, then
                // the content, so offset 16 with dataSectionOffset 500 reads the length from
                // 517..520 and the content starts at 521.
                offsets[entryIndex] += dataSectionOffset;
                if ((offsets[entryIndex] + 1 + 4) > data.Length)
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }
                position = (int)offsets[entryIndex] + 1;
                lengths[entryIndex] = ((uint)data[position + 3] << 24) | ((uint)data[position + 2] << 16) |
                    ((uint)data[position + 1] << 8) | ((uint)data[position + 0]);
                offsets[entryIndex] += 5;
                // The content must end inside the data, which lets ExtractEntryTo size its buffer
                // as offset plus length.
                if (lengths[entryIndex] > data.Length || (offsets[entryIndex] + lengths[entryIndex]) > data.Length)
                {
                    data = null;
                    lengths = new uint[0];
                    offsets = new uint[0];
                    return new string[0];
                }
            }

            data = null;
            return names;

        }
        else
        {
            // With no entries, the index must end right after the data-section offset, and that
            // offset must equal the data length. Valid or not, this branch returns empty arrays,
            // so the constructor drops the resource either way.
            if ((position + 4) > data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[0];
            }

            dataSectionOffset = ((uint)data[position + 3] << 24) | ((uint)data[position + 2] << 16) |
                ((uint)data[position + 1] << 8) | ((uint)data[position + 0]);
            position += 4;
            if (dataSectionOffset != data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[] { };
            }
            if (position != data.Length)
            {
                data = null;
                lengths = new uint[0];
                offsets = new uint[0];
                return new string[] { };
            }

            lengths = new uint[0];
            offsets = new uint[0];
            return new string[0];
        }
    }

    /// <summary>
    /// Returns whether any kept resource has an entry with this name, scanning resources and
    /// entries in index order. A null or empty name throws IndexFault. Names are compared with
    /// string.CompareTo, which follows the current culture's rules rather than ordinal character
    /// codes.
    /// </summary>
    internal static bool ContainsEntry(string entryName)
    {
        if (entryName == null || entryName == string.Empty)
            throw new IndexFault();

        // This check must come first, because with no resources the entry arrays can be null.
        if (ResourceNames.Length == 0)
            return false;

        for (int resourceIndex = 0; resourceIndex < ResourceNames.Length; resourceIndex++)
        {
            for (int entryIndex = 0; entryIndex < EntryNames[resourceIndex].Length; entryIndex++)
            {
                if (EntryNames[resourceIndex][entryIndex].CompareTo(entryName) == 0)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Copies the content of the first entry named entryName into a new file from
    /// ProgramHost.CreateNumberedStream, returning true once the file is written and closed. A name
    /// ContainsEntry rejects or does not find makes this throw IndexFault. targetPath is copied
    /// into outputPath for the ref call, so the caller's string stays unchanged, and cleanup
    /// deletes whatever path the helper produced.
    /// </summary>
    internal static bool ExtractEntryTo(
        string entryName, string targetPath)
    {
        System.IO.FileStream target = null;
        System.IO.Stream resource = null;
        string outputPath = string.Empty;
        byte[] content = null;
        System.Exception fault = null;

        if (!ContainsEntry(entryName))
            throw new IndexFault();

        for (int resourceIndex = 0; resourceIndex < ResourceNames.Length; resourceIndex++)
        {
            for (int entryIndex = 0; entryIndex < EntryNames[resourceIndex].Length; entryIndex++)
            {
                if (EntryNames[resourceIndex][entryIndex].CompareTo(entryName) == 0)
                {
                    outputPath = targetPath;

                    try
                    {

                        try
                        {
                            resource = ResourceAssembly.GetManifestResourceStream(ResourceNames[resourceIndex]);
                            if (resource == null)
                                return false;

                            resource.Seek(0, System.IO.SeekOrigin.Begin);
                            // The resource is read from its start through the end of the entry,
                            // which ParseIndex checked fits in the resource; an entry at offset
                            // 521 with length 100 needs a 621-byte buffer.
                            content = new byte[EntryOffsets[resourceIndex][entryIndex] + EntryLengths[resourceIndex][entryIndex]];
                            resource.Read(content, 0, content.Length);

                            try
                            {
                                resource.Close();
                                resource.Dispose();
                                resource = null;
                            }
                            catch (System.Exception)
                            {
                                resource = null;
                            }
                        }
                        catch (System.Exception readFault)
                        {
                            // A read failure becomes a FormatFault, paired with the close error if
                            // closing also fails. The handler below catches it, but no target is
                            // open yet, so nothing returns there and the search moves on to any
                            // later entry with the same name.
                            fault = new FormatFault(readFault);
                            if (resource != null)
                            {
                                try
                                {
                                    resource.Close();
                                    resource.Dispose();
                                    resource = null;
                                }
                                catch (System.Exception closeFault)
                                {
                                    fault = new FormatFault(closeFault, readFault);
                                    resource = null;
                                }
                            }
                            if (content != null)
                                content = null;
                            throw fault;
                        }

                        // A null stream from the helper gives false without writing.
                        target = ProgramHost.CreateNumberedStream(ref outputPath, false, true, false);
                        if (target == null)
                        {
                            content = null;
                            return false;
                        }

                        target.Seek(0, System.IO.SeekOrigin.Begin);
                        // Only the entry's slice of the buffer is written, starting at its
                        // absolute offset, with both uint values cast to int for Write.
                        target.Write(content, (int)EntryOffsets[resourceIndex][entryIndex], (int)EntryLengths[resourceIndex][entryIndex]);
                        target.Flush();

                        try
                        {
                            target.Close();
                            target.Dispose();
                            target = null;
                            return true;
                        }
                        catch (System.Exception)
                        {
                            // A close that throws still counts as failure, so the output is
                            // deleted and false is returned.
                            target = null;
                            ProgramHost.DeleteFileWithRetry(outputPath);
                            return false;
                        }

                    }
                    catch (System.Exception)
                    {
                        content = null;
                        // An open target means a failure after the file was created, so it is
                        // closed and deleted. Without a target this handler returns nothing and
                        // the loops continue.
                        if (target != null)
                        {
                            try
                            {
                                target.Close();
                                target.Dispose();
                                target = null;
                                ProgramHost.DeleteFileWithRetry(outputPath);
                                return false;
                            }
                            catch (System.Exception)
                            {
                                target = null;
                                ProgramHost.DeleteFileWithRetry(outputPath);
                                return false;
                            }
                        }
                    }
                }
            }
        }

        // ContainsEntry already confirmed a match in these same arrays, so this line is reached
        // only when every matching entry failed before an output stream was opened.
        throw new LimitFault();
    }

}
