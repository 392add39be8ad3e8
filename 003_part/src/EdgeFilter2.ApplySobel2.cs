internal sealed unsafe partial class EdgeFilter2
{
    /// <summary>
    /// Runs the 3x3 kernel over every pixel of a width-by-height image of 4-byte pixels. It reads
    /// from source and writes to destination at the same pixel index. Interior, edge, corner and
    /// one-pixel-wide cases each get their own pass. Each pass sets the eight neighbour pointers so
    /// that a neighbour outside the image is replaced by the nearest pixel on that border. Together
    /// the passes write each destination pixel exactly once.
    /// </summary>
    private static void ApplySobel2(int width, int height, uint* source, uint* destination)
    {
        // Check the arguments.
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

        // The eight window pointers are byte pointers so that ComputeSobel2Pixel can index single
        // channels. Every pass below reassigns all eight before use. There is no center pointer
        // because the kernel gives the center pixel weight zero.
        uint* pDstBits = null;
        byte* topLeft = null;
        byte* topCenter = null;
        byte* topRight = null;
        byte* midLeft = null;
        byte* midRight = null;
        byte* bottomLeft = null;
        byte* bottomCenter = null;
        byte* bottomRight = null;

        /* Interior pixels */

        if (width >= 3 && height >= 3)
        {
            // Output starts at pixel (1,1) and the window's top-left is source pixel (0,0). width
            // << 2 is one row in bytes, so for width 5, midLeft is 20 bytes past topLeft.
            pDstBits = destination + width + 1;
            topLeft = (byte*)source;
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft + 4;
            bottomCenter = bottomLeft + 4;
            topRight = topCenter + 4;
            // The right column is two pixels, 8 bytes, to the right of the left column.
            midRight = midLeft + 8;
            bottomRight = bottomCenter + 4;
            // Covers columns 1 to width-2 of rows 1 to height-2.
            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    pDstBits++;

                    // Slide the whole window one pixel (4 bytes) to the right.
                    topLeft += 4;
                    midLeft += 4;
                    bottomLeft += 4;
                    topCenter += 4;
                    bottomCenter += 4;
                    topRight += 4;
                    midRight += 4;
                    bottomRight += 4;
                }
                // Move to the next scanline.
                pDstBits += 2;
                // Skipping two pixels jumps over the last column of this row and the first column
                // of the next. With width 5, topLeft ends a row at pixel 3, and 3 + 2 = 5 is the
                // start of the next row.
                topLeft += 8;
                midLeft += 8;
                bottomLeft += 8;
                topCenter += 8;
                bottomCenter += 8;
                topRight += 8;
                midRight += 8;
                bottomRight += 8;
            }
        }

        // The left and right columns cover rows 1 to height-2, which needs a row above and a row
        // below, hence height >= 3.
        if (height >= 3)
        {
            if (width >= 2)
            {
                /* Left edge */

                pDstBits = destination + width;
                topLeft = (byte*)source;
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft + (width << 2);
                // Column -1 does not exist, so the left neighbours alias column 0 itself. topLeft
                // and topCenter point at the same pixel, repeating the border column.
                topCenter = topLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter + 4;
                midRight = midLeft + 4;
                bottomRight = bottomCenter + 4;
                for (int y = 0; y < height - 2; y++)
                {
                    *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    pDstBits += width;

                    // Step the left column one full row down, then rebuild the center and right
                    // pointers from it.
                    topLeft += width << 2;
                    midLeft += width << 2;
                    bottomLeft += width << 2;
                    topCenter = topLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter + 4;
                    midRight = midLeft + 4;
                    bottomRight = bottomCenter + 4;
                }

                /* Right edge */

                pDstBits = destination + (width << 1) - 1;
                // Output starts at (width-1, 1), the last pixel of row 1. The missing column to
                // the right is replaced by column width-1, so the right and center pointers alias
                // it.
                topRight = (byte*)(source + width - 1);
                midRight = topRight + (width << 2);
                bottomRight = midRight + (width << 2);
                topCenter = topRight;
                bottomCenter = bottomRight;
                topLeft = topCenter - 4;
                midLeft = midRight - 4;
                bottomLeft = bottomCenter - 4;
                for (int y = 0; y < height - 2; y++)
                {
                    *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    pDstBits += width;

                    topRight += width << 2;
                    midRight += width << 2;
                    bottomRight += width << 2;
                    topCenter = topRight;
                    bottomCenter = bottomRight;
                    topLeft = topCenter - 4;
                    midLeft = midRight - 4;
                    bottomLeft = bottomCenter - 4;
                }
            }
            else    // image is a single column.
            {
                // With width 1 a row is one pixel, so the next row is only 4 bytes on. Every
                // horizontal neighbour aliases the same column, so the left and right terms of
                // valueY cancel and it is always 0.
                pDstBits = destination + 1;
                topLeft = (byte*)source;
                midLeft = topLeft + 4;
                bottomLeft = midLeft + 4;
                topCenter = topLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter;
                midRight = midLeft;
                bottomRight = bottomCenter;
                for (int y = 0; y < height - 2; y++)
                {
                    *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    pDstBits++;

                    topLeft += 4;
                    midLeft += 4;
                    bottomLeft += 4;
                    topCenter = topLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter;
                    midRight = midLeft;
                    bottomRight = bottomCenter;
                }
            }
        }

        // Top and bottom rows, columns 1 to width-2, need a left and right neighbour, hence width
        // >= 3.
        if (width >= 3)
        {
            if (height >= 2)
            {
                /* Top edge */

                pDstBits = destination + 1;
                topLeft = (byte*)source;
                // Row -1 is replaced by row 0, so midLeft and midRight alias the top row.
                midLeft = topLeft;
                bottomLeft = midLeft + (width << 2);
                topCenter = topLeft + 4;
                bottomCenter = bottomLeft + 4;
                topRight = topCenter + 4;
                midRight = topRight;
                bottomRight = bottomCenter + 4;
                for (int x = 0; x < width - 2; x++)
                {
                    *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    pDstBits++;

                    topLeft += 4;
                    midLeft = topLeft;
                    bottomLeft += 4;
                    topCenter = topLeft + 4;
                    bottomCenter = bottomLeft + 4;
                    topRight = topCenter + 4;
                    midRight = topRight;
                    bottomRight = bottomCenter + 4;
                }

                /* Bottom edge */

                pDstBits = destination + width * height - width + 1;
                // The window starts on row height-2, which is width*height - 2*width pixels in.
                // Output goes to row height-1, column 1. The missing row below is replaced by row
                // height-1 through bottomLeft = midLeft and bottomRight = midRight.
                topLeft = (byte*)(source + width * height - (width << 1));
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft;
                topCenter = topLeft + 4;
                bottomCenter = midLeft + 4;
                topRight = topCenter + 4;
                midRight = midLeft + 8;
                bottomRight = midRight;
                for (int x = 0; x < width - 2; x++)
                {
                    *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    pDstBits++;

                    topLeft += 4;
                    midLeft += 4;
                    bottomLeft = midLeft;
                    topCenter = topLeft + 4;
                    bottomCenter = midLeft + 4;
                    topRight = topCenter + 4;
                    midRight = midLeft + 8;
                    bottomRight = midRight;
                }
            }
            else    // Image is a single row.
            {
                // With height 1, all three window rows alias row 0. The top and bottom terms of
                // valueX cancel, so it is always 0.
                pDstBits = destination + 1;
                topLeft = (byte*)source;
                midLeft = topLeft;
                bottomLeft = midLeft;
                topCenter = topLeft + 4;
                bottomCenter = topCenter;
                topRight = topCenter + 4;
                midRight = topRight;
                bottomRight = midRight;
                for (int x = 0; x < width - 2; x++)
                {
                    *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    pDstBits++;

                    topLeft += 4;
                    midLeft = topLeft;
                    bottomLeft = midLeft;
                    topCenter = topLeft + 4;
                    bottomCenter = topCenter;
                    topRight = topCenter + 4;
                    midRight = topRight;
                    bottomRight = midRight;
                }
            }
        }

        // Corners need both a second row and a second column. Once width and height are both at
        // least 2, the passes above plus these four corners have covered every pixel, so the
        // method returns. For a 2x2 image only these corners run. Everything after this block
        // handles images one pixel wide or tall.
        if (width >= 2 && height >= 2)
        {
            /* Top-left corner */

            pDstBits = destination;
            // Top-left: row -1 and column -1 are both replaced by row 0 and column 0.
            topLeft = (byte*)source;
            midLeft = topLeft;
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft;
            bottomCenter = bottomLeft;
            topRight = topCenter + 4;
            midRight = topRight;
            bottomRight = bottomCenter + 4;
            *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);

            /* Top-right corner */

            pDstBits = destination + width - 1;
            // Top-right: the missing row above and column to the right alias the corner pixel's
            // own row and column.
            topRight = (byte*)(source + width - 1);
            midRight = topRight;
            bottomRight = midRight + (width << 2);
            topCenter = topRight;
            bottomCenter = bottomRight;
            topLeft = topCenter - 4;
            midLeft = topLeft;
            bottomLeft = bottomCenter - 4;
            *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);

            /* Bottom-left corner */

            pDstBits = destination + width * height - width;
            // Bottom-left: the window starts at row height-2, and the missing row below and column
            // to the left repeat the corner's row and column.
            topLeft = (byte*)(source + width * height - (width << 1));
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft;
            topCenter = topLeft;
            bottomCenter = midLeft;
            topRight = topCenter + 4;
            midRight = midLeft + 4;
            bottomRight = midRight;
            *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);

            /* Bottom-right corner */

            pDstBits = destination + width * height - 1;
            // width*height - width - 1 equals (height-2)*width + (width-1), the last pixel of row
            // height-2.
            topRight = (byte*)(source + width * height - width - 1);
            midRight = topRight + (width << 2);
            bottomRight = midRight;
            topCenter = topRight;
            bottomCenter = midRight;
            topLeft = topCenter - 4;
            midLeft = midRight - 4;
            bottomLeft = midLeft;
            *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            return;
        }

        // All eight neighbours alias the one pixel, so both gradients are 0.
        if (width == 1 && height == 1)
        {
            /* Single pixel image */

            pDstBits = destination;
            topLeft = (byte*)source;
            topCenter = topLeft;
            topRight = topLeft;
            midLeft = topLeft;
            midRight = topLeft;
            bottomLeft = topLeft;
            bottomCenter = topLeft;
            bottomRight = topLeft;
            *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            return;
        }

        // Only width 1 with height 2 or more reaches this point. The single-column pass already
        // wrote pixels 1 to height-2, so only the first and last pixels remain. For height 2 that
        // pass wrote nothing, and these two calls cover the whole image.
        if (width == 1)
        {
            /* Single-column image: top and bottom pixels */

            pDstBits = destination;
            topLeft = (byte*)source;
            midLeft = topLeft;
            bottomLeft = midLeft + 4;
            topCenter = topLeft;
            bottomCenter = bottomLeft;
            topRight = topCenter;
            midRight = topRight;
            bottomRight = bottomCenter;
            *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);

            pDstBits = destination + width * height - width;
            // With width 1, width*height - 2*width is height-2, the second-to-last pixel, and the
            // last pixel is 4 bytes after it.
            topLeft = (byte*)(source + width * height - (width << 1));
            midLeft = topLeft + 4;
            bottomLeft = midLeft;
            topCenter = topLeft;
            bottomCenter = midLeft;
            topRight = topCenter;
            midRight = midLeft;
            bottomRight = midRight;
            *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            return;
        }

        /* Single-row image: left and right pixels */

        pDstBits = destination;
        // Only height 1 with width 2 or more remains here. The single-row pass already wrote
        // columns 1 to width-2, so only the two end pixels are left.
        topLeft = (byte*)source;
        midLeft = topLeft;
        bottomLeft = midLeft;
        topCenter = topLeft;
        bottomCenter = topCenter;
        topRight = topCenter + 4;
        midRight = topRight;
        bottomRight = midRight;
        *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);

        pDstBits = destination + width - 1;
        // The last pixel of the row, with the pixel 4 bytes before it as its left neighbour.
        topRight = (byte*)(source + width - 1);
        midRight = topRight;
        bottomRight = midRight;
        topCenter = topRight;
        bottomCenter = topCenter;
        topLeft = topCenter - 4;
        midLeft = topLeft;
        bottomLeft = midLeft;
        *pDstBits = ComputeSobel2Pixel(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
    }

    // Kernel calculation for all four channels of one pixel.
    private static uint ComputeSobel2Pixel(byte* topLeft, byte* topCenter, byte* topRight, byte* midLeft, byte* midRight, byte* bottomLeft, byte* bottomCenter, byte* bottomRight)
    {
        // The result is built one byte at a time through pPixPtr. Output channel n therefore sits
        // at the same byte offset n as channel n of the input pixels.
        uint pixSum = 0u;
        byte* pPixPtr = (byte*)(&pixSum);
        for (int channel = 0; channel < 4; channel++)
        {
            int tl = topLeft[channel];
            int tc = topCenter[channel];
            int tr = topRight[channel];
            int ml = midLeft[channel];
            int mr = midRight[channel];
            int bl = bottomLeft[channel];
            int bc = bottomCenter[channel];
            int br = bottomRight[channel];

            // valueX is the bottom row minus the top row, with weights 3, 23, 3 built from shifts.
            // (c<<4)+(c<<3)-c is 16c+8c-c = 23c, and (c<<1)+c is 3c. Its magnitude is at most 29 *
            // 255 = 7395.
            int valueX = -((tl << 1) + tl)
                         - ((tc << 4) + (tc << 3) - tc)
                         - ((tr << 1) + tr)
                         + ((bl << 1) + bl)
                         + ((bc << 4) + (bc << 3) - bc)
                         + ((br << 1) + br);
            // valueY is the left column minus the right column with the same weights. It ignores
            // topCenter and bottomCenter, just as valueX ignores midLeft and midRight.
            int valueY = (tl << 1) + tl
                         - ((tr << 1) + tr)
                         + ((ml << 4) + (ml << 3) - ml)
                         - ((mr << 4) + (mr << 3) - mr)
                         + ((bl << 1) + bl)
                         - ((br << 1) + br);

            // Branch-free absolute value: sign is -1 for a negative value and 0 otherwise, so the
            // masks pick either -value or value. For example, -50 gives sign -1 and the result 50.
            int sign = valueX >> 31;
            valueX = sign & -valueX | ~sign & valueX;
            sign = valueY >> 31;
            valueY = sign & -valueY | ~sign & valueY;

            // Both magnitudes are at least 0 after the step above and index SquareTable, and the
            // two entries are summed.
            uint value2 = ImageLookupTables.SquareTable[valueX] + ImageLookupTables.SquareTable[valueY];
            // Subtraction binds tighter than the shift, so sign is -1 when value2 is below 65535
            // and 0 otherwise. The next line then keeps value2 or replaces it with 65535, which
            // keeps the SqrtByteTable index at most 65535.
            sign = (int)value2 - 65535 >> 31;
            value2 = (uint)(~sign & 65535) | (uint)sign & value2;
            // The capped sum selects the output byte for this channel.
            pPixPtr[channel] = ImageLookupTables.SqrtByteTable[(int)value2];
        }
        return pixSum;
    }
}
