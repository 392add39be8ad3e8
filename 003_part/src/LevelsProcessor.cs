/*
 * Stretches and remaps the channel bytes of a 32-bit pixel buffer in place. The levels come either
 * from the image itself or from caller-chosen rows of precomputed 256-byte curve tables in
 * ImageLookupTables. The entry points dispatch on mode: 0 and 1 take a per-channel color path, and
 * 2 takes a gray path that reads only the lowest-addressed byte of each pixel and copies the
 * result into the next two bytes. Every loop that rewrites pixels also sets the highest-addressed
 * byte to 255. The auto-levels paths rent a 4 KB pooled block for scratch tables and return it on
 * each of their exit paths, while the curve and iterative paths only index shared static tables.
 * The iterative entry points alternate between measuring low and high points through PixelOps2 and
 * applying the matching table rows.
 */
using System;

internal sealed class LevelsProcessor
{
    /// <summary>
    /// Highest level the curve methods accept; a level selects the 256-byte row at offset level *
    /// 256, so 4095 reaches offset 1,048,320.
    /// </summary>
    public const int MaxIndex = 4095;

    /// <summary>
    /// Modes 0 and 1 both run the per-channel stretch and mode 2 the gray stretch; other modes
    /// throw before the switch, so its default case is not reached by these values.
    /// </summary>
    internal static unsafe void ApplyAutoLevels(int mode, int width, int height, uint* pixels)
    {
        if (mode < 0 || mode > 2)
        {
            throw new InvalidArgumentException();
        }
        switch (mode)
        {
            case 0:
                AutoLevelsColor(width, height, pixels);
                return;
            case 1:
                AutoLevelsColor(width, height, pixels);
                return;
            case 2:
                AutoLevelsGray(width, height, pixels);
                return;
            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Spreads the distinct values present in each channel evenly over 0..255. A value's new byte
    /// depends only on its rank among the values that occur in that channel, not on how far apart
    /// those values were. For example, a channel holding only 10, 40 and 200 gets 0, 127 and 255.
    /// </summary>
    private static unsafe void AutoLevelsColor(int width, int height, uint* pixels)
    {
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        PooledBlock buffer = null;
        try
        {
            // The argument checks sit outside the try, so they surface as
            // InvalidArgumentException. Any failure from here on, including the AbortException
            // below for a missing block, is rethrown wrapped in LookupMissException.
            buffer = ImageLookupTables.Rent4KBuffer();
            int count = width * height;
            uint pixel = 0u;
            // channels aliases the four bytes of the local pixel, so copying a pixel in, editing
            // channels[0..3] and copying pixel back edits that pixel's bytes one by one.
            byte* channels = (byte*)&pixel;
            if (buffer == null)
            {
                throw new AbortException();
            }
            // Nine 256-byte tables, three per channel, start 1024 bytes into the block; the last
            // one ends at offset 3840, inside the 4 KB block.
            byte* tables = (byte*)(void*)buffer.baseAddress + 1024;
            byte* blueSeen = tables;
            byte* blueRank = tables + 256;
            byte* blueMap = tables + 512;
            byte* greenSeen = tables + 1024;
            byte* greenRank = tables + 1280;
            byte* greenMap = tables + 1536;
            byte* redSeen = tables + 2048;
            byte* redRank = tables + 2304;
            byte* redMap = tables + 2560;

            uint* current = pixels;
            // The first pass only marks which byte values occur in each channel and leaves the
            // pixels unchanged.
            for (int i = 0; i < count; i++)
            {
                pixel = *current;
                blueSeen[channels[0]] = 1;
                greenSeen[channels[1]] = 1;
                redSeen[channels[2]] = 1;
                current++;
            }

            int blueCount = 0;
            int greenCount = 0;
            int redCount = 0;
            // Ranks are assigned in ascending value order, so the original ordering is kept; with
            // at most 256 distinct values, every rank fits in a byte.
            for (int value = 0; value < 256; value++)
            {
                if (blueSeen[value] == 1)
                {
                    blueRank[value] = (byte)blueCount;
                    blueCount++;
                }
                if (greenSeen[value] == 1)
                {
                    greenRank[value] = (byte)greenCount;
                    greenCount++;
                }
                if (redSeen[value] == 1)
                {
                    redRank[value] = (byte)redCount;
                    redCount++;
                }
            }

            // The sum reaches 768 only when all three channels use all 256 values. Then there is
            // no gap to close, so the block is returned and the pixels, including their
            // highest-addressed byte, are left as they are.
            if (blueCount + greenCount + redCount == 768)
            {
                ImageLookupTables.Return4KBuffer(buffer);
                buffer = null;
                return;
            }

            // Each map is indexed by rank, not by the original value, so only its first count
            // entries are meaningful for a channel.
            BuildStretchTable(blueSeen, blueCount, blueMap);
            BuildStretchTable(greenSeen, greenCount, greenMap);
            BuildStretchTable(redSeen, redCount, redMap);

            current = pixels;
            for (int i = 0; i < count; i++)
            {
                pixel = *current;
                // Two lookups per channel: the original byte gives its rank, and the rank gives
                // the stretched output.
                channels[0] = blueMap[blueRank[channels[0]]];
                channels[1] = greenMap[greenRank[channels[1]]];
                channels[2] = redMap[redRank[channels[2]]];
                channels[3] = 255;
                *current = pixel;
                current++;
            }

            ImageLookupTables.Return4KBuffer(buffer);
            buffer = null;
        }
        catch (Exception ex)
        {
            if (buffer != null)
            {
                ImageLookupTables.Return4KBuffer(buffer);
                buffer = null;
            }
            // The block is returned before rethrowing so a failed pass does not keep it out of the
            // pool.
            throw new LookupMissException(ex);
        }
    }

    /// <summary>
    /// Uses the same rank-based stretch as the color path, but measures and rewrites only the
    /// lowest-addressed byte. The result is copied into the next two bytes, so any difference
    /// between a pixel's first three bytes is discarded.
    /// </summary>
    private static unsafe void AutoLevelsGray(int width, int height, uint* pixels)
    {
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        PooledBlock buffer = null;
        try
        {
            buffer = ImageLookupTables.Rent4KBuffer();
            int count = width * height;
            uint pixel = 0u;
            byte* channels = (byte*)&pixel;
            if (buffer == null)
            {
                throw new AbortException();
            }
            // Only three tables are needed here, at offsets 1024, 1280 and 1536 of the block.
            byte* seen = (byte*)(void*)buffer.baseAddress + 1024;
            byte* rank = seen + 256;
            byte* map = rank + 256;

            uint* current = pixels;
            for (int i = 0; i < count; i++)
            {
                pixel = *current;
                seen[channels[0]] = 1;
                current++;
            }

            int levelCount = 0;
            for (int value = 0; value < 256; value++)
            {
                if (seen[value] == 1)
                {
                    rank[value] = (byte)levelCount;
                    levelCount++;
                }
            }

            // With all 256 values present, the stretch would be the identity, so the pixels are
            // left untouched.
            if (levelCount == 256)
            {
                ImageLookupTables.Return4KBuffer(buffer);
                buffer = null;
                return;
            }

            BuildStretchTable(seen, levelCount, map);

            current = pixels;
            for (int i = 0; i < count; i++)
            {
                pixel = *current;
                channels[0] = map[rank[channels[0]]];
                channels[1] = channels[0];
                channels[2] = channels[0];
                channels[3] = 255;
                *current = pixel;
                current++;
            }

            ImageLookupTables.Return4KBuffer(buffer);
            buffer = null;
        }
        catch (Exception ex)
        {
            if (buffer != null)
            {
                ImageLookupTables.Return4KBuffer(buffer);
                buffer = null;
            }
            throw new LookupMissException(ex);
        }
    }

    /// <summary>
    /// Fills map so that rank i among levelCount occurring values becomes (byte)(255 * i /
    /// (levelCount - 1)), truncated, with the ends pinned to 0 and 255. For example, levelCount 5
    /// gives 0, 63, 127, 191 and 255.
    /// </summary>
    private static unsafe void BuildStretchTable(byte* seen, int levelCount, byte* map)
    {
        if (levelCount > 2 && levelCount < 256)
        {
            map[0] = 0;
            map[levelCount - 1] = 255;
            for (int i = 1; i < levelCount - 1; i++)
            {
                map[i] = (byte)(255f * ((float)i / (float)(levelCount - 1)));
            }
        }
        else if (levelCount == 2)
        {
            map[0] = 0;
            map[1] = 255;
        }
        else if (levelCount == 256)
        {
            for (int i = 0; i < 256; i++)
            {
                map[i] = (byte)i;
            }
        }
        else
        {
            // This branch runs for zero or one distinct value, and every entry gets the same byte.
            // That byte is 255 only when 255 is seen and 0 is not, so a single-valued channel
            // becomes 0 unless its value is 255.
            int fill;
            if (seen[0] != 1 && seen[255] != 1)
            {
                fill = 0;
            }
            else if (seen[0] == 1)
            {
                fill = 0;
            }
            else
            {
                fill = 255;
            }
            for (int i = 0; i < 256; i++)
            {
                map[i] = (byte)fill;
            }
        }
    }

    /// <summary>
    /// Mode 2 uses only blueLevel; redLevel and greenLevel are neither range-checked nor used on
    /// that path.
    /// </summary>
    internal static unsafe void ApplyCurves(int mode, int width, int height, uint* pixels, int redLevel, int greenLevel, int blueLevel)
    {
        if (mode < 0 || mode > 2)
        {
            throw new InvalidArgumentException();
        }
        switch (mode)
        {
            case 0:
                ApplyCurvesColor(width, height, pixels, redLevel, greenLevel, blueLevel);
                return;
            case 1:
                ApplyCurvesColor(width, height, pixels, redLevel, greenLevel, blueLevel);
                return;
            case 2:
                ApplyCurvesGray(width, height, pixels, blueLevel);
                return;
            default:
                throw new InvalidStateException();
        }
    }

    private static unsafe void ApplyCurvesColor(int width, int height, uint* pixels, int redLevel, int greenLevel, int blueLevel)
    {
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (redLevel < 0 || redLevel > MaxIndex)
        {
            throw new InvalidArgumentException();
        }
        if (greenLevel < 0 || greenLevel > MaxIndex)
        {
            throw new InvalidArgumentException();
        }
        if (blueLevel < 0 || blueLevel > MaxIndex)
        {
            throw new InvalidArgumentException();
        }
        // When all levels are zero, the pass is skipped entirely, so every byte, including the
        // highest-addressed one, stays as it was.
        if (redLevel == 0 && greenLevel == 0 && blueLevel == 0)
        {
            return;
        }
        int count = width * height;
        uint pixel = 0u;
        byte* channels = (byte*)&pixel;
        // level << 8 selects a 256-byte row of LinearCurveTable, and each channel byte then
        // indexes within its row; for example, level 3 starts at offset 768.
        byte* redTable = ImageLookupTables.LinearCurveTable + (redLevel << 8);
        byte* greenTable = ImageLookupTables.LinearCurveTable + (greenLevel << 8);
        byte* blueTable = ImageLookupTables.LinearCurveTable + (blueLevel << 8);
        uint* current = pixels;
        for (int i = 0; i < count; i++)
        {
            pixel = *current;
            channels[0] = blueTable[channels[0]];
            channels[1] = greenTable[channels[1]];
            channels[2] = redTable[channels[2]];
            channels[3] = 255;
            *current = pixel;
            current++;
        }
    }

    private static unsafe void ApplyCurvesGray(int width, int height, uint* pixels, int level)
    {
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (level < 0 || level > MaxIndex)
        {
            throw new InvalidArgumentException();
        }
        // A zero level skips the pass, so the gray copy and the 255 in the highest-addressed byte
        // are not applied either.
        if (level == 0)
        {
            return;
        }
        int count = width * height;
        uint pixel = 0u;
        byte* channels = (byte*)&pixel;
        byte* table = ImageLookupTables.LinearCurveTable + (level << 8);
        uint* current = pixels;
        for (int i = 0; i < count; i++)
        {
            pixel = *current;
            channels[0] = table[channels[0]];
            channels[1] = channels[0];
            channels[2] = channels[0];
            channels[3] = 255;
            *current = pixel;
            current++;
        }
    }

    /// <summary>
    /// Picks a 256-byte row for a high point. Values at or above 4095 index HighlightCurveTable by
    /// how far they exceed 4095, and lower values index ShadeCurveTable by how far they fall short.
    /// For example, 4095 gives HighlightCurveTable row 0, and 4000 gives ShadeCurveTable row 95 at
    /// offset 24,320.
    /// </summary>
    private static unsafe byte* GetHighTable(uint high)
    {
        if (high >= 4095u)
        {
            return ImageLookupTables.HighlightCurveTable + (int)((high - 4095u) << 8);
        }
        return ImageLookupTables.ShadeCurveTable + (int)((4095u - high) << 8);
    }

    /// <summary>
    /// Each round asks PixelOps2.FindColorAutoLevels for per-channel low and high points. It stops
    /// when all lows are 0 and all highs are 4095; otherwise it rewrites the pixels through the low
    /// rows of LinearCurveTable, the GetHighTable rows, or both. With repeat false, at most one
    /// rewrite happens.
    /// </summary>
    internal static unsafe void ApplyIterativeTables(int width, int height, uint* pixels, bool repeat, uint tolerance)
    {
        uint pixel = 0u;
        // Seeded at 0 and passed by reference, so each round hands PixelOps2.FindColorAutoLevels the
        // values left by the previous round.
        uint redLow = 0u;
        uint redHigh = 0u;
        uint greenLow = 0u;
        uint greenHigh = 0u;
        uint blueLow = 0u;
        uint blueHigh = 0u;
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        while (true)
        {
            PixelOps2.FindColorAutoLevels(width, height, pixels, null, ref redLow, ref redHigh, null, ref greenLow, ref greenHigh, null, ref blueLow, ref blueHigh, tolerance);
            // A single nonzero low turns on the low tables for all three channels; a channel whose
            // low is 0 then goes through row 0.
            bool lowsUnchanged = redLow == 0u && greenLow == 0u && blueLow == 0u;
            // Likewise, one high other than 4095 turns on the high tables for every channel, and
            // channels at 4095 use HighlightCurveTable row 0.
            bool highsUnchanged = blueHigh == 4095u && greenHigh == 4095u && redHigh == 4095u;
            if (lowsUnchanged && highsUnchanged)
            {
                return;
            }
            int count = width * height;
            byte* channels = (byte*)&pixel;
            uint* current;
            if (!lowsUnchanged && !highsUnchanged)
            {
                byte* redLowTable = ImageLookupTables.LinearCurveTable + (int)(redLow << 8);
                byte* greenLowTable = ImageLookupTables.LinearCurveTable + (int)(greenLow << 8);
                byte* blueLowTable = ImageLookupTables.LinearCurveTable + (int)(blueLow << 8);
                byte* redHighTable = GetHighTable(redHigh);
                byte* greenHighTable = GetHighTable(greenHigh);
                byte* blueHighTable = GetHighTable(blueHigh);
                current = pixels;
                for (int i = 0; i < count; i++)
                {
                    pixel = *current;
                    // Within a pixel, the low row is applied first and its output feeds the high
                    // row below.
                    channels[0] = blueLowTable[channels[0]];
                    channels[1] = greenLowTable[channels[1]];
                    channels[2] = redLowTable[channels[2]];
                    channels[0] = blueHighTable[channels[0]];
                    channels[1] = greenHighTable[channels[1]];
                    channels[2] = redHighTable[channels[2]];
                    channels[3] = 255;
                    *current = pixel;
                    current++;
                }
            }
            else if (!lowsUnchanged)
            {
                byte* redLowTable = ImageLookupTables.LinearCurveTable + (int)(redLow << 8);
                byte* greenLowTable = ImageLookupTables.LinearCurveTable + (int)(greenLow << 8);
                byte* blueLowTable = ImageLookupTables.LinearCurveTable + (int)(blueLow << 8);
                current = pixels;
                for (int i = 0; i < count; i++)
                {
                    pixel = *current;
                    channels[0] = blueLowTable[channels[0]];
                    channels[1] = greenLowTable[channels[1]];
                    channels[2] = redLowTable[channels[2]];
                    channels[3] = 255;
                    *current = pixel;
                    current++;
                }
            }
            else
            {
                byte* redHighTable = GetHighTable(redHigh);
                byte* greenHighTable = GetHighTable(greenHigh);
                byte* blueHighTable = GetHighTable(blueHigh);
                current = pixels;
                for (int i = 0; i < count; i++)
                {
                    pixel = *current;
                    channels[0] = blueHighTable[channels[0]];
                    channels[1] = greenHighTable[channels[1]];
                    channels[2] = redHighTable[channels[2]];
                    channels[3] = 255;
                    *current = pixel;
                    current++;
                }
            }
            // Without repeat the method returns after one rewrite; with repeat, the next round
            // measures the pixels just rewritten.
            if (!repeat)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Runs the same loop as ApplyIterativeTables, but takes a single low and high from
    /// PixelOps2.FindGrayAutoLevels and rewrites only the lowest-addressed byte, copying the result
    /// into the next two bytes.
    /// </summary>
    internal static unsafe void ApplyIterativeSingleTable(int width, int height, uint* pixels, bool repeat)
    {
        uint pixel = 0u;
        uint low = 0u;
        uint high = 0u;
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        while (true)
        {
            PixelOps2.FindGrayAutoLevels(width, height, pixels, null, ref low, ref high);
            // Both a low of 0 and a high of 4095 mean there is nothing to apply, so the loop ends
            // here, whether or not repeat is set.
            if (low == 0u && high == 4095u)
            {
                return;
            }
            int count = width * height;
            byte* channels = (byte*)&pixel;
            uint* current;
            // Unlike the color version, each test here looks at one value, so only the rows that
            // are actually needed are applied.
            if (low != 0u && high != 4095u)
            {
                byte* lowTable = ImageLookupTables.LinearCurveTable + (int)(low << 8);
                byte* highTable = GetHighTable(high);
                current = pixels;
                for (int i = 0; i < count; i++)
                {
                    pixel = *current;
                    channels[0] = lowTable[channels[0]];
                    channels[0] = highTable[channels[0]];
                    channels[1] = channels[0];
                    channels[2] = channels[0];
                    channels[3] = 255;
                    *current = pixel;
                    current++;
                }
            }
            else if (low != 0u)
            {
                byte* lowTable = ImageLookupTables.LinearCurveTable + (int)(low << 8);
                current = pixels;
                for (int i = 0; i < count; i++)
                {
                    pixel = *current;
                    channels[0] = lowTable[channels[0]];
                    channels[1] = channels[0];
                    channels[2] = channels[0];
                    channels[3] = 255;
                    *current = pixel;
                    current++;
                }
            }
            else
            {
                byte* highTable = GetHighTable(high);
                current = pixels;
                for (int i = 0; i < count; i++)
                {
                    pixel = *current;
                    channels[0] = highTable[channels[0]];
                    channels[1] = channels[0];
                    channels[2] = channels[0];
                    channels[3] = 255;
                    *current = pixel;
                    current++;
                }
            }
            // Without repeat the method returns after one rewrite; with repeat, the gray
            // measurement is taken again on the rewritten pixels.
            if (!repeat)
            {
                return;
            }
        }
    }
}
