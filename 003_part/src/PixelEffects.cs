/*
 * Applies per-pixel mask operations to 32-bit pixel buffers reached through raw pointers, mostly
 * treating each image as gray: the routines read the first byte in memory of each pixel, compute a
 * new value, copy it into the second and third bytes and set the fourth to 255, which on a
 * little-endian machine is the same top byte that the 0xFF000000 constant fills. Each method
 * checks its sizes and pointers, throwing InvalidArgumentException, then walks width*height pixels
 * in row-major order and writes into destination (or the single pixels buffer) in place.
 * Comparisons are branch-free: for byte-sized ints a and b, (a - b) >> 31 is -1 (all ones) when a
 * < b and 0 otherwise, and (~mask & x) | (mask & y) then picks x or y. The weighted blends read
 * rows of ImageLookupTables.ScaleTable, and the two neighborhood passes look 3x3 sums up in
 * ImageLookupTables.Step9Table, first storing each lookup in the second byte of the destination
 * pixel and then merging it with source in a second loop.
 */
using System.Drawing.Imaging;

/// <summary>
/// Holds only static methods and no fields, so each call works on the buffers and arguments it is
/// given plus the lookup tables. No pointer carries a length: each buffer must hold at least
/// width*height 32-bit pixels, laid out row after row with no padding between rows.
/// </summary>
internal sealed unsafe class PixelEffects
{
    /// <summary>
    /// Blends source into destination with weight level in 0..1024: the source's first byte is
    /// scaled by ScaleTable row level and the destination's by row 1024-level, and the clamped sum
    /// becomes an opaque gray pixel. Destination pixels whose low 24 bits are zero come out as
    /// 0xFF000000 in the level-0 and weighted paths, so black areas of the destination survive the
    /// blend; source is only read.
    /// </summary>
    internal static unsafe void BlendLayers(int width, int height, uint* source, uint* destination, uint level)
    {
        int pixelCount = 0, mask = 0, value = 0;
        uint colorBits = 0, sourcePixel = 0, destinationPixel = 0;
        // These point into the local pixel copies, not into the images, so per-byte edits stay
        // private until the finished pixel is stored back.
        byte* sourceBytes = null, destinationBytes = null;
        uint* sourcePointer = null, destinationPointer = null;
        double* sourceWeights = null, destinationWeights = null;

        // All checks run before any pixel is touched, so a rejected call leaves destination
        // unchanged.
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (source == null)
        {
            throw new InvalidArgumentException();
        }

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        // level is unsigned, so a value above 1024 would make 1024 - level wrap to a huge row
        // offset into ScaleTable; rejecting it keeps both row indices within 0..1024.
        if (level > 1024)
        {
            throw new InvalidArgumentException();
        }

        if (level == 1024) // Full level, nothing to do...
        {
            return;
        }
        else if (level == 0)
        {
            // With level 0 nothing is blended: each destination pixel with nonzero low 24 bits is
            // replaced by the whole source pixel, alpha included, and each one with zero low 24
            // bits becomes 0xFF000000.
            pixelCount = width * height;
            sourcePointer = source;
            destinationPointer = destination;
            for (int index = 0; index < pixelCount; index++)
            {
                // Subtracting 1 underflows to 0xFFFFFFFF only when the low 24 bits are all zero;
                // read as int that is -1, and the arithmetic shift spreads the sign so mask is all
                // ones. Any nonzero color gives at most 0x00FFFFFE, a positive int, so mask is 0.
                // Example: 0x12000000 has zero color bits and gives mask -1; 0x00000001 gives mask
                // 0.
                colorBits = (*destinationPointer & 0x00FFFFFF) - 1;
                mask = (int)colorBits >> 31;

                // Copy back to destination image.
                *destinationPointer = ((uint)~mask & *sourcePointer) | ((uint)mask & 0xFF000000);

                sourcePointer++;
                destinationPointer++;
            }
            return;
        }

        // Weighted path, reached only for levels 1 through 1023.
        pixelCount = width * height;
        // The byte views alias sourcePixel and destinationPixel, so loading a pixel into the local
        // makes its bytes readable one at a time, and writing through destinationBytes edits the
        // local before it is stored.
        sourceBytes = (byte*)(&sourcePixel);
        destinationBytes = (byte*)(&destinationPixel);
        sourcePointer = source;
        destinationPointer = destination;

        // Each ScaleTable row is 256 doubles indexed by a byte value, and pointer arithmetic on
        // double* counts elements, so level << 8 is the start of row level. Example: level 256
        // gives source offset 65536 and destination offset 768 << 8 = 196608. Rows 1 through 1023
        // are reached here, so the table must span at least 1024 rows of 256 entries.
        sourceWeights = ImageLookupTables.ScaleTable + (level << 8);
        destinationWeights = ImageLookupTables.ScaleTable + ((1024 - level) << 8);

        for (int index = 0; index < pixelCount; index++)
        {
            sourcePixel = *sourcePointer;
            destinationPixel = *destinationPointer;

            // Kept before the bytes of destinationPixel are overwritten, because the black test
            // further down must see the destination's original color.
            colorBits = destinationPixel & 0x00FFFFFF;

            // Only the first byte of each pixel is weighted; the sum of the two doubles is
            // truncated toward zero by the int cast.
            value = (int)((sourceWeights[*sourceBytes] + destinationWeights[*destinationBytes]));
            // mask is -1 when value is below 255, letting value through, and 0 otherwise, which
            // writes 255. Example: 300 gives mask 0 and stores 255; 100 gives mask -1 and stores
            // 100. Only the upper bound is handled here.
            mask = ((value - 255) >> 31);
            *destinationBytes = (byte)(((~mask) & 255) | (mask & value));

            // Clamp and copy back to destination image
            *(destinationBytes + 1) = (byte)(*destinationBytes);
            *(destinationBytes + 2) = (byte)(*destinationBytes);
            *(destinationBytes + 3) = (byte)(255);

            // Same zero-color test as the level-0 path, applied to the saved destination color:
            // mask is all ones only when those 24 bits were zero.
            mask = (int)colorBits - 1;
            mask = mask >> 31;

            // With mask all ones the blended pixel is cleared and then 0xFF000000 is added; with
            // mask 0 the blend is kept and 0 is added. Because the cleared pixel has no bits set,
            // the addition acts like a bitwise OR.
            destinationPixel = (((uint)~mask) & destinationPixel);
            destinationPixel = destinationPixel + (((uint)mask) & 0xFF000000);

            *destinationPointer = destinationPixel;

            sourcePointer++;
            destinationPointer++;
        }
    }

    /// <summary>
    /// Same weighted gray blend as BlendLayers, with source weighted by row level and destination
    /// by row 1024-level, but the black test looks at the source: wherever the source's low 24 bits
    /// are zero the result is 0xFF000000, except at level 0. The endpoints act the other way round
    /// too: level 0 copies source over destination and level 1024 keeps destination.
    /// </summary>
    internal static unsafe void CompositeLayers(int width, int height, uint* source, uint* destination, uint level)
    {
        int pixelCount = 0, mask = 0, value = 0;
        uint colorBits = 0, sourcePixel = 0, destinationPixel = 0;
        byte* sourceBytes = null, destinationBytes = null;
        uint* sourcePointer = null, destinationPointer = null;
        double* sourceWeights = null, destinationWeights = null;


        // Checks come first, so invalid arguments throw before destination is written.
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (source == null)
        {
            throw new InvalidArgumentException();
        }

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        // Bounds level for the same reason as in BlendLayers: 1024 - level is unsigned and must
        // not wrap.
        if (level > 1024)
        {
            throw new InvalidArgumentException();
        }

        if (level == 0)   // Zero, just copy...
        {
            // Whole pixels are copied, alpha included, with no gray conversion and no black test.
            pixelCount = width * height;
            sourcePointer = source;
            destinationPointer = destination;
            for (int index = 0; index < pixelCount; index++)
            {
                *destinationPointer = *sourcePointer; // Copy back to destination image.
                sourcePointer++;
                destinationPointer++;
            }
            return;
        }
        else if (level == 1024)
        {
            // At level 1024 destination pixels are kept as they are, except where the source
            // pixel's low 24 bits are zero; those become 0xFF000000.
            pixelCount = width * height;
            sourcePointer = source;
            destinationPointer = destination;
            for (int index = 0; index < pixelCount; index++)
            {
                // The borrow from subtracting 1 makes mask all ones exactly when the source color
                // bits are zero, as in BlendLayers. Example: source 0xFF000000 gives mask -1, so
                // the destination pixel becomes 0xFF000000.
                colorBits = (*sourcePointer & 0x00FFFFFF) - 1;
                mask = (int)colorBits >> 31;

                // Copy back to destination image.
                *destinationPointer = ((uint)~mask & *destinationPointer) | ((uint)mask & 0xFF000000);

                sourcePointer++;
                destinationPointer++;
            }
            return;
        }

        // Weighted path for levels 1 through 1023, identical to BlendLayers apart from which pixel
        // feeds the black test.
        pixelCount = width * height;
        sourceBytes = (byte*)(&sourcePixel);
        destinationBytes = (byte*)(&destinationPixel);
        sourcePointer = source;
        destinationPointer = destination;

        // Row offsets into ScaleTable at 256 doubles per row; example: level 768 gives source
        // offset 196608 and destination offset 256 << 8 = 65536.
        sourceWeights = ImageLookupTables.ScaleTable + (level << 8);
        destinationWeights = ImageLookupTables.ScaleTable + ((1024 - level) << 8);

        for (int index = 0; index < pixelCount; index++)
        {
            sourcePixel = *sourcePointer;
            destinationPixel = *destinationPointer;

            // Here the saved color comes from the source pixel, so it is the source's black areas
            // that override the blend.
            colorBits = sourcePixel & 0x00FFFFFF;

            value = (int)((sourceWeights[*sourceBytes] + destinationWeights[*destinationBytes]));
            // Values of 255 and above are stored as 255; smaller values pass unchanged.
            mask = ((value - 255) >> 31);
            *destinationBytes = (byte)(((~mask) & 255) | (mask & value));

            // Clamp and copy back to destination image
            *(destinationBytes + 1) = (byte)(*destinationBytes);
            *(destinationBytes + 2) = (byte)(*destinationBytes);
            *(destinationBytes + 3) = (byte)(255);

            // mask is all ones only when the source's color bits were zero.
            mask = (int)colorBits - 1;
            mask = mask >> 31;

            // Replaces the blend with 0xFF000000 under an all-ones mask and leaves it otherwise;
            // the addition acts as OR because the cleared pixel is 0.
            destinationPixel = (((uint)~mask) & destinationPixel);
            destinationPixel = destinationPixel + (((uint)mask) & 0xFF000000);

            *destinationPointer = destinationPixel;

            sourcePointer++;
            destinationPointer++;
        }
    }


    /// <summary>
    /// Binarizes pixels in place on their first byte: exactly 255 becomes opaque white 0xFFFFFFFF,
    /// and anything lower becomes opaque black with its first three bytes 0, so only fully set mask
    /// values survive.
    /// </summary>
    internal static unsafe void BinarizeMaxMask(int width, int height, uint* pixels)
    {
        int pixelCount = 0, mask = 0;
        uint pixel = 0;
        byte* pixelBytes = null;

        uint* current = null;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }

        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        // pixelBytes aliases the local copy, so each byte of the loaded pixel can be replaced
        // before the pixel is written back.
        pixelBytes = (byte*)(&pixel);
        current = pixels;

        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            // (b - 255) >> 31 is -1 for each b below 255 and 0 for 255; writing ~mask as a byte
            // then gives 0 or 255. Example: 254 gives mask -1 and stores 0; 255 gives mask 0 and
            // stores 255.
            mask = (((*pixelBytes) - 255) >> 31);
            *pixelBytes = (byte)(~mask);

            // Clamp and copy back to destination image.
            *(pixelBytes + 1) = (byte)(*pixelBytes);
            *(pixelBytes + 2) = (byte)(*pixelBytes);
            *(pixelBytes + 3) = (byte)(255);
            *current = pixel;

            current++;
        }
    }

    /// <summary>
    /// Binarizes pixels in place on their first byte: 0 stays black and any nonzero value becomes
    /// white, with the value copied into the next two bytes and the fourth byte set to 255.
    /// </summary>
    internal static unsafe void BinarizeMinMask(int width, int height, uint* pixels)
    {
        int pixelCount = 0, mask = 0;
        uint pixel = 0;
        byte* pixelBytes = null;

        uint* current = null;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }

        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        pixelBytes = (byte*)(&pixel);
        current = pixels;

        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            // (b - 1) >> 31 is -1 only when b is 0, so ~mask gives 0 for b = 0 and 255 for b >= 1.
            // Example: 0 stays 0, while 1 and 200 both become 255.
            mask = (((*pixelBytes) - 1) >> 31);
            *pixelBytes = (byte)(~mask);

            // Clamp and copy back to destination image.
            *(pixelBytes + 1) = (byte)(*pixelBytes);
            *(pixelBytes + 2) = (byte)(*pixelBytes);
            *(pixelBytes + 3) = (byte)(255);
            *current = pixel;

            current++;
        }
    }

    /// <summary>
    /// Saturates first bytes at or above threshold to 255 and keeps lower ones, then makes each
    /// pixel gray and opaque; the fourth byte is overwritten rather than tested. threshold must lie
    /// in 0..255, and the two extremes take shortcuts.
    /// </summary>
    internal static unsafe void ApplyAlphaThreshold(int width, int height, uint* pixels, int threshold)
    {
        int pixelCount = 0, mask = 0;
        uint pixel = 0;
        byte* pixelBytes = null;
        uint* current = null;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if ((threshold < 0) || (threshold > 255))
        {
            throw new InvalidArgumentException();
        }

        // After the range check only 255 takes this branch. The return leaves each pixel
        // untouched, including bytes two to four, whereas running the loop would have rewritten
        // them as gray and fully opaque.
        if (threshold >= 255)   // Optimisation to exit early
        {
            return;
        }
        else if (threshold == 0)  // Optimisation to exit early
        {
            // Threshold 0: every byte is at least 0, so every pixel becomes 0xFFFFFFFF. All four
            // bytes are assigned inside the loop, which is why the pixel is never loaded from the
            // buffer.
            pixelCount = width * height;
            pixelBytes = (byte*)(&pixel);
            current = pixels;

            // Copy back to destination image.
            for (int index = 0; index < pixelCount; index++)
            {
                *pixelBytes = 255;
                *(pixelBytes + 1) = (byte)(*pixelBytes);
                *(pixelBytes + 2) = (byte)(*pixelBytes);
                *(pixelBytes + 3) = (byte)(255);
                *current = pixel;
                current++;
            }
            return;
        }

        pixelCount = width * height;
        pixelBytes = (byte*)(&pixel);
        current = pixels;


        // Copy back to destination image.
        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            // mask is -1 when the first byte is below threshold, keeping it, and 0 otherwise,
            // writing 255. Example with threshold 128: 200 becomes 255 and 90 stays 90.
            mask = (*pixelBytes - threshold) >> 31;

            // Clamp
            *pixelBytes = (byte)(((~mask) & 255) | (mask & *pixelBytes));
            *(pixelBytes + 1) = (byte)(*pixelBytes);
            *(pixelBytes + 2) = (byte)(*pixelBytes);
            *(pixelBytes + 3) = (byte)(255);
            *current = pixel;
            current++;
        }
    }

    /// <summary>
    /// Hard threshold on the first byte: values at or above threshold become opaque white, lower
    /// values opaque black, written back in place. threshold must lie in 0..255, and 0 makes the
    /// whole image white.
    /// </summary>
    internal static unsafe void ApplyAlphaThresholdInverted(int width, int height, uint* pixels, int threshold)
    {
        int pixelCount = 0, mask = 0;
        uint pixel = 0;
        byte* pixelBytes = null;
        uint* current = null;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }
        if ((threshold < 0) || (threshold > 255))
        {
            throw new InvalidArgumentException();
        }

        // Every byte satisfies b >= 0, so the loop below would also produce 0xFFFFFFFF everywhere;
        // this path writes it without reading the pixels.
        if (threshold == 0)   // Optimisation to prevent needless byte rewrites
        {
            pixelCount = width * height;
            pixelBytes = (byte*)(&pixel);
            current = pixels;
            for (int index = 0; index < pixelCount; index++)
            {
                *pixelBytes = 255;
                *(pixelBytes + 1) = (byte)(*pixelBytes);
                *(pixelBytes + 2) = (byte)(*pixelBytes);
                *(pixelBytes + 3) = (byte)(255);
                *current = pixel;
                current++;
            }
            return;
        }

        pixelCount = width * height;
        pixelBytes = (byte*)(&pixel);
        current = pixels;

        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            // mask is -1 below threshold, and ~mask & 255 turns that into 0; at or above threshold
            // mask is 0 and the result is 255. Example with threshold 128: 127 becomes 0 and 128
            // becomes 255. Threshold 255 leaves only pixels whose first byte is 255 white.
            mask = (*pixelBytes - threshold) >> 31;

            // Clamp
            *pixelBytes = (byte)((~mask) & 255);
            *(pixelBytes + 1) = (byte)(*pixelBytes);
            *(pixelBytes + 2) = (byte)(*pixelBytes);
            *(pixelBytes + 3) = (byte)(255);
            *current = pixel;
            current++;
        }
    }

    /// <summary>
    /// Two passes over the same buffer: the first finds the smallest first byte in the image, the
    /// second turns pixels whose first byte equals that minimum into opaque black and all others
    /// into opaque white. If every pixel shares one value, the whole image becomes black.
    /// </summary>
    internal static unsafe void BinarizeByMinimum(int width, int height, uint* pixels)
    {
        int pixelCount = 0, mask = 0;
        uint pixel = 0;
        byte* pixelBytes = null;

        uint* current = null;
        // Starts above any byte value, so the first pixel always replaces it.
        uint level = 256;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }

        if (pixels == null)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        pixelBytes = (byte*)(&pixel);
        current = pixels;

        // Find the lowest pixel value
        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            // mask is -1 when this byte is below the running minimum, selecting the byte;
            // otherwise the minimum is kept. Example: bytes 90, 40, 70 leave level at 90, then 40,
            // then 40. The byte cast never cuts a live value, since after the first pixel level is
            // at most 255.
            mask = (((*pixelBytes) - (int)level) >> 31);
            level = ((byte)(~mask & (int)level | (mask & *pixelBytes)));

            current++;
        }

        // Rewinds to the first pixel; pixelBytes still aliases the same local, so the second pass
        // reuses it.
        current = pixels;
        // Raising the minimum by one makes the strict below-test in the second pass match exactly
        // the pixels equal to the minimum. Example: minimum 40 gives level 41, so byte 40 becomes
        // 0 and byte 41 becomes 255. A minimum of 255 gives 256, which the uint holds.
        level++;

        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            mask = (((*pixelBytes) - (int)level) >> 31);
            *pixelBytes = ((byte)(~mask & 255));

            // Clamp and copy back to destination image.
            *(pixelBytes + 1) = (byte)(*pixelBytes);
            *(pixelBytes + 2) = (byte)(*pixelBytes);
            *(pixelBytes + 3) = (byte)(255);
            *current = pixel;

            current++;
        }
    }

    /// <summary>
    /// Keeps the smaller of the source and destination first bytes for each pixel and stores it
    /// into destination as an opaque gray pixel. The result is built in the local copy of the
    /// source pixel, so source memory is only read.
    /// </summary>
    internal static unsafe void MinPixelBlend(int width, int height, uint* source, uint* destination)
    {
        int pixelCount = 0, mask = 0;
        uint sourcePixel = 0, destinationPixel = 0;
        byte* sourceBytes = null, destinationBytes = null;

        uint* sourcePointer = null, destinationPointer = null;

        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }

        if (destination == null)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        sourceBytes = (byte*)(&sourcePixel);
        destinationBytes = (byte*)(&destinationPixel);
        sourcePointer = source;
        destinationPointer = destination;

        // Compute
        for (int index = 0; index < pixelCount; index++)
        {
            sourcePixel = *sourcePointer;
            destinationPixel = *destinationPointer;
            // mask is -1 when the source byte is the smaller, selecting it; otherwise the
            // destination byte is taken, which on a tie is the same value. Example: source 30 and
            // destination 70 give 30.
            mask = ((*sourceBytes - *destinationBytes) >> 31);

            // Clamp
            *sourceBytes = (byte)((~mask & (*destinationBytes)) | (mask & (*sourceBytes)));
            *(sourceBytes + 1) = (byte)(*sourceBytes);
            *(sourceBytes + 2) = (byte)(*sourceBytes);
            *(sourceBytes + 3) = (byte)(255);
            *destinationPointer = sourcePixel;
            sourcePointer++;
            destinationPointer++;
        }
    }

    /// <summary>
    /// Where the destination's first byte is 255 it is replaced by the source's first byte;
    /// elsewhere the destination keeps its own first byte. Either way the pixel is rewritten as
    /// opaque gray. Only the destination byte decides which value is taken; the two bytes are never
    /// compared with each other.
    /// </summary>
    internal static unsafe void MaxPixelBlend(int width, int height, uint* source, uint* destination)
    {
        int pixelCount = 0, mask = 0;
        uint sourcePixel = 0, destinationPixel = 0;
        byte* sourceBytes = null, destinationBytes = null;

        uint* sourcePointer = null, destinationPointer = null;

        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }

        if (destination == null)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        sourceBytes = (byte*)(&sourcePixel);
        destinationBytes = (byte*)(&destinationPixel);
        sourcePointer = source;
        destinationPointer = destination;

        // Compute
        for (int index = 0; index < pixelCount; index++)
        {
            sourcePixel = *sourcePointer;
            destinationPixel = *destinationPointer;
            // mask is -1 when the destination byte is below 255, keeping it, and 0 when it is 255,
            // taking the source byte. Example: destination 255 with source 10 gives 10;
            // destination 200 with source 250 gives 200.
            mask = ((*destinationBytes - 255) >> 31);

            // Clamp
            *destinationBytes = (byte)((~mask & (*sourceBytes)) | (mask & (*destinationBytes)));
            *(destinationBytes + 1) = (byte)(*destinationBytes);
            *(destinationBytes + 2) = (byte)(*destinationBytes);
            *(destinationBytes + 3) = (byte)(255);
            *destinationPointer = destinationPixel;
            sourcePointer++;
            destinationPointer++;
        }
    }

    /// <summary>
    /// Where the destination's first byte is 255, the entire source pixel replaces it; elsewhere
    /// the destination pixel is kept. The fourth byte is then set to 255, and unlike the gray
    /// routines the other three bytes are left as selected.
    /// </summary>
    internal static unsafe void MaskedAlphaCopy(int width, int height, uint* source, uint* destination)
    {
        int pixelCount = 0, mask = 0;
        uint pixel = 0;
        byte* pixelBytes = null;
        uint* sourcePointer = null, destinationPointer = null;

        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }

        if (destination == null)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        pixelBytes = (byte*)(&pixel);
        sourcePointer = source;
        destinationPointer = destination;

        // Compute
        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *destinationPointer;
            // mask is -1 while the destination's first byte is below 255, selecting the
            // destination pixel; at 255 mask is 0 and the whole 32-bit source pixel is taken.
            // Example: destination first byte 255 with source 0x80402010 yields 0xFF402010 on a
            // little-endian machine once the fourth byte is forced to 255.
            mask = ((*pixelBytes - 255) >> 31);

            // Clamp
            pixel = (uint)~mask & *sourcePointer | (uint)mask & pixel;
            *(pixelBytes + 3) = (byte)(255); // We need full alpha filling

            *destinationPointer = pixel;

            sourcePointer++;
            destinationPointer++;
        }
    }

    // Table driven modification of pixel values
    internal static unsafe void ApplyNeighborhoodBlur(int width, int height, uint* source, uint* destination)
    {
        // Runs in two stages. First, for each destination pixel it sums the first bytes of the 3x3
        // window around it, repeating edge pixels where the window leaves the image, and stores
        // Step9Table[sum] in that pixel's second byte. Windows read only first bytes and this
        // stage writes only second bytes, so results do not depend on the order in which interior,
        // edge and corner pixels are processed. Second, it merges that result with source into
        // opaque gray pixels; source is read only in that merge.
        int mask = 0, pixelCount = 0;
        uint pixel = 0;
        byte* pixelBytes = null;
        uint outPixel = 0;
        byte* outBytes = null;

        uint* current = null, output = null;
        // All nine pointers address the first byte of destination pixels, so stepping one pixel is
        // 4 bytes and one row is width << 2 bytes.
        byte* midCenter = null;
        byte* topCenter = null;
        byte* bottomCenter = null;
        byte* midLeft = null;
        byte* topLeft = null;
        byte* bottomLeft = null;
        byte* midRight = null;
        byte* topRight = null;
        byte* bottomRight = null;
        // At most 9 * 255 = 2295, so Step9Table must have at least 2296 entries.
        int sum = 0;

        // Error checks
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

        pixelCount = width * height;
        // pixelBytes views the current destination pixel during the window passes and the source
        // pixel during the merge; outBytes is used only in the merge.
        pixelBytes = (byte*)(&pixel);
        outBytes = (byte*)(&outPixel);

        // Inner area
        if ((width >= 3) && (height >= 3))
        {
            // Initialize all pointers.
            current = (destination + width) + 1;
            // current starts at pixel (1, 1), written as (row, column), the first interior pixel,
            // and topLeft at (0, 0), the top-left of its window; the other eight pointers lie one
            // pixel or one row away.
            topLeft = (byte*)(destination);
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft + 4;
            midCenter = midLeft + 4;
            bottomCenter = bottomLeft + 4;
            topRight = topCenter + 4;
            midRight = midCenter + 4;
            bottomRight = bottomCenter + 4;
            // Covers rows 1 through height-2 and columns 1 through width-2, where each window lies
            // fully inside the image.
            for (int row = 0; row < height - 2; row++)
            {
                for (int column = 0; column < width - 2; column++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    // Only the second byte of the current pixel is replaced; its first byte, which
                    // later windows still read, stays as it was.
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current++;
                    topLeft += 4;
                    midLeft += 4;
                    bottomLeft += 4;
                    topCenter += 4;
                    midCenter += 4;
                    bottomCenter += 4;
                    topRight += 4;
                    midRight += 4;
                    bottomRight += 4;
                }
                // The inner loop ends on column width-1; advancing two pixels skips that
                // right-edge pixel and the next row's left-edge pixel. Example: width 5 processes
                // columns 1 to 3, current ends at column 4, and +2 lands on column 1 of the next
                // row. The window pointers move 8 bytes for the same reason.
                current = current + 2;
                topLeft = topLeft + 8;
                midLeft = midLeft + 8;
                bottomLeft = bottomLeft + 8;
                topCenter = topCenter + 8;
                midCenter = midCenter + 8;
                bottomCenter = bottomCenter + 8;
                topRight = topRight + 8;
                midRight = midRight + 8;
                bottomRight = bottomRight + 8;
            }
        }


        // prevent segfault for tiny width images
        if (height >= 3)
        {
            // Along left/right borders
            if (width >= 2)
            {
                // initialize pointers
                current = (destination) + (width);
                // Left column, rows 1 through height-2, with current at (1, 0): the left window
                // column is the pixel's own column, so that column counts twice. Sum for (r, 0) =
                // 2 * (p[r-1,0] + p[r,0] + p[r+1,0]) + p[r-1,1] + p[r,1] + p[r+1,1].
                topLeft = (byte*)(destination);
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft + (width << 2);
                topCenter = topLeft;
                midCenter = midLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter + 4;
                midRight = midCenter + 4;
                bottomRight = bottomCenter + 4;
                for (int row = 0; row < height - 2; row++)
                {
                    // LHS
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    // Steps one row down; the center pointers are re-derived from the left ones so
                    // the duplication holds on each row.
                    current = current + width;
                    topLeft = topLeft + (width << 2);
                    midLeft = midLeft + (width << 2);
                    bottomLeft = bottomLeft + (width << 2);
                    topCenter = topLeft;
                    midCenter = midLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter + 4;
                    midRight = midCenter + 4;
                    bottomRight = bottomCenter + 4;
                }
                // The right-column pass reads its window from destination, like the other passes.
                current = (destination + (width << 1)) - 1;

                // RHS
                topRight = (byte*)(destination + (width)) - 4;
                // Right column: topRight was set 4 bytes before the start of row 1, i.e. at the
                // last pixel of row 0, and current at (1, width-1). The right window column is
                // repeated as the center one.
                midRight = topRight + (width << 2);
                bottomRight = midRight + (width << 2);
                topCenter = topRight;
                midCenter = midRight;
                bottomCenter = bottomRight;
                topLeft = topCenter - 4;
                midLeft = midCenter - 4;
                bottomLeft = bottomCenter - 4;
                for (int row = 0; row < height - 2; row++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current = current + width;
                    topRight = topRight + (width << 2);
                    midRight = midRight + (width << 2);
                    bottomRight = bottomRight + (width << 2);
                    topCenter = topRight;
                    midCenter = midRight;
                    bottomCenter = bottomRight;
                    topLeft = topCenter - 4;
                    midLeft = midCenter - 4;
                    bottomLeft = bottomCenter - 4;
                }
            }
            else  // when width is one
            {
                // initialize pointers
                current = (destination) + 1;
                // Single-column image with height of at least 3: all three window columns alias
                // the one column, so for pixel r the sum is 3 * (p[r-1] + p[r] + p[r+1]). Example:
                // 10, 20, 30 sum to 180. width << 2 is 4 bytes here, one row.
                topLeft = (byte*)(destination);
                midLeft = topLeft + 4;
                bottomLeft = midLeft + 4;
                topCenter = topLeft;
                midCenter = midLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter;
                midRight = midCenter;
                bottomRight = bottomCenter;
                for (int row = 0; row < height - 2; row++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current = current + width;

                    topLeft = topLeft + (width << 2);
                    midLeft = midLeft + (width << 2);
                    bottomLeft = bottomLeft + (width << 2);
                    topCenter = topLeft;
                    midCenter = midLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter;
                    midRight = midCenter;
                    bottomRight = bottomCenter;
                }
            }
        }

        // Along bottom/top borders
        // prevent segfault for tiny height images
        if (width >= 3)
        {
            // Top
            if (height >= 2)
            {
                // initialize pointers
                current = (destination) + 1;
                // Top row, columns 1 through width-2, with current starting at (0, 1): row 0
                // serves as both the top and middle window rows, so sum = 2 * (three pixels of row
                // 0) + three pixels of row 1.
                topLeft = (byte*)(destination);
                midLeft = topLeft;
                bottomLeft = midLeft + (width << 2);
                topCenter = topLeft + 4;
                midCenter = topCenter;
                bottomCenter = bottomLeft + 4;
                topRight = topCenter + 4;
                midRight = topRight;
                bottomRight = bottomCenter + 4;
                for (int column = 0; column < width - 2; column++)
                {
                    // Top row
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current++;
                    topLeft += 4;
                    // The top and middle rows are re-derived from topLeft so they keep aliasing
                    // row 0.
                    midLeft = topLeft;
                    bottomLeft = bottomLeft + 4;
                    topCenter = topLeft + 4;
                    midCenter = topCenter;
                    bottomCenter = bottomLeft + 4;
                    topRight = topCenter + 4;
                    midRight = topRight;
                    bottomRight = bottomCenter + 4;

                }
                // Bottom row, columns 1..width-2. The window is read from destination rows height-2 and
                // height-1, with the last row repeated.
                current = (destination + (width * height) - width) + 1;

                // initialize pointers
                topLeft = (byte*)(destination + (width * height) - (width << 1));
                // Bottom row: topLeft starts at (height-2, 0) and the middle row is row height-1,
                // which also serves as the bottom row; current starts at (height-1, 1).
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft;
                topCenter = topLeft + 4;
                midCenter = midLeft + 4;
                bottomCenter = midCenter;
                topRight = topCenter + 4;
                midRight = midCenter + 4;
                bottomRight = midRight;
                for (int column = 0; column < width - 2; column++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;

                    current++;
                    topLeft += 4;
                    midLeft = midLeft + 4;
                    bottomLeft = midLeft;
                    topCenter = topLeft + 4;
                    midCenter = midLeft + 4;
                    bottomCenter = midCenter;
                    topRight = topCenter + 4;
                    midRight = midCenter + 4;
                    bottomRight = midRight;
                }
            }
            else // This is when height is one or less
            {
                // initialize pointers
                current = (destination) + 1;
                // Single-row image: all three window rows alias row 0, so each middle pixel's sum
                // is 3 * (left + center + right).
                topLeft = (byte*)(destination);
                midLeft = topLeft;
                bottomLeft = midLeft;
                topCenter = topLeft + 4;
                midCenter = topCenter;
                bottomCenter = midCenter;
                topRight = topCenter + 4;
                midRight = topRight;
                bottomRight = midRight;
                for (int column = 0; column < width - 2; column++)
                {
                    // Top row
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current++;
                    topLeft += 4;
                    midLeft = topLeft;
                    bottomLeft = midLeft;
                    topCenter = topLeft + 4;
                    midCenter = topCenter;
                    bottomCenter = midCenter;
                    topRight = topCenter + 4;
                    midRight = topRight;
                    bottomRight = midRight;
                }
            }
        }

        // Corners
        if ((width >= 2) && (height >= 2))
        {
            // Top-left corner: (0, 0) fills four window slots, (0, 1) and (1, 0) two each and (1,
            // 1) one, nine values in all. With the earlier passes, the corner writes complete
            // every pixel exactly once.
            current = destination;
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = bottomLeft;
            topRight = topCenter + 4;
            midRight = topRight;
            bottomRight = bottomCenter + 4;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // TR
            current = (destination + width) - 1;
            // Top-right corner: topRight backs up 4 bytes from the start of row 1 to reach (0,
            // width-1); the center column repeats the right column, so that pixel counts four
            // times.
            topRight = (byte*)(destination + (width)) - 4;
            midRight = topRight;
            bottomRight = midRight + (width << 2);

            topCenter = topRight;
            midCenter = topCenter;
            bottomCenter = bottomRight;
            topLeft = topCenter - 4;
            midLeft = topLeft;
            bottomLeft = bottomCenter - 4;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // Bottom-Left
            current = (destination + (width * height)) - width;
            // Bottom-left corner at (height-1, 0): the window's top row is row height-2, and its
            // middle and bottom rows both alias row height-1.
            topLeft = (byte*)(destination + (width * height) - (width << 1));
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft;

            topCenter = topLeft;
            midCenter = midLeft;
            bottomCenter = midCenter;
            topRight = topCenter + 4;
            midRight = midCenter + 4;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // BR
            current = (destination + (width * height)) - 1;

            // initialize pointers
            topRight = (byte*)((destination + (width * height) - (width)) - 1);
            // Bottom-right corner: topRight was placed with uint arithmetic on the last pixel of
            // row height-2, and one row further is (height-1, width-1), which fills four window
            // slots.
            midRight = topRight + (width << 2);
            bottomRight = midRight;
            topCenter = topRight;
            midCenter = midRight;
            bottomCenter = midCenter;

            topLeft = topCenter - 4;
            midLeft = midCenter - 4;
            bottomLeft = midLeft;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }
        else if ((width == 1) && (height == 1))
        {
            // initialize pointers
            current = (destination);
            // A single pixel is its own whole window: sum = 9 * p. Example: 20 gives 180.
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft;
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = midCenter;
            topRight = topCenter;
            midRight = topRight;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }
        else if (width == 1)
        {
            // Only a single column of height at least 2 reaches here. The top pixel's window uses
            // p0 for six slots and p1 for three, so sum = 6 * p0 + 3 * p1; (1 << 2) is one row
            // because width is 1.
            current = (destination);
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft + (1 << 2); //*4
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = bottomLeft;
            topRight = topCenter;
            midRight = topRight;
            bottomRight = bottomCenter;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // BL
            current = (destination + (width * height)) - width;
            // Bottom pixel: sum = 3 * p[height-2] + 6 * p[height-1]. Example with height 2, p0 =
            // 10 and p1 = 40: top sum 180, bottom sum 270.
            topLeft = (byte*)(destination + (width * height) - (width << 1));
            midLeft = topLeft + (1 << 2);
            bottomLeft = midLeft;
            topCenter = topLeft;
            midCenter = midLeft;
            bottomCenter = midCenter;
            topRight = topCenter;
            midRight = midCenter;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }
        else // Horizontal line case
        {
            // TL
            current = (destination);
            // Only a single row of width at least 2 reaches here: the leftmost pixel's sum is 6 *
            // p0 + 3 * p1.
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft;
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = midCenter;
            topRight = topCenter + 4;
            midRight = topRight;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // TR
            current = (destination + width) - 1;

            //initialize pointers
            topRight = (byte*)((destination + (width)) - 1);
            // Rightmost pixel: topRight uses uint arithmetic to reach (0, width-1), and the sum is
            // 3 * p[width-2] + 6 * p[width-1].
            midRight = topRight;
            bottomRight = midRight;
            topCenter = topRight;
            midCenter = topCenter;
            bottomCenter = midCenter;
            topLeft = topCenter - 4;
            midLeft = topLeft;
            bottomLeft = midLeft;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }


        // Combine the processed channel data into the destination image
        current = (source);
        // Merge stage: walks source and destination together; pixel now holds the source pixel and
        // outPixel the destination pixel, whose second byte carries the lookup result.
        output = (destination);
        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            outPixel = *output;
            // mask is -1 when the destination's first byte is below 255. The third byte, used as
            // scratch, then takes the source's first byte where the destination byte is 255 and
            // the destination's own byte elsewhere.
            mask = ((*outBytes - 255) >> 31);

            // Clamp
            *(outBytes + 2) = (byte)((~mask & *pixelBytes) | (mask & *outBytes));
            // mask is -1 when the lookup result in the second byte is below 255, keeping the
            // destination's first byte; only a result of 255 lets the scratch value through. Net
            // effect: the source byte is taken where both the destination byte and the lookup are
            // 255. Example: destination 255, lookup 255, source 60 gives 60; destination 255,
            // lookup 200 gives 255.
            mask = (*(outBytes + 1) - 255) >> 31;
            *outBytes = (byte)((~mask & *(outBytes + 2)) | (mask & *outBytes));
            *(outBytes + 1) = (byte)(*outBytes);
            *(outBytes + 2) = (byte)(*outBytes);
            *(outBytes + 3) = (byte)(255);
            *output = outPixel;
            current++;
            output++;
        }
    }

    // Table driven thresholded modification of pixel values
    internal static unsafe void ApplyNeighborhoodBlurBlend(int width, int height, uint* source, uint* destination, uint threshold)
    {
        // Same neighborhood lookup and merge as ApplyNeighborhoodBlur, but the merge accepts any
        // lookup result at or above threshold instead of only 255, so threshold 255 behaves like
        // ApplyNeighborhoodBlur. threshold must be in 0..255, and 0 skips the neighborhood work
        // and copies source over destination.
        int mask = 0, pixelCount = 0;
        uint pixel = 0;
        byte* pixelBytes = null;
        uint outPixel = 0;
        byte* outBytes = null;

        uint* current = null, output = null;
        byte* midCenter = null;
        byte* topCenter = null;
        byte* bottomCenter = null;
        byte* midLeft = null;
        byte* topLeft = null;
        byte* bottomLeft = null;
        byte* midRight = null;
        byte* topRight = null;
        byte* bottomRight = null;
        int sum = 0;

        // Error checks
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
        // The limit matches the byte range of the lookup result that threshold is compared against
        // in the merge.
        if (threshold > 255)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        if (threshold == 0)   // Zero, just copy...
        {
            // Whole pixels are copied, alpha included; destination's earlier contents play no
            // part.
            current = source;
            output = destination;
            for (int index = 0; index < pixelCount; index++)
            {
                *output = *current; // Copy back to destination image.
                current++;
                output++;
            }
            return;
        }

        // The byte views are set only after the early return, since the copy path never uses them.
        pixelBytes = (byte*)(&pixel);
        outBytes = (byte*)(&outPixel);

        // Inner area
        if ((width >= 3) && (height >= 3))
        {
            // Initialize all pointers.
            current = (destination + width) + 1;
            // As in ApplyNeighborhoodBlur, current starts at interior pixel (1, 1) and the window
            // at (0, 0); all nine pointers address first bytes of destination pixels.
            topLeft = (byte*)(destination);
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft + 4;
            midCenter = midLeft + 4;
            bottomCenter = bottomLeft + 4;
            topRight = topCenter + 4;
            midRight = midCenter + 4;
            bottomRight = bottomCenter + 4;
            // Interior windows lie fully inside the image; each result goes into the second byte
            // so first bytes stay valid for neighboring windows.
            for (int row = 0; row < height - 2; row++)
            {
                for (int column = 0; column < width - 2; column++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current++;
                    topLeft += 4;
                    midLeft += 4;
                    bottomLeft += 4;
                    topCenter += 4;
                    midCenter += 4;
                    bottomCenter += 4;
                    topRight += 4;
                    midRight += 4;
                    bottomRight += 4;
                }
                // Skips the right-edge pixel of this row and the left-edge pixel of the next;
                // example: width 4 processes columns 1 and 2, and +2 moves from column 3 to column
                // 1 of the next row.
                current = current + 2;
                topLeft = topLeft + 8;
                midLeft = midLeft + 8;
                bottomLeft = bottomLeft + 8;
                topCenter = topCenter + 8;
                midCenter = midCenter + 8;
                bottomCenter = bottomCenter + 8;
                topRight = topRight + 8;
                midRight = midRight + 8;
                bottomRight = bottomRight + 8;
            }
        }

        // prevent segfault for tiny width images
        if (height >= 3)
        {
            // Along left/right borders
            if (width >= 2)
            {
                // initialize pointers
                current = (destination) + (width);
                // Left column, rows 1 through height-2: the left window column aliases the center
                // one, so the pixel's own column counts twice.
                topLeft = (byte*)(destination);
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft + (width << 2);
                topCenter = topLeft;
                midCenter = midLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter + 4;
                midRight = midCenter + 4;
                bottomRight = bottomCenter + 4;
                for (int row = 0; row < height - 2; row++)
                {
                    // LHS
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current = current + width;
                    topLeft = topLeft + (width << 2);
                    midLeft = midLeft + (width << 2);
                    bottomLeft = bottomLeft + (width << 2);
                    topCenter = topLeft;
                    midCenter = midLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter + 4;
                    midRight = midCenter + 4;
                    bottomRight = bottomCenter + 4;
                }
                // The right-column windows are read from destination, like the other passes.
                current = (destination + (width << 1)) - 1;

                // RHS
                topRight = (byte*)(destination + (width)) - 4;
                // Right column: the start of row 1 minus 4 bytes is the last pixel of row 0; the
                // right column of each window is repeated as its center.
                midRight = topRight + (width << 2);
                bottomRight = midRight + (width << 2);
                topCenter = topRight;
                midCenter = midRight;
                bottomCenter = bottomRight;
                topLeft = topCenter - 4;
                midLeft = midCenter - 4;
                bottomLeft = bottomCenter - 4;
                for (int row = 0; row < height - 2; row++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current = current + width;
                    topRight = topRight + (width << 2);
                    midRight = midRight + (width << 2);
                    bottomRight = bottomRight + (width << 2);
                    topCenter = topRight;
                    midCenter = midRight;
                    bottomCenter = bottomRight;
                    topLeft = topCenter - 4;
                    midLeft = midCenter - 4;
                    bottomLeft = bottomCenter - 4;
                }
            }
            else  // when width is one
            {
                // initialize pointers
                current = (destination) + 1;
                // One-pixel-wide image: each window is three vertical pixels counted three times
                // each, stepping 4 bytes per row.
                topLeft = (byte*)(destination);
                midLeft = topLeft + 4;
                bottomLeft = midLeft + 4;
                topCenter = topLeft;
                midCenter = midLeft;
                bottomCenter = bottomLeft;
                topRight = topCenter;
                midRight = midCenter;
                bottomRight = bottomCenter;
                for (int row = 0; row < height - 2; row++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current = current + width;
                    topLeft = topLeft + (width << 2);
                    midLeft = midLeft + (width << 2);
                    bottomLeft = bottomLeft + (width << 2);
                    topCenter = topLeft;
                    midCenter = midLeft;
                    bottomCenter = bottomLeft;
                    topRight = topCenter;
                    midRight = midCenter;
                    bottomRight = bottomCenter;
                }
            }
        }

        // Along bottom/top borders
        // prevent segfault for tiny height images
        if (width >= 3)
        {
            // Top
            if (height >= 2)
            {
                // initialize pointers
                current = (destination) + 1;
                // Top row: row 0 doubles as the window's top and middle rows, and row 1 is the
                // bottom.
                topLeft = (byte*)(destination);
                midLeft = topLeft;
                bottomLeft = midLeft + (width << 2);
                topCenter = topLeft + 4;
                midCenter = topCenter;
                bottomCenter = bottomLeft + 4;
                topRight = topCenter + 4;
                midRight = topRight;
                bottomRight = bottomCenter + 4;
                for (int column = 0; column < width - 2; column++)
                {
                    // Top row
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current++;
                    topLeft += 4;
                    midLeft = topLeft;
                    bottomLeft = bottomLeft + 4;
                    topCenter = topLeft + 4;
                    midCenter = topCenter;
                    bottomCenter = bottomLeft + 4;
                    topRight = topCenter + 4;
                    midRight = topRight;
                    bottomRight = bottomCenter + 4;
                }
                // Bottom-row windows are read from destination rows height-2 and height-1, with the
                // last row repeated.
                current = (destination + (width * height) - width) + 1;

                // initialize pointers
                topLeft = (byte*)(destination + (width * height) - (width << 1));
                // Bottom row: windows span rows height-2 and height-1, with the last row counted
                // twice.
                midLeft = topLeft + (width << 2);
                bottomLeft = midLeft;
                topCenter = topLeft + 4;
                midCenter = midLeft + 4;
                bottomCenter = midCenter;
                topRight = topCenter + 4;
                midRight = midCenter + 4;
                bottomRight = midRight;
                for (int column = 0; column < width - 2; column++)
                {
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current++;
                    topLeft += 4;
                    midLeft = midLeft + 4;
                    bottomLeft = midLeft;
                    topCenter = topLeft + 4;
                    midCenter = midLeft + 4;
                    bottomCenter = midCenter;
                    topRight = topCenter + 4;
                    midRight = midCenter + 4;
                    bottomRight = midRight;
                }
            }
            else // This is when height is one or less
            {
                // initialize pointers
                current = (destination) + 1;
                // Single row: all three window rows alias row 0, so each sum is three times the
                // left, center and right values.
                topLeft = (byte*)(destination);
                midLeft = topLeft;
                bottomLeft = midLeft;
                topCenter = topLeft + 4;
                midCenter = topCenter;
                bottomCenter = midCenter;
                topRight = topCenter + 4;
                midRight = topRight;
                bottomRight = midRight;
                for (int column = 0; column < width - 2; column++)
                {
                    // Top row
                    sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
                    pixel = *current;
                    *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
                    *current = pixel;
                    current++;
                    topLeft += 4;
                    midLeft = topLeft;
                    bottomLeft = midLeft;
                    topCenter = topLeft + 4;
                    midCenter = topCenter;
                    bottomCenter = midCenter;
                    topRight = topCenter + 4;
                    midRight = topRight;
                    bottomRight = midRight;
                }
            }
        }

        // Corners
        if ((width >= 2) && (height >= 2))
        {
            current = (destination);
            // Corners use clamped windows: at top-left, (0, 0) fills four slots, its right and
            // lower neighbors two each and the diagonal one.
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft + (width << 2);
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = bottomLeft;
            topRight = topCenter + 4;
            midRight = topRight;
            bottomRight = bottomCenter + 4;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // TR
            current = (destination + width) - 1;
            // Top-right corner: the last pixel of row 0 is found by backing up 4 bytes from the
            // start of row 1.
            topRight = (byte*)(destination + (width)) - 4;
            midRight = topRight;
            bottomRight = midRight + (width << 2);

            topCenter = topRight;
            midCenter = topCenter;
            bottomCenter = bottomRight;
            topLeft = topCenter - 4;
            midLeft = topLeft;
            bottomLeft = bottomCenter - 4;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // Bottom-Left
            current = (destination + (width * height)) - width;
            // Bottom-left corner: the window rows are height-2, then height-1 twice.
            topLeft = (byte*)(destination + (width * height) - (width << 1));
            midLeft = topLeft + (width << 2);
            bottomLeft = midLeft;

            topCenter = topLeft;
            midCenter = midLeft;
            bottomCenter = midCenter;
            topRight = topCenter + 4;
            midRight = midCenter + 4;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // BR
            current = (destination + (width * height)) - 1;

            // initialize pointers
            topRight = (byte*)((destination + (width * height) - (width)) - 1);
            // Bottom-right corner: topRight sits on the last pixel of row height-2, and the last
            // image pixel fills the middle and bottom rows.
            midRight = topRight + (width << 2);
            bottomRight = midRight;
            topCenter = topRight;
            midCenter = midRight;
            bottomCenter = midCenter;

            topLeft = topCenter - 4;
            midLeft = midCenter - 4;
            bottomLeft = midLeft;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }
        else if ((width == 1) && (height == 1))
        {
            // initialize pointers
            current = (destination);
            // 1x1 image: sum = 9 * p.
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft;
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = midCenter;
            topRight = topCenter;
            midRight = topRight;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }
        else if (width == 1)
        {
            // Single column, height at least 2: top sum = 6 * p0 + 3 * p1 and bottom sum = 3 *
            // p[height-2] + 6 * p[height-1].
            current = (destination);
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft + (1 << 2);
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = bottomLeft;
            topRight = topCenter;
            midRight = topRight;
            bottomRight = bottomCenter;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // BL
            current = (destination + (width * height)) - width;
            topLeft = (byte*)(destination + (width * height) - (width << 1));
            midLeft = topLeft + (1 << 2);
            bottomLeft = midLeft;
            topCenter = topLeft;
            midCenter = midLeft;
            bottomCenter = midCenter;
            topRight = topCenter;
            midRight = midCenter;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }
        else // Horizontal line case
        {
            // TL
            current = (destination);
            // Single row, width at least 2: the left end sum is 6 * p0 + 3 * p1, and the right end
            // mirrors it.
            topLeft = (byte*)(destination);
            midLeft = topLeft;
            bottomLeft = midLeft;
            topCenter = topLeft;
            midCenter = topCenter;
            bottomCenter = midCenter;
            topRight = topCenter + 4;
            midRight = topRight;
            bottomRight = midRight;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;

            // TR
            current = (destination + width) - 1;

            //initialize pointers
            topRight = (byte*)((destination + (width)) - 1);
            midRight = topRight;
            bottomRight = midRight;
            topCenter = topRight;
            midCenter = topCenter;
            bottomCenter = midCenter;
            topLeft = topCenter - 4;
            midLeft = topLeft;
            bottomLeft = midLeft;
            sum = (((((((((*topLeft) + (*topCenter)) + (*topRight)) + (*midLeft)) + (*midCenter)) + (*midRight)) + (*bottomLeft)) + (*bottomCenter)) + (*bottomRight));
            pixel = *current;
            *(pixelBytes + 1) = ImageLookupTables.Step9Table[sum];
            *current = pixel;
        }

        // Combine the processed channel data into the destination image
        current = (source);
        // Merge with source, pairing pixels by index; outPixel's second byte holds the lookup
        // result from the passes above.
        output = (destination);
        for (int index = 0; index < pixelCount; index++)
        {
            pixel = *current;
            outPixel = *output;
            // The scratch third byte takes the source's first byte where the destination's first
            // byte is 255, else the destination's own.
            mask = ((*outBytes - 255) >> 31);

            // Clamp applying threshold
            *(outBytes + 2) = (byte)((~mask & *pixelBytes) | (mask & *outBytes));
            // mask is -1 when the lookup result is below threshold, keeping the destination byte;
            // at or above threshold the scratch value is used. Example with threshold 128,
            // destination 255 and source 60: lookup 130 gives 60, lookup 100 gives 255.
            mask = (*(outBytes + 1) - (int)threshold) >> 31;
            *outBytes = (byte)((~mask & *(outBytes + 2)) | (mask & *outBytes));
            *(outBytes + 1) = (byte)(*outBytes);
            *(outBytes + 2) = (byte)(*outBytes);
            *(outBytes + 3) = (byte)(255);

            *output = outPixel;
            current++;
            output++;
        }
    }

    /// <summary>
    /// Per pixel, stores the larger of the source and destination first bytes into destination as
    /// opaque gray; the selection runs on the local source copy, so source memory is only read.
    /// </summary>
    internal static unsafe void ComposeMinimum(int width, int height, uint* source, uint* destination)
    {
        int pixelCount = 0, mask = 0;
        uint sourcePixel = 0, destinationPixel = 0;
        byte* sourceBytes = null, destinationBytes = null;
        uint* sourcePointer = null, destinationPointer = null;

        // Error checks
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }

        pixelCount = width * height;
        sourceBytes = (byte*)(&sourcePixel);
        destinationBytes = (byte*)(&destinationPixel);
        sourcePointer = source;
        destinationPointer = destination;

        for (int index = 0; index < pixelCount; index++)
        {
            sourcePixel = *sourcePointer;
            destinationPixel = *destinationPointer;
            // mask is -1 when the source byte is below the destination byte, selecting the
            // destination byte; otherwise the source byte stays. Example: source 30 and
            // destination 70 give 70; source 90 and destination 70 give 90.
            mask = ((*sourceBytes - *destinationBytes) >> 31);

            // Clamp
            *sourceBytes = (byte)((~mask & *sourceBytes) | (mask & *destinationBytes));
            *(sourceBytes + 1) = (byte)(*sourceBytes);
            *(sourceBytes + 2) = (byte)(*sourceBytes);
            *(sourceBytes + 3) = (byte)(255);
            *destinationPointer = sourcePixel;
            sourcePointer++;
            destinationPointer++;
        }
    }

}
