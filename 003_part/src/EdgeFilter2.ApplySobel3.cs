internal sealed partial class EdgeFilter2
{
    /// <summary>
    /// Each pixel is four bytes, so rows are read as bytes and results are written as whole uint
    /// values. Edge pixels reuse their own row or column in place of a missing neighbour, so every
    /// output pixel gets a value, even for 1x1, Nx1 and 1xN images.
    /// </summary>
    private static unsafe void ApplySobel3(int width, int height, uint* input01_data, uint* output01_data)
    {
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (input01_data == null)
        {
            throw new InvalidArgumentException();
        }
        if (output01_data == null)
        {
            throw new InvalidArgumentException();
        }
        byte* input = (byte*)input01_data;
        // Row length in bytes; for example, width 10 gives a stride of 40.
        int stride = width << 2;
        // Interior pixels have real neighbours on all sides; border pixels are filled by the
        // blocks below.
        if (width >= 3 && height >= 3)
        {
            for (int i = 1; i < height - 1; i++)
            {
                byte* row0 = input + (i - 1) * stride;
                byte* row1 = row0 + stride;
                byte* row2 = row1 + stride;
                for (int j = 1; j < width - 1; j++)
                {
                    output01_data[i * width + j] = ComputeSobel3Pixel(row0, row1, row2, j - 1, j, j + 1);
                }
            }
        }
        if (height >= 3)
        {
            if (width >= 2)
            {
                for (int k = 1; k < height - 1; k++)
                {
                    byte* row0 = input + (k - 1) * stride;
                    byte* row1 = row0 + stride;
                    byte* row2 = row1 + stride;
                    // The left column has no column -1, so column 0 stands in for the left
                    // neighbour.
                    output01_data[k * width] = ComputeSobel3Pixel(row0, row1, row2, 0, 0, 1);
                }
                for (int l = 1; l < height - 1; l++)
                {
                    byte* row0 = input + (l - 1) * stride;
                    byte* row1 = row0 + stride;
                    byte* row2 = row1 + stride;
                    // The right column repeats width-1 as its right neighbour.
                    output01_data[l * width + width - 1] = ComputeSobel3Pixel(row0, row1, row2, width - 2, width - 1, width - 1);
                }
            }
            else
            {
                // With width 1, all three column indices are 0, so the left and right taps cancel
                // and the horizontal gradient is always zero.
                for (int m = 1; m < height - 1; m++)
                {
                    byte* row0 = input + (m - 1) * stride;
                    byte* row1 = row0 + stride;
                    byte* row2 = row1 + stride;
                    output01_data[m] = ComputeSobel3Pixel(row0, row1, row2, 0, 0, 0);
                }
            }
        }
        if (width >= 3)
        {
            if (height >= 2)
            {
                byte* firstRow = input;
                byte* secondRow = input + stride;
                for (int n = 1; n < width - 1; n++)
                {
                    // The top row has no row above, so the first row is passed as both the upper
                    // and middle rows.
                    output01_data[n] = ComputeSobel3Pixel(firstRow, firstRow, secondRow, n - 1, n, n + 1);
                }
                byte* beforeLastRow = input + (height - 2) * stride;
                byte* lastRow = beforeLastRow + stride;
                for (int num6 = 1; num6 < width - 1; num6++)
                {
                    // The bottom row repeats the last row as its lower neighbour.
                    output01_data[(height - 1) * width + num6] = ComputeSobel3Pixel(beforeLastRow, lastRow, lastRow, num6 - 1, num6, num6 + 1);
                }
            }
            else
            {
                // With height 1, all three rows are the same, so the vertical gradient is zero and
                // only horizontal change counts.
                for (int num7 = 1; num7 < width - 1; num7++)
                {
                    output01_data[num7] = ComputeSobel3Pixel(input, input, input, num7 - 1, num7, num7 + 1);
                }
            }
        }
        // The four corners clamp both rows and columns. The early return keeps the small-image
        // cases below from overwriting them.
        if (width >= 2 && height >= 2)
        {
            byte* firstRow = input;
            byte* secondRow = input + stride;
            byte* beforeLastRow = input + (height - 2) * stride;
            byte* lastRow = beforeLastRow + stride;
            output01_data[0] = ComputeSobel3Pixel(firstRow, firstRow, secondRow, 0, 0, 1);
            output01_data[width - 1] = ComputeSobel3Pixel(firstRow, firstRow, secondRow, width - 2, width - 1, width - 1);
            output01_data[height * width - width] = ComputeSobel3Pixel(beforeLastRow, lastRow, lastRow, 0, 0, 1);
            output01_data[height * width - 1] = ComputeSobel3Pixel(beforeLastRow, lastRow, lastRow, width - 2, width - 1, width - 1);
            return;
        }
        // In a single pixel, every neighbour is the pixel itself, so both gradients are zero.
        if (width == 1 && height == 1)
        {
            output01_data[0] = ComputeSobel3Pixel(input, input, input, 0, 0, 0);
            return;
        }
        // Here height is at least 2, so only the top and bottom pixels remain. The middle ones
        // were written by the width-1 loop above.
        if (width == 1)
        {
            byte* firstRow = input;
            byte* secondRow = input + stride;
            byte* beforeLastRow = input + (height - 2) * stride;
            byte* lastRow = beforeLastRow + stride;
            output01_data[0] = ComputeSobel3Pixel(firstRow, firstRow, secondRow, 0, 0, 0);
            output01_data[width * height - width] = ComputeSobel3Pixel(beforeLastRow, lastRow, lastRow, 0, 0, 0);
            return;
        }
        // Only height 1 with width of at least 2 reaches this point, so the row's two end pixels
        // are filled here.
        output01_data[0] = ComputeSobel3Pixel(input, input, input, 0, 0, 1);
        output01_data[width - 1] = ComputeSobel3Pixel(input, input, input, width - 2, width - 1, width - 1);
    }

    private static unsafe uint ComputeSobel3Pixel(byte* row0, byte* row1, byte* row2, int col0, int col1, int col2)
    {
        uint result = 0u;
        // The channel bytes are written in place through this pointer, in the uint's memory order.
        byte* channels = (byte*)(&result);
        byte* topLeft = row0 + (col0 << 2);
        byte* top = row0 + (col1 << 2);
        byte* topRight = row0 + (col2 << 2);
        byte* left = row1 + (col0 << 2);
        byte* right = row1 + (col2 << 2);
        byte* bottomLeft = row2 + (col0 << 2);
        byte* bottom = row2 + (col1 << 2);
        byte* bottomRight = row2 + (col2 << 2);
        for (int c = 0; c < 4; c++)
        {
            // The centre pixel row1[col1] is never read because its weight is zero in both
            // kernels. Each gradient has weights 3, 24 and 3, so its magnitude is at most 30 * 255
            // = 7650. For example, a black top row over a white bottom row gives vertical = 7650.
            int vertical = -3 * topLeft[c] - 24 * top[c] - 3 * topRight[c] + 3 * bottomLeft[c] + 24 * bottom[c] + 3 * bottomRight[c];
            int horizontal = 3 * topLeft[c] - 3 * topRight[c] + 24 * left[c] - 24 * right[c] + 3 * bottomLeft[c] - 3 * bottomRight[c];
            // The absolute values keep the SquareTable index non-negative. The sign is not needed
            // because the value is squared.
            if (vertical < 0)
            {
                vertical = -vertical;
            }
            if (horizontal < 0)
            {
                horizontal = -horizontal;
            }
            uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
            // The cap keeps the SqrtByteTable index within 0..65535 when both gradients are large.
            if (sum > 65535u)
            {
                sum = 65535u;
            }
            channels[c] = ImageLookupTables.SqrtByteTable[(int)sum];
        }
        return result;
    }
}
