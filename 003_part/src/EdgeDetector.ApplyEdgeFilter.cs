internal sealed partial class EdgeDetector {
    /// <summary>
    /// Runs a 3x3 gradient filter over a width-by-height image of 32-bit pixels, reading only the
    /// byte at offset 3 of each source pixel and writing one gradient-magnitude pixel per position
    /// into destination. Interior pixels, the four edges, the four corners and the degenerate
    /// one-row or one-column shapes each get their own block. Outside the image, neighbours are
    /// replaced by the nearest in-image pixel. Across the blocks, every destination pixel is
    /// written once. Both buffers must hold at least width*height pixels, because no bounds are
    /// checked.
    /// </summary>
    private static unsafe void ApplyEdgeFilter(int width, int height, uint* source, uint* destination) {
        // Each pointer addresses the first byte of a pixel in the 3x3 window; the blocks below
        // re-aim them at every region, so their initial null values are never dereferenced.
        uint* dst = null;
        byte* center = null;
        byte* topCenter = null;
        byte* bottomCenter = null;
        byte* middleLeft = null;
        byte* topLeft = null;
        byte* bottomLeft = null;
        byte* middleRight = null;
        byte* topRight = null;
        byte* bottomRight = null;
        // Any non-positive dimension or null buffer throws before any pointer arithmetic happens.
        if (width < 1) {
            throw new InvalidArgumentException();
        }

        if (height < 1) {
            throw new InvalidArgumentException();
        }

        if (source == null) {
            throw new InvalidArgumentException();
        }

        if (destination == null) {
            throw new InvalidArgumentException();
        }

        // Interior pass: every pixel that has a real neighbour on all eight sides, i.e. rows
        // 1..height-2 and columns 1..width-2.
        if (width >= 3 && height >= 3) {
            // Output starts at row 1, column 1; for width 5 that is pixel index 6.
            dst = destination + width + 1;
            topLeft = (byte*)source;
            // width << 2 is the byte length of one row (4 bytes per pixel), so the three left
            // pointers start at column 0 of rows 0, 1 and 2.
            middleLeft = topLeft + (width << 2);
            bottomLeft = middleLeft + (width << 2);
            topCenter = topLeft + 4;
            center = middleLeft + 4;
            bottomCenter = bottomLeft + 4;
            topRight = topCenter + 4;
            middleRight = center + 4;
            bottomRight = bottomCenter + 4;
            // Each iteration of the outer loop fills one interior row; the inner loop slides the
            // whole window one pixel (4 bytes) right per output.
            for (int y = 0; y < height - 2; y++) {
                for (int x = 0; x < width - 2; x++) {
                    *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
                    dst++;
                    middleLeft += 4;
                    topLeft += 4;
                    bottomLeft += 4;
                    center += 4;
                    topCenter += 4;
                    bottomCenter += 4;
                    middleRight += 4;
                    topRight += 4;
                    bottomRight += 4;
                }

                // After width-2 outputs, dst sits on the last column; skipping 2 pixels lands on
                // column 1 of the next row. For width 5, dst goes from 9 to 11, and each window
                // pointer skips 8 bytes to stay aligned.
                dst += 2;
                topLeft += 8;
                middleLeft += 8;
                bottomLeft += 8;
                topCenter += 8;
                center += 8;
                bottomCenter += 8;
                topRight += 8;
                middleRight += 8;
                bottomRight += 8;
            }
        }

        // Left and right edge columns, excluding the corner rows, which are handled later.
        if (height >= 3) {
            if (width >= 2) {
                // destination + width is row 1, column 0.
                dst = destination + width;
                topLeft = (byte*)source;
                middleLeft = topLeft + (width << 2);
                bottomLeft = middleLeft + (width << 2);
                // With no column to the left, the centre column is reused as the left column, so
                // left neighbours equal the edge pixels themselves.
                topCenter = topLeft;
                center = middleLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter + 4;
                middleRight = center + 4;
                bottomRight = bottomCenter + 4;
                // Each step moves the window and dst down one full row, and then the replicated
                // left column is realigned to the new row.
                for (int row = 0; row < height - 2; row++) {
                    *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
                    dst += width;
                    topLeft += width << 2;
                    middleLeft += width << 2;
                    bottomLeft += width << 2;
                    topCenter = topLeft;
                    center = middleLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter + 4;
                    middleRight = center + 4;
                    bottomRight = bottomCenter + 4;
                }

                // Right edge: 2*width - 1 is the last column of row 1 (index 9 for width 5).
                dst = destination + (width << 1) - 1;
                // source + width is the start of row 1, so 4 bytes back is the last pixel of row
                // 0.
                topRight = (byte*)(source + width) - 4;
                middleRight = topRight + (width << 2);
                bottomRight = middleRight + (width << 2);
                // Mirror of the left edge: the centre column doubles as the missing right column.
                topCenter = topRight;
                center = middleRight;
                bottomCenter = bottomRight;
                topLeft = topCenter - 4;
                middleLeft = center - 4;
                bottomLeft = bottomCenter - 4;
                for (int row = 0; row < height - 2; row++) {
                    *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
                    dst += width;
                    topRight += width << 2;
                    middleRight += width << 2;
                    bottomRight += width << 2;
                    topCenter = topRight;
                    center = middleRight;
                    bottomCenter = bottomRight;
                    topLeft = topCenter - 4;
                    middleLeft = center - 4;
                    bottomLeft = bottomCenter - 4;
                }
            }
            else {
                // Width 1: each row is a single pixel, so row r is pixel r, and dst starts at row
                // 1. Left, centre and right all point to the same pixel, which makes the
                // horizontal gradient zero.
                dst = destination + 1;
                topLeft = (byte*)source;
                middleLeft = topLeft + 4;
                bottomLeft = middleLeft + 4;
                topCenter = topLeft;
                center = middleLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter;
                middleRight = center;
                bottomRight = bottomCenter;
                for (int row = 0; row < height - 2; row++) {
                    *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
                    dst++;
                    topLeft += 4;
                    middleLeft += 4;
                    bottomLeft += 4;
                    topCenter = topLeft;
                    center = middleLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter;
                    middleRight = center;
                    bottomRight = bottomCenter;
                }
            }
        }

        // Top and bottom edge rows, columns 1..width-2 only.
        if (width >= 3) {
            if (height >= 2) {
                // Top row, starting at column 1.
                dst = destination + 1;
                topLeft = (byte*)source;
                // Row 0 stands in for the missing row above, so the top and middle pointers are
                // equal; the bottom pointers read row 1.
                middleLeft = topLeft;
                bottomLeft = middleLeft + (width << 2);
                topCenter = topLeft + 4;
                center = topCenter;
                bottomCenter = bottomLeft + 4;
                topRight = topCenter + 4;
                middleRight = topRight;
                bottomRight = bottomCenter + 4;
                for (int column = 0; column < width - 2; column++) {
                    *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
                    dst++;
                    topLeft += 4;
                    middleLeft = topLeft;
                    bottomLeft += 4;
                    topCenter = topLeft + 4;
                    center = topCenter;
                    bottomCenter = bottomLeft + 4;
                    topRight = topCenter + 4;
                    middleRight = topRight;
                    bottomRight = bottomCenter + 4;
                }

                // Bottom row: width*height - width + 1 is column 1 of the last row (16 for a 5x4
                // image).
                dst = destination + width * height - width + 1;
                // The window's top row is row height-2 (pixel 10 for 5x4), and its middle row is
                // the last row.
                topLeft = (byte*)(source + width * height - (width << 1));
                middleLeft = topLeft + (width << 2);
                // The last row stands in for the missing row below.
                bottomLeft = middleLeft;
                topCenter = topLeft + 4;
                center = middleLeft + 4;
                bottomCenter = center;
                topRight = topCenter + 4;
                middleRight = center + 4;
                bottomRight = middleRight;
                for (int column = 0; column < width - 2; column++) {
                    *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
                    dst++;
                    topLeft += 4;
                    middleLeft += 4;
                    bottomLeft = middleLeft;
                    topCenter = topLeft + 4;
                    center = middleLeft + 4;
                    bottomCenter = center;
                    topRight = topCenter + 4;
                    middleRight = center + 4;
                    bottomRight = middleRight;
                }
            }
            else {
                // Height 1: the single row serves as top, middle and bottom, so the vertical
                // gradient is zero. Only columns 1..width-2 are written here; the two ends are
                // written by the last block.
                dst = destination + 1;
                topLeft = (byte*)source;
                middleLeft = topLeft;
                bottomLeft = middleLeft;
                topCenter = topLeft + 4;
                center = topCenter;
                bottomCenter = center;
                topRight = topCenter + 4;
                middleRight = topRight;
                bottomRight = middleRight;
                for (int column = 0; column < width - 2; column++) {
                    *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
                    dst++;
                    topLeft += 4;
                    middleLeft = topLeft;
                    bottomLeft = middleLeft;
                    topCenter = topLeft + 4;
                    center = topCenter;
                    bottomCenter = center;
                    topRight = topCenter + 4;
                    middleRight = topRight;
                    bottomRight = middleRight;
                }
            }
        }

        // Four corners, each replicating its own row and column toward the outside. This ends the
        // method for any image of at least 2x2.
        if (width >= 2 && height >= 2) {
            // Top-left corner: topLeft, topCenter, middleLeft and center all point to pixel (0,0);
            // the right pointers read column 1 and the bottom pointers read row 1.
            dst = destination;
            topLeft = (byte*)source;
            middleLeft = topLeft;
            bottomLeft = middleLeft + (width << 2);
            topCenter = topLeft;
            center = topCenter;
            bottomCenter = bottomLeft;
            topRight = topCenter + 4;
            middleRight = topRight;
            bottomRight = bottomCenter + 4;
            *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
            // Top-right corner: the last pixel of row 0 replicates upward and to the right.
            dst = destination + width - 1;
            topRight = (byte*)(source + width) - 4;
            middleRight = topRight;
            bottomRight = middleRight + (width << 2);
            topCenter = topRight;
            center = topCenter;
            bottomCenter = bottomRight;
            topLeft = topCenter - 4;
            middleLeft = topLeft;
            bottomLeft = bottomCenter - 4;
            *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
            // Bottom-left corner: the window's top row is row height-2, and the last row
            // replicates downward.
            dst = destination + width * height - width;
            topLeft = (byte*)(source + width * height - (width << 1));
            middleLeft = topLeft + (width << 2);
            bottomLeft = middleLeft;
            topCenter = topLeft;
            center = middleLeft;
            bottomCenter = center;
            topRight = topCenter + 4;
            middleRight = center + 4;
            bottomRight = middleRight;
            *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
            // Bottom-right corner: width*height - width - 1 is the last pixel of row height-2 (14
            // for 5x4); middleRight is the final pixel.
            dst = destination + width * height - 1;
            topRight = (byte*)(source + width * height - width) - 4;
            middleRight = topRight + (width << 2);
            bottomRight = middleRight;
            topCenter = topRight;
            center = middleRight;
            bottomCenter = center;
            topLeft = topCenter - 4;
            middleLeft = center - 4;
            bottomLeft = middleLeft;
            *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
            return;
        }

        // A 1x1 image has all nine window positions on the same pixel, so both gradients are zero.
        if (width == 1 && height == 1) {
            dst = destination;
            topLeft = (byte*)source;
            middleLeft = topLeft;
            bottomLeft = middleLeft;
            topCenter = topLeft;
            center = topCenter;
            bottomCenter = center;
            topRight = topCenter;
            middleRight = topRight;
            bottomRight = middleRight;
            *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
            return;
        }

        // Width 1 with height of at least 2 (height 1 was handled above): this writes the top and
        // bottom pixels of the column; rows between them were written by the width-1 branch
        // earlier.
        if (width == 1) {
            dst = destination;
            topLeft = (byte*)source;
            middleLeft = topLeft;
            bottomLeft = middleLeft + 4;
            topCenter = topLeft;
            center = topCenter;
            bottomCenter = bottomLeft;
            topRight = topCenter;
            middleRight = topRight;
            bottomRight = bottomCenter;
            *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
            // With width 1, width*height - width is height-1, the last pixel, and the window's top
            // row is pixel height-2.
            dst = destination + width * height - width;
            topLeft = (byte*)(source + width * height - (width << 1));
            middleLeft = topLeft + 4;
            bottomLeft = middleLeft;
            topCenter = topLeft;
            center = middleLeft;
            bottomCenter = center;
            topRight = topCenter;
            middleRight = center;
            bottomRight = middleRight;
            *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
            return;
        }

        // Only height 1 with width of at least 2 reaches here. This writes the two end pixels of
        // the single row; the middle pixels were written by the height-1 branch above.
        dst = destination;
        topLeft = (byte*)source;
        middleLeft = topLeft;
        bottomLeft = middleLeft;
        topCenter = topLeft;
        center = topCenter;
        bottomCenter = center;
        topRight = topCenter + 4;
        middleRight = topRight;
        bottomRight = middleRight;
        *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
        // Right end: the last pixel and its left neighbour, with every row position replicated.
        dst = destination + width - 1;
        topRight = (byte*)(source + width) - 4;
        middleRight = topRight;
        bottomRight = middleRight;
        topCenter = topRight;
        center = topCenter;
        bottomCenter = center;
        topLeft = topCenter - 4;
        middleLeft = topLeft;
        bottomLeft = middleLeft;
        *dst = ComputeEdgePixel4(topLeft, topCenter, topRight, middleLeft, middleRight, bottomLeft, bottomCenter, bottomRight);
    }

    /// <summary>
    /// Computes one output pixel from the eight neighbours with 3/22/3-weighted vertical and
    /// horizontal differences. The result carries the clamped gradient magnitude, looked up through
    /// tables, in byte 3, and every other byte is zero. The centre pixel has weight zero in both
    /// kernels.
    /// </summary>
    private static unsafe uint ComputeEdgePixel4(byte* topLeft, byte* topCenter, byte* topRight, byte* middleLeft, byte* middleRight, byte* bottomLeft, byte* bottomCenter, byte* bottomRight) {
        // Only the byte at offset 3 of each pixel is read, so each value is in 0..255.
        int tl = topLeft[3];
        int tc = topCenter[3];
        int tr = topRight[3];
        int ml = middleLeft[3];
        int mr = middleRight[3];
        int bl = bottomLeft[3];
        int bc = bottomCenter[3];
        int br = bottomRight[3];
        // Bottom row minus top row. For a top row of 0 and a bottom row of 255, this gives 28*255
        // = 7140, which is the largest possible absolute value.
        int gradientY = -(3 * tl) - 22 * tc - 3 * tr + 3 * bl + 22 * bc + 3 * br;
        // Left column minus right column, weighted the same way. Whenever left and right point to
        // the same pixels, as on width-1 images, this is exactly zero.
        int gradientX = 3 * tl - 3 * tr + 22 * ml - 22 * mr + 3 * bl - 3 * br;
        // mask is -1 for a negative gradient and 0 otherwise. Selecting -g or g with it takes the
        // absolute value without a branch, so table indices are 0..7140.
        int mask = gradientY >> 31;
        gradientY = mask & -gradientY | (~mask & gradientY);
        mask = gradientX >> 31;
        gradientX = mask & -gradientX | (~mask & gradientX);
        // The sum of squares comes from SquareTable instead of multiplying; both lookups use the
        // absolute gradients.
        uint sum = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
        // (int)sum - 65535 is negative only below 65535, so mask selects sum there and 65535
        // otherwise. This caps the index into SqrtByteTable at 65535; for example, a sum of 70000
        // becomes 65535.
        mask = (int)sum - 65535 >> 31;
        sum = (uint)((~mask & 65535) | (mask & sum));
        byte magnitude = ImageLookupTables.SqrtByteTable[(int)sum];
        // Building the pixel byte-wise puts the magnitude at the same byte offset it was read
        // from, independent of how the platform orders the bytes of a uint.
        uint pixel = 0u;
        byte* pixelBytes = (byte*)(&pixel);
        pixelBytes[3] = magnitude;
        return pixel;
    }
}
