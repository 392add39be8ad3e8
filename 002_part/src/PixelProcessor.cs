/// <summary>
/// Runs in-place, per-pixel operations over buffers of w*h 32-bit pixels. Most of them read byte 0
/// of each pixel as a gray level, replace it, copy it into bytes 1 and 2, and set byte 3 to 255.
/// Comparisons avoid branches: (a - b) &gt;&gt; 31 gives all ones when a &lt; b and zero otherwise,
/// and that mask picks between two values. The blend methods read two weight rows from
/// LookupTables.BlendWeights. The two nine-tap methods first call ComputeNineTapSums, which fills
/// byte 1 of every destination pixel through StoreNineTapSum before their main loop reads it.
/// </summary>
internal sealed class PixelProcessor
{
	/// <summary>
	/// Mixes byte 0 of each source and destination pixel with weights for level and 1024 - level,
	/// and writes an opaque gray result into dst. Level must be 0 to 1024, and both buffers must
	/// hold w*h pixels. Destination pixels whose low 24 bits are zero end as 0xFF000000 whatever
	/// the blend gives.
	/// </summary>
	internal static unsafe void BlendWithAlphaTable(int w, int h, uint* src, uint* dst, uint level)
	{
		int nelements, mask, tmpPix, i;
		uint rgb;
		uint srcpixel = 0;
		uint lastpixel = 0;
		byte* wsrcpixel;
		byte* wlastpixel;
		uint* qsrc;
		uint* qdst;
		double* dblCurAcgtb;
		double* dblCurAcg1mtb;

		// Argument checks
		if (dst == null)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (level > 1024)
		{
			throw new IndexFault();
		}
		// full level....nothing to do
		if (level == 1024)
		{
			return;
		}

		nelements = w * h;
		qsrc = src;
		qdst = dst;

		// empty destination pixels become opaque black, the others take the source
		if (level == 0)
		{
			for (i = 0; i < nelements; i++)
			{
				rgb = *qdst & 0xffffff;
				// mask is all ones only when rgb is 0, because 0 - 1 shifted right gives -1 while
				// any positive rgb gives 0. For example, a destination rgb of 0 becomes
				// 0xFF000000, and a destination rgb of 5 takes the source pixel.
				mask = (int)rgb - 1 >> 31;
				*qdst = (uint)~mask & *qsrc | (uint)(mask & -16777216);
				qsrc++;
				qdst++;
			}
			return;
		}

		// general case....
		wsrcpixel = (byte*)&srcpixel;
		// These are byte views of the two local copies, so channels can be read and rewritten
		// without shifts; writing through wlastpixel changes lastpixel itself.
		wlastpixel = (byte*)&lastpixel;

		// Each weight row is 256 doubles, one per byte value, so level 256 starts at element 65536
		// and its partner row 768 starts at element 196608. Only rows 1 to 1023 are used here,
		// because levels 0 and 1024 returned earlier.
		dblCurAcgtb = (double*)LookupTables.BlendWeights + (level << 8);
		dblCurAcg1mtb = (double*)LookupTables.BlendWeights + ((1024 - level) << 8);

		for (i = 0; i < nelements; i++)
		{
			srcpixel = *qsrc;
			lastpixel = *qdst;
			// rgb is taken from the destination before its bytes are overwritten below, so the
			// black test uses the original destination colour.
			rgb = lastpixel & 0xffffff;

			tmpPix = (int)(dblCurAcgtb[wsrcpixel[0]] + dblCurAcg1mtb[wlastpixel[0]]);
			// Clamps the sum at 255: mask is -1 when tmpPix is below 255 and keeps it, otherwise
			// 255 is used. For example, 300 becomes 255 and 120 stays 120.
			mask = tmpPix - 255 >> 31;
			wlastpixel[0] = (byte)(~mask & 255 | mask & tmpPix);
			// Copying byte 0 into bytes 1 and 2 and setting byte 3 to 255 makes the stored pixel
			// an opaque gray.
			wlastpixel[1] = wlastpixel[0];
			wlastpixel[2] = wlastpixel[0];
			wlastpixel[3] = 255;

			mask = (int)rgb - 1 >> 31;
			lastpixel = (uint)~mask & lastpixel | (uint)(mask & -16777216);

			*qdst = lastpixel;
			qsrc++;
			qdst++;
		}
	}

	/// <summary>
	/// Uses the same weighted blend as BlendWithAlphaTable, with three differences. Level 0 copies
	/// src to dst unchanged. Level 1024 keeps dst except where the source's low 24 bits are zero.
	/// In the general case the black override is keyed on the source pixel instead of the
	/// destination.
	/// </summary>
	internal static unsafe void CopyOrBlendWithAlphaTable(int w, int h, uint* src, uint* dst, uint level)
	{
		int nelements, mask, tmpPix, i;
		uint rgb;
		uint srcpixel = 0;
		uint lastpixel = 0;
		byte* wsrcpixel;
		byte* wlastpixel;
		uint* qsrc;
		uint* qdst;
		double* dblCurAcgtb;
		double* dblCurAcg1mtb;

		// Argument checks
		if (dst == null)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (level > 1024)
		{
			throw new IndexFault();
		}

		nelements = w * h;
		qsrc = src;
		qdst = dst;

		// no blending...just copy
		if (level == 0)
		{
			for (i = 0; i < nelements; i++)
			{
				*qdst = *qsrc;
				qsrc++;
				qdst++;
			}
			return;
		}

		// full level: black where the source is empty
		if (level == 1024)
		{
			for (i = 0; i < nelements; i++)
			{
				// Here the mask comes from the source; the destination keeps its own value
				// whenever the source's low 24 bits are nonzero.
				rgb = *qsrc & 0xffffff;
				mask = (int)rgb - 1 >> 31;
				*qdst = (uint)~mask & *qdst | (uint)(mask & -16777216);
				qsrc++;
				qdst++;
			}
			return;
		}

		// general case....
		wsrcpixel = (byte*)&srcpixel;
		wlastpixel = (byte*)&lastpixel;

		dblCurAcgtb = (double*)LookupTables.BlendWeights + (level << 8);
		dblCurAcg1mtb = (double*)LookupTables.BlendWeights + ((1024 - level) << 8);

		for (i = 0; i < nelements; i++)
		{
			srcpixel = *qsrc;
			lastpixel = *qdst;
			// Because rgb comes from the source pixel here, a zero source colour turns the blended
			// result into 0xFF000000.
			rgb = srcpixel & 0xffffff;

			tmpPix = (int)(dblCurAcgtb[wsrcpixel[0]] + dblCurAcg1mtb[wlastpixel[0]]);
			mask = tmpPix - 255 >> 31;
			wlastpixel[0] = (byte)(~mask & 255 | mask & tmpPix);
			wlastpixel[1] = wlastpixel[0];
			wlastpixel[2] = wlastpixel[0];
			wlastpixel[3] = 255;

			mask = (int)rgb - 1 >> 31;
			lastpixel = (uint)~mask & lastpixel | (uint)(mask & -16777216);

			*qdst = lastpixel;
			qsrc++;
			qdst++;
		}
	}

	/// <summary>
	/// Thresholds byte 0 in place: only a value of exactly 255 becomes 0xFFFFFFFF, and every other
	/// value leaves bytes 0 to 2 at zero with byte 3 at 255.
	/// </summary>
	internal static unsafe void MakeOpaque(int w, int h, uint* src)
	{
		int nelements, i, zzalpha;
		uint lastpixel = 0;
		byte* wlastpym1;
		uint* elem;

		// trivial argument checks;
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;
		wlastpym1 = (byte*)&lastpixel;
		elem = src;

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			// zzalpha is -1 for a byte 0 below 255 and 0 at 255; its complement cast to byte gives
			// 0 or 255, so 254 becomes 0 and 255 stays 255.
			zzalpha = *wlastpym1 - 255 >> 31;
			*wlastpym1 = (byte)~zzalpha;
			wlastpym1[1] = *wlastpym1;
			wlastpym1[2] = *wlastpym1;
			wlastpym1[3] = 255;

			// Store element
			*elem = lastpixel;
			elem++;
		}
	}

	/// <summary>
	/// Works like MakeOpaque, but the threshold is 1, so any nonzero byte 0 becomes 255 and only 0
	/// stays 0.
	/// </summary>
	internal static unsafe void MakeOpaqueIfAboveZero(int w, int h, uint* src)
	{
		int nelements, i, zzalpha;
		uint lastpixel = 0;
		byte* wlastpym1;
		uint* elem;

		// trivial argument checks;
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;
		wlastpym1 = (byte*)&lastpixel;
		elem = src;

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			zzalpha = *wlastpym1 - 1 >> 31;
			*wlastpym1 = (byte)~zzalpha;
			wlastpym1[1] = *wlastpym1;
			wlastpym1[2] = *wlastpym1;
			wlastpym1[3] = 255;

			// Store element
			*elem = lastpixel;
			elem++;
		}
	}

	/// <summary>
	/// Caps byte 0 at level: values at or above level become 255, lower values stay, and every
	/// pixel becomes opaque gray. Level 255 returns without touching the buffer, and level 0 turns
	/// every pixel white.
	/// </summary>
	internal static unsafe void FillWithAlphaLevel(int w, int h, uint* src, int level)
	{
		int nelements, i, zzalpha;
		uint lastpixel = 0;
		byte* wlastpym1;
		uint* elem;

		// Argument checks
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}
		if (level < 0 || level > 255)
		{
			throw new IndexFault();
		}
		// no effect....nothing to do
		if (level >= 255)
		{
			return;
		}

		nelements = w * h;
		wlastpym1 = (byte*)&lastpixel;
		elem = src;

		// convert all pixels to white
		if (level == 0)
		{
			// lastpixel is never loaded from the buffer here; all its bytes are set, so every
			// pixel is stored as 0xFFFFFFFF, which matches the general rule because every byte is
			// at or above 0.
			for (i = 0; i < nelements; i++)
			{
				*wlastpym1 = 255;
				wlastpym1[1] = *wlastpym1;
				wlastpym1[2] = *wlastpym1;
				wlastpym1[3] = 255;

				// Store element
				*elem = lastpixel;
				elem++;
			}
			return;
		}

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;

			// With level 100, a byte 0 of 40 gives zzalpha -1 and stays 40, while 150 gives 0 and
			// becomes 255.
			zzalpha = *wlastpym1 - level >> 31;

			// values at or above the level become white
			*wlastpym1 = (byte)(~zzalpha & 255 | zzalpha & *wlastpym1);

			wlastpym1[1] = *wlastpym1;
			wlastpym1[2] = *wlastpym1;
			wlastpym1[3] = 255;

			// Store element
			*elem = lastpixel;
			elem++;
		}
	}

	/// <summary>
	/// Binarizes byte 0 against level: values at or above level give 255 and lower values give 0.
	/// There is no early return at 255, so level 255 keeps only exact 255 values white.
	/// </summary>
	internal static unsafe void FillWithAlphaLevelInverted(int w, int h, uint* src, int level)
	{
		int nelements, i, zzalpha;
		uint lastpixel = 0;
		byte* wlastpym1;
		uint* elem;

		// trivial argument checks;
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}
		if (level < 0 || level > 255)
		{
			throw new IndexFault();
		}

		nelements = w * h;
		wlastpym1 = (byte*)&lastpixel;
		elem = src;

		// convert all pixels to white
		if (level == 0)
		{
			for (i = 0; i < nelements; i++)
			{
				*wlastpym1 = 255;
				wlastpym1[1] = *wlastpym1;
				wlastpym1[2] = *wlastpym1;
				wlastpym1[3] = 255;

				// Store element
				*elem = lastpixel;
				elem++;
			}
			return;
		}

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;

			zzalpha = *wlastpym1 - level >> 31;

			// values at or above the level become white, the rest black
			*wlastpym1 = (byte)(~zzalpha & 255);

			wlastpym1[1] = *wlastpym1;
			wlastpym1[2] = *wlastpym1;
			wlastpym1[3] = 255;

			// Store element
			*elem = lastpixel;
			elem++;
		}
	}

	/// <summary>
	/// Works in two passes: the first finds the smallest byte 0 over all pixels, and the second
	/// makes pixels equal to that minimum opaque black and all others white.
	/// </summary>
	internal static unsafe void NormalizeAlphaRange(int w, int h, uint* src)
	{
		int nelements, i, zzalpha;
		uint lastpixel = 0;
		// Starts at 256, above any byte value, so the first pixel always replaces it.
		uint level8 = 256;
		byte* wlastpym1;
		uint* elem;

		// trivial argument checks;
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;
		wlastpym1 = (byte*)&lastpixel;

		// find the smallest value
		elem = src;
		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			zzalpha = *wlastpym1 - (int)level8 >> 31;
			// Keeps the smaller of byte 0 and level8; the result is either a byte value or an
			// earlier minimum, so the byte cast never truncates it.
			level8 = (byte)(~zzalpha & (int)level8 | zzalpha & *wlastpym1);
			elem++;
		}

		// everything above the smallest value becomes white
		elem = src;
		// Adding one turns "at or above level8" into "above the minimum". For example, a minimum
		// of 30 gives 31, so 30 becomes 0 and 31 becomes 255. A minimum of 255 gives 256, and
		// every pixel ends black.
		level8++;
		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			zzalpha = *wlastpym1 - (int)level8 >> 31;
			*wlastpym1 = (byte)(~zzalpha & 255);
			wlastpym1[1] = *wlastpym1;
			wlastpym1[2] = *wlastpym1;
			wlastpym1[3] = 255;

			// Store element
			*elem = lastpixel;
			elem++;
		}
	}

	/// <summary>
	/// Writes into dst the smaller of the two byte 0 values as opaque gray. The bytes are changed
	/// only in the local copy lastpixel, so src is left as it was.
	/// </summary>
	internal static unsafe void ApplyMinimumBlend(int w, int h, uint* src, uint* dst)
	{
		int nelements, i;
		int zzalpha;
		uint lastpixel = 0;
		uint tmppixel = 0;
		byte* wlastpym1;
		byte* wtmppixel;
		uint* elem;
		uint* telem;

		// trivial argument checks;
		if (src == null)
		{
			throw new IndexFault();
		}
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (dst == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;

		wlastpym1 = (byte*)&lastpixel;
		wtmppixel = (byte*)&tmppixel;

		elem = src;
		telem = dst;

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			tmppixel = *telem;

			// zzalpha is -1 when the source byte is smaller and picks it, otherwise the
			// destination byte is used; for example, 40 against 90 gives 40.
			zzalpha = *wlastpym1 - *wtmppixel >> 31;
			*wlastpym1 = (byte)(~zzalpha & *wtmppixel | zzalpha & *wlastpym1);

			wlastpym1[1] = *wlastpym1;
			wlastpym1[2] = *wlastpym1;
			wlastpym1[3] = 255;

			*telem = lastpixel;
			elem++;
			telem++;
		}
	}

	/// <summary>
	/// Where the destination's byte 0 is exactly 255 it takes the source's byte 0, otherwise it
	/// keeps its own. Either way dst becomes opaque gray, and src is only read.
	/// </summary>
	internal static unsafe void ApplyMaximumBlend(int w, int h, uint* src, uint* dst)
	{
		int nelements, i;
		int zzalpha;
		uint lastpixel = 0;
		uint tmppixel = 0;
		byte* wlastpym1;
		byte* wtmppixel;
		uint* elem;
		uint* telem;

		// trivial argument checks;
		if (src == null)
		{
			throw new IndexFault();
		}
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (dst == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;

		wlastpym1 = (byte*)&lastpixel;
		wtmppixel = (byte*)&tmppixel;

		elem = src;
		telem = dst;

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			tmppixel = *telem;

			// A destination of 255 with a source of 70 gives 70; a destination of 200 stays 200.
			zzalpha = *wtmppixel - 255 >> 31;
			*wtmppixel = (byte)(~zzalpha & *wlastpym1 | zzalpha & *wtmppixel);

			wtmppixel[1] = *wtmppixel;
			wtmppixel[2] = *wtmppixel;
			wtmppixel[3] = 255;

			// Store for the next round
			*telem = tmppixel;
			elem++;
			telem++;
		}
	}

	/// <summary>
	/// Replaces each destination pixel whose byte 0 is 255 with the whole source pixel, then sets
	/// byte 3 to 255. Other destination pixels keep their bytes 0 to 2.
	/// </summary>
	internal static unsafe void ApplyMaskedBlend(int w, int h, uint* src, uint* dst)
	{
		int nelements, i;
		int zzalpha;
		uint tmppixel = 0;
		byte* wtmppixel;
		uint* elem;
		uint* telem;

		// trivial argument checks;
		if (src == null)
		{
			throw new IndexFault();
		}
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (dst == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;
		wtmppixel = (byte*)&tmppixel;

		elem = src;
		telem = dst;

		for (i = 0; i < nelements; i++)
		{
			tmppixel = *telem;

			// white destination pixels take the source pixel
			zzalpha = *wtmppixel - 255 >> 31;
			tmppixel = (uint)~zzalpha & *elem | (uint)zzalpha & tmppixel;
			// Only byte 3 is forced here, so bytes 0 to 2 are not made gray, unlike the other
			// methods.
			wtmppixel[3] = 255;

			*telem = tmppixel;
			elem++;
			telem++;
		}
	}

	/// <summary>
	/// ComputeNineTapSums first stores a neighbourhood value in byte 1 of each dst pixel. dst then
	/// takes the source's byte 0 only where both its own byte 0 and that byte 1 are 255. Everywhere
	/// else it keeps its own byte 0, and the result is opaque gray.
	/// </summary>
	internal static unsafe void ApplyNineTapBlur(int w, int h, uint* src, uint* dst)
	{
		int nelements, i, zzalpha;
		uint lastpixel = 0;
		uint tmppixel = 0;
		byte* wlastpym1;
		byte* wtmppixel;
		uint* elem;
		uint* telem;

		// trivial argument checks;
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}
		if (dst == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;

		// This must run before the loop below, which reads the byte 1 values it writes; it reads
		// and writes dst.
		ComputeNineTapSums(w, h, src, dst);

		wlastpym1 = (byte*)&lastpixel;
		wtmppixel = (byte*)&tmppixel;
		elem = src;
		telem = dst;

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			tmppixel = *telem;

			zzalpha = *wtmppixel - 255 >> 31;
			// Byte 2 serves as scratch: it holds the source byte when the destination byte is 255,
			// and the destination byte otherwise.
			wtmppixel[2] = (byte)(~zzalpha & *wlastpym1 | zzalpha & *wtmppixel);

			// A byte 1 of 255 lets byte 0 take the scratch value. For example, dst 255 with byte 1
			// at 255 and src 80 gives 80, while a byte 1 of 254 leaves 255.
			zzalpha = wtmppixel[1] - 255 >> 31;
			*wtmppixel = (byte)(~zzalpha & wtmppixel[2] | zzalpha & *wtmppixel);

			wtmppixel[1] = *wtmppixel;
			wtmppixel[2] = *wtmppixel;
			wtmppixel[3] = 255;

			*telem = tmppixel;
			elem++;
			telem++;
		}
	}

	/// <summary>
	/// Works like ApplyNineTapBlur, but byte 1 only needs to reach level to allow the swap. Level 0
	/// copies src to dst instead, and level 255 behaves like ApplyNineTapBlur.
	/// </summary>
	internal static unsafe void ApplyNineTapBlurWithStrength(int w, int h, uint* src, uint* dst, uint level)
	{
		int nelements, i, zzalpha;
		uint lastpixel = 0;
		uint tmppixel = 0;
		byte* wlastpym1;
		byte* wtmppixel;
		uint* elem;
		uint* telem;

		// trivial argument checks;
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (src == null)
		{
			throw new IndexFault();
		}
		if (dst == null)
		{
			throw new IndexFault();
		}
		if (level > 255)
		{
			throw new IndexFault();
		}

		nelements = w * h;
		elem = src;
		telem = dst;

		// no effect...just copy
		if (level == 0)
		{
			for (i = 0; i < nelements; i++)
			{
				*telem = *elem;
				elem++;
				telem++;
			}
			return;
		}

		ComputeNineTapSums(w, h, src, dst);

		wlastpym1 = (byte*)&lastpixel;
		wtmppixel = (byte*)&tmppixel;
		elem = src;
		telem = dst;

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			tmppixel = *telem;

			zzalpha = *wtmppixel - 255 >> 31;
			wtmppixel[2] = (byte)(~zzalpha & *wlastpym1 | zzalpha & *wtmppixel);

			zzalpha = wtmppixel[1] - (int)level >> 31;
			*wtmppixel = (byte)(~zzalpha & wtmppixel[2] | zzalpha & *wtmppixel);

			wtmppixel[1] = *wtmppixel;
			wtmppixel[2] = *wtmppixel;
			wtmppixel[3] = 255;

			*telem = tmppixel;
			elem++;
			telem++;
		}
	}

	/// <summary>
	/// Writes into dst the larger of the two byte 0 values as opaque gray; src is only read.
	/// </summary>
	internal static unsafe void ApplyDarkenBlend(int w, int h, uint* src, uint* dst)
	{
		int nelements, i;
		int zzalpha;
		uint lastpixel = 0;
		uint tmppixel = 0;
		byte* wlastpym1;
		byte* wtmppixel;
		uint* elem;
		uint* telem;

		// trivial argument checks;
		if (src == null)
		{
			throw new IndexFault();
		}
		if (w < 1)
		{
			throw new IndexFault();
		}
		if (h < 1)
		{
			throw new IndexFault();
		}
		if (dst == null)
		{
			throw new IndexFault();
		}

		nelements = w * h;

		wlastpym1 = (byte*)&lastpixel;
		wtmppixel = (byte*)&tmppixel;

		elem = src;
		telem = dst;

		for (i = 0; i < nelements; i++)
		{
			lastpixel = *elem;
			tmppixel = *telem;

			// zzalpha is -1 when the source byte is smaller, which then picks the destination
			// byte; for example, 40 against 90 gives 90.
			zzalpha = *wlastpym1 - *wtmppixel >> 31;
			*wlastpym1 = (byte)(~zzalpha & *wlastpym1 | zzalpha & *wtmppixel);

			wlastpym1[1] = *wlastpym1;
			wlastpym1[2] = *wlastpym1;
			wlastpym1[3] = 255;

			*telem = lastpixel;
			elem++;
			telem++;
		}
	}

	// Sums the first channel over a 3x3 window (edges repeat their border
	// pixels) and stores the clamped sum in the second channel of dst.
	static unsafe void ComputeNineTapSums(int w, int h, uint* src, uint* dst)
	{
		// Every pixel gets exactly one call below, split into interior, edge columns, edge rows
		// and corners; out-of-range neighbours are replaced by repeating the nearest row or column
		// index. Sums are read from byte 0 and written to byte 1, so the order of these regions
		// changes no result.
		int x, y;

		/* Handle all interior pixels */
		if (w >= 3 && h >= 3)
		{
			for (y = 1; y < h - 1; y++)
			{
				for (x = 1; x < w - 1; x++)
				{
					StoreNineTapSum(dst + y * w + x, dst, w, y - 1, y, y + 1, x - 1, x, x + 1);
				}
			}
		}

		/* Handle left and right columns */
		if (h >= 3)
		{
			if (w >= 2)
			{
				for (y = 1; y < h - 1; y++)
				{
					StoreNineTapSum(dst + y * w, dst, w, y - 1, y, y + 1, 0, 0, 1);
				}
				for (y = 1; y < h - 1; y++)
				{
					StoreNineTapSum(dst + y * w + w - 1, dst, w, y - 1, y, y + 1, w - 2, w - 1, w - 1);
				}
			}
			else
			{
				for (y = 1; y < h - 1; y++)
				{
					// With a single column, every window index is column 0, so each sum counts
					// each of the three rows three times.
					StoreNineTapSum(dst + y, dst, w, y - 1, y, y + 1, 0, 0, 0);
				}
			}
		}

		/* Handle top and bottom rows */
		if (w >= 3)
		{
			if (h >= 2)
			{
				for (x = 1; x < w - 1; x++)
				{
					StoreNineTapSum(dst + x, dst, w, 0, 0, 1, x - 1, x, x + 1);
				}
				for (x = 1; x < w - 1; x++)
				{
					StoreNineTapSum(dst + (h - 1) * w + x, dst, w, h - 2, h - 1, h - 1, x - 1, x, x + 1);
				}
			}
			else
			{
				for (x = 1; x < w - 1; x++)
				{
					StoreNineTapSum(dst + x, dst, w, 0, 0, 0, x - 1, x, x + 1);
				}
			}
		}

		/* Handle the corners */
		if (w >= 2 && h >= 2)
		{
			// Corner windows repeat the edge index. For example, the top-left uses rows 0,0,1 and
			// columns 0,0,1, so pixel (0,0) counts four times, (0,1) and (1,0) twice, and (1,1)
			// once.
			StoreNineTapSum(dst, dst, w, 0, 0, 1, 0, 0, 1);
			StoreNineTapSum(dst + w - 1, dst, w, 0, 0, 1, w - 2, w - 1, w - 1);
			StoreNineTapSum(dst + (h - 1) * w, dst, w, h - 2, h - 1, h - 1, 0, 0, 1);
			StoreNineTapSum(dst + h * w - 1, dst, w, h - 2, h - 1, h - 1, w - 2, w - 1, w - 1);
		}
		else if (w == 1 && h == 1)
		{
			// A 1x1 image sums its one pixel nine times.
			StoreNineTapSum(dst, dst, w, 0, 0, 0, 0, 0, 0);
		}
		else if (w == 1)
		{
			StoreNineTapSum(dst, dst, w, 0, 0, 1, 0, 0, 0);
			StoreNineTapSum(dst + h - 1, dst, w, h - 2, h - 1, h - 1, 0, 0, 0);
		}
		else
		{
			StoreNineTapSum(dst, dst, w, 0, 0, 0, 0, 0, 1);
			StoreNineTapSum(dst + w - 1, dst, w, 0, 0, 0, w - 2, w - 1, w - 1);
		}
	}

	/// <summary>
	/// Adds byte 0 of the nine pixels at the given rows and columns of source, giving a sum from 0
	/// to 2295. It writes ClampTable's entry for that sum to byte 1 of target, so ClampTable must
	/// have at least 2296 entries.
	/// </summary>
	static unsafe void StoreNineTapSum(uint* target, uint* source, int w, int row0, int row1, int row2, int col0, int col1, int col2)
	{
		uint* top = source + row0 * w;
		uint* middle = source + row1 * w;
		uint* bottom = source + row2 * w;

		int sum = *(byte*)(top + col0) + *(byte*)(top + col1) + *(byte*)(top + col2)
			+ *(byte*)(middle + col0) + *(byte*)(middle + col1) + *(byte*)(middle + col2)
			+ *(byte*)(bottom + col0) + *(byte*)(bottom + col1) + *(byte*)(bottom + col2);

		// only the second channel receives the result
		((byte*)target)[1] = LookupTables.ClampTable[sum];
	}
}
