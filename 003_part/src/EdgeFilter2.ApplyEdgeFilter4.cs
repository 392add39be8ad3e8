/*
 * Runs a 3x3 gradient filter over a 32-bit-per-pixel image, treating each of a pixel's four bytes
 * as its own channel. The two buffers hold width*height pixels row by row, with no padding.
 * ApplyEdgeFilter4 makes separate passes for the interior, the side columns, the top and bottom
 * rows and the corners. At the borders it passes repeated edge pointers in place of neighbours
 * outside the image. FilterPixel turns the eight neighbours into one output pixel.
 */
using System;

internal sealed unsafe partial class EdgeFilter2
{
	private static void ApplyEdgeFilter4(int width, int height, UInt32* srcImg, UInt32* dstImg)
	{
		UInt32* po;
		Byte* p0;
		Byte* p1;

		if (width < 1) throw new InvalidArgumentException();
		if (height < 1) throw new InvalidArgumentException();
		if (srcImg == null) throw new InvalidArgumentException();
		if (dstImg == null) throw new InvalidArgumentException();

		//Inner area
		if (width >= 3 && height >= 3) {
			// Output starts at row 1, column 1; p0, p1 and p2 point at the upper-left neighbour in
			// the rows above, at and below it.
			po = dstImg + width + 1;
			p0 = (Byte*)(srcImg);
			p1 = p0 + (width << 2);
			Byte* p2 = p1 + (width << 2);

			for (Int32 j = 0; j < height - 2; j++) {
				for (Int32 i = 0; i < width - 2; i++) {
					*po = FilterPixel(p0, p0 + 4, p0 + 8, p1, p1 + 8, p2, p2 + 4, p2 + 8);
					po++;
					p0 += 4;
					p1 += 4;
					p2 += 4;
				}

				// Skips the last column of this row and the first of the next: with width 5, three
				// 4-byte steps plus 8 make one 20-byte row.
				po += 2;
				p0 += 8;
				p1 += 8;
				p2 += 8;
			}
		}

		//Left and right columns
		if (height >= 3) {
			if (width >= 2) {
				po = dstImg + width;
				p0 = (Byte*)(srcImg);
				p1 = p0 + (width << 2);
				Byte* p2 = p1 + (width << 2);

				// Column 0 has no left neighbour, so the left-hand pointers repeat the column
				// itself.
				for (Int32 j = 0; j < height - 2; j++) {
					*po = FilterPixel(p0, p0, p0 + 4, p1, p1 + 4, p2, p2, p2 + 4);
					po += width;
					p0 += width << 2;
					p1 += width << 2;
					p2 += width << 2;
				}

				po = dstImg + (width << 1) - 1;
				p0 = (Byte*)(srcImg + width) - 4;
				p1 = p0 + (width << 2);
				p2 = p1 + (width << 2);

				for (Int32 j = 0; j < height - 2; j++) {
					*po = FilterPixel(p0 - 4, p0, p0, p1 - 4, p1, p2 - 4, p2, p2);
					po += width;
					p0 += width << 2;
					p1 += width << 2;
					p2 += width << 2;
				}
			}
			else {
				// With width 1 a row is 4 bytes, so p1 and p2 are the pixels below and every
				// neighbour column repeats the centre.
				po = dstImg + 1;
				p0 = (Byte*)(srcImg);
				p1 = p0 + 4;
				Byte* p2 = p1 + 4;

				for (Int32 j = 0; j < height - 2; j++) {
					*po = FilterPixel(p0, p0, p0, p1, p1, p2, p2, p2);
					po++;
					p0 += 4;
					p1 += 4;
					p2 += 4;
				}
			}
		}

		//Top and bottom rows
		if (width >= 3) {
			if (height >= 2) {
				// The missing row above is replaced by row 0 itself; the bottom pass likewise
				// repeats row height-1.
				po = dstImg + 1;
				p0 = (Byte*)(srcImg);
				p1 = p0 + (width << 2);

				for (Int32 i = 0; i < width - 2; i++) {
					*po = FilterPixel(p0, p0 + 4, p0 + 8, p0, p0 + 8, p1, p1 + 4, p1 + 8);
					po++;
					p0 += 4;
					p1 += 4;
				}

				po = dstImg + (width * height) - width + 1;
				p0 = (Byte*)(srcImg + (width * height) - (width << 1));
				p1 = p0 + (width << 2);

				for (Int32 i = 0; i < width - 2; i++) {
					*po = FilterPixel(p0, p0 + 4, p0 + 8, p1, p1 + 8, p1, p1 + 4, p1 + 8);
					po++;
					p0 += 4;
					p1 += 4;
				}
			}
			else {
				// Height 1: one row serves as upper, middle and lower row.
				po = dstImg + 1;
				p0 = (Byte*)(srcImg);

				for (Int32 i = 0; i < width - 2; i++) {
					*po = FilterPixel(p0, p0 + 4, p0 + 8, p0, p0 + 8, p0, p0 + 4, p0 + 8);
					po++;
					p0 += 4;
				}
			}
		}

		//Corners
		if (width >= 2 && height >= 2) {
			po = dstImg;
			p0 = (Byte*)(srcImg);
			p1 = p0 + (width << 2);
			*po = FilterPixel(p0, p0, p0 + 4, p0, p0 + 4, p1, p1, p1 + 4);

			po = dstImg + width - 1;
			p0 = (Byte*)(srcImg + width) - 4;
			p1 = p0 + (width << 2);
			*po = FilterPixel(p0 - 4, p0, p0, p0 - 4, p0, p1 - 4, p1, p1);

			po = dstImg + (width * height) - width;
			p0 = (Byte*)(srcImg + (width * height) - (width << 1));
			p1 = p0 + (width << 2);
			*po = FilterPixel(p0, p0, p0 + 4, p1, p1 + 4, p1, p1, p1 + 4);

			po = dstImg + (width * height) - 1;
			p0 = (Byte*)(srcImg + (width * height) - width) - 4;
			p1 = p0 + (width << 2);
			*po = FilterPixel(p0 - 4, p0, p0, p1 - 4, p1, p1 - 4, p1, p1);
			// The cases below handle images one pixel wide or high, whose middle pixels were
			// already written by the single-column or single-row passes above.
			return;
		}

		//1x1
		if (width == 1 && height == 1) {
			po = dstImg;
			p0 = (Byte*)(srcImg);
			*po = FilterPixel(p0, p0, p0, p0, p0, p0, p0, p0);
			return;
		}

		//Single column
		if (width == 1) {
			po = dstImg;
			p0 = (Byte*)(srcImg);
			p1 = p0 + 4;
			*po = FilterPixel(p0, p0, p0, p0, p0, p1, p1, p1);

			po = dstImg + (width * height) - width;
			p0 = (Byte*)(srcImg + (width * height) - (width << 1));
			p1 = p0 + 4;
			*po = FilterPixel(p0, p0, p0, p1, p1, p1, p1, p1);
			return;
		}

		//Single row
		po = dstImg;
		p0 = (Byte*)(srcImg);
		*po = FilterPixel(p0, p0, p0 + 4, p0, p0 + 4, p0, p0, p0 + 4);

		po = dstImg + width - 1;
		p0 = (Byte*)(srcImg + width) - 4;
		*po = FilterPixel(p0 - 4, p0, p0, p0 - 4, p0, p0 - 4, p0, p0);
	}

	private static UInt32 FilterPixel(Byte* p00, Byte* p01, Byte* p02, Byte* p10, Byte* p12, Byte* p20, Byte* p21, Byte* p22)
	{
		UInt32 tmp = 0;
		Byte* ptmp = (Byte*)&tmp;
		Int32 lgx1;
		Int32 lgy1;
		UInt32 sum;

		// Each byte is filtered on its own and written to the same byte position of the result.
		for (Int32 c = 0; c < 4; c++) {
			// Weights 3, 20, 3, lower row minus upper row; lgy1 is left column minus right column.
			// Each magnitude stays at or below 26*255 = 6630, which bounds the SquareTable index.
			lgx1 = -((p00[c] << 1) + p00[c]) +
				-((p01[c] << 4) + (p01[c] << 2)) +
				-((p02[c] << 1) + p02[c]) +
				((p20[c] << 1) + p20[c]) +
				((p21[c] << 4) + (p21[c] << 2)) +
				((p22[c] << 1) + p22[c]);
			lgy1 = ((p00[c] << 1) + p00[c]) +
				-((p02[c] << 1) + p02[c]) +
				((p10[c] << 4) + (p10[c] << 2)) +
				-((p12[c] << 4) + (p12[c] << 2)) +
				((p20[c] << 1) + p20[c]) +
				-((p22[c] << 1) + p22[c]);
			lgx1 = lgx1 > 0 ? lgx1 : -lgx1;
			lgy1 = lgy1 > 0 ? lgy1 : -lgy1;
			sum = ImageLookupTables.SquareTable[lgx1] + ImageLookupTables.SquareTable[lgy1];
			// Caps the sum at 0xffff so it remains within the index range SqrtByteTable is read
			// with.
			sum = sum < 0xffff ? sum : 0xffff;
			ptmp[c] = ImageLookupTables.SqrtByteTable[(Int32)sum];
		}

		return tmp;
	}
}
