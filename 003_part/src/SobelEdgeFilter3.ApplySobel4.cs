sealed partial class SobelEdgeFilter3
{
   /// <summary>
   /// Writes an edge map of a w-by-h image of 32-bit pixels from src into dst, both read as w*h
   /// pixels in row-major order. Each output pixel is scored by EdgeStrength from the fourth byte
   /// of its eight neighbours. Separate passes handle the interior, edge columns, edge rows and
   /// corners, and a neighbour outside the image is replaced by the nearest in-image pixel.
   /// Together the passes write every dst pixel exactly once for any w and h of at least 1.
   /// </summary>
   static unsafe void ApplySobel4(int w, int h, uint* src, uint* dst)
   {
      // result starts at zero and only its byte at offset 3 is ever overwritten, so every stored
      // pixel has its other three bytes zero.
      uint result = 0;
      byte* result_8u;
      uint* q_result;
      byte* nw_p;
      byte* n_p;
      byte* ne_p;
      byte* w_p;
      byte* c_p;
      byte* e_p;
      byte* sw_p;
      byte* s_p;
      byte* se_p;
      if (w < 1)
         throw new InvalidArgumentException();
      if (h < 1)
         throw new InvalidArgumentException();
      if (src == null)
         throw new InvalidArgumentException();
      if (dst == null)
         throw new InvalidArgumentException();
      result_8u = (byte*)&result;
      if (w >= 3 && h >= 3)
      {
         // inner pixels.
         q_result = dst + w + 1;
         // These are byte pointers, so w << 2 bytes is one row of pixels; the nine pointers start
         // on the top-left 3x3 block, whose centre is row 1, column 1, the pixel q_result points
         // at.
         nw_p = (byte*)src;
         w_p = nw_p + (w << 2);
         sw_p = w_p + (w << 2);
         n_p = nw_p + 4;
         c_p = w_p + 4;
         s_p = sw_p + 4;
         ne_p = n_p + 4;
         e_p = c_p + 4;
         se_p = s_p + 4;
         for (int y = 0; y < h - 2; y++)
         {
            for (int x = 0; x < w - 2; x++)
            {
               result_8u[3] = EdgeStrength(nw_p, n_p, ne_p, w_p, e_p, sw_p, s_p, se_p);
               *(q_result) = result;
               ++q_result;
               nw_p += 4; n_p += 4; ne_p += 4;
               w_p += 4; c_p += 4; e_p += 4;
               sw_p += 4; s_p += 4; se_p += 4;
            }
            // After w-2 steps q_result is at column w-1; two more pixels (8 bytes for the byte
            // pointers) land on column 1 of the next row. For w=5, row 1 ends after column 3 and
            // row 2 resumes at column 1.
            q_result += 2;
            nw_p += 8; n_p += 8; ne_p += 8;
            w_p += 8; c_p += 8; e_p += 8;
            sw_p += 8; s_p += 8; se_p += 8;
         }
      }
      if (h >= 3)
      {
         if (w >= 2)
         {
            // left column.
            q_result = dst + w;
            // nw_p, w_p and sw_p walk down column 0 one row apart, starting with rows 0 to 2 for
            // output row 1.
            nw_p = (byte*)src;
            w_p = nw_p + (w << 2);
            sw_p = w_p + (w << 2);
            for (int i = 0; i < h - 2; i++)
            {
               // With no column to the left, the west-side neighbours are the column-0 pixels
               // themselves; only the east side reads column 1.
               n_p = nw_p;
               c_p = w_p;
               s_p = sw_p;
               ne_p = n_p + 4;
               e_p = c_p + 4;
               se_p = s_p + 4;
               result_8u[3] = EdgeStrength(nw_p, n_p, ne_p, w_p, e_p, sw_p, s_p, se_p);
               *(q_result) = result;
               q_result += w;
               nw_p += w << 2;
               w_p += w << 2;
               sw_p += w << 2;
            }
            // right column.
            q_result = dst + (w << 1) - 1;
            // src + w is the start of row 1, so stepping back 4 bytes gives the last pixel of row
            // 0; the east side walks down the last column and the west side reads the column
            // before it.
            ne_p = (byte*)(src + w) - 4;
            e_p = ne_p + (w << 2);
            se_p = e_p + (w << 2);
            for (int i = 0; i < h - 2; i++)
            {
               n_p = ne_p;
               c_p = e_p;
               s_p = se_p;
               nw_p = n_p - 4;
               w_p = c_p - 4;
               sw_p = s_p - 4;
               result_8u[3] = EdgeStrength(nw_p, n_p, ne_p, w_p, e_p, sw_p, s_p, se_p);
               *(q_result) = result;
               q_result += w;
               ne_p += w << 2;
               e_p += w << 2;
               se_p += w << 2;
            }
         }
         else
         {
            // one-column.
            q_result = dst + 1;
            // With one pixel per row, consecutive rows are 4 bytes apart, so these point at rows
            // 0, 1 and 2.
            nw_p = (byte*)src;
            w_p = nw_p + 4;
            sw_p = w_p + 4;
            for (int i = 0; i < h - 2; i++)
            {
               // Each row is passed as its own left, centre and right neighbour, so the horizontal
               // sums cancel to zero and only the difference between the rows above and below
               // counts.
               result_8u[3] = EdgeStrength(nw_p, nw_p, nw_p, w_p, w_p, sw_p, sw_p, sw_p);
               *(q_result) = result;
               ++q_result;
               nw_p += 4;
               w_p += 4;
               sw_p += 4;
            }
         }
      }
      if (w >= 3)
      {
         if (h >= 2)
         {
            // top row.
            q_result = dst + 1;
            // Row 0 serves both as the row being written and as its missing north row; sw_p, s_p
            // and se_p read row 1.
            nw_p = (byte*)src;
            n_p = nw_p + 4;
            ne_p = n_p + 4;
            sw_p = nw_p + (w << 2);
            s_p = sw_p + 4;
            se_p = s_p + 4;
            for (int i = 0; i < w - 2; i++)
            {
               result_8u[3] = EdgeStrength(nw_p, n_p, ne_p, nw_p, ne_p, sw_p, s_p, se_p);
               *(q_result) = result;
               ++q_result;
               nw_p += 4; n_p += 4; ne_p += 4;
               sw_p += 4; s_p += 4; se_p += 4;
            }
            // bottom row.
            q_result = dst + w * h - w + 1;
            // w * h - 2w is the first pixel of row h-2; w_p then points at row h-1, the row being
            // written, which is also passed as the south row.
            nw_p = (byte*)(src + w * h - (w << 1));
            n_p = nw_p + 4;
            ne_p = n_p + 4;
            w_p = nw_p + (w << 2);
            c_p = w_p + 4;
            e_p = c_p + 4;
            for (int i = 0; i < w - 2; i++)
            {
               result_8u[3] = EdgeStrength(nw_p, n_p, ne_p, w_p, e_p, w_p, c_p, e_p);
               *(q_result) = result;
               ++q_result;
               nw_p += 4; n_p += 4; ne_p += 4;
               w_p += 4; c_p += 4; e_p += 4;
            }
         }
         else
         {
            // one-row.
            q_result = dst + 1;
            w_p = (byte*)src;
            c_p = w_p + 4;
            e_p = c_p + 4;
            for (int i = 0; i < w - 2; i++)
            {
               // All three neighbour rows are this single row, so the vertical sums cancel and
               // only left-right differences count.
               result_8u[3] = EdgeStrength(w_p, c_p, e_p, w_p, e_p, w_p, c_p, e_p);
               *(q_result) = result;
               ++q_result;
               w_p += 4;
               c_p += 4;
               e_p += 4;
            }
         }
      }
      // For images at least 2 by 2 the corners complete the output, so the method returns after
      // them; images with w == 1 or h == 1 fall through to the cases below.
      if (w >= 2 && h >= 2)
      {
         // top-left corner.
         q_result = dst;
         c_p = (byte*)src;
         e_p = c_p + 4;
         s_p = c_p + (w << 2);
         se_p = s_p + 4;
         // The corner pixel stands in for each missing neighbour, here north-west, north and west.
         result_8u[3] = EdgeStrength(c_p, c_p, e_p, c_p, e_p, s_p, s_p, se_p);
         *(q_result) = result;
         // top-right corner.
         q_result = dst + w - 1;
         c_p = (byte*)(src + w) - 4;
         w_p = c_p - 4;
         s_p = c_p + (w << 2);
         sw_p = s_p - 4;
         result_8u[3] = EdgeStrength(w_p, c_p, c_p, w_p, c_p, sw_p, s_p, s_p);
         *(q_result) = result;
         // bottom-left corner.
         q_result = dst + w * h - w;
         n_p = (byte*)(src + w * h - (w << 1));
         ne_p = n_p + 4;
         c_p = n_p + (w << 2);
         e_p = c_p + 4;
         result_8u[3] = EdgeStrength(n_p, n_p, ne_p, c_p, e_p, c_p, c_p, e_p);
         *(q_result) = result;
         // bottom-right corner.
         q_result = dst + w * h - 1;
         n_p = (byte*)(src + w * h - w) - 4;
         nw_p = n_p - 4;
         c_p = n_p + (w << 2);
         w_p = c_p - 4;
         result_8u[3] = EdgeStrength(nw_p, n_p, n_p, w_p, c_p, w_p, c_p, c_p);
         *(q_result) = result;
         return;
      }
      // A 1x1 image passes the same pixel for all eight neighbours, so every kernel sum is zero.
      if (w == 1 && h == 1)
      {
         // single pixel.
         q_result = dst;
         c_p = (byte*)src;
         result_8u[3] = EdgeStrength(c_p, c_p, c_p, c_p, c_p, c_p, c_p, c_p);
         *(q_result) = result;
         return;
      }
      // A single column with h >= 2; the one-column pass already wrote rows 1 to h-2 when h >= 3.
      if (w == 1)
      {
         // top of one-column.
         q_result = dst;
         c_p = (byte*)src;
         s_p = c_p + 4;
         result_8u[3] = EdgeStrength(c_p, c_p, c_p, c_p, c_p, s_p, s_p, s_p);
         *(q_result) = result;
         // bottom of one-column.
         q_result = dst + w * h - w;
         // With w == 1, w * h - 2w is h - 2, so n_p is the second-to-last row and c_p the last.
         n_p = (byte*)(src + w * h - (w << 1));
         c_p = n_p + 4;
         result_8u[3] = EdgeStrength(n_p, n_p, n_p, c_p, c_p, c_p, c_p, c_p);
         *(q_result) = result;
         return;
      }
      // left end of one-row.
      q_result = dst;
      // Only h == 1 with w >= 2 remains; the one-row pass wrote columns 1 to w-2 when w >= 3.
      c_p = (byte*)src;
      e_p = c_p + 4;
      result_8u[3] = EdgeStrength(c_p, c_p, e_p, c_p, e_p, c_p, c_p, e_p);
      *(q_result) = result;
      // right end of one-row.
      q_result = dst + w - 1;
      c_p = (byte*)(src + w) - 4;
      w_p = c_p - 4;
      result_8u[3] = EdgeStrength(w_p, c_p, c_p, w_p, c_p, w_p, c_p, c_p);
      *(q_result) = result;
   }

   /// <summary>
   /// Scores one pixel from byte 3 of its eight neighbours; the centre pixel is not used. An
   /// axis-aligned and a diagonal pair of 3x3 kernels with weights 3 and 9 are applied, each pair's
   /// absolute responses are looked up in SquareTable, summed, clamped and looked up in
   /// SqrtByteTable, and the larger result is returned.
   /// </summary>
   static unsafe byte EdgeStrength(byte* nw_p, byte* n_p, byte* ne_p, byte* w_p, byte* e_p, byte* sw_p, byte* s_p, byte* se_p)
   {
      int leftval;
      int rightval;
      uint checksum;
      byte visible;
      byte diagonal;
      nw_p += 3; n_p += 3; ne_p += 3;
      w_p += 3; e_p += 3;
      sw_p += 3; s_p += 3; se_p += 3;
      // (v << 1) + v is 3v and (v << 3) + v is 9v, so this is the south row minus the north row
      // weighted 3, 9, 3. Each absolute sum is at most 15 * 255 = 3825, which bounds the
      // SquareTable index.
      leftval = -(((*nw_p) << 1) + (*nw_p))
         + -(((*n_p) << 3) + (*n_p))
         + -(((*ne_p) << 1) + (*ne_p))
         + (((*sw_p) << 1) + (*sw_p))
         + (((*s_p) << 3) + (*s_p))
         + (((*se_p) << 1) + (*se_p));
      // Same 3, 9, 3 weights across columns: west column minus east column.
      rightval = (((*nw_p) << 1) + (*nw_p))
         + -(((*ne_p) << 1) + (*ne_p))
         + (((*w_p) << 3) + (*w_p))
         + -(((*e_p) << 3) + (*e_p))
         + (((*sw_p) << 1) + (*sw_p))
         + -(((*se_p) << 1) + (*se_p));
      if (leftval < 0)
         leftval = -leftval;
      if (rightval < 0)
         rightval = -rightval;
      checksum = ImageLookupTables.SquareTable[leftval] + ImageLookupTables.SquareTable[rightval];
      // The sum is clamped so that SqrtByteTable is never indexed past 65535.
      if (checksum > 65535) checksum = 65535;
      visible = ImageLookupTables.SqrtByteTable[checksum];
      // Diagonal kernel: 9 on se minus 9 on nw, 3 on e and s minus 3 on n and w, zero on ne and
      // sw.
      leftval = -(((*nw_p) << 3) + (*nw_p))
         + -(((*n_p) << 1) + (*n_p))
         + -(((*w_p) << 1) + (*w_p))
         + (((*e_p) << 1) + (*e_p))
         + (((*s_p) << 1) + (*s_p))
         + (((*se_p) << 3) + (*se_p));
      // The opposite diagonal: 9 on sw minus 9 on ne, 3 on w and s minus 3 on n and e, zero on nw
      // and se.
      rightval = -(((*n_p) << 1) + (*n_p))
         + -(((*ne_p) << 3) + (*ne_p))
         + (((*w_p) << 1) + (*w_p))
         + -(((*e_p) << 1) + (*e_p))
         + (((*sw_p) << 3) + (*sw_p))
         + (((*s_p) << 1) + (*s_p));
      if (leftval < 0)
         leftval = -leftval;
      if (rightval < 0)
         rightval = -rightval;
      checksum = ImageLookupTables.SquareTable[leftval] + ImageLookupTables.SquareTable[rightval];
      if (checksum > 65535) checksum = 65535;
      diagonal = ImageLookupTables.SqrtByteTable[checksum];
      // Keeps the stronger score; in a flat region all four sums are zero and the result is
      // SqrtByteTable[SquareTable[0] * 2].
      if (diagonal > visible) visible = diagonal;
      return visible;
   }
}
