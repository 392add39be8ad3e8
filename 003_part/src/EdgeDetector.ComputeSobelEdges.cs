/*
 * Computes an edge map for a width-by-height image of 32-bit pixels in row-major order, reading
 * only the fourth byte in memory of each pixel and writing pixels whose fourth byte holds the edge
 * strength and whose other bytes are zero. ComputeSobelEdges slides nine byte pointers over the
 * source as a 3x3 window and passes eight of them to ComputeEdgePixel for each destination pixel.
 * It covers the interior first, then the side columns, the top and bottom rows, and finally the
 * corners. Along the borders, missing neighbours are replaced by the nearest pixel inside the
 * image, so each destination pixel is written once for any size from 1x1 up. ComputeEdgePixel
 * combines straight and diagonal gradients through GradientMagnitude, which clamps a sum and looks
 * values up in ImageLookupTables.
 */
using System;

internal sealed partial class EdgeDetector
{
    /// <summary>
    /// Expects source and destination to each address width*height pixels; source is only read and
    /// destination is only written.
    /// </summary>
    private static unsafe void ComputeSobelEdges(int width, int height, uint* source, uint* destination)
    {
        // These ten working pointers are shared by every section below, and each section sets all
        // of them before its first call.
        uint* output = null;
        byte* topLeft = null;
        byte* top = null;
        byte* topRight = null;
        byte* left = null;
        byte* center = null;
        byte* right = null;
        byte* bottomLeft = null;
        byte* bottom = null;
        byte* bottomRight = null;
        // A dimension below 1 or a null buffer is rejected before any pixel is written.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }

        if (height < 1)
        {
            throw new InvalidArgumentException();
        }

        if (source == null)
        {
            throw new InvalidArgumentException();
        }

        if (destination == null)
        {
            throw new InvalidArgumentException();
        }

        // Bytes per row, since each pixel is four bytes: a width of 5 gives a stride of 20.
        int stride = width << 2;

        // Inner pixels.
        if (width >= 3 && height >= 3)
        {
            // Output starts at row 1, column 1, while the window's top-left pointer starts at
            // source pixel (0,0); for width 5 the output begins at index 6.
            output = destination + width + 1;
            topLeft = (byte*)source;
            left = topLeft + stride;
            bottomLeft = left + stride;
            top = topLeft + 4;
            center = left + 4;
            bottom = bottomLeft + 4;
            topRight = top + 4;
            right = center + 4;
            bottomRight = bottom + 4;
            // Rows 1 to height-2 and columns 1 to width-2 have all eight neighbours inside the
            // image, so no clamping is needed here.
            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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

                // Skipping two pixels moves the window from the end of one row to column 0 of the
                // next, and the output to column 1. With width 5, topLeft ends at column 3 after
                // three steps, and 3+2 wraps to column 0 of the next row.
                output += 2;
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

        // Left and right columns.
        if (height >= 3)
        {
            // Columns 0 and width-1, rows 1 to height-2, where one side of the window falls
            // outside the image.
            if (width >= 2)
            {
                output = destination + width;
                topLeft = (byte*)source;
                left = topLeft + stride;
                bottomLeft = left + stride;
                // The missing left neighbours reuse the column-0 pixels themselves, so the
                // window's left column equals its middle column.
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                for (int i = 0; i < height - 2; i++)
                {
                    *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    // Moves down one row. The clamped pointers are rebuilt from the advanced
                    // left-side pointers rather than stepped, which keeps them equal.
                    output += width;
                    topLeft += stride;
                    left += stride;
                    bottomLeft += stride;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                }

                // Same walk for the last column: output at row 1, column width-1, with the missing
                // right neighbours aliasing the middle column.
                output = destination + (width << 1) - 1;
                topRight = (byte*)(source + width - 1);
                right = topRight + stride;
                bottomRight = right + stride;
                top = topRight;
                center = right;
                bottom = bottomRight;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = bottom - 4;
                for (int i = 0; i < height - 2; i++)
                {
                    *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output += width;
                    topRight += stride;
                    right += stride;
                    bottomRight += stride;
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                }
            }
            else
            {
                // One-pixel-wide image: here the stride is 4, so stepping by 4 moves down a row,
                // and both side columns of the window alias the single column.
                output = destination + 1;
                topLeft = (byte*)source;
                left = topLeft + 4;
                bottomLeft = left + 4;
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top;
                right = center;
                bottomRight = bottom;
                for (int i = 0; i < height - 2; i++)
                {
                    *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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

        // Top and bottom rows.
        if (width >= 3)
        {
            // Rows 0 and height-1, columns 1 to width-2, where the row above or below is missing.
            if (height >= 2)
            {
                output = destination + 1;
                topLeft = (byte*)source;
                // The missing top row of the window aliases row 0, so left and right point at the
                // same pixels as topLeft and topRight.
                left = topLeft;
                bottomLeft = left + stride;
                top = topLeft + 4;
                center = top;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                for (int i = 0; i < width - 2; i++)
                {
                    *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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

                // Last row, column 1. topLeft starts at row height-2, column 0, and the window's
                // bottom row aliases the last row.
                output = destination + width * height - width + 1;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = topLeft + stride;
                bottomLeft = left;
                top = topLeft + 4;
                center = left + 4;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                for (int i = 0; i < width - 2; i++)
                {
                    *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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
            }
            else
            {
                // Single-row image: all three window rows alias row 0, so the vertical sum in
                // ComputeEdgePixel cancels to zero and only the horizontal and diagonal terms
                // remain.
                output = destination + 1;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft + 4;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                for (int i = 0; i < width - 2; i++)
                {
                    *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
                    output++;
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

        // Corners and the ends of single rows or columns.
        if (width >= 2 && height >= 2)
        {
            // Top-left corner: both the row above and the column to the left are clamped, so only
            // four distinct pixels are read.
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + stride;
            top = topLeft;
            center = top;
            bottom = bottomLeft;
            topRight = top + 4;
            right = topRight;
            bottomRight = bottom + 4;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // Top-right corner, with the row above and the column to the right clamped.
            output = destination + width - 1;
            topRight = (byte*)(source + width - 1);
            right = topRight;
            bottomRight = right + stride;
            top = topRight;
            center = top;
            bottom = bottomRight;
            topLeft = top - 4;
            left = topLeft;
            bottomLeft = bottom - 4;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // Bottom-left corner: the window's top row is row height-2, and its bottom row and
            // left column are clamped.
            output = destination + width * height - width;
            topLeft = (byte*)(source + width * height - (width << 1));
            left = topLeft + stride;
            bottomLeft = left;
            top = topLeft;
            center = left;
            bottom = center;
            topRight = top + 4;
            right = center + 4;
            bottomRight = right;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            // Bottom-right corner: topRight is the last pixel of row height-2, and right (one
            // stride on) is the last pixel of the image.
            output = destination + width * height - 1;
            topRight = (byte*)(source + width * height - width - 1);
            right = topRight + stride;
            bottomRight = right;
            top = topRight;
            center = right;
            bottom = center;
            topLeft = top - 4;
            left = center - 4;
            bottomLeft = left;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
        else if (width == 1 && height == 1)
        {
            // 1x1 image: every neighbour is the same pixel, so both difference pairs passed to
            // GradientMagnitude are zero.
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left;
            top = topLeft;
            center = top;
            bottom = center;
            topRight = top;
            right = topRight;
            bottomRight = right;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
        else if (width == 1)
        {
            // One-pixel-wide column of height 2 or more: these are its top and bottom ends, which
            // the column walk above leaves out.
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + 4;
            top = topLeft;
            center = top;
            bottom = bottomLeft;
            topRight = top;
            right = topRight;
            bottomRight = bottom;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            output = destination + width * height - width;
            // With width 1 this is one pixel above the last, and left (four bytes on) is the last
            // pixel.
            topLeft = (byte*)(source + width * height - (width << 1));
            left = topLeft + 4;
            bottomLeft = left;
            top = topLeft;
            center = left;
            bottom = center;
            topRight = top;
            right = center;
            bottomRight = right;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
        else
        {
            // Single row of width 2 or more: its two end pixels, with all window rows aliasing row
            // 0.
            output = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left;
            top = topLeft;
            center = top;
            bottom = center;
            topRight = top + 4;
            right = topRight;
            bottomRight = right;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);

            output = destination + width - 1;
            topRight = (byte*)(source + width - 1);
            right = topRight;
            bottomRight = right;
            top = topRight;
            center = top;
            bottom = center;
            topLeft = top - 4;
            left = topLeft;
            bottomLeft = left;
            *output = ComputeEdgePixel(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
        }
    }

    /// <summary>
    /// Each neighbour contributes only its fourth byte. No centre pointer is passed, so the centre
    /// pixel enters none of the four sums.
    /// </summary>
    private static unsafe uint ComputeEdgePixel(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
    {
        // vertical is the bottom row minus the top row, weighted 3, 25, 3; horizontal is the left
        // column minus the right column with the same weights. A step from 0 on the top row to 255
        // on the bottom row gives vertical = 31 * 255 = 7905, the largest magnitude any of the
        // four sums can reach.
        int vertical = -3 * topLeft[3] - 25 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 25 * bottom[3] + 3 * bottomRight[3];
        int horizontal = 3 * topLeft[3] - 3 * topRight[3] + 25 * left[3] - 25 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
        byte straight = GradientMagnitude(vertical, horizontal);

        // Diagonal sums: falling weighs the bottom-right side against the top-left side, with 25
        // on the corner and 3 on its two edge neighbours, and rising does the same for bottom-left
        // against top-right.
        int falling = -25 * topLeft[3] - 3 * top[3] - 3 * left[3] + 3 * right[3] + 3 * bottom[3] + 25 * bottomRight[3];
        int rising = -3 * top[3] - 25 * topRight[3] + 3 * left[3] - 3 * right[3] + 25 * bottomLeft[3] + 3 * bottom[3];
        byte diagonal = GradientMagnitude(falling, rising);

        // Only the fourth byte in memory is set, so the other three bytes of the result stay zero;
        // on a little-endian machine that byte is the most significant.
        uint pixel = 0u;
        byte* pixelBytes = (byte*)&pixel;
        // The stronger of the straight and diagonal responses becomes the edge value.
        pixelBytes[3] = Math.Max(straight, diagonal);
        return pixel;
    }

    /// <summary>
    /// Combines two gradient components through two table lookups. Inputs from ComputeEdgePixel
    /// stay within -7905 to 7905, so each absolute value indexes SquareTable from 0 to 7905.
    /// </summary>
    private static unsafe byte GradientMagnitude(int first, int second)
    {
        uint sum = ImageLookupTables.SquareTable[Math.Abs(first)] + ImageLookupTables.SquareTable[Math.Abs(second)];
        // Capping the sum keeps the index into SqrtByteTable at 65535 or below, however large the
        // two looked-up values are.
        if (sum > 65535u)
        {
            sum = 65535u;
        }

        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
