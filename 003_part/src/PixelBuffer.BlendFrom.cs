/*
 * Draws one buffer of 32-bit pixels onto another at an offset, either copying pixels or mixing
 * them with weights from a shared lookup table. BlendFrom first checks both buffers and the
 * arguments, then clips the overlay to the target. It then picks one of four layouts, depending on
 * whether the width and the height each fit. Within each layout it runs a straight copy loop for
 * blend level 0, or a weighted loop for levels 1 to 1024. Both buffers are read through Pixels as
 * row-major arrays whose stride is their Width, and the alignment flags decide whether offsets
 * count from the left and top or from the right and bottom edges.
 */
using System;

internal abstract partial class PixelBuffer : IDisposable
{
	/// <summary>
	/// Row-major pixel storage, four bytes per pixel; BlendFrom addresses row r, column c as Pixels
	/// + r * Width + c, so it relies on rows having no padding between them.
	/// </summary>
	protected unsafe uint* Pixels;

	protected PixelBuffer()
	{
	}

	/// <summary>
	/// Writes overlay into this buffer and returns true, or returns false when the clipped region
	/// is empty. offsetX and offsetY must be non-negative and blendLevel must be 0 to 1024; only
	/// this buffer's pixels change.
	/// </summary>
	internal unsafe bool BlendFrom(PixelBuffer overlay, bool alignLeft, bool alignTop, int offsetX, int offsetY, int blendLevel)
	{
		uint* target = null;
		uint* source = null;
		int targetWidth = 0;
		int targetHeight = 0;
		int sourceWidth = 0;
		int sourceHeight = 0;
		int copyWidth = 0;
		int copyHeight = 0;
		int sourceRight = 0;
		int sourceBottom = 0;
		int targetRow = 0;
		int targetLeftSkip = 0;
		int targetRightSkip = 0;
		int sourceRow = 0;
		int sourceLeftSkip = 0;
		int sourceRightSkip = 0;
		uint targetPixel = 0;
		uint sourcePixel = 0;
		uint resultPixel = 0;
		byte* targetBytes = null;
		byte* sourceBytes = null;
		byte* resultBytes = null;
		// Byte views onto the three pixel locals let each channel be read and written one byte at
		// a time; byte 3 of resultPixel is never written, so it stays 0 in every blended pixel.
		targetBytes = (byte*)(&targetPixel);
		sourceBytes = (byte*)(&sourcePixel);
		resultBytes = (byte*)(&resultPixel);
		double* targetWeights = null;
		double* sourceWeights = null;
		int channel = 0;
		int overflowMask = 0;
		// A disposed buffer, a null overlay, a level outside 0 to 1024 or a negative offset all
		// throw before any pixel is touched.
		if (IsDisposed)
		{
			throw new EmptyStateException();
		}
		if (overlay == null)
		{
			throw new InvalidArgumentException();
		}
		if (overlay.IsDisposed)
		{
			throw new EmptyStateException();
		}
		if (blendLevel < 0 || blendLevel > 1024)
		{
			throw new InvalidArgumentException();
		}
		if (offsetX < 0)
		{
			throw new InvalidArgumentException();
		}
		if (offsetY < 0)
		{
			throw new InvalidArgumentException();
		}
		targetWidth = Width;
		targetHeight = Height;
		sourceWidth = overlay.Width;
		sourceHeight = overlay.Height;
		// Right and bottom edges of the overlay as placed in the target, compared against the
		// target size to detect clipping.
		sourceRight = offsetX + sourceWidth;
		sourceBottom = offsetY + sourceHeight;
		// An overhanging overlay copies only the columns up to the target edge: target width 100,
		// offset 80 and overlay width 30 give sourceRight 110 and copyWidth 20.
		copyWidth = ((targetWidth >= sourceRight) ? sourceWidth : (targetWidth - offsetX));
		copyHeight = ((targetHeight >= sourceBottom) ? sourceHeight : (targetHeight - offsetY));
		// An offset at or beyond the target edge leaves nothing to draw, for example offsetX 100
		// on a 100-wide target gives copyWidth 0.
		if (copyWidth <= 0 || copyHeight <= 0)
		{
			return false;
		}
		// The overlay fits entirely, so each source row is read whole and the source pointer needs
		// no per-row skip.
		if (copyWidth == sourceWidth && copyHeight == sourceHeight)
		{
			if (alignLeft)
			{
				targetLeftSkip = offsetX;
				targetRightSkip = targetWidth - sourceRight;
			}
			else
			{
				// Right alignment measures offsetX from the right edge: target width 100, overlay
				// width 30 and offset 10 give a left skip of 60, so columns 60 to 89 are written.
				targetLeftSkip = targetWidth - sourceRight;
				targetRightSkip = offsetX;
			}
			if (alignTop)
			{
				targetRow = offsetY;
			}
			else
			{
				// Bottom alignment does the same vertically, placing the overlay's last row
				// offsetY rows above the target's bottom.
				targetRow = targetHeight - sourceBottom;
			}
			// Level 0 takes a plain copy path that overwrites target pixels with source pixels,
			// all four bytes included.
			if (blendLevel == 0)
			{
				target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
				source = overlay.Pixels;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int column = 0; column < copyWidth; column++)
					{
						*target = *source;
						// Both pointers step one uint, 4 bytes, per column.
						target = (uint*)((nint)target + 4);
						source = (uint*)((nint)source + 4);
					}
					// Adding both skips moves from the end of this row's copied span to the start
					// of the next row's span, because leftSkip + copyWidth + rightSkip equals
					// targetWidth.
					target += targetRightSkip + targetLeftSkip;
				}
				return true;
			}
			// Each blend level owns a 256-entry row in ScaleTable, indexed by channel value. The
			// target gets the row for 1024 - blendLevel and the source the row for blendLevel, so
			// the two weights pair up. At blendLevel 256, for instance, the rows start at 768 *
			// 256 and 256 * 256.
			targetWeights = ImageLookupTables.ScaleTable + (1024 - blendLevel << 8);
			sourceWeights = ImageLookupTables.ScaleTable + ((nint)blendLevel << 8);
			target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
			source = overlay.Pixels;
			for (int row = 0; row < copyHeight; row++)
			{
				for (int column = 0; column < copyWidth; column++)
				{
					targetPixel = *target;
					sourcePixel = *source;
					// Each channel is the sum of the two table lookups, truncated to int.
					channel = (int)(targetWeights[*targetBytes] + sourceWeights[*sourceBytes]);
					// Branch-free clamp: a sum of 300 gives 300 >> 8 = 1 and a mask of -1, so OR
					// then & 0xFF yields 255; sums from 0 to 255 give mask 0 and pass through
					// unchanged.
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetWeights[targetBytes[1]] + sourceWeights[sourceBytes[1]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetWeights[targetBytes[2]] + sourceWeights[sourceBytes[2]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*target = resultPixel;
					target = (uint*)((nint)target + 4);
					source = (uint*)((nint)source + 4);
				}
				target += targetRightSkip + targetLeftSkip;
			}
			return true;
		}
		// Both dimensions are clipped. With left alignment the overlay's leftmost copyWidth
		// columns are kept and the rest of each source row is skipped. Otherwise its leftmost
		// columns are dropped and writing starts at target column 0: width 100, offset 80 and
		// overlay width 30 copy source columns 10 to 29 into target columns 0 to 19.
		if (copyWidth != sourceWidth && copyHeight != sourceHeight)
		{
			if (alignLeft)
			{
				targetLeftSkip = offsetX;
				targetRightSkip = 0;
				sourceLeftSkip = 0;
				sourceRightSkip = sourceWidth - copyWidth;
			}
			else
			{
				targetLeftSkip = 0;
				targetRightSkip = offsetX;
				sourceLeftSkip = sourceWidth - copyWidth;
				sourceRightSkip = 0;
			}
			if (alignTop)
			{
				targetRow = offsetY;
				sourceRow = 0;
			}
			else
			{
				// Bottom alignment draws from target row 0 and starts at the overlay row that
				// leaves exactly copyHeight rows, so the overlay's bottom rows are kept.
				targetRow = 0;
				sourceRow = sourceHeight - copyHeight;
			}
			if (blendLevel == 0)
			{
				target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
				source = overlay.Pixels + (long)sourceRow * (long)sourceWidth + sourceLeftSkip;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int column = 0; column < copyWidth; column++)
					{
						*target = *source;
						target = (uint*)((nint)target + 4);
						source = (uint*)((nint)source + 4);
					}
					target += targetRightSkip + targetLeftSkip;
					// The source also skips its uncopied columns, so its next row starts at the
					// matching column.
					source += sourceRightSkip + sourceLeftSkip;
				}
				return true;
			}
			targetWeights = ImageLookupTables.ScaleTable + (1024 - blendLevel << 8);
			sourceWeights = ImageLookupTables.ScaleTable + ((nint)blendLevel << 8);
			target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
			source = overlay.Pixels + (long)sourceRow * (long)sourceWidth + sourceLeftSkip;
			for (int row = 0; row < copyHeight; row++)
			{
				for (int column = 0; column < copyWidth; column++)
				{
					targetPixel = *target;
					sourcePixel = *source;
					channel = (int)(targetWeights[*targetBytes] + sourceWeights[*sourceBytes]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetWeights[targetBytes[1]] + sourceWeights[sourceBytes[1]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetWeights[targetBytes[2]] + sourceWeights[sourceBytes[2]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*target = resultPixel;
					target = (uint*)((nint)target + 4);
					source = (uint*)((nint)source + 4);
				}
				target += targetRightSkip + targetLeftSkip;
				source += sourceRightSkip + sourceLeftSkip;
			}
			return true;
		}
		// Width fits but height is clipped, so the horizontal skips follow the fitting case and
		// the vertical placement follows the clipped one.
		if (copyWidth == sourceWidth)
		{
			if (alignLeft)
			{
				targetLeftSkip = offsetX;
				// Since the width fits here, sourceRight can at most equal targetWidth, and in
				// that case the right skip is 0.
				if (sourceRight >= targetWidth)
				{
					targetRightSkip = 0;
				}
				else
				{
					targetRightSkip = targetWidth - sourceRight;
				}
			}
			else
			{
				if (sourceRight >= targetWidth)
				{
					targetLeftSkip = 0;
				}
				else
				{
					targetLeftSkip = targetWidth - sourceRight;
				}
				targetRightSkip = offsetX;
			}
			if (alignTop)
			{
				targetRow = offsetY;
			}
			else if (sourceBottom >= targetHeight)
			{
				targetRow = 0;
				sourceRow = sourceHeight - copyHeight;
			}
			else
			{
				targetRow = targetHeight - sourceBottom;
			}
			if (blendLevel == 0)
			{
				target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
				// Source starts at sourceRow, which stays 0 for top alignment; because whole rows
				// are copied, consecutive source rows are contiguous.
				source = overlay.Pixels + (long)sourceRow * (long)sourceWidth;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int column = 0; column < copyWidth; column++)
					{
						*target = *source;
						target = (uint*)((nint)target + 4);
						source = (uint*)((nint)source + 4);
					}
					target += targetRightSkip + targetLeftSkip;
				}
				return true;
			}
			targetWeights = ImageLookupTables.ScaleTable + (1024 - blendLevel << 8);
			sourceWeights = ImageLookupTables.ScaleTable + ((nint)blendLevel << 8);
			target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
			source = overlay.Pixels + (long)sourceRow * (long)sourceWidth;
			for (int row = 0; row < copyHeight; row++)
			{
				for (int column = 0; column < copyWidth; column++)
				{
					targetPixel = *target;
					sourcePixel = *source;
					channel = (int)(targetWeights[*targetBytes] + sourceWeights[*sourceBytes]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetWeights[targetBytes[1]] + sourceWeights[sourceBytes[1]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetWeights[targetBytes[2]] + sourceWeights[sourceBytes[2]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*target = resultPixel;
					target = (uint*)((nint)target + 4);
					source = (uint*)((nint)source + 4);
				}
				target += targetRightSkip + targetLeftSkip;
			}
			return true;
		}
		// Height fits but width is clipped, so the column skips match the both-clipped case, while
		// sourceRow stays 0 because every overlay row is copied.
		if (copyHeight == sourceHeight)
		{
			if (alignLeft)
			{
				targetLeftSkip = offsetX;
				targetRightSkip = 0;
				sourceLeftSkip = 0;
				sourceRightSkip = sourceWidth - copyWidth;
			}
			else
			{
				targetLeftSkip = 0;
				targetRightSkip = offsetX;
				sourceLeftSkip = sourceWidth - copyWidth;
				sourceRightSkip = 0;
			}
			if (alignTop)
			{
				targetRow = offsetY;
			}
			else if (sourceBottom >= targetHeight)
			{
				targetRow = 0;
				sourceRow = sourceHeight - copyHeight;
			}
			else
			{
				targetRow = targetHeight - sourceBottom;
			}
			if (blendLevel == 0)
			{
				target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
				source = overlay.Pixels + sourceLeftSkip;
				for (int row = 0; row < copyHeight; row++)
				{
					for (int column = 0; column < copyWidth; column++)
					{
						*target = *source;
						target = (uint*)((nint)target + 4);
						source = (uint*)((nint)source + 4);
					}
					target += targetRightSkip + targetLeftSkip;
					source += sourceRightSkip + sourceLeftSkip;
				}
				return true;
			}
			// Weighted loop matching the fitting case, except that the source pointer also jumps
			// its skipped columns at the end of each row.
			targetWeights = ImageLookupTables.ScaleTable + (1024 - blendLevel << 8);
			sourceWeights = ImageLookupTables.ScaleTable + ((nint)blendLevel << 8);
			target = Pixels + (long)targetRow * (long)targetWidth + targetLeftSkip;
			source = overlay.Pixels + sourceLeftSkip;
			for (int row = 0; row < copyHeight; row++)
			{
				for (int column = 0; column < copyWidth; column++)
				{
					targetPixel = *target;
					sourcePixel = *source;
					channel = (int)(targetWeights[*targetBytes] + sourceWeights[*sourceBytes]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetWeights[targetBytes[1]] + sourceWeights[sourceBytes[1]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetWeights[targetBytes[2]] + sourceWeights[sourceBytes[2]]);
					overflowMask = -(channel >> 8);
					channel = (channel | overflowMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*target = resultPixel;
					target = (uint*)((nint)target + 4);
					source = (uint*)((nint)source + 4);
				}
				target += targetRightSkip + targetLeftSkip;
				source += sourceRightSkip + sourceLeftSkip;
			}
			return true;
		}
		// Reached only if none of the four width and height combinations above matched.
		throw new InvalidStateException();
	}
}
