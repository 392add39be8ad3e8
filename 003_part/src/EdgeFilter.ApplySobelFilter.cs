/*
 * Filters a 4-byte-per-pixel image with a 3x3 kernel, 18 times each pixel minus its eight
 * neighbours, applied separately to bytes 0, 1 and 2. Each sum is clamped to 0..2558 and mapped
 * through ImageLookupTables.Step10Table. Where a neighbour would lie outside the image, the
 * nearest edge pixel is used instead. An interior pass, border column and row passes, and
 * single-pixel corner and end cases write each output pixel exactly once for any width and height
 * of at least 1. Output goes to a caller buffer or a pooled block, and is copied back into the
 * source when requested or when the block was used.
 */
using System;
using System.Drawing.Imaging;
using System.Security;
using System.Windows.Forms;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Takes width*height pixels of 4 bytes each, stored row after row with no padding, since every
    /// row step below is exactly width&lt;&lt;2 bytes. buffer may be null, in which case a block is
    /// allocated for the output; otherwise it must hold at least width*height uints. copyBack only
    /// matters when buffer is given: with it false the result stays in buffer and pixels is left
    /// unchanged.
    /// </summary>
    private static unsafe void ApplySobelFilter(int width, int height, uint* pixels, uint* buffer, bool copyBack)
    {
        int pixelCount = 0;
        // The output pixel is assembled here one byte at a time and then stored as a whole uint.
        uint packed = 0;
        // Byte view of packed; byte index 0 maps to the same end of the uint as byte 0 of each
        // input pixel read through a byte pointer, so channel positions are preserved.
        byte* packedBytes = null;
        // Write cursor into target, repositioned at the start of every pass.
        uint* output = null;
        // Either 0 or -1 (all bits set) after each shift by 31; used to pick between a sum and the
        // upper limit without a branch.
        int mask = 0;
        // The nine pointers address the 3x3 window at byte level: with the centre at (x, y),
        // topLeft is (x-1, y-1), top is (x, y-1), topRight is (x+1, y-1), left and right sit on
        // row y, and the bottom three sit on row y+1. Index 0, 1 or 2 on each selects that byte of
        // the pixel. At the image border several of them are set to the same address.
        byte* center = null;
        byte* top = null;
        byte* bottom = null;
        byte* left = null;
        byte* topLeft = null;
        byte* bottomLeft = null;
        byte* topRight = null;
        byte* right = null;
        byte* bottomRight = null;
        // Hold each channel's kernel sum, then the clamped table index for that channel.
        int blue = 0;
        int green = 0;
        int red = 0;
        // Set only when the method allocates its own output block; it is disposed on both the
        // success path and the failure path.
        PooledBlock block = null;
        // Where every filtered pixel is written: the caller's buffer or the start of the allocated
        // block.
        uint* target = null;
        // These argument checks run before the try block, so their exceptions reach the caller
        // directly instead of being wrapped like the failures below.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        // Only pixels is required; a null buffer selects the allocation path instead of failing.
        if ((uint*)0 == pixels)
        {
            throw new InvalidArgumentException();
        }
        try
        {
            // Number of uints that the output and the final copy-back cover.
            pixelCount = width * height;
            if ((uint*)0 == buffer)
            {
                // The output size in bytes (pixelCount*4) is rounded up to a multiple of 4096:
                // alignedBytes is that size with its low 12 bits cleared and remainder is those
                // low bits. For 1000 pixels, 4000 bytes gives alignedBytes 0 and remainder 4000,
                // so 4096 bytes are requested; for 1024 pixels, 4096 bytes has remainder 0 and is
                // requested as is.
                int alignedBytes = (pixelCount << 2) & -4096;
                int remainder = (pixelCount << 2) & 0xfff;
                block = BlockAllocator.AllocateStandardBytes(remainder == 0 ? (pixelCount << 2) : (alignedBytes + 0x1000), false);
                // A null block raises AbortException inside the try, so the catch below turns it
                // into a LookupMissException.
                if ((object)block == null)
                {
                    throw new AbortException();
                }
                // The block's base address is used as a uint array; after the rounding above it
                // spans at least pixelCount*4 bytes.
                target = (uint*)block.baseAddress;
            }
            else
            {
                // The caller's buffer must not overlap pixels: neighbours are always read from
                // pixels, so output written over not-yet-read input would change later results.
                target = buffer;
            }
            // Taken once; every pass below fills packedBytes[0..3] and then stores packed.
            packedBytes = (byte*)(&packed);
            // Interior pass: covers every pixel whose eight neighbours all lie inside the image,
            // that is columns 1..width-2 of rows 1..height-2.
            if ((width >= 3) && (height >= 3))
            {
                // The first interior output is row 1, column 1.
                output = target + width + 1;
                // The three rows of the window start one row apart (width<<2 bytes) and the three
                // columns one pixel apart (4 bytes).
                topLeft = (byte*)pixels;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = topLeft + 4;
                center = left + 4;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                // height-2 rows of width-2 pixels each; for a 5x4 image that is 2 rows of 3
                // pixels.
                for (int i = 0; i < (height - 2); i++)
                {
                    for (int j = 0; j < (width - 2); j++)
                    {
                        // Kernel sum for byte 0: 18 times the centre (16c + 2c by shifts) minus
                        // the eight neighbours. The weights add up to 10, so a flat area of value
                        // v gives 10v; a centre of 200 with all neighbours 0 gives 3600, and a
                        // centre of 0 with neighbours 255 gives -2040.
                        blue = (((((((((0 - topLeft[0])
                            - top[0])
                            - topRight[0])
                            - left[0])
                            + ((center[0] << 4) + (center[0] << 1)))
                            - right[0])
                            - bottomLeft[0])
                            - bottom[0])
                            - bottomRight[0]);
                        // Branch-free lower clamp: blue >> 31 is -1 for a negative sum and 0
                        // otherwise, so its complement ANDed with blue turns -2040 into 0 and
                        // leaves positive sums unchanged.
                        blue = (~(blue >> 0x1f)) & blue;
                        // 0x9fe is 2558; the shift yields -1 only when the sum exceeds 2558, as
                        // 3600 does.
                        mask = (0x9fe - blue) >> 0x1f;
                        // Picks 2558 when mask is -1 and the sum itself when it is 0, so the index
                        // ends in 0..2558; a flat area of 255 gives 2550 and is not clamped.
                        blue = (~mask & blue) | (mask & 0x9fe);
                        // The clamped sum indexes the table directly, so the table has to cover
                        // indices 0 through 2558; the looked-up byte becomes output byte 0.
                        packedBytes[0] = ImageLookupTables.Step10Table[blue];
                        // Same kernel on byte 1 of each neighbour; the three channels are computed
                        // independently and never mix.
                        green = (((((((((0 - topLeft[1])
                            - top[1])
                            - topRight[1])
                            - left[1])
                            + ((center[1] << 4) + (center[1] << 1)))
                            - right[1])
                            - bottomLeft[1])
                            - bottom[1])
                            - bottomRight[1]);
                        green = (~(green >> 0x1f)) & green;
                        mask = (0x9fe - green) >> 0x1f;
                        green = (~mask & green) | (mask & 0x9fe);
                        packedBytes[1] = ImageLookupTables.Step10Table[green];
                        // And again on byte 2.
                        red = (((((((((0 - topLeft[2])
                            - top[2])
                            - topRight[2])
                            - left[2])
                            + ((center[2] << 4) + (center[2] << 1)))
                            - right[2])
                            - bottomLeft[2])
                            - bottom[2])
                            - bottomRight[2]);
                        red = (~(red >> 0x1f)) & red;
                        mask = (0x9fe - red) >> 0x1f;
                        red = (~mask & red) | (mask & 0x9fe);
                        packedBytes[2] = ImageLookupTables.Step10Table[red];
                        // Byte 3 of the output is set to 0xff in every pass; byte 3 of the input
                        // is never read.
                        packedBytes[3] = 0xff;

                        // In every pass output indexes the same pixel as center does in pixels, so
                        // each result lands at its centre's position.
                        output[0] = packed;
                        output++;
                        // All nine pointers move one pixel right together, keeping the window's
                        // shape.
                        topLeft += 4;
                        left += 4;
                        bottomLeft += 4;
                        top += 4;
                        center += 4;
                        bottom += 4;
                        topRight += 4;
                        right += 4;
                        bottomRight += 4;
                    }
                    // At a row end the centre has just left column width-2; skipping two more
                    // pixels jumps over column width-1 of this row and column 0 of the next. For
                    // width 5, output goes from 9 (row 1, column 4) to 11 (row 2, column 1).
                    output += 2;
                    topLeft += 8;
                    left += 8;
                    bottomLeft += 8;
                    top += 8;
                    center += 8;
                    bottom += 8;
                    topRight += 8;
                    right += 8;
                    bottomRight += 8;
                }
            }
            // Left and right border columns, rows 1..height-2; with fewer than three rows these
            // rows do not exist and the corners cover everything.
            if (height >= 3)
            {
                // With at least two columns there are separate left and right columns.
                if (width >= 2)
                {
                    // Left column starts at row 1, column 0.
                    output = target + width;
                    topLeft = (byte*)pixels;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    // Column x-1 falls outside the image, so column 0 fills both the left and the
                    // middle column of the window, and column 1 supplies the right side.
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                    // One step per row, moving down the column.
                    for (int k = 0; k < (height - 2); k++)
                    {
                        blue = (((((((((0 - topLeft[0])
                            - top[0])
                            - topRight[0])
                            - left[0])
                            + ((center[0] << 4) + (center[0] << 1)))
                            - right[0])
                            - bottomLeft[0])
                            - bottom[0])
                            - bottomRight[0]);
                        blue = (~(blue >> 0x1f)) & blue;
                        mask = (0x9fe - blue) >> 0x1f;
                        blue = (~mask & blue) | (mask & 0x9fe);
                        packedBytes[0] = ImageLookupTables.Step10Table[blue];
                        green = (((((((((0 - topLeft[1])
                            - top[1])
                            - topRight[1])
                            - left[1])
                            + ((center[1] << 4) + (center[1] << 1)))
                            - right[1])
                            - bottomLeft[1])
                            - bottom[1])
                            - bottomRight[1]);
                        green = (~(green >> 0x1f)) & green;
                        mask = (0x9fe - green) >> 0x1f;
                        green = (~mask & green) | (mask & 0x9fe);
                        packedBytes[1] = ImageLookupTables.Step10Table[green];
                        red = (((((((((0 - topLeft[2])
                            - top[2])
                            - topRight[2])
                            - left[2])
                            + ((center[2] << 4) + (center[2] << 1)))
                            - right[2])
                            - bottomLeft[2])
                            - bottom[2])
                            - bottomRight[2]);
                        red = (~(red >> 0x1f)) & red;
                        mask = (0x9fe - red) >> 0x1f;
                        red = (~mask & red) | (mask & 0x9fe);
                        packedBytes[2] = ImageLookupTables.Step10Table[red];
                        packedBytes[3] = 0xff;
                        output[0] = packed;
                        // Output and pixel pointers both advance by a whole row: width uints, or
                        // width<<2 bytes.
                        output += width;
                        topLeft += (width << 2);
                        left += (width << 2);
                        bottomLeft += (width << 2);
                        // Only the left-side pointers are advanced; the aliased middle pointers
                        // and the right side are rebuilt from them so they stay equal or one pixel
                        // over.
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = bottom + 4;
                    }
                    // Right column starts at row 1, column width-1; for width 4 that is target +
                    // 7.
                    output = (target + (width << 1)) - 1;
                    // The arithmetic is done on the uint pointer before the cast, so width - 1
                    // counts pixels, not bytes.
                    topRight = (byte*)((pixels + width) - 1);
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    // Column x+1 lies outside, so the right column also fills the middle of the
                    // window and column width-2 supplies the left side. When width is 2, that left
                    // side is column 0.
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                    // Same count of middle rows as the left column.
                    for (int m = 0; m < (height - 2); m++)
                    {
                        blue = (((((((((0 - topLeft[0])
                            - top[0])
                            - topRight[0])
                            - left[0])
                            + ((center[0] << 4) + (center[0] << 1)))
                            - right[0])
                            - bottomLeft[0])
                            - bottom[0])
                            - bottomRight[0]);
                        blue = (~(blue >> 0x1f)) & blue;
                        mask = (0x9fe - blue) >> 0x1f;
                        blue = (~mask & blue) | (mask & 0x9fe);
                        packedBytes[0] = ImageLookupTables.Step10Table[blue];
                        green = (((((((((0 - topLeft[1])
                            - top[1])
                            - topRight[1])
                            - left[1])
                            + ((center[1] << 4) + (center[1] << 1)))
                            - right[1])
                            - bottomLeft[1])
                            - bottom[1])
                            - bottomRight[1]);
                        green = (~(green >> 0x1f)) & green;
                        mask = (0x9fe - green) >> 0x1f;
                        green = (~mask & green) | (mask & 0x9fe);
                        packedBytes[1] = ImageLookupTables.Step10Table[green];
                        red = (((((((((0 - topLeft[2])
                            - top[2])
                            - topRight[2])
                            - left[2])
                            + ((center[2] << 4) + (center[2] << 1)))
                            - right[2])
                            - bottomLeft[2])
                            - bottom[2])
                            - bottomRight[2]);
                        red = (~(red >> 0x1f)) & red;
                        mask = (0x9fe - red) >> 0x1f;
                        red = (~mask & red) | (mask & 0x9fe);
                        packedBytes[2] = ImageLookupTables.Step10Table[red];
                        packedBytes[3] = 0xff;
                        output[0] = packed;
                        output += width;
                        // Here the right-side pointers lead and the rest are rebuilt from them.
                        bottomRight += (width << 2);
                        right += (width << 2);
                        topRight += (width << 2);
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = top - 4;
                        left = center - 4;
                        bottomLeft = bottom - 4;
                    }
                }
                else
                {
                    // Single-column image (width 1): each row is one pixel, so target + 1 is row 1
                    // and a 4-byte step moves down one row.
                    output = target + 1;
                    topLeft = (byte*)pixels;
                    left = topLeft + 4;
                    bottomLeft = left + 4;
                    // Both x-1 and x+1 fall outside, so each window row's three pointers share one
                    // address; the sum becomes 16c minus 3 times the pixel above minus 3 times the
                    // pixel below.
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    // height-2 middle rows; row 0 and row height-1 get their own cases further
                    // down.
                    for (int n = 0; n < (height - 2); n++)
                    {
                        blue = (((((((((0 - topLeft[0])
                            - top[0])
                            - topRight[0])
                            - left[0])
                            + ((center[0] << 4) + (center[0] << 1)))
                            - right[0])
                            - bottomLeft[0])
                            - bottom[0])
                            - bottomRight[0]);
                        blue = (~(blue >> 0x1f)) & blue;
                        mask = (0x9fe - blue) >> 0x1f;
                        blue = (~mask & blue) | (mask & 0x9fe);
                        packedBytes[0] = ImageLookupTables.Step10Table[blue];
                        green = (((((((((0 - topLeft[1])
                            - top[1])
                            - topRight[1])
                            - left[1])
                            + ((center[1] << 4) + (center[1] << 1)))
                            - right[1])
                            - bottomLeft[1])
                            - bottom[1])
                            - bottomRight[1]);
                        green = (~(green >> 0x1f)) & green;
                        mask = (0x9fe - green) >> 0x1f;
                        green = (~mask & green) | (mask & 0x9fe);
                        packedBytes[1] = ImageLookupTables.Step10Table[green];
                        red = (((((((((0 - topLeft[2])
                            - top[2])
                            - topRight[2])
                            - left[2])
                            + ((center[2] << 4) + (center[2] << 1)))
                            - right[2])
                            - bottomLeft[2])
                            - bottom[2])
                            - bottomRight[2]);
                        red = (~(red >> 0x1f)) & red;
                        mask = (0x9fe - red) >> 0x1f;
                        red = (~mask & red) | (mask & 0x9fe);
                        packedBytes[2] = ImageLookupTables.Step10Table[red];
                        packedBytes[3] = 0xff;
                        output[0] = packed;
                        output++;
                        topLeft += 4;
                        left += 4;
                        bottomLeft += 4;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top;
                        right = center;
                        bottomRight = bottom;
                    }
                }
            }
            // Top and bottom border rows, columns 1..width-2.
            if (width >= 3)
            {
                if (height >= 2)
                {
                    // Top row starts at column 1 of row 0.
                    output = target + 1;
                    topLeft = (byte*)pixels;
                    // Row y-1 is outside, so row 0 fills both the top and middle rows of the
                    // window and row 1 supplies the bottom.
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = topLeft + 4;
                    center = top;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                    // width-2 steps along row 0.
                    for (int x = 0; x < (width - 2); x++)
                    {
                        blue = (((((((((0 - topLeft[0])
                            - top[0])
                            - topRight[0])
                            - left[0])
                            + ((center[0] << 4) + (center[0] << 1)))
                            - right[0])
                            - bottomLeft[0])
                            - bottom[0])
                            - bottomRight[0]);
                        blue = (~(blue >> 0x1f)) & blue;
                        mask = (0x9fe - blue) >> 0x1f;
                        blue = (~mask & blue) | (mask & 0x9fe);
                        packedBytes[0] = ImageLookupTables.Step10Table[blue];
                        green = (((((((((0 - topLeft[1])
                            - top[1])
                            - topRight[1])
                            - left[1])
                            + ((center[1] << 4) + (center[1] << 1)))
                            - right[1])
                            - bottomLeft[1])
                            - bottom[1])
                            - bottomRight[1]);
                        green = (~(green >> 0x1f)) & green;
                        mask = (0x9fe - green) >> 0x1f;
                        green = (~mask & green) | (mask & 0x9fe);
                        packedBytes[1] = ImageLookupTables.Step10Table[green];
                        red = (((((((((0 - topLeft[2])
                            - top[2])
                            - topRight[2])
                            - left[2])
                            + ((center[2] << 4) + (center[2] << 1)))
                            - right[2])
                            - bottomLeft[2])
                            - bottom[2])
                            - bottomRight[2]);
                        red = (~(red >> 0x1f)) & red;
                        mask = (0x9fe - red) >> 0x1f;
                        red = (~mask & red) | (mask & 0x9fe);
                        packedBytes[2] = ImageLookupTables.Step10Table[red];
                        packedBytes[3] = 0xff;
                        output[0] = packed;
                        output++;
                        topLeft += 4;
                        // The middle-row pointers are recomputed from the top-row ones at each
                        // step so they keep pointing at row 0.
                        left = topLeft;
                        bottomLeft += 4;
                        top = topLeft + 4;
                        center = top;
                        bottom = bottomLeft + 4;
                        topRight = top + 4;
                        right = topRight;
                        bottomRight = bottom + 4;
                    }
                    // Bottom row starts at column 1 of the last row; for a 4x3 image that is
                    // offset 12 - 4 + 1 = 9.
                    output = (target + (width * height)) - width + 1;
                    // topLeft points to column 0 of row height-2; pixels + width*height - 2*width
                    // counts pixels before the cast.
                    topLeft = (byte*)((pixels + (width * height)) - (width << 1));
                    left = topLeft + (width << 2);
                    // Row y+1 is outside, so the last row serves as both middle and bottom row of
                    // the window.
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;
                    // width-2 steps along the last row.
                    for (int x = 0; x < (width - 2); x++)
                    {
                        blue = (((((((((0 - topLeft[0])
                            - top[0])
                            - topRight[0])
                            - left[0])
                            + ((center[0] << 4) + (center[0] << 1)))
                            - right[0])
                            - bottomLeft[0])
                            - bottom[0])
                            - bottomRight[0]);
                        blue = (~(blue >> 0x1f)) & blue;
                        mask = (0x9fe - blue) >> 0x1f;
                        blue = (~mask & blue) | (mask & 0x9fe);
                        packedBytes[0] = ImageLookupTables.Step10Table[blue];
                        green = (((((((((0 - topLeft[1])
                            - top[1])
                            - topRight[1])
                            - left[1])
                            + ((center[1] << 4) + (center[1] << 1)))
                            - right[1])
                            - bottomLeft[1])
                            - bottom[1])
                            - bottomRight[1]);
                        green = (~(green >> 0x1f)) & green;
                        mask = (0x9fe - green) >> 0x1f;
                        green = (~mask & green) | (mask & 0x9fe);
                        packedBytes[1] = ImageLookupTables.Step10Table[green];
                        red = (((((((((0 - topLeft[2])
                            - top[2])
                            - topRight[2])
                            - left[2])
                            + ((center[2] << 4) + (center[2] << 1)))
                            - right[2])
                            - bottomLeft[2])
                            - bottom[2])
                            - bottomRight[2]);
                        red = (~(red >> 0x1f)) & red;
                        mask = (0x9fe - red) >> 0x1f;
                        red = (~mask & red) | (mask & 0x9fe);
                        packedBytes[2] = ImageLookupTables.Step10Table[red];
                        packedBytes[3] = 0xff;
                        output[0] = packed;
                        output++;
                        topLeft += 4;
                        left += 4;
                        // bottomLeft and bottom are reset from the advanced middle-row pointers so
                        // they keep standing in for the missing row.
                        bottomLeft = left;
                        top = topLeft + 4;
                        center = left + 4;
                        bottom = center;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = right;
                    }
                }
                else
                {
                    // Single-row image (height 1, width 3 or more): all three window rows collapse
                    // onto row 0.
                    output = target + 1;
                    topLeft = (byte*)pixels;
                    left = topLeft;
                    // Each window column's three pointers share one pixel, giving 16c - 3·left -
                    // 3·right; with 100 between 40 and 60 that is 1600 - 120 - 180 = 1300.
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = top;
                    bottom = center;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;
                    // Writes columns 1..width-2; the two end pixels get their own case further
                    // down.
                    for (int x = 0; x < (width - 2); x++)
                    {
                        blue = (((((((((0 - topLeft[0])
                            - top[0])
                            - topRight[0])
                            - left[0])
                            + ((center[0] << 4) + (center[0] << 1)))
                            - right[0])
                            - bottomLeft[0])
                            - bottom[0])
                            - bottomRight[0]);
                        blue = (~(blue >> 0x1f)) & blue;
                        mask = (0x9fe - blue) >> 0x1f;
                        blue = (~mask & blue) | (mask & 0x9fe);
                        packedBytes[0] = ImageLookupTables.Step10Table[blue];
                        green = (((((((((0 - topLeft[1])
                            - top[1])
                            - topRight[1])
                            - left[1])
                            + ((center[1] << 4) + (center[1] << 1)))
                            - right[1])
                            - bottomLeft[1])
                            - bottom[1])
                            - bottomRight[1]);
                        green = (~(green >> 0x1f)) & green;
                        mask = (0x9fe - green) >> 0x1f;
                        green = (~mask & green) | (mask & 0x9fe);
                        packedBytes[1] = ImageLookupTables.Step10Table[green];
                        red = (((((((((0 - topLeft[2])
                            - top[2])
                            - topRight[2])
                            - left[2])
                            + ((center[2] << 4) + (center[2] << 1)))
                            - right[2])
                            - bottomLeft[2])
                            - bottom[2])
                            - bottomRight[2]);
                        red = (~(red >> 0x1f)) & red;
                        mask = (0x9fe - red) >> 0x1f;
                        red = (~mask & red) | (mask & 0x9fe);
                        packedBytes[2] = ImageLookupTables.Step10Table[red];
                        packedBytes[3] = 0xff;
                        output[0] = packed;
                        output++;
                        topLeft += 4;
                        left = topLeft;
                        bottomLeft = left;
                        top = topLeft + 4;
                        center = top;
                        bottom = center;
                        topRight = top + 4;
                        right = topRight;
                        bottomRight = right;
                    }
                }
            }
            // Corners for images with at least two columns and two rows, each computed once with
            // both the missing row and the missing column clamped.
            if ((width >= 2) && (height >= 2))
            {
                // Top-left corner: topLeft, top, left and center all address pixel (0, 0),
                // topRight and right address (1, 0), and bottomLeft and bottom address (0, 1). The
                // sum is 15c - 2·(1,0) - 2·(0,1) - (1,1); with all four at 100 it is 1000, as for
                // a flat interior area.
                output = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
                // Top-right corner: the mirror of the top-left one, at column width-1 of row 0.
                output = (target + width) - 1;
                // Cast after the pixel arithmetic, so this is pixel width-1 of row 0.
                topRight = (byte*)((pixels + width) - 1);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = top - 4;
                left = topLeft;
                // The left side uses column width-2 of rows 0 and 1, with row 0 also standing in
                // for the missing row above.
                bottomLeft = bottom - 4;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
                // Bottom-left corner: the first pixel of the last row.
                output = target + (width * height) - width;
                topLeft = (byte*)((pixels + (width * height)) - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                // top aliases topLeft, and left, center, bottom and bottomLeft all share the
                // corner pixel, because both column x-1 and row y+1 fall back to it.
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
                // Bottom-right corner: the last pixel of the image.
                output = (target + (width * height)) - 1;
                // Pixel width-1 of row height-2; for a 4x3 image that is offset 12 - 4 - 1 = 7.
                topRight = (byte*)(((pixels + (width * height)) - width) - 1);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                // The left side uses column width-2 of the last two rows, with the last row
                // doubling for the missing row below.
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = left;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
            }
            else if ((width == 1) && (height == 1))
            {
                // 1x1 image: all nine pointers share the one pixel, so the sum is 18c - 8c = 10c;
                // a value of 200 gives index 2000.
                output = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
            }
            else if (width == 1)
            {
                // Reaching this case means width is 1 and height at least 2. Top pixel: six
                // pointers share pixel 0 and three share pixel 1, giving 13c - 3 times the pixel
                // below.
                output = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                // left + 4 is the next row, because a one-pixel row is 4 bytes long.
                bottomLeft = left + 4;
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
                // Bottom pixel: with width 1, width*height - width equals height-1, the last
                // pixel; it takes six pointers and the pixel above it three.
                output = target + (width * height) - width;
                topLeft = (byte*)((pixels + (width * height)) - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top;
                right = center;
                bottomRight = bottom;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
            }
            else
            {
                // Remaining case: height 1 and width at least 2. Left end: six pointers share
                // pixel 0 and three share pixel 1, its only neighbour.
                output = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
                // Right end: pixel width-1, with pixel width-2 as its only neighbour.
                output = (target + width) - 1;
                topRight = (byte*)((pixels + width) - 1);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = left;
                blue = (((((((((0 - topLeft[0])
                    - top[0])
                    - topRight[0])
                    - left[0])
                    + ((center[0] << 4) + (center[0] << 1)))
                    - right[0])
                    - bottomLeft[0])
                    - bottom[0])
                    - bottomRight[0]);
                blue = (~(blue >> 0x1f)) & blue;
                mask = (0x9fe - blue) >> 0x1f;
                blue = (~mask & blue) | (mask & 0x9fe);
                packedBytes[0] = ImageLookupTables.Step10Table[blue];
                green = (((((((((0 - topLeft[1])
                    - top[1])
                    - topRight[1])
                    - left[1])
                    + ((center[1] << 4) + (center[1] << 1)))
                    - right[1])
                    - bottomLeft[1])
                    - bottom[1])
                    - bottomRight[1]);
                green = (~(green >> 0x1f)) & green;
                mask = (0x9fe - green) >> 0x1f;
                green = (~mask & green) | (mask & 0x9fe);
                packedBytes[1] = ImageLookupTables.Step10Table[green];
                red = (((((((((0 - topLeft[2])
                    - top[2])
                    - topRight[2])
                    - left[2])
                    + ((center[2] << 4) + (center[2] << 1)))
                    - right[2])
                    - bottomLeft[2])
                    - bottom[2])
                    - bottomRight[2]);
                red = (~(red >> 0x1f)) & red;
                mask = (0x9fe - red) >> 0x1f;
                red = (~mask & red) | (mask & 0x9fe);
                packedBytes[2] = ImageLookupTables.Step10Table[red];
                packedBytes[3] = 0xff;
                output[0] = packed;
            }
            // When the output went to the allocated block it has to be copied into pixels before
            // the block is disposed, so copyBack is not consulted in that case.
            if (copyBack || ((object)block != null))
            {
                // Plain uint-by-uint copy of all pixelCount results.
                for (int index = 0; index < pixelCount; index++)
                {
                    pixels[index] = target[index];
                }
            }
            // Disposed only after the copy, which still reads from the block's memory.
            if ((object)block != null)
            {
                block.Dispose();
                block = null;
            }
        }
        catch (Exception exception)
        {
            // Any failure inside the try, including the AbortException above, first releases an
            // allocated block.
            if ((object)block != null)
            {
                block.Dispose();
                block = null;
            }
            // The caught exception is passed as the constructor argument of the
            // LookupMissException that the caller sees; the argument checks at the top never reach
            // here.
            throw new LookupMissException((object)exception);
        }
    }
}
