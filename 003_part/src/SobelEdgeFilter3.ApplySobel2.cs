internal sealed partial class SobelEdgeFilter3
{
    /// <summary>
    /// Fills every pixel of dst with a gradient magnitude computed from byte 3 of the 3x3
    /// neighbourhood around the same pixel in src, writing each of the width*height outputs exactly
    /// once. Both buffers are row-major with width 4-byte pixels per row and no padding. The
    /// interior is done first, then the left and right columns, the top and bottom rows, and
    /// finally the four corners, so that every pass can use plain pointer steps. Where a neighbour
    /// falls outside the image, the nearest edge row or column is read in its place.
    /// </summary>
    private static unsafe void ApplySobel2(int width, int height, uint* src, uint* dst)
    {
        // Scratch output pixel: only its fourth byte (p[3]) is ever assigned, so the other three
        // bytes stay zero in every value written to dst.
        uint v = 0;
        // p gives byte access to v, so the result byte lands at the same byte offset 3 in the dst
        // pixel that is read from each src pixel.
        byte* p = (byte*)(&v);

        // Zero or negative sizes are rejected before any pointer is formed, so every branch below
        // can assume at least one row and one column.
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        // dst is written while src is still being read, so outputs depend only on the input when
        // the two buffers do not overlap.
        if (src == null)
            throw new InvalidArgumentException();
        if (dst == null)
            throw new InvalidArgumentException();

        // Interior pass. It needs a full 3x3 window, so it covers only rows 1..height-2 and
        // columns 1..width-2. For a 5x4 image that is 3x2 = 6 pixels.
        if (width >= 3 && height >= 3)
        {
            unsafe
            {
                // Output starts at row 1, column 1, the first pixel whose window lies fully inside
                // the image.
                uint* dp = dst + width + 1;
                // Naming used in every block: rp1, p1, p4 are the left, centre and right pixels of
                // the upper row; rp2, p2, p5 are the middle row; rp3, p3, p6 are the lower row.
                // Each points at the first byte of a 4-byte pixel, and [3] reads its fourth byte.
                byte* rp1 = (byte*)(src);
                byte* rp2 = rp1 + width * 4;
                byte* rp3 = rp2 + width * 4;
                // Centre column starts one pixel (4 bytes) right of the left column.
                byte* p1 = rp1 + 4;
                byte* p2 = rp2 + 4;
                byte* p3 = rp3 + 4;
                // Right column starts two pixels right of the left column, so the window spans
                // columns 0..2 on the first step.
                byte* p4 = p1 + 4;
                byte* p5 = p2 + 4;
                byte* p6 = p3 + 4;
                int x, y;
                // Each outer step handles one output row; each inner step slides all nine pointers
                // and dp right by one pixel.
                for (y = 0; y < height - 2; ++y)
                {
                    for (x = 0; x < width - 2; ++x)
                    {
                        // Vertical difference: lower row minus upper row, with weight 3 on the
                        // outer pixels and 11 on the centre column ((x<<3)+(x<<1)+x = 11x,
                        // (x<<1)+x = 3x). With upper 10,20,30 and lower 40,50,60, vx =
                        // -(30+220+90) + (120+550+180) = 510. The range is -4335..4335 (255*17).
                        int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                        // Horizontal difference: left column minus right column with the same
                        // 3/11/3 weights, using rp2 and p5 for the middle row. The centre pixel
                        // has weight 0 in both sums. With the rows above, plus middle left 5 and
                        // right 15, vy = 30-90+55-165+120-180 = -230.
                        int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                        // Branch-free absolute value. vx>>31 is -1 for a negative vx and 0
                        // otherwise, which selects -vx or vx. -230 becomes 230. It cannot
                        // overflow, since |vx| is at most 4335.
                        vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                        vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                        // Both magnitudes, 0..4335, index SquareTable, so that table must hold
                        // entries up to index 4335. Their sum is a uint.
                        uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                        // Subtraction binds tighter than the shift, so flag is -1 when n < 65535
                        // and 0 when n >= 65535. The cast to int cannot wrap, since the sum stays
                        // far below int.MaxValue.
                        int flag = (int)n - 65535 >> 31;
                        // Branch-free min(n, 65535): n = 1000 gives flag -1 and keeps 1000; n =
                        // 70000 gives flag 0 and becomes 65535. This keeps the SqrtByteTable index
                        // within 0..65535.
                        n = (uint)(~flag & 65535) | (uint)flag & n;
                        // The clamped sum selects the single result byte; every pixel in every
                        // block goes through this same table.
                        byte b = ImageLookupTables.SqrtByteTable[(int)n];
                        // Only byte 3 of v changes, so the stored pixel is the result byte at
                        // offset 3 with zeros elsewhere.
                        p[3] = b;
                        *dp = v;
                        ++dp;
                        rp1 += 4;
                        rp2 += 4;
                        rp3 += 4;
                        p1 += 4;
                        p2 += 4;
                        p3 += 4;
                        p4 += 4;
                        p5 += 4;
                        p6 += 4;
                    }
                    // The inner loop stopped at column width-2 of the current row. Adding 2 to dp
                    // and 8 bytes to each pointer skips the last two columns and lands on column 1
                    // (dp) and column 0 (window) of the next row.
                    dp += 2;
                    rp1 += 8;
                    rp2 += 8;
                    rp3 += 8;
                    p1 += 8;
                    p2 += 8;
                    p3 += 8;
                    p4 += 8;
                    p5 += 8;
                    p6 += 8;
                }
            }
        }
        // Left and right edge columns, rows 1..height-2 only. Corners are left to the final block,
        // and columns 1..width-2 of these rows were written by the interior pass.
        if (height >= 3)
        {
            if (width >= 2)
            {
                unsafe
                {
                    // Starts at row 1, column 0, the first left-edge pixel below the corner.
                    uint* dp = dst + width;
                    byte* rp1 = (byte*)(src);
                    byte* rp2 = rp1 + width * 4;
                    byte* rp3 = rp2 + width * 4;
                    // There is no column to the left, so the left pointers alias the centre
                    // column; the horizontal sum then reduces to column 0 minus column 1.
                    byte* p1 = rp1;
                    byte* p2 = rp2;
                    byte* p3 = rp3;
                    // The right neighbour is column 1, which exists because width >= 2 here.
                    byte* p4 = p1 + 4;
                    byte* p5 = p2 + 4;
                    byte* p6 = p3 + 4;
                    int y;
                    for (y = 0; y < height - 2; ++y)
                    {
                        int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                        int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                        vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                        vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                        uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                        int flag = (int)n - 65535 >> 31;
                        n = (uint)(~flag & 65535) | (uint)flag & n;
                        byte b = ImageLookupTables.SqrtByteTable[(int)n];
                        p[3] = b;
                        *dp = v;
                        // Moves down one row in both buffers; every pointer is rebuilt from
                        // rp1..rp3, which advance by one row stride (width*4 bytes).
                        dp += width;
                        rp1 += width * 4;
                        rp2 += width * 4;
                        rp3 += width * 4;
                        p1 = rp1;
                        p2 = rp2;
                        p3 = rp3;
                        p4 = p1 + 4;
                        p5 = p2 + 4;
                        p6 = p3 + 4;
                    }
                    // Right edge: dst index 2*width-1 is row 1, last column.
                    dp = (dst + (width * 2)) - 1;
                    // src + width is the start of row 1 in uint units; stepping back 4 bytes gives
                    // row 0, last column, the top of the window.
                    p4 = (byte*)(src + width) - 4;
                    p5 = p4 + width * 4;
                    p6 = p5 + width * 4;
                    // There is no column to the right, so the right pointers p4..p6 are also used
                    // as the centre column.
                    p1 = p4;
                    p2 = p5;
                    p3 = p6;
                    // The left neighbour is one pixel (4 bytes) before the last column.
                    rp1 = p1 - 4;
                    rp2 = p2 - 4;
                    rp3 = p3 - 4;
                    int k;
                    for (k = 0; k < height - 2; ++k)
                    {
                        int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                        int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                        vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                        vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                        uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                        int flag = (int)n - 65535 >> 31;
                        n = (uint)(~flag & 65535) | (uint)flag & n;
                        byte b = ImageLookupTables.SqrtByteTable[(int)n];
                        p[3] = b;
                        *dp = v;
                        dp += width;
                        // Only the right-column pointers advance a row; the others are derived
                        // from them again below.
                        p4 += width * 4;
                        p5 += width * 4;
                        p6 += width * 4;
                        p1 = p4;
                        p2 = p5;
                        p3 = p6;
                        rp1 = p1 - 4;
                        rp2 = p2 - 4;
                        rp3 = p3 - 4;
                    }
                }
            }
            else
            {
                unsafe
                {
                    // Single-column image of height >= 3: pixel i is also row i, so output indexes
                    // 1..height-2 are written here.
                    uint* dp = dst + 1;
                    byte* rp1 = (byte*)(src);
                    // With width 1, the next pixel in memory is the next row, so 4-byte offsets
                    // step between rows.
                    byte* rp2 = rp1 + 4;
                    byte* rp3 = rp2 + 4;
                    byte* p1 = rp1;
                    byte* p2 = rp2;
                    byte* p3 = rp3;
                    byte* p4 = p1;
                    byte* p5 = p2;
                    byte* p6 = p3;
                    int y;
                    // All three columns alias each other, so vy always cancels to 0 and only the
                    // vertical difference contributes.
                    for (y = 0; y < height - 2; ++y)
                    {
                        int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                        int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                        vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                        vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                        uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                        int flag = (int)n - 65535 >> 31;
                        n = (uint)(~flag & 65535) | (uint)flag & n;
                        byte b = ImageLookupTables.SqrtByteTable[(int)n];
                        p[3] = b;
                        *dp = v;
                        ++dp;
                        rp1 += 4;
                        rp2 += 4;
                        rp3 += 4;
                        p1 = rp1;
                        p2 = rp2;
                        p3 = rp3;
                        p4 = p1;
                        p5 = p2;
                        p6 = p3;
                    }
                }
            }
        }
        // Top and bottom edge rows, columns 1..width-2 only; corners come last.
        if (width >= 3)
        {
            if (height >= 2)
            {
                unsafe
                {
                    // Top row, starting at column 1.
                    uint* dp = dst + 1;
                    byte* rp1 = (byte*)(src);
                    // There is no row above, so the upper row aliases row 0 (rp2 and p5 point at
                    // the same pixels as rp1 and p4).
                    byte* rp2 = rp1;
                    // The lower row is row 1, which exists because height >= 2 here.
                    byte* rp3 = rp2 + width * 4;
                    byte* p1 = rp1 + 4;
                    byte* p2 = p1;
                    byte* p3 = rp3 + 4;
                    byte* p4 = p1 + 4;
                    byte* p5 = p4;
                    byte* p6 = p3 + 4;
                    int x;
                    for (x = 0; x < width - 2; ++x)
                    {
                        int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                        int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                        vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                        vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                        uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                        int flag = (int)n - 65535 >> 31;
                        n = (uint)(~flag & 65535) | (uint)flag & n;
                        byte b = ImageLookupTables.SqrtByteTable[(int)n];
                        p[3] = b;
                        *dp = v;
                        ++dp;
                        rp1 += 4;
                        // Row pointers are rebuilt each step so the aliasing between the upper and
                        // middle rows is kept while the window slides right.
                        rp2 = rp1;
                        rp3 += 4;
                        p1 = rp1 + 4;
                        p2 = p1;
                        p3 = rp3 + 4;
                        p4 = p1 + 4;
                        p5 = p4;
                        p6 = p3 + 4;
                    }
                    // Bottom row, column 1.
                    dp = dst + (height - 1) * width + 1;
                    // Pointer arithmetic on uint* counts pixels: width*height - 2*width is the
                    // start of row height-2, the row above the bottom one.
                    rp1 = (byte*)(src + width * height - (width << 1));
                    rp2 = rp1 + width * 4;
                    // There is no row below, so the lower row aliases the bottom row.
                    rp3 = rp2;
                    p1 = rp1 + 4;
                    p2 = rp2 + 4;
                    p3 = p2;
                    p4 = p1 + 4;
                    p5 = p2 + 4;
                    p6 = p5;
                    for (x = 0; x < width - 2; ++x)
                    {
                        int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                        int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                        vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                        vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                        uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                        int flag = (int)n - 65535 >> 31;
                        n = (uint)(~flag & 65535) | (uint)flag & n;
                        byte b = ImageLookupTables.SqrtByteTable[(int)n];
                        p[3] = b;
                        *dp = v;
                        ++dp;
                        rp1 += 4;
                        rp2 += 4;
                        rp3 = rp2;
                        p1 = rp1 + 4;
                        p2 = rp2 + 4;
                        p3 = p2;
                        p4 = p1 + 4;
                        p5 = p2 + 4;
                        p6 = p5;
                    }
                }
            }
            else
            {
                unsafe
                {
                    // Single-row image of width >= 3: output indexes 1..width-2. With all rows
                    // aliased, vx always cancels to 0.
                    uint* dp = dst + 1;
                    byte* rp1 = (byte*)(src);
                    // Upper, middle and lower rows are the same row 0.
                    byte* rp2 = rp1;
                    byte* rp3 = rp2;
                    byte* p1 = rp1 + 4;
                    byte* p2 = p1;
                    byte* p3 = p2;
                    byte* p4 = p1 + 4;
                    byte* p5 = p4;
                    byte* p6 = p5;
                    int x;
                    for (x = 0; x < width - 2; ++x)
                    {
                        int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                        int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                        vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                        vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                        uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                        int flag = (int)n - 65535 >> 31;
                        n = (uint)(~flag & 65535) | (uint)flag & n;
                        byte b = ImageLookupTables.SqrtByteTable[(int)n];
                        p[3] = b;
                        *dp = v;
                        ++dp;
                        rp1 += 4;
                        rp2 = rp1;
                        rp3 = rp2;
                        p1 = rp1 + 4;
                        p2 = p1;
                        p3 = p2;
                        p4 = p1 + 4;
                        p5 = p4;
                        p6 = p5;
                    }
                }
            }
        }
        unsafe
        {
            // Corner pixels. With width and height at least 2, each corner has one real neighbour
            // in each direction, and the missing side aliases the edge row or column.
            if (width >= 2 && height >= 2)
            {
                // Top-left: the upper row is row 0 and the left column is column 0. The lower row
                // is row 1 and the right column is column 1.
                uint* dp = dst;
                byte* rp1 = (byte*)(src);
                byte* rp2 = rp1;
                byte* rp3 = rp2 + width * 4;
                byte* p1 = rp1;
                byte* p2 = p1;
                byte* p3 = rp3;
                byte* p4 = p1 + 4;
                byte* p5 = p4;
                byte* p6 = p3 + 4;
                int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                int flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                byte b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
                // From index 0, moving width-1 pixels reaches the top-right corner.
                dp += width - 1;
                // Top-right: the right column aliases column width-1, the left neighbour is column
                // width-2, and the lower row is row 1.
                p4 = (byte*)(src + width) - 4;
                p5 = p4;
                p6 = p5 + width * 4;
                p1 = p4;
                p2 = p1;
                p3 = p6;
                rp1 = p1 - 4;
                rp2 = rp1;
                rp3 = p3 - 4;
                vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
                // Bottom-left corner: index (height-1)*width.
                dp = dst + width * height - width;
                // The upper row is row height-2 and the lower row aliases the bottom row.
                rp1 = (byte*)(src + width * height - (width << 1));
                rp2 = rp1 + width * 4;
                rp3 = rp2;
                p1 = rp1;
                p2 = rp2;
                p3 = p2;
                p4 = p1 + 4;
                p5 = p2 + 4;
                p6 = p5;
                vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
                // Bottom-right corner, the last pixel of dst.
                dp = (dst + width * height) - 1;
                // src + width*height - width is row height-1, column 0; stepping back 4 bytes
                // gives row height-2, last column.
                p4 = (byte*)(src + width * height - width) - 4;
                p5 = p4 + width * 4;
                p6 = p5;
                p1 = p4;
                p2 = p5;
                p3 = p2;
                rp1 = p1 - 4;
                rp2 = p2 - 4;
                rp3 = rp2;
                vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
            }
            else if (width == 1 && height == 1)
            {
                // 1x1 image: all nine pointers alias the single pixel, so vx and vy both cancel to
                // 0 and the result is the table value for twice SquareTable[0], after clamping.
                uint* dp = dst;
                byte* rp1 = (byte*)(src);
                byte* rp2 = rp1;
                byte* rp3 = rp2;
                byte* p1 = rp1;
                byte* p2 = p1;
                byte* p3 = p2;
                byte* p4 = p1;
                byte* p5 = p4;
                byte* p6 = p5;
                int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                int flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                byte b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
            }
            else if (width == 1)
            {
                // Single column with height >= 2. This writes index 0 here and the last index
                // below; indexes 1..height-2 were covered by the width==1 branch above when height
                // >= 3.
                uint* dp = dst;
                byte* rp1 = (byte*)(src);
                byte* rp2 = rp1;
                // With width 1, rp2 + 4 is row 1, used as the lower row for the top pixel.
                byte* rp3 = rp2 + 4;
                byte* p1 = rp1;
                byte* p2 = p1;
                byte* p3 = rp3;
                byte* p4 = p1;
                byte* p5 = p4;
                byte* p6 = p3;
                int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                int flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                byte b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
                // With width 1, width*height - 1 is height-1, the bottom pixel.
                dp = dst + width * height - 1;
                // With width 1, this is row height-2, the upper row for the bottom pixel. Its
                // lower row aliases the bottom row.
                rp1 = (byte*)(src + width * height - (width << 1));
                rp2 = rp1 + 4;
                rp3 = rp2;
                p1 = rp1;
                p2 = rp2;
                p3 = rp3;
                p4 = rp1;
                p5 = rp2;
                p6 = p5;
                vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
            }
            else
            {
                // Single row with width >= 2. This writes the two ends; the middle was written by
                // the height-1 branch when width >= 3. The left end uses column 0 as both left and
                // centre.
                uint* dp = dst;
                byte* rp1 = (byte*)(src);
                byte* rp2 = rp1;
                byte* rp3 = rp2;
                byte* p1 = rp1;
                byte* p2 = p1;
                byte* p3 = p2;
                byte* p4 = p1 + 4;
                byte* p5 = p4;
                byte* p6 = p5;
                int vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                int vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                uint n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                int flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                byte b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
                // Right end: centre and right alias the last column and the left neighbour is
                // column width-2. As in every single-row case, vx cancels to 0.
                dp = (dst + (width - 1));
                p4 = (byte*)(src + width) - 4;
                p5 = p4;
                p6 = p5;
                p1 = p4;
                p2 = p1;
                p3 = p2;
                rp1 = p1 - 4;
                rp2 = rp1;
                rp3 = rp2;
                vx = -((rp1[3] << 1) + rp1[3]) - ((p1[3] << 3) + (p1[3] << 1) + p1[3]) - ((p4[3] << 1) + p4[3]) + ((rp3[3] << 1) + rp3[3]) + ((p3[3] << 3) + (p3[3] << 1) + p3[3]) + ((p6[3] << 1) + p6[3]);
                vy = (rp1[3] << 1) + rp1[3] - ((p4[3] << 1) + p4[3]) + ((rp2[3] << 3) + (rp2[3] << 1) + rp2[3]) - ((p5[3] << 3) + (p5[3] << 1) + p5[3]) + ((rp3[3] << 1) + rp3[3]) - ((p6[3] << 1) + p6[3]);
                vx = ((vx >> 31) & (-vx)) | ((~(vx >> 31)) & vx);
                vy = ((vy >> 31) & (-vy)) | ((~(vy >> 31)) & vy);
                n = ImageLookupTables.SquareTable[vx] + ImageLookupTables.SquareTable[vy];
                flag = (int)n - 65535 >> 31;
                n = (uint)(~flag & 65535) | (uint)flag & n;
                b = ImageLookupTables.SqrtByteTable[(int)n];
                p[3] = b;
                *dp = v;
            }
        }
    }
}
