internal sealed partial class SobelFilter
{
    /// <summary>
    /// Fills dst with one ComputeSobelPixel3 result per 4-byte pixel, in separate passes for the
    /// interior, side columns, top and bottom rows, and corners. Where a neighbour row is missing,
    /// that row pointer aliases center, and where a neighbour column is missing, its offset is 0,
    /// so edges reuse their own values.
    /// </summary>
    private unsafe static void ApplySobelFilter3(int width, int height, uint* src, uint* dst)
    {
        // Each size must be at least 1 and both buffers non-null, since both are indexed as
        // width*height pixels.
        if (width < 1) {
            throw new InvalidArgumentException();
        }
                
        if (height < 1) {
            throw new InvalidArgumentException();
        }
                
        if (src == null) {
            throw new InvalidArgumentException();
        }
        
        if (dst == null) {
            throw new InvalidArgumentException();
        }

        // Byte distance between vertically adjacent pixels; width 10 gives 40.
        int stride = width * 4;
        uint* dstPixel;
        byte* above;
        byte* center;
        byte* below;

        // Interior pixels.
        if (width >= 3 && height >= 3) {
            // Row 1, column 1 is the first pixel with all eight neighbours.
            dstPixel = dst + width + 1;
            center = (byte*)(src + width + 1);
            above = center - stride;
            below = center + stride;

            // Covers height-2 rows of width-2 pixels; a 5x4 image gives 2 rows of 3.
            for (int j = 0; j < height - 2; j++) {
                for (int i = 0; i < width - 2; i++) {
                    *dstPixel = ComputeSobelPixel3(above, center, below, 4, 4);

                    dstPixel += 1;
                    above += 4;
                    center += 4;
                    below += 4;
                }

                // Skip the border pixels at the end and start of the next row.
                dstPixel += 2;
                // Eight bytes equal the two skipped pixels, keeping the byte pointers in step with
                // dstPixel.
                above += 8;
                center += 8;
                below += 8;
            }
        }

        // Left and right columns, without the corners.
        if (height >= 3) {
            if (width >= 2) {
                // Left column, rows 1 to height-2, with leftOffset 0 standing in for the missing
                // left neighbour. dstPixel is a uint pointer, so it steps by width while the byte
                // pointers step by stride.
                dstPixel = dst + width;
                center = (byte*)(src + width);
                above = center - stride;
                below = center + stride;

                for (int i = 0; i < height - 2; i++) {
                    *dstPixel = ComputeSobelPixel3(above, center, below, 0, 4);

                    dstPixel += width;
                    above += stride;
                    center += stride;
                    below += stride;
                }

                // The right column starts at index 2*width-1, the last pixel of row 1.
                dstPixel = dst + (width * 2) - 1;
                center = (byte*)(src + (width * 2) - 1);
                above = center - stride;
                below = center + stride;

                for (int i = 0; i < height - 2; i++) {
                    *dstPixel = ComputeSobelPixel3(above, center, below, 4, 0);

                    dstPixel += width;
                    above += stride;
                    center += stride;
                    below += stride;
                }
            }
            else {
                // With width 1 the column is both left and right edge, so both offsets are 0, and
                // 4 bytes is a whole row.
                dstPixel = dst + 1;
                center = (byte*)(src + 1);
                above = center - 4;
                below = center + 4;

                for (int i = 0; i < height - 2; i++) {
                    *dstPixel = ComputeSobelPixel3(above, center, below, 0, 0);

                    dstPixel += 1;
                    above += 4;
                    center += 4;
                    below += 4;
                }
            }
        }

        // Top and bottom rows, without the corners.
        if (width >= 3) {
            if (height >= 2) {
                // above aliases center, so the top row acts as its own upper neighbour.
                dstPixel = dst + 1;
                center = (byte*)(src + 1);
                above = center;
                below = center + stride;

                for (int i = 0; i < width - 2; i++) {
                    *dstPixel = ComputeSobelPixel3(above, center, below, 4, 4);

                    dstPixel += 1;
                    above += 4;
                    center += 4;
                    below += 4;
                }

                // Index width*height-width+1 is column 1 of the last row.
                dstPixel = dst + width * height - width + 1;
                center = (byte*)(src + width * height - width + 1);
                above = center - stride;
                below = center;

                for (int i = 0; i < width - 2; i++) {
                    *dstPixel = ComputeSobelPixel3(above, center, below, 4, 4);

                    dstPixel += 1;
                    above += 4;
                    center += 4;
                    below += 4;
                }
            }
            else {
                // With height 1 all three row pointers are the same row, so every vertical
                // gradient is 0.
                dstPixel = dst + 1;
                center = (byte*)(src + 1);
                above = center;
                below = center;

                for (int i = 0; i < width - 2; i++) {
                    *dstPixel = ComputeSobelPixel3(above, center, below, 4, 4);

                    dstPixel += 1;
                    above += 4;
                    center += 4;
                    below += 4;
                }
            }
        }

        // Corners.
        if (width >= 2 && height >= 2) {
            // Each corner lacks one row, which aliases center, and one column, which uses offset
            // 0.
            center = (byte*)src;
            above = center;
            below = center + stride;
            *dst = ComputeSobelPixel3(above, center, below, 0, 4);

            // Last pixel is at width-1.
            center = (byte*)(src + width - 1);
            above = center;
            below = center + stride;
            *(dst + width - 1) = ComputeSobelPixel3(above, center, below, 4, 0);

            // First pixel of last row is at width*height-width.
            center = (byte*)(src + width * height - width);
            above = center - stride;
            below = center;
            *(dst + width * height - width) = ComputeSobelPixel3(above, center, below, 0, 4);

            // Last pixel of last row is at width*height-1.
            center = (byte*)(src + width * height - 1);
            above = center - stride;
            below = center;
            *(dst + width * height - 1) = ComputeSobelPixel3(above, center, below, 4, 0);
        }
        else if (width == 1 && height == 1) {
            center = (byte*)src;
            *dst = ComputeSobelPixel3(center, center, center, 0, 0);
        }
        else if (width == 1) {
            // A single column of two or more rows leaves only its top and bottom pixels.
            center = (byte*)src;
            above = center;
            below = center + 4;
            *dst = ComputeSobelPixel3(above, center, below, 0, 0);

            // Last is just below first.
            center = (byte*)(src + width * height - width);
            above = center - 4;
            below = center;
            *(dst + width * height - width) = ComputeSobelPixel3(above, center, below, 0, 0);
        }
        else {
            // A single row of two or more pixels leaves only its two ends, each with only a
            // horizontal gradient.
            center = (byte*)src;
            *dst = ComputeSobelPixel3(center, center, center, 0, 4);

            // Last is on the same row.
            center = (byte*)(src + width - 1);
            *(dst + width - 1) = ComputeSobelPixel3(center, center, center, 4, 0);
        }
    }

    /// <summary>
    /// For each of the 4 byte channels, combines a vertical and a horizontal 3x3 gradient, weighted
    /// 3, 14, 3, through two lookup tables into one byte. leftOffset and rightOffset are byte
    /// distances to the side neighbours: 4 for a real pixel, or 0 to reuse the center column.
    /// </summary>
    private unsafe static uint ComputeSobelPixel3(byte* above, byte* center, byte* below, int leftOffset, int rightOffset)
    {
        uint pixel = 0;
        // Channel c of the result goes into byte c of pixel, keeping the input byte order.
        byte* buf = (byte*)&pixel;

        for (int c = 0; c < 4; c++) {
            // Below row minus above row; its absolute value is at most 255*(3+14+3) = 5100, which
            // bounds the SquareTable index.
            int result1 = -(above[c - leftOffset] * 3) - (above[c] * 14) - (above[c + rightOffset] * 3)
                + (below[c - leftOffset] * 3) + (below[c] * 14) + (below[c + rightOffset] * 3);

            // Left column minus right column, with the same weights and range.
            int result2 = (above[c - leftOffset] * 3) - (above[c + rightOffset] * 3)
                + (center[c - leftOffset] * 14) - (center[c + rightOffset] * 14)
                + (below[c - leftOffset] * 3) - (below[c + rightOffset] * 3);

            if (result1 < 0) {
                result1 = -result1;
            }
            if (result2 < 0) {
                result2 = -result2;
            }

            // Capping at 65535 keeps the SqrtByteTable index at or below that value.
            uint ef = ImageLookupTables.SquareTable[result1] + ImageLookupTables.SquareTable[result2];
            if (ef > 65535) {
                ef = 65535;
            }
            buf[c] = ImageLookupTables.SqrtByteTable[(int)ef];
        }

        return pixel;
    }
}
