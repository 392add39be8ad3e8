/*
 * Computes a clamped 3x3 edge response over a 32-bit pixel image and writes it out as an opaque
 * grey image, plus a small dispatcher that picks a routine by a numeric kind. ApplyLaplacianEdges
 * reads one byte per source pixel, weights the centre by ten, subtracts its eight neighbours,
 * clamps the sum to 0..510 and maps it through LookupTables.Lookup. The image is covered region by
 * region: the interior, then the edge rows and columns, then the corners or the ends of a
 * one-pixel strip. Any neighbour outside the image is replaced by the nearest pixel inside it.
 * Output goes to the caller's target or to a temporary native buffer, and is copied back over
 * source when asked or when the temporary buffer was used; DispatchFilter2 routes kind 2 here and
 * kinds 0 and 1 to s.
 */
using System;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Width and height are in pixels, and source must hold width*height 32-bit pixels in row-major
    /// order with no row padding, because every row step is width*4 bytes. A non-null target
    /// receives the result and must hold the same count; with a null target a temporary buffer is
    /// used and the result is copied back into source. The IndexFault checks run before the try
    /// block and so reach the caller unwrapped, while any exception inside the try, including
    /// EmptyFault, is rethrown as FormatFault.
    /// </summary>
    private unsafe static void ApplyLaplacianEdges(int width, int height, uint* source, uint* target, bool copyBack)
    {
        int pixelCount = 0;
        // Scratch output pixel, assembled byte by byte through pixelBytes and then stored as one
        // uint into the destination.
        uint pixel = 0u;
        byte* pixelBytes = null;
        uint* dest = null;
        // All ones (-1) when the non-negative sum exceeds 510, otherwise 0; used to clamp without
        // branching.
        int clampMask = 0;
        // Each of the nine neighbourhood pointers addresses the first byte of a source pixel; at
        // the border several are set to the same address, so an out-of-image neighbour reads the
        // nearest in-image pixel instead.
        byte* center = null;
        byte* top = null;
        byte* left = null;
        byte* topLeft = null;
        byte* bottomLeft = null;
        byte* bottom = null;
        byte* right = null;
        byte* topRight = null;
        byte* bottomRight = null;
        // Raw kernel response: ten times the centre byte minus the eight neighbour bytes, so
        // before clamping it ranges from -2040 (centre 0, neighbours 255) to 2550 (centre 255,
        // neighbours 0).
        int sum = 0;
        // Non-null only when target was null; this call owns it and disposes it on both success
        // and failure.
        NativeBuffer tempBuffer = null;
        uint* result = null;
        // Each dimension must be at least one pixel and source must be non-null; these checks sit
        // outside the try, so callers see IndexFault directly.
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        try
        {
            // The buffer size, the final copy loop and the bottom-row offsets all derive from this
            // count.
            pixelCount = width * height;
            if (target == null)
            {
                // Requests pixelCount*4 bytes rounded up to a multiple of 4096: shifting right
                // then left by 12 clears the low bits, and if that changed the value the next 4096
                // boundary is used. For 1500 pixels, 6000 bytes truncates to 4096, which differs,
                // so 8192 is requested; for 1024 pixels, 4096 is kept as it is.
                tempBuffer = BufferAllocator.dhx(pixelCount << 2 >> 12 << 12 == pixelCount << 2 ? pixelCount << 2 : (pixelCount << 2 >> 12 << 12) + 4096, false);
                // A null allocation is reported as EmptyFault, which the catch below turns into
                // FormatFault.
                if (tempBuffer == null)
                {
                    throw new EmptyFault();
                }
                // The buffer's dhc value is used as the base address of the temporary pixels.
                result = (uint*)((long)tempBuffer.dhc);
            }
            else
            {
                result = target;
            }
            // Writes through pixelBytes change the local pixel in place, so the four output bytes
            // can be set one by one.
            pixelBytes = (byte*)(&pixel);
            // Interior pass: pixels with all eight neighbours inside the image, which exist only
            // when both dimensions are at least 3.
            if (width >= 3 && height >= 3)
            {
                // Output starts at row 1, column 1.
                dest = result + width + 1;
                // topLeft, left and bottomLeft start at column 0 of rows 0, 1 and 2; each next
                // column of the window is 4 bytes further, so center lands on pixel (1,1).
                topLeft = (byte*)source;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = (byte*)((long)topLeft + 4);
                center = (byte*)((long)left + 4);
                bottom = (byte*)((long)bottomLeft + 4);
                topRight = (byte*)((long)top + 4);
                right = (byte*)((long)center + 4);
                bottomRight = (byte*)((long)bottom + 4);
                // Covers rows 1..height-2 and, inside them, columns 1..width-2; a 5x4 image gives
                // 2 rows of 3 pixels.
                for (int row = 0; row < height - 2; row++)
                {
                    for (int col = 0; col < width - 2; col++)
                    {
                        // The centre weight of 10 is written as (c<<3)+(c<<1), so the kernel's
                        // weights sum to 2 and a flat area of value v gives 2v: 100 gives 200, and
                        // 255 gives exactly 510. Only the first byte of each pixel is read; the
                        // other three source bytes play no part.
                        sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                        // Branchless floor at 0: for a negative sum, sum>>31 is all ones, its
                        // complement is 0 and the AND clears the sum; a non-negative sum passes
                        // unchanged.
                        sum = ~(sum >> 31) & sum;
                        // Branchless ceiling test: 510-sum is negative only when sum is above 510,
                        // so the arithmetic shift gives all ones for 600 and zero for 510 or less.
                        clampMask = 510 - sum >> 31;
                        // Selects 510 when the mask is set and the sum otherwise, leaving an index
                        // in 0..510, so LookupTables.Lookup must have at least 511 entries.
                        sum = ~clampMask & sum | (clampMask & 510);
                        *pixelBytes = global::LookupTables.Lookup[sum];
                        *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                        *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                        *((sbyte*)pixelBytes + 3) = -1;
                        *dest = pixel;
                        // The lookup value has just been written to bytes 0, 1 and 2 of the pixel
                        // and 0xFF to byte 3, so each output pixel is grey with a fully set fourth
                        // byte; all nine window pointers now step one pixel right together.
                        dest++;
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
                    // At the end of a row the window sits on the last columns; skipping two pixels
                    // (8 bytes) moves both output and window to column 1 of the next row.
                    dest += 2;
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
            // Left and right edge columns, rows 1..height-2, need at least three rows; a neighbour
            // beyond the side of the image is replaced by the pixel's own column.
            if (height >= 3)
            {
                // With two or more columns, the left and right edges are separate columns; a
                // single column is handled in the else branch.
                if (width >= 2)
                {
                    // Left column, output from row 1, column 0: the left-hand pointers and the
                    // centre-column pointers address the same column-0 pixels, so the kernel reads
                    // column 0 twice and column 1 once.
                    dest = result + width;
                    topLeft = (byte*)source;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = (byte*)((long)top + 4);
                    right = (byte*)((long)center + 4);
                    bottomRight = (byte*)((long)bottom + 4);
                    // Each step moves the output and the pointers down one row (width*4 bytes) and
                    // rebuilds the duplicated column pointers from the advanced ones.
                    for (int row = 0; row < height - 2; row++)
                    {
                        sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                        sum = ~(sum >> 31) & sum;
                        clampMask = 510 - sum >> 31;
                        sum = ~clampMask & sum | (clampMask & 510);
                        *pixelBytes = global::LookupTables.Lookup[sum];
                        *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                        *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                        *((sbyte*)pixelBytes + 3) = -1;
                        *dest = pixel;
                        dest += width;
                        topLeft += width << 2;
                        left += width << 2;
                        bottomLeft += width << 2;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = (byte*)((long)top + 4);
                        right = (byte*)((long)center + 4);
                        bottomRight = (byte*)((long)bottom + 4);
                    }
                    // Right column, output from row 1, last column, at index 2*width-1; for width
                    // 5 that is index 9.
                    dest = result + (width << 1) - 1;
                    // Row 0, last column, is width*4 bytes from the start minus one pixel; right
                    // and bottomRight are the same column one and two rows down, and the left-hand
                    // pointers sit one pixel earlier.
                    topRight = (byte*)source + ((long)width << 2) - 4;
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = (byte*)((long)top - 4);
                    left = (byte*)((long)center - 4);
                    bottomLeft = (byte*)((long)bottom - 4);
                    // Steps down one row and derives the left-hand pointers from the advanced
                    // right-hand ones.
                    for (int row = 0; row < height - 2; row++)
                    {
                        sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                        sum = ~(sum >> 31) & sum;
                        clampMask = 510 - sum >> 31;
                        sum = ~clampMask & sum | (clampMask & 510);
                        *pixelBytes = global::LookupTables.Lookup[sum];
                        *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                        *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                        *((sbyte*)pixelBytes + 3) = -1;
                        *dest = pixel;
                        dest += width;
                        topRight += width << 2;
                        right += width << 2;
                        bottomRight += width << 2;
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = (byte*)((long)top - 4);
                        left = (byte*)((long)center - 4);
                        bottomLeft = (byte*)((long)bottom - 4);
                    }
                }
                else
                {
                    // In a single column, consecutive pixels are consecutive rows, so source+4 is
                    // row 1 and source+8 is row 2, and all three window columns collapse onto this
                    // one column; output starts at row 1.
                    dest = result + 1;
                    topLeft = (byte*)source;
                    left = (byte*)((long)topLeft + 4);
                    bottomLeft = (byte*)((long)left + 4);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    // Advancing 4 bytes moves one row down in a one-pixel-wide image.
                    for (int row = 0; row < height - 2; row++)
                    {
                        sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                        sum = ~(sum >> 31) & sum;
                        clampMask = 510 - sum >> 31;
                        sum = ~clampMask & sum | (clampMask & 510);
                        *pixelBytes = global::LookupTables.Lookup[sum];
                        *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                        *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                        *((sbyte*)pixelBytes + 3) = -1;
                        *dest = pixel;
                        dest++;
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
            // Top and bottom edge rows, columns 1..width-2, need at least three columns; the
            // missing row above or below is replaced by the pixel's own row.
            if (width >= 3)
            {
                if (height >= 2)
                {
                    // Top row, output from column 1: the upper pointers equal the middle-row
                    // pointers on row 0, and the lower ones are on row 1.
                    dest = result + 1;
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = (byte*)((long)topLeft + 4);
                    center = top;
                    bottom = (byte*)((long)bottomLeft + 4);
                    topRight = (byte*)((long)top + 4);
                    right = topRight;
                    bottomRight = (byte*)((long)bottom + 4);
                    for (int col = 0; col < width - 2; col++)
                    {
                        sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                        sum = ~(sum >> 31) & sum;
                        clampMask = 510 - sum >> 31;
                        sum = ~clampMask & sum | (clampMask & 510);
                        *pixelBytes = global::LookupTables.Lookup[sum];
                        *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                        *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                        *((sbyte*)pixelBytes + 3) = -1;
                        *dest = pixel;
                        dest++;
                        topLeft += 4;
                        left = topLeft;
                        bottomLeft += 4;
                        top = (byte*)((long)topLeft + 4);
                        center = top;
                        bottom = (byte*)((long)bottomLeft + 4);
                        topRight = (byte*)((long)top + 4);
                        right = topRight;
                        bottomRight = (byte*)((long)bottom + 4);
                    }
                    // Bottom row, output from the last row, column 1, at index
                    // width*height-width+1.
                    dest = result + width * height - width + 1;
                    // The upper pointers start on row height-2, two rows (width*8 bytes) before
                    // the end of the image; the middle and lower pointers both sit on the last
                    // row.
                    topLeft = (byte*)source + ((long)(width * height) << 2) - (width << 3);
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = (byte*)((long)topLeft + 4);
                    center = (byte*)((long)left + 4);
                    bottom = center;
                    topRight = (byte*)((long)top + 4);
                    right = (byte*)((long)center + 4);
                    bottomRight = right;
                    for (int col = 0; col < width - 2; col++)
                    {
                        sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                        sum = ~(sum >> 31) & sum;
                        clampMask = 510 - sum >> 31;
                        sum = ~clampMask & sum | (clampMask & 510);
                        *pixelBytes = global::LookupTables.Lookup[sum];
                        *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                        *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                        *((sbyte*)pixelBytes + 3) = -1;
                        *dest = pixel;
                        dest++;
                        topLeft += 4;
                        left += 4;
                        bottomLeft = left;
                        top = (byte*)((long)topLeft + 4);
                        center = (byte*)((long)left + 4);
                        bottom = center;
                        topRight = (byte*)((long)top + 4);
                        right = (byte*)((long)center + 4);
                        bottomRight = right;
                    }
                }
                else
                {
                    // Single row: all three window rows are the same row, so only the left and
                    // right neighbours differ from the centre.
                    dest = result + 1;
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left;
                    top = (byte*)((long)topLeft + 4);
                    center = top;
                    bottom = center;
                    topRight = (byte*)((long)top + 4);
                    right = topRight;
                    bottomRight = right;
                    for (int col = 0; col < width - 2; col++)
                    {
                        sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                        sum = ~(sum >> 31) & sum;
                        clampMask = 510 - sum >> 31;
                        sum = ~clampMask & sum | (clampMask & 510);
                        *pixelBytes = global::LookupTables.Lookup[sum];
                        *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                        *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                        *((sbyte*)pixelBytes + 3) = -1;
                        *dest = pixel;
                        dest++;
                        topLeft += 4;
                        left = topLeft;
                        bottomLeft = left;
                        top = (byte*)((long)topLeft + 4);
                        center = top;
                        bottom = center;
                        topRight = (byte*)((long)top + 4);
                        right = topRight;
                        bottomRight = right;
                    }
                }
            }
            // Corners: with at least two rows and two columns, each of the four corners is
            // computed once outside the loops, taking its missing neighbours from itself and the
            // adjacent edge pixels.
            if (width >= 2 && height >= 2)
            {
                // Top-left corner at index 0: topLeft, top and left repeat the corner pixel, so
                // the result is 7c minus twice the right neighbour, twice the pixel below and once
                // the diagonal one.
                dest = result;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = (byte*)((long)top + 4);
                right = topRight;
                bottomRight = (byte*)((long)bottom + 4);
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
                // Top-right corner at index width-1, built as a mirror of the top-left one.
                dest = result + width - 1;
                topRight = (byte*)source + ((long)width << 2) - 4;
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = (byte*)((long)top - 4);
                left = topLeft;
                bottomLeft = (byte*)((long)bottom - 4);
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
                // Bottom-left corner at index width*height-width; the upper pointers start two
                // rows before the end of the image, and the middle and lower ones on the last row.
                dest = result + width * height - width;
                topLeft = (byte*)source + ((long)(width * height) << 2) - (width << 3);
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = (byte*)((long)top + 4);
                right = (byte*)((long)center + 4);
                bottomRight = (byte*)((long)bottom + 4);
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
                // Bottom-right corner, the last pixel.
                dest = result + width * height - 1;
                // topRight is the last pixel of row height-2, one row (width*4 bytes) before the
                // final pixel that right addresses.
                topRight = (byte*)source + ((long)(width * height - width) << 2) - 4;
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = bottomRight;
                topLeft = (byte*)((long)top - 4);
                left = (byte*)((long)center - 4);
                bottomLeft = left;
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
            }
            else if (width == 1 && height == 1)
            {
                // 1x1 image: all nine pointers hit the single pixel, so the sum is 10v-8v = 2v,
                // and a value of 255 gives 510, the top of the clamp range.
                dest = result;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
            }
            else if (width == 1)
            {
                // Single column with at least two rows: this is the top pixel, whose window holds
                // only itself and the pixel below (source+4), giving 5c minus three times the
                // lower value, e.g. 100 over 50 gives 350.
                dest = result;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = (byte*)((long)left + 4);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
                // Bottom pixel of the column, at index height-1: topLeft is two pixels before the
                // end (row height-2), and the remaining pointers collapse onto the last row.
                dest = result + width * height - 1;
                topLeft = (byte*)source + ((long)(width * height) << 2) - (width << 3);
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top;
                right = center;
                bottomRight = bottom;
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
            }
            else
            {
                // Single row with at least two columns: the left end at index 0, whose window is
                // itself and its right neighbour, giving 5c minus three times that neighbour.
                dest = result;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = (byte*)((long)top + 4);
                right = topRight;
                bottomRight = right;
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
                // Right end at index width-1: the window uses only the last pixel and the one
                // before it.
                dest = result + width * height - 1;
                topRight = (byte*)source + ((long)(width * height) << 2) - 4;
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = (byte*)((long)top - 4);
                left = topLeft;
                bottomLeft = (byte*)((long)bottom - 4);
                sum = -*(byte*)topLeft + -*(byte*)top + -*(byte*)topRight + -*(byte*)left + ((*(byte*)center << 3) + (*(byte*)center << 1)) + -*(byte*)right + -*(byte*)bottomLeft + -*(byte*)bottom + -*(byte*)bottomRight;
                sum = ~(sum >> 31) & sum;
                clampMask = 510 - sum >> 31;
                sum = ~clampMask & sum | (clampMask & 510);
                *pixelBytes = global::LookupTables.Lookup[sum];
                *(byte*)(pixelBytes + 1) = *(byte*)pixelBytes;
                *(byte*)(pixelBytes + 2) = *(byte*)pixelBytes;
                *((sbyte*)pixelBytes + 3) = -1;
                *dest = pixel;
            }
            // The result is written back over source when the caller asks for it or when it sits
            // in the temporary buffer, so a call with a null target always leaves its output in
            // source.
            if (copyBack || tempBuffer != null)
            {
                for (int i = 0; i < pixelCount; i++)
                {
                    source[i] = result[i];
                }
            }
            // The temporary buffer belongs to this call and is released before returning.
            if (tempBuffer != null)
            {
                tempBuffer.Dispose();
                tempBuffer = null;
            }
        }
        catch (Exception ex)
        {
            // On failure the temporary buffer is also released before the exception leaves the
            // method.
            if (tempBuffer != null)
            {
                tempBuffer.Dispose();
                tempBuffer = null;
            }
            // Wraps any exception from the try block, including EmptyFault, in FormatFault,
            // passing the caught exception to its constructor.
            throw new FormatFault(ex);
        }
    }

    /// <summary>
    /// Sends filterKind 0 and 1 to s and 2 to ApplyLaplacianEdges, passing the other arguments
    /// through unchanged; values outside 0..2 raise IndexFault before the switch.
    /// </summary>
    private unsafe static void DispatchFilter2(int filterKind, int width, int height, uint* source, uint* target, bool copyBack)
    {
        if (filterKind < 0 || filterKind > 2)
        {
            throw new IndexFault();
        }
        switch (filterKind)
        {
            case 0:
                s(width, height, source, target, copyBack);
                break;
            case 1:
                s(width, height, source, target, copyBack);
                break;
            case 2:
                // Kind 2 runs the edge filter above, with its target and copy-back rules.
                ApplyLaplacianEdges(width, height, source, target, copyBack);
                break;
            default:
                throw new LimitFault();
        }
    }
}
