/*
 * Computes an edge-strength image from a buffer of four-byte pixels. It reads only byte 3 of each
 * pixel and writes its result into byte 3 of each output pixel, leaving the other three bytes
 * zero. ApplyEdgeDetection handles the interior, the border rows and columns, and the corners
 * separately. For each pixel it passes EdgePixel pointers to the rows above, at and below it, plus
 * byte offsets to the left and right neighbours. A neighbour outside the image is replaced by the
 * pixel itself, through offset 0 or a repeated row pointer, so the border pixels count as
 * repeated.
 */
using System;

internal sealed partial class SobelEdgeFilter3
{
    private static unsafe void ApplyEdgeDetection(int width, int height, uint* source, uint* destination)
    {
        // Zero or negative sizes and null buffers are rejected before any pointer arithmetic.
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
        byte* pixels = (byte*)source;
        // Row length in bytes, at four bytes per pixel.
        int stride = width << 2;
        if (width >= 3 && height >= 3) {
            // The interior pass starts at row 1, column 1, and offsets -4 and 4 reach the left and
            // right neighbours in bytes.
            uint* output = destination + width + 1;
            byte* middle = pixels + stride + 4;
            for (int y = 0; y < height - 2; y++) {
                for (int x = 0; x < width - 2; x++) {
                    *output = EdgePixel(middle - stride, middle, middle + stride, -4, 4);
                    output++;
                    middle += 4;
                }
                // Skips the last column of this row and the first column of the next. For example,
                // width 4 gives two interior pixels per row, then a jump of two lands on column 1
                // of the next row.
                output += 2;
                middle += 8;
            }
        }
        if (height >= 3) {
            if (width >= 2) {
                // Left column, rows 1 to height-2: a left offset of 0 uses the pixel as its own
                // left neighbour.
                uint* output = destination + width;
                byte* middle = pixels + stride;
                for (int y = 0; y < height - 2; y++) {
                    *output = EdgePixel(middle - stride, middle, middle + stride, 0, 4);
                    output += width;
                    middle += stride;
                }
                // The right column starts at the last pixel of row 1, index 2*width-1.
                output = destination + (width << 1) - 1;
                middle = pixels + (stride << 1) - 4;
                for (int y = 0; y < height - 2; y++) {
                    *output = EdgePixel(middle - stride, middle, middle + stride, -4, 0);
                    output += width;
                    middle += stride;
                }
            } else {
                // Single column of height at least 3: rows are 4 bytes apart, so ±4 moves
                // vertically and gradientX comes out zero.
                uint* output = destination + 1;
                byte* middle = pixels + 4;
                for (int y = 0; y < height - 2; y++) {
                    *output = EdgePixel(middle - 4, middle, middle + 4, 0, 0);
                    output++;
                    middle += 4;
                }
            }
        }
        if (width >= 3) {
            if (height >= 2) {
                uint* output = destination + 1;
                byte* middle = pixels + 4;
                for (int x = 0; x < width - 2; x++) {
                    *output = EdgePixel(middle, middle, middle + stride, -4, 4);
                    output++;
                    middle += 4;
                }
                // The bottom row starts at column 1 of the last row, index width*(height-1)+1.
                output = destination + width * height - width + 1;
                middle = pixels + ((width * height - width) << 2) + 4;
                for (int x = 0; x < width - 2; x++) {
                    *output = EdgePixel(middle - stride, middle, middle, -4, 4);
                    output++;
                    middle += 4;
                }
            } else {
                uint* output = destination + 1;
                byte* middle = pixels + 4;
                for (int x = 0; x < width - 2; x++) {
                    *output = EdgePixel(middle, middle, middle, -4, 4);
                    output++;
                    middle += 4;
                }
            }
        }
        if (width >= 2 && height >= 2) {
            // Each corner replaces one horizontal and one vertical neighbour with itself.
            destination[0] = EdgePixel(pixels, pixels, pixels + stride, 0, 4);
            byte* topRight = pixels + stride - 4;
            destination[width - 1] = EdgePixel(topRight, topRight, topRight + stride, -4, 0);
            byte* bottomLeft = pixels + ((width * height - width) << 2);
            destination[width * height - width] = EdgePixel(bottomLeft - stride, bottomLeft, bottomLeft, 0, 4);
            byte* bottomRight = pixels + ((width * height) << 2) - 4;
            destination[width * height - 1] = EdgePixel(bottomRight - stride, bottomRight, bottomRight, -4, 0);
            return;
        }
        if (width == 1 && height == 1) {
            destination[0] = EdgePixel(pixels, pixels, pixels, 0, 0);
            return;
        }
        if (width == 1) {
            destination[0] = EdgePixel(pixels, pixels, pixels + 4, 0, 0);
            byte* last = pixels + ((height - 1) << 2);
            destination[height - 1] = EdgePixel(last - 4, last, last, 0, 0);
            return;
        }
        // Only a single row of width at least 2 is left here, and only its two end pixels still
        // need values.
        destination[0] = EdgePixel(pixels, pixels, pixels, 0, 4);
        byte* lastPixel = pixels + stride - 4;
        destination[width - 1] = EdgePixel(lastPixel, lastPixel, lastPixel, -4, 0);
    }

    private static unsafe uint EdgePixel(byte* top, byte* middle, byte* bottom, int left, int right)
    {
        // The vertical gradient weights byte 3 of the row below minus the row above by 3, 12, 3.
        // The horizontal one uses the same weights on the left minus the right column. Each
        // magnitude is at most 18*255 = 4590.
        int gradientY = -3 * top[left + 3] - 12 * top[3] - 3 * top[right + 3]
            + 3 * bottom[left + 3] + 12 * bottom[3] + 3 * bottom[right + 3];
        int gradientX = 3 * top[left + 3] - 3 * top[right + 3]
            + 12 * middle[left + 3] - 12 * middle[right + 3]
            + 3 * bottom[left + 3] - 3 * bottom[right + 3];
        gradientY = Math.Abs(gradientY);
        gradientX = Math.Abs(gradientX);
        // Squares come from a lookup table. The sum is capped at 65535 before the square-root
        // table, whose byte goes into byte 3 of a zeroed pixel.
        uint sum = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
        if (sum > 65535u) {
            sum = 65535u;
        }
        uint pixel = 0u;
        ((byte*)&pixel)[3] = ImageLookupTables.SqrtByteTable[(int)sum];
        return pixel;
    }
}
