internal sealed partial class Dispatcher
{
	/// <summary>
	/// Checks every argument, then runs the Expand8 routine that mode selects and reports the
	/// outcome through is_succeeded. All checks run before any routine is called, so a bad argument
	/// throws IndexFault before expanded_image or is_succeeded is touched. Buffer sizes are not
	/// checked here, so the caller must supply src and expanded_image large enough for the chosen
	/// expansion.
	/// </summary>
	internal unsafe static void RunModeSetA(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		// Width and height must each be at least 1; zero or a negative value throws.
		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		// Both pointers must be non-null; only null is rejected, not a short buffer.
		if(expanded_image == null)
			throw new IndexFault();

		// Accepts 0 to 4, but only 0, 1 and 2 have cases below. For example, mode 3 passes this
		// check and then throws LimitFault from the default branch.
		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand8by1(w, h, src, expanded_image);
			// Only mode 0 sets true.
			is_succeeded = true;
			break;

		case 1:
			Expand8by2(w, h, src, expanded_image);
			// Modes 1 and 2 still run their routine but report false, so a caller testing
			// is_succeeded sees false for them.
			is_succeeded = false;
			break;

		case 2:
			Expand8by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			// Reached only for mode 3 or 4, since every other value was rejected above.
			// is_succeeded keeps whatever value the caller passed in.
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same checks, mode mapping and is_succeeded values as RunModeSetA, but dispatching to the
	/// Expand7 routines.
	/// </summary>
	internal unsafe static void RunModeSetB(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		// The range check is repeated in each method, so a change to the accepted modes must be
		// made in all nine.
		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand7by1(w, h, src, expanded_image);
			// As in every method here, only mode 0 reports success.
			is_succeeded = true;
			break;

		case 1:
			Expand7by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand7by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			// Modes 3 and 4 end here with LimitFault instead of IndexFault.
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same flow as RunModeSetA, using the Expand6 routines.
	/// </summary>
	internal unsafe static void RunModeSetC(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand6by1(w, h, src, expanded_image);
			is_succeeded = true;
			break;

		case 1:
			Expand6by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand6by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same flow as RunModeSetA, using the Expand5 routines.
	/// </summary>
	internal unsafe static void RunModeSetD(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand5by1(w, h, src, expanded_image);
			is_succeeded = true;
			break;

		case 1:
			Expand5by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand5by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same flow as RunModeSetA, using the Expand4 routines.
	/// </summary>
	internal unsafe static void RunModeSetE(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand4by1(w, h, src, expanded_image);
			is_succeeded = true;
			break;

		case 1:
			Expand4by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand4by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same flow as RunModeSetA, using the Expand3 routines.
	/// </summary>
	internal unsafe static void RunModeSetF(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand3by1(w, h, src, expanded_image);
			is_succeeded = true;
			break;

		case 1:
			Expand3by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand3by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same flow as RunModeSetA, using the Expand2 routines.
	/// </summary>
	internal unsafe static void RunModeSetG(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand2by1(w, h, src, expanded_image);
			is_succeeded = true;
			break;

		case 1:
			Expand2by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand2by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same flow as RunModeSetA, using the Expand1 routines.
	/// </summary>
	internal unsafe static void RunModeSetH(int w, int h, uint* src, uint* expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			Expand1by1(w, h, src, expanded_image);
			is_succeeded = true;
			break;

		case 1:
			Expand1by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand1by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			throw new LimitFault();
		}
	}


	/// <summary>
	/// Same flow as RunModeSetA, using the Expand0 routines; the nine methods differ only in which
	/// routine family they call.
	/// </summary>
	internal unsafe static void RunModeSetI(int w, int h, uint* src, uint *expanded_image, int mode, ref bool is_succeeded)
	{
		// 引数のチェック.

		if(w < 1)
			throw new IndexFault();

		if(h < 1)
			throw new IndexFault();

		if(src == null)
			throw new IndexFault();

		if(expanded_image == null)
			throw new IndexFault();

		if(mode < 0 || 4 < mode)
			throw new IndexFault();

		int m = mode;

		switch(m)
		{
		case 0:
			// w, h and both pointers go to the routine unchanged.
			Expand0by1(w, h, src, expanded_image);
			is_succeeded = true;
			break;

		case 1:
			// Mode 1 runs the routine and reports false, matching the other eight methods.
			Expand0by2(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		case 2:
			Expand0by3(w, h, src, expanded_image);
			is_succeeded = false;
			break;

		default:
			// Modes 3 and 4 throw here, leaving is_succeeded as the caller set it.
			throw new LimitFault();
		}
	}
}
