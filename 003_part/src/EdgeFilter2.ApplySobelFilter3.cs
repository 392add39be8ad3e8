/*
 * Computes an edge-magnitude image from 32-bit pixels, treating each of the four bytes as a
 * separate channel. ApplySobelFilter3 fills the destination by region: the interior, then the left
 * and right columns, the top and bottom rows, and finally the corners or the ends of
 * one-pixel-wide images. For every output pixel it passes pointers to the eight surrounding source
 * pixels into FilterPixel. A neighbour outside the image is replaced by the nearest border pixel,
 * so every destination entry gets written. FilterPixel combines weighted differences through the
 * squaring and square-root tables in ImageLookupTables.
 */
using System;
using System.Windows.Forms;

internal sealed partial class EdgeFilter2 {
    /// <summary>
    /// Reads the same byte offset from all eight neighbours, so each output byte depends only on
    /// the matching input byte. The centre pixel itself is never read.
    /// </summary>
    private static unsafe uint FilterPixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight) {
        uint pixel = 0u;
        byte* channels = (byte*)&pixel;
        for (Int32 channel = 0; channel < 4; channel++) {
            Int32 tl = ((byte*)topLeft)[channel];
            Int32 t = ((byte*)top)[channel];
            Int32 tr = ((byte*)topRight)[channel];
            Int32 l = ((byte*)left)[channel];
            Int32 r = ((byte*)right)[channel];
            Int32 bl = ((byte*)bottomLeft)[channel];
            Int32 b = ((byte*)bottom)[channel];
            Int32 br = ((byte*)bottomRight)[channel];
            // The weights are 3, 26, 3. Vertical is the bottom row minus the top row, and
            // horizontal is the left column minus the right column. Each absolute value is at most
            // 32 * 255 = 8160. For example, t = 255, b = 0 and all others 0 gives vertical =
            // -6630, then 6630.
            Int32 vertical = -(tl * 3) - (t * 26) - (tr * 3) + (bl * 3) + (b * 26) + (br * 3);
            Int32 horizontal = (tl * 3) - (tr * 3) + (l * 26) - (r * 26) + (bl * 3) - (br * 3);
            if (vertical < 0) {
                vertical = -vertical;
            }
            if (horizontal < 0) {
                horizontal = -horizontal;
            }
            // Squares come from a lookup table rather than multiplication. The sum is clamped to
            // 0xffff, which keeps the square-root table index within 0..0xffff.
            uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
            if (magnitude > 0xffff) {
                magnitude = 0xffff;
            }
            // Writing through the byte pointer puts each result at the same byte position it was
            // read from.
            channels[channel] = ImageLookupTables.SqrtByteTable[(Int32)magnitude];
        }
        return pixel;
    }

    /// <summary>
    /// Reads only from source and writes all width * height destination entries. Both buffers are
    /// row-major with a stride of width.
    /// </summary>
    private static unsafe void ApplySobelFilter3(Int32 width, Int32 height, UInt32* source, UInt32* destination) {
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
            for (Int32 y = 0; y < height - 2; y++) {
                uint* top = source + y * width;
                uint* middle = top + width;
                uint* bottom = middle + width;
                // The output is offset by one row and one column because the window starts at the
                // top-left neighbour of the pixel being computed.
                uint* target = destination + (y + 1) * width + 1;
                for (Int32 x = 0; x < width - 2; x++) {
                    target[x] = FilterPixel(top + x, top + x + 1, top + x + 2, middle + x, middle + x + 2, bottom + x, bottom + x + 1, bottom + x + 2);
                }
            }
        }
        if (height >= 3) {
            if (width >= 2) {
                for (Int32 y = 0; y < height - 2; y++) {
                    uint* top = source + y * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    // In the left column, each missing left neighbour is replaced by the pixel in
                    // its own row.
                    destination[(y + 1) * width] = FilterPixel(top, top, top + 1, middle, middle + 1, bottom, bottom, bottom + 1);
                }
                for (Int32 y = 0; y < height - 2; y++) {
                    uint* top = source + y * width + width - 1;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[(y + 1) * width + width - 1] = FilterPixel(top - 1, top, top, middle - 1, middle, bottom - 1, bottom, bottom);
                }
            } else {
                // For a single column, the left and right neighbours are the pixel itself. The
                // horizontal gradient is therefore zero and only vertical differences count.
                for (Int32 y = 0; y < height - 2; y++) {
                    uint* top = source + y;
                    uint* middle = top + 1;
                    uint* bottom = middle + 1;
                    destination[y + 1] = FilterPixel(top, top, top, middle, middle, bottom, bottom, bottom);
                }
            }
        }
        if (width >= 3) {
            if (height >= 2) {
                uint* firstRow = source;
                uint* secondRow = source + width;
                for (Int32 x = 0; x < width - 2; x++) {
                    // In the top row, the first row stands in for the missing row above it.
                    destination[x + 1] = FilterPixel(firstRow + x, firstRow + x + 1, firstRow + x + 2, firstRow + x, firstRow + x + 2, secondRow + x, secondRow + x + 1, secondRow + x + 2);
                }
                uint* upperRow = source + (height - 2) * width;
                uint* lastRow = upperRow + width;
                uint* target = destination + (height - 1) * width + 1;
                for (Int32 x = 0; x < width - 2; x++) {
                    // The bottom row reuses the last row as its own lower neighbour.
                    target[x] = FilterPixel(upperRow + x, upperRow + x + 1, upperRow + x + 2, lastRow + x, lastRow + x + 2, lastRow + x, lastRow + x + 1, lastRow + x + 2);
                }
            } else {
                uint* row = source;
                for (Int32 x = 0; x < width - 2; x++) {
                    // For a single row, that row serves as top, middle and bottom, so the vertical
                    // gradient is zero.
                    destination[x + 1] = FilterPixel(row + x, row + x + 1, row + x + 2, row + x, row + x + 2, row + x, row + x + 1, row + x + 2);
                }
            }
        }
        // Each corner clamps both its missing row and its missing column. The return skips the
        // one-pixel-wide cases below.
        if (width >= 2 && height >= 2) {
            uint* top = source;
            uint* bottom = top + width;
            destination[0] = FilterPixel(top, top, top + 1, top, top + 1, bottom, bottom, bottom + 1);

            top = source + width - 1;
            bottom = top + width;
            destination[width - 1] = FilterPixel(top - 1, top, top, top - 1, top, bottom - 1, bottom, bottom);

            top = source + (height - 2) * width;
            bottom = top + width;
            destination[(height - 1) * width] = FilterPixel(top, top, top + 1, bottom, bottom + 1, bottom, bottom, bottom + 1);

            top = source + (height - 1) * width - 1;
            bottom = top + width;
            destination[width * height - 1] = FilterPixel(top - 1, top, top, bottom - 1, bottom, bottom - 1, bottom, bottom);
            return;
        }
        if (width == 1 && height == 1) {
            // A lone pixel is compared with itself on every side, so both gradients are zero and
            // each byte becomes SqrtByteTable[0].
            destination[0] = FilterPixel(source, source, source, source, source, source, source, source);
            return;
        }
        // Only the two end pixels are left here, because the height >= 3 branch wrote the middle
        // ones. With height 2, upper is the first pixel.
        if (width == 1) {
            uint* first = source;
            uint* second = source + 1;
            destination[0] = FilterPixel(first, first, first, first, first, second, second, second);

            uint* upper = source + height - 2;
            uint* last = upper + 1;
            destination[height - 1] = FilterPixel(upper, upper, upper, last, last, last, last, last);
            return;
        }

        // Only height 1 with width 2 or more reaches this point. The row pass above has already
        // written everything except the two end pixels.
        uint* leftPixel = source;
        uint* nextPixel = source + 1;
        destination[0] = FilterPixel(leftPixel, leftPixel, nextPixel, leftPixel, nextPixel, leftPixel, leftPixel, nextPixel);

        uint* rightPixel = source + width - 1;
        destination[width - 1] = FilterPixel(rightPixel - 1, rightPixel, rightPixel, rightPixel - 1, rightPixel, rightPixel - 1, rightPixel, rightPixel);
    }
}
