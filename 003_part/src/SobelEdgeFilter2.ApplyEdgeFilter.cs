/*
 * Computes an edge map from the fourth byte of each 32-bit source pixel and writes it into a
 * separate buffer of the same width and height. ApplyEdgeFilter moves a window of eight neighbor
 * pointers across the image. At each position FilterPixel combines weighted differences in the
 * straight and diagonal directions, and GradientMagnitude turns each pair of differences into one
 * byte. Border pixels use the same FilterPixel: any neighbor that falls outside the image points
 * at the nearest pixel inside it. Every output pixel carries its value in byte 3, with the other
 * three bytes zero.
 */
using System.Windows.Forms;
internal sealed unsafe partial class SobelEdgeFilter2 {
    /// <summary>
    /// Combines two signed gradient components into one byte through lookup tables. Each component
    /// is made non-negative and indexed into SquareTable, and the two entries are added. The sum,
    /// capped at 65535, then indexes SqrtByteTable. From FilterPixel each component is at most 21 *
    /// 255 = 5355 in absolute value, which bounds the SquareTable index.
    /// </summary>
    static private byte GradientMagnitude(int first, int second) {
        first = first < 0 ? -first : first;
        second = second < 0 ? -second : second;
        uint sum = (uint)(ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second]);
        // The cap keeps the SqrtByteTable index at or below 65535, however large the two table
        // entries are.
        if (sum > 65535u) {
            sum = 65535u;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }

    /// <summary>
    /// Each argument points at the first byte of a 4-byte neighbor pixel, and only byte 3 of each
    /// is read. The center pixel is not passed and takes no part. Weights are 15 for the pixel
    /// directly along the axis and 3 for the two pixels beside it.
    /// </summary>
    static private unsafe uint FilterPixel(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight) {
        // Bottom row minus top row. Example: top row bytes all 0 and bottom row all 255 give 255 *
        // (3 + 15 + 3) = 5355, while horizontal stays 0 when the left and right columns match.
        int vertical = -(topLeft[3] * 3) - top[3] * 15 - topRight[3] * 3 + bottomLeft[3] * 3 + bottom[3] * 15 + bottomRight[3] * 3;
        // Left column minus right column, with the same 3-15-3 weights.
        int horizontal = topLeft[3] * 3 - topRight[3] * 3 + left[3] * 15 - right[3] * 15 + bottomLeft[3] * 3 - bottomRight[3] * 3;
        byte straight = GradientMagnitude(vertical, horizontal);
        // The same kind of kernel turned 45 degrees. The heavy weights sit on topLeft and
        // bottomRight, and the light ones on the pixels next to those corners.
        int diagonal = -(topLeft[3] * 15) - top[3] * 3 - left[3] * 3 + right[3] * 3 + bottom[3] * 3 + bottomRight[3] * 15;
        // The other diagonal, with heavy weights on topRight and bottomLeft.
        int antiDiagonal = -(top[3] * 3) - topRight[3] * 15 + left[3] * 3 - right[3] * 3 + bottomLeft[3] * 15 + bottom[3] * 3;
        byte slanted = GradientMagnitude(diagonal, antiDiagonal);
        // Starting from zero leaves bytes 0 to 2 of the result at zero; only byte 3 receives the
        // larger of the two magnitudes.
        uint pixel = 0u;
        ((byte*)&pixel)[3] = straight < slanted ? slanted : straight;
        return pixel;
    }

    /// <summary>
    /// width and height are in pixels, and both buffers hold width * height 32-bit pixels in row
    /// order. The passes below split the image into interior, side columns, top and bottom rows,
    /// and corners, so each destination pixel is written once. Images with a dimension of 1 or 2
    /// fall through to the later branches.
    /// </summary>
    static private unsafe void ApplyEdgeFilter(int width, int height, uint* source, uint* destination) {
        uint* output = null;
        byte* topLeft = null;
        byte* top = null;
        byte* topRight = null;
        byte* left = null;
        byte* right = null;
        byte* bottomLeft = null;
        byte* bottom = null;
        byte* bottomRight = null;
        // A non-positive size or a null buffer throws before any pixel is written.
        if (width < 1) {
            throw (new InvalidArgumentException());
        }
        if (height < 1) {
            throw (new InvalidArgumentException());
        }
        if (source == null) {
            throw (new InvalidArgumentException());
        }
        if (destination == null) {
            throw (new InvalidArgumentException());
        }
        // Bytes per row, needed because the neighbor pointers are byte pointers.
        int rowBytes = width << 2;
        if (width >= 3 && height >= 3) {
            // Interior pass: output starts at row 1, column 1, and the pointers start at the eight
            // pixels around it in source rows 0 to 2.
            output = destination + width + 1;
            topLeft = (byte*)source;
            left = topLeft + rowBytes;
            bottomLeft = left + rowBytes;
            top = topLeft + 4;
            bottom = bottomLeft + 4;
            topRight = top + 4;
            // right is two pixels past left, skipping the center pixel, which FilterPixel does not
            // read.
            right = left + 8;
            bottomRight = bottom + 4;
            for (int row = 0; row < height - 2; row++) {
                for (int column = 0; column < width - 2; column++) {
                    *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
                    topLeft += 4;
                    top += 4;
                    topRight += 4;
                    left += 4;
                    right += 4;
                    bottomLeft += 4;
                    bottom += 4;
                    bottomRight += 4;
                }
                // After width - 2 pixels the window sits two pixels short of the next row's column
                // 1. Every pointer therefore skips those two border pixels (8 bytes).
                output += 2;
                topLeft += 8;
                top += 8;
                topRight += 8;
                left += 8;
                right += 8;
                bottomLeft += 8;
                bottom += 8;
                bottomRight += 8;
            }
        }
        // Left and right columns, rows 1 to height - 2. Neighbors in the missing column are
        // replaced by the edge column's own pixels, so for the left column left points at the
        // center pixel.
        if (height >= 3) {
            if (width >= 2) {
                // destination + width is row 1, column 0.
                output = destination + width;
                topLeft = (byte*)source;
                left = topLeft + rowBytes;
                bottomLeft = left + rowBytes;
                top = topLeft;
                bottom = bottomLeft;
                topRight = top + 4;
                right = left + 4;
                bottomRight = bottom + 4;
                for (int row = 0; row < height - 2; row++) {
                    *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output += width;
                    topLeft += rowBytes;
                    left += rowBytes;
                    bottomLeft += rowBytes;
                    top = topLeft;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = left + 4;
                    bottomRight = bottom + 4;
                }
                // Row 1, last column. Here the missing right-hand neighbors fall back to the last
                // column, and right is the center pixel.
                output = destination + (width << 1) - 1;
                topRight = (byte*)(source + width - 1);
                right = topRight + rowBytes;
                bottomRight = right + rowBytes;
                top = topRight;
                bottom = bottomRight;
                topLeft = top - 4;
                left = right - 4;
                bottomLeft = bottom - 4;
                for (int row = 0; row < height - 2; row++) {
                    *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output += width;
                    topRight += rowBytes;
                    right += rowBytes;
                    bottomRight += rowBytes;
                    top = topRight;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = right - 4;
                    bottomLeft = bottom - 4;
                }
            } else {
                // Width 1: each row is one pixel, so +4 steps one row and all three columns
                // collapse onto that pixel. Example with height 4: rows 1 and 2 are filtered here,
                // and rows 0 and 3 further down.
                output = destination + 1;
                topLeft = (byte*)source;
                left = topLeft + 4;
                bottomLeft = left + 4;
                top = topLeft;
                bottom = bottomLeft;
                topRight = top;
                right = left;
                bottomRight = bottom;
                for (int row = 0; row < height - 2; row++) {
                    *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
                    topLeft += 4;
                    left += 4;
                    bottomLeft += 4;
                    top = topLeft;
                    bottom = bottomLeft;
                    topRight = top;
                    right = left;
                    bottomRight = bottom;
                }
            }
        }
        // Top and bottom rows, columns 1 to width - 2. The missing row above or below is replaced
        // by the edge row itself, so in the top row topLeft, top and topRight equal left, the
        // center and right.
        if (width >= 3) {
            if (height >= 2) {
                output = destination + 1;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + rowBytes;
                top = topLeft + 4;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                for (int column = 0; column < width - 2; column++) {
                    *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
                    topLeft += 4;
                    left = topLeft;
                    bottomLeft += 4;
                    top = topLeft + 4;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                }
                // Start of the last row, column 1. The window's upper row is source row height -
                // 2, and bottom is the center pixel.
                output = destination + width * height - width + 1;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = topLeft + rowBytes;
                bottomLeft = left;
                top = topLeft + 4;
                bottom = left + 4;
                topRight = top + 4;
                right = left + 8;
                bottomRight = right;
                for (int column = 0; column < width - 2; column++) {
                    *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
                    topLeft += 4;
                    left += 4;
                    bottomLeft = left;
                    top = topLeft + 4;
                    bottom = left + 4;
                    topRight = top + 4;
                    right = left + 8;
                    bottomRight = right;
                }
            } else {
                // Height 1: the single row stands in for all three rows of the window.
                output = destination + 1;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft + 4;
                bottom = top;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                for (int column = 0; column < width - 2; column++) {
                    *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
                    topLeft += 4;
                    left = topLeft;
                    bottomLeft = left;
                    top = topLeft + 4;
                    bottom = top;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;
                }
            }
        }
        // Corners, when both dimensions are at least 2. Each corner lacks one row and one column
        // of neighbors, and those neighbors point at the corner's own row or column. The early
        // return leaves the remaining branches to images one pixel wide or tall.
        if (width >= 2 && height >= 2) {
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + rowBytes;
            top = topLeft;
            bottom = bottomLeft;
            topRight = top + 4;
            right = topRight;
            bottomRight = bottom + 4;
            *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            output = destination + width - 1;
            topRight = (byte*)(source + width - 1);
            right = topRight;
            bottomRight = right + rowBytes;
            top = topRight;
            bottom = bottomRight;
            topLeft = top - 4;
            left = topLeft;
            bottomLeft = bottom - 4;
            *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            // Bottom-left corner: source row height - 2 supplies the upper neighbors.
            output = destination + width * height - width;
            topLeft = (byte*)(source + width * height - (width << 1));
            left = topLeft + rowBytes;
            bottomLeft = left;
            top = topLeft;
            bottom = left;
            topRight = top + 4;
            right = left + 4;
            bottomRight = right;
            *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            // Bottom-right corner, the last pixel of the buffer.
            output = destination + width * height - 1;
            topRight = (byte*)(source + width * height - width - 1);
            right = topRight + rowBytes;
            bottomRight = right;
            top = topRight;
            bottom = right;
            topLeft = top - 4;
            left = right - 4;
            bottomLeft = left;
            *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }
        // A single pixel: every neighbor points at it, so all four differences are zero and the
        // output byte is the SqrtByteTable entry at index 0.
        if (width == 1 && height == 1) {
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left;
            top = topLeft;
            bottom = top;
            topRight = top;
            right = topRight;
            bottomRight = right;
            *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }
        // One column of at least two rows. Only the first and last pixels remain, since any rows
        // between them were filtered in the width-1 branch above.
        if (width == 1) {
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + 4;
            top = topLeft;
            bottom = bottomLeft;
            topRight = top;
            right = topRight;
            bottomRight = bottom;
            *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            // With width 1, width * height - width is the last row, and source + height - 2 is the
            // row above it.
            output = destination + width * height - width;
            topLeft = (byte*)(source + width * height - (width << 1));
            left = topLeft + 4;
            bottomLeft = left;
            top = topLeft;
            bottom = left;
            topRight = top;
            right = left;
            bottomRight = right;
            *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
            return;
        }
        // Remaining case: one row of at least two pixels. Only its two end pixels are left, since
        // any pixels between them were filtered in the height-1 branch.
        output = destination;
        topLeft = (byte*)source;
        left = topLeft;
        bottomLeft = left;
        top = topLeft;
        bottom = top;
        topRight = top + 4;
        right = topRight;
        bottomRight = right;
        *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        output = destination + width - 1;
        topRight = (byte*)(source + width - 1);
        right = topRight;
        bottomRight = right;
        top = topRight;
        bottom = top;
        topLeft = top - 4;
        left = topLeft;
        bottomLeft = left;
        *output = FilterPixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
    }
}
