/*
 * Runs a 3x3 kernel over a width-by-height block of 32-bit pixels. Each result is 11 times the
 * center minus its eight neighbors, and the kernel reads only the first byte of each pixel. The
 * result is clamped to 0..765 and mapped through ImageLookupTables.Step3Table, then stored as a
 * pixel with bytes 0 to 2 equal and byte 3 set to 255. The interior is computed first, then the
 * side columns, then the top and bottom rows, then the corners, and every output pixel is written
 * exactly once. Where a neighbor would fall outside the image, the nearest edge pixel is repeated.
 * DispatchEdgeKernel sends mode 2 here and modes 0 and 1 to ApplyFilter.
 */
using System;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Neighbors are always read from source while results are written to target, so a buffer that
    /// shares memory with source would feed already-written results into later windows. Because the
    /// kernel weights sum to 3 at every position, a flat area of value v gives 3v everywhere,
    /// including edges, corners and a 1x1 image.
    /// </summary>
    private static unsafe void ApplyEdgeKernel2(int width, int height, uint* source, uint* buffer, bool copyBack)
    {
        int pixelCount = 0;
        uint pixel = 0U;
        byte* pixelBytes = null;
        uint* output = null;
        int mask = 0;
        // The nine window pointers each address the first byte of a source pixel, so every
        // dereference in the sum reads that one byte, not the whole uint.
        byte* center = null;
        byte* top = null;
        byte* bottom = null;
        byte* left = null;
        byte* topLeft = null;
        byte* bottomLeft = null;
        byte* right = null;
        byte* topRight = null;
        byte* bottomRight = null;
        int sum = 0;
        // block is non-null only when no buffer was passed and memory was taken from
        // BlockAllocator; it is released on both the success path and the exception path.
        PooledBlock block = null;
        uint* target = null;
        // These checks sit outside the try, so their InvalidArgumentException reaches the caller
        // unwrapped, unlike failures inside the try.
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        if (source == null) {
            throw new InvalidArgumentException();
        }
        try {
            // pixelCount sizes the pooled block and bounds the final copy loop.
            pixelCount = width * height;
            if (buffer == null) {
                // Requests pixelCount*4 bytes rounded up to a multiple of 4096. Shifting right
                // then left by 12 clears the low 12 bits, and if that changed the value, 4096 is
                // added. For 10x10 pixels, 400 bytes rounds down to 0, so 4096 is requested; for
                // 32x32 pixels, 4096 is already a multiple and is requested unchanged.
                block = BlockAllocator.AllocateStandardBytes(pixelCount << 2 >> 12 << 12 == pixelCount << 2 ? pixelCount << 2 : (pixelCount << 2 >> 12 << 12) + 4096, false);
                // A null block becomes AbortException, which the catch below turns into
                // LookupMissException after its own cleanup.
                if (block == null) {
                    throw new AbortException();
                }

                target = (uint*)block.baseAddress;
            }
            else {
                target = buffer;
            }
            // pixel is a stack uint whose four bytes are filled one at a time through pixelBytes
            // and then stored to output as one 32-bit value.
            pixelBytes = (byte*)&pixel;
            // Interior pass: only pixels with a full 3x3 neighborhood, rows 1..height-2 and
            // columns 1..width-2.
            if (width >= 3 && height >= 3) {
                // output starts at row 1, column 1 of target, which is width pixels plus 4 bytes.
                // topLeft starts at source pixel 0, so center lands on the matching row 1, column
                // 1 pixel of source.
                output = (uint*)((long)(target + width) + 4);
                topLeft = (byte*)source;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = (byte*)((long)topLeft + 4);
                center = (byte*)((long)left + 4);
                bottom = (byte*)((long)bottomLeft + 4);
                topRight = (byte*)((long)top + 4);
                right = (byte*)((long)center + 4);
                bottomRight = (byte*)((long)bottom + 4);
                // Runs height-2 rows of width-2 columns; a 3x3 image computes only its single
                // middle pixel here.
                for (int row = 0; row < height - 2; row++) {
                    for (int col = 0; col < width - 2; col++) {
                        // (center<<4) - center - (center<<2) is 16c - c - 4c = 11c. Center 100
                        // with all neighbors 100 gives 1100 - 800 = 300; center 0 with neighbors
                        // 50 gives -400.
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        // sum>>31 is -1 for a negative sum and 0 otherwise, so masking with its
                        // complement turns any negative sum into 0; -400 becomes 0.
                        sum = ~(sum >> 31) & sum;
                        // mask is -1 exactly when sum exceeds 765, and the next line then picks
                        // 765 instead of sum. Center 200 with neighbors 0 gives 2200, which is
                        // clamped to 765. This keeps the Step3Table index within 0..765 without a
                        // branch.
                        mask = 765 - sum >> 31;
                        // The clamped value indexes Step3Table. The looked-up byte is copied into
                        // bytes 0, 1 and 2 of pixel, and byte 3 is set to 255 before the pixel is
                        // stored.
                        sum = ~mask & sum | mask & 765;
                        *pixelBytes = ImageLookupTables.Step3Table[sum];
                        *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                        *output = pixel;
                        // Output and all nine window pointers advance by one pixel (4 bytes)
                        // together, sliding the window one column right.
                        output = (uint*)((long)output + 4);
                        topLeft = (byte*)((long)topLeft + 4);
                        left = (byte*)((long)left + 4);
                        bottomLeft = (byte*)((long)bottomLeft + 4);
                        top = (byte*)((long)top + 4);
                        center = (byte*)((long)center + 4);
                        bottom = (byte*)((long)bottom + 4);
                        topRight = (byte*)((long)topRight + 4);
                        right = (byte*)((long)right + 4);
                        bottomRight = (byte*)((long)bottomRight + 4);
                    }

                    // After the last column, center sits on the last column of its row. Adding 8
                    // bytes skips that column and the next row's column 0, putting center and
                    // output on column 1 of the next row.
                    output = (uint*)((long)output + 8);
                    topLeft = (byte*)((long)topLeft + 8);
                    left = (byte*)((long)left + 8);
                    bottomLeft = (byte*)((long)bottomLeft + 8);
                    top = (byte*)((long)top + 8);
                    center = (byte*)((long)center + 8);
                    bottom = (byte*)((long)bottom + 8);
                    topRight = (byte*)((long)topRight + 8);
                    right = (byte*)((long)right + 8);
                    bottomRight = (byte*)((long)bottomRight + 8);
                }
            }

            // Side columns: rows 1..height-2 at column 0 and column width-1 have pixels above and
            // below but lack one horizontal neighbor.
            if (height >= 3) {
                if (width >= 2) {
                    // Left column, starting at row 1 of target. The left-hand pointers alias the
                    // center column (top = topLeft, center = left, bottom = bottomLeft), so column
                    // 0 stands in for the missing column outside the image.
                    output = target + width;
                    topLeft = (byte*)source;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = (byte*)((long)top + 4);
                    right = (byte*)((long)center + 4);
                    bottomRight = (byte*)((long)bottom + 4);

                    // Writes one pixel per row, so output moves down by width pixels each step.
                    for (int row = 0; row < height - 2; row++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 765 - sum >> 31;
                        sum = ~mask & sum | mask & 765;
                        *pixelBytes = ImageLookupTables.Step3Table[sum];
                        *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                        *output = pixel;
                        // Moving down one row: output steps by width pixels and the three column-0
                        // pointers by width<<2 bytes; the aliases and right-hand pointers are then
                        // rebuilt from them.
                        output = output + width;
                        topLeft = topLeft + (width << 2);
                        left = left + (width << 2);
                        bottomLeft = bottomLeft + (width << 2);
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = (byte*)((long)top + 4);
                        right = (byte*)((long)center + 4);
                        bottomRight = (byte*)((long)bottom + 4);
                    }

                    // Right column: output starts at the last pixel of row 1, which is 2*width
                    // pixels minus 4 bytes. The right-hand pointers alias the center column at
                    // width-1.
                    output = (uint*)((long)(target + (width << 1)) - 4);
                    // source + width pixels minus 4 bytes is the last pixel of row 0.
                    topRight = (byte*)((long)(source + width) - 4);
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = (byte*)((long)top - 4);
                    left = (byte*)((long)center - 4);
                    bottomLeft = (byte*)((long)bottom - 4);
                    // Same per-row stepping as the left column, with the left-hand pointers
                    // rebuilt 4 bytes before each right-hand one.
                    for (int row = 0; row < height - 2; row++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 765 - sum >> 31;
                        sum = ~mask & sum | mask & 765;
                        *pixelBytes = ImageLookupTables.Step3Table[sum];
                        *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                        *output = pixel;
                        output = output + width;
                        topRight = topRight + (width << 2);
                        right = right + (width << 2);
                        bottomRight = bottomRight + (width << 2);
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = (byte*)((long)top - 4);
                        left = (byte*)((long)center - 4);
                        bottomLeft = (byte*)((long)bottom - 4);
                    }
                }
                else {
                    // Width 1: the image is one column, so 4 bytes is one row, and output starts
                    // at row 1. Left, center and right all alias the same pixel, giving 9c minus
                    // three times the pixel above and three times the pixel below. Center 10,
                    // above 20 and below 30 gives 90 - 60 - 90 = -60, clamped to 0.
                    output = (uint*)((long)target + 4);
                    topLeft = (byte*)source;
                    left = (byte*)((long)topLeft + 4);
                    bottomLeft = (byte*)((long)left + 4);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;

                    // Covers rows 1..height-2; rows 0 and height-1 of a single column are written
                    // by the width == 1 branch further down.
                    for (int row = 0; row < height - 2; row++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 765 - sum >> 31;
                        sum = ~mask & sum | mask & 765;
                        *pixelBytes = ImageLookupTables.Step3Table[sum];
                        *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((long)output + 4);
                        topLeft = (byte*)((long)topLeft + 4);
                        left = (byte*)((long)left + 4);
                        bottomLeft = (byte*)((long)bottomLeft + 4);
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top;
                        right = center;
                        bottomRight = bottom;
                    }
                }
            }

            // Top and bottom rows, columns 1..width-2; their end pixels are corners and are
            // written later.
            if (width >= 3) {
                if (height >= 2) {
                    // Top row with height of 2 or more: output starts at column 1 of row 0. The
                    // upper pointers alias row 0 (left = topLeft, center = top, right = topRight),
                    // so row 0 is repeated above itself, and the lower row comes from row 1.
                    output = (uint*)((long)target + 4);
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = (byte*)((long)topLeft + 4);
                    center = top;
                    bottom = (byte*)((long)bottomLeft + 4);
                    topRight = (byte*)((long)top + 4);
                    right = topRight;
                    bottomRight = (byte*)((long)bottom + 4);
                    // One pixel per column along row 0.
                    for (int col = 0; col < width - 2; col++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 765 - sum >> 31;
                        sum = ~mask & sum | mask & 765;
                        *pixelBytes = ImageLookupTables.Step3Table[sum];
                        *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((long)output + 4);
                        topLeft = (byte*)((long)topLeft + 4);
                        // The aliases are rebuilt from topLeft and bottomLeft after each step, so
                        // the upper row keeps mirroring row 0.
                        left = topLeft;
                        bottomLeft = (byte*)((long)bottomLeft + 4);
                        top = (byte*)((long)topLeft + 4);
                        center = top;
                        bottom = (byte*)((long)bottomLeft + 4);
                        topRight = (byte*)((long)top + 4);
                        right = topRight;
                        bottomRight = (byte*)((long)bottom + 4);
                    }

                    // Bottom row: output is column 1 of the last row. topLeft is column 0 of the
                    // second-to-last row, width*height - 2*width pixels in, and the lower pointers
                    // alias the last row.
                    output = (uint*)((long)(target + width * height - width) + 4);
                    topLeft = (byte*)(source + width * height - (width << 1));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = (byte*)((long)topLeft + 4);
                    center = (byte*)((long)left + 4);
                    bottom = center;
                    topRight = (byte*)((long)top + 4);
                    right = (byte*)((long)center + 4);
                    bottomRight = right;
                    // One pixel per column along the last row, with bottomLeft, bottom and
                    // bottomRight kept equal to the middle row.
                    for (int col = 0; col < width - 2; col++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 765 - sum >> 31;
                        sum = ~mask & sum | mask & 765;
                        *pixelBytes = ImageLookupTables.Step3Table[sum];
                        *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((long)output + 4);
                        topLeft = (byte*)((long)topLeft + 4);
                        left = (byte*)((long)left + 4);
                        bottomLeft = left;
                        top = (byte*)((long)topLeft + 4);
                        center = (byte*)((long)left + 4);
                        bottom = center;
                        topRight = (byte*)((long)top + 4);
                        right = (byte*)((long)center + 4);
                        bottomRight = right;
                    }
                }
                else {
                    // Height 1: all three window rows alias row 0, so only horizontal neighbors
                    // vary. A pixel c between a and b gives 9c - 3a - 3b; for c = 100, a = 20 and
                    // b = 30 that is 900 - 60 - 90 = 750.
                    output = (uint*)((long)target + 4);
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left;
                    top = (byte*)((long)topLeft + 4);
                    center = top;
                    bottom = center;
                    topRight = (byte*)((long)top + 4);
                    right = topRight;
                    bottomRight = right;
                    // Covers columns 1..width-2; the two ends of a single row are written by the
                    // final else branch.
                    for (int col = 0; col < width - 2; col++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 765 - sum >> 31;
                        sum = ~mask & sum | mask & 765;
                        *pixelBytes = ImageLookupTables.Step3Table[sum];
                        *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                        *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((long)output + 4);
                        topLeft = (byte*)((long)topLeft + 4);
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

            // Corners of an image at least 2x2. Each corner pixel stands in for its three missing
            // positions, so with c the corner, r its horizontal neighbor, d its vertical neighbor
            // and g the diagonal, the result is 8c - 2r - 2d - g.
            if (width >= 2 && height >= 2) {
                // Top-left corner: topLeft, top, left and center all point at pixel 0, the right
                // side at pixel 1, and the lower row at row 1.
                output = target;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = (byte*)((long)top + 4);
                right = topRight;
                bottomRight = (byte*)((long)bottom + 4);
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
                // Top-right corner: output and topRight are the last pixel of row 0, which also
                // stands in for the missing column and row.
                output = (uint*)((long)(target + width) - 4);
                topRight = (byte*)((long)(source + width) - 4);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = (byte*)((long)top - 4);
                left = topLeft;
                bottomLeft = (byte*)((long)bottom - 4);
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
                // Bottom-left corner: output is the first pixel of the last row, and topLeft is
                // the first pixel of the row above it.
                output = target + width * height - width;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = (byte*)((long)top + 4);
                right = (byte*)((long)center + 4);
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
                // Bottom-right corner: output is the last pixel of target, and topRight is the
                // last pixel of the second-to-last row, width*height - width pixels minus 4 bytes.
                output = (uint*)((long)(target + width * height) - 4);
                topRight = (byte*)((long)(source + width * height - width) - 4);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = (byte*)((long)top - 4);
                left = (byte*)((long)center - 4);
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
            }
            else if (width == 1 && height == 1) {
                // 1x1 image: all nine pointers alias the one pixel, so the sum is 11c - 8c = 3c; a
                // first byte of 255 gives index 765.
                output = target;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
            }
            else if (width == 1) {
                // Single column with height of 2 or more: this writes the top pixel, using pixel 0
                // for the upper and middle rows and pixel 1, the next row, for the lower row.
                output = target;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = (byte*)((long)left + 4);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
                // With width 1, width*height - 2*width is height - 2. topLeft is the
                // second-to-last pixel, and left, 4 bytes later, is the last pixel, which also
                // serves as the lower row.
                output = target + width * height - width;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = (byte*)((long)topLeft + 4);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
            }
            else {
                // Reached only for height 1 with width of 2 or more: the left end of the row, with
                // pixel 1 serving as the right neighbor in all three window rows.
                output = target;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = (byte*)((long)top + 4);
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
                // Right end of the single row: the last pixel and the one before it.
                output = (uint*)((long)(target + width) - 4);
                topRight = (byte*)((long)(source + width) - 4);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = (byte*)((long)top - 4);
                left = topLeft;
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center - (*center << 2)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 765 - sum >> 31;
                sum = ~mask & sum | mask & 765;
                *pixelBytes = ImageLookupTables.Step3Table[sum];
                *(byte*)((long)pixelBytes + 1) = *pixelBytes;
                *(byte*)((long)pixelBytes + 2) = *pixelBytes;
                *(byte*)((long)pixelBytes + 3) = byte.MaxValue;
                *output = pixel;
            }

            // When target is pooled memory, the result must be copied into source because the
            // block is released next. A caller buffer is copied only when copyBack is set;
            // otherwise the result stays in buffer.
            if (copyBack || block != null) {
                for (int i = 0; i < pixelCount; i++) {
                    source[i] = target[i];
                }
            }

            // The block is released only after the copy, since target points into it.
            if (block != null) {
                block.Dispose();
                block = null;
            }
        }
        catch (Exception ex) {
            // Any failure inside the try, including the AbortException from a failed allocation,
            // releases the pooled block and is rethrown as LookupMissException built from the
            // original exception.
            if (block != null) {
                block.Dispose();
                block = null;
            }

            throw new LookupMissException(ex);
        }
    }

    /// <summary>
    /// Passes all arguments through unchanged; destination becomes the kernel's buffer, so null
    /// there means pooled memory and a copy back into source.
    /// </summary>
    private static unsafe void DispatchEdgeKernel(int mode, int width, int height, uint* source, uint* destination, bool copyBack)
    {
        // Any mode outside 0..2 is rejected before dispatch.
        if (mode < 0 || mode > 2) {
            throw new InvalidArgumentException();
        }

        int selected = mode;
        // Mode 0 skips this block and mode 1 skips the inner one, so both reach ApplyFilter; only
        // mode 2 runs ApplyEdgeKernel2.
        if (selected != 0) {
            if (selected != 1) {
                if (selected != 2) {
                    throw new InvalidStateException();
                }

                ApplyEdgeKernel2(width, height, source, destination, copyBack);
                return;
            }
        }

        ApplyFilter(width, height, source, destination, copyBack);
    }
}
