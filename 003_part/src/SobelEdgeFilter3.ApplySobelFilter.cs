/*
 * Computes an edge-strength image from byte 3 of each 32-bit pixel. ApplySobelFilter visits every
 * pixel of a width-by-height buffer and passes ComputeMagnitude eight byte pointers to that
 * pixel's neighbours; the byte it returns becomes byte 3 of the output pixel, and bytes 0 to 2
 * stay zero. Interior pixels are handled in one sliding-window pass, then the left and right
 * columns, the top and bottom rows, and the four corners. At the image edge, a missing neighbour
 * row or column is replaced by the nearest one inside the image. Images of a single row or column
 * take their own branches, so each target pixel is written exactly once.
 */
using System.Drawing.Imaging;


unsafe sealed partial class SobelEdgeFilter3
{
    /// <summary>
    /// Both buffers are read and written as width*height pixels stored row by row with no gap
    /// between rows, and the pointers are not range-checked, so each must hold at least that many.
    /// The centre pixel itself is never passed to ComputeMagnitude; only its eight neighbours are.
    /// </summary>
    private static void ApplySobelFilter(int width, int height, uint* source, uint* target)
    {
        // Only byte 3 of outputPixel is ever written, so every stored pixel keeps bytes 0 to 2 at
        // zero.
        uint outputPixel = 0;
        byte* outputBytes = null;
        uint* dest = null;
        byte* topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight;

        // Throws InvalidArgumentException when either dimension is below 1 or either pointer is
        // null, before anything is written.
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (target == null) throw new InvalidArgumentException();

        outputBytes = (byte*)&outputPixel;

        // The interior pass needs at least three rows and three columns, so that every neighbour
        // lies inside the image.
        if (3 <= width && 3 <= height)
        {
            // dest starts at row 1, column 1. The eight pointers are byte addresses into rows 0 to
            // 2 and columns 0 to 2, and width<<2 is the length of one row in bytes.
            dest = target + width + 1;
            topLeft = (byte*)source;
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft + 4;
            bottomCenter = bottomLeft + 4;
            topRight = topCenter + 4;
            midRight = midLeft + 8;
            bottomRight = bottomCenter + 4;
            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    *dest = outputPixel;
                    dest++;
                    topLeft += 4;
                    topCenter += 4;
                    topRight += 4;
                    midLeft += 4;
                    midRight += 4;
                    bottomLeft += 4;
                    bottomCenter += 4;
                    bottomRight += 4;
                }
                // At the end of a row, the window skips the two edge columns. With width 5, the
                // inner loop runs 3 times and moves topLeft from pixel 0 to pixel 3; adding 8
                // bytes brings it to pixel 5, the start of row 1. In the same way, dest moves from
                // 6 to 9 and then to 11, which is row 2, column 1.
                dest += 2;
                topLeft += 8;
                topCenter += 8;
                topRight += 8;
                midLeft += 8;
                midRight += 8;
                bottomLeft += 8;
                bottomCenter += 8;
                bottomRight += 8;
            }
        }

        // Left and right columns, for rows 1 to height-2 only; the corners are done later.
        if (3 <= height)
        {
            if (2 <= width)
            {
                dest = target + width;
                topLeft = (byte*)source;
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft + (width << 2);
                // No column -1 exists, so the centre pointers reuse column 0 as the left neighbour
                // column. gradientX then weighs column 0 against column 1 on each of the three
                // rows.
                topCenter = topLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter + 4;
                midRight = midLeft + 4;
                bottomRight = bottomCenter + 4;
                for (int y = 0; y < height - 2; y++)
                {
                    outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    *dest = outputPixel;
                    dest += width;
                    topLeft += width << 2;
                    midLeft += width << 2;
                    bottomLeft += width << 2;
                    topCenter = topLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter + 4;
                    midRight = midLeft + 4;
                    bottomRight = bottomCenter + 4;
                }

                // The right column starts at row 1, last column. topRight points at the last pixel
                // of row 0, and column width-2 serves as the left side.
                dest = target + (width << 1) - 1;
                topRight = (byte*)(source + width) - 4;
                midRight = topRight + (width << 2);
                bottomRight = midRight + (width << 2);
                topCenter = topRight;
                bottomCenter = bottomRight;
                topLeft = topCenter - 4;
                midLeft = midRight - 4;
                bottomLeft = bottomCenter - 4;
                for (int y = 0; y < height - 2; y++)
                {
                    outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    *dest = outputPixel;
                    dest += width;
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
            else
            {
                // When width is 1, rows are 4 bytes apart and all three columns are the same
                // pixel. Left equals right, so gradientX is 0 and only the difference between the
                // pixels above and below counts.
                dest = target + 1;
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
                    outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    *dest = outputPixel;
                    dest++;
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

        // Top and bottom rows, for columns 1 to width-2 only.
        if (3 <= width)
        {
            if (2 <= height)
            {
                dest = target + 1;
                topLeft = (byte*)source;
                // No row -1 exists, so row 0 serves as both the upper and middle row, and row 1 is
                // the lower row.
                midLeft = topLeft;
                bottomLeft = midLeft + (width << 2);
                topCenter = topLeft + 4;
                bottomCenter = bottomLeft + 4;
                topRight = topCenter + 4;
                midRight = topRight;
                bottomRight = bottomCenter + 4;
                for (int x = 0; x < width - 2; x++)
                {
                    outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    *dest = outputPixel;
                    dest++;
                    topLeft += 4;
                    midLeft = topLeft;
                    bottomLeft += 4;
                    topCenter = topLeft + 4;
                    bottomCenter = bottomLeft + 4;
                    topRight = topCenter + 4;
                    midRight = topRight;
                    bottomRight = bottomCenter + 4;
                }

                // The bottom row starts at row height-1, column 1. Its upper row is height-2, and
                // the last row is reused as the lower row.
                dest = target + width * height - width + 1;
                topLeft = (byte*)(source + width * height - (width << 1));
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft;
                topCenter = topLeft + 4;
                bottomCenter = midLeft + 4;
                topRight = topCenter + 4;
                midRight = bottomCenter + 4;
                bottomRight = midRight;
                for (int x = 0; x < width - 2; x++)
                {
                    outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    *dest = outputPixel;
                    dest++;
                    topLeft += 4;
                    midLeft += 4;
                    bottomLeft = midLeft;
                    topCenter = topLeft + 4;
                    bottomCenter = midLeft + 4;
                    topRight = topCenter + 4;
                    midRight = bottomCenter + 4;
                    bottomRight = midRight;
                }
            }
            else
            {
                // When height is 1, all three rows are the same, so gradientY is 0 and only
                // horizontal differences count.
                dest = target + 1;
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
                    outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
                    *dest = outputPixel;
                    dest++;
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

        // The four corners clamp both a row and a column. Returning here skips the single-row and
        // single-column cases below, which do not apply because all pixels are already written.
        if (2 <= width && 2 <= height)
        {
            dest = target;
            topLeft = (byte*)source;
            midLeft = topLeft;
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft;
            bottomCenter = bottomLeft;
            topRight = topCenter + 4;
            midRight = topRight;
            bottomRight = bottomCenter + 4;
            outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            *dest = outputPixel;

            dest = target + width - 1;
            topRight = (byte*)(source + width) - 4;
            midRight = topRight;
            bottomRight = midRight + (width << 2);
            topCenter = topRight;
            bottomCenter = bottomRight;
            topLeft = topCenter - 4;
            midLeft = topLeft;
            bottomLeft = bottomCenter - 4;
            outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            *dest = outputPixel;

            // Bottom-left corner: the upper row is height-2, and the last row stands in for both
            // the middle and lower rows.
            dest = target + width * height - width;
            topLeft = (byte*)(source + width * height - (width << 1));
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft;
            topCenter = topLeft;
            bottomCenter = midLeft;
            topRight = topCenter + 4;
            midRight = midLeft + 4;
            bottomRight = midRight;
            outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            *dest = outputPixel;

            // Bottom-right corner: source + width*height - width is the start of the last row, so
            // stepping back 4 bytes lands on the last pixel of row height-2.
            dest = target + width * height - 1;
            topRight = (byte*)(source + width * height - width) - 4;
            midRight = topRight + (width << 2);
            bottomRight = midRight;
            topCenter = topRight;
            bottomCenter = midRight;
            topLeft = topCenter - 4;
            midLeft = midRight - 4;
            bottomLeft = midLeft;
            outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            *dest = outputPixel;
            return;
        }

        // With a single pixel, all eight pointers coincide, both gradients are 0, and the result
        // is SqrtByteTable[0].
        if (width == 1 && height == 1)
        {
            dest = target;
            topLeft = (byte*)source;
            midLeft = topLeft;
            bottomLeft = topLeft;
            topCenter = topLeft;
            bottomCenter = topLeft;
            topRight = topLeft;
            midRight = topLeft;
            bottomRight = topLeft;
            outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            *dest = outputPixel;
            return;
        }

        // For width 1 and height 2 or more, only the top and bottom pixels are left; any middle
        // rows were written by the width-1 branch above.
        if (width == 1)
        {
            dest = target;
            topLeft = (byte*)source;
            midLeft = topLeft;
            bottomLeft = midLeft + 4;
            topCenter = topLeft;
            bottomCenter = bottomLeft;
            topRight = topCenter;
            midRight = midLeft;
            bottomRight = bottomCenter;
            outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            *dest = outputPixel;

            // With width 1, width*height - width equals height-1, the last pixel.
            dest = target + width * height - width;
            topLeft = (byte*)(source + width * height - (width << 1));
            midLeft = topLeft + 4;
            bottomLeft = midLeft;
            topCenter = topLeft;
            bottomCenter = midLeft;
            topRight = topCenter;
            midRight = midLeft;
            bottomRight = midRight;
            outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
            *dest = outputPixel;
            return;
        }

        // Only height 1 with width 2 or more reaches this point. These are the left and right end
        // pixels; any pixels between them were written by the height-1 branch above.
        dest = target;
        topLeft = (byte*)source;
        midLeft = topLeft;
        bottomLeft = midLeft;
        topCenter = topLeft;
        bottomCenter = topCenter;
        topRight = topCenter + 4;
        midRight = topRight;
        bottomRight = midRight;
        outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
        *dest = outputPixel;

        dest = target + width - 1;
        topRight = (byte*)(source + width) - 4;
        midRight = topRight;
        bottomRight = midRight;
        topCenter = topRight;
        bottomCenter = topCenter;
        topLeft = topCenter - 4;
        midLeft = topLeft;
        bottomLeft = midLeft;
        outputBytes[3] = ComputeMagnitude(topLeft, topCenter, topRight, midLeft, midRight, bottomLeft, bottomCenter, bottomRight);
        *dest = outputPixel;
    }

    /// <summary>
    /// Reads only byte 3 of each neighbour, combines the bytes into two weighted differences, and
    /// maps their squared sum to a byte through two lookup tables.
    /// </summary>
    private static byte ComputeMagnitude(byte* topLeft, byte* topCenter, byte* topRight, byte* midLeft, byte* midRight, byte* bottomLeft, byte* bottomCenter, byte* bottomRight)
    {
        int gradientY, gradientX, sign;
        uint sumOfSquares;

        // (v<<1)+v is 3v and (v<<3)+v is 9v, so the upper row counts with weights 3, 9, 3 negated
        // and the lower row with 3, 9, 3 added. The middle row does not affect gradientY.
        gradientY = -((topLeft[3] << 1) + topLeft[3]);
        gradientY += -((topCenter[3] << 3) + topCenter[3]);
        gradientY += -((topRight[3] << 1) + topRight[3]);
        gradientY += (bottomLeft[3] << 1) + bottomLeft[3];
        gradientY += (bottomCenter[3] << 3) + bottomCenter[3];
        gradientY += (bottomRight[3] << 1) + bottomRight[3];

        // The left column adds 3, 9, 3 and the right column subtracts them. The centre column has
        // no effect on gradientX.
        gradientX = (topLeft[3] << 1) + topLeft[3];
        gradientX += -((topRight[3] << 1) + topRight[3]);
        gradientX += (midLeft[3] << 3) + midLeft[3];
        gradientX += -((midRight[3] << 3) + midRight[3]);
        gradientX += (bottomLeft[3] << 1) + bottomLeft[3];
        gradientX += -((bottomRight[3] << 1) + bottomRight[3]);

        // Subtraction binds tighter than shift, so this is a shift by 31. That makes sign -1 for a
        // negative value and 0 otherwise, giving the absolute value without a branch. For example,
        // -5 gives sign -1 and selects -(-5) = 5. Each result then lies in 0 to 3825, which is
        // 15*255.
        sign = gradientY >> 32 - 1; gradientY = (sign & -gradientY) | (~sign & gradientY);
        sign = gradientX >> 32 - 1; gradientX = (sign & -gradientX) | (~sign & gradientX);

        // Each absolute gradient, 0 to 3825, is used directly as an index into SquareTable.
        sumOfSquares = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
        // sign is -1 when the sum is below 65535 and 0 otherwise. The mask keeps the sum in the
        // first case and substitutes 65535 in the second, so the index into SqrtByteTable never
        // exceeds 65535.
        sign = ((int)sumOfSquares - 65535) >> (32 - 1);
        sumOfSquares = (uint)(~sign & 65535) | ((uint)sign & sumOfSquares);
        return ImageLookupTables.SqrtByteTable[(int)sumOfSquares];
    }
}
