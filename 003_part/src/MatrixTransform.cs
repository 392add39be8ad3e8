/*
 * Mirrors, reverses or rotates a row-major grid of 32-bit values reached through a raw pointer,
 * with nx values per row and ny rows. ApplyFlip reorders the values in place by swapping pairs
 * taken from opposite ends. ApplyCopy writes a reordered copy into a second buffer. Both pick a
 * routine from dir 0 to 3 and throw InvalidStateException for any other value. Each routine throws
 * InvalidArgumentException on a null pointer or on nx or ny below 1.
 */
using System.Security.Permissions;
using System.Drawing.Imaging;
using System.Windows.Forms;

sealed class MatrixTransform {
	#region FlipData
	/// <summary>
	/// Dir 0 leaves the data unchanged after checking it, 1 mirrors each row, 2 reverses the whole
	/// buffer and 3 swaps rows top to bottom.
	/// </summary>
	unsafe internal static void ApplyFlip(int nx, int ny, uint* data, uint dir) {
		switch (dir) {
			case 0: {
				ValidateFlipArgs(nx, ny, data);
				break;
			}
			case 1: {
				FlipRowsHorizontal(nx, ny, data);
				break;
			}
			case 2: {
				RotateHalfTurn(nx, ny, data);
				break;
			}
			case 3: {
				FlipRowsVertical(nx, ny, data);
				break;
			}
			default: {
				throw (new InvalidStateException());
			}
		}
	}
	/// <summary>
	/// Runs only the shared checks, so the no-op direction still rejects a null buffer or an empty
	/// grid.
	/// </summary>
	unsafe static void ValidateFlipArgs(int nx, int ny, uint* data) {
		if (data == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		return;
	}
	unsafe internal static void FlipRowsHorizontal(int nx, int ny, uint* data) {
		uint tmp = 0;
		uint* pSrc;
		uint* pDst;
		int nHalfX;
		if (data == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		// Only half of each row is walked. With nx of 5, nHalfX is 2, so columns 0 and 4 swap,
		// columns 1 and 3 swap, and column 2 stays; a one-column grid does nothing.
		nHalfX = (nx >> 1);
		if ((nHalfX > 0)) {
			pDst = data;
			pSrc = (pDst + (nx - 1));
			for (int y = 0; y < ny; y++) {
				for (int x = 0; x < nHalfX; x++) {
					tmp = *pDst;
					*pDst = *pSrc;
					*pSrc = tmp;
					pDst = (pDst + 1);
					pSrc = (pSrc - 1);
				}
				// pDst stops nHalfX into the row, so adding the rest of the width reaches the next
				// row start, and pSrc is set again to that row's last element.
				pDst = (pDst + (nx - nHalfX));
				pSrc = (pDst + (nx - 1));
			}
		}
		return;
	}
	/// <summary>
	/// Reversing all nx*ny values turns the grid half a turn, moving (x, y) to (nx-1-x, ny-1-y).
	/// </summary>
	unsafe internal static void RotateHalfTurn(int nx, int ny, uint* data) {
		ReverseBuffer(nx, ny, data);
		return;
	}
	unsafe internal static void FlipRowsVertical(int nx, int ny, uint* data) {
		uint tmp = 0;
		uint* pSrc;
		uint* pDst;
		int nHalfY;
		int nSkip;
		int nOffDst;
		int nOffSrc;
		if (data == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		// Row 0 swaps with row ny-1, row 1 with row ny-2, and so on; with ny of 3 the middle row
		// is untouched.
		nHalfY = (ny >> 1);
		nSkip = (nx << 1);
		if ((nHalfY > 0)) {
			nOffSrc = (nx * ny);
			nOffDst = (nOffSrc - nx);
			pDst = data;
			pSrc = (pDst + nOffDst);
			for (int y = 0; y < nHalfY; y++) {
				for (int x = 0; x < nx; x++) {
					tmp = *pDst;
					*pDst = *pSrc;
					*pSrc = tmp;
					pDst = (pDst + 1);
					pSrc = (pSrc + 1);
				}
				// pDst runs straight on into the next row, but pSrc has just passed the end of its
				// row, so stepping back two widths lands on the start of the row above.
				pSrc = (pSrc - nSkip);
			}
		}
		return;
	}
	unsafe internal static void ReverseBuffer(int nx, int ny, uint* data) {
		uint tmp = 0;
		uint* pSrc;
		uint* pDst;
		int nHalfY;
		int nHalfX;
		bool bOdd;
		int nOffSrc;
		if (data == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		// Swaps element i with element n-1-i: whole rows from the front pair with whole rows from
		// the back, and an odd ny leaves a middle row whose two halves swap afterwards.
		nHalfY = (ny >> 1);
		nHalfX = (nx >> 1);
		bOdd = ((ny & 1) == 1);
		if (((nHalfY > 0) 
					|| (bOdd && (nHalfX > 0)))) {
			nOffSrc = (nx * ny);
			pDst = data;
			pSrc = (pDst + (nOffSrc - 1));
			if ((nHalfY > 0)) {
				for (int y = 0; y < nHalfY; y++) {
					for (int x = 0; x < nx; x++) {
						tmp = *pDst;
						*pDst = *pSrc;
						*pSrc = tmp;
						pDst = (pDst + 1);
						pSrc = (pSrc - 1);
					}
				}
			}
			// pDst is now at the start of the middle row and pSrc at its end; in a 3 by 3 grid the
			// first loop swaps 0..2 with 8..6, and this loop swaps 3 with 5 and leaves 4.
			if ((bOdd 
						&& (nHalfX > 0))) {
				for (int x = 0; x < nHalfX; x++) {
					tmp = *pDst;
					*pDst = *pSrc;
					*pSrc = tmp;
					pDst = (pDst + 1);
					pSrc = (pSrc - 1);
				}
			}
		}
		return;
	}
	#endregion
	#region CopyFlipData
	/// <summary>
	/// Uses the same direction codes as ApplyFlip, with 0 copying straight through.
	/// </summary>
	unsafe internal static void ApplyCopy(int nx, int ny, uint* dst, uint* src, uint dir) {
		switch (dir) {
			case 0: {
				CopyDirect(nx, ny, dst, src);
				break;
			}
			case 1: {
				CopyRowsMirrored(nx, ny, dst, src);
				break;
			}
			case 2: {
				CopyReversed(nx, ny, dst, src);
				break;
			}
			case 3: {
				CopyRowsBottomUp(nx, ny, dst, src);
				break;
			}
			default: {
				throw (new InvalidStateException());
			}
		}
	}
	unsafe static void CopyDirect(int nx, int ny, uint* dst, uint* src) {
		uint* pSrc;
		uint* pDst;
		int n;
		if (dst == null) {
			throw (new InvalidArgumentException());
		}
		if (src == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		n = (nx * ny);
		pSrc = src;
		pDst = dst;
		for (int i = 0; i < n; i++) {
			*pDst = *pSrc;
			pSrc = (pSrc + 1);
			pDst = (pDst + 1);
		}
		return;
	}
	unsafe internal static void CopyRowsMirrored(int nx, int ny, uint* dst, uint* src) {
		uint* pSrc;
		uint* pDst;
		if (dst == null) {
			throw (new InvalidArgumentException());
		}
		if (src == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		pDst = dst;
		// pSrc walks each row backwards from its end, so after nx steps it sits one before that
		// row, and adding two widths reaches the end of the next row.
		pSrc = (src + (nx - 1));
		for (int y = 0; y < ny; y++) {
			for (int x = 0; x < nx; x++) {
				*pDst = *pSrc;
				pDst = (pDst + 1);
				pSrc = (pSrc - 1);
			}
			pSrc = (pSrc + (nx << 1));
		}
		return;
	}
	unsafe internal static void CopyReversed(int nx, int ny, uint* dst, uint* src) {
		uint* pSrc;
		uint* pDst;
		int n;
		if (dst == null) {
			throw (new InvalidArgumentException());
		}
		if (src == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		n = (nx * ny);
		pDst = dst;
		pSrc = (src + (n - 1));
		for (int i = 0; i < n; i++) {
			*pDst = *pSrc;
			pDst = (pDst + 1);
			pSrc = (pSrc - 1);
		}
		return;
	}
	unsafe internal static void CopyRowsBottomUp(int nx, int ny, uint* dst, uint* src) {
		uint* pSrc;
		uint* pDst;
		int n;
		if (dst == null) {
			throw (new InvalidArgumentException());
		}
		if (src == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		pDst = dst;
		n = (nx * ny);
		// Starts at the last source row; after reading a row forwards, subtracting two widths
		// moves from just past it to the start of the row above.
		pSrc = (src + (n - nx));
		for (int y = 0; y < ny; y++) {
			for (int x = 0; x < nx; x++) {
				*pDst = *pSrc;
				pDst = (pDst + 1);
				pSrc = (pSrc + 1);
			}
			pSrc = (pSrc - (nx << 1));
		}
		return;
	}
	unsafe internal static void CopyReverseAll(int nx, int ny, uint* dst, uint* src) {
		CopyReversed(nx, ny, dst, src);
		return;
	}
	/// <summary>
	/// Source (x, y) goes to destination index x*ny + (ny-1-y), so the destination has nx rows of
	/// ny values; with nx 2 and ny 3, src[0] and src[1] land at dst[2] and dst[5].
	/// </summary>
	unsafe internal static void CopyTransposed(int nx, int ny, uint* dst, uint* src) {
		uint* pSrc;
		uint* pDst;
		if (dst == null) {
			throw (new InvalidArgumentException());
		}
		if (src == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		pSrc = src;
		pDst = (dst + (ny - 1));
		for (int y = 0; y < ny; y++) {
			for (int x = 0; x < nx; x++) {
				*pDst = *pSrc;
				pSrc = (pSrc + 1);
				pDst = (pDst + ny);
			}
			// Moves back to the top of the column one to the left for the next source row.
			pDst = (dst + ((ny - (y + 1)) - 1));
		}
		return;
	}
	/// <summary>
	/// Source (x, y) goes to destination index (nx-1-x)*ny + y, filling column y from the bottom
	/// row upwards; with nx 2 and ny 3, src[0] lands at dst[3] and src[1] at dst[0].
	/// </summary>
	unsafe internal static void CopyTransposedReversed(int nx, int ny, uint* dst, uint* src) {
		uint* pSrc;
		uint* pDst;
		uint* pDst0;
		if (dst == null) {
			throw (new InvalidArgumentException());
		}
		if (src == null) {
			throw (new InvalidArgumentException());
		}
		if ((nx < 1)) {
			throw (new InvalidArgumentException());
		}
		if ((ny < 1)) {
			throw (new InvalidArgumentException());
		}
		pSrc = src;
		pDst0 = (dst + ((nx * ny) - ny));
		pDst = pDst0;
		for (int y = 0; y < ny; y++) {
			for (int x = 0; x < nx; x++) {
				*pDst = *pSrc;
				pSrc = (pSrc + 1);
				pDst = (pDst - ny);
			}
			// Each source row starts again at the last destination row, one column further right.
			pDst = (pDst0 + (y + 1));
		}
		return;
	}
	#endregion
}
