/*
 * Mixes two equal-sized pixel buffers, or places a smaller buffer inside this one, and writes the
 * result into this buffer's Pixels memory. Blend pairs two buffers pixel by pixel. Composite clips
 * a source against this buffer and picks one of four placement cases, depending on which
 * dimensions were clipped, then walks the matching rows. Both take an amount from 0 to 1024. At 0,
 * the operand paired with table row amount is copied whole. For values in between, each pixel's
 * first three bytes come from summing two rows of 256 doubles from LookupTables.x and clamping the
 * result to a byte.
 */
using System;
internal abstract partial class PixelBuffer : IDisposable
{
	/// <summary>
	/// Row-major pixel memory. Composite addresses row r at Pixels + r * Width, and Blend walks
	/// PixelCount consecutive entries from it.
	/// </summary>
	protected unsafe uint* Pixels;

	/// <summary>
	/// Checks nulls, sizes and amount before writing anything, then fills this buffer with a mix of
	/// two buffers of its exact size. Amount 0 copies background and 1024 copies foreground. Every
	/// path that does not throw returns true.
	/// </summary>
	internal unsafe bool Blend(PixelBuffer foreground, PixelBuffer background, int amount)
	{
		if (IsDisposed)
		{
			throw new UnspecifiedFault();
		}
		if (foreground == null)
		{
			throw new IndexFault();
		}
		if (foreground.Width != Width || foreground.Height != Height)
		{
			throw new IndexFault();
		}
		if (background == null)
		{
			throw new IndexFault();
		}
		if (background.Width != Width || background.Height != Height)
		{
			throw new IndexFault();
		}
		if (amount < 0 || amount > 1024)
		{
			throw new IndexFault();
		}
		// Each colour sits in a local uint with a byte pointer over it, so a pixel can be read or
		// built as four bytes without shifts. The fourth byte of resultColor is never written, so
		// blended pixels carry zero there.
		uint foregroundColor = default(uint);
		byte* foregroundBytes = (byte*)(&foregroundColor);
		uint backgroundColor = default(uint);
		byte* backgroundBytes = (byte*)(&backgroundColor);
		uint resultColor = default(uint);
		byte* resultBytes = (byte*)(&resultColor);
		uint* foregroundPixel = null;
		uint* backgroundPixel = null;
		uint* targetPixel = null;
		if (amount == 0)
		{
			backgroundPixel = background.Pixels;
			targetPixel = Pixels;
			for (int i = 0; i < PixelCount; i++)
			{
				*targetPixel = *backgroundPixel;
				backgroundPixel++;
				targetPixel++;
			}
			return true;
		}
		if (amount == 1024)
		{
			foregroundPixel = foreground.Pixels;
			targetPixel = Pixels;
			for (int i = 0; i < PixelCount; i++)
			{
				*targetPixel = *foregroundPixel;
				foregroundPixel++;
				targetPixel++;
			}
			return true;
		}
		// Each table row holds 256 doubles, indexed by a channel byte, and 262144 is 1024 rows. So
		// foreground reads from row 1024 - amount and background from row amount. With amount 256
		// the offsets are 196608 and 65536.
		double* foregroundTable = global::LookupTables.x + 262144 - (long)((ulong)(amount << 8));
		double* backgroundTable = global::LookupTables.x + (amount << 8);
		foregroundPixel = foreground.Pixels;
		backgroundPixel = background.Pixels;
		targetPixel = Pixels;
		for (int i = 0; i < PixelCount; i++)
		{
			foregroundColor = *foregroundPixel;
			backgroundColor = *backgroundPixel;
			// The two looked-up values are summed and truncated to int. The next two lines clamp
			// the sum to a byte.
			int channel = (int)(foregroundTable[*foregroundBytes] + backgroundTable[*backgroundBytes]);
			// Below 256, channel >> 8 is 0, so the mask is 0 and the value passes unchanged. From
			// 256 to 511 the shift gives 1, the mask is -1, and the OR forces 255. Example: 300 >>
			// 8 = 1, mask -1, result 0xFF.
			int clampMask = -(channel >> 8);
			channel = (channel | clampMask) & 0xFF;
			*resultBytes = (byte)channel;
			channel = (int)(foregroundTable[foregroundBytes[1]] + backgroundTable[backgroundBytes[1]]);
			clampMask = -(channel >> 8);
			channel = (channel | clampMask) & 0xFF;
			resultBytes[1] = (byte)channel;
			channel = (int)(foregroundTable[foregroundBytes[2]] + backgroundTable[backgroundBytes[2]]);
			clampMask = -(channel >> 8);
			channel = (channel | clampMask) & 0xFF;
			resultBytes[2] = (byte)channel;
			*targetPixel = resultColor;
			foregroundPixel++;
			backgroundPixel++;
			targetPixel++;
		}
		return true;
	}

	/// <summary>
	/// Places source into this buffer at offsetX and offsetY. fromLeft chooses whether offsetX is
	/// measured from the left or right edge, and fromTop whether offsetY is measured from the top
	/// or bottom. Parts of source that run past an edge are clipped. Returns false when nothing
	/// overlaps.
	/// </summary>
	internal unsafe bool Composite(PixelBuffer source, bool fromLeft, bool fromTop, int offsetX, int offsetY, int amount)
	{
		if (IsDisposed)
		{
			throw new UnspecifiedFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (source.IsDisposed)
		{
			throw new UnspecifiedFault();
		}
		if (amount < 0 || amount > 1024)
		{
			throw new IndexFault();
		}
		if (offsetX < 0)
		{
			throw new IndexFault();
		}
		if (offsetY < 0)
		{
			throw new IndexFault();
		}
		int width = Width;
		int height = Height;
		int sourceWidth = source.Width;
		int sourceHeight = source.Height;
		// right and bottom are the source's far edges. When source runs past this buffer's edge,
		// only width - offsetX columns remain. Example: width 100, offsetX 80, sourceWidth 30
		// gives right 110 and copyWidth 20. With offsetX 120, copyWidth is -20 and the method
		// returns false.
		int right = offsetX + sourceWidth;
		int bottom = offsetY + sourceHeight;
		int copyWidth = ((width >= right) ? sourceWidth : (width - offsetX));
		int copyHeight = ((height >= bottom) ? sourceHeight : (height - offsetY));
		if (copyWidth <= 0 || copyHeight <= 0)
		{
			return false;
		}
		uint targetColor = default(uint);
		byte* targetBytes = (byte*)(&targetColor);
		uint sourceColor = default(uint);
		byte* sourceBytes = (byte*)(&sourceColor);
		uint resultColor = default(uint);
		byte* resultBytes = (byte*)(&resultColor);
		uint* sourcePixel = null;
		uint* targetPixel = null;
		int leftGap = default(int);
		int rightGap = default(int);
		int targetRow = default(int);
		// sourceRow starts at 0 because only some placements skip leading source rows.
		int sourceRow = 0;
		double* targetTable;
		double* sourceTable;
		int channel;
		int clampMask;
		// Source fits entirely here. The gaps position it from the chosen edges. Since leftGap +
		// rightGap equals width - copyWidth, adding them after each row moves the target to the
		// start column of the next row.
		if (copyWidth == sourceWidth && copyHeight == sourceHeight)
		{
			if (fromLeft)
			{
				leftGap = offsetX;
				rightGap = width - right;
			}
			else
			{
				leftGap = width - right;
				rightGap = offsetX;
			}
			if (fromTop)
			{
				targetRow = offsetY;
			}
			else
			{
				targetRow = height - bottom;
			}
			// At amount 0, source pixels overwrite the target whole, all four bytes. There is no
			// shortcut for 1024; that value goes through the tables.
			if (amount == 0)
			{
				targetPixel = Pixels + targetRow * width + leftGap;
				sourcePixel = source.Pixels;
				for (int i = 0; i < copyHeight; i++)
				{
					for (int j = 0; j < copyWidth; j++)
					{
						*targetPixel = *sourcePixel;
						targetPixel++;
						sourcePixel++;
					}
					targetPixel += rightGap + leftGap;
				}
				return true;
			}
			// The table pairing matches Blend: the current target value reads row 1024 - amount
			// and the source reads row amount.
			targetTable = global::LookupTables.x + 262144 - (long)((ulong)(amount << 8));
			sourceTable = global::LookupTables.x + (amount << 8);
			targetPixel = Pixels + targetRow * width + leftGap;
			sourcePixel = source.Pixels;
			for (int i = 0; i < copyHeight; i++)
			{
				for (int j = 0; j < copyWidth; j++)
				{
					targetColor = *targetPixel;
					sourceColor = *sourcePixel;
					channel = (int)(targetTable[*targetBytes] + sourceTable[*sourceBytes]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetTable[targetBytes[1]] + sourceTable[sourceBytes[1]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetTable[targetBytes[2]] + sourceTable[sourceBytes[2]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*targetPixel = resultColor;
					targetPixel++;
					sourcePixel++;
				}
				targetPixel += rightGap + leftGap;
			}
			return true;
		}
		// Clipped on both axes, on the side away from the anchor edge. Anchored left, the target
		// begins at offsetX and source columns past copyWidth are skipped. Anchored right, the
		// target begins at column 0 and the first sourceWidth - copyWidth source columns are
		// skipped. Example: width 100, offsetX 80, sourceWidth 30, fromLeft false fills target
		// columns 0..19 from source column 10 onward.
		if (copyWidth != sourceWidth && copyHeight != sourceHeight)
		{
			int sourceLeft;
			int sourceRightGap;
			if (fromLeft)
			{
				leftGap = offsetX;
				rightGap = 0;
				sourceLeft = 0;
				sourceRightGap = sourceWidth - copyWidth;
			}
			else
			{
				leftGap = 0;
				rightGap = offsetX;
				sourceLeft = sourceWidth - copyWidth;
				sourceRightGap = 0;
			}
			// The same idea applies vertically. Anchored at the bottom, the target starts at row 0
			// and sourceRow skips the source rows that fall above it.
			if (fromTop)
			{
				targetRow = offsetY;
				sourceRow = 0;
			}
			else
			{
				targetRow = 0;
				sourceRow = sourceHeight - copyHeight;
			}
			if (amount == 0)
			{
				targetPixel = Pixels + targetRow * width + leftGap;
				sourcePixel = source.Pixels + sourceRow * sourceWidth + sourceLeft;
				for (int i = 0; i < copyHeight; i++)
				{
					for (int j = 0; j < copyWidth; j++)
					{
						*targetPixel = *sourcePixel;
						targetPixel++;
						sourcePixel++;
					}
					targetPixel += rightGap + leftGap;
					// sourceRightGap + sourceLeft equals sourceWidth - copyWidth, the number of
					// source columns left out on each row.
					sourcePixel += sourceRightGap + sourceLeft;
				}
				return true;
			}
			targetTable = global::LookupTables.x + 262144 - (long)((ulong)(amount << 8));
			sourceTable = global::LookupTables.x + (amount << 8);
			targetPixel = Pixels + targetRow * width + leftGap;
			sourcePixel = source.Pixels + sourceRow * sourceWidth + sourceLeft;
			for (int i = 0; i < copyHeight; i++)
			{
				for (int j = 0; j < copyWidth; j++)
				{
					targetColor = *targetPixel;
					sourceColor = *sourcePixel;
					channel = (int)(targetTable[*targetBytes] + sourceTable[*sourceBytes]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetTable[targetBytes[1]] + sourceTable[sourceBytes[1]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetTable[targetBytes[2]] + sourceTable[sourceBytes[2]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*targetPixel = resultColor;
					targetPixel++;
					sourcePixel++;
				}
				targetPixel += rightGap + leftGap;
				sourcePixel += sourceRightGap + sourceLeft;
			}
			return true;
		}
		// Only the height was clipped, so whole source rows are copied and the source pointer
		// needs no per-row skip. Because the width fit, right never exceeds width here, and the
		// right >= width tests give the same 0 as width - right.
		if (copyWidth == sourceWidth)
		{
			if (fromLeft)
			{
				leftGap = offsetX;
				if (right >= width)
				{
					rightGap = 0;
				}
				else
				{
					rightGap = width - right;
				}
			}
			else
			{
				if (right >= width)
				{
					leftGap = 0;
				}
				else
				{
					leftGap = width - right;
				}
				rightGap = offsetX;
			}
			// Because the height was clipped, a bottom anchor always takes the bottom >= height
			// branch here. The target starts at row 0 and the source's top rows are skipped.
			if (fromTop)
			{
				targetRow = offsetY;
			}
			else if (bottom >= height)
			{
				targetRow = 0;
				sourceRow = sourceHeight - copyHeight;
			}
			else
			{
				targetRow = height - bottom;
			}
			if (amount == 0)
			{
				targetPixel = Pixels + targetRow * width + leftGap;
				sourcePixel = source.Pixels + sourceRow * sourceWidth;
				for (int i = 0; i < copyHeight; i++)
				{
					for (int j = 0; j < copyWidth; j++)
					{
						*targetPixel = *sourcePixel;
						targetPixel++;
						sourcePixel++;
					}
					targetPixel += rightGap + leftGap;
				}
				return true;
			}
			targetTable = global::LookupTables.x + 262144 - (long)((ulong)(amount << 8));
			sourceTable = global::LookupTables.x + (amount << 8);
			targetPixel = Pixels + targetRow * width + leftGap;
			sourcePixel = source.Pixels + sourceRow * sourceWidth;
			for (int i = 0; i < copyHeight; i++)
			{
				for (int j = 0; j < copyWidth; j++)
				{
					targetColor = *targetPixel;
					sourceColor = *sourcePixel;
					channel = (int)(targetTable[*targetBytes] + sourceTable[*sourceBytes]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetTable[targetBytes[1]] + sourceTable[sourceBytes[1]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetTable[targetBytes[2]] + sourceTable[sourceBytes[2]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*targetPixel = resultColor;
					targetPixel++;
					sourcePixel++;
				}
				targetPixel += rightGap + leftGap;
			}
			return true;
		}
		// Only the width was clipped, so the horizontal setup matches the both-clipped case. Every
		// source row is used, so sourceRow is 0 and the source pointer starts at sourceLeft.
		if (copyHeight == sourceHeight)
		{
			int sourceLeft;
			int sourceRightGap;
			if (fromLeft)
			{
				leftGap = offsetX;
				rightGap = 0;
				sourceLeft = 0;
				sourceRightGap = sourceWidth - copyWidth;
			}
			else
			{
				leftGap = 0;
				rightGap = offsetX;
				sourceLeft = sourceWidth - copyWidth;
				sourceRightGap = 0;
			}
			if (fromTop)
			{
				targetRow = offsetY;
			}
			else if (bottom >= height)
			{
				targetRow = 0;
				sourceRow = sourceHeight - copyHeight;
			}
			else
			{
				targetRow = height - bottom;
			}
			if (amount == 0)
			{
				targetPixel = Pixels + targetRow * width + leftGap;
				sourcePixel = source.Pixels + sourceLeft;
				for (int i = 0; i < copyHeight; i++)
				{
					for (int j = 0; j < copyWidth; j++)
					{
						*targetPixel = *sourcePixel;
						targetPixel++;
						sourcePixel++;
					}
					targetPixel += rightGap + leftGap;
					sourcePixel += sourceRightGap + sourceLeft;
				}
				return true;
			}
			targetTable = global::LookupTables.x + 262144 - (long)((ulong)(amount << 8));
			sourceTable = global::LookupTables.x + (amount << 8);
			targetPixel = Pixels + targetRow * width + leftGap;
			sourcePixel = source.Pixels + sourceLeft;
			for (int i = 0; i < copyHeight; i++)
			{
				for (int j = 0; j < copyWidth; j++)
				{
					targetColor = *targetPixel;
					sourceColor = *sourcePixel;
					channel = (int)(targetTable[*targetBytes] + sourceTable[*sourceBytes]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					*resultBytes = (byte)channel;
					channel = (int)(targetTable[targetBytes[1]] + sourceTable[sourceBytes[1]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[1] = (byte)channel;
					channel = (int)(targetTable[targetBytes[2]] + sourceTable[sourceBytes[2]]);
					clampMask = -(channel >> 8);
					channel = (channel | clampMask) & 0xFF;
					resultBytes[2] = (byte)channel;
					*targetPixel = resultColor;
					targetPixel++;
					sourcePixel++;
				}
				targetPixel += rightGap + leftGap;
				sourcePixel += sourceRightGap + sourceLeft;
			}
			return true;
		}
		throw new LimitFault();
	}
}
