internal sealed partial class BitmapBlitter
{
	/// <summary>
	/// Copies a width by height block from (sourceX, sourceY) in a row-major source image, whose
	/// rows are sourceWidth pixels apart, to (destinationX, destinationY) in a row-major
	/// destination, whose rows are destinationWidth pixels apart. Rows are copied top to bottom and
	/// each row left to right. The checks compare coordinates only with the declared sizes, so each
	/// pointer must address at least width times height pixels of its own image.
	/// </summary>
	internal unsafe static void CopyRegion(uint* destination, int destinationWidth, int destinationHeight, int destinationX, int destinationY, uint* source, int sourceWidth, int sourceHeight, int width, int height, int sourceX, int sourceY)
	{
		int destinationGap = 0;
		int sourceGap = 0;
		int count = 0;
		uint* sourcePixel = null;
		uint* destinationPixel = null;
		// Every rejected argument throws NullArgumentFault, including sizes and offsets that are
		// out of range.
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (source == null)
		{
			throw new NullArgumentFault();
		}
		if (destinationWidth <= 0)
		{
			throw new NullArgumentFault();
		}
		if (destinationHeight <= 0)
		{
			throw new NullArgumentFault();
		}
		if (destinationX < 0)
		{
			throw new NullArgumentFault();
		}
		if (destinationY < 0)
		{
			throw new NullArgumentFault();
		}
		if (sourceWidth <= 0)
		{
			throw new NullArgumentFault();
		}
		if (sourceHeight <= 0)
		{
			throw new NullArgumentFault();
		}
		if (width <= 0)
		{
			throw new NullArgumentFault();
		}
		if (height <= 0)
		{
			throw new NullArgumentFault();
		}
		if (sourceX < 0)
		{
			throw new NullArgumentFault();
		}
		if (sourceY < 0)
		{
			throw new NullArgumentFault();
		}
		// These four checks keep the block inside both images, so neither gap computed below can
		// be negative.
		if (sourceX + width > sourceWidth)
		{
			throw new NullArgumentFault();
		}
		if (sourceY + height > sourceHeight)
		{
			throw new NullArgumentFault();
		}
		if (width + destinationX > destinationWidth)
		{
			throw new NullArgumentFault();
		}
		if (height + destinationY > destinationHeight)
		{
			throw new NullArgumentFault();
		}
		// destinationGap is the number of pixels to the right of the block in each destination
		// row. For example, with destinationWidth 100, destinationX 10 and width 30 the gap is 60.
		// After a row the pointer is at x 40, and adding 60 + 10 brings it to x 10 of the next
		// row.
		destinationGap = destinationWidth - (width + destinationX);
		// sourceGap has the same meaning for the source. For example, with sourceWidth 50, sourceX
		// 5 and width 20 the gap is 25.
		sourceGap = sourceWidth - (width + sourceX);
		// The nesting tests destinationY, destinationX, destinationGap, sourceGap, sourceX and
		// sourceY against zero. Each leaf leaves out the pointer arithmetic whose terms are zero,
		// but every leaf copies the same pixels, so a change to the copy has to be made in every
		// leaf.
		if (destinationY == 0)
		{
			if (destinationX == 0)
			{
				if (destinationGap == 0)
				{
					if (sourceGap == 0)
					{
						if (sourceX == 0)
						{
							if (sourceY == 0)
							{
								// Both offsets and both gaps are zero here, so each block row is a
								// whole image row and the rows lie back to back in memory. One run
								// of height * width pixels covers the block.
								sourcePixel = source;
								destinationPixel = destination;
								count = height * width;
								
								for (int i = 0; i < count; i++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
							}
							else
							{
								// sourceX and sourceGap are zero, so width equals sourceWidth. The
								// run can start at row sourceY and carry on across row ends
								// without any row step.
								sourcePixel = source + sourceY * sourceWidth;
								destinationPixel = destination;
								count = height * width;
								
								for (int i = 0; i < count; i++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
							}
						}
						else if (sourceY == 0)
						{
							// With sourceGap zero every source row ends exactly on a row boundary.
							// sourceX is therefore added at the start of each row, including the
							// first. That is why it is left out of the start pointer, and adding
							// it here as well would shift every row by sourceX.
							sourcePixel = source;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								sourcePixel += sourceX;
								
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
							}
						}
						else
						{
							sourcePixel = source + sourceY * sourceWidth;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								sourcePixel += sourceX;
								
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
							}
						}
					}
					else if (sourceX == 0)
					{
						if (sourceY == 0)
						{
							sourcePixel = source;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
								// sourceX is zero, so skipping the gap lands on column 0 of the
								// next source row.
								sourcePixel += sourceGap;
							}
						}
						else
						{
							sourcePixel = source + sourceY * sourceWidth;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
								sourcePixel += sourceGap;
							}
						}
					}
					else if (sourceY == 0)
					{
						sourcePixel = source + sourceX;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							// With sourceWidth 50, sourceX 5 and width 20, the pointer ends a row
							// at x 25. Adding 25 + 5 brings it to x 5 of the next row.
							sourcePixel += sourceGap + sourceX;
						}
					}
					else
					{
						sourcePixel = source + sourceX + sourceY * sourceWidth;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							sourcePixel += sourceGap + sourceX;
						}
					}
				}
				else if (sourceGap == 0)
				{
					if (sourceX == 0)
					{
						if (sourceY == 0)
						{
							sourcePixel = source;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
								destinationPixel += destinationGap;
							}
						}
						else
						{
							sourcePixel = source + sourceY * sourceWidth;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
								destinationPixel += destinationGap;
							}
						}
					}
					else if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							destinationPixel += destinationGap;
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							destinationPixel += destinationGap;
						}
					}
				}
				else if (sourceX == 0)
				{
					if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							sourcePixel += sourceGap;
							destinationPixel += destinationGap;
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							sourcePixel += sourceGap;
							destinationPixel += destinationGap;
						}
					}
				}
				else if (sourceY == 0)
				{
					sourcePixel = source + sourceX;
					destinationPixel = destination;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap + sourceX;
						destinationPixel += destinationGap;
					}
				}
				else
				{
					sourcePixel = source + sourceX + sourceY * sourceWidth;
					destinationPixel = destination;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap + sourceX;
						destinationPixel += destinationGap;
					}
				}
			}
			else if (destinationGap == 0)
			{
				if (sourceGap == 0)
				{
					if (sourceX == 0)
					{
						if (sourceY == 0)
						{
							sourcePixel = source;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								sourcePixel += sourceX;
								// destinationGap is zero, so each destination row ends on a row
								// boundary. destinationX is added before every row, which is why
								// the start pointer leaves it out.
								destinationPixel += destinationX;
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
							}
						}
						else
						{
							sourcePixel = source + sourceY * sourceWidth;
							destinationPixel = destination;
							
							for (int row = 0; row < height; row++)
							{
								sourcePixel += sourceX;
								destinationPixel += destinationX;
								for (int column = 0; column < width; column++)
								{
									*destinationPixel = *sourcePixel;
									sourcePixel++;
									destinationPixel++;
								}
							}
						}
					}
					else if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							destinationPixel += destinationX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							destinationPixel += destinationX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
					}
				}
				else if (sourceX == 0)
				{
					if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							destinationPixel += destinationX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							sourcePixel += sourceGap;
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination;
						
						for (int row = 0; row < height; row++)
						{
							destinationPixel += destinationX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							sourcePixel += sourceGap;
						}
					}
				}
				else if (sourceY == 0)
				{
					sourcePixel = source + sourceX;
					destinationPixel = destination;
					
					for (int row = 0; row < height; row++)
					{
						destinationPixel += destinationX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap + sourceX;
					}
				}
				else
				{
					sourcePixel = source + sourceX + sourceY * sourceWidth;
					destinationPixel = destination;
					
					for (int row = 0; row < height; row++)
					{
						destinationPixel += destinationX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap + sourceX;
					}
				}
			}
			else if (sourceGap == 0)
			{
				if (sourceX == 0)
				{
					if (sourceY == 0)
					{
						sourcePixel = source;
						// Here destinationX belongs in the start pointer, because the per-row step
						// adds it only after each row.
						destinationPixel = destination + destinationX;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							destinationPixel += destinationGap + destinationX;
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination + destinationX;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							destinationPixel += destinationGap + destinationX;
						}
					}
				}
				else if (sourceY == 0)
				{
					sourcePixel = source;
					destinationPixel = destination + destinationX;
					
					for (int row = 0; row < height; row++)
					{
						sourcePixel += sourceX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						destinationPixel += destinationGap + destinationX;
					}
				}
				else
				{
					sourcePixel = source + sourceY * sourceWidth;
					destinationPixel = destination + destinationX;
					
					for (int row = 0; row < height; row++)
					{
						sourcePixel += sourceX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						destinationPixel += destinationGap + destinationX;
					}
				}
			}
			else if (sourceX == 0)
			{
				if (sourceY == 0)
				{
					sourcePixel = source;
					destinationPixel = destination + destinationX;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap;
						destinationPixel += destinationGap + destinationX;
					}
				}
				else
				{
					sourcePixel = source + sourceY * sourceWidth;
					destinationPixel = destination + destinationX;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap;
						destinationPixel += destinationGap + destinationX;
					}
				}
			}
			else if (sourceY == 0)
			{
				sourcePixel = source + sourceX;
				destinationPixel = destination + destinationX;
				
				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap + sourceX;
					destinationPixel += destinationGap + destinationX;
				}
			}
			else
			{
				sourcePixel = source + sourceX + sourceY * sourceWidth;
				destinationPixel = destination + destinationX;
				
				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap + sourceX;
					destinationPixel += destinationGap + destinationX;
				}
			}
		}
		else if (destinationX == 0)
		{
			if (destinationGap == 0)
			{
				if (sourceGap == 0)
				{
					if (sourceX == 0)
					{
						if (sourceY == 0)
						{
							sourcePixel = source;
							// destinationY * destinationWidth skips the whole rows above the
							// block. With destinationX and destinationGap zero, the destination
							// rows are contiguous.
							destinationPixel = destination + destinationY * destinationWidth;
							count = height * width;
							
							for (int i = 0; i < count; i++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
						else
						{
							sourcePixel = source + sourceY * sourceWidth;
							destinationPixel = destination + destinationY * destinationWidth;
							count = height * width;
							
							for (int i = 0; i < count; i++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
					}
					else if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination + destinationY * destinationWidth;
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination + destinationY * destinationWidth;
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
					}
				}
				else if (sourceX == 0)
				{
					if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination + destinationY * destinationWidth;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							sourcePixel += sourceGap;
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination + destinationY * destinationWidth;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							sourcePixel += sourceGap;
						}
					}
				}
				else if (sourceY == 0)
				{
					sourcePixel = source + sourceX;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap + sourceX;
					}
				}
				else
				{
					sourcePixel = source + sourceX + sourceY * sourceWidth;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap + sourceX;
					}
				}
			}
			else if (sourceGap == 0)
			{
				if (sourceX == 0)
				{
					if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination + destinationY * destinationWidth;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							destinationPixel += destinationGap;
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination + destinationY * destinationWidth;
						
						for (int row = 0; row < height; row++)
						{
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
							destinationPixel += destinationGap;
						}
					}
				}
				else if (sourceY == 0)
				{
					sourcePixel = source;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						sourcePixel += sourceX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						destinationPixel += destinationGap;
					}
				}
				else
				{
					sourcePixel = source + sourceY * sourceWidth;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						sourcePixel += sourceX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						destinationPixel += destinationGap;
					}
				}
			}
			else if (sourceX == 0)
			{
				if (sourceY == 0)
				{
					sourcePixel = source;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap;
						destinationPixel += destinationGap;
					}
				}
				else
				{
					sourcePixel = source + sourceY * sourceWidth;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap;
						destinationPixel += destinationGap;
					}
				}
			}
			else if (sourceY == 0)
			{
				sourcePixel = source + sourceX;
				destinationPixel = destination + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap + sourceX;
					destinationPixel += destinationGap;
				}
			}
			else
			{
				sourcePixel = source + sourceX + sourceY * sourceWidth;
				destinationPixel = destination + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap + sourceX;
					destinationPixel += destinationGap;
				}
			}
		}
		else if (destinationGap == 0)
		{
			if (sourceGap == 0)
			{
				if (sourceX == 0)
				{
					if (sourceY == 0)
					{
						sourcePixel = source;
						destinationPixel = destination + destinationY * destinationWidth;
						
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							destinationPixel += destinationX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
					}
					else
					{
						sourcePixel = source + sourceY * sourceWidth;
						destinationPixel = destination + destinationY * destinationWidth;
						
						for (int row = 0; row < height; row++)
						{
							sourcePixel += sourceX;
							destinationPixel += destinationX;
							for (int column = 0; column < width; column++)
							{
								*destinationPixel = *sourcePixel;
								sourcePixel++;
								destinationPixel++;
							}
						}
					}
				}
				else if (sourceY == 0)
				{
					sourcePixel = source;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						sourcePixel += sourceX;
						destinationPixel += destinationX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
					}
				}
				else
				{
					sourcePixel = source + sourceY * sourceWidth;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						sourcePixel += sourceX;
						destinationPixel += destinationX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
					}
				}
			}
			else if (sourceX == 0)
			{
				if (sourceY == 0)
				{
					sourcePixel = source;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						destinationPixel += destinationX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap;
					}
				}
				else
				{
					sourcePixel = source + sourceY * sourceWidth;
					destinationPixel = destination + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						destinationPixel += destinationX;
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						sourcePixel += sourceGap;
					}
				}
			}
			else if (sourceY == 0)
			{
				sourcePixel = source + sourceX;
				destinationPixel = destination + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					destinationPixel += destinationX;
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap + sourceX;
				}
			}
			else
			{
				sourcePixel = source + sourceX + sourceY * sourceWidth;
				destinationPixel = destination + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					destinationPixel += destinationX;
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap + sourceX;
				}
			}
		}
		else if (sourceGap == 0)
		{
			if (sourceX == 0)
			{
				if (sourceY == 0)
				{
					sourcePixel = source;
					// The start address is row destinationY times the stride plus column
					// destinationX.
					destinationPixel = destination + destinationX + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						destinationPixel += destinationGap + destinationX;
					}
				}
				else
				{
					sourcePixel = source + sourceY * sourceWidth;
					destinationPixel = destination + destinationX + destinationY * destinationWidth;
					
					for (int row = 0; row < height; row++)
					{
						for (int column = 0; column < width; column++)
						{
							*destinationPixel = *sourcePixel;
							sourcePixel++;
							destinationPixel++;
						}
						destinationPixel += destinationGap + destinationX;
					}
				}
			}
			else if (sourceY == 0)
			{
				sourcePixel = source;
				destinationPixel = destination + destinationX + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					sourcePixel += sourceX;
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					destinationPixel += destinationGap + destinationX;
				}
			}
			else
			{
				sourcePixel = source + sourceY * sourceWidth;
				destinationPixel = destination + destinationX + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					sourcePixel += sourceX;
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					destinationPixel += destinationGap + destinationX;
				}
			}
		}
		else if (sourceX == 0)
		{
			if (sourceY == 0)
			{
				sourcePixel = source;
				destinationPixel = destination + destinationX + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap;
					destinationPixel += destinationGap + destinationX;
				}
			}
			else
			{
				sourcePixel = source + sourceY * sourceWidth;
				destinationPixel = destination + destinationX + destinationY * destinationWidth;
				
				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						*destinationPixel = *sourcePixel;
						sourcePixel++;
						destinationPixel++;
					}
					sourcePixel += sourceGap;
					destinationPixel += destinationGap + destinationX;
				}
			}
		}
		else if (sourceY == 0)
		{
			sourcePixel = source + sourceX;
			destinationPixel = destination + destinationX + destinationY * destinationWidth;
			
			for (int row = 0; row < height; row++)
			{
				for (int column = 0; column < width; column++)
				{
					*destinationPixel = *sourcePixel;
					sourcePixel++;
					destinationPixel++;
				}
				sourcePixel += sourceGap + sourceX;
				destinationPixel += destinationGap + destinationX;
			}
		}
		else
		{
			// This is the general case with no zero term. Both pointers start at the block corner
			// and step by gap plus offset after each row, and every other leaf must give the same
			// result.
			sourcePixel = source + sourceX + sourceY * sourceWidth;
			destinationPixel = destination + destinationX + destinationY * destinationWidth;
			
			for (int row = 0; row < height; row++)
			{
				for (int column = 0; column < width; column++)
				{
					*destinationPixel = *sourcePixel;
					sourcePixel++;
					destinationPixel++;
				}
				sourcePixel += sourceGap + sourceX;
				destinationPixel += destinationGap + destinationX;
			}
		}
	}

	/// <summary>
	/// Writes four copies of a tileWidth by tileHeight tile into a width by height destination. The
	/// tile's rows are packed tileWidth pixels apart. The top-left copy is unchanged, the top-right
	/// is mirrored left to right, the bottom-right is turned half a turn, and the bottom-left is
	/// mirrored top to bottom. The destination must hold width * height pixels.
	/// </summary>
	internal unsafe static void MirrorExtendBorders(int width, int height, uint* destination, uint* source, bool clear, uint clearColor, int tileWidth, int tileHeight)
	{
		uint* topLeft = null;
		uint* topRight = null;
		uint* bottomRight = null;
		uint* bottomLeft = null;
		uint* sourcePixel = null;
		uint* fillPixel = null;
		int leftX = 0;
		int topY = 0;
		int rightX = 0;
		int topRightY = 0;
		int bottomRightX = 0;
		int bottomY = 0;
		int bottomLeftX = 0;
		int bottomLeftY = 0;
		int marginLeft = 0;
		int marginRight = 0;
		int marginTop = 0;
		int marginBottom = 0;
		int rowSkip = 0;
		int freeSpace = 0;
		int margin = 0;
		uint pixel = 0u;
		int pixelCount = 0;
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (source == null)
		{
			throw new NullArgumentFault();
		}
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (tileWidth < 1)
		{
			throw new NullArgumentFault();
		}
		// The tile may be at most half the image in each direction, so the left and right copies,
		// and the top and bottom copies, never overlap. For example, width 41 allows tileWidth 20
		// but rejects 21, since 41 >> 1 is 20.
		if (tileWidth > width >> 1)
		{
			throw new NullArgumentFault();
		}
		if (tileHeight > height >> 1)
		{
			throw new NullArgumentFault();
		}
		// The free space is split into thirds: a left margin, a right margin, and a middle gap of
		// at least one margin. For example, width 100 with tileWidth 20 leaves 60, so the margin
		// is 20 and the copies occupy x 20–39 and x 60–79. Below 3, freeSpace / 3 would be zero
		// anyway, so the copies sit against the edges.
		if (width - (tileWidth << 1) >= 3)
		{
			freeSpace = width - (tileWidth << 1);
			margin = freeSpace / 3;
			marginLeft = margin;
			marginRight = margin;
		}
		else
		{
			marginLeft = 0;
			marginRight = 0;
		}
		if (height - (tileHeight << 1) >= 3)
		{
			freeSpace = height - (tileHeight << 1);
			margin = freeSpace / 3;
			marginTop = margin;
			marginBottom = margin;
		}
		else
		{
			marginTop = 0;
			marginBottom = 0;
		}
		leftX = marginLeft;
		topY = marginTop;
		// The right copy ends marginRight pixels from the right edge. The same placement is
		// applied vertically below.
		rightX = width - (marginRight + tileWidth);
		topRightY = topY;
		bottomRightX = rightX;
		bottomY = height - (marginBottom + tileHeight);
		bottomLeftX = leftX;
		bottomLeftY = bottomY;
		// rowSkip + leftX equals width - tileWidth. This is the step from just past a copied row
		// to the start of the same copy's next row.
		rowSkip = width - (marginLeft + tileWidth);
		sourcePixel = source;
		// The fill runs before the tiles are written, so the copies overwrite it. Without clear,
		// pixels outside the four copies keep their previous values.
		if (clear)
		{
			pixelCount = width * height;
			fillPixel = destination;
			for (int i = 0; i < pixelCount; i++)
			{
				*fillPixel = clearColor;
				fillPixel++;
			}
		}
		// Each corner pointer starts at the pixel that receives source pixel (0, 0). For the
		// top-right copy that is its top-right corner, for the bottom-right copy its bottom-right
		// corner, and for the bottom-left copy its bottom-left corner.
		topLeft = destination + width * topY + leftX;
		topRight = destination + width * topRightY + rightX + (tileWidth - 1);
		bottomRight = destination + width * bottomY + bottomRightX + width * (tileHeight - 1) + (tileWidth - 1);
		bottomLeft = destination + width * bottomLeftY + bottomLeftX + width * (tileHeight - 1);
		for (int row = 0; row < tileHeight; row++)
		{
			for (int column = 0; column < tileWidth; column++)
			{
				pixel = *sourcePixel;
				*topLeft = pixel;
				*topRight = pixel;
				*bottomRight = pixel;
				*bottomLeft = pixel;
				topLeft++;
				topRight--;
				bottomRight--;
				bottomLeft++;
				sourcePixel++;
			}
			// Worked with width 100, tileWidth 20, leftX 20 and rightX 60: topLeft ends a row at x
			// 40, and +80 lands on x 20 of the next row. topRight ends at x 59, and +120 lands on
			// x 79 of the next row. bottomRight ends at x 59, and -80 lands on x 79 of the row
			// above. bottomLeft ends at x 40, and -120 lands on x 20 of the row above.
			topLeft += rowSkip + leftX;
			topRight += tileWidth + width;
			bottomRight += tileWidth - width;
			bottomLeft += rowSkip + bottomLeftX - (width << 1);
		}
	}

	/// <summary>
	/// Like MirrorExtendBorders, but the top-right copy is turned a quarter turn clockwise and the
	/// bottom-left copy a quarter turn anticlockwise. Both rotated copies are tileHeight wide and
	/// tileWidth tall. Source pixel (c, r) goes to (rightX + tileHeight - 1 - r, topRightY + c) in
	/// the top-right copy and to (bottomLeftX + r, bottomLeftY + tileWidth - 1 - c) in the
	/// bottom-left copy. The bottom-right copy is turned half a turn and the top-left copy is
	/// unchanged.
	/// </summary>
	internal unsafe static void MirrorExtendAsymmetricBorders(int width, int height, uint* destination, uint* source, bool clear, uint clearColor, int tileWidth, int tileHeight)
	{
		uint* topLeft = null;
		uint* topRight = null;
		uint* bottomRight = null;
		uint* bottomLeft = null;
		uint* sourcePixel = null;
		uint* fillPixel = null;
		int leftX = 0;
		int topY = 0;
		int rightX = 0;
		int topRightY = 0;
		int bottomRightX = 0;
		int bottomY = 0;
		int bottomLeftX = 0;
		int bottomLeftY = 0;
		int tileSizeX = 0;
		int tileSizeY = 0;
		int rotatedSizeX = 0;
		int rotatedSizeY = 0;
		int marginLeft = 0;
		int marginRight = 0;
		int marginTop = 0;
		int marginBottom = 0;
		int rowSkip = 0;
		int freeSpace = 0;
		int margin = 0;
		uint pixel = 0u;
		int pixelCount = 0;
		uint* bottomLeftStart = null;
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (source == null)
		{
			throw new NullArgumentFault();
		}
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (tileWidth < 1)
		{
			throw new NullArgumentFault();
		}
		// Each side of the image holds one unrotated copy and one rotated copy. The larger tile
		// side must therefore fit within half of both width and height.
		if (tileWidth >= tileHeight)
		{
			if (tileWidth > width >> 1)
			{
				throw new NullArgumentFault();
			}
			if (tileWidth > height >> 1)
			{
				throw new NullArgumentFault();
			}
		}
		else
		{
			if (tileHeight > width >> 1)
			{
				throw new NullArgumentFault();
			}
			if (tileHeight > height >> 1)
			{
				throw new NullArgumentFault();
			}
		}
		tileSizeX = tileWidth;
		tileSizeY = tileHeight;
		// A quarter turn swaps the footprint's width and height.
		rotatedSizeX = tileHeight;
		rotatedSizeY = tileWidth;
		// Margins come from the wider of the two footprints in a column, so both copies fit. The
		// narrower copy is centred in that column by half the difference, rounded down. For
		// example, with tileWidth 20, tileHeight 10 and width 100: the margin is 20, top-left is
		// at x 20, bottom-right at x 60, top-right at x 65 and bottom-left at x 25.
		if (tileSizeX == rotatedSizeX)
		{
			if (width - (tileSizeX << 1) >= 3)
			{
				freeSpace = width - (tileSizeX << 1);
				margin = freeSpace / 3;
				marginLeft = margin;
				marginRight = margin;
			}
			else
			{
				marginLeft = 0;
				marginRight = 0;
			}
			leftX = marginLeft;
			rightX = width - (marginRight + tileSizeX);
			bottomRightX = rightX;
			bottomLeftX = leftX;
		}
		else if (tileSizeX > rotatedSizeX)
		{
			if (width - (tileSizeX << 1) >= 3)
			{
				freeSpace = width - (tileSizeX << 1);
				margin = freeSpace / 3;
				marginLeft = margin;
				marginRight = margin;
			}
			else
			{
				marginLeft = 0;
				marginRight = 0;
			}
			leftX = marginLeft;
			rightX = width - (marginRight + tileSizeX) + (tileSizeX - rotatedSizeX >> 1);
			bottomRightX = width - (marginRight + tileSizeX);
			bottomLeftX = leftX + (tileSizeX - rotatedSizeX >> 1);
		}
		else
		{
			if (width - (rotatedSizeX << 1) >= 3)
			{
				freeSpace = width - (rotatedSizeX << 1);
				margin = freeSpace / 3;
				marginLeft = margin;
				marginRight = margin;
			}
			else
			{
				marginLeft = 0;
				marginRight = 0;
			}
			leftX = marginLeft + (rotatedSizeX - tileSizeX >> 1);
			rightX = width - (marginRight + rotatedSizeX);
			bottomRightX = rightX + (rotatedSizeX - tileSizeX >> 1);
			bottomLeftX = marginLeft;
		}
		// The same rule applies vertically: each row of copies takes its margins from the taller
		// footprint and centres the shorter one. For example, with tileWidth 20, tileHeight 10 and
		// height 100: top-right is at y 20, bottom-left at y 60, top-left at y 25 and bottom-right
		// at y 65.
		if (tileSizeY == rotatedSizeY)
		{
			if (height - (tileSizeY << 1) >= 3)
			{
				freeSpace = height - (tileSizeY << 1);
				margin = freeSpace / 3;
				marginTop = margin;
				marginBottom = margin;
			}
			else
			{
				marginTop = 0;
				marginBottom = 0;
			}
			topY = marginTop;
			topRightY = topY;
			bottomY = height - (marginBottom + tileSizeY);
			bottomLeftY = bottomY;
		}
		else if (tileSizeY > rotatedSizeY)
		{
			if (height - (tileSizeY << 1) >= 3)
			{
				freeSpace = height - (tileSizeY << 1);
				margin = freeSpace / 3;
				marginTop = margin;
				marginBottom = margin;
			}
			else
			{
				marginTop = 0;
				marginBottom = 0;
			}
			topY = marginTop;
			topRightY = topY + (tileSizeY - rotatedSizeY >> 1);
			bottomY = height - (marginBottom + tileSizeY);
			bottomLeftY = bottomY + (tileSizeY - rotatedSizeY >> 1);
		}
		else
		{
			if (height - (rotatedSizeY << 1) >= 3)
			{
				freeSpace = height - (rotatedSizeY << 1);
				margin = freeSpace / 3;
				marginTop = margin;
				marginBottom = margin;
			}
			else
			{
				marginTop = 0;
				marginBottom = 0;
			}
			topY = marginTop + (rotatedSizeY - tileSizeY >> 1);
			topRightY = marginTop;
			bottomY = height - (marginBottom + rotatedSizeY) + (rotatedSizeY - tileSizeY >> 1);
			bottomLeftY = height - (marginBottom + rotatedSizeY);
		}
		// rowSkip + leftX equals width - tileSizeX, so topLeft steps the same way as in
		// MirrorExtendBorders.
		rowSkip = width - (leftX + tileSizeX);
		sourcePixel = source;
		if (clear)
		{
			pixelCount = width * height;
			fillPixel = destination;
			for (int i = 0; i < pixelCount; i++)
			{
				*fillPixel = clearColor;
				fillPixel++;
			}
		}
		topLeft = destination + width * topY + leftX;
		// The top-right copy starts in the top row of its footprint, at the rightmost column,
		// because source row 0 becomes the rightmost column.
		topRight = destination + width * topRightY + rightX + (rotatedSizeX - 1);
		bottomRight = destination + width * bottomY + bottomRightX + width * (tileSizeY - 1) + (tileSizeX - 1);
		// The start is kept so each loop row can restart the bottom-left pointer one column
		// further right.
		bottomLeftStart = destination + width * bottomLeftY + bottomLeftX + width * (rotatedSizeY - 1);
		bottomLeft = bottomLeftStart;
		for (int row = 0; row < tileHeight; row++)
		{
			for (int column = 0; column < tileWidth; column++)
			{
				pixel = *sourcePixel;
				*topLeft = pixel;
				*topRight = pixel;
				*bottomRight = pixel;
				*bottomLeft = pixel;
				topLeft++;
				// As the source walks along a row, the top-right pointer walks down a column and
				// the bottom-left pointer walks up one.
				topRight += width;
				bottomRight--;
				bottomLeft -= width;
				sourcePixel++;
			}
			topLeft += rowSkip + leftX;
			// The pointer is recomputed rather than stepped. The next source row goes into the
			// column one to the left, starting again at the top row of the footprint. For example,
			// with rightX 65 and tileHeight 10, row 0 fills x 74 and row 1 fills x 73.
			topRight = destination + width * topRightY + rightX + (rotatedSizeX - (row + 1) - 1);
			// This is the same half-turn step as in MirrorExtendBorders, using the unrotated tile
			// width.
			bottomRight += tileSizeX - width;
			bottomLeft = bottomLeftStart + (row + 1);
		}
	}
}
