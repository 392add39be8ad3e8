internal sealed partial class BandInterleaver {
    /// <summary>
    /// Places 21 tiles into the destination as a grid of 7 rows and 3 columns. The grid is filled
    /// row by row, so tile0 to tile2 form the top row and tile18 to tile20 the bottom row. Each
    /// source is read as tightly packed rows of tileWidth pixels, while the destination uses width
    /// as its row stride.
    /// </summary>
    internal static unsafe void InterleaveTiles21(int width, int height, uint* destination, uint* tile0, uint* tile1, uint* tile2, uint* tile3, uint* tile4, uint* tile5, uint* tile6, uint* tile7, uint* tile8, uint* tile9, uint* tile10, uint* tile11, uint* tile12, uint* tile13, uint* tile14, uint* tile15, uint* tile16, uint* tile17, uint* tile18, uint* tile19, uint* tile20, bool clear, uint clearColor, int tileWidth, int tileHeight) {
        if (destination == null) {
            throw new InvalidArgumentException();
        }
        // Gathering the pointers in an array lets the later loops address each tile by index; the
        // array entries, not the parameters, are advanced during the copy.
        uint*[] sources = new uint*[] {
            tile0, tile1, tile2, tile3, tile4, tile5, tile6,
            tile7, tile8, tile9, tile10, tile11, tile12, tile13,
            tile14, tile15, tile16, tile17, tile18, tile19, tile20
        };
        for (int index = 0; index < sources.Length; index++) {
            if (sources[index] == null) {
                throw new InvalidArgumentException();
            }
        }
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        if (tileWidth < 1) {
            throw new InvalidArgumentException();
        }

        // Leftover width is split into two equal outer margins and two inner gaps. With width 100
        // and tileWidth 30, spare is 10, marginX is 2 and gapsX is 6, so the columns start at 2,
        // 35 and 68, leaving a 2-pixel right margin.
        int spareWidth = width - 3 * tileWidth;
        int marginX;
        int gapsX;
        // Below 5 spare pixels there are no margins, and all leftover width goes to the gaps
        // between columns.
        if (spareWidth >= 5) {
            marginX = (spareWidth - 2) >> 2;
            gapsX = spareWidth - (marginX << 1);
        } else {
            marginX = 0;
            gapsX = spareWidth;
        }
        // For an odd total the extra pixel goes to the second gap, so a total of 7 gives 3 then 4.
        int secondGapX = gapsX - (gapsX >> 1);
        int firstGapX = gapsX >> 1;

        int spareHeight = height - 7 * tileHeight;
        int marginY;
        int gapsY;
        // Height is split the same way but with six gaps. Height 100 and tileHeight 12 give spare
        // 16, marginY 1, gapsY 14, gapY 2 and firstGapY 4, so rows start at 1, 17, 31, 45, 59, 73
        // and 87.
        if (spareHeight >= 13) {
            marginY = (spareHeight - 6) >> 3;
            gapsY = spareHeight - (marginY << 1);
        } else {
            marginY = 0;
            gapsY = spareHeight;
        }
        int gapY = gapsY / 6;
        // The first gap absorbs the remainder of the division by six, so the bottom margin ends up
        // equal to marginY.
        int firstGapY = gapsY - 5 * gapY;

        int[] columns = new int[3];
        columns[0] = marginX;
        columns[1] = columns[0] + tileWidth + firstGapX;
        columns[2] = columns[1] + tileWidth + secondGapX;

        int[] rows = new int[7];
        rows[0] = marginY;
        rows[1] = rows[0] + tileHeight + firstGapY;
        for (int row = 2; row < rows.Length; row++) {
            rows[row] = rows[row - 1] + tileHeight + gapY;
        }

        // Clearing first fills the margins and gaps with clearColor; without it, those pixels keep
        // whatever the destination already held.
        if (clear) {
            int pixelCount = width * height;
            uint* pixel = destination;
            for (int index = 0; index < pixelCount; index++) {
                *pixel = clearColor;
                pixel++;
            }
        }

        // Entries are indexed row * 3 + column, matching the order of sources, so each target is
        // the top-left destination pixel of the same-numbered tile.
        uint*[] targets = new uint*[sources.Length];
        for (int row = 0; row < rows.Length; row++) {
            uint* line = destination + width * rows[row];
            for (int column = 0; column < columns.Length; column++) {
                targets[row * columns.Length + column] = line + columns[column];
            }
        }

        // Each step writes the same pixel position of every tile before moving on. After a tile
        // row, each target skips width - tileWidth pixels to reach the start of its next row,
        // while the sources simply continue.
        for (int y = 0; y < tileHeight; y++) {
            for (int x = 0; x < tileWidth; x++) {
                for (int tile = 0; tile < targets.Length; tile++) {
                    *targets[tile] = *sources[tile];
                    targets[tile]++;
                    sources[tile]++;
                }
            }
            for (int tile = 0; tile < targets.Length; tile++) {
                targets[tile] += width - tileWidth;
            }
        }
    }

    /// <summary>
    /// Uses the same layout and copy scheme as InterleaveTiles21, but for 25 tiles in a 5 by 5 grid
    /// filled row by row from tile0.
    /// </summary>
    internal static unsafe void InterleaveTiles26(int width, int height, uint* destination, uint* tile0, uint* tile1, uint* tile2, uint* tile3, uint* tile4, uint* tile5, uint* tile6, uint* tile7, uint* tile8, uint* tile9, uint* tile10, uint* tile11, uint* tile12, uint* tile13, uint* tile14, uint* tile15, uint* tile16, uint* tile17, uint* tile18, uint* tile19, uint* tile20, uint* tile21, uint* tile22, uint* tile23, uint* tile24, bool clear, uint clearColor, int tileWidth, int tileHeight) {
        if (destination == null) {
            throw new InvalidArgumentException();
        }
        uint*[] sources = new uint*[] {
            tile0, tile1, tile2, tile3, tile4,
            tile5, tile6, tile7, tile8, tile9,
            tile10, tile11, tile12, tile13, tile14,
            tile15, tile16, tile17, tile18, tile19,
            tile20, tile21, tile22, tile23, tile24
        };
        for (int index = 0; index < sources.Length; index++) {
            if (sources[index] == null) {
                throw new InvalidArgumentException();
            }
        }
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        if (tileWidth < 1) {
            throw new InvalidArgumentException();
        }

        int spareWidth = width - 5 * tileWidth;
        int marginX;
        int gapsX;
        // Each outer margin takes about a sixth of the leftover. Width 100 with tileWidth 18 gives
        // spare 10, marginX 1, gapsX 8, gapX 2 and firstGapX 2, so columns start at 1, 21, 41, 61
        // and 81.
        if (spareWidth >= 9) {
            marginX = (spareWidth - 4) / 6;
            gapsX = spareWidth - (marginX << 1);
        } else {
            marginX = 0;
            gapsX = spareWidth;
        }
        int gapX = gapsX >> 2;
        // The four gaps share gapsX evenly, with the remainder added to the first gap, so a total
        // of 11 gives 5, 2, 2, 2.
        int firstGapX = gapsX - 3 * gapX;

        // Rows follow the same rule as columns, using height and tileHeight.
        int spareHeight = height - 5 * tileHeight;
        int marginY;
        int gapsY;
        if (spareHeight >= 9) {
            marginY = (spareHeight - 4) / 6;
            gapsY = spareHeight - (marginY << 1);
        } else {
            marginY = 0;
            gapsY = spareHeight;
        }
        int gapY = gapsY >> 2;
        int firstGapY = gapsY - 3 * gapY;

        int[] columns = new int[5];
        columns[0] = marginX;
        columns[1] = columns[0] + tileWidth + firstGapX;
        for (int column = 2; column < columns.Length; column++) {
            columns[column] = columns[column - 1] + tileWidth + gapX;
        }

        int[] rows = new int[5];
        rows[0] = marginY;
        rows[1] = rows[0] + tileHeight + firstGapY;
        for (int row = 2; row < rows.Length; row++) {
            rows[row] = rows[row - 1] + tileHeight + gapY;
        }

        if (clear) {
            int pixelCount = width * height;
            uint* pixel = destination;
            for (int index = 0; index < pixelCount; index++) {
                *pixel = clearColor;
                pixel++;
            }
        }

        uint*[] targets = new uint*[sources.Length];
        for (int row = 0; row < rows.Length; row++) {
            uint* line = destination + width * rows[row];
            for (int column = 0; column < columns.Length; column++) {
                targets[row * columns.Length + column] = line + columns[column];
            }
        }

        for (int y = 0; y < tileHeight; y++) {
            for (int x = 0; x < tileWidth; x++) {
                for (int tile = 0; tile < targets.Length; tile++) {
                    *targets[tile] = *sources[tile];
                    targets[tile]++;
                    sources[tile]++;
                }
            }
            for (int tile = 0; tile < targets.Length; tile++) {
                targets[tile] += width - tileWidth;
            }
        }
    }
}
