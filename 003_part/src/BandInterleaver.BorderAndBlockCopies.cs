internal sealed partial class BandInterleaver
{
	/// <summary>
	/// Paints fillColor into every pixel of a width-by-height row-major buffer that lies outside
	/// two stacked blocks, and leaves the block pixels as they are. From top to bottom the rows are
	/// topPad, the first block, gapPad, the second block and bottomPad, and each block is centred
	/// horizontally. One cursor p walks the buffer in order, writing pad pixels and stepping over
	/// block pixels.
	/// </summary>
	internal static unsafe void FillBorder(uint* dest, int width, int height, int firstWidth, int firstHeight, int secondWidth, int secondHeight, uint fillColor, int topPad, int gapPad, int bottomPad)
	{
		int secondArea = 0;
		int firstArea = 0;
		int padCount = 0;
		int leftPad = 0;
		int rightPad = 0;
		uint* p = null;
		// Each check below throws InvalidArgumentException, so a null buffer, a non-positive size
		// or a block wider than the buffer never reaches the pointer walk.
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (width <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (height <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (width < firstWidth)
		{
			throw new InvalidArgumentException();
		}
		if (width < secondWidth)
		{
			throw new InvalidArgumentException();
		}
		// The walk below advances over topPad, firstHeight, gapPad, secondHeight and bottomPad
		// rows in turn, so their sum must equal height.
		if (height != firstHeight + secondHeight + (topPad + gapPad + bottomPad))
		{
			throw new InvalidArgumentException();
		}
		p = dest;
		if (topPad > 0)
		{
			padCount = topPad * width;
			for (int i = 0; i < padCount; i++)
			{
				*p = fillColor;
				p++;
			}
		}
		// A block as wide as the buffer has no side margins, so its rows form one contiguous run
		// that the cursor skips in a single step.
		if (width == firstWidth)
		{
			firstArea = firstWidth * firstHeight;
			p += firstArea;
		}
		else
		{
			// Shift binds looser than subtraction, so this is (width - firstWidth) / 2 rounded
			// down, and any odd pixel goes to the right margin. For width 10 and firstWidth 7,
			// leftPad is 1 and rightPad is 2.
			leftPad = width - firstWidth >> 1;
			rightPad = width - firstWidth - leftPad;
			for (int row = 0; row < firstHeight; row++)
			{
				for (int col = 0; col < leftPad; col++)
				{
					*p = fillColor;
					p++;
				}
				// Steps over the block's pixels in this row without writing them, so whatever the
				// copy methods put there survives.
				p += firstWidth;
				for (int col = 0; col < rightPad; col++)
				{
					*p = fillColor;
					p++;
				}
			}
		}
		// Gap rows span the full width, so they are filled as one flat run.
		if (gapPad > 0)
		{
			padCount = gapPad * width;
			for (int i = 0; i < padCount; i++)
			{
				*p = fillColor;
				p++;
			}
		}
		if (width == secondWidth)
		{
			secondArea = secondWidth * secondHeight;
			p += secondArea;
		}
		else
		{
			// Uses the same split as the first block, so the margins filled here match the columns
			// CopyBlockWithOffset leaves alone.
			leftPad = width - secondWidth >> 1;
			rightPad = width - secondWidth - leftPad;
			for (int row = 0; row < secondHeight; row++)
			{
				for (int col = 0; col < leftPad; col++)
				{
					*p = fillColor;
					p++;
				}
				p += secondWidth;
				for (int col = 0; col < rightPad; col++)
				{
					*p = fillColor;
					p++;
				}
			}
		}
		// With non-negative pads and the height check passed, the cursor ends exactly width *
		// height pixels past dest after this run.
		if (bottomPad > 0)
		{
			padCount = bottomPad * width;
			for (int i = 0; i < padCount; i++)
			{
				*p = fillColor;
				p++;
			}
		}
	}

	/// <summary>
	/// Copies a contiguous firstWidth-by-firstHeight source into the first block slot of the
	/// stacked layout used by FillBorder: below topPad rows and centred with the same left/right
	/// split. The second block's sizes, gapPad and bottomPad are only checked here, and nothing is
	/// written for them.
	/// </summary>
	internal static unsafe void CopyStridedBlock(uint* dest, int width, int height, uint* source, int firstWidth, int firstHeight, int secondWidth, int secondHeight, int topPad, int gapPad, int bottomPad)
	{
		int count = 0;
		int leftPad = 0;
		int rightPad = 0;
		uint* src = null;
		uint* dst = null;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (width <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (height <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (width < firstWidth)
		{
			throw new InvalidArgumentException();
		}
		if (width < secondWidth)
		{
			throw new InvalidArgumentException();
		}
		if (height != firstHeight + secondHeight + (topPad + gapPad + bottomPad))
		{
			throw new InvalidArgumentException();
		}
		src = source;
		dst = dest;
		// Moves to the first row of the block slot.
		dst += topPad * width;
		// When the block fills the row, source and destination rows line up end to end, so one
		// flat copy of firstWidth * firstHeight pixels is enough.
		if (width == firstWidth)
		{
			count = firstWidth * firstHeight;
			for (int i = 0; i < count; i++)
			{
				*dst = *src;
				src++;
				dst++;
			}
			return;
		}
		leftPad = width - firstWidth >> 1;
		rightPad = width - firstWidth - leftPad;
		// Moves to the block's first pixel within its first row.
		dst += leftPad;
		for (int row = 0; row < firstHeight; row++)
		{
			for (int col = 0; col < firstWidth; col++)
			{
				*dst = *src;
				src++;
				dst++;
			}
			// Skipping the rest of this row (rightPad) plus the next row's left margin (leftPad)
			// lands on the next row's first block pixel. For width 10 and firstWidth 7, each row
			// copies 7 and skips 3, so it advances exactly 10.
			dst += rightPad + leftPad;
		}
	}

	/// <summary>
	/// Does the same as CopyStridedBlock but for the second block slot, copying a contiguous
	/// secondWidth-by-secondHeight source. The first block's sizes serve only to find where that
	/// slot starts. Note that source comes after firstHeight in the parameter list.
	/// </summary>
	internal static unsafe void CopyBlockWithOffset(uint* dest, int width, int height, int firstWidth, int firstHeight, uint* source, int secondWidth, int secondHeight, int topPad, int gapPad, int bottomPad)
	{
		int count = 0;
		int leftPad = 0;
		int rightPad = 0;
		uint* src = null;
		uint* dst = null;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (width <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (height <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (width < firstWidth)
		{
			throw new InvalidArgumentException();
		}
		if (width < secondWidth)
		{
			throw new InvalidArgumentException();
		}
		if (height != firstHeight + secondHeight + (topPad + gapPad + bottomPad))
		{
			throw new InvalidArgumentException();
		}
		src = source;
		dst = dest;
		// The three offsets below skip the top pad, the first block's rows and the gap rows. For
		// width 10, topPad 1, firstHeight 3 and gapPad 2, the copy starts 60 pixels in.
		dst += topPad * width;
		dst += firstHeight * width;
		dst += gapPad * width;
		if (width == secondWidth)
		{
			count = secondWidth * secondHeight;
			for (int i = 0; i < count; i++)
			{
				*dst = *src;
				src++;
				dst++;
			}
			return;
		}
		// Uses the same rounding as FillBorder, so the second block lands exactly in the columns
		// that FillBorder left unpainted.
		leftPad = width - secondWidth >> 1;
		rightPad = width - secondWidth - leftPad;
		dst += leftPad;
		for (int row = 0; row < secondHeight; row++)
		{
			for (int col = 0; col < secondWidth; col++)
			{
				*dst = *src;
				src++;
				dst++;
			}
			// Advances to the next row's slot start, keeping a step of secondWidth + rightPad +
			// leftPad, which is width per row.
			dst += rightPad + leftPad;
		}
	}

	/// <summary>
	/// Uses a side-by-side layout in which each row is leftPad, a first slot of firstWidth, gapPad,
	/// a second slot of secondWidth, then rightPad. Copies a contiguous firstWidth-by-firstHeight
	/// source into the left slot, centred vertically. The checks mirror the stacked methods with
	/// the roles of width and height swapped.
	/// </summary>
	internal static unsafe void InsertBlockAtOffset(uint* dest, int width, int height, uint* source, int firstWidth, int firstHeight, int secondWidth, int secondHeight, int leftPad, int gapPad, int rightPad)
	{
		int topOffset = 0;
		int rowSkip = 0;
		uint* src = null;
		uint* dst = null;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (width <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (height <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (height < firstHeight)
		{
			throw new InvalidArgumentException();
		}
		if (height < secondHeight)
		{
			throw new InvalidArgumentException();
		}
		if (width != firstWidth + secondWidth + (leftPad + gapPad + rightPad))
		{
			throw new InvalidArgumentException();
		}
		src = source;
		dst = dest;
		// This is (height - firstHeight) / 2 rounded down, and any odd row falls below. For height
		// 9 and firstHeight 6, one row above and two below are left untouched.
		topOffset = height - firstHeight >> 1;
		dst += topOffset * width;
		// After a row is copied, this skips the gap, the second slot and the right margin.
		// Together with the leftPad added at the start of the next row, every row advances exactly
		// width pixels.
		rowSkip = gapPad + secondWidth + rightPad;
		for (int row = 0; row < firstHeight; row++)
		{
			dst += leftPad;
			for (int col = 0; col < firstWidth; col++)
			{
				*dst = *src;
				src++;
				dst++;
			}
			dst += rowSkip;
		}
	}

	/// <summary>
	/// Writes a contiguous secondWidth-by-secondHeight source into the right-hand slot of the same
	/// side-by-side layout, centred vertically by secondHeight. The first slot's sizes only locate
	/// the slot.
	/// </summary>
	internal static unsafe void ExtractBlockAtOffset(uint* dest, int width, int height, int firstWidth, int firstHeight, uint* source, int secondWidth, int secondHeight, int leftPad, int gapPad, int rightPad)
	{
		int topOffset = 0;
		int rowSkip = 0;
		uint* src = null;
		uint* dst = null;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (width <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (height <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (firstHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (secondHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (height < firstHeight)
		{
			throw new InvalidArgumentException();
		}
		if (height < secondHeight)
		{
			throw new InvalidArgumentException();
		}
		if (width != firstWidth + secondWidth + (leftPad + gapPad + rightPad))
		{
			throw new InvalidArgumentException();
		}
		src = source;
		dst = dest;
		// Vertical centring uses secondHeight, rounding down so that any odd row falls below the
		// block.
		topOffset = height - secondHeight >> 1;
		dst = dest;
		dst += topOffset * width;
		// Before each copied row the cursor skips leftPad + firstWidth + gapPad, and after it
		// skips rightPad, so each row advances exactly width pixels.
		rowSkip = leftPad + firstWidth + gapPad;
		for (int row = 0; row < secondHeight; row++)
		{
			dst += rowSkip;
			for (int col = 0; col < secondWidth; col++)
			{
				*dst = *src;
				src++;
				dst++;
			}
			dst += rightPad;
		}
	}

	/// <summary>
	/// Copies a copyWidth-by-copyHeight window whose top-left corner sits at (sourceX, sourceY) in
	/// a sourceWidth-wide source into the top-left corner of a destWidth-wide destination, and
	/// leaves the remaining destination pixels unchanged. The branches special-case whichever of
	/// destSkip, sourceSkip, sourceX and sourceY are zero. Each branch writes the same pixels as
	/// the general loop at the end.
	/// </summary>
	internal static unsafe void CopyWithPadding(uint* dest, int destWidth, int destHeight, uint* source, int sourceWidth, int sourceHeight, int copyWidth, int copyHeight, int sourceX, int sourceY)
	{
		int destSkip = 0;
		int sourceSkip = 0;
		int count = 0;
		uint* src = null;
		uint* dst = null;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (destHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (sourceWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (sourceHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (copyWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (copyHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (sourceX < 0)
		{
			throw new InvalidArgumentException();
		}
		if (sourceY < 0)
		{
			throw new InvalidArgumentException();
		}
		// These two checks keep the window inside the source.
		if (sourceX + copyWidth > sourceWidth)
		{
			throw new InvalidArgumentException();
		}
		if (sourceY + copyHeight > sourceHeight)
		{
			throw new InvalidArgumentException();
		}
		// The copy always starts at the destination's origin, so only its size has to fit.
		if (copyWidth > destWidth)
		{
			throw new InvalidArgumentException();
		}
		if (copyHeight > destHeight)
		{
			throw new InvalidArgumentException();
		}
		// destSkip counts the destination pixels right of each copied row, and sourceSkip counts
		// the source pixels right of the window. For sourceWidth 8, sourceX 2 and copyWidth 4,
		// sourceSkip is 2.
		destSkip = destWidth - copyWidth;
		sourceSkip = sourceWidth - (copyWidth + sourceX);
		if (destSkip == 0)
		{
			if (sourceSkip == 0)
			{
				// With no offset and no skip on either side, whole source rows match whole
				// destination rows, so the window is one contiguous run.
				if (sourceX == 0)
				{
					if (sourceY == 0)
					{
						src = source;
						dst = dest;
						count = copyHeight * copyWidth;
						for (int i = 0; i < count; i++)
						{
							*dst = *src;
							src++;
							dst++;
						}
						return;
					}
					src = source + sourceY * sourceWidth;
					dst = dest;
					count = copyHeight * copyWidth;
					for (int i = 0; i < count; i++)
					{
						*dst = *src;
						src++;
						dst++;
					}
					return;
				}
				// The window touches the source's right edge, so the cursor ends each row at the
				// start of the next one, and adding sourceX there reaches the window's left edge.
				if (sourceY == 0)
				{
					src = source;
					dst = dest;
					for (int row = 0; row < copyHeight; row++)
					{
						src += sourceX;
						for (int col = 0; col < copyWidth; col++)
						{
							*dst = *src;
							src++;
							dst++;
						}
					}
					return;
				}
				src = source + sourceY * sourceWidth;
				dst = dest;
				for (int row = 0; row < copyHeight; row++)
				{
					src += sourceX;
					for (int col = 0; col < copyWidth; col++)
					{
						*dst = *src;
						src++;
						dst++;
					}
				}
				return;
			}
			// From here on the source has pixels right of the window, which are skipped after each
			// row.
			if (sourceX == 0)
			{
				if (sourceY == 0)
				{
					src = source;
					dst = dest;
					for (int row = 0; row < copyHeight; row++)
					{
						for (int col = 0; col < copyWidth; col++)
						{
							*dst = *src;
							src++;
							dst++;
						}
						src += sourceSkip;
					}
					return;
				}
				src = source + sourceY * sourceWidth;
				dst = dest;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int col = 0; col < copyWidth; col++)
					{
						*dst = *src;
						src++;
						dst++;
					}
					src += sourceSkip;
				}
				return;
			}
			if (sourceY == 0)
			{
				src = source + sourceX;
				dst = dest;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int col = 0; col < copyWidth; col++)
					{
						*dst = *src;
						src++;
						dst++;
					}
					// Skipping sourceSkip and then sourceX moves from the window's right edge to
					// its left edge on the next row. In the example above that is 2 + 2, so each
					// row advances 8.
					src += sourceSkip + sourceX;
				}
				return;
			}
			src = source + sourceX + sourceY * sourceWidth;
			dst = dest;
			for (int row = 0; row < copyHeight; row++)
			{
				for (int col = 0; col < copyWidth; col++)
				{
					*dst = *src;
					src++;
					dst++;
				}
				src += sourceSkip + sourceX;
			}
			return;
		}
		// From here on the destination is wider than the copy, so destSkip is added after each row
		// to reach the next destination row.
		if (sourceSkip == 0)
		{
			if (sourceX == 0)
			{
				if (sourceY == 0)
				{
					src = source;
					dst = dest;
					for (int row = 0; row < copyHeight; row++)
					{
						for (int col = 0; col < copyWidth; col++)
						{
							*dst = *src;
							src++;
							dst++;
						}
						dst += destSkip;
					}
					return;
				}
				src = source + sourceY * sourceWidth;
				dst = dest;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int col = 0; col < copyWidth; col++)
					{
						*dst = *src;
						src++;
						dst++;
					}
					dst += destSkip;
				}
				return;
			}
			if (sourceY == 0)
			{
				src = source;
				dst = dest;
				for (int row = 0; row < copyHeight; row++)
				{
					src += sourceX;
					for (int col = 0; col < copyWidth; col++)
					{
						*dst = *src;
						src++;
						dst++;
					}
					dst += destSkip;
				}
				return;
			}
			src = source + sourceY * sourceWidth;
			dst = dest;
			for (int row = 0; row < copyHeight; row++)
			{
				src += sourceX;
				for (int col = 0; col < copyWidth; col++)
				{
					*dst = *src;
					src++;
					dst++;
				}
				dst += destSkip;
			}
			return;
		}
		if (sourceX == 0)
		{
			if (sourceY == 0)
			{
				src = source;
				dst = dest;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int col = 0; col < copyWidth; col++)
					{
						*dst = *src;
						src++;
						dst++;
					}
					src += sourceSkip;
					dst += destSkip;
				}
				return;
			}
			src = source + sourceY * sourceWidth;
			dst = dest;
			for (int row = 0; row < copyHeight; row++)
			{
				for (int col = 0; col < copyWidth; col++)
				{
					*dst = *src;
					src++;
					dst++;
				}
				src += sourceSkip;
				dst += destSkip;
			}
			return;
		}
		if (sourceY == 0)
		{
			src = source + sourceX;
			dst = dest;
			for (int row = 0; row < copyHeight; row++)
			{
				for (int col = 0; col < copyWidth; col++)
				{
					*dst = *src;
					src++;
					dst++;
				}
				src += sourceSkip + sourceX;
				dst += destSkip;
			}
			return;
		}
		// This is the general case, in which the source has an offset on both axes, both sides
		// have skips, and the two strides are applied per row.
		src = source + sourceX + sourceY * sourceWidth;
		dst = dest;
		for (int row = 0; row < copyHeight; row++)
		{
			for (int col = 0; col < copyWidth; col++)
			{
				*dst = *src;
				src++;
				dst++;
			}
			src += sourceSkip + sourceX;
			dst += destSkip;
		}
	}
}
