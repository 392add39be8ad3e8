/*
 * Runs a 3x3 edge-enhancing convolution over an image of 32-bit pixels, reading only the first
 * byte of each pixel and writing a gray pixel whose first three bytes are equal and whose fourth
 * byte is 255. ApplyEdgeKernel2 works in stages: the interior, then the left and right columns,
 * then the top and bottom rows, then the corners. At each border it points a missing neighbour at
 * the nearest pixel inside the image, so every output pixel is written exactly once. Results go to
 * a caller-supplied scratch array or a temporary buffer, never into the source while it is being
 * read, and are copied back when asked or when a temporary buffer was used. RunKernelPass picks
 * the routine by a kernel number from 0 to 2.
 */
using System;

internal sealed partial class EdgeFilter {
    /// <summary>
    /// Preconditions are width and height of at least 1 and a non-null pixels holding width*height
    /// values; a non-null scratch is expected to hold the same count. Faults from the argument
    /// checks reach the caller as thrown, while anything thrown inside the try block reaches the
    /// caller wrapped in FormatFault.
    /// </summary>
    private static unsafe void ApplyEdgeKernel2(int width, int height, uint* pixels, uint* scratch, bool copyBack) {
        int pixelCount = 0;
        uint packed = 0u;
        byte* packedBytes = null;
        uint* dest = null;
        int mask = 0;
        // The nine window pointers are byte pointers to the first byte of each pixel in the 3x3
        // neighbourhood, named by position around center; at borders several of them deliberately
        // address the same pixel.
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
        NativeBuffer buffer = null;
        uint* target = null;
        // These checks sit outside the try block, so their IndexFault is not converted into
        // FormatFault.
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if (pixels == null) {
            throw new IndexFault();
        }
        try {
            // pixelCount serves both for sizing the temporary buffer and for the final copy loop.
            pixelCount = width * height;
            if (scratch == null) {
                // The byte size pixelCount*4 is rounded up to a multiple of 4096 by clearing its
                // low 12 bits and adding 4096 when bits were cleared; for example 10x10 gives 400
                // bytes, which becomes 4096, while 32x32 gives exactly 4096 and is kept.
                buffer = BufferAllocator.dhx(pixelCount << 2 >> 12 << 12 == pixelCount << 2 ? pixelCount << 2 : (pixelCount << 2 >> 12 << 12) + 4096, false);
                if (buffer == null) {
                    throw new EmptyFault();
                }
                // The buffer's dhc member, cast to a pixel pointer, becomes the output target, so
                // every window below reads unmodified source values.
                target = (uint*)buffer.dhc;
            } else {
                target = scratch;
            }
            // packed is assembled byte by byte through this pointer and then stored as one uint,
            // so the bytes land in the output in the same order they were written.
            packedBytes = (byte*)(&packed);
            // The full 3x3 window fits only when both dimensions are at least 3; smaller images
            // are handled entirely by the border stages.
            if (width >= 3 && height >= 3) {
                // Output starts at row 1, column 1, and the window's top-left corner is row 0,
                // column 0, so center lines up with that output pixel.
                dest = target + width + 1;
                topLeft = (byte*)pixels;
                // width << 2 is the row stride in bytes, because each pixel occupies 4 bytes.
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = topLeft + 4;
                center = left + 4;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                // These loops cover rows 1 to height-2 and columns 1 to width-2, leaving the outer
                // ring to the later stages.
                for (int row = 0; row < height - 2; row++) {
                    for (int col = 0; col < width - 2; col++) {
                        // The center's first byte is weighted 18 (16 plus 2 by shifts) and each of
                        // the eight neighbours is weighted -1. A flat area of value v gives 18v-8v
                        // = 10v, so v = 255 yields 2550, exactly the upper clamp.
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        // For a negative sum, sum >> 31 is all ones, and its complement clears sum
                        // to 0. For example, a center of 0 with neighbours of 255 gives -2040,
                        // which becomes 0.
                        sum = ~(sum >> 31) & sum;
                        // The mask is all ones only when sum exceeds 2550; the largest possible
                        // sum is 18*255 = 4590, so the subtraction cannot overflow.
                        mask = 2550 - sum >> 31;
                        // Choosing 2550 under the mask keeps the table index in 0..2550. For
                        // example, a center of 255 with all neighbours 0 gives 4590, which is
                        // clamped to 2550.
                        sum = ~mask & sum | mask & 2550;
                        // LookupTables.A maps the clamped response to one byte. That byte is
                        // copied into the first three bytes, and the fourth is set to 255.
                        packedBytes[0] = LookupTables.A[sum];
                        packedBytes[1] = packedBytes[0];
                        packedBytes[2] = packedBytes[0];
                        packedBytes[3] = 255;
                        *dest = packed;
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
                    // After width-2 steps the window's left column sits at column width-3. Two
                    // more pixels (8 bytes for the byte pointers) move it to column 0 of the next
                    // row, which puts center at column 1. For width 5, that is 3 + 2 = 5 pixels
                    // per row.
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
            // This stage covers the left and right columns for rows 1 to height-2; a
            // one-pixel-wide image takes the else branch.
            if (height >= 3) {
                if (width >= 2) {
                    dest = target + width;
                    topLeft = (byte*)pixels;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    // Left-hand neighbours are clamped to column 0, so each row of this window
                    // counts column 0 twice and column 1 once.
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                    for (int y = 0; y < height - 2; y++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2550 - sum >> 31;
                        sum = ~mask & sum | mask & 2550;
                        packedBytes[0] = LookupTables.A[sum];
                        packedBytes[1] = packedBytes[0];
                        packedBytes[2] = packedBytes[0];
                        packedBytes[3] = 255;
                        *dest = packed;
                        // Each iteration moves output and window down one row; the clamped
                        // pointers are rebuilt from the advanced ones rather than stepped on their
                        // own.
                        dest += width;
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
                    // The right column starts at row 1, column width-1, which is target + 2*width
                    // - 1; topRight begins at the last pixel of row 0.
                    dest = target + (width << 1) - 1;
                    topRight = (byte*)(pixels + width - 1);
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    // Right-hand neighbours clamp to the last column and the left-hand ones come
                    // from column width-2; with width 2 that is column 0, and the two column
                    // passes together fill every non-corner pixel.
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                    for (int y = 0; y < height - 2; y++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2550 - sum >> 31;
                        sum = ~mask & sum | mask & 2550;
                        packedBytes[0] = LookupTables.A[sum];
                        packedBytes[1] = packedBytes[0];
                        packedBytes[2] = packedBytes[0];
                        packedBytes[3] = 255;
                        *dest = packed;
                        dest += width;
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
                    // With width 1 each row is a single pixel, so the row stride is 4 bytes. All
                    // three columns of the window are the same pixel, giving 16c - 3u - 3d for
                    // center c, above u and below d, and still 10v on a flat area.
                    dest = target + 1;
                    topLeft = (byte*)pixels;
                    left = topLeft + 4;
                    bottomLeft = left + 4;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    // Rows 1 to height-2 are filled here; the first and last pixels are left to
                    // the corner stage.
                    for (int y = 0; y < height - 2; y++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2550 - sum >> 31;
                        sum = ~mask & sum | mask & 2550;
                        packedBytes[0] = LookupTables.A[sum];
                        packedBytes[1] = packedBytes[0];
                        packedBytes[2] = packedBytes[0];
                        packedBytes[3] = 255;
                        *dest = packed;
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
            // This stage covers the top and bottom rows, excluding the corners; a one-row image
            // takes the else branch.
            if (width >= 3) {
                if (height >= 2) {
                    dest = target + 1;
                    topLeft = (byte*)pixels;
                    // In the top row the missing row above is clamped to row 0, so left, center
                    // and right alias the top-row pointers.
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = topLeft + 4;
                    center = top;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                    for (int x = 0; x < width - 2; x++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2550 - sum >> 31;
                        sum = ~mask & sum | mask & 2550;
                        packedBytes[0] = LookupTables.A[sum];
                        packedBytes[1] = packedBytes[0];
                        packedBytes[2] = packedBytes[0];
                        packedBytes[3] = 255;
                        *dest = packed;
                        dest++;
                        topLeft += 4;
                        left = topLeft;
                        bottomLeft += 4;
                        // Only topLeft and bottomLeft are stepped directly; the other pointers are
                        // rebuilt from them so the aliasing set up above stays intact.
                        top = topLeft + 4;
                        center = top;
                        bottom = bottomLeft + 4;
                        topRight = top + 4;
                        right = topRight;
                        bottomRight = bottom + 4;
                    }
                    // The bottom row starts at row height-1, column 1. The window's top row is row
                    // height-2, and its bottom row is clamped to row height-1.
                    dest = target + width * height - width + 1;
                    topLeft = (byte*)(pixels + width * height - (width << 1));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;
                    for (int x = 0; x < width - 2; x++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2550 - sum >> 31;
                        sum = ~mask & sum | mask & 2550;
                        packedBytes[0] = LookupTables.A[sum];
                        packedBytes[1] = packedBytes[0];
                        packedBytes[2] = packedBytes[0];
                        packedBytes[3] = 255;
                        *dest = packed;
                        dest++;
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
                    // With height 1 all three window rows are the single row, so each column's
                    // pixel is counted three times.
                    dest = target + 1;
                    topLeft = (byte*)pixels;
                    left = topLeft;
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = top;
                    bottom = center;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;
                    for (int x = 0; x < width - 2; x++) {
                        sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2550 - sum >> 31;
                        sum = ~mask & sum | mask & 2550;
                        packedBytes[0] = LookupTables.A[sum];
                        packedBytes[1] = packedBytes[0];
                        packedBytes[2] = packedBytes[0];
                        packedBytes[3] = 255;
                        *dest = packed;
                        dest++;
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
            // Each corner gets one window clamped on two sides. For the top-left corner the sum is
            // 15c - 2r - 2b - br, where r is the right neighbour, b the one below and br the
            // diagonal; this is again 10v when flat.
            if (width >= 2 && height >= 2) {
                dest = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
                // The top-right corner writes output index width-1; the window's left side is
                // column width-2 and its right side clamps to column width-1.
                dest = target + width - 1;
                topRight = (byte*)(pixels + width - 1);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = bottom - 4;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
                // The bottom-left corner writes output index width*(height-1); the window's top
                // row is row height-2, starting at column 0.
                dest = target + width * height - width;
                topLeft = (byte*)(pixels + width * height - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
                // The bottom-right corner is the last pixel; topRight starts at row height-2,
                // column width-1.
                dest = target + width * height - 1;
                topRight = (byte*)(pixels + width * height - width - 1);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
            } else if (width == 1 && height == 1) {
                dest = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
            } else if (width == 1) {
                dest = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                // Because the image is one pixel wide, the next row is simply the next 4 bytes.
                bottomLeft = left + 4;
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
                dest = target + width * height - width;
                // pixels + width*height - 2*width is the second-to-last pixel here; the window
                // clamps below to the last one.
                topLeft = (byte*)(pixels + width * height - (width << 1));
                left = topLeft + 4;
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
            } else {
                dest = target;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
                dest = target + width - 1;
                topRight = (byte*)(pixels + width - 1);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) + (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2550 - sum >> 31;
                sum = ~mask & sum | mask & 2550;
                packedBytes[0] = LookupTables.A[sum];
                packedBytes[1] = packedBytes[0];
                packedBytes[2] = packedBytes[0];
                packedBytes[3] = 255;
                *dest = packed;
            }
            // A temporary buffer is disposed next, so its results must reach pixels first. When
            // the caller supplies scratch and copyBack is false, pixels is left unchanged and the
            // result stays in scratch.
            if (copyBack || buffer != null) {
                for (int i = 0; i < pixelCount; i++) {
                    pixels[i] = target[i];
                }
            }
            if (buffer != null) {
                // Setting the field to null after disposing means the catch block does not dispose
                // the buffer a second time.
                buffer.Dispose();
                buffer = null;
            }
        } catch (Exception ex) {
            if (buffer != null) {
                buffer.Dispose();
                buffer = null;
            }
            throw new FormatFault((object)ex);
        }
    }
    /// <summary>
    /// Forwards all image arguments unchanged to the routine chosen by kernel.
    /// </summary>
    private static unsafe void RunKernelPass(int kernel, int width, int height, uint* pixels, uint* scratch, bool copyBack) {
        // A kernel outside 0..2 is rejected with IndexFault before any routine runs.
        if (kernel < 0 || kernel > 2) {
            throw new IndexFault();
        }
        int selected = kernel;
        switch (selected) {
        // Kernels 0 and 1 make the identical SharpenBgra call, so they produce the same result;
        // only kernel 2 selects the edge routine.
        case 0:
            SharpenBgra(width, height, pixels, scratch, copyBack);
            return;
        case 1:
            SharpenBgra(width, height, pixels, scratch, copyBack);
            return;
        case 2:
            ApplyEdgeKernel2(width, height, pixels, scratch, copyBack);
            return;
        default:
            throw new LimitFault();
        }
    }
}
