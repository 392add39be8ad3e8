/*
 * Runs a 3x3 filter over a row-major image of 32-bit pixels. Each output is nine times the centre
 * sample minus the sum of its eight neighbours, using only the lowest-addressed byte of each
 * pixel. The result is clamped to 0..255 and stored as a grey pixel whose fourth byte is 255.
 * Pixels outside the image are replaced by the nearest edge pixel, and separate passes cover the
 * interior, the edge columns, the edge rows and the corners, so that each pixel of any image of
 * 1x1 or larger is written once. Two dispatchers map a type of 0 to 2 onto this or other filters
 * and reject any other type.
 */
using System;

/*******************Filters*******************/

internal unsafe sealed partial class EdgeFilter
{
    /// <summary>
    /// cx and cy are the width and height in pixels, and src holds cx*cy pixels. If dst is null, a
    /// pooled temporary receives the result, which is then copied back into src. If dst is given,
    /// the result stays in dst and is also copied into src only when dstIsNotNull is true.
    /// </summary>
    private static unsafe void ApplySobelEdges2(int cx,
                                                int cy,
                                                uint* src,
                                                uint* dst,
                                                bool dstIsNotNull)
    {
        // These argument checks sit outside the try block, so their exceptions reach the caller
        // directly rather than being wrapped like later failures.
        if (cx < 1)
        {
            throw new InvalidArgumentException();
        }
        if (cy < 1)
        {
            throw new InvalidArgumentException();
        }
        if (src == null)
        {
            throw new InvalidArgumentException();
        }

        // Holds the pooled temporary only while this method owns it. Each dispose resets it to
        // null so the catch block cannot release it a second time.
        PooledBlock bmpDst = null;

        try
        {
            int ii, n, i, mask;
            uint value = 0U;
            byte* uc;

            byte* p0m1;
            byte* p0;
            byte* p0p1;
            byte* p1m1;
            byte* p1;
            byte* p1p1;
            byte* p2m1;
            byte* p2;
            byte* p2p1;

            int answer;
            // ii is the pixel count, and ii << 2 is the byte count of one full image.
            ii = cx * cy;

            uint* utmp;
            uint* dstTop;

            if (dst == null)
            {
                // Rounds the byte count up to a multiple of 4096. For example, 10x10 gives 400
                // bytes, and 400 >> 12 << 12 is 0, which differs from 400, so 4096 is requested.
                // An exact 8192 is left as 8192.
                bmpDst = BlockAllocator.AllocateStandardBytes
               ((ii << 2) >> 12 << 12 == (ii << 2)
                ? (ii << 2)
                : (((ii << 2) >> 12 << 12) + 4096),
                false);
                // This throw is inside the try block, so the catch below turns an allocation
                // failure into a wrapped exception.
                if (bmpDst == null)
                {
                    throw new AbortException();
                }
                dstTop = (uint*)bmpDst.baseAddress;
            }
            else
            {
                dstTop = dst;
            }
            // uc views the four bytes of value, so writing through uc builds the output pixel one
            // byte at a time.
            uc = (byte*)&value;

            // The interior pass needs a full 3x3 window of real pixels, which exists only when
            // both dimensions are at least 3.
            if (cx >= 3 && cy >= 3)
            {
                // The first interior output is row 1, column 1.
                utmp = dstTop + cx + 1;

                // pN points into window row N (0 above, 1 centre, 2 below), and the m1, bare and
                // p1 suffixes mean the left, centre and right columns. These are byte pointers, so
                // each read takes only the first byte of its pixel.
                p0m1 = (byte*)src;
                p1m1 = p0m1 + (cx << 2);
                p2m1 = p1m1 + (cx << 2);
                p0 = p0m1 + 4;
                p1 = p1m1 + 4;
                p2 = p2m1 + 4;
                p0p1 = p0 + 4;
                p1p1 = p1 + 4;
                p2p1 = p2 + 4;

                for (n = 0; n < cy - 2; n++)
                {
                    for (i = 0; i < cx - 2; i++)
                    {
                        // (x << 3) + x is 9x, so the kernel weights sum to 1. A flat area of 100
                        // gives 900 - 800 = 100 unchanged. A centre of 200 among 100s gives 1800 -
                        // 800 = 1000, which the next steps clamp to 255.
                        answer = -*p0m1 - *p0 - *p0p1
                                 - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                                 - *p2m1 - *p2 - *p2p1;

                        // answer >> 31 is -1 for a negative value and 0 otherwise, so this masks
                        // negatives to 0 and keeps other values. For example, -40 becomes 0.
                        answer = ((~(answer >> 31)) & answer);
                        // Subtraction binds tighter than the shift, so this is (0xFF - answer) >>
                        // 31. That is -1 only when answer exceeds 255: 300 gives -45 >> 31 = -1,
                        // so the next line yields 255, while 100 gives 0 and stays 100.
                        mask = 0XFF - answer >> 31;
                        answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                        *uc = (byte)answer;
                        // The grey value is repeated into the next two bytes, and the fourth byte
                        // is set to 255.
                        uc[1] = *uc;
                        uc[2] = *uc;
                        uc[3] = (byte)(255);

                        *utmp = value;
                        utmp++;

                        // All nine window pointers move one pixel (4 bytes) to the right.
                        p0m1 += 4;
                        p1m1 += 4;
                        p2m1 += 4;
                        p0 += 4;
                        p1 += 4;
                        p2 += 4;
                        p0p1 += 4;
                        p1p1 += 4;
                        p2p1 += 4;
                    }

                    // After cx-2 outputs, utmp sits on the right border pixel, and +2 skips it and
                    // the next row's left border, both written by later passes. The left window
                    // column has reached column cx-2, so +8 bytes moves it to column 0 of the next
                    // row.
                    utmp += 2;
                    p0m1 += 8;
                    p1m1 += 8;
                    p2m1 += 8;
                    p0 += 8;
                    p1 += 8;
                    p2 += 8;
                    p0p1 += 8;
                    p1p1 += 8;
                    p2p1 += 8;
                }
            }

            // The edge columns are filtered for rows 1 to cy-2 only, which needs cy >= 3. The
            // corners are handled further down.
            if (cy >= 3)
            {
                if (cx >= 2)
                {
                    // left column
                    utmp = dstTop + cx;

                    // The missing column -1 is replaced by column 0, so each left pointer equals
                    // its centre pointer. Output starts at dstTop + cx, which is row 1, column 0.
                    p0m1 = (byte*)src;
                    p1m1 = p0m1 + (cx << 2);
                    p2m1 = p1m1 + (cx << 2);
                    p0 = p0m1;
                    p1 = p1m1;
                    p2 = p2m1;
                    p0p1 = p0 + 4;
                    p1p1 = p1 + 4;
                    p2p1 = p2 + 4;

                    // Each step moves the window down one image row (cx << 2 bytes), rebuilds the
                    // centre and right pointers from the left ones, and moves utmp down one row.
                    for (n = 0; n < cy - 2; n++)
                    {
                        answer = -*p0m1 - *p0 - *p0p1
                                 - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                                 - *p2m1 - *p2 - *p2p1;

                        answer = ((~(answer >> 31)) & answer);
                        mask = 0XFF - answer >> 31;
                        answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                        *uc = (byte)answer;
                        uc[1] = *uc;
                        uc[2] = *uc;
                        uc[3] = (byte)(255);

                        *utmp = value;
                        utmp += cx;

                        p0m1 += cx << 2;
                        p1m1 += cx << 2;
                        p2m1 += cx << 2;
                        p0 = p0m1;
                        p1 = p1m1;
                        p2 = p2m1;
                        p0p1 = p0 + 4;
                        p1p1 = p1 + 4;
                        p2p1 = p2 + 4;
                    }

                    // right column
                    utmp = dstTop + (cx << 1) - 1;

                    // src + cx - 1 is pixel arithmetic on uint*, giving the last pixel of row 0
                    // before the cast to bytes. Output starts at dstTop + 2cx - 1, the last pixel
                    // of row 1.
                    p0p1 = (byte*)(src + cx - 1);
                    p1p1 = p0p1 + (cx << 2);
                    p2p1 = p1p1 + (cx << 2);
                    // The missing column cx is replaced by column cx-1, so each right pointer
                    // equals its centre and only the left pointers sit 4 bytes lower.
                    p0 = p0p1;
                    p1 = p1p1;
                    p2 = p2p1;
                    p0m1 = p0 - 4;
                    p1m1 = p1 - 4;
                    p2m1 = p2 - 4;

                    for (n = 0; n < cy - 2; n++)
                    {
                        answer = -*p0m1 - *p0 - *p0p1
                                 - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                                 - *p2m1 - *p2 - *p2p1;

                        answer = ((~(answer >> 31)) & answer);
                        mask = 0XFF - answer >> 31;
                        answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                        *uc = (byte)answer;
                        uc[1] = *uc;
                        uc[2] = *uc;
                        uc[3] = (byte)(255);

                        *utmp = value;
                        utmp += cx;

                        p0p1 += cx << 2;
                        p1p1 += cx << 2;
                        p2p1 += cx << 2;
                        p0 = p0p1;
                        p1 = p1p1;
                        p2 = p2p1;
                        p0m1 = p0 - 4;
                        p1m1 = p1 - 4;
                        p2m1 = p2 - 4;
                    }
                }
                else
                {
                    // single column
                    utmp = dstTop + 1;

                    // With cx == 1, consecutive rows are 4 bytes apart, and all three window
                    // columns collapse onto the single pixel of each row. Output covers rows 1 to
                    // cy-2.
                    p0m1 = (byte*)src;
                    p1m1 = p0m1 + 4;
                    p2m1 = p1m1 + 4;
                    p0 = p0m1;
                    p1 = p1m1;
                    p2 = p2m1;
                    p0p1 = p0;
                    p1p1 = p1;
                    p2p1 = p2;

                    for (n = 0; n < cy - 2; n++)
                    {
                        answer = -*p0m1 - *p0 - *p0p1
                                 - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                                 - *p2m1 - *p2 - *p2p1;

                        answer = ((~(answer >> 31)) & answer);
                        mask = 0XFF - answer >> 31;
                        answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                        *uc = (byte)answer;
                        uc[1] = *uc;
                        uc[2] = *uc;
                        uc[3] = (byte)(255);

                        *utmp = value;
                        utmp++;

                        p0m1 += 4;
                        p1m1 += 4;
                        p2m1 += 4;
                        p0 = p0m1;
                        p1 = p1m1;
                        p2 = p2m1;
                        p0p1 = p0;
                        p1p1 = p1;
                        p2p1 = p2;
                    }
                }
            }
            // The edge rows are filtered for columns 1 to cx-2, which needs cx >= 3. Their corners
            // are handled below.
            if (cx >= 3)
            {
                if (cy >= 2)
                {
                    // top row
                    utmp = dstTop + 1;

                    // The missing row -1 is replaced by row 0, so every p1 pointer equals its p0
                    // counterpart, and p2 reads row 1.
                    p0m1 = (byte*)src;
                    p1m1 = p0m1;
                    p2m1 = p1m1 + (cx << 2);
                    p0 = p0m1 + 4;
                    p1 = p0;
                    p2 = p2m1 + 4;
                    p0p1 = p0 + 4;
                    p1p1 = p0p1;
                    p2p1 = p2 + 4;

                    for (n = 0; n < cx - 2; n++)
                    {
                        answer = -*p0m1 - *p0 - *p0p1
                                 - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                                 - *p2m1 - *p2 - *p2p1;

                        answer = ((~(answer >> 31)) & answer);
                        mask = 0XFF - answer >> 31;
                        answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                        *uc = (byte)answer;
                        uc[1] = *uc;
                        uc[2] = *uc;
                        uc[3] = (byte)(255);

                        *utmp = value;
                        utmp++;

                        p0m1 += 4;
                        // After the left pointers move one pixel, the centre and right pointers
                        // are re-derived from them so that row 1 of the window keeps aliasing row
                        // 0.
                        p1m1 = p0m1;
                        p2m1 += 4;
                        p0 = p0m1 + 4;
                        p1 = p0;
                        p2 = p2m1 + 4;
                        p0p1 = p0 + 4;
                        p1p1 = p0p1;
                        p2p1 = p2 + 4;
                    }

                    // bottom row
                    utmp = dstTop + cx * cy - cx + 1;

                    // src + cx*cy - 2cx is column 0 of row cy-2, as a pixel offset. For example,
                    // cx=4 and cy=3 give src + 4, which is row 1. The missing row cy is replaced
                    // by row cy-1, so every p2 pointer equals its p1 counterpart.
                    p0m1 = (byte*)(src + cx * cy - (cx << 1));
                    p1m1 = p0m1 + (cx << 2);
                    p2m1 = p1m1;
                    p0 = p0m1 + 4;
                    p1 = p1m1 + 4;
                    p2 = p1;
                    p0p1 = p0 + 4;
                    p1p1 = p1 + 4;
                    p2p1 = p1p1;

                    for (n = 0; n < cx - 2; n++)
                    {
                        answer = -*p0m1 - *p0 - *p0p1
                                 - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                                 - *p2m1 - *p2 - *p2p1;

                        answer = ((~(answer >> 31)) & answer);
                        mask = 0XFF - answer >> 31;
                        answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                        *uc = (byte)answer;
                        uc[1] = *uc;
                        uc[2] = *uc;
                        uc[3] = (byte)(255);

                        *utmp = value;
                        utmp++;

                        p0m1 += 4;
                        p1m1 += 4;
                        p2m1 = p1m1;
                        p0 = p0m1 + 4;
                        p1 = p1m1 + 4;
                        p2 = p1;
                        p0p1 = p0 + 4;
                        p1p1 = p1 + 4;
                        p2p1 = p1p1;
                    }
                }
                else
                {
                    // single row
                    utmp = dstTop + 1;

                    // With cy == 1, all three window rows are row 0, so only the horizontal
                    // neighbours and repeated copies of the centre take part.
                    p0m1 = (byte*)src;
                    p1m1 = p0m1;
                    p2m1 = p1m1;
                    p0 = p0m1 + 4;
                    p1 = p0;
                    p2 = p1;
                    p0p1 = p0 + 4;
                    p1p1 = p0p1;
                    p2p1 = p1p1;

                    for (n = 0; n < cx - 2; n++)
                    {
                        answer = -*p0m1 - *p0 - *p0p1
                                 - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                                 - *p2m1 - *p2 - *p2p1;

                        answer = ((~(answer >> 31)) & answer);
                        mask = 0XFF - answer >> 31;
                        answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                        *uc = (byte)answer;
                        uc[1] = *uc;
                        uc[2] = *uc;
                        uc[3] = (byte)(255);

                        *utmp = value;
                        utmp++;

                        p0m1 += 4;
                        p1m1 = p0m1;
                        p2m1 = p1m1;
                        p0 = p0m1 + 4;
                        p1 = p0;
                        p2 = p1;
                        p0p1 = p0 + 4;
                        p1p1 = p0p1;
                        p2p1 = p1p1;
                    }
                }
            }
            // Each corner combines two real rows and two real columns with the repeated edge
            // pixel, which needs at least 2x2. Smaller images fall through to the branches below.
            if (cx >= 2 && cy >= 2)
            {
                // top left
                utmp = dstTop;

                p0m1 = (byte*)src;
                p1m1 = p0m1;
                p2m1 = p1m1 + (cx << 2);
                p0 = p0m1;
                p1 = p0;
                p2 = p2m1;
                p0p1 = p0 + 4;
                p1p1 = p0p1;
                p2p1 = p2 + 4;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;

                // top right
                utmp = dstTop + cx - 1;

                // Top right uses the last pixel of rows 0 and 1, and both its row -1 and its
                // column cx repeat row 0 and the last column.
                p0p1 = (byte*)(src + cx - 1);
                p1p1 = p0p1;
                p2p1 = p1p1 + (cx << 2);
                p0 = p0p1;
                p1 = p0;
                p2 = p2p1;
                p0m1 = p0 - 4;
                p1m1 = p0m1;
                p2m1 = p2 - 4;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;

                // bottom left
                utmp = dstTop + cx * cy - cx;

                // Bottom left uses column 0 of rows cy-2 and cy-1, and both row cy and column -1
                // repeat the nearest real pixel.
                p0m1 = (byte*)(src + cx * cy - (cx << 1));
                p1m1 = p0m1 + (cx << 2);
                p2m1 = p1m1;
                p0 = p0m1;
                p1 = p1m1;
                p2 = p1;
                p0p1 = p0 + 4;
                p1p1 = p1 + 4;
                p2p1 = p1p1;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;

                // bottom right
                utmp = dstTop + cx * cy - 1;

                // src + cx*cy - cx - 1 is the last pixel of row cy-2, and the next row's last
                // pixel stands in for both row cy-1 and row cy.
                p0p1 = (byte*)(src + cx * cy - cx - 1);
                p1p1 = p0p1 + (cx << 2);
                p2p1 = p1p1;
                p0 = p0p1;
                p1 = p1p1;
                p2 = p1;
                p0m1 = p0 - 4;
                p1m1 = p1 - 4;
                p2m1 = p1m1;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;
            }
            else if (cx == 1 && cy == 1)
            {
                // All nine pointers are the one pixel, so the result is 9v - 8v = v. The output is
                // the input's first byte as grey.
                utmp = dstTop;

                p0m1 = (byte*)src;
                p1m1 = p0m1;
                p2m1 = p1m1;
                p0 = p0m1;
                p1 = p0;
                p2 = p1;
                p0p1 = p0;
                p1p1 = p0p1;
                p2p1 = p1p1;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;
            }
            else if (cx == 1)
            {
                // top
                utmp = dstTop;

                // Reached when cx == 1 and cy >= 2. This writes the top and bottom pixels, and the
                // single-column pass above has already written any rows between them. src + 4
                // bytes is row 1 here.
                p0m1 = (byte*)src;
                p1m1 = p0m1;
                p2m1 = p1m1 + 4;
                p0 = p0m1;
                p1 = p0;
                p2 = p2m1;
                p0p1 = p0;
                p1p1 = p0p1;
                p2p1 = p2;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;

                // bottom
                utmp = dstTop + cx * cy - cx;

                // With cx == 1, src + cx*cy - 2cx is row cy-2, and the 4-byte offset is the last
                // row, which also stands in for the missing row below.
                p0m1 = (byte*)(src + cx * cy - (cx << 1));
                p1m1 = p0m1 + 4;
                p2m1 = p1m1;
                p0 = p0m1;
                p1 = p1m1;
                p2 = p1;
                p0p1 = p0;
                p1p1 = p1;
                p2p1 = p1p1;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;
            }
            else
            {
                // left
                utmp = dstTop;

                // Reached only when cy == 1 and cx >= 2. This writes the two ends of the single
                // row, and the single-row pass above covers any columns between them.
                p0m1 = (byte*)src;
                p1m1 = p0m1;
                p2m1 = p1m1;
                p0 = p0m1;
                p1 = p0;
                p2 = p1;
                p0p1 = p0 + 4;
                p1p1 = p0p1;
                p2p1 = p1p1;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;

                // right
                utmp = dstTop + cx - 1;

                p0p1 = (byte*)(src + cx - 1);
                p1p1 = p0p1;
                p2p1 = p1p1;
                p0 = p0p1;
                p1 = p0;
                p2 = p1;
                p0m1 = p0 - 4;
                p1m1 = p0m1;
                p2m1 = p1m1;

                answer = -*p0m1 - *p0 - *p0p1
                         - *p1m1 + ((*p1 << 3) + *p1) - *p1p1
                         - *p2m1 - *p2 - *p2p1;

                answer = ((~(answer >> 31)) & answer);
                mask = 0XFF - answer >> 31;
                answer = ((~mask) & (answer)) | ((mask) & (0XFF));

                *uc = (byte)answer;
                uc[1] = *uc;
                uc[2] = *uc;
                uc[3] = (byte)(255);

                *utmp = value;
            }
            // The copy into src happens when the caller asked for it or when a temporary was used.
            // src is read throughout filtering, so the result must first be built elsewhere;
            // otherwise neighbours would read already-filtered values. When dst is given and
            // dstIsNotNull is false, src stays unchanged.
            if (dstIsNotNull || (bmpDst != null))
            {
                for (n = 0; n < ii; n++)
                {
                    src[n] = dstTop[n];
                }
            }

            // Releases the temporary on the normal path and clears the reference.
            if (bmpDst != null)
            {
                bmpDst.Dispose();
                bmpDst = null;
            }
        }
        catch (System.Exception dummy)
        {
            if (bmpDst != null)
            {
                bmpDst.Dispose();
                bmpDst = null;
            }
            // Any failure after the argument checks is passed to LookupMissException after the
            // temporary is released. This includes the AbortException above.
            throw new LookupMissException(dummy);
        }
    }

    /***************Filters****************/

    private static unsafe void SelectEdgeKernel(int type,
                                                int cx,
                                                int cy,
                                                uint* src,
                                                uint* dst,
                                                bool dstIsNotNull)
    {
        // Types outside 0 to 2 are rejected here, so the switch only receives 0, 1 or 2. Types 0
        // and 1 make the same ApplySharpen call, and type 2 runs the 3x3 filter above, with all
        // other arguments passed through unchanged.
        if (type < 0 || type > 2)
        {
            throw new InvalidArgumentException();
        }

        switch (type)
        {
            case 0:
                {
                    ApplySharpen(cx, cy, src, dst, dstIsNotNull);
                    break;
                }
            case 1:
                {
                    ApplySharpen(cx, cy, src, dst, dstIsNotNull);

                    break;
                }
            case 2:
                {
                    ApplySobelEdges2(cx, cy, src, dst, dstIsNotNull);
                    break;
                }
            default:
                {
                    throw new InvalidStateException();
                }
        }
    }

    /// <summary>
    /// The internal entry point checks the same 0-to-2 range. It sends types 0 and 1 to the same
    /// FilterNeighborhood call and type 2 to ApplyNeighborhoodFilter, passing the size, buffers and
    /// copy-back flag through unchanged.
    /// </summary>
    internal static unsafe void ExecuteEdgeFilter(int type,
                                                  int cx,
                                                  int cy,
                                                  uint* src,
                                                  uint* dst,
                                                  bool dstIsNotNull)
    {
        if (type < 0 || type > 2)
        {
            throw new InvalidArgumentException();
        }
        switch (type)
        {
            case 0:
                {

                    FilterNeighborhood(cx, cy, src, dst, dstIsNotNull);

                    break;
                }
            case 1:
                {

                    FilterNeighborhood(cx, cy, src, dst, dstIsNotNull);

                    break;
                }
            case 2:
                {
                    ApplyNeighborhoodFilter(cx, cy, src, dst, dstIsNotNull);

                    break;
                }
            default:
                {
                    throw new InvalidStateException();
                }
        }
    }
}
