internal sealed partial class BandInterleaver
{
	internal unsafe static void BlendRegionWithOffset(int width, int height, uint* dest, uint* restore, int overlayWidth, int overlayHeight, uint* overlay, uint edge, uint previousEdge)
	{
		int pixelCount = 0;
		int overlayCount = 0;
		uint* overlayPtr = null;
		uint* restorePtr = null;
		uint* destPtr = null;
		int widthDiff = 0;
		int leftPad = 0;
		int rightPad = 0;
		int mask = 0;
		int edgeColumn = 0;
		int column = 0;
		uint pixel = 0u;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (restore == null)
		{
			throw new InvalidArgumentException();
		}
		if (overlay == null)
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
		if (overlayWidth < 1)
		{
			throw new InvalidArgumentException();
		}
		if (overlayHeight < 1)
		{
			throw new InvalidArgumentException();
		}
		// edge and previousEdge are overlay column indices and must lie in 0 to overlayWidth - 1;
		// the unsigned values are compared with the int width after both are widened to long.
		if (edge >= overlayWidth)
		{
			throw new InvalidArgumentException();
		}
		if (previousEdge >= overlayWidth)
		{
			throw new InvalidArgumentException();
		}
		// An unchanged edge returns before any pixel is read or written.
		if (previousEdge == edge)
		{
			return;
		}
		// pixelCount drives the flat loops used when dest rows have the same width as overlay
		// rows; overlayCount drives the flat loop used when dest is taller.
		pixelCount = width * height;
		overlayCount = overlayWidth * overlayHeight;
		overlayPtr = overlay;
		restorePtr = restore;
		destPtr = dest;
		// The branches cover five size relations: dest at least as large in both dimensions,
		// overlay larger in both, overlay wider only (dest taller or equal), dest wider only
		// (overlay taller), and equal widths with the overlay taller.
		if (width >= overlayWidth && height >= overlayHeight)
		{
			// With equal sizes the three buffers are walked as one flat array, and the column
			// counter wraps at overlayWidth to recover the x position.
			if (width == overlayWidth && height == overlayHeight)
			{
				edgeColumn = (int)edge;
				if (edgeColumn > 0)
				{
					column = 0;
					if (edge > previousEdge)
					{
						for (int i = 0; i < pixelCount; i++)
						{
							// An arithmetic shift of the signed difference gives -1 (all bits set)
							// when column < edgeColumn and 0 otherwise. The next line therefore
							// takes the overlay pixel left of the edge and keeps dest elsewhere
							// without a branch. For edgeColumn 3, column 2 gives mask -1 and
							// column 3 gives 0.
							mask = column - edgeColumn >> 31;
							pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
							column++;
							*destPtr = pixel;
							// This is a branch-free wrap. Once column reaches overlayWidth the
							// difference is 0, mask becomes 0 and column is cleared; below that
							// width the mask is -1 and column is kept. With overlayWidth 4, column
							// 3 steps to 4 and is reset to 0.
							mask = column - overlayWidth >> 31;
							column = mask & column;
							overlayPtr++;
							destPtr++;
						}
						return;
					}
					// The edge moved left. Columns below edgeColumn keep dest, and columns from
					// edgeColumn on are taken back from restore, which is read at the same flat
					// index as dest.
					for (int i = 0; i < pixelCount; i++)
					{
						mask = column - edgeColumn >> 31;
						pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
						column++;
						*destPtr = pixel;
						mask = column - overlayWidth >> 31;
						column = mask & column;
						restorePtr++;
						destPtr++;
					}
					return;
				}
				// Edge 0 can only follow a larger previous edge, so the edge has moved fully left
				// and every pixel is reloaded from restore.
				for (int i = 0; i < pixelCount; i++)
				{
					*destPtr = *restorePtr;
					restorePtr++;
					destPtr++;
				}
			}
			else if (width == overlayWidth || height == overlayHeight)
			{
				if (width == overlayWidth)
				{
					// With equal widths and dest taller, the overlay is centred vertically. Dest
					// starts (height - overlayHeight) >> 1 rows down and only overlayCount pixels
					// are touched. For height 10 and overlayHeight 6, this skips 2 rows above and
					// leaves 2 below.
					destPtr += width * (height - overlayHeight >> 1);
					edgeColumn = (int)edge;
					if (edgeColumn > 0)
					{
						column = 0;
						if (edge > previousEdge)
						{
							for (int i = 0; i < overlayCount; i++)
							{
								mask = column - edgeColumn >> 31;
								pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
								column++;
								*destPtr = pixel;
								mask = column - overlayWidth >> 31;
								column = mask & column;
								overlayPtr++;
								destPtr++;
							}
							return;
						}
						// restorePtr is not offset here, so restore is read from its first pixel
						// as an overlay-sized block, while dest is read from the centred rows.
						for (int i = 0; i < overlayCount; i++)
						{
							mask = column - edgeColumn >> 31;
							pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
							column++;
							*destPtr = pixel;
							mask = column - overlayWidth >> 31;
							column = mask & column;
							restorePtr++;
							destPtr++;
						}
						return;
					}
					for (int i = 0; i < overlayCount; i++)
					{
						*destPtr = *restorePtr;
						restorePtr++;
						destPtr++;
					}
				}
				else
				{
					// With equal heights and dest wider, the overlay is centred horizontally and
					// any odd extra column goes to the right. For width 10 and overlayWidth 7,
					// leftPad is 1 and rightPad is 2.
					widthDiff = width - overlayWidth;
					leftPad = widthDiff >> 1;
					rightPad = widthDiff - leftPad;
					destPtr += leftPad;
					edgeColumn = (int)edge;
					if (edgeColumn > 0)
					{
						if (edge > previousEdge)
						{
							for (int row = 0; row < height; row++)
							{
								column = 0;
								// Inside a row, column always equals col, so no wrap is needed; it
								// restarts at 0 for each row.
								for (int col = 0; col < overlayWidth; col++)
								{
									mask = column - edgeColumn >> 31;
									pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
									column++;
									*destPtr = pixel;
									overlayPtr++;
									destPtr++;
								}
								// Each dest row is leftPad + overlayWidth + rightPad wide.
								// Skipping rightPad + leftPad therefore moves from the end of this
								// span to the first overlay column of the next dest row.
								destPtr += rightPad + leftPad;
							}
							return;
						}
						for (int row = 0; row < height; row++)
						{
							column = 0;
							for (int col = 0; col < overlayWidth; col++)
							{
								mask = column - edgeColumn >> 31;
								pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
								column++;
								*destPtr = pixel;
								restorePtr++;
								destPtr++;
							}
							destPtr += rightPad + leftPad;
						}
						return;
					}
					for (int row = 0; row < height; row++)
					{
						for (int col = 0; col < overlayWidth; col++)
						{
							*destPtr = *restorePtr;
							restorePtr++;
							destPtr++;
						}
						destPtr += rightPad + leftPad;
					}
				}
			}
			else
			{
				widthDiff = width - overlayWidth;
				leftPad = widthDiff >> 1;
				rightPad = widthDiff - leftPad;
				// When dest is larger in both dimensions, the start is offset by leftPad columns
				// and by half the spare rows. The row loop runs only overlayHeight times, so the
				// border around the overlay is never touched.
				destPtr += leftPad + (height - overlayHeight >> 1) * width;
				edgeColumn = (int)edge;
				if (edgeColumn > 0)
				{
					if (edge > previousEdge)
					{
						for (int row = 0; row < overlayHeight; row++)
						{
							column = 0;
							for (int col = 0; col < overlayWidth; col++)
							{
								mask = column - edgeColumn >> 31;
								pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
								column++;
								*destPtr = pixel;
								overlayPtr++;
								destPtr++;
							}
							destPtr += rightPad + leftPad;
						}
						return;
					}
					for (int row = 0; row < overlayHeight; row++)
					{
						column = 0;
						for (int col = 0; col < overlayWidth; col++)
						{
							mask = column - edgeColumn >> 31;
							pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
							column++;
							*destPtr = pixel;
							restorePtr++;
							destPtr++;
						}
						destPtr += rightPad + leftPad;
					}
					return;
				}
				for (int row = 0; row < overlayHeight; row++)
				{
					for (int col = 0; col < overlayWidth; col++)
					{
						*destPtr = *restorePtr;
						restorePtr++;
						destPtr++;
					}
					destPtr += rightPad + leftPad;
				}
			}
		}
		else if (width < overlayWidth && height < overlayHeight)
		{
			// When the overlay is larger in both dimensions, dest is covered completely by a
			// centred window of the overlay. overlayPtr moves to the window's top-left corner, and
			// after every width pixels it skips leftPad + rightPad to reach the window in the next
			// overlay row.
			widthDiff = overlayWidth - width;
			leftPad = widthDiff >> 1;
			rightPad = widthDiff - leftPad;
			overlayPtr += leftPad + (overlayHeight - height >> 1) * overlayWidth;
			edgeColumn = (int)edge;
			if (edgeColumn > 0)
			{
				if (edge > previousEdge)
				{
					for (int row = 0; row < height; row++)
					{
						// column starts at leftPad, so the edge is still measured in overlay
						// columns. With overlayWidth 10, width 6 and edge 4, leftPad is 2, and
						// only the first two dest columns of each row take the overlay.
						column = leftPad;
						for (int col = 0; col < width; col++)
						{
							mask = column - edgeColumn >> 31;
							pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
							column++;
							*destPtr = pixel;
							overlayPtr++;
							destPtr++;
						}
						overlayPtr += rightPad + leftPad;
					}
					return;
				}
				for (int row = 0; row < height; row++)
				{
					column = leftPad;
					for (int col = 0; col < width; col++)
					{
						mask = column - edgeColumn >> 31;
						// In this branch restore is walked at dest size, width pixels per row with
						// no padding, in step with destPtr.
						pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
						column++;
						*destPtr = pixel;
						restorePtr++;
						destPtr++;
					}
					overlayPtr += rightPad + leftPad;
				}
				return;
			}
			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++)
				{
					*destPtr = *restorePtr;
					restorePtr++;
					destPtr++;
				}
				overlayPtr += rightPad + leftPad;
			}
		}
		else if (width < overlayWidth)
		{
			// When the overlay is wider but dest is taller, dest rows are centred vertically and
			// the overlay is cropped horizontally. Both pointers are offset before the loops,
			// which run over overlayHeight rows.
			if (height > overlayHeight)
			{
				widthDiff = overlayWidth - width;
				leftPad = widthDiff >> 1;
				rightPad = widthDiff - leftPad;
				destPtr += (height - overlayHeight >> 1) * width;
				overlayPtr += leftPad;
				edgeColumn = (int)edge;
				if (edgeColumn > 0)
				{
					if (edge > previousEdge)
					{
						for (int row = 0; row < overlayHeight; row++)
						{
							column = leftPad;
							for (int col = 0; col < width; col++)
							{
								mask = column - edgeColumn >> 31;
								pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
								column++;
								*destPtr = pixel;
								overlayPtr++;
								destPtr++;
							}
							overlayPtr += rightPad + leftPad;
						}
						return;
					}
					for (int row = 0; row < overlayHeight; row++)
					{
						column = leftPad;
						for (int col = 0; col < width; col++)
						{
							mask = column - edgeColumn >> 31;
							pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
							column++;
							*destPtr = pixel;
							restorePtr++;
							destPtr++;
						}
						overlayPtr += rightPad + leftPad;
					}
					return;
				}
				for (int row = 0; row < overlayHeight; row++)
				{
					for (int col = 0; col < width; col++)
					{
						*destPtr = *restorePtr;
						restorePtr++;
						destPtr++;
					}
					overlayPtr += rightPad + leftPad;
				}
				return;
			}
			// Reaching this point means width < overlayWidth and height == overlayHeight, so only
			// a horizontal crop of the overlay is needed.
			widthDiff = overlayWidth - width;
			leftPad = widthDiff >> 1;
			rightPad = widthDiff - leftPad;
			overlayPtr += leftPad;
			edgeColumn = (int)edge;
			if (edgeColumn > 0)
			{
				if (edge > previousEdge)
				{
					for (int row = 0; row < height; row++)
					{
						column = leftPad;
						for (int col = 0; col < width; col++)
						{
							mask = column - edgeColumn >> 31;
							pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
							column++;
							*destPtr = pixel;
							overlayPtr++;
							destPtr++;
						}
						overlayPtr += rightPad + leftPad;
					}
					return;
				}
				for (int row = 0; row < height; row++)
				{
					column = leftPad;
					for (int col = 0; col < width; col++)
					{
						mask = column - edgeColumn >> 31;
						pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
						column++;
						*destPtr = pixel;
						restorePtr++;
						destPtr++;
					}
					overlayPtr += rightPad + leftPad;
				}
				return;
			}
			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < width; col++)
				{
					*destPtr = *restorePtr;
					restorePtr++;
					destPtr++;
				}
				overlayPtr += rightPad + leftPad;
			}
		}
		else if (width > overlayWidth)
		{
			// Here width > overlayWidth and height < overlayHeight. Dest columns are centred
			// horizontally and overlay rows are cropped by half the spare rows.
			widthDiff = width - overlayWidth;
			leftPad = widthDiff >> 1;
			rightPad = widthDiff - leftPad;
			destPtr += leftPad;
			overlayPtr += (overlayHeight - height >> 1) * overlayWidth;
			edgeColumn = (int)edge;
			if (edgeColumn > 0)
			{
				if (edge > previousEdge)
				{
					for (int row = 0; row < height; row++)
					{
						column = 0;
						for (int col = 0; col < overlayWidth; col++)
						{
							mask = column - edgeColumn >> 31;
							pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
							column++;
							*destPtr = pixel;
							overlayPtr++;
							destPtr++;
						}
						destPtr += rightPad + leftPad;
					}
					return;
				}
				for (int row = 0; row < height; row++)
				{
					column = 0;
					for (int col = 0; col < overlayWidth; col++)
					{
						mask = column - edgeColumn >> 31;
						pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
						column++;
						*destPtr = pixel;
						restorePtr++;
						destPtr++;
					}
					destPtr += rightPad + leftPad;
				}
				return;
			}
			for (int row = 0; row < height; row++)
			{
				for (int col = 0; col < overlayWidth; col++)
				{
					*destPtr = *restorePtr;
					restorePtr++;
					destPtr++;
				}
				destPtr += rightPad + leftPad;
			}
		}
		else
		{
			// In the remaining case the widths are equal and the overlay is taller. The overlay is
			// cropped vertically, and the flat loop with the column wrap runs over all pixelCount
			// pixels, with column still 0 from its declaration.
			overlayPtr += (overlayHeight - height >> 1) * overlayWidth;
			edgeColumn = (int)edge;
			if (edgeColumn > 0)
			{
				if (edge > previousEdge)
				{
					for (int i = 0; i < pixelCount; i++)
					{
						mask = column - edgeColumn >> 31;
						pixel = (uint)(~mask) & *destPtr | (uint)mask & *overlayPtr;
						column++;
						*destPtr = pixel;
						mask = column - overlayWidth >> 31;
						column = mask & column;
						overlayPtr++;
						destPtr++;
					}
					return;
				}
				for (int i = 0; i < pixelCount; i++)
				{
					mask = column - edgeColumn >> 31;
					pixel = (uint)(~mask) & *restorePtr | (uint)mask & *destPtr;
					column++;
					*destPtr = pixel;
					mask = column - overlayWidth >> 31;
					column = mask & column;
					restorePtr++;
					destPtr++;
				}
				return;
			}
			for (int i = 0; i < pixelCount; i++)
			{
				*destPtr = *restorePtr;
				restorePtr++;
				destPtr++;
			}
		}
	}

	/// <summary>
	/// Validates the fill size against the region, then takes one of two paths. With a source, it
	/// hands the image to BlitMaskedKeyed together with a flag telling whether the source is
	/// smaller than the fill size in either dimension. With no source, it fills a fillWidth ×
	/// fillHeight rectangle with color through FillRectangle.
	/// </summary>
	internal unsafe static void CopyRegionChecked(int width, int height, uint* dest, uint* source, uint color, int sourceWidth, int sourceHeight, int fillWidth, int fillHeight, uint* maskBuffer, uint keyColor)
	{
		if (fillWidth < 0)
		{
			throw new InvalidArgumentException();
		}
		if (fillHeight < 0)
		{
			throw new InvalidArgumentException();
		}
		// A zero fill size is accepted only in both dimensions at once; 0 × 5 and 5 × 0 are both
		// rejected.
		if (fillHeight == 0 && fillWidth != 0 || (fillHeight != 0 && fillWidth == 0))
		{
			throw new InvalidArgumentException();
		}
		if (fillWidth > width)
		{
			throw new InvalidArgumentException();
		}
		if (fillHeight > height)
		{
			throw new InvalidArgumentException();
		}
		// When a source is given, fillWidth and fillHeight only decide the flag and are not passed
		// on.
		if (source != null)
		{
			if (sourceWidth < fillWidth || sourceHeight < fillHeight)
			{
				BlitMaskedKeyed(width, height, dest, source, true, color, sourceWidth, sourceHeight, maskBuffer, keyColor);
			}
			else
			{
				BlitMaskedKeyed(width, height, dest, source, false, color, sourceWidth, sourceHeight, maskBuffer, keyColor);
			}
		}
		else
		{
			FillRectangle(width, height, dest, fillWidth, fillHeight, false, color);
		}
	}

	/// <summary>
	/// Lays two images side by side in dest, separated by leftMargin, gap and rightMargin columns,
	/// with each image centred vertically on its own height. With fillBackground, every non-image
	/// pixel receives fillColor; without it, those pixels are skipped and keep their previous
	/// values.
	/// </summary>
	internal unsafe static void ConcatenateWithBorders(uint* dest, int destWidth, int destHeight, uint* left, int leftWidth, int leftHeight, uint* right, int rightWidth, int rightHeight, uint fillColor, int leftMargin, int gap, int rightMargin, bool fillBackground)
	{
		int count = 0;
		int topPad = 0;
		int bottomPad = 0;
		int run = 0;
		uint* leftPtr = null;
		uint* rightPtr = null;
		uint* destPtr = null;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (right == null)
		{
			throw new InvalidArgumentException();
		}
		if (left == null)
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
		if (leftWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (leftHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (rightWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (rightHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (destHeight < leftHeight)
		{
			throw new InvalidArgumentException();
		}
		if (destHeight < rightHeight)
		{
			throw new InvalidArgumentException();
		}
		// The row layout must add up exactly, because the copy loops advance destPtr span by span
		// and rely on each row ending exactly where the next begins.
		if (destWidth != leftWidth + rightWidth + (leftMargin + gap + rightMargin))
		{
			throw new InvalidArgumentException();
		}
		leftPtr = left;
		rightPtr = right;
		destPtr = dest;
		if (fillBackground)
		{
			if (leftHeight == rightHeight)
			{
				// The top padding takes the smaller half of the spare rows. For destHeight 9 and
				// leftHeight 4, that gives 2 rows above and 3 below.
				topPad = destHeight - leftHeight >> 1;
				bottomPad = destHeight - leftHeight - topPad;
				if (topPad > 0)
				{
					count = topPad * destWidth;
					for (int i = 0; i < count; i++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
				}
				for (int row = 0; row < leftHeight; row++)
				{
					for (int col = 0; col < leftMargin; col++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
					for (int col = 0; col < leftWidth; col++)
					{
						*destPtr = *leftPtr;
						leftPtr++;
						destPtr++;
					}
					for (int col = 0; col < gap; col++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
					for (int col = 0; col < rightWidth; col++)
					{
						*destPtr = *rightPtr;
						rightPtr++;
						destPtr++;
					}
					for (int col = 0; col < rightMargin; col++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
				}
				if (bottomPad > 0)
				{
					count = bottomPad * destWidth;
					for (int i = 0; i < count; i++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
				}
				return;
			}
			// With unequal heights, the first pass paints the whole of dest with the left image in
			// place and everything else filled. The right image is then laid on top at its own
			// vertical offset.
			topPad = destHeight - leftHeight >> 1;
			bottomPad = destHeight - leftHeight - topPad;
			if (topPad > 0)
			{
				count = topPad * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			// run covers the gap, the right image area and the right margin, all of which this
			// pass fills with fillColor.
			run = gap + rightWidth + rightMargin;
			for (int row = 0; row < leftHeight; row++)
			{
				for (int col = 0; col < leftMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				for (int col = 0; col < leftWidth; col++)
				{
					*destPtr = *leftPtr;
					leftPtr++;
					destPtr++;
				}
				for (int col = 0; col < run; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			if (bottomPad > 0)
			{
				count = bottomPad * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			// The second pass restarts from dest. It must come after the fill, or the right image
			// would be painted over.
			topPad = destHeight - rightHeight >> 1;
			destPtr = dest;
			destPtr += topPad * destWidth;
			run = leftMargin + leftWidth + gap;
			for (int row = 0; row < rightHeight; row++)
			{
				// Skipping run lands on the right image's first column, and adding rightMargin
				// afterwards completes the destWidth row.
				destPtr += run;
				for (int col = 0; col < rightWidth; col++)
				{
					*destPtr = *rightPtr;
					rightPtr++;
					destPtr++;
				}
				destPtr += rightMargin;
			}
		}
		else if (leftHeight == rightHeight)
		{
			// Without fill, the image rows are copied in place while margins and the gap are
			// skipped, so the rows above and below the images are left untouched.
			topPad = destHeight - leftHeight >> 1;
			destPtr += topPad * destWidth;
			for (int row = 0; row < leftHeight; row++)
			{
				destPtr += leftMargin;
				for (int col = 0; col < leftWidth; col++)
				{
					*destPtr = *leftPtr;
					leftPtr++;
					destPtr++;
				}
				destPtr += gap;
				for (int col = 0; col < rightWidth; col++)
				{
					*destPtr = *rightPtr;
					rightPtr++;
					destPtr++;
				}
				destPtr += rightMargin;
			}
		}
		else
		{
			// Without fill and with unequal heights, each image is copied in its own pass at its
			// own centred row offset.
			topPad = destHeight - leftHeight >> 1;
			destPtr += topPad * destWidth;
			run = gap + rightWidth + rightMargin;
			for (int row = 0; row < leftHeight; row++)
			{
				destPtr += leftMargin;
				for (int col = 0; col < leftWidth; col++)
				{
					*destPtr = *leftPtr;
					leftPtr++;
					destPtr++;
				}
				destPtr += run;
			}
			topPad = destHeight - rightHeight >> 1;
			destPtr = dest;
			destPtr += topPad * destWidth;
			run = leftMargin + leftWidth + gap;
			for (int row = 0; row < rightHeight; row++)
			{
				destPtr += run;
				for (int col = 0; col < rightWidth; col++)
				{
					*destPtr = *rightPtr;
					rightPtr++;
					destPtr++;
				}
				destPtr += rightMargin;
			}
		}
	}

	/// <summary>
	/// Stacks the top image above the bottom one, separated by topMargin, gap and bottomMargin full
	/// rows, with each image centred horizontally. With fillBackground, the margins, gap and side
	/// padding receive fillColor; otherwise they are skipped.
	/// </summary>
	internal unsafe static void MergeRegionsWithPadding(uint* dest, int destWidth, int destHeight, uint* top, int topWidth, int topHeight, uint* bottom, int bottomWidth, int bottomHeight, uint fillColor, int topMargin, int gap, int bottomMargin, bool fillBackground)
	{
		int bottomCount = 0;
		int topCount = 0;
		int count = 0;
		int leftPad = 0;
		int rightPad = 0;
		uint* topPtr = null;
		uint* bottomPtr = null;
		uint* destPtr = null;
		if (dest == null)
		{
			throw new InvalidArgumentException();
		}
		if (bottom == null)
		{
			throw new InvalidArgumentException();
		}
		if (top == null)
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
		if (topWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (topHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (bottomWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (bottomHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (destWidth < topWidth)
		{
			throw new InvalidArgumentException();
		}
		if (destWidth < bottomWidth)
		{
			throw new InvalidArgumentException();
		}
		// The heights must add up exactly so that the last row written is the last row of dest.
		if (destHeight != topHeight + bottomHeight + (topMargin + gap + bottomMargin))
		{
			throw new InvalidArgumentException();
		}
		topPtr = top;
		bottomPtr = bottom;
		destPtr = dest;
		if (fillBackground)
		{
			if (topMargin > 0)
			{
				count = topMargin * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			// A full-width image is copied as one contiguous block because dest rows and image
			// rows have the same stride.
			if (destWidth == topWidth)
			{
				topCount = topWidth * topHeight;
				for (int i = 0; i < topCount; i++)
				{
					*destPtr = *topPtr;
					topPtr++;
					destPtr++;
				}
			}
			else
			{
				// The left padding takes the smaller half of the spare columns. For destWidth 10
				// and topWidth 7, that gives 1 column on the left and 2 on the right.
				leftPad = destWidth - topWidth >> 1;
				rightPad = destWidth - topWidth - leftPad;
				for (int row = 0; row < topHeight; row++)
				{
					for (int col = 0; col < leftPad; col++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
					for (int col = 0; col < topWidth; col++)
					{
						*destPtr = *topPtr;
						topPtr++;
						destPtr++;
					}
					for (int col = 0; col < rightPad; col++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
				}
			}
			if (gap > 0)
			{
				count = gap * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			if (destWidth == bottomWidth)
			{
				bottomCount = bottomWidth * bottomHeight;
				for (int i = 0; i < bottomCount; i++)
				{
					*destPtr = *bottomPtr;
					bottomPtr++;
					destPtr++;
				}
			}
			else
			{
				leftPad = destWidth - bottomWidth >> 1;
				rightPad = destWidth - bottomWidth - leftPad;
				for (int row = 0; row < bottomHeight; row++)
				{
					for (int col = 0; col < leftPad; col++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
					for (int col = 0; col < bottomWidth; col++)
					{
						*destPtr = *bottomPtr;
						bottomPtr++;
						destPtr++;
					}
					for (int col = 0; col < rightPad; col++)
					{
						*destPtr = fillColor;
						destPtr++;
					}
				}
			}
			if (bottomMargin > 0)
			{
				count = bottomMargin * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			return;
		}
		destPtr += topMargin * destWidth;
		if (destWidth == topWidth)
		{
			topCount = topWidth * topHeight;
			for (int i = 0; i < topCount; i++)
			{
				*destPtr = *topPtr;
				topPtr++;
				destPtr++;
			}
		}
		else
		{
			// destPtr is moved to the first image column, and each row ends by skipping rightPad +
			// leftPad to the image column of the next row.
			leftPad = destWidth - topWidth >> 1;
			rightPad = destWidth - topWidth - leftPad;
			destPtr += leftPad;
			for (int row = 0; row < topHeight; row++)
			{
				for (int col = 0; col < topWidth; col++)
				{
					*destPtr = *topPtr;
					topPtr++;
					destPtr++;
				}
				destPtr += rightPad + leftPad;
			}
			// After the last row, destPtr sits leftPad columns into the following row, so it is
			// moved back to the row start before the gap is skipped. With destWidth 10 and
			// topWidth 6, it is 2 pixels past the row start.
			destPtr -= leftPad;
		}
		destPtr += gap * destWidth;
		if (destWidth == bottomWidth)
		{
			bottomCount = bottomWidth * bottomHeight;
			for (int i = 0; i < bottomCount; i++)
			{
				*destPtr = *bottomPtr;
				bottomPtr++;
				destPtr++;
			}
			return;
		}
		// The bottom image uses its own padding, computed independently of the top image's.
		leftPad = destWidth - bottomWidth >> 1;
		rightPad = destWidth - bottomWidth - leftPad;
		destPtr += leftPad;
		for (int row = 0; row < bottomHeight; row++)
		{
			for (int col = 0; col < bottomWidth; col++)
			{
				*destPtr = *bottomPtr;
				bottomPtr++;
				destPtr++;
			}
			destPtr += rightPad + leftPad;
		}
	}

	/// <summary>
	/// Fills with fillColor only the background of the same side-by-side layout that
	/// ConcatenateWithBorders uses, stepping over the spans the two images occupy so those pixels
	/// are not written. Padding rows are split with the same halving rule, so the skipped spans
	/// match that method's image positions.
	/// </summary>
	internal unsafe static void FillPaddedRegion(uint* dest, int destWidth, int destHeight, int leftWidth, int leftHeight, int rightWidth, int rightHeight, uint fillColor, int leftMargin, int gap, int rightMargin)
	{
		int count = 0;
		int leftTop = 0;
		int leftBottom = 0;
		int rightTop = 0;
		int rightBottom = 0;
		int extraTop = 0;
		int extraBottom = 0;
		uint* destPtr = null;
		if (dest == null)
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
		if (leftWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (leftHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (rightWidth <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (rightHeight <= 0)
		{
			throw new InvalidArgumentException();
		}
		if (destHeight < leftHeight)
		{
			throw new InvalidArgumentException();
		}
		if (destHeight < rightHeight)
		{
			throw new InvalidArgumentException();
		}
		if (destWidth != leftWidth + rightWidth + (leftMargin + gap + rightMargin))
		{
			throw new InvalidArgumentException();
		}
		destPtr = dest;
		if (leftHeight == rightHeight)
		{
			// With equal heights, full fill rows go above and below, and the rows in between write
			// only the margins and the gap.
			leftTop = destHeight - leftHeight >> 1;
			leftBottom = destHeight - leftHeight - leftTop;
			if (leftTop > 0)
			{
				count = leftTop * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			for (int row = 0; row < leftHeight; row++)
			{
				for (int col = 0; col < leftMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += leftWidth;
				for (int col = 0; col < gap; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += rightWidth;
				for (int col = 0; col < rightMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			if (leftBottom > 0)
			{
				count = leftBottom * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			return;
		}
		// When the left image is taller, the rows split into the left image's top padding,
		// extraTop rows holding only the left image, rightHeight rows holding both images,
		// extraBottom rows holding only the left image, and the bottom padding. For destHeight 10,
		// leftHeight 8 and rightHeight 4: leftTop 1, rightTop 3, extraTop 2, middle 4, extraBottom
		// 2 and leftBottom 1, totalling 10.
		if (leftHeight > rightHeight)
		{
			leftTop = destHeight - leftHeight >> 1;
			leftBottom = destHeight - leftHeight - leftTop;
			rightTop = destHeight - rightHeight >> 1;
			rightBottom = destHeight - rightHeight - rightTop;
			extraTop = rightTop - leftTop;
			extraBottom = rightBottom - leftBottom;
			if (leftTop > 0)
			{
				count = leftTop * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			for (int row = 0; row < extraTop; row++)
			{
				for (int col = 0; col < leftMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += leftWidth;
				// In rows without the right image, everything to the right of the left image is
				// background.
				for (int col = 0; col < gap + rightWidth + rightMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			// leftHeight - (extraTop + extraBottom) equals rightHeight, so these rows begin
			// exactly at rightTop, where the right image starts.
			for (int row = 0; row < leftHeight - (extraTop + extraBottom); row++)
			{
				for (int col = 0; col < leftMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += leftWidth;
				for (int col = 0; col < gap; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += rightWidth;
				for (int col = 0; col < rightMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			for (int row = 0; row < extraBottom; row++)
			{
				for (int col = 0; col < leftMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += leftWidth;
				for (int col = 0; col < gap + rightWidth + rightMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			if (leftBottom > 0)
			{
				count = leftBottom * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			return;
		}
		// When the right image is taller, the same split is mirrored: the right image's padding
		// lies outside, and the extra rows hold only the right image.
		if (leftHeight < rightHeight)
		{
			leftTop = destHeight - leftHeight >> 1;
			leftBottom = destHeight - leftHeight - leftTop;
			rightTop = destHeight - rightHeight >> 1;
			rightBottom = destHeight - rightHeight - rightTop;
			extraTop = leftTop - rightTop;
			extraBottom = leftBottom - rightBottom;
			if (rightTop > 0)
			{
				count = rightTop * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			for (int row = 0; row < extraTop; row++)
			{
				// Rows lacking the left image fill the left margin, the left image area and the
				// gap as one span before skipping the right image.
				for (int col = 0; col < leftMargin + leftWidth + gap; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += rightWidth;
				for (int col = 0; col < rightMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			// rightHeight - (extraTop + extraBottom) equals leftHeight, so these rows line up with
			// the left image's rows starting at leftTop.
			for (int row = 0; row < rightHeight - (extraTop + extraBottom); row++)
			{
				for (int col = 0; col < leftMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += leftWidth;
				for (int col = 0; col < gap; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += rightWidth;
				for (int col = 0; col < rightMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			for (int row = 0; row < extraBottom; row++)
			{
				for (int col = 0; col < leftMargin + leftWidth + gap; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
				destPtr += rightWidth;
				for (int col = 0; col < rightMargin; col++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
			if (rightBottom > 0)
			{
				count = rightBottom * destWidth;
				for (int i = 0; i < count; i++)
				{
					*destPtr = fillColor;
					destPtr++;
				}
			}
		}
	}
}
