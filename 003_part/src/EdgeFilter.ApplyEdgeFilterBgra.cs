internal sealed partial class EdgeFilter {
    /// <summary>
    /// Runs a 3x3 kernel over the first byte of every pixel in a width x height image and writes a
    /// grey, fully opaque pixel for each one. The kernel weights the centre by 17 and each of the
    /// eight neighbours by -1. Interior pixels come first, then the four edge strips, then the
    /// corners or the degenerate one-pixel-wide or one-pixel-high cases. Edge pixels reuse their
    /// own row or column in place of neighbours that fall outside the image.
    /// </summary>
    private static unsafe void ApplyEdgeFilterBgra(int width, int height, uint* source, uint* destination, bool copyBack) {
        int pixelCount = 0;
        // Scratch pixel that each result is assembled in, byte by byte, before it is stored as one
        // uint.
        uint pixel = 0u;
        byte* pixelBytes = null;
        uint* output = null;
        // Holds 0 or -1 (all bits set) and acts as a mask for the branchless upper clamp.
        int overflow = 0;
        // The nine neighbourhood pointers are byte pointers into source, so dereferencing one
        // reads only the first byte of that pixel; the other three channels never enter the
        // kernel.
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
        // Set only when no destination is supplied; the method owns it and must dispose it on
        // every exit path.
        PooledBlock block = null;
        uint* buffer = null;
        // Argument checks sit outside the try, so they throw InvalidArgumentException directly
        // instead of being wrapped by the catch below.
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
            // Both dimensions are at least 1 here, so pixelCount is at least 1.
            pixelCount = width * height;
            if (destination == null) {
                // Byte size (pixelCount * 4) rounded up to a multiple of 4096: 100 pixels need 400
                // bytes, 400 >> 12 << 12 is 0, which differs from 400, so 4096 is requested; 1024
                // pixels need exactly 4096, which is kept as is.
                block = BlockAllocator.AllocateStandardBytes(pixelCount << 2 >> 12 << 12 == pixelCount << 2 ? pixelCount << 2 : (pixelCount << 2 >> 12 << 12) + 4096, false);
                if (block == null) {
                    // Thrown inside the try, so callers see it wrapped in LookupMissException.
                    throw new AbortException();
                }
                buffer = (uint*)block.baseAddress;
            } else {
                // Every neighbour is read from source while results go to buffer; a destination
                // that overlaps source would feed already-filtered values into later pixels.
                buffer = destination;
            }
            // Writing through pixelBytes fills the scratch uint in memory byte order, so byte 0
            // lands in the same position that the kernel reads from each source pixel.
            pixelBytes = (byte*)(&pixel);
            // Interior pass: each pixel with a full 3x3 neighbourhood, that is rows 1..height-2
            // and columns 1..width-2.
            if (width >= 3 && height >= 3) {
                // The first interior output is row 1, column 1.
                output = buffer + width + 1;
                // The three source rows start at byte offsets 0, width*4 and width*8; the centre
                // column starts 4 bytes (one pixel) to the right.
                topLeft = (byte*)source;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = topLeft + 4;
                center = left + 4;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                for (int y = 0; y < height - 2; y++) {
                    for (int x = 0; x < width - 2; x++) {
                        // The centre weight is 16 + 2 - 1 = 17 and the weights add up to 9. A flat
                        // area of value 100 gives 1700 - 800 = 900. A centre of 200 with black
                        // neighbours gives 3400. A black centre with neighbours at 255 gives
                        // -2040.
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        // sum >> 31 is -1 for a negative sum and 0 otherwise, so a negative sum is
                        // cleared to 0 and any other sum passes unchanged.
                        sum = ~(sum >> 31) & sum;
                        // Subtraction binds tighter than the shift, so this is (2295 - sum) >> 31,
                        // which is -1 only when sum exceeds 2295.
                        overflow = 2295 - sum >> 31;
                        // Picks 2295 when the mask is -1 and keeps sum otherwise; 3400 becomes
                        // 2295, and the valid index range of Step9Table is now 0..2295.
                        sum = ~overflow & sum | overflow & 2295;
                        // 2295 is 9 * 255, the kernel result for a flat area of 255, so the cap
                        // matches the largest flat-area value.
                        pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                        // The same table value goes into the first three bytes, which makes the
                        // output grey.
                        pixelBytes[1] = pixelBytes[0];
                        pixelBytes[2] = pixelBytes[0];
                        // The fourth byte is always 255, whatever the source held there.
                        pixelBytes[3] = 255;
                        *output = pixel;
                        // Moves one output pixel right while every neighbour pointer moves 4
                        // bytes, one pixel, right.
                        output++;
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
                    // After width-2 interior pixels the output is on the last column; +2 skips
                    // that column and the first column of the next row, which the edge passes
                    // fill.
                    output += 2;
                    // Source pointers skip the same two pixels, as 8 bytes.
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
            // Left and right edge columns for rows 1..height-2; they need at least three rows so
            // that rows above and below exist.
            if (height >= 3) {
                if (width >= 2) {
                    // Row 1, column 0 in the output.
                    output = buffer + width;
                    topLeft = (byte*)source;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    // Left neighbours fall outside the image, so the left column stands in for
                    // them: topLeft/top, left/center and bottomLeft/bottom read the same bytes.
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                    for (int i = 0; i < height - 2; i++) {
                        // With the column doubled, this comes to 15*c minus twice the up and down
                        // pixels minus the three pixels to the right; the weights still add up to
                        // 9.
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        overflow = 2295 - sum >> 31;
                        sum = ~overflow & sum | overflow & 2295;
                        pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                        pixelBytes[1] = pixelBytes[0];
                        pixelBytes[2] = pixelBytes[0];
                        pixelBytes[3] = 255;
                        *output = pixel;
                        // Steps one row down: width pixels in the output and width*4 bytes in
                        // source; the middle and right pointers are rebuilt from the left ones.
                        output += width;
                        topLeft += width << 2;
                        left += width << 2;
                        bottomLeft += width << 2;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = bottom + 4;
                    }
                    // Right column starts at the last pixel of row 1, which is index 2*width - 1.
                    output = buffer + (width << 1) - 1;
                    // (source + width) points one pixel past row 0; minus 4 bytes gives the last
                    // pixel of row 0.
                    topRight = (byte*)(source + width) - 4;
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    // Here the right neighbours are off the image, so the right column stands in
                    // for them and the left pointers sit one pixel further left.
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                    for (int i = 0; i < height - 2; i++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        overflow = 2295 - sum >> 31;
                        sum = ~overflow & sum | overflow & 2295;
                        pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                        pixelBytes[1] = pixelBytes[0];
                        pixelBytes[2] = pixelBytes[0];
                        pixelBytes[3] = 255;
                        *output = pixel;
                        output += width;
                        topRight += width << 2;
                        right += width << 2;
                        bottomRight += width << 2;
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = top - 4;
                        left = center - 4;
                        bottomLeft = bottom - 4;
                    }
                } else {
                    // Single-column image (width 1, height at least 3): every pixel except the
                    // first and last is filled here.
                    output = buffer + 1;
                    topLeft = (byte*)source;
                    // With width 1, a row is one pixel, so the next row is 4 bytes further on.
                    left = topLeft + 4;
                    bottomLeft = left + 4;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    // Left, middle and right columns all point at the one column, so the kernel
                    // becomes 15*c minus twice the pixels above and below.
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    for (int i = 0; i < height - 2; i++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        overflow = 2295 - sum >> 31;
                        sum = ~overflow & sum | overflow & 2295;
                        pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                        pixelBytes[1] = pixelBytes[0];
                        pixelBytes[2] = pixelBytes[0];
                        pixelBytes[3] = 255;
                        *output = pixel;
                        // Output and source both advance one pixel, which is one row in this
                        // layout.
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
            // Top and bottom edge rows for columns 1..width-2; at least three columns are needed
            // so left and right neighbours exist.
            if (width >= 3) {
                if (height >= 2) {
                    output = buffer + 1;
                    topLeft = (byte*)source;
                    // The row above is off the image, so row 0 stands in for it: topLeft/left,
                    // top/center and topRight/right share pointers.
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = topLeft + 4;
                    center = top;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                    for (int i = 0; i < width - 2; i++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        overflow = 2295 - sum >> 31;
                        sum = ~overflow & sum | overflow & 2295;
                        pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                        pixelBytes[1] = pixelBytes[0];
                        pixelBytes[2] = pixelBytes[0];
                        pixelBytes[3] = 255;
                        *output = pixel;
                        output++;
                        topLeft += 4;
                        left = topLeft;
                        bottomLeft += 4;
                        top = topLeft + 4;
                        center = top;
                        bottom = bottomLeft + 4;
                        topRight = top + 4;
                        right = topRight;
                        bottomRight = bottom + 4;
                    }
                    // Bottom row starts at column 1 of the last row, index width*height - width +
                    // 1.
                    output = buffer + width * height - width + 1;
                    // The neighbourhood's top row is row height-2; the bottom row is missing, so
                    // the last row is read twice.
                    topLeft = (byte*)(source + width * height - (width << 1));
                    left = topLeft + (width << 2);
                    // bottomLeft, bottom and bottomRight match left, center and right, which
                    // replicates the last row downward.
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;
                    for (int i = 0; i < width - 2; i++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        overflow = 2295 - sum >> 31;
                        sum = ~overflow & sum | overflow & 2295;
                        pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                        pixelBytes[1] = pixelBytes[0];
                        pixelBytes[2] = pixelBytes[0];
                        pixelBytes[3] = 255;
                        *output = pixel;
                        output++;
                        topLeft += 4;
                        left += 4;
                        bottomLeft = left;
                        top = topLeft + 4;
                        center = left + 4;
                        bottom = center;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = right;
                    }
                } else {
                    // Single-row image (height 1, width at least 3): the row stands in for both
                    // the row above and the row below.
                    output = buffer + 1;
                    topLeft = (byte*)source;
                    left = topLeft;
                    // All three rows point at row 0, so each column is read three times and the
                    // kernel becomes 15*c minus three times each side pixel.
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = top;
                    bottom = center;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;
                    for (int i = 0; i < width - 2; i++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        overflow = 2295 - sum >> 31;
                        sum = ~overflow & sum | overflow & 2295;
                        pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                        pixelBytes[1] = pixelBytes[0];
                        pixelBytes[2] = pixelBytes[0];
                        pixelBytes[3] = 255;
                        *output = pixel;
                        output++;
                        // Only the pointer to the left is advanced; the others are rebuilt from
                        // it, so the three rows stay merged.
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
            // Corners of an image at least 2x2: each one doubles its own row and its own column in
            // place of the missing sides.
            if (width >= 2 && height >= 2) {
                output = buffer;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                // At the top-left corner the pixel itself fills four slots, so the result is 14*c
                // - 2*right - 2*below - diagonal; a flat 100 area gives 1400 - 500 = 900.
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
                // Top-right corner: the last pixel of row 0, with its left neighbour 4 bytes
                // before it.
                output = buffer + width - 1;
                topRight = (byte*)(source + width) - 4;
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = bottom - 4;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
                // Bottom-left corner: index width*height - width; its neighbourhood starts one row
                // above, at row height-2.
                output = buffer + width * height - width;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
                // Bottom-right corner: the last pixel; topRight is the last pixel of row height-2,
                // and the right-hand pointers double it.
                output = buffer + width * height - 1;
                topRight = (byte*)(source + width * height - width) - 4;
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
            } else if (width == 1 && height == 1) {
                // A 1x1 image: all nine pointers share the single pixel, so sum = 17c - 8c = 9c,
                // and a value of 255 gives exactly 2295.
                output = buffer;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
            } else if (width == 1) {
                // Single column with height at least 2: this branch does only the first and last
                // pixels, and for height 3 or more the middle ones come from the earlier
                // single-column pass.
                output = buffer;
                topLeft = (byte*)source;
                left = topLeft;
                // With width 1, left + 4 is the pixel directly below.
                bottomLeft = left + 4;
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
                // Last pixel of the column; with width 1, topLeft lands on row height-2, the pixel
                // just above it.
                output = buffer + width * height - width;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = topLeft + 4;
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
            } else {
                // Single row with width at least 2 (height is 1): only the two end pixels are
                // filled here, and the middle ones come from the single-row pass when width is at
                // least 3.
                output = buffer;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
                // Right end of the row: topRight is the last pixel and topLeft the one before it,
                // each read three times.
                output = buffer + width - 1;
                topRight = (byte*)(source + width) - 4;
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                overflow = 2295 - sum >> 31;
                sum = ~overflow & sum | overflow & 2295;
                pixelBytes[0] = global::ImageLookupTables.Step9Table[sum];
                pixelBytes[1] = pixelBytes[0];
                pixelBytes[2] = pixelBytes[0];
                pixelBytes[3] = 255;
                *output = pixel;
            }
            // A temporary block would be lost once it is disposed, so its results are always
            // copied into source; with a caller-supplied destination they are copied only when
            // copyBack is set.
            if (copyBack || block != null) {
                for (int i = 0; i < pixelCount; i++) {
                    source[i] = buffer[i];
                }
            }
            // Disposed only after the copy-back, because buffer points into the block's memory.
            if (block != null) {
                block.Dispose();
                block = null;
            }
        } catch (System.Exception ex) {
            // Frees the temporary block on every failure path, then rethrows any exception wrapped
            // in LookupMissException.
            if (block != null) {
                block.Dispose();
                block = null;
            }
            throw new LookupMissException((object)ex);
        }
    }
    /// <summary>
    /// Checks the mode and hands the same arguments to one of two filters: modes 0 and 1 both run
    /// SharpenImage, and mode 2 runs the grey 3x3 kernel above.
    /// </summary>
    private static unsafe void ApplyEdgeFilter(int mode, int width, int height, uint* source, uint* destination, bool copyBack) {
        // Modes outside 0..2 are rejected here, so the switch below gets only values that one of
        // its cases handles.
        if (mode < 0 || mode > 2) {
            throw new InvalidArgumentException();
        }
        int selectedMode = mode;
        switch (selectedMode) {
        case 0:
            // Modes 0 and 1 make the same call, so they give the same result.
            SharpenImage(width, height, source, destination, copyBack);
            return;
        case 1:
            SharpenImage(width, height, source, destination, copyBack);
            return;
        case 2:
            // Only mode 2 reaches the 17/-1 kernel with its grey, opaque output.
            ApplyEdgeFilterBgra(width, height, source, destination, copyBack);
            return;
        default:
            // The range check above stops any other value from reaching this throw.
            throw new InvalidStateException();
        }
    }
}
