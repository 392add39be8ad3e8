internal sealed partial class SobelEdgeFilter2
{
    /// <summary>
    /// Computes an edge-strength image from the width × lineCount 32-bit pixels at pixelRowAbove,
    /// read row by row, into a buffer of the same size at pixelRowCurrent. Only byte ChannelOffset
    /// of each pixel is used. For each pixel it builds a 3×3 window and computes two pairs of
    /// weighted gradients, one straight and one diagonal. Each pair becomes one byte through
    /// ImageLookupTables, and the larger byte is kept. Neighbours outside the image are replaced by
    /// the nearest edge pixel.
    /// </summary>
    private static unsafe void ApplySobelFilter3(int width, int lineCount, uint* pixelRowAbove, uint* pixelRowCurrent)
    {
        // Selects byte 3 of each 4-byte pixel in memory. It is the only byte read from any source
        // pixel and the only byte of the scratch output pixel that is ever rewritten.
        const int ChannelOffset = 3;
        // Zero or negative sizes and null pointers are rejected before any memory is read or
        // written, so a failing call leaves the destination untouched.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (lineCount < 1)
        {
            throw new InvalidArgumentException();
        }
        // Only null is tested here. Each buffer must hold at least width × lineCount pixels,
        // because the code indexes up to the last pixel of both with no further checks.
        if (pixelRowAbove == null)
        {
            throw new InvalidArgumentException();
        }
        // Source pixels are still read after earlier output pixels have been stored, so the
        // results assume the two buffers do not overlap.
        if (pixelRowCurrent == null)
        {
            throw new InvalidArgumentException();
        }
        // One scratch pixel is reused for every output. It starts at 0 and only its byte
        // ChannelOffset is overwritten through destinationBytesPerColor, so bytes 0–2 of every
        // stored output pixel are 0.
        uint destinationPixel = 0;
        byte* destinationBytesPerColor = (byte*)&destinationPixel;
        // Interior pass, covering rows 1..lineCount−2 and columns 1..width−2, where every pixel
        // has real neighbours on all sides. For example, a 5×4 image gives a 3×2 block. The edge
        // passes below fill the rest, and together they write each destination pixel exactly once.
        if ((width >= 3) && (lineCount >= 3))
        {
            // pixelRowBelow is the write cursor into the destination. Index width + 1 is row 1,
            // column 1, the first interior pixel.
            uint* pixelRowBelow = pixelRowCurrent + width + 1;
            // Current pixel and its neighbours.
            byte* cA = (byte*)pixelRowAbove;
            // The window is laid out as rows A B G, C D H, E F I. cA, cC and cE are the left
            // column of the rows above, at and below the pixel, cB, cD and cF the centre column,
            // and cG, cH and cI the right column. Rows are 4 × width bytes apart and columns 4
            // bytes apart. cD, the centre pixel itself, is never read by any formula.
            byte* cC = cA + 4 * width;
            byte* cE = cC + 4 * width;
            byte* cB = cA + 4;
            byte* cD = cC + 4;
            byte* cF = cE + 4;
            byte* cG = cB + 4;
            byte* cH = cD + 4;
            byte* cI = cF + 4;
            // The outer loop runs lineCount − 2 times and the inner loop width − 2 times, matching
            // the interior block.
            for (int j = 0; j < lineCount - 2; j++)
            {
                for (int i = 0; i < width - 2; i++)
                {
                    // Straight vertical gradient: bottom row minus top row with weights 1, 3, 1 (E
                    // + 3F + I − A − 3B − G). (x << 1) + x equals 3x, so 200 becomes 600. The
                    // magnitude is at most 5 × 255 = 1275, so int cannot overflow. Example: a top
                    // row of 0s and a bottom row of 255s gives 1275.
                    int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset] +
                             ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
                    // Straight horizontal gradient: left column minus right column with the same
                    // 1, 3, 1 weights (A + 3C + E − G − 3H − I). In the example above, with equal
                    // middle-row values, it is 0.
                    int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] + -cI[ChannelOffset];
                    // Absolute values. After this step both values lie in 0..1275, which is the
                    // only index range SquareTable sees.
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    // The two SquareTable entries are added and the sum is clamped to 65535, so
                    // SqrtByteTable is never indexed beyond 65535. The byte found there is the
                    // straight-pair candidate.
                    uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    // Stored in the scratch pixel so the diagonal pair below can be compared
                    // against it.
                    destinationBytesPerColor[ChannelOffset] = result;
                    // First diagonal gradient: bottom-right against top-left (F + H + 3I − 3A − B
                    // − C). Its weights also total 5 per side, so it too stays within ±1275.
                    gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] +
                         cF[ChannelOffset] + ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
                    // Second diagonal gradient: bottom-left against top-right (C + 3E + F − B − 3G
                    // − H).
                    gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] +
                         ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    // The output byte is the larger of the straight-pair result and the
                    // diagonal-pair result.
                    destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
                    *pixelRowBelow = destinationPixel;
                    // Once the whole scratch pixel has been stored, the destination moves one
                    // pixel and all nine source pointers move 4 bytes to the right.
                    pixelRowBelow += 1;
                    cA += 4;
                    cB += 4;
                    cC += 4;
                    cD += 4;
                    cE += 4;
                    cF += 4;
                    cG += 4;
                    cH += 4;
                    cI += 4;
                }
                // Row change. After width − 2 steps, cA sits at column width − 2 and the
                // destination at column width − 1. Skipping 2 pixels (8 bytes) lands cA on column
                // 0 and the destination on column 1 of the next row. Example, width 5: cA goes
                // from 3 to 5, which is the next row's column 0.
                pixelRowBelow += 2;
                cA += 8;
                cB += 8;
                cC += 8;
                cD += 8;
                cE += 8;
                cF += 8;
                cG += 8;
                cH += 8;
                cI += 8;
            }
        }
        // The left and right edge columns (rows 1..lineCount−2) only exist with at least three
        // rows. With fewer rows, the corner and end-pixel branches below handle them.
        if (lineCount >= 3)
        {
            // width ≥ 2 gives distinct left and right columns. width 1 is handled by the
            // single-column branch instead.
            if (width >= 2)
            {
                // First vertical line.
                uint* pixelRowBelow = pixelRowCurrent + width;
                // Left column. The missing left neighbours are replaced by the pixel's own column,
                // so cA, cC and cE alias cB, cD and cF. The destination (index width) is row 1,
                // column 0.
                byte* cA = (byte*)pixelRowAbove;
                byte* cC = cA + 4 * width;
                byte* cE = cC + 4 * width;
                byte* cB = cA;
                byte* cD = cC;
                byte* cF = cE;
                byte* cG = cB + 4;
                byte* cH = cD + 4;
                byte* cI = cF + 4;
                for (int i = 0; i < lineCount - 2; i++)
                {
                    // The same four formulas as in the interior. With the left column duplicated,
                    // the straight horizontal gradient reduces to centre minus right: B + 3D + F −
                    // G − 3H − I.
                    int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                        +
                             ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
                    int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) +
                             cE[ChannelOffset] + -cI[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = result;
                    gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                         ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
                    gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) +
                         cF[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
                    *pixelRowBelow = destinationPixel;
                    // Each step moves one row down: the destination by width pixels and the
                    // left-column pointers by 4 × width bytes. The aliases and right neighbours
                    // are then rebuilt from them so they stay in step.
                    pixelRowBelow += width;
                    cA += 4 * width;
                    cC += 4 * width;
                    cE += 4 * width;
                    cB = cA;
                    cD = cC;
                    cF = cE;
                    cG = cB + 4;
                    cH = cD + 4;
                    cI = cF + 4;
                }
                // Last vertical line
                pixelRowBelow = pixelRowCurrent + 2 * width - 1;
                // pixelRowAbove + width − 1 is pixel arithmetic done before the cast, while later
                // offsets are in bytes. Right column: cG, cH and cI stand in for the missing right
                // neighbours by aliasing cB, cD and cF, and the left neighbours sit 4 bytes back.
                // The destination index 2·width − 1 is row 1, last column.
                cG = (byte*)(pixelRowAbove + width - 1);
                cH = cG + 4 * width;
                cI = cH + 4 * width;
                cB = cG;
                cD = cH;
                cF = cI;
                cA = cB - 4;
                cC = cD - 4;
                cE = cF - 4;
                for (int i = 0; i < lineCount - 2; i++)
                {
                    int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                        +
                             ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
                    int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) +
                             cE[ChannelOffset] + -cI[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = result;
                    gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                         ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
                    gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) +
                         cF[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
                    *pixelRowBelow = destinationPixel;
                    // Only the right-column pointers move down 4 × width bytes. The others are
                    // rebuilt from them.
                    pixelRowBelow += width;
                    cG += 4 * width;
                    cH += 4 * width;
                    cI += 4 * width;
                    cB = cG;
                    cD = cH;
                    cF = cI;
                    cA = cB - 4;
                    cC = cD - 4;
                    cE = cF - 4;
                }
            }
            else
            {
                // Only one (vertical) line.
                uint* pixelRowBelow = pixelRowCurrent + 1;
                // With width 1 a row is one pixel (4 bytes) long, so the rows above, at and below
                // sit at cA, cA + 4 and cA + 8. All three pointers in a row alias the same pixel.
                // The destination starts at index 1, the second row.
                byte* cA = (byte*)pixelRowAbove;
                byte* cC = cA + 4;
                byte* cE = cC + 4;
                byte* cB = cA;
                byte* cD = cC;
                byte* cF = cE;
                byte* cG = cB;
                byte* cH = cD;
                byte* cI = cF;
                for (int j = 0; j < lineCount - 2; j++)
                {
                    // With left, centre and right equal in each row, the straight horizontal
                    // gradient is always 0. Example: rows above and below valued 0 and 100 give a
                    // vertical gradient of 500 and both diagonals 400, so the straight pair wins
                    // unless the tables say otherwise.
                    int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                        +
                             ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
                    int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) +
                             cE[ChannelOffset] + -cI[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = result;
                    gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                         ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
                    gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) +
                         cF[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
                    *pixelRowBelow = destinationPixel;
                    // One pixel onward is one row down in a single-column image.
                    pixelRowBelow += 1;
                    cA += 4;
                    cB += 4;
                    cC += 4;
                    cD += 4;
                    cE += 4;
                    cF += 4;
                    cG += 4;
                    cH += 4;
                    cI += 4;
                }
            }
        }
        // The top and bottom edge rows (columns 1..width−2) only exist with at least three
        // columns. Their end pixels are left to the corner branches.
        if (width >= 3)
        {
            // lineCount ≥ 2 gives distinct top and bottom rows. A single row uses the branch
            // further below.
            if (lineCount >= 2)
            {
                // First horizontal line.
                uint* pixelRowBelow = pixelRowCurrent + 1;
                // Top row. The missing row above is replaced by row 0 itself, so cA, cB and cG
                // alias cC, cD and cH. The destination starts at row 0, column 1, and cE, cF and
                // cI are row 1.
                byte* cA = (byte*)pixelRowAbove;
                byte* cC = cA;
                byte* cE = cC + 4 * width;
                byte* cB = cA + 4;
                byte* cD = cB;
                byte* cF = cE + 4;
                byte* cG = cB + 4;
                byte* cH = cG;
                byte* cI = cF + 4;
                for (int i = 0; i < width - 2; i++)
                {
                    // With the top row duplicated, the straight vertical gradient reduces to row 1
                    // minus row 0 with weights 1, 3, 1.
                    int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                        +
                             ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
                    int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) +
                             cE[ChannelOffset] + -cI[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = result;
                    gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                         ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
                    gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) +
                         cF[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
                    *pixelRowBelow = destinationPixel;
                    pixelRowBelow += 1;
                    // Only cA and cE are advanced. The other seven pointers are rebuilt from them,
                    // which keeps the aliases in step.
                    cA += 4;
                    cC = cA;
                    cE += 4;
                    cB = cA + 4;
                    cD = cB;
                    cF = cE + 4;
                    cG = cB + 4;
                    cH = cG;
                    cI = cF + 4;
                }
                // Last horizontal line.
                pixelRowBelow = pixelRowCurrent + width * lineCount - width + 1;
                // Bottom row. cA is row lineCount − 2, column 0, and the missing row below is
                // replaced by the last row, so cE, cF and cI alias cC, cD and cH. The destination
                // index width·lineCount − width + 1 is last row, column 1; for 5×4 that is 16.
                cA = (byte*)(pixelRowAbove + width * lineCount - 2 * width);
                cC = cA + 4 * width;
                cE = cC;
                cB = cA + 4;
                cD = cC + 4;
                cF = cD;
                cG = cB + 4;
                cH = cD + 4;
                cI = cH;
                for (int i = 0; i < width - 2; i++)
                {
                    int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                        +
                             ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
                    int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) +
                             cE[ChannelOffset] + -cI[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = result;
                    gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                         ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
                    gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) +
                         cF[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
                    *pixelRowBelow = destinationPixel;
                    pixelRowBelow += 1;
                    // Only cA and cC are advanced. The rest are rebuilt from them each step.
                    cA += 4;
                    cC += 4;
                    cE = cC;
                    cB = cA + 4;
                    cD = cC + 4;
                    cF = cD;
                    cG = cB + 4;
                    cH = cD + 4;
                    cI = cH;
                }
            }
            else
            {
                // Only one (horizontal) line.
                uint* pixelRowBelow = pixelRowCurrent + 1;
                // Single row. All three window rows alias row 0, so the straight vertical gradient
                // is always 0. Only columns 1..width−2 are written here. The two end pixels are
                // handled by the final else branch.
                byte* cA = (byte*)pixelRowAbove;
                byte* cC = cA;
                byte* cE = cC;
                byte* cB = cA + 4;
                byte* cD = cB;
                byte* cF = cD;
                byte* cG = cB + 4;
                byte* cH = cG;
                byte* cI = cH;
                for (int i = 0; i < width - 2; i++)
                {
                    // With left value l and right value r, the straight horizontal gradient is 5(l
                    // − r) and both diagonals are ±4(l − r), whatever the centre value. For l = 10
                    // and r = 30 that gives magnitudes 100, 80 and 80.
                    int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                        +
                             ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
                    int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) +
                             cE[ChannelOffset] + -cI[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = result;
                    gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                         ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
                    gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) +
                         cF[ChannelOffset];
                    gA = (gA <= 0) ? -gA : gA;
                    gB = (gB <= 0) ? -gB : gB;
                    squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
                    result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
                    destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
                    *pixelRowBelow = destinationPixel;
                    // One pixel to the right. cA leads and the other pointers are rebuilt from it.
                    pixelRowBelow += 1;
                    cA += 4;
                    cC = cA;
                    cE = cC;
                    cB = cA + 4;
                    cD = cB;
                    cF = cD;
                    cG = cB + 4;
                    cH = cG;
                    cI = cH;
                }
            }
        }
        // Corners, run whenever both sides are at least 2. The else-if chain that follows covers a
        // 1×1 image, a single column with at least two rows, and the remaining case of a single
        // row with width ≥ 2. Each corner replicates both of its missing sides.
        if ((width >= 2) && (lineCount >= 2))
        {
            // Top-left, index 0. Writing p(r,c) for a source pixel: cA, cB, cC and cD alias
            // p(0,0), cG and cH alias p(0,1), cE and cF alias p(1,0), and cI is p(1,1).
            uint* pixelRowBelow = pixelRowCurrent;
            byte* cA = (byte*)pixelRowAbove;
            byte* cC = cA;
            byte* cE = cC + 4 * width;
            byte* cB = cA;
            byte* cD = cB;
            byte* cF = cE;
            byte* cG = cB + 4;
            byte* cH = cG;
            byte* cI = cF + 4;
            int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                     ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            // With those aliases, the straight horizontal gradient is 4·p(0,0) − 4·p(0,1) + p(1,0)
            // − p(1,1).
            int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                     -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
            // Top-right, index width − 1. The centre and right pointers cB, cD, cG and cH alias
            // p(0,width−1), and cF and cI alias p(1,width−1). cA and cC are 4 bytes back at
            // p(0,width−2), and cE is p(1,width−2).
            pixelRowBelow = pixelRowCurrent + width - 1;
            cG = (byte*)(pixelRowAbove + width - 1);
            cH = cG;
            cI = cH + 4 * width;
            cB = cG;
            cD = cB;
            cF = cI;
            cA = cB - 4;
            cC = cA;
            cE = cF - 4;
            gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                 ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                 -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
            // Bottom-left, index width·(lineCount−1). cA and cB are p(lineCount−2,0) and cG is
            // p(lineCount−2,1). The bottom window row aliases the last image row.
            pixelRowBelow = pixelRowCurrent + width * lineCount - width;
            cA = (byte*)(pixelRowAbove + width * lineCount - 2 * width);
            cC = cA + 4 * width;
            cE = cC;
            cB = cA;
            cD = cC;
            cF = cD;
            cG = cB + 4;
            cH = cD + 4;
            cI = cH;
            // Here the straight vertical gradient is 4·p(last,0) + p(last,1) − 4·p(lineCount−2,0)
            // − p(lineCount−2,1).
            gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                 ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                 -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
            // Bottom-right, index width·lineCount − 1. cG is found by pixel arithmetic before the
            // cast. Example, 5×4: output index 19, cG at source index 14 (row 2, column 4), and
            // cH, cI, cD and cF alias index 19.
            pixelRowBelow = pixelRowCurrent + width * lineCount - 1;
            cG = (byte*)(pixelRowAbove + width * lineCount - width - 1);
            cH = cG + 4 * width;
            cI = cH;
            cB = cG;
            cD = cH;
            cF = cD;
            cA = cB - 4;
            cC = cD - 4;
            cE = cC;
            gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                 ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                 -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
        }
        else if ((width == 1) && (lineCount == 1))
        {
            // 1×1 image. All nine pointers alias the single pixel a, so every gradient cancels:
            // the vertical one is −a − 3a − a + a + 3a + a = 0. The output byte is whatever the
            // tables give for two zero gradients.
            uint* pixelRowBelow = pixelRowCurrent;
            byte* cA = (byte*)pixelRowAbove;
            byte* cB = cA;
            byte* cC = cA;
            byte* cD = cA;
            byte* cE = cD;
            byte* cF = cD;
            byte* cG = cD;
            byte* cH = cG;
            byte* cI = cG;
            int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                     ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                     -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
        }
        else if (width == 1)
        {
            // Single column with lineCount ≥ 2. Any rows between the ends were written by the
            // single-column loop, so only the top and bottom pixels remain. For the top pixel, row
            // 0 stands in for the missing row above and cE, cF and cI point 4 bytes on to row 1.
            uint* pixelRowBelow = pixelRowCurrent;
            byte* cA = (byte*)pixelRowAbove;
            byte* cC = cA;
            byte* cE = cC + 4;
            byte* cB = cA;
            byte* cD = cB;
            byte* cF = cE;
            byte* cG = cB;
            byte* cH = cG;
            byte* cI = cF;
            int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                     ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                     -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
            // Bottom of the single column, index lineCount − 1. Because width is 1,
            // width·lineCount − 2·width is lineCount − 2, so cA, cB and cG are the second-last
            // row. The last row aliases the missing row below.
            pixelRowBelow = pixelRowCurrent + width * lineCount - width;
            cA = (byte*)(pixelRowAbove + width * lineCount - 2 * width);
            cC = cA + 4;
            cE = cC;
            cB = cA;
            cD = cC;
            cF = cD;
            cG = cB;
            cH = cD;
            cI = cH;
            gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                 ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                 -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
        }
        else
        {
            // Only one row with width ≥ 2 can reach here, and its inner columns were written by
            // the single-row loop. Left end: all left and centre pointers alias p(0,0), and cG, cH
            // and cI alias p(0,1).
            uint* pixelRowBelow = pixelRowCurrent;
            byte* cA = (byte*)pixelRowAbove;
            byte* cC = cA;
            byte* cE = cC;
            byte* cB = cA;
            byte* cD = cB;
            byte* cF = cD;
            byte* cG = cB + 4;
            byte* cH = cG;
            byte* cI = cH;
            int gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                     ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            int gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                     -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            uint squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            byte result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
            // Right end, index width − 1. The centre and right pointers alias the last pixel, and
            // the left pointers alias the pixel 4 bytes before it.
            pixelRowBelow = pixelRowCurrent + width - 1;
            cG = (byte*)(pixelRowAbove + width - 1);
            cH = cG;
            cI = cH;
            cB = cG;
            cD = cB;
            cF = cD;
            cA = cB - 4;
            cC = cA;
            cE = cC;
            gA = -cA[ChannelOffset] + -((cB[ChannelOffset] << 1) + cB[ChannelOffset]) + -cG[ChannelOffset] + cE[ChannelOffset]
                +
                 ((cF[ChannelOffset] << 1) + cF[ChannelOffset]) + cI[ChannelOffset];
            gB = cA[ChannelOffset] + -cG[ChannelOffset] + ((cC[ChannelOffset] << 1) + cC[ChannelOffset]) - ((cH[ChannelOffset] << 1) + cH[ChannelOffset]) + cE[ChannelOffset] +
                 -cI[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = result;
            gA = -((cA[ChannelOffset] << 1) + cA[ChannelOffset]) + -cB[ChannelOffset] + -cC[ChannelOffset] + cH[ChannelOffset] + cF[ChannelOffset] +
                 ((cI[ChannelOffset] << 1) + cI[ChannelOffset]);
            gB = -cB[ChannelOffset] + -((cG[ChannelOffset] << 1) + cG[ChannelOffset]) + cC[ChannelOffset] - cH[ChannelOffset] + ((cE[ChannelOffset] << 1) + cE[ChannelOffset]) + cF[ChannelOffset];
            gA = (gA <= 0) ? -gA : gA;
            gB = (gB <= 0) ? -gB : gB;
            squareSum = ImageLookupTables.SquareTable[gA] + ImageLookupTables.SquareTable[gB];
            result = ImageLookupTables.SqrtByteTable[(squareSum < 65535) ? squareSum : 65535];
            destinationBytesPerColor[ChannelOffset] = (byte)((destinationBytesPerColor[ChannelOffset] > result) ? destinationBytesPerColor[ChannelOffset] : result);
            *pixelRowBelow = destinationPixel;
        }
    }
}
