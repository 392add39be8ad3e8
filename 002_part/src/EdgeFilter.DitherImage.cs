internal sealed partial class EdgeFilter {
	/// <summary>
	/// Applies a 3×3 kernel to the first byte of every 32-bit pixel: weight 15 at the centre and −1
	/// on each of the eight neighbours. The sum is clamped to 0..1785 and used to index
	/// LookupTables.D, and the byte read there fills the first three bytes of the result, with 0xFF
	/// in the fourth. Results go to scratch, or to a buffer allocated here when scratch is null.
	/// They are copied back to pixels when copyBack is set or a buffer was allocated. Edge and
	/// corner windows reuse the nearest in-image pixels in place of those outside.
	/// </summary>
	private static unsafe void DitherImage(int width, int height, uint* pixels, uint* scratch, bool copyBack) {
        int count = 0;
        uint pixel = 0u;
        // channels aliases the bytes of the local pixel, so each result can be built byte by byte
        // and then stored as one uint.
        byte* channels = null;
        uint* output = null;
        int mask = 0;
        // The nine cursors point at the pixels of the 3×3 window. At the image edges several of
        // them are set to the same address, so a missing neighbour repeats the nearest row or
        // column.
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
        // buffer is non-null only when this call allocated the target itself, and it doubles as
        // the flag that forces the final copy back into pixels.
        NativeBuffer buffer = null;
        uint* target = null;

        // These argument checks sit outside the try block, so their IndexFault reaches the caller
        // unwrapped, while failures inside the block are rethrown as FormatFault.
        if (width < 1) {
            throw new IndexFault();
        }

        if (height < 1) {
            throw new IndexFault();
        }

        if ((nuint)(nint)pixels == 0u) {
            throw new IndexFault();
        }

        try {
            // count is the pixel total; it sizes the allocated buffer and bounds the final copy
            // loop.
            count = width * height;

            // Results never go straight into pixels, because later windows still read neighbours
            // from it. A caller-supplied scratch must therefore hold count pixels and must not
            // overlap pixels.
            if ((nuint)(nint)scratch == 0u) {
                // Requests count × 4 bytes rounded up to a multiple of 4096. For 1000 pixels, 4000
                // >> 12 << 12 is 0, which differs from 4000, so 4096 is requested; for 1024
                // pixels, 4096 is already a multiple and is used as is.
                buffer = BufferAllocator.dhx(count << 2 >> 12 << 12 == count << 2 ? count << 2 : (count << 2 >> 12 << 12) + 4096, false);

                // A null buffer raises EmptyFault, which the catch below wraps in FormatFault.
                if (buffer == null) {
                    throw new EmptyFault();
                }

                target = (uint*)buffer.dhc;
            } else {
                target = scratch;
            }

            channels = (byte*)(&pixel);

            // Interior pass over every pixel at least one step from each border; such pixels exist
            // only when both sides are 3 or more. The border and corner passes below fill in the
            // rest, and together the passes write each target pixel once.
            if (width >= 3 && height >= 3) {
                // output starts at row 1, column 1, matching center, which is one row plus one
                // pixel past the start of pixels.
                output = (uint*)(target + width + 1);

                // Cursors are byte pointers spaced 4 bytes per pixel and width << 2 bytes per row,
                // so each reads only the lowest-addressed byte of its pixel.
                topLeft = (byte*)pixels;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = topLeft + 4;
                center = left + 4;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;

                // y and x only count iterations; the position lives in the cursors, which advance
                // in step with output.
                for (int y = 0; y < height - 2; y++) {
                    for (int x = 0; x < width - 2; x++) {
                        // The weights sum to 7, so a flat area of value v gives 7v. The full range
                        // runs from −2040 (centre 0, neighbours 255) to 3825 (centre 255,
                        // neighbours 0).
                        sum = -1 * *topLeft
                            + -1 * *top
                            + -1 * *topRight
                            + -1 * *left
                            + 15 * *center
                            + -1 * *right 
                            + -1 * *bottomLeft 
                            + -1 * *bottom 
                            + -1 * *bottomRight;

                        // Branch-free clamp at zero: sum >> 31 is −1 for a negative sum and 0
                        // otherwise, so its complement either keeps sum or clears it; −30 becomes
                        // 0.
                        sum = ~(sum >> 31) & sum;
                        // Subtraction binds tighter than the shift, so mask is −1 only when sum
                        // exceeds 1785. 1785 is 7 × 255, the sum a flat area of 255 produces.
                        mask = 1785 - sum >> 31;
                        // Selects 1785 when mask is −1 and sum otherwise: 2000 becomes 1785 and
                        // 900 stays 900, so the table index never leaves 0..1785.
                        sum = ~mask & sum | mask & 1785;

                        *channels = LookupTables.D[sum];
                        *(byte*)(channels + 1) = *channels;
                        *(byte*)(channels + 2) = *channels;
                        *(sbyte*)(channels + 3) = -1;

                        *output = pixel;
                        output++;
                        // All nine cursors step one pixel (4 bytes) together, sliding the window
                        // right along the row.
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

                    // Only width − 2 centres were visited, so skipping 2 more pixels puts center
                    // and output on column 1 of the next row. With width 5, topLeft ends on pixel
                    // 3 and moves to pixel 5, the first pixel of row 1.
                    output += 2;
                    topLeft += 2 << 2;
                    left += 2 << 2;
                    bottomLeft += 2 << 2;
                    top += 2 << 2;
                    center += 2 << 2;
                    bottom += 2 << 2;
                    topRight += 2 << 2;
                    right += 2 << 2;
                    bottomRight += 2 << 2;
                }
            }

            // Left and right column pass for rows 1 to height − 2, which exist only when height is
            // at least 3; the corners are left to the corner pass.
            if (height >= 3) {
                if (width >= 2) {
                    // Left column: output starts at row 1, column 0, and the three left cursors
                    // alias the centre column because no column lies to its left.
                    output = target + width;

                    topLeft = (byte*)pixels;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;

                    // Each step moves output down one row (width pixels) and the left cursors down
                    // by width << 2 bytes, then re-derives the aliased cursors from them.
                    for (int row = 0; row < height - 2; row++) {
                        sum = -1 * *topLeft
                            + -1 * *top
                            + -1 * *topRight
                            + -1 * *left
                            + 15 * *center
                            + -1 * *right 
                            + -1 * *bottomLeft 
                            + -1 * *bottom 
                            + -1 * *bottomRight;

                        sum = ~(sum >> 31) & sum;
                        mask = 1785 - sum >> 31;
                        sum = ~mask & sum | mask & 1785;

                        *channels = LookupTables.D[sum];
                        *(byte*)(channels + 1) = *channels;
                        *(byte*)(channels + 2) = *channels;
                        *(sbyte*)(channels + 3) = -1;

                        *output = pixel;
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

                    // Right column: output is row 1, column width − 1. The right cursors alias the
                    // centre column, while the left cursors read column width − 2.
                    output = target + (width << 1) - 1;
                    // pixels is a uint pointer, so pixels + width − 1 is already the last pixel of
                    // row 0 before the byte cast.
                    topRight = (byte*)(pixels + width - 1);
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;

                    for (int row = 0; row < height - 2; row++) {
                        sum = -1 * *topLeft
                            + -1 * *top
                            + -1 * *topRight
                            + -1 * *left
                            + 15 * *center
                            + -1 * *right 
                            + -1 * *bottomLeft 
                            + -1 * *bottom 
                            + -1 * *bottomRight;

                        sum = ~(sum >> 31) & sum;
                        mask = 1785 - sum >> 31;
                        sum = ~mask & sum | mask & 1785;

                        *channels = LookupTables.D[sum];
                        *(byte*)(channels + 1) = *channels;
                        *(byte*)(channels + 2) = *channels;
                        *(sbyte*)(channels + 3) = -1;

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
                    // With a single column, each row is one pixel, so the next row lies 4 bytes
                    // further. All left and right cursors alias the centre, leaving only the
                    // vertical neighbours.
                    output = target + 1;

                    topLeft = (byte*)pixels;
                    left = topLeft + 4;
                    bottomLeft = left + 4;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;

                    for (int row = 0; row < height - 2; row++) {
                        // With a above, c at the centre and b below, this reduces to 13c − 3a −
                        // 3b; with all three at 100 it gives 700.
                        sum = -1 * *topLeft
                            + -1 * *top
                            + -1 * *topRight
                            + -1 * *left
                            + 15 * *center
                            + -1 * *right 
                            + -1 * *bottomLeft 
                            + -1 * *bottom 
                            + -1 * *bottomRight;

                        sum = ~(sum >> 31) & sum;
                        mask = 1785 - sum >> 31;
                        sum = ~mask & sum | mask & 1785;

                        *channels = LookupTables.D[sum];
                        *(byte*)(channels + 1) = *channels;
                        *(byte*)(channels + 2) = *channels;
                        *(sbyte*)(channels + 3) = -1;

                        *output = pixel;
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

            // Top and bottom row pass for columns 1 to width − 2, present only when width is at
            // least 3.
            if (width >= 3) {
                if (height >= 2) {
                    // Top row: output is row 0, column 1. The upper cursors alias row 0, so the
                    // row above the image is treated as a copy of row 0.
                    output = target + 1;

                    topLeft = (byte*)pixels;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = topLeft + 4;
                    center = top;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;

                    for (int column = 0; column < width - 2; column++) {
                        sum = -1 * *topLeft
                            + -1 * *top
                            + -1 * *topRight
                            + -1 * *left
                            + 15 * *center
                            + -1 * *right 
                            + -1 * *bottomLeft 
                            + -1 * *bottom 
                            + -1 * *bottomRight;

                        sum = ~(sum >> 31) & sum;
                        mask = 1785 - sum >> 31;
                        sum = ~mask & sum | mask & 1785;

                        *channels = LookupTables.D[sum];
                        *(byte*)(channels + 1) = *channels;
                        *(byte*)(channels + 2) = *channels;
                        *(sbyte*)(channels + 3) = -1;

                        *output = pixel;
                        output += 1;
                        // The upper cursors are recomputed from topLeft instead of being advanced
                        // on their own, which keeps them equal to row 0 as the window slides.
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

                    // Bottom row: output and center are on row height − 1, column 1. topLeft
                    // starts on row height − 2, and the lower cursors alias the centre row.
                    output = target + width * height - width + 1;
                    topLeft = (byte*)(pixels + width * height - (width << 1));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;

                    for (int column = 0; column < width - 2; column++) {
                        sum = -1 * *topLeft
                            + -1 * *top
                            + -1 * *topRight
                            + -1 * *left
                            + 15 * *center
                            + -1 * *right 
                            + -1 * *bottomLeft 
                            + -1 * *bottom 
                            + -1 * *bottomRight;

                        sum = ~(sum >> 31) & sum;
                        mask = 1785 - sum >> 31;
                        sum = ~mask & sum | mask & 1785;

                        *channels = LookupTables.D[sum];
                        *(byte*)(channels + 1) = *channels;
                        *(byte*)(channels + 2) = *channels;
                        *(sbyte*)(channels + 3) = -1;

                        *output = pixel;
                        output += 1;
                        // left advances on its own and bottomLeft copies it, keeping the lower
                        // cursors pinned to row height − 1.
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
                    // With a single row, all cursors stay on row 0, so only the left and right
                    // neighbours differ from the centre.
                    output = target + 1;

                    topLeft = (byte*)pixels;
                    left = topLeft;
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = top;
                    bottom = center;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;

                    for (int column = 0; column < width - 2; column++) {
                        // For left l, centre c and right r, this reduces to 13c − 3l − 3r.
                        sum = -1 * *topLeft
                            + -1 * *top
                            + -1 * *topRight
                            + -1 * *left
                            + 15 * *center
                            + -1 * *right 
                            + -1 * *bottomLeft 
                            + -1 * *bottom 
                            + -1 * *bottomRight;

                        sum = ~(sum >> 31) & sum;
                        mask = 1785 - sum >> 31;
                        sum = ~mask & sum | mask & 1785;

                        *channels = LookupTables.D[sum];
                        *(byte*)(channels + 1) = *channels;
                        *(byte*)(channels + 2) = *channels;
                        *(sbyte*)(channels + 3) = -1;

                        *output = pixel;
                        output += 1;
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

            // Corner pass when both sides are at least 2: one window per corner, each clamping
            // both of its missing directions.
            if (width >= 2 && height >= 2) {
                // Top-left: topLeft, left, top and center share pixel (0,0). The sum is therefore
                // 12 × that pixel, minus 2 × (0,1), 2 × (1,0) and (1,1).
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

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
                // Top-right mirrors the top-left case: top, center, right and topRight share (0,
                // width − 1), and the left cursors read column width − 2.
                output = target + width - 1;
                topRight = (byte*)(pixels + width - 1);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = bottom - 4;

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
                // Bottom-left: topLeft starts on row height − 2, and left, bottomLeft, center and
                // bottom share (height − 1, 0).
                output = target + width * height - width;
                topLeft = (byte*)(pixels + width * height - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
                // Bottom-right: topRight is (height − 2, width − 1), and right, bottomRight,
                // center and bottom share the last pixel.
                output = target + width * height - 1;
                topRight = (byte*)(pixels + width * height - width - 1);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = left;

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
            } else if (width == 1 && height == 1) {
                // Single pixel: all nine cursors alias it, so the sum is 7 × its value; 200 gives
                // 1400, which passes the clamp unchanged.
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

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
            } else if (width == 1) {
                // Single column of height 2 or more: this writes the top and bottom pixels, the
                // only ones the column pass does not reach. The top sum is 10 × pixel 0 − 3 ×
                // pixel 1.
                output = target;

                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left + 4;
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
                // With width 1, width * height − (width << 1) is height − 2, so topLeft points at
                // the second-to-last pixel and left at the last.
                output = target + width * height - width;
                topLeft = (byte*)(pixels + width * height - (width << 1));
                left = topLeft + 4;
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
            } else {
                // Remaining case, a single row of width 2 or more: this writes the two end pixels
                // the row pass skips. The left-end sum is 10 × pixel 0 − 3 × pixel 1.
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

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
                // Right end: the left cursors read pixel width − 2 and the other six alias the
                // last pixel, giving 10 × last − 3 × its neighbour.
                output = target + width - 1;
                topRight = (byte*)(pixels + width - 1);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = left;

                sum = -1 * *topLeft
                    + -1 * *top
                    + -1 * *topRight
                    + -1 * *left
                    + 15 * *center
                    + -1 * *right 
                    + -1 * *bottomLeft 
                    + -1 * *bottom 
                    + -1 * *bottomRight;

                sum = ~(sum >> 31) & sum;
                mask = 1785 - sum >> 31;
                sum = ~mask & sum | mask & 1785;

                *channels = LookupTables.D[sum];
                *(byte*)(channels + 1) = *channels;
                *(byte*)(channels + 2) = *channels;
                *(sbyte*)(channels + 3) = -1;

                *output = pixel;
            }

            // The copy runs when the caller asks for it, or when the result sits in the local
            // buffer released next and would otherwise be lost. With a caller scratch and copyBack
            // false, the result stays in scratch and pixels is unchanged.
            if (copyBack || buffer != null) {
                // Copies count whole pixels, so target must hold at least that many.
                for (int i = 0; i < count; i++) {
                    *(pixels + i) = *(target + i);
                }
            }

            if (buffer != null) {
                // buffer is cleared after disposal so the catch block cannot release it a second
                // time.
                buffer.Dispose();
                buffer = null;
            }
        } catch (System.Exception ex) {
            // Any failure inside the try, including EmptyFault, releases the local buffer and is
            // then rethrown as a FormatFault carrying the original exception.
            if (buffer != null) {
                buffer.Dispose();
                buffer = null;
            }

            throw new FormatFault((object)ex);
        }
	}

	/// <summary>
	/// Checks mode and dispatches on it: modes 0 and 1 both call ApplyEdgeFilter with the same
	/// arguments, and mode 2 calls DitherImage. Any other value raises IndexFault before the
	/// switch.
	/// </summary>
	private static unsafe void DitherByMode(int mode, int width, int height, uint* pixels, uint* scratch, bool copyBack) {
        if (mode < 0 || mode > 2) {
            throw new IndexFault();
        }

        int selected = mode;

        switch (selected) {
            case 0:
                ApplyEdgeFilter(width, height, pixels, scratch, copyBack);
                break;
            case 1:
                ApplyEdgeFilter(width, height, pixels, scratch, copyBack);
                break;
            case 2:
                DitherImage(width, height, pixels, scratch, copyBack);
                break;
            default:
                throw new LimitFault();
        }
	}
}
