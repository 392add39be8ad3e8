internal sealed partial class SobelEdgeFilter
{
    private static unsafe void ApplySobelFilter2(int width, int height, uint* source, uint* destination)
    {
        // Every argument is checked before anything is written, so a rejected call leaves
        // destination untouched. Later code reads source and writes destination at indexes up to
        // width * height - 1.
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

        if (width >= 3 && height >= 3)
        {
            // Interior pass: target starts at row 1, column 1, and top, middle and bottom point at
            // the left end of the three rows of its 3x3 window.
            uint* target = destination + width + 1;
            uint* top = source;
            uint* middle = top + width;
            uint* bottom = middle + width;
            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    *target = ComputeEdgePixel(top, top + 1, top + 2, middle, middle + 2, bottom, bottom + 1, bottom + 2);
                    target++;
                    top++;
                    middle++;
                    bottom++;
                }

                // After width - 2 pixels the pointers stop two short of the next row. For example,
                // with width 5 top moves from column 0 to column 3, and adding 2 reaches column 0
                // of the next row.
                target += 2;
                top += 2;
                middle += 2;
                bottom += 2;
            }
        }

        // Left and right columns, without corners: a neighbour outside the image is replaced by
        // the edge pixel beside it, which clamps the window to the border.
        if (height >= 3)
        {
            if (width >= 2)
            {
                for (int y = 0; y < height - 2; y++)
                {
                    uint* top = source + y * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[(y + 1) * width] = ComputeEdgePixel(top, top, top + 1, middle, middle + 1, bottom, bottom, bottom + 1);
                }

                for (int y = 0; y < height - 2; y++)
                {
                    uint* top = source + y * width + width - 1;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[(y + 2) * width - 1] = ComputeEdgePixel(top - 1, top, top, middle - 1, middle, bottom - 1, bottom, bottom);
                }
            }
            else
            {
                // With width 1 every horizontal neighbour is the same column, so gradientX cancels
                // to zero and only the vertical change counts.
                for (int y = 0; y < height - 2; y++)
                {
                    uint* top = source + y;
                    uint* middle = top + 1;
                    uint* bottom = middle + 1;
                    destination[y + 1] = ComputeEdgePixel(top, top, top, middle, middle, bottom, bottom, bottom);
                }
            }
        }

        // Top and bottom rows, without corners: the missing row outside the image is replaced by
        // the edge row itself.
        if (width >= 3)
        {
            if (height >= 2)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    uint* top = source + x;
                    uint* bottom = top + width;
                    destination[x + 1] = ComputeEdgePixel(top, top + 1, top + 2, top, top + 2, bottom, bottom + 1, bottom + 2);
                }

                for (int x = 0; x < width - 2; x++)
                {
                    // This points at row height - 2. For example, width 4 and height 3 give 12 - 8
                    // = 4, the start of row 1.
                    uint* top = source + width * height - (width << 1) + x;
                    uint* bottom = top + width;
                    destination[width * height - width + 1 + x] = ComputeEdgePixel(top, top + 1, top + 2, bottom, bottom + 2, bottom, bottom + 1, bottom + 2);
                }
            }
            else
            {
                // With height 1 the top and bottom neighbours are the same row, so gradientY is
                // zero.
                for (int x = 0; x < width - 2; x++)
                {
                    uint* row = source + x;
                    destination[x + 1] = ComputeEdgePixel(row, row + 1, row + 2, row, row + 2, row, row + 1, row + 2);
                }
            }
        }

        // Corners come last. When width and height are both at least 2 this fills the four corners
        // and returns. The cases below are 1x1, a single column or a single row, and each fills
        // only its end pixels, because the loops above already wrote the middles.
        if (width >= 2 && height >= 2)
        {
            uint* first = source;
            uint* below = first + width;
            destination[0] = ComputeEdgePixel(first, first, first + 1, first, first + 1, below, below, below + 1);

            uint* topRight = source + width - 1;
            uint* belowRight = topRight + width;
            destination[width - 1] = ComputeEdgePixel(topRight - 1, topRight, topRight, topRight - 1, topRight, belowRight - 1, belowRight, belowRight);

            uint* aboveLeft = source + width * height - (width << 1);
            uint* bottomLeft = aboveLeft + width;
            destination[width * height - width] = ComputeEdgePixel(aboveLeft, aboveLeft, aboveLeft + 1, bottomLeft, bottomLeft + 1, bottomLeft, bottomLeft, bottomLeft + 1);

            uint* aboveRight = source + width * height - width - 1;
            uint* bottomRight = aboveRight + width;
            destination[width * height - 1] = ComputeEdgePixel(aboveRight - 1, aboveRight, aboveRight, bottomRight - 1, bottomRight, bottomRight - 1, bottomRight, bottomRight);
            return;
        }

        if (width == 1 && height == 1)
        {
            destination[0] = ComputeEdgePixel(source, source, source, source, source, source, source, source);
            return;
        }

        // Height is at least 2 here, because the 1x1 case has already returned.
        if (width == 1)
        {
            uint* first = source;
            uint* below = first + 1;
            destination[0] = ComputeEdgePixel(first, first, first, first, first, below, below, below);

            uint* above = source + height - 2;
            uint* last = above + 1;
            destination[height - 1] = ComputeEdgePixel(above, above, above, last, last, last, last, last);
            return;
        }

        // Only a single row of width 2 or more reaches this point.
        uint* left = source;
        destination[0] = ComputeEdgePixel(left, left, left + 1, left, left + 1, left, left, left + 1);

        uint* right = source + width - 1;
        destination[width - 1] = ComputeEdgePixel(right - 1, right, right, right - 1, right, right - 1, right, right);
    }

    /// <summary>
    /// Each uint is treated as four independent byte channels in memory order. Each output byte is
    /// written to the same byte position it was read from.
    /// </summary>
    private static unsafe uint ComputeEdgePixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
    {
        uint result = 0u;
        byte* resultBytes = (byte*)&result;
        for (int channel = 0; channel < 4; channel++)
        {
            int topLeftValue = ((byte*)topLeft)[channel];
            int topValue = ((byte*)top)[channel];
            int topRightValue = ((byte*)topRight)[channel];
            int leftValue = ((byte*)left)[channel];
            int rightValue = ((byte*)right)[channel];
            int bottomLeftValue = ((byte*)bottomLeft)[channel];
            int bottomValue = ((byte*)bottom)[channel];
            int bottomRightValue = ((byte*)bottomRight)[channel];

            // The weights are 3 and 15, so after taking the absolute value each gradient is at
            // most 21 * 255 = 5355. That is the largest index used in SquareTable.
            int gradientY = -(topLeftValue * 3) - (topValue * 15) - (topRightValue * 3) + (bottomLeftValue * 3) + (bottomValue * 15) + (bottomRightValue * 3);
            int gradientX = (topLeftValue * 3) - (topRightValue * 3) + (leftValue * 15) - (rightValue * 15) + (bottomLeftValue * 3) - (bottomRightValue * 3);
            if (gradientY < 0)
            {
                gradientY = -gradientY;
            }

            if (gradientX < 0)
            {
                gradientX = -gradientX;
            }

            uint magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
            // The clamp keeps the index into SqrtByteTable within 0 to 65535.
            if (magnitude > 65535u)
            {
                magnitude = 65535u;
            }

            resultBytes[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
        }

        return result;
    }
}
