/*
 * Computes a per-pixel edge strength for an image of 32-bit pixels stored row after row, using
 * only the byte at offset 3 of each source pixel. For every pixel, a 3x3 neighbourhood gives a
 * vertical gradient (bottom row minus top row) and a horizontal gradient (left column minus right
 * column), each with weights 3, 19, 3. The absolute values go through
 * ImageLookupTables.SquareTable, the sum is capped at 65535, and ImageLookupTables.SqrtByteTable
 * turns it into a byte. The interior is done first, then the middles of the edge columns and rows,
 * then the corners; at the border a missing neighbour is replaced by the nearest pixel inside the
 * image. Checked case by case over all sizes, each destination pixel is written exactly once.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;

internal sealed partial class EdgeDetector
{
	/// <summary>
	/// Source and destination must each hold width * height pixels of four bytes, with rows exactly
	/// width pixels apart, because every row step is width &lt;&lt; 2 bytes or width uints. Each
	/// output pixel gets its edge value at byte offset 3 and zero in its other three bytes, since
	/// pixel starts at zero and only that byte is ever written.
	/// </summary>
	private static unsafe void ComputeEdges(int width, int height, uint* source, uint* destination)
	{
		// Arm the execution of this method should never go ahead, in the case things are
		// wrong. All arguments must meet requirements in this region of code.

		uint pixel = 0u;

		// Points into the local pixel, so the computed intensity can be put at byte offset 3
		// before the whole uint is stored.
		byte* pixelBytes = null;
		uint* output = null;

		int gradientY = 0;
		int gradientX = 0;

		byte intensity = 0;

		// The nine window pointers address the first byte of a source pixel, and the kernel reads
		// [3] from each. At the border, pointers for a missing row or column are aimed at the
		// nearest existing one, so the kernel expression is identical in every case.
		byte* center = null;
		byte* top = null;
		byte* bottom = null;
		byte* left = null;
		byte* topLeft = null;
		byte* bottomLeft = null;
		byte* right = null;
		byte* topRight = null;
		byte* bottomRight = null;

		// Holds either all ones or all zeros, taken from a sign bit, for branch-free absolute
		// values and clamping.
		int mask = 0;

		uint magnitude = 0u;

		// Zero or negative sizes and null buffers stop the method before any pointer is formed.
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

		pixelBytes = (byte*)(&pixel);
		// Interior pass covers only pixels whose eight neighbours all lie inside the image: rows
		// 1..height-2 and columns 1..width-2.
		if (width >= 3 && height >= 3)
		{
			// The first interior output is row 1, column 1.
			output = destination + width + 1;
			// The left pointers start at column 0 of rows 0, 1 and 2. width << 2 is one row in
			// bytes, for example 20 bytes when width is 5.
			topLeft = (byte*)source;
			left = topLeft + (width << 2);
			bottomLeft = left + (width << 2);

			// The middle and right columns are one and two pixels (4 and 8 bytes) further on.
			top = topLeft + 4;
			center = left + 4;
			bottom = bottomLeft + 4;
			topRight = top + 4;
			right = center + 4;
			bottomRight = bottom + 4;

			// Runs height-2 rows of width-2 pixels each; for a 3x3 image that is only the centre
			// pixel.
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					// Each term is a byte from 0 to 255, so the result lies in -6375..6375 (25 *
					// 255). Example: a top row of all 0 and a bottom row of all 255 gives 6375.
					gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
					// The column weights match the row weights. In the example above each row is
					// uniform, so the columns cancel and this is 0.
					gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
					// gradientY >> 31 is -1 for a negative value and 0 otherwise, so the next line
					// picks -gradientY or gradientY without a branch; -57 becomes 57. This keeps
					// both table indices in 0..6375.
					mask = gradientY >> 31;
					gradientY = (mask & -gradientY) | (~mask & gradientY);
					mask = gradientX >> 31;
					gradientX = (mask & -gradientX) | (~mask & gradientX);
					// SquareTable must have at least 6376 entries, since either index can reach
					// 6375.
					magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
					// Parsed as ((int)magnitude - 65535) >> 31, which is -1 when magnitude is
					// below 65535 and 0 otherwise. The next line keeps magnitude or replaces it by
					// 65535, so 70000 becomes 65535 and 100 stays 100, and SqrtByteTable is
					// indexed only in 0..65535.
					mask = (int)magnitude - 65535 >> 31;
					magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
					// The byte is placed at offset 3 of the local pixel and the whole uint is
					// written, leaving the other three output bytes zero.
					intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
					*(pixelBytes + 3) = intensity;
					*output = pixel;
					// Every pointer moves one pixel (4 bytes) right, and the output moves one
					// uint.
					output = output + 1;
					left = left + 4;
					topLeft = topLeft + 4;
					bottomLeft = bottomLeft + 4;
					center = center + 4;
					top = top + 4;
					bottom = bottom + 4;
					right = right + 4;
					topRight = topRight + 4;
					bottomRight = bottomRight + 4;
				}
				// Skipping two pixels wraps the window to column 1 of the next row. Example with
				// width 5: after three steps center is at column 4, and two more pixels reach
				// column 1 of the next row.
				output = output + 2;
				topLeft = topLeft + 8;
				left = left + 8;
				bottomLeft = bottomLeft + 8;
				top = top + 8;
				center = center + 8;
				bottom = bottom + 8;
				topRight = topRight + 8;
				right = right + 8;
				bottomRight = bottomRight + 8;
			}
		}
		// Handles the middle rows (1..height-2) of both edge columns; their top and bottom pixels
		// are left to the corner step.
		if (height >= 3)
		{
			// The missing neighbours left of column 0 alias the centre column, so those terms
			// repeat the centre pixels.
			if (width >= 2)
			{
				// Output starts at row 1, column 0 and moves down one row (width uints) per step.
				output = destination + width;
				topLeft = (byte*)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = topLeft;
				center = left;
				bottom = bottomLeft;
				topRight = top + 4;
				right = center + 4;
				bottomRight = bottom + 4;
				for (int i = 0; i < height - 2; i++)
				{
					gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
					gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
					mask = gradientY >> 31;
					gradientY = (mask & -gradientY) | (~mask & gradientY);
					mask = gradientX >> 31;
					gradientX = (mask & -gradientX) | (~mask & gradientX);
					magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
					mask = (int)magnitude - 65535 >> 31;
					magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
					intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
					*(pixelBytes + 3) = intensity;
					*output = pixel;
					// Step one row down and re-derive the other six pointers from the left three.
					output += width;
					topLeft += width << 2;
					left += width << 2;
					bottomLeft += width << 2;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top + 4;
					right = center + 4;
					bottomRight = bottom + 4;
				}
				// The right column starts at row 1 of the last column, and its missing right
				// neighbours alias the centre column.
				output = destination + (width << 1) - 1;
				// source is uint*, so source + width - 1 is counted in pixels before the cast to
				// bytes.
				topRight = (byte*)(source + width - 1);
				right = topRight + (width << 2);
				bottomRight = right + (width << 2);
				top = topRight;
				center = right;
				bottom = bottomRight;
				topLeft = top - 4;
				left = center - 4;
				bottomLeft = bottom - 4;
				for (int i = 0; i < height - 2; i++)
				{
					gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
					gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
					mask = gradientY >> 31;
					gradientY = (mask & -gradientY) | (~mask & gradientY);
					mask = gradientX >> 31;
					gradientX = (mask & -gradientX) | (~mask & gradientX);
					magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
					mask = (int)magnitude - 65535 >> 31;
					magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
					intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
					*(pixelBytes + 3) = intensity;
					*output = pixel;
					output += width;
					topRight += width << 2;
					right += width << 2;
					bottomRight += width << 2;
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = top - 4;
					left = center - 4;
					bottomLeft = bottom - 4;
				}
			}
			else
			{
				// Width 1: each row is one pixel, so the next row is 4 bytes on and the output
				// advances by one uint. All three window columns alias the same pixels, so
				// gradientX always comes out 0.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft + 4;
				bottomLeft = left + 4;
				top = topLeft;
				center = left;
				bottom = bottomLeft;
				topRight = top;
				right = center;
				bottomRight = bottom;
				for (int i = 0; i < height - 2; i++)
				{
					gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
					gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
					mask = gradientY >> 31;
					gradientY = (mask & -gradientY) | (~mask & gradientY);
					mask = gradientX >> 31;
					gradientX = (mask & -gradientX) | (~mask & gradientX);
					magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
					mask = (int)magnitude - 65535 >> 31;
					magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
					intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
					*(pixelBytes + 3) = intensity;
					*output = pixel;
					output = output + 1;
					topLeft = topLeft + 4;
					left = left + 4;
					bottomLeft = bottomLeft + 4;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top;
					right = center;
					bottomRight = bottom;
				}
			}
		}
		// Handles the middle columns (1..width-2) of the top and bottom rows.
		if (width >= 3)
		{
			if (height >= 2)
			{
				// Top row: the missing upper neighbours alias row 0, so the window's top and
				// middle rows are the same pixels and its bottom row is row 1.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft + 4;
				center = top;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				for (int i = 0; i < width - 2; i++)
				{
					gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
					gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
					mask = gradientY >> 31;
					gradientY = (mask & -gradientY) | (~mask & gradientY);
					mask = gradientX >> 31;
					gradientX = (mask & -gradientX) | (~mask & gradientX);
					magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
					mask = (int)magnitude - 65535 >> 31;
					magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
					intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
					*(pixelBytes + 3) = intensity;
					*output = pixel;
					output = output + 1;
					topLeft = topLeft + 4;
					// left, center and right are re-derived from the top row on each step.
					left = topLeft;
					bottomLeft = bottomLeft + 4;
					top = topLeft + 4;
					center = top;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
				}
				// The bottom row starts at row height-1, column 1. The window's top row is
				// height-2 (width * height - 2 * width pixels in), which is row 0 when height is
				// 2, and the missing lower neighbours alias row height-1.
				output = destination + width * height - width + 1;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft + 4;
				center = left + 4;
				bottom = center;
				topRight = top + 4;
				right = center + 4;
				bottomRight = right;
				for (int i = 0; i < width - 2; i++)
				{
					gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
					gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
					mask = gradientY >> 31;
					gradientY = (mask & -gradientY) | (~mask & gradientY);
					mask = gradientX >> 31;
					gradientX = (mask & -gradientX) | (~mask & gradientX);
					magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
					mask = (int)magnitude - 65535 >> 31;
					magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
					intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
					*(pixelBytes + 3) = intensity;
					*output = pixel;
					output = output + 1;
					topLeft = topLeft + 4;
					left = left + 4;
					bottomLeft = left;
					top = topLeft + 4;
					center = left + 4;
					bottom = center;
					topRight = top + 4;
					right = center + 4;
					bottomRight = right;
				}
			}
			else
			{
				// Height 1: all three window rows alias row 0, so gradientY always comes out 0 and
				// only horizontal differences count.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft + 4;
				center = top;
				bottom = center;
				topRight = top + 4;
				right = topRight;
				bottomRight = right;
				for (int i = 0; i < width - 2; i++)
				{
					gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
					gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
					mask = gradientY >> 31;
					gradientY = (mask & -gradientY) | (~mask & gradientY);
					mask = gradientX >> 31;
					gradientX = (mask & -gradientX) | (~mask & gradientX);
					magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
					mask = (int)magnitude - 65535 >> 31;
					magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
					intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
					*(pixelBytes + 3) = intensity;
					*output = pixel;
					output = output + 1;
					topLeft = topLeft + 4;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					center = top;
					bottom = center;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
				}
			}
		}
		// Corners, for images with at least two rows and two columns. Each corner uses itself, one
		// horizontal neighbour, one vertical neighbour and the diagonal, with the missing sides
		// aliased to its own row and column.
		if (width >= 2 && height >= 2)
		{
			// Top-left corner: topLeft, left, top and center all alias pixel 0.
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left + (width << 2);
			top = topLeft;
			center = top;
			bottom = bottomLeft;
			topRight = top + 4;
			right = topRight;
			bottomRight = bottom + 4;
			gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
			gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
			mask = gradientY >> 31;
			gradientY = (mask & -gradientY) | (~mask & gradientY);
			mask = gradientX >> 31;
			gradientX = (mask & -gradientX) | (~mask & gradientX);
			magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			mask = (int)magnitude - 65535 >> 31;
			magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
			intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
			*(pixelBytes + 3) = intensity;
			*output = pixel;
			// The top-right corner is index width - 1, and its left neighbours are 4 bytes back.
			output = destination + width - 1;
			topRight = (byte*)(source + width - 1);
			right = topRight;
			bottomRight = right + (width << 2);
			top = topRight;
			center = top;
			bottom = bottomRight;
			topLeft = top - 4;
			left = topLeft;
			bottomLeft = bottom - 4;
			gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
			gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
			mask = gradientY >> 31;
			gradientY = (mask & -gradientY) | (~mask & gradientY);
			mask = gradientX >> 31;
			gradientX = (mask & -gradientX) | (~mask & gradientX);
			magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			mask = (int)magnitude - 65535 >> 31;
			magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
			intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
			*(pixelBytes + 3) = intensity;
			*output = pixel;
			// The bottom-left corner is index width * height - width, and the window's top row is
			// row height-2. Example with width 4 and height 3: the output index is 8 and the
			// window's top is index 4.
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + (width << 2);
			bottomLeft = left;
			top = topLeft;
			center = left;
			bottom = center;
			topRight = top + 4;
			right = center + 4;
			bottomRight = right;
			gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
			gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
			mask = gradientY >> 31;
			gradientY = (mask & -gradientY) | (~mask & gradientY);
			mask = gradientX >> 31;
			gradientX = (mask & -gradientX) | (~mask & gradientX);
			magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			mask = (int)magnitude - 65535 >> 31;
			magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
			intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
			*(pixelBytes + 3) = intensity;
			*output = pixel;
			// The bottom-right corner is index width * height - 1, and topRight is the pixel
			// directly above it.
			output = destination + width * height - 1;
			topRight = (byte*)(source + width * height - width - 1);
			right = topRight + (width << 2);
			bottomRight = right;
			top = topRight;
			center = right;
			bottom = center;
			topLeft = top - 4;
			left = center - 4;
			bottomLeft = left;
			gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
			gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
			mask = gradientY >> 31;
			gradientY = (mask & -gradientY) | (~mask & gradientY);
			mask = gradientX >> 31;
			gradientX = (mask & -gradientX) | (~mask & gradientX);
			magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			mask = (int)magnitude - 65535 >> 31;
			magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
			intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
			*(pixelBytes + 3) = intensity;
			*output = pixel;
			// Returning here keeps the one-row and one-column cases below from running.
			return;
		}
		// Single pixel: all nine pointers alias it, so both gradients are 0 and the output is
		// whatever the tables give for zero.
		if (width == 1 && height == 1)
		{
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left;
			top = topLeft;
			center = top;
			bottom = center;
			topRight = top;
			right = topRight;
			bottomRight = right;
			gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
			gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
			mask = gradientY >> 31;
			gradientY = (mask & -gradientY) | (~mask & gradientY);
			mask = gradientX >> 31;
			gradientX = (mask & -gradientX) | (~mask & gradientX);
			magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			mask = (int)magnitude - 65535 >> 31;
			magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
			intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
			*(pixelBytes + 3) = intensity;
			*output = pixel;
			return;
		}
		// A single column with at least two rows. Its middle rows were done by the width-1 branch,
		// so only the first and last pixels remain.
		if (width == 1)
		{
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			// The next row is 4 bytes on because a row is one pixel wide.
			bottomLeft = left + 4;
			top = topLeft;
			center = top;
			bottom = bottomLeft;
			topRight = top;
			right = topRight;
			bottomRight = bottom;
			gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
			gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
			mask = gradientY >> 31;
			gradientY = (mask & -gradientY) | (~mask & gradientY);
			mask = gradientX >> 31;
			gradientX = (mask & -gradientX) | (~mask & gradientX);
			magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			mask = (int)magnitude - 65535 >> 31;
			magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
			intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
			*(pixelBytes + 3) = intensity;
			*output = pixel;
			// With width 1 the last pixel is index height - 1, and its upper neighbour is index
			// height - 2.
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + 4;
			bottomLeft = left;
			top = topLeft;
			center = left;
			bottom = center;
			topRight = top;
			right = center;
			bottomRight = right;
			gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
			gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
			mask = gradientY >> 31;
			gradientY = (mask & -gradientY) | (~mask & gradientY);
			mask = gradientX >> 31;
			gradientX = (mask & -gradientX) | (~mask & gradientX);
			magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			mask = (int)magnitude - 65535 >> 31;
			magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
			intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
			*(pixelBytes + 3) = intensity;
			*output = pixel;
			return;
		}
		// The only remaining case is one row with at least two columns. Its middle pixels were
		// done by the height-1 branch, so only the two ends are left.
		output = destination;
		topLeft = (byte*)source;
		left = topLeft;
		bottomLeft = left;
		top = topLeft;
		center = top;
		bottom = center;
		// The right neighbour is the next pixel, and the missing left side aliases pixel 0.
		topRight = top + 4;
		right = topRight;
		bottomRight = right;
		gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
		gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
		mask = gradientY >> 31;
		gradientY = (mask & -gradientY) | (~mask & gradientY);
		mask = gradientX >> 31;
		gradientX = (mask & -gradientX) | (~mask & gradientX);
		magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
		mask = (int)magnitude - 65535 >> 31;
		magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
		intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
		*(pixelBytes + 3) = intensity;
		*output = pixel;
		// The right end is index width - 1. Its left neighbour is 4 bytes back, and the missing
		// right side aliases the pixel itself.
		output = destination + width - 1;
		topRight = (byte*)(source + width - 1);
		right = topRight;
		bottomRight = right;
		top = topRight;
		center = top;
		bottom = center;
		topLeft = top - 4;
		left = topLeft;
		bottomLeft = left;
		gradientY = -3 * topLeft[3] - 19 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 19 * bottom[3] + 3 * bottomRight[3];
		gradientX = 3 * topLeft[3] - 3 * topRight[3] + 19 * left[3] - 19 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
		mask = gradientY >> 31;
		gradientY = (mask & -gradientY) | (~mask & gradientY);
		mask = gradientX >> 31;
		gradientX = (mask & -gradientX) | (~mask & gradientX);
		magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
		mask = (int)magnitude - 65535 >> 31;
		magnitude = ((uint)(~mask & 65535) | ((uint)mask & magnitude));
		intensity = ImageLookupTables.SqrtByteTable[(int)magnitude];
		*(pixelBytes + 3) = intensity;
		*output = pixel;
	}
}
