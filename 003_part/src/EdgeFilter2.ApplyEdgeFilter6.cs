/*
 * Runs a 3x3 edge filter over a width-by-height buffer of 32-bit pixels and writes one output
 * pixel for each source pixel. ApplyEdgeFilter6 walks the image in regions: inner pixels, left and
 * right columns, top and bottom rows, then corners or the ends of one-pixel strips. For border
 * pixels it points each neighbour that would fall outside the image at the nearest pixel inside
 * it, so every position gets eight neighbour pointers. Each position goes to ComputeEdgePixel,
 * which filters the four bytes of a pixel separately and reduces each pair of weighted differences
 * to one byte through LookupMagnitude and the tables in ImageLookupTables.
 */
using System;

internal sealed unsafe partial class EdgeFilter2 {
    /// <summary>
    /// Both buffers must hold width * height pixels stored row after row. The source is only read,
    /// and the regions below never overlap, so each destination pixel is written exactly once. The
    /// inner block needs at least 3x3, the side columns need a height of at least 3, and the top
    /// and bottom rows need a width of at least 3. The remaining pixels are handled by whichever
    /// corner or end case matches the size.
    /// </summary>
    private static unsafe void ApplyEdgeFilter6(int width, int height, uint* source, uint* destination) {
        uint* target;
        uint* topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight;

        // These checks run before any pointer is used, so a size below 1 or a null buffer throws
        // InvalidArgumentException before anything is written.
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

        if (width >= 3 && height >= 3) {
            // Inner pixels
            target = destination + width + 1;
            // The nine pointers start on the top-left 3x3 window of the source, and target starts
            // on the pixel under that window's centre, at row 1, column 1.
            topLeft = source;
            left = topLeft + width;
            bottomLeft = left + width;

            top = topLeft + 1;
            center = left + 1;
            bottom = bottomLeft + 1;

            topRight = top + 1;
            right = center + 1;
            bottomRight = bottom + 1;

            for (int y = 0; y < height - 2; y++) {
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    target += 1;
                    left += 1;
                    topLeft += 1;
                    bottomLeft += 1;
                    center += 1;
                    top += 1;
                    bottom += 1;
                    right += 1;
                    topRight += 1;
                    bottomRight += 1;
                }
                // Each row covers columns 1 to width - 2. For width 5, target starts at column 1
                // and moves three times to column 4, and this +2 lands it on column 1 of the next
                // row. Every neighbour pointer shifts by the same amounts, so the window stays
                // aligned with target.
                target += 2;
                topLeft += 2;
                left += 2;
                bottomLeft += 2;
                top += 2;
                center += 2;
                bottom += 2;
                topRight += 2;
                right += 2;
                bottomRight += 2;
            }
        }

        // Where the left or right neighbour would fall outside the image, that side of the window
        // is pointed back at the column's own pixels, so the edge pixel is repeated outward.
        if (height >= 3) {
            if (width >= 2) {
                // Left column
                target = destination + width;
                // The window starts at row 0, column 0. Top, center and bottom alias topLeft, left
                // and bottomLeft, standing in for the column left of the image.
                topLeft = source;
                left = topLeft + width;
                bottomLeft = left + width;

                top = topLeft;
                center = left;
                bottom = bottomLeft;

                topRight = top + 1;
                right = center + 1;
                bottomRight = bottom + 1;

                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    // Moving down one row adds width to the three moved pointers, then rebuilds
                    // the aliased and right-hand pointers from them.
                    target += width;
                    topLeft += width;
                    left += width;
                    bottomLeft += width;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;

                    topRight = top + 1;
                    right = center + 1;
                    bottomRight = bottom + 1;
                }

                // Right column
                target = destination + (width << 1) - 1;
                // width << 1 is two rows, so target is the last pixel of row 1. The left-hand
                // pointers sit one pixel to the left, and the right-hand ones repeat the column
                // itself.
                topRight = source + width - 1;
                right = topRight + width;
                bottomRight = right + width;

                top = topRight;
                center = right;
                bottom = bottomRight;

                topLeft = top - 1;
                left = center - 1;
                bottomLeft = bottom - 1;

                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    target += width;
                    topRight += width;
                    right += width;
                    bottomRight += width;
                    top = topRight;
                    center = right;
                    bottom = bottomRight;

                    topLeft = top - 1;
                    left = center - 1;
                    bottomLeft = bottom - 1;
                }
            } else {
                // Single column image
                target = destination + 1;
                // With width 1 a row is a single pixel, so stepping by 1 moves down one row, and
                // all three pointers in each row collapse onto that row's pixel.
                topLeft = source;
                left = topLeft + 1;
                bottomLeft = left + 1;

                top = topLeft;
                center = left;
                bottom = bottomLeft;

                topRight = top;
                right = center;
                bottomRight = bottom;

                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    target += 1;
                    topLeft += 1;
                    left += 1;
                    bottomLeft += 1;

                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;

                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                }
            }
        }

        // The top and bottom rows cover columns 1 to width - 2. Above the top row and below the
        // bottom row, the row itself is repeated.
        if (width >= 3) {
            if (height >= 2) {
                // Top row
                target = destination + 1;
                // In the top row, left aliases topLeft and right aliases topRight because the
                // current row stands in for the row above; only the bottom pointers reach into row
                // 1.
                topLeft = source;
                left = topLeft;
                bottomLeft = source + width;

                top = topLeft + 1;
                center = top;
                bottom = bottomLeft + 1;

                topRight = top + 1;
                right = topRight;
                bottomRight = bottom + 1;

                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    target += 1;
                    topLeft += 1;
                    left = topLeft;
                    bottomLeft += 1;

                    top = topLeft + 1;
                    center = top;
                    bottom = bottomLeft + 1;

                    topRight = top + 1;
                    right = topRight;
                    bottomRight = bottom + 1;
                }

                // Bottom row
                target = destination + width * height - width + 1;
                // width * height - (width << 1) is the start of the second-to-last row, and the
                // window's bottom row aliases its middle row. For width 4 and height 3 that offset
                // is 4, and target starts at offset 9, the second pixel of the last row.
                topLeft = source + width * height - (width << 1);
                left = topLeft + width;
                bottomLeft = left;

                top = topLeft + 1;
                center = left + 1;
                bottom = center;

                topRight = top + 1;
                right = center + 1;
                bottomRight = right;

                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    target += 1;
                    topLeft += 1;
                    left += 1;
                    bottomLeft = left;

                    top = topLeft + 1;
                    center = left + 1;
                    bottom = center;

                    topRight = top + 1;
                    right = center + 1;
                    bottomRight = right;
                }
            } else {
                // Single row image
                target = destination + 1;
                // With a single row, the three pointers in each column share one pixel, so the
                // vertical differences in ComputeEdgePixel cancel and only horizontal ones remain.
                topLeft = source;
                left = topLeft;
                bottomLeft = left;

                top = topLeft + 1;
                center = top;
                bottom = center;

                topRight = top + 1;
                right = topRight;
                bottomRight = right;

                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

                    target += 1;
                    topLeft += 1;
                    left = topLeft;
                    bottomLeft = left;

                    top = topLeft + 1;
                    center = top;
                    bottom = center;

                    topRight = top + 1;
                    right = topRight;
                    bottomRight = right;
                }
            }
        }

        // Corners apply both substitutions at once, repeating the corner's own row and column
        // outward. The return keeps the single-pixel and single-strip cases below from running on
        // images of at least 2x2.
        if (width >= 2 && height >= 2) {
            // Top left corner
            topLeft = source;
            left = topLeft;
            bottomLeft = source + width;

            top = topLeft;
            center = top;
            bottom = bottomLeft;

            topRight = top + 1;
            right = topRight;
            bottomRight = bottom + 1;

            *destination = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // Top right corner
            topRight = source + width - 1;
            right = topRight;
            bottomRight = right + width;

            top = topRight;
            center = top;
            bottom = bottomRight;

            topLeft = top - 1;
            left = topLeft;
            bottomLeft = bottom - 1;

            *(destination + width - 1) = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // Bottom left corner
            topLeft = source + width * height - (width << 1);
            // As in the bottom row, the window starts at the second-to-last row, here at column 0.
            left = topLeft + width;
            bottomLeft = left;

            top = topLeft;
            center = left;
            bottom = center;

            topRight = top + 1;
            right = center + 1;
            bottomRight = right;

            *(destination + width * height - width) = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // Bottom right corner
            topRight = source + width * height - width - 1;
            // width * height - width - 1 is the last pixel of the second-to-last row, directly
            // above the bottom right corner.
            right = topRight + width;
            bottomRight = right;

            top = topRight;
            center = right;
            bottom = center;

            topLeft = top - 1;
            left = center - 1;
            bottomLeft = left;

            *(destination + width * height - 1) = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }

        // Only images one pixel wide or one pixel high reach this point.
        if (width == 1 && height == 1) {
            // Single pixel
            topLeft = source;
            // Every neighbour points at the only pixel, so each pair of differences passed to
            // LookupMagnitude is zero.
            left = topLeft;
            bottomLeft = left;

            top = topLeft;
            center = top;
            bottom = center;

            topRight = top;
            right = topRight;
            bottomRight = right;

            *destination = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }

        // Any width-1 image with height 2 or more reaches here. For heights of 3 or more, the
        // single column branch has already filled the rows between, and these two writes fill the
        // first and last rows.
        if (width == 1) {
            // Top end of a single column
            topLeft = source;
            left = topLeft;
            bottomLeft = left + 1;

            top = topLeft;
            center = top;
            bottom = bottomLeft;

            topRight = top;
            right = topRight;
            bottomRight = bottom;

            *destination = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // Bottom end of a single column
            topLeft = source + width * height - (width << 1);
            // With width 1, width * height - (width << 1) equals height - 2, the pixel just above
            // the last one.
            left = topLeft + 1;
            bottomLeft = left;

            top = topLeft;
            center = left;
            bottom = center;

            topRight = top;
            right = center;
            bottomRight = right;

            *(destination + width * height - width) = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }

        // Left end of a single row
        topLeft = source;
        // What remains has height 1 and width of at least 2. For widths of 3 or more, the single
        // row branch has already filled the middle of the row.
        left = topLeft;
        bottomLeft = left;

        top = topLeft;
        center = top;
        bottom = center;

        topRight = top + 1;
        right = topRight;
        bottomRight = right;

        *destination = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

        // Right end of a single row
        topRight = source + width - 1;
        right = topRight;
        bottomRight = right;

        top = topRight;
        center = top;
        bottom = center;

        topLeft = top - 1;
        left = topLeft;
        bottomLeft = left;

        *(destination + width - 1) = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
    }

    // Each channel takes the stronger of two weighted gradient responses.
    private static unsafe uint ComputeEdgePixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight) {
        // Each pixel is read as four bytes in memory order, and each result byte is built from the
        // same byte of the eight neighbours. The centre pixel is not passed in, so it does not
        // enter any sum.
        uint result = 0;
        byte* output = (byte*)&result;
        byte* tl = (byte*)topLeft;
        byte* t = (byte*)top;
        byte* tr = (byte*)topRight;
        byte* l = (byte*)left;
        byte* r = (byte*)right;
        byte* bl = (byte*)bottomLeft;
        byte* b = (byte*)bottom;
        byte* br = (byte*)bottomRight;

        for (int channel = 0; channel < 4; channel++) {
            int a = tl[channel];
            int bt = t[channel];
            int c = tr[channel];
            int d = l[channel];
            int f = r[channel];
            int g = bl[channel];
            int h = b[channel];
            int i = br[channel];

            // first pairs a vertical difference (bottom row minus top row, weights 3, 22, 3) with
            // a horizontal one (left column minus right column), and second uses the same weights
            // along the two diagonals. On a flat patch every term cancels to 0. With the left
            // column at 0, the middle at 50 and the right at 100, first gets 0 and -2800.
            byte first = LookupMagnitude(
                -3 * a - 22 * bt - 3 * c + 3 * g + 22 * h + 3 * i,
                3 * a - 3 * c + 22 * d - 22 * f + 3 * g - 3 * i);
            byte second = LookupMagnitude(
                -22 * a - 3 * bt - 3 * d + 3 * f + 3 * h + 22 * i,
                -3 * bt - 22 * c + 3 * d - 3 * f + 22 * g + 3 * h);

            // Shifting first - second right by 31 gives -1 when first is smaller and 0 otherwise,
            // and the mask picks second or first, so each channel keeps the larger value. For
            // first 40 and second 90, sign is -1 and 90 is kept.
            int sign = first - second >> 31;
            output[channel] = (byte)(~sign & first | sign & second);
        }
        return result;
    }

    private static byte LookupMagnitude(int gradientX, int gradientY) {
        // The mask makes each gradient non-negative: x >> 31 is -1 for a negative x and 0
        // otherwise, and the expression picks -x or x. For the sums built in ComputeEdgePixel the
        // absolute value is at most 28 * 255 = 7140, which bounds the SquareTable index.
        int sign = gradientX >> 31;
        gradientX = sign & -gradientX | ~sign & gradientX;
        sign = gradientY >> 31;
        gradientY = sign & -gradientY | ~sign & gradientY;
        uint sum = ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY];
        // The sum is capped at 65535 before it indexes SqrtByteTable. (int)sum - 65535 >> 31 is -1
        // while sum is below 65535, which keeps sum, and 0 otherwise, which selects 65535. A sum
        // of 70000 gives 0 and becomes 65535.
        sign = (int)sum - 65535 >> 31;
        sum = (uint)(~sign & 65535) | (uint)sign & sum;
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
