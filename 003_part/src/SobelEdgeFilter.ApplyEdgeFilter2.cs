/*
 * Builds an edge-strength image from the byte at offset 3 of each 4-byte source pixel. It uses a
 * 3x3 kernel whose outer rows and columns are weighted 3, 18, 3, and stores the result in the same
 * byte of each destination pixel, leaving the other three bytes zero. For each pixel the absolute
 * vertical and horizontal gradients are mapped through SquareTable and added. The sum is clamped
 * to 65535 and mapped through SqrtByteTable. The interior is filled first, then the edge columns,
 * edge rows and corners, with neighbour pointers aliased so that neighbours outside the image
 * repeat the nearest edge pixel.
 */
using static ImageLookupTables;
internal sealed partial class SobelEdgeFilter
{
	/// <summary>
	/// Source and destination are row-major buffers of width*height pixels. Checked case by case
	/// across the size branches below, every destination pixel is written exactly once, and no
	/// branch reads outside the source.
	/// </summary>
	private static unsafe void ApplyEdgeFilter2(int width,
                                   int height,
                                   uint* source,
                                   uint* destination)
	{
		// Scratch output value: only its byte at offset 3 is ever assigned, so every stored pixel
		// has zero in its other three bytes.
		uint pixel=default;
		byte* pixelBytes;
		uint* output;
		int gradientY;
		int gradientX;
		byte edge;
		// Nine byte pointers, one per kernel position. Each points at the first byte of a 4-byte
		// pixel, and every read adds 3 to reach the filtered channel. The border branches point
		// several of them at the same pixel to stand in for neighbours beyond the image.
		byte* topLeft;
		byte* middleLeft;
		byte* bottomLeft;
		byte* topCenter;
		byte* center;
		byte* bottomCenter;
		byte* topRight;
		byte* middleRight;
		byte* bottomRight;
		int mask;
		uint magnitude;
		// A size below 1 or a null buffer throws before anything is read or written.
		if(width<1)
		throw new InvalidArgumentException();
		if(height<1)
		throw new InvalidArgumentException();
		if((nuint)source==0)
		throw new InvalidArgumentException();
		if((nuint)destination==0)
		throw new InvalidArgumentException();
		pixelBytes=(byte*)&pixel;
		// Interior pass over rows 1..height-2 and columns 1..width-2; images narrower or shorter
		// than 3 have no interior and skip it.
		if(width>=3&&height>=3)
		{
			// Output starts at row 1, column 1, the pixel whose top-left neighbour is source pixel
			// 0.
			output=destination+width+1;
			topLeft=(byte*)source;
			middleLeft=topLeft+width*4;
			bottomLeft=middleLeft+width*4;
			topCenter=topLeft+4;
			center=middleLeft+4;
			bottomCenter=bottomLeft+4;
			topRight=topCenter+4;
			middleRight=center+4;
			bottomRight=bottomCenter+4;
			for(int row=0;row<height-2;row++)
			{
				for(int column=0;column<width-2;column++)
				{
					// Bottom row minus top row; the middle row and the centre pixel take no part.
					// Example: top bytes all 0 and bottom bytes all 255 give 255*(3+18+3) = 6120,
					// the largest possible absolute value.
					gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
					// Left column minus right column, with the centre column unused, so the range
					// is also -6120..6120.
					gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
					// The arithmetic shift gives a mask of -1 for negative values and 0 otherwise,
					// so the next line picks -x or x without a branch. Example: -6120 gives mask
					// -1 and result 6120; 500 gives mask 0 and stays 500.
					mask=gradientY>>31;
					gradientY=mask&-gradientY|~mask&gradientY;
					mask=gradientX>>31;
					gradientX=mask&-gradientX|~mask&gradientX;
					// Both gradients are non-negative here, which keeps them inside SquareTable;
					// the two looked-up values are summed.
					magnitude=SquareTable[gradientY]+SquareTable[gradientX];
					// Clamp without a branch. A sum of 1000 gives 1000-65535 < 0, so the mask is
					// -1 and 1000 is kept. A sum of 70000 gives 4465 >= 0, so the mask is 0 and
					// 65535 is used. This holds SqrtByteTable's index at 65535 or below.
					mask=(int)magnitude-65535>>31;
					magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
					// The final byte goes into byte 3 of the scratch pixel and is stored at the
					// current output position.
					edge=SqrtByteTable[(int)magnitude];
					*(pixelBytes+3)=edge;
					*output=pixel;
					output++;
					topLeft+=4;
					middleLeft+=4;
					bottomLeft+=4;
					topCenter+=4;
					center+=4;
					bottomCenter+=4;
					topRight+=4;
					middleRight+=4;
					bottomRight+=4;
				}
				// After width-2 outputs the row's last column and the next row's first column are
				// skipped. Output therefore moves 2 pixels and every source pointer moves 8 bytes,
				// landing on column 1 of the next row.
				output+=2;
				topLeft+=8;
				middleLeft+=8;
				bottomLeft+=8;
				topCenter+=8;
				center+=8;
				bottomCenter+=8;
				topRight+=8;
				middleRight+=8;
				bottomRight+=8;
			}
		}
		// Left and right edge columns for rows 1..height-2; rows 0 and height-1 are left to the
		// row and corner branches.
		if(height>=3)
		{
			if(width>=2)
			{
				// Row 1, column 0: the kernel's top row is source row 0.
				output=destination+width;
				topLeft=(byte*)source;
				middleLeft=topLeft+width*4;
				bottomLeft=middleLeft+width*4;
				// The left column has no pixel to its left, so the left pointers alias the centre
				// column and column 0 is repeated.
				topCenter=topLeft;
				center=middleLeft;
				bottomCenter=bottomLeft;
				topRight=topCenter+4;
				middleRight=center+4;
				bottomRight=bottomCenter+4;
				for(int row=0;row<height-2;row++)
				{
					gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
					gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
					mask=gradientY>>31;
					gradientY=mask&-gradientY|~mask&gradientY;
					mask=gradientX>>31;
					gradientX=mask&-gradientX|~mask&gradientX;
					magnitude=SquareTable[gradientY]+SquareTable[gradientX];
					mask=(int)magnitude-65535>>31;
					magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
					edge=SqrtByteTable[(int)magnitude];
					*(pixelBytes+3)=edge;
					*output=pixel;
					// Moving one row down means width pixels in the output and width*4 bytes in
					// the source.
					output+=width;
					topLeft+=width*4;
					middleLeft+=width*4;
					bottomLeft+=width*4;
					// The left pointers advance first and the others are recomputed from them,
					// keeping the centre aliased to the left and the right one pixel over.
					topCenter=topLeft;
					center=middleLeft;
					bottomCenter=bottomLeft;
					topRight=topCenter+4;
					middleRight=center+4;
					bottomRight=bottomCenter+4;
				}
				// Right column starts at row 1, column width-1; the kernel's top-right pixel is
				// the last pixel of source row 0.
				output=destination+width*2-1;
				topRight=(byte*)(source+width-1);
				middleRight=topRight+width*4;
				bottomRight=middleRight+width*4;
				topCenter=topRight;
				center=middleRight;
				bottomCenter=bottomRight;
				// Here the right pointers alias the centre, repeating the last column, and the
				// left pointers sit one pixel back.
				topLeft=topCenter-4;
				middleLeft=center-4;
				bottomLeft=bottomCenter-4;
				for(int row=0;row<height-2;row++)
				{
					gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
					gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
					mask=gradientY>>31;
					gradientY=mask&-gradientY|~mask&gradientY;
					mask=gradientX>>31;
					gradientX=mask&-gradientX|~mask&gradientX;
					magnitude=SquareTable[gradientY]+SquareTable[gradientX];
					mask=(int)magnitude-65535>>31;
					magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
					edge=SqrtByteTable[(int)magnitude];
					*(pixelBytes+3)=edge;
					*output=pixel;
					output+=width;
					topRight+=width*4;
					middleRight+=width*4;
					bottomRight+=width*4;
					topCenter=topRight;
					center=middleRight;
					bottomCenter=bottomRight;
					topLeft=topCenter-4;
					middleLeft=center-4;
					bottomLeft=bottomCenter-4;
				}
			}
			else
			{
				// Single-column image: the next pixel in memory is the next row, so the middle row
				// is 4 bytes on. All three columns alias, so gradientX is always 0 here, and
				// output advances one pixel per row.
				output=destination+1;
				topLeft=(byte*)source;
				middleLeft=topLeft+4;
				bottomLeft=middleLeft+4;
				topCenter=topLeft;
				center=middleLeft;
				bottomCenter=bottomLeft;
				topRight=topCenter;
				middleRight=center;
				bottomRight=bottomCenter;
				for(int row=0;row<height-2;row++)
				{
					gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
					gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
					mask=gradientY>>31;
					gradientY=mask&-gradientY|~mask&gradientY;
					mask=gradientX>>31;
					gradientX=mask&-gradientX|~mask&gradientX;
					magnitude=SquareTable[gradientY]+SquareTable[gradientX];
					mask=(int)magnitude-65535>>31;
					magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
					edge=SqrtByteTable[(int)magnitude];
					*(pixelBytes+3)=edge;
					*output=pixel;
					output++;
					topLeft+=4;
					middleLeft+=4;
					bottomLeft+=4;
					topCenter=topLeft;
					center=middleLeft;
					bottomCenter=bottomLeft;
					topRight=topCenter;
					middleRight=center;
					bottomRight=bottomCenter;
				}
			}
		}
		// Top and bottom edge rows for columns 1..width-2; the corners are written later.
		if(width>=3)
		{
			if(height>=2)
			{
				// Top row: there is no row above, so the top pointers alias the middle row (row
				// 0), and the bottom row is row 1.
				output=destination+1;
				topLeft=(byte*)source;
				middleLeft=topLeft;
				bottomLeft=middleLeft+width*4;
				topCenter=topLeft+4;
				center=topCenter;
				bottomCenter=bottomLeft+4;
				topRight=topCenter+4;
				middleRight=topRight;
				bottomRight=bottomCenter+4;
				for(int column=0;column<width-2;column++)
				{
					gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
					gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
					mask=gradientY>>31;
					gradientY=mask&-gradientY|~mask&gradientY;
					mask=gradientX>>31;
					gradientX=mask&-gradientX|~mask&gradientX;
					magnitude=SquareTable[gradientY]+SquareTable[gradientX];
					mask=(int)magnitude-65535>>31;
					magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
					edge=SqrtByteTable[(int)magnitude];
					*(pixelBytes+3)=edge;
					*output=pixel;
					output++;
					topLeft+=4;
					// The top pointers advance and the middle pointers follow them, keeping the
					// aliasing in step.
					middleLeft=topLeft;
					bottomLeft+=4;
					topCenter=topLeft+4;
					center=topCenter;
					bottomCenter=bottomLeft+4;
					topRight=topCenter+4;
					middleRight=topRight;
					bottomRight=bottomCenter+4;
				}
				// Bottom row, column 1. width*height-width is the offset of the last row, and the
				// kernel's top row starts one row earlier.
				output=destination+width*height-width+1;
				topLeft=(byte*)(source+width*height-width*2);
				middleLeft=topLeft+width*4;
				// The bottom pointers alias the middle (last) row, repeating it downward.
				bottomLeft=middleLeft;
				topCenter=topLeft+4;
				center=middleLeft+4;
				bottomCenter=center;
				topRight=topCenter+4;
				middleRight=center+4;
				bottomRight=middleRight;
				for(int column=0;column<width-2;column++)
				{
					gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
					gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
					mask=gradientY>>31;
					gradientY=mask&-gradientY|~mask&gradientY;
					mask=gradientX>>31;
					gradientX=mask&-gradientX|~mask&gradientX;
					magnitude=SquareTable[gradientY]+SquareTable[gradientX];
					mask=(int)magnitude-65535>>31;
					magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
					edge=SqrtByteTable[(int)magnitude];
					*(pixelBytes+3)=edge;
					*output=pixel;
					output++;
					topLeft+=4;
					middleLeft+=4;
					bottomLeft=middleLeft;
					topCenter=topLeft+4;
					center=middleLeft+4;
					bottomCenter=center;
					topRight=topCenter+4;
					middleRight=center+4;
					bottomRight=middleRight;
				}
			}
			else
			{
				// Single-row image: all three kernel rows are row 0, so gradientY is always 0 and
				// only horizontal change contributes.
				output=destination+1;
				topLeft=(byte*)source;
				middleLeft=topLeft;
				bottomLeft=middleLeft;
				topCenter=topLeft+4;
				center=topCenter;
				bottomCenter=center;
				topRight=topCenter+4;
				middleRight=topRight;
				bottomRight=middleRight;
				for(int column=0;column<width-2;column++)
				{
					gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
					gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
					mask=gradientY>>31;
					gradientY=mask&-gradientY|~mask&gradientY;
					mask=gradientX>>31;
					gradientX=mask&-gradientX|~mask&gradientX;
					magnitude=SquareTable[gradientY]+SquareTable[gradientX];
					mask=(int)magnitude-65535>>31;
					magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
					edge=SqrtByteTable[(int)magnitude];
					*(pixelBytes+3)=edge;
					*output=pixel;
					output++;
					topLeft+=4;
					middleLeft=topLeft;
					bottomLeft=middleLeft;
					topCenter=topLeft+4;
					center=topCenter;
					bottomCenter=center;
					topRight=topCenter+4;
					middleRight=topRight;
					bottomRight=middleRight;
				}
			}
		}
		// Four corners, each clamped in both directions: the missing row aliases the corner's own
		// row and the missing column aliases its own column.
		if(width>=2&&height>=2)
		{
			// Top-left corner: top equals middle (row 0) and left equals centre (column 0).
			output=destination;
			topLeft=(byte*)source;
			middleLeft=topLeft;
			bottomLeft=middleLeft+width*4;
			topCenter=topLeft;
			center=topCenter;
			bottomCenter=bottomLeft;
			topRight=topCenter+4;
			middleRight=topRight;
			bottomRight=bottomCenter+4;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
			// Top-right corner, pixel width-1 of row 0. The left pointers sit 4 bytes back, which
			// needs width >= 2.
			output=destination+width-1;
			topRight=(byte*)(source+width-1);
			middleRight=topRight;
			bottomRight=middleRight+width*4;
			topCenter=topRight;
			center=topCenter;
			bottomCenter=bottomRight;
			topLeft=topCenter-4;
			middleLeft=topLeft;
			bottomLeft=bottomCenter-4;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
			// Bottom-left corner, first pixel of the last row; the top row is the row above it.
			output=destination+width*height-width;
			topLeft=(byte*)(source+width*height-width*2);
			middleLeft=topLeft+width*4;
			bottomLeft=middleLeft;
			topCenter=topLeft;
			center=middleLeft;
			bottomCenter=center;
			topRight=topCenter+4;
			middleRight=center+4;
			bottomRight=middleRight;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
			// Bottom-right corner, the last pixel. The top-right pointer is the last pixel of the
			// second-to-last row, one row above it.
			output=destination+width*height-1;
			topRight=(byte*)(source+width*height-width-1);
			middleRight=topRight+width*4;
			bottomRight=middleRight;
			topCenter=topRight;
			center=middleRight;
			bottomCenter=center;
			topLeft=topCenter-4;
			middleLeft=center-4;
			bottomLeft=middleLeft;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
		}
		else if(width==1&&height==1)
		{
			// A 1x1 image: all nine pointers alias the one pixel, so both gradients are 0 and the
			// output byte is SqrtByteTable at index SquareTable[0]*2.
			output=destination;
			topLeft=(byte*)source;
			middleLeft=topLeft;
			bottomLeft=middleLeft;
			topCenter=topLeft;
			center=topCenter;
			bottomCenter=center;
			topRight=topCenter;
			middleRight=topRight;
			bottomRight=middleRight;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
		}
		else if(width==1)
		{
			// Width 1 and height at least 2: only the first and last pixels remain. Here the
			// bottom neighbour is the next pixel, 4 bytes on.
			output=destination;
			topLeft=(byte*)source;
			middleLeft=topLeft;
			bottomLeft=middleLeft+4;
			topCenter=topLeft;
			center=topCenter;
			bottomCenter=bottomLeft;
			topRight=topCenter;
			middleRight=topRight;
			bottomRight=bottomCenter;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
			// With width 1 this is pixel height-1; the kernel's top row is pixel height-2 and the
			// bottom row aliases the middle.
			output=destination+width*height-width;
			topLeft=(byte*)(source+width*height-width*2);
			middleLeft=topLeft+4;
			bottomLeft=middleLeft;
			topCenter=topLeft;
			center=middleLeft;
			bottomCenter=center;
			topRight=topCenter;
			middleRight=center;
			bottomRight=middleRight;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
		}
		else
		{
			// Height 1 and width at least 2: only the two end pixels remain, and all rows alias,
			// so gradientY is 0.
			output=destination;
			topLeft=(byte*)source;
			middleLeft=topLeft;
			bottomLeft=middleLeft;
			topCenter=topLeft;
			center=topCenter;
			bottomCenter=center;
			topRight=topCenter+4;
			middleRight=topRight;
			bottomRight=middleRight;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
			// Right end of the single row: the right pointers alias the centre and the left
			// pointers sit one pixel back.
			output=destination+width-1;
			topRight=(byte*)(source+width-1);
			middleRight=topRight;
			bottomRight=middleRight;
			topCenter=topRight;
			center=topCenter;
			bottomCenter=center;
			topLeft=topCenter-4;
			middleLeft=topLeft;
			bottomLeft=middleLeft;
			gradientY=-(*(topLeft+3))*3-(*(topCenter+3))*18-(*(topRight+3))*3+(*(bottomLeft+3))*3+(*(bottomCenter+3))*18+(*(bottomRight+3))*3;
			gradientX=(*(topLeft+3))*3-(*(topRight+3))*3+(*(middleLeft+3))*18-(*(middleRight+3))*18+(*(bottomLeft+3))*3-(*(bottomRight+3))*3;
			mask=gradientY>>31;
			gradientY=mask&-gradientY|~mask&gradientY;
			mask=gradientX>>31;
			gradientX=mask&-gradientX|~mask&gradientX;
			magnitude=SquareTable[gradientY]+SquareTable[gradientX];
			mask=(int)magnitude-65535>>31;
			magnitude=(uint)(~mask&65535)|(uint)mask&magnitude;
			edge=SqrtByteTable[(int)magnitude];
			*(pixelBytes+3)=edge;
			*output=pixel;
		}
	}
}
