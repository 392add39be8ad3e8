unsafe internal sealed partial class SobelFilter
{
    /// <summary>
    /// Sobel effect
    /// </summary>
    /// <param name="width">desired width of image</param>
    /// <param name="height">desired height of image</param>
    /// <param name="image_data">pointer to unmanaged image in memory</param>
    /// <param name="pimage_out">pointer to unmanaged image out in memory</param>
    unsafe private static void ComputeSobelEdges(int width, int height, uint* image_data, uint* pimage_out)
    {
        /*--------------------------------Declarations-----------------------------------*/
        uint pixel_data_next = 0x00000000;
        // pxdn views the four bytes of pixel_data_next. The variable starts at zero and only the
        // byte at offset 3 is ever written, so every output pixel has its other three bytes zero
        // and carries the edge value in byte 3 alone.
        byte* pxdn = (byte*)&pixel_data_next;
        // pout moves through the output in whole-pixel (uint) steps, while the nine pa pointers
        // move through the input in byte steps. One pixel to the right is therefore +1 on pout but
        // +4 on each pa pointer.
        uint* pout = null;
        int sumx, sumy;
        byte result;
        // The nine pointers form the 3x3 window around the output pixel: the first digit is the
        // column (0 left, 1 centre, 2 right) and the second is the row (0 above, 1 same, 2 below).
        // At the borders, a window entry that would fall outside the image is set equal to the
        // nearest pointer inside it, so the edge row or column is repeated.
        byte* pa00 = null, pa01 = null, pa02 = null, pa10 = null, pa11 = null, pa12 = null, pa20 = null, pa21 = null, pa22 = null;
        // Holds the sum of the two SquareTable entries; it is capped at 65535 before it indexes
        // SqrtByteTable.
        uint uch;

        /*-------------------------------End of declarations-------------------------------*/





        /*---------------------------------Parameter checking-----------------------------------*/
        if (width < 1)
        {
            // Zero or negative sizes are rejected before any pointer is formed from width or
            // height.
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        // Only null is tested here. Each buffer must hold width*height four-byte pixels stored row
        // after row, because the code reaches index width*height-1 in both.
        if (image_data == (byte*)0)
        {
            throw new InvalidArgumentException();
        }
        // Input and output must be separate buffers. The interior pass writes row 1 while windows
        // still to come read rows 0 to 2, so shared memory would feed earlier results back in as
        // input.
        if (pimage_out == (byte*)0)
        {
            throw new InvalidArgumentException();
        }
        /*--------------------------End of parameter checking--------------------------------*/


        /*---------------------------------Processing-----------------------------------*/


        /*------------------Bitmap setup-------------*/
        if (width >= 3 && height >= 3)
        {
            // Interior pass, needing at least three rows and columns. Output starts at row 1,
            // column 1 (pixel index width+1), and the window centred there has pa00 at input row
            // 0, column 0.
            pout = (uint*)(pimage_out + width + 1);
            pa00 = (byte*)image_data;
            // pa01 and pa02 are one and two rows down; one row is width*4 bytes.
            pa01 = pa00 + (width * 4);
            pa02 = pa01 + (width * 4);

            // The centre and right columns lie 4 and 8 bytes to the right of the left column, one
            // and two pixels on.
            pa10 = (byte*)(pa00 + 4);
            pa11 = (byte*)(pa01 + 4);
            pa12 = (byte*)(pa02 + 4);
            pa20 = (byte*)(pa10 + 4);
            pa21 = (byte*)(pa11 + 4);
            pa22 = (byte*)(pa12 + 4);
            // Runs height-2 rows of width-2 windows, so each pixel not on the image border gets
            // exactly one result from this nest.
            for (int i = 0; i < (height - 2); ++i)
            {
                for (int j = 0; j < width - 2; ++j)
                {
                    // sumx is the row below the centre minus the row above, weighted 3,7,3 across
                    // the columns. Only byte offset 3 of each pixel enters either sum. Example:
                    // the three upper pixels read 0 and all others read 100, giving sumx = 13*100
                    // = 1300.
                    sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                             + (-(*(pa20 + 0 + 3) * 3))) +
                             ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                             + (*(pa22 + 0 + 3) * 3));

                    // sumy is the left column minus the right, weighted 3,7,3 down the rows; the
                    // centre column is never read. In the example above each row is uniform, so
                    // sumy = 0.
                    sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                        + (*(pa01 + 0 + 3) * 7) + (-(
                        *(pa21 + 0 + 3) * 7)) +
                        (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                    // Each sum lies in -3315..3315 (13*255 either way). After the sign is dropped
                    // it indexes SquareTable within 0..3315.
                    if (sumx <= 0)
                    {
                        sumx = -sumx;
                    }
                    if (sumy <= 0)
                    {
                        sumy = -sumy;
                    }


                    // Any total above 65535 is cut to 65535, so every larger total gives the same
                    // output byte as 65535 itself.
                    uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                    if (uch > 65535)
                    {
                        uch = 65535;
                    }
                    // This byte from SqrtByteTable is the final edge value stored for the pixel.
                    result = ImageLookupTables.SqrtByteTable[uch];


                    *(pxdn + 3) = result;
                    *(pout) = pixel_data_next;



                    // One pixel right: pout by one uint, every window pointer by 4 bytes.
                    ++pout;
                    pa00 += 4;
                    pa01 += 4;
                    pa02 += 4;

                    pa10 += 4;
                    pa11 += 4;
                    pa12 += 4;
                    pa20 += 4;
                    pa21 += 4;
                    pa22 += 4;

                }
                // After width-2 steps the left column sits at column width-2, so adding 8 bytes
                // lands on column 0 of the next row. pout likewise goes from column width-1 to
                // column 1 of the next output row, skipping the border pixels done elsewhere.
                pout += 2;
                pa00 += 8;
                pa01 += 8;
                pa02 += 8;
                pa10 += 8;
                pa11 += 8;
                pa12 += 8;
                pa20 += 8;
                pa21 += 8;
                pa22 += 8;
            }


        }

        // Left and right border columns, rows 1 to height-2 only; the four corners are written by
        // the block further down.
        if (height >= 3)
        {
            if (width >= 2)
            {
                // Left column: output at row 1, column 0 (pixel index width).
                pout = (uint*)(pimage_out + width);
                pa00 = (byte*)(image_data);
                pa01 = pa00 + (width * 4);
                pa02 = pa01 + (width * 4);

                // The centre column is set equal to the left, so the missing column left of the
                // image is replaced by column 0; the right column is column 1.
                pa10 = pa00;
                pa11 = pa01;
                pa12 = pa02;
                pa20 = (byte*)(pa10 + 4);
                pa21 = (byte*)(pa11 + 4);
                pa22 = (byte*)(pa12 + 4);
                // One step per middle row. Each step goes down one row: pout by width pixels, the
                // input pointers by width*4 bytes.
                for (int i = 0; i < height - 2; ++i)
                {
                    // Because the centre column equals the left here, sumx weights column 0 by 10
                    // (3+7) and column 1 by 3. sumy still reads only the left and right columns.
                    sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                             + (-(*(pa20 + 0 + 3) * 3))) +
                             ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                             + (*(pa22 + 0 + 3) * 3));

                    sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                        + (*(pa01 + 0 + 3) * 7) + (-(
                        *(pa21 + 0 + 3) * 7)) +
                        (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                    if (sumx <= 0)
                    {
                        sumx = -sumx;
                    }
                    if (sumy <= 0)
                    {
                        sumy = -sumy;
                    }


                    uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                    if (uch > 65535)
                    {
                        uch = 65535;
                    }
                    result = ImageLookupTables.SqrtByteTable[uch];


                    *(pxdn + 3) = result;
                    *(pout) = pixel_data_next;


                    pout += width;
                    pa00 += width * 4;
                    pa01 += width * 4;
                    pa02 += width * 4;

                    // The centre and right columns are rebuilt from the advanced left column, so
                    // the repeated column stays in step at every row.
                    pa10 = pa00;
                    pa11 = pa01;
                    pa12 = pa02;

                    pa20 = (byte*)(pa10 + 4);
                    pa21 = (byte*)(pa11 + 4);
                    pa22 = (byte*)(pa12 + 4);

                }
                // Right column: output at row 1, column width-1 (pixel index 2*width-1). pa20 is
                // found in pixel units on image_data (column width-1 of row 0) before the cast to
                // bytes.
                pout = (uint*)(pimage_out + (width * 2) - 1);
                pa20 = (byte*)(image_data + width - 1);
                pa21 = (byte*)(pa20 + (width * 4));
                pa22 = (byte*)(pa21 + (width * 4));

                // Mirror of the left edge: the centre column copies the right column, and the left
                // column is 4 bytes back at column width-2.
                pa10 = pa20;
                pa11 = pa21;
                pa12 = pa22;
                pa00 = (byte*)(pa10 - 4);
                pa01 = (byte*)(pa11 - 4);
                pa02 = (byte*)(pa12 - 4);

                // Walks down the right edge, moving the right column one row per step and
                // rebuilding the other two from it.
                for (int i = 0; i < height - 2; ++i)
                {
                    // Here the centre equals the right column, so sumx weights column width-2 by 3
                    // and column width-1 by 10.
                    sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                             + (-(*(pa20 + 0 + 3) * 3))) +
                             ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                             + (*(pa22 + 0 + 3) * 3));

                    sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                        + (*(pa01 + 0 + 3) * 7) + (-(
                        *(pa21 + 0 + 3) * 7)) +
                        (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                    if (sumx <= 0)
                    {
                        sumx = -sumx;
                    }
                    if (sumy <= 0)
                    {
                        sumy = -sumy;
                    }


                    uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                    if (uch > 65535)
                    {
                        uch = 65535;
                    }
                    result = ImageLookupTables.SqrtByteTable[uch];


                    *(pxdn + 3) = result;
                    *(pout) = pixel_data_next;


                    pout += width;
                    pa20 += width * 4;
                    pa21 += width * 4;
                    pa22 += width * 4;

                    pa10 = pa20;
                    pa11 = pa21;
                    pa12 = pa22;

                    pa00 = (byte*)(pa10 - 4);
                    pa01 = (byte*)(pa11 - 4);
                    pa02 = (byte*)(pa12 - 4);
                }
            }
            else
            {
                // Single-column image (width 1) with at least three rows. Pixels of one column are
                // adjacent, so one row down is 4 bytes and row 1 has output index 1.
                pout = (uint*)(pimage_out + 1);
                pa00 = (byte*)(image_data);
                // pa01 and pa02 are rows 1 and 2, and the left, centre and right columns all point
                // at the same three pixels.
                pa01 = (byte*)(pa00 + 4);
                pa02 = (byte*)(pa01 + 4);

                pa10 = pa00;
                pa11 = pa01;
                pa12 = pa02;
                pa20 = (byte*)(pa10);
                pa21 = (byte*)(pa11);
                pa22 = (byte*)(pa12);
                // With all columns equal, sumy is always 0 and sumx = 13*(below - above). For
                // example, above 20 and below 60 gives sumx = 13*60 - 13*20 = 520.
                for (int i = 0; i < height - 2; ++i)
                {
                    sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                             + (-(*(pa20 + 0 + 3) * 3))) +
                             ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                             + (*(pa22 + 0 + 3) * 3));

                    sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                        + (*(pa01 + 0 + 3) * 7) + (-(
                        *(pa21 + 0 + 3) * 7)) +
                        (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                    if (sumx <= 0)
                    {
                        sumx = -sumx;
                    }
                    if (sumy <= 0)
                    {
                        sumy = -sumy;
                    }


                    uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                    if (uch > 65535)
                    {
                        uch = 65535;
                    }
                    result = ImageLookupTables.SqrtByteTable[uch];


                    *(pxdn + 3) = result;
                    *(pout) = pixel_data_next;


                    // Down one row: one pixel on pout, 4 bytes on each input pointer.
                    ++pout;
                    pa00 += 4;
                    pa01 += 4;
                    pa02 += 4;

                    // The centre and right columns are again made equal to the left after the
                    // move.
                    pa10 = pa00;
                    pa11 = pa01;
                    pa12 = pa02;
                    pa20 = pa10;
                    pa21 = pa11;
                    pa22 = pa12;



                }
            }
        }
        // Top and bottom border rows, columns 1 to width-2; corners are done later.
        if (width >= 3)
        {
            if (height >= 2)
            {
                // Top row: output from row 0, column 1. The window's upper and middle rows both
                // read image row 0, and its lower row reads row 1.
                pout = (uint*)(pimage_out + 1);
                pa00 = (byte*)image_data;
                pa01 = pa00;
                pa02 = pa01 + (width * 4);

                pa10 = (byte*)(pa00 + 4);
                pa11 = pa10;
                pa12 = (byte*)(pa02 + 4);
                pa20 = (byte*)(pa10 + 4);
                pa21 = pa20;
                pa22 = (byte*)(pa12 + 4);
                // Moves right one pixel per step. pa00 and pa02 advance, and the others are
                // rebuilt so that the middle row keeps repeating the upper one.
                for (int i = 0; i < width - 2; ++i)
                {
                    // sumx reads only the upper and lower window rows, giving 13*(row 1 - row 0)
                    // in the weighted sense. sumy weights row 0 by 10 and row 1 by 3.
                    sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                             + (-(*(pa20 + 0 + 3) * 3))) +
                             ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                             + (*(pa22 + 0 + 3) * 3));

                    sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                        + (*(pa01 + 0 + 3) * 7) + (-(
                        *(pa21 + 0 + 3) * 7)) +
                        (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                    if (sumx <= 0)
                    {
                        sumx = -sumx;
                    }
                    if (sumy <= 0)
                    {
                        sumy = -sumy;
                    }


                    uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                    if (uch > 65535)
                    {
                        uch = 65535;
                    }
                    result = ImageLookupTables.SqrtByteTable[uch];


                    *(pxdn + 3) = result;
                    *(pout) = pixel_data_next;


                    ++pout;
                    pa00 += 4;
                    pa01 = pa00;
                    pa02 += 4;

                    pa10 = (byte*)(pa00 + 4);
                    pa11 = pa10;
                    pa12 = (byte*)(pa02 + 4);
                    pa20 = (byte*)(pa10 + 4);
                    pa21 = pa20;
                    pa22 = (byte*)(pa12 + 4);

                }
                // Bottom row: output from the last row, column 1 (index width*height-width+1). The
                // window's upper row is image row height-2, and its middle and lower rows are both
                // the last row.
                pout = (uint*)(pimage_out + ((width * height) - width) + 1);
                pa00 = (byte*)(image_data + ((width * height) - (width * 2)));
                pa01 = pa00 + (width * 4);
                pa02 = pa01;

                pa10 = (byte*)(pa00 + 4);
                pa11 = (byte*)(pa01 + 4);
                pa12 = pa11;
                pa20 = (byte*)(pa10 + 4);
                pa21 = (byte*)(pa11 + 4);
                pa22 = pa21;

                // Same rightward walk, with pa02 rebuilt from pa01 each step so the lower row
                // repeats the middle.
                for (int i = 0; i < width - 2; ++i)
                {
                    sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                             + (-(*(pa20 + 0 + 3) * 3))) +
                             ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                             + (*(pa22 + 0 + 3) * 3));

                    sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                        + (*(pa01 + 0 + 3) * 7) + (-(
                        *(pa21 + 0 + 3) * 7)) +
                        (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                    if (sumx <= 0)
                    {
                        sumx = -sumx;
                    }
                    if (sumy <= 0)
                    {
                        sumy = -sumy;
                    }


                    uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                    if (uch > 65535)
                    {
                        uch = 65535;
                    }
                    result = ImageLookupTables.SqrtByteTable[uch];


                    *(pxdn + 3) = result;
                    *(pout) = pixel_data_next;


                    ++pout;
                    pa00 += 4;
                    pa01 += 4;
                    pa02 = pa01;

                    pa10 = (byte*)(pa00 + 4);
                    pa11 = (byte*)(pa01 + 4);
                    pa12 = (byte*)(pa02 + 4);
                    pa20 = (byte*)(pa10 + 4);
                    pa21 = (byte*)(pa11 + 4);
                    pa22 = (byte*)(pa12 + 4);


                }
            }
            else
            {
                // Single-row image (height 1, width at least 3). All three window rows are the
                // same pixels, so sumx is always 0 and sumy = 13*(left - right).
                pout = (uint*)(pimage_out + 1);
                pa00 = (byte*)image_data;
                pa01 = pa00;
                pa02 = pa01;

                pa10 = (byte*)(pa00 + 4);
                pa11 = pa10;
                pa12 = pa11;
                pa20 = (byte*)(pa10 + 4);
                pa21 = pa20;
                pa22 = pa21;
                // Covers pixels 1 to width-2; the two end pixels are written by the branch for a
                // single row near the end.
                for (int i = 0; i < width - 2; ++i)
                {
                    sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                             + (-(*(pa20 + 0 + 3) * 3))) +
                             ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                             + (*(pa22 + 0 + 3) * 3));

                    // Example: left neighbour 90, right neighbour 30 gives sumy = 13*90 - 13*30 =
                    // 780.
                    sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                        + (*(pa01 + 0 + 3) * 7) + (-(
                        *(pa21 + 0 + 3) * 7)) +
                        (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                    if (sumx <= 0)
                    {
                        sumx = -sumx;
                    }
                    if (sumy <= 0)
                    {
                        sumy = -sumy;
                    }


                    uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                    if (uch > 65535)
                    {
                        uch = 65535;
                    }
                    result = ImageLookupTables.SqrtByteTable[uch];


                    *(pxdn + 3) = result;
                    *(pout) = pixel_data_next;


                    ++pout;
                    pa00 += 4;
                    pa01 = pa00;
                    pa02 = pa01;

                    pa10 = (byte*)(pa00 + 4);
                    pa11 = pa10;
                    pa12 = pa11;
                    pa20 = (byte*)(pa10 + 4);
                    pa21 = pa20;
                    pa22 = pa21;

                }
            }



        }

        // Four corners, each a window with both its outside row and its outside column replaced by
        // the nearest image pixels; this needs at least two rows and two columns.
        if (width >= 2 && height >= 2)
        {
            // Top-left: the window reads only rows 0-1 and columns 0-1, with row 0 and column 0
            // each used twice.
            pout = (uint*)(pimage_out);
            pa00 = (byte*)image_data;
            pa01 = pa00;
            pa02 = pa01 + (width * 4);

            pa10 = pa00;
            pa11 = pa10;
            pa12 = pa02;
            pa20 = (byte*)(pa10 + 4);
            pa21 = pa20;
            pa22 = (byte*)(pa12 + 4);

            sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                     + (-(*(pa20 + 0 + 3) * 3))) +
                     ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                     + (*(pa22 + 0 + 3) * 3));

            sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                + (*(pa01 + 0 + 3) * 7) + (-(
                *(pa21 + 0 + 3) * 7)) +
                (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

            if (sumx <= 0)
            {
                sumx = -sumx;
            }
            if (sumy <= 0)
            {
                sumy = -sumy;
            }


            uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
            if (uch > 65535)
            {
                uch = 65535;
            }
            result = ImageLookupTables.SqrtByteTable[uch];


            *(pxdn + 3) = result;
            *(pout) = pixel_data_next;
            // Top-right: output index width-1. The centre and right columns read column width-1,
            // and the left column reads width-2.
            pout = (uint*)(pimage_out + width - 1);
            pa20 = (byte*)(image_data + width - 1);
            pa21 = pa20;
            pa22 = pa21 + (width * 4);

            pa10 = pa20;
            pa11 = pa10;
            pa12 = pa22;
            pa00 = (byte*)(pa10 - 4);
            pa01 = pa00;
            pa02 = (byte*)(pa12 - 4);

            sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                     + (-(*(pa20 + 0 + 3) * 3))) +
                     ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                     + (*(pa22 + 0 + 3) * 3));

            sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                + (*(pa01 + 0 + 3) * 7) + (-(
                *(pa21 + 0 + 3) * 7)) +
                (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

            if (sumx <= 0)
            {
                sumx = -sumx;
            }
            if (sumy <= 0)
            {
                sumy = -sumy;
            }


            uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
            if (uch > 65535)
            {
                uch = 65535;
            }
            result = ImageLookupTables.SqrtByteTable[uch];


            *(pxdn + 3) = result;
            *(pout) = pixel_data_next;


            // Bottom-left: output index width*height-width. The window's middle and lower rows
            // read the last row, and its upper row reads row height-2.
            pout = (uint*)(pimage_out + ((width * height) - width));
            pa00 = (byte*)(image_data + ((width * height) - (width * 2)));
            pa01 = pa00 + (width * 4);
            pa02 = pa01;

            pa10 = pa00;
            pa11 = pa01;
            pa12 = pa11;
            pa20 = (byte*)(pa10 + 4);
            pa21 = (byte*)(pa11 + 4);
            pa22 = pa21;

            sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                     + (-(*(pa20 + 0 + 3) * 3))) +
                     ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                     + (*(pa22 + 0 + 3) * 3));

            sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                + (*(pa01 + 0 + 3) * 7) + (-(
                *(pa21 + 0 + 3) * 7)) +
                (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

            if (sumx <= 0)
            {
                sumx = -sumx;
            }
            if (sumy <= 0)
            {
                sumy = -sumy;
            }


            uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
            if (uch > 65535)
            {
                uch = 65535;
            }
            result = ImageLookupTables.SqrtByteTable[uch];


            *(pxdn + 3) = result;
            *(pout) = pixel_data_next;


            // Bottom-right: output index width*height-1. pa20 is row height-2, column width-1,
            // found in pixel units before the cast, and pa21 is one row later.
            pout = (uint*)(pimage_out + (width * height) - 1);
            pa20 = (byte*)(image_data + (width * height) - width - 1);
            pa21 = pa20 + (width * 4);
            pa22 = pa21;

            pa10 = pa20;
            pa11 = pa21;
            pa12 = pa11;
            pa00 = (byte*)(pa10 - 4);
            pa01 = (byte*)(pa11 - 4);
            pa02 = pa01;

            sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                     + (-(*(pa20 + 0 + 3) * 3))) +
                     ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                     + (*(pa22 + 0 + 3) * 3));

            sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                + (*(pa01 + 0 + 3) * 7) + (-(
                *(pa21 + 0 + 3) * 7)) +
                (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

            if (sumx <= 0)
            {
                sumx = -sumx;
            }
            if (sumy <= 0)
            {
                sumy = -sumy;
            }


            uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
            if (uch > 65535)
            {
                uch = 65535;
            }
            result = ImageLookupTables.SqrtByteTable[uch];


            *(pxdn + 3) = result;
            *(pout) = pixel_data_next;
        }
        else
        {
            // Reached when width or height is 1. The middle pixels of a single row or column were
            // written by the earlier branches, so only the one or two end pixels remain.
            if (width == 1 && height == 1)
            {
                // 1x1 image: all nine pointers name the only pixel, so both sums are 0 and the
                // output is SqrtByteTable at SquareTable[0] + SquareTable[0].
                pout = (uint*)(pimage_out);
                pa00 = (byte*)(image_data);
                pa01 = pa00;
                pa02 = pa01;

                pa10 = pa00;
                pa11 = pa10;
                pa12 = pa11;
                pa20 = pa10;
                pa21 = pa20;
                pa22 = pa21;

                sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                         + (-(*(pa20 + 0 + 3) * 3))) +
                         ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                         + (*(pa22 + 0 + 3) * 3));

                sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                    + (*(pa01 + 0 + 3) * 7) + (-(
                    *(pa21 + 0 + 3) * 7)) +
                    (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                if (sumx <= 0)
                {
                    sumx = -sumx;
                }
                if (sumy <= 0)
                {
                    sumy = -sumy;
                }


                uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                if (uch > 65535)
                {
                    uch = 65535;
                }
                result = ImageLookupTables.SqrtByteTable[uch];


                *(pxdn + 3) = result;
                *(pout) = pixel_data_next;

            }
            else if (width == 1)
            {
                // Width 1, height at least 2, top pixel first. Row 0 serves as the window's upper
                // and middle rows, and row 1 (4 bytes on) as its lower row. For height 2 this
                // branch writes both pixels.
                pout = (uint*)(pimage_out);
                pa00 = (byte*)(image_data);
                pa01 = pa00;
                pa02 = (byte*)(pa01 + 4);

                pa10 = pa00;
                pa11 = pa10;
                pa12 = pa02;
                pa20 = pa10;
                pa21 = pa20;
                pa22 = pa12;

                // Columns are all equal here, so sumy is 0 and sumx = 13*(row 1 - row 0).
                sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                         + (-(*(pa20 + 0 + 3) * 3))) +
                         ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                         + (*(pa22 + 0 + 3) * 3));

                sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                    + (*(pa01 + 0 + 3) * 7) + (-(
                    *(pa21 + 0 + 3) * 7)) +
                    (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                if (sumx <= 0)
                {
                    sumx = -sumx;
                }
                if (sumy <= 0)
                {
                    sumy = -sumy;
                }


                uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                if (uch > 65535)
                {
                    uch = 65535;
                }
                result = ImageLookupTables.SqrtByteTable[uch];


                *(pxdn + 3) = result;
                *(pout) = pixel_data_next;

                // Last pixel, index height-1. With width 1, width*height-width*2 is row height-2,
                // and pa01, 4 bytes later, is the last row, reused as the lower row.
                pout = (uint*)(pimage_out + (width * height) - 1);

                pa00 = (byte*)(image_data + (width * height) - (width * 2));
                pa01 = (byte*)(pa00 + 4);
                pa02 = pa01;

                pa10 = pa00;
                pa11 = pa01;
                pa12 = pa11;
                pa20 = pa10;
                pa21 = pa11;
                pa22 = pa21;

                sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                         + (-(*(pa20 + 0 + 3) * 3))) +
                         ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                         + (*(pa22 + 0 + 3) * 3));

                sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                    + (*(pa01 + 0 + 3) * 7) + (-(
                    *(pa21 + 0 + 3) * 7)) +
                    (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                if (sumx <= 0)
                {
                    sumx = -sumx;
                }
                if (sumy <= 0)
                {
                    sumy = -sumy;
                }


                uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                if (uch > 65535)
                {
                    uch = 65535;
                }
                result = ImageLookupTables.SqrtByteTable[uch];


                *(pxdn + 3) = result;
                *(pout) = pixel_data_next;
            }
            else
            {
                /*
              
                width > 1 && height == 1
                 */

                pout = (uint*)(pimage_out);
                // Height 1, width at least 2, left end first. The left and centre columns read
                // pixel 0, the right column reads pixel 1, and all three rows are the same.
                pa00 = (byte*)(image_data);
                pa01 = pa00;
                pa02 = pa01;

                pa10 = pa00;
                pa11 = pa10;
                pa12 = pa11;
                pa20 = (byte*)(pa10 + 4);
                pa21 = pa20;
                pa22 = pa21;

                sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                         + (-(*(pa20 + 0 + 3) * 3))) +
                         ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                         + (*(pa22 + 0 + 3) * 3));

                sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                    + (*(pa01 + 0 + 3) * 7) + (-(
                    *(pa21 + 0 + 3) * 7)) +
                    (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                if (sumx <= 0)
                {
                    sumx = -sumx;
                }
                if (sumy <= 0)
                {
                    sumy = -sumy;
                }


                uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                if (uch > 65535)
                {
                    uch = 65535;
                }
                result = ImageLookupTables.SqrtByteTable[uch];


                *(pxdn + 3) = result;
                *(pout) = pixel_data_next;
                // Right end at index width-1. The centre and right columns read pixel width-1, and
                // the left column reads the pixel before it.
                pout = (uint*)(pimage_out + width - 1);
                pa20 = (byte*)(image_data + width - 1);
                pa21 = pa20;
                pa22 = pa21;

                pa10 = pa20;
                pa11 = pa10;
                pa12 = pa11;
                pa00 = (byte*)(pa20 - 4);
                pa01 = pa00;
                pa02 = pa01;

                // The rows are identical, so sumx is 0 and sumy = 13*(pixel width-2 minus pixel
                // width-1).
                sumx = (-(*(pa00 + 0 + 3) * 3) + (-(*(pa10 + 0 + 3) * 7))
                         + (-(*(pa20 + 0 + 3) * 3))) +
                         ((*(pa02 + 0 + 3) * 3) + (*(pa12 + 0 + 3) * 7)
                         + (*(pa22 + 0 + 3) * 3));

                sumy = (*(pa00 + 0 + 3) * 3) + (-(*(pa20 + 0 + 3) * 3))
                    + (*(pa01 + 0 + 3) * 7) + (-(
                    *(pa21 + 0 + 3) * 7)) +
                    (*(pa02 + 0 + 3) * 3) + (-(*(pa22 + 0 + 3) * 3));

                if (sumx <= 0)
                {
                    sumx = -sumx;
                }
                if (sumy <= 0)
                {
                    sumy = -sumy;
                }


                uch = ImageLookupTables.SquareTable[sumx] + ImageLookupTables.SquareTable[sumy];
                if (uch > 65535)
                {
                    uch = 65535;
                }
                result = ImageLookupTables.SqrtByteTable[uch];


                *(pxdn + 3) = result;
                *(pout) = pixel_data_next;

            }




        }



        /*------------------End Processing-------------*/

        return;

    }


}
