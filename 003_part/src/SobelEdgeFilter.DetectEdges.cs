internal sealed partial class SobelEdgeFilter {
    /// <summary>
    /// Fills every destination pixel once from a row-major source of width*height packed 32-bit
    /// pixels: first the interior, then the left and right columns, then the top and bottom rows,
    /// then the corners. Border pixels reuse the same kernel by clamping: a missing neighbour row
    /// or column is replaced by the nearest one, by passing the same row pointer or column index
    /// twice. Both buffers must hold at least width*height values.
    /// </summary>
    private static unsafe void DetectEdges(int width, int height, uint* source, uint* destination) {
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
        // Only the interior has a full 3x3 neighbourhood, which exists only when both sides are at
        // least 3.
        if (width >= 3 && height >= 3) {
            for (int row = 1; row < height - 1; row++) {
                uint* top = source + (row - 1) * width;
                uint* middle = top + width;
                uint* bottom = middle + width;
                uint* output = destination + row * width;
                for (int column = 1; column < width - 1; column++) {
                    output[column] = FilterPixel6(top, middle, bottom, column - 1, column, column + 1);
                }
            }
        }
        // With width 1, the left and right neighbours both clamp to column 0, so the horizontal
        // gradient is zero and only the vertical one counts.
        if (height >= 3) {
            if (width >= 2) {
                for (int row = 1; row < height - 1; row++) {
                    uint* top = source + (row - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[row * width] = FilterPixel6(top, middle, bottom, 0, 0, 1);
                }
                for (int row = 1; row < height - 1; row++) {
                    uint* top = source + (row - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[row * width + width - 1] = FilterPixel6(top, middle, bottom, width - 2, width - 1, width - 1);
                }
            }
            else {
                for (int row = 1; row < height - 1; row++) {
                    uint* top = source + (row - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[row * width] = FilterPixel6(top, middle, bottom, 0, 0, 0);
                }
            }
        }
        // The top row repeats row 0 as the row above it, and the bottom row repeats the last row
        // as the row below it. With a single row, all three row pointers are the same, so the
        // vertical gradient vanishes.
        if (width >= 3) {
            if (height >= 2) {
                uint* first = source;
                uint* second = source + width;
                for (int column = 1; column < width - 1; column++) {
                    destination[column] = FilterPixel6(first, first, second, column - 1, column, column + 1);
                }
                uint* beforeLast = source + (height - 2) * width;
                uint* last = beforeLast + width;
                uint* output = destination + (height - 1) * width;
                for (int column = 1; column < width - 1; column++) {
                    output[column] = FilterPixel6(beforeLast, last, last, column - 1, column, column + 1);
                }
            }
            else {
                for (int column = 1; column < width - 1; column++) {
                    destination[column] = FilterPixel6(source, source, source, column - 1, column, column + 1);
                }
            }
        }
        if (width >= 2 && height >= 2) {
            uint* second = source + width;
            destination[0] = FilterPixel6(source, source, second, 0, 0, 1);
            destination[width - 1] = FilterPixel6(source, source, second, width - 2, width - 1, width - 1);
            uint* beforeLast = source + (height - 2) * width;
            uint* last = beforeLast + width;
            uint* output = destination + (height - 1) * width;
            output[0] = FilterPixel6(beforeLast, last, last, 0, 0, 1);
            output[width - 1] = FilterPixel6(beforeLast, last, last, width - 2, width - 1, width - 1);
            return;
        }
        if (width == 1 && height == 1) {
            destination[0] = FilterPixel6(source, source, source, 0, 0, 0);
            return;
        }
        // With width 1, rows are adjacent uints, so source + k is row k. Height is at least 2 here
        // because the 1x1 case has already returned.
        if (width == 1) {
            destination[0] = FilterPixel6(source, source, source + 1, 0, 0, 0);
            destination[height - 1] = FilterPixel6(source + height - 2, source + height - 1, source + height - 1, 0, 0, 0);
            return;
        }
        // The only case left is a single row at least 2 wide.
        destination[0] = FilterPixel6(source, source, source, 0, 0, 1);
        destination[width - 1] = FilterPixel6(source, source, source, width - 2, width - 1, width - 1);
    }

    /// <summary>
    /// Computes one output pixel, byte by byte, from the eight neighbours of (middleRow, center).
    /// The centre pixel itself is never read. Column indices are offsets within each row pointer,
    /// which lets callers clamp at the borders.
    /// </summary>
    private static unsafe uint FilterPixel6(uint* topRow, uint* middleRow, uint* bottomRow, int left, int center, int right) {
        uint result = 0u;
        byte* resultBytes = (byte*)&result;
        byte* topLeft = (byte*)(topRow + left);
        byte* topCenter = (byte*)(topRow + center);
        byte* topRight = (byte*)(topRow + right);
        byte* middleLeft = (byte*)(middleRow + left);
        byte* middleRight = (byte*)(middleRow + right);
        byte* bottomLeft = (byte*)(bottomRow + left);
        byte* bottomCenter = (byte*)(bottomRow + center);
        byte* bottomRight = (byte*)(bottomRow + right);
        for (int channel = 0; channel < 4; channel++) {
            // vertical is the bottom row minus the top row with weights 1,3,1, since (x<<1)+x is
            // 3x. horizontal is the left column minus the right column with the same weights. Each
            // lies in -1275..1275 (5*255). Example: a top row of 10 and a bottom row of 40 give
            // vertical = -(10+30+10)+(40+120+40) = 150.
            int vertical = -topLeft[channel] + -((topCenter[channel] << 1) + topCenter[channel]) + -topRight[channel] + bottomLeft[channel] + ((bottomCenter[channel] << 1) + bottomCenter[channel]) + bottomRight[channel];
            int horizontal = topLeft[channel] + -topRight[channel] + ((middleLeft[channel] << 1) + middleLeft[channel]) + -((middleRight[channel] << 1) + middleRight[channel]) + bottomLeft[channel] + -bottomRight[channel];
            // Branch-free absolute value: sign is -1 for negatives and 0 otherwise, which selects
            // -v or v. This keeps the table indices in 0..1275.
            int sign = vertical >> 31;
            vertical = sign & -vertical | ~sign & vertical;
            sign = horizontal >> 31;
            horizontal = sign & -horizontal | ~sign & horizontal;
            uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
            // Clamps the sum to 65535. sign is -1 while magnitude is below 65535, which keeps it;
            // otherwise sign is 0, which gives 65535. SqrtByteTable is therefore indexed over
            // 0..65535.
            sign = (int)magnitude - 65535 >> 31;
            magnitude = (uint)(~sign & 65535) | (uint)sign & magnitude;
            // Bytes are written in the same memory order they were read from the neighbours, so
            // the channel layout carries over whatever the machine's byte order.
            resultBytes[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
        }
        return result;
    }
}
