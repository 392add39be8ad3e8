/*
 * Runs an edge-detection filter over a width-by-height image of 32-bit pixels and writes one
 * output pixel per input pixel. ApplySobel3 checks its arguments, then visits the interior, the
 * edge rows and columns, and the corners, calling ApplySobel3AtPixel once for each pixel. That
 * method reads the eight neighbours, clamped to the image, and treats each pixel as four byte
 * channels. For each channel it computes a straight and a diagonal gradient pair and keeps the
 * larger magnitude. Magnitudes come from ImageLookupTables via Sobel3GradientMagnitude.
 */
using global::System;

internal sealed unsafe partial class SobelFilter
{
    private unsafe static void ApplySobel3(int width, int height, uint* source, uint* destination)
    {
        // Width and height must be at least 1, because the corner at (0,0) below is processed
        // without a guard.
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

        // Interior pixels.
        if (width >= 3 && height >= 3)
        {
            // Interior pixels have all eight neighbours in range, so clamping in
            // ApplySobel3AtPixel changes nothing here.
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    ApplySobel3AtPixel(width, height, x, y, source, destination);
                }
            }
        }

        // Left and right columns without the corners.
        if (height >= 3)
        {
            for (int y = 1; y < height - 1; y++)
            {
                ApplySobel3AtPixel(width, height, 0, y, source, destination);
            }
            // With width 1 the right column is the left column already written, so this guard
            // prevents writing it twice.
            if (width >= 2)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    ApplySobel3AtPixel(width, height, width - 1, y, source, destination);
                }
            }
        }

        // Top and bottom rows without the corners.
        if (width >= 3)
        {
            for (int x = 1; x < width - 1; x++)
            {
                ApplySobel3AtPixel(width, height, x, 0, source, destination);
            }
            if (height >= 2)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    ApplySobel3AtPixel(width, height, x, height - 1, source, destination);
                }
            }
        }

        // Corners.
        ApplySobel3AtPixel(width, height, 0, 0, source, destination);
        // These guards skip corners that coincide with one already done; for a 1x1 image only the
        // (0,0) call runs.
        if (width >= 2)
        {
            ApplySobel3AtPixel(width, height, width - 1, 0, source, destination);
        }
        if (height >= 2)
        {
            ApplySobel3AtPixel(width, height, 0, height - 1, source, destination);
        }
        if (width >= 2 && height >= 2)
        {
            ApplySobel3AtPixel(width, height, width - 1, height - 1, source, destination);
        }
    }

    private unsafe static void ApplySobel3AtPixel(int width, int height, int x, int y, uint* source, uint* destination)
    {
        // Out-of-range neighbours are clamped to the border, repeating edge pixels; for example,
        // width 5 and x 4 gives right 4, so the right neighbour is the pixel itself.
        int left = x > 0 ? x - 1 : 0;
        int right = x < width - 1 ? x + 1 : width - 1;
        int top = y > 0 ? y - 1 : 0;
        int bottom = y < height - 1 ? y + 1 : height - 1;

        // The centre pixel is never read, and each neighbour is viewed as four bytes in memory
        // order.
        byte* topLeft = (byte*)(source + top * width + left);
        byte* topCenter = (byte*)(source + top * width + x);
        byte* topRight = (byte*)(source + top * width + right);
        byte* middleLeft = (byte*)(source + y * width + left);
        byte* middleRight = (byte*)(source + y * width + right);
        byte* bottomLeft = (byte*)(source + bottom * width + left);
        byte* bottomCenter = (byte*)(source + bottom * width + x);
        byte* bottomRight = (byte*)(source + bottom * width + right);

        uint result = 0u;
        byte* output = (byte*)(&result);
        for (int channel = 0; channel < 4; channel++)
        {
            int tl = topLeft[channel];
            int tc = topCenter[channel];
            int tr = topRight[channel];
            int ml = middleLeft[channel];
            int mr = middleRight[channel];
            int bl = bottomLeft[channel];
            int bc = bottomCenter[channel];
            int br = bottomRight[channel];

            // The straight pair is a bottom-minus-top difference and a left-minus-right
            // difference, weighted 3, 11, 3. On a flat area every term cancels; all values 100
            // give 0.
            byte straight = Sobel3GradientMagnitude(
                -3 * tl - 11 * tc - 3 * tr + 3 * bl + 11 * bc + 3 * br,
                3 * tl - 3 * tr + 11 * ml - 11 * mr + 3 * bl - 3 * br);
            // The diagonal pair uses the same weights turned along the two diagonals.
            byte diagonal = Sobel3GradientMagnitude(
                -11 * tl - 3 * tc - 3 * ml + 3 * mr + 3 * bc + 11 * br,
                -3 * tc - 11 * tr + 3 * ml - 3 * mr + 11 * bl + 3 * bc);

            output[channel] = straight < diagonal ? diagonal : straight;
        }
        destination[y * width + x] = result;
    }

    private static byte Sobel3GradientMagnitude(int gradientA, int gradientB)
    {
        // Taking absolute values keeps the table index non-negative; the largest possible
        // magnitude is 17 * 255 = 4335.
        if (gradientA < 0)
        {
            gradientA = -gradientA;
        }
        if (gradientB < 0)
        {
            gradientB = -gradientB;
        }
        uint sum = ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB];
        // The cap keeps the index into SqrtByteTable at most 65535.
        if (sum > 65535u)
        {
            sum = 65535u;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
