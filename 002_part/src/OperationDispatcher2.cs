internal sealed partial class OperationDispatcher2
{
	internal unsafe static void RunStageOne(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		// Runs the same five checks as the other seven RunStage methods, in the same order: width,
		// height, source, target, mode. The first check that fails throws, so for example width 0
		// with a null source raises IndexFault from the width check. Because every check comes
		// before any helper call, a rejected call writes nothing to isBasic.
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		// Modes 3 and 4 pass this range check, but no case matches them, so they reach the default
		// branch and raise LimitFault. Values below 0 or above 4 raise IndexFault here instead.
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		// Mode 0 is the only case that sets isBasic to true. Modes 1 and 2 set it to false, so the
		// caller can tell afterwards whether the first helper of the trio ran.
		case 0:
			n(width, height, source, target);
			// isBasic is written only after the helper returns, so if the helper throws, the
			// caller's flag keeps its old value.
			isBasic = true;
			break;
		case 1:
			r(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			v(width, height, source, target);
			isBasic = false;
			break;
		// Only modes 3 and 4 can arrive here, since the range check has already rejected
		// everything else.
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same validation and dispatch as RunStageOne, but mode 0 calls m, mode 1 calls q and mode 2
	/// calls u. All four arguments are passed through unchanged.
	/// </summary>
	internal unsafe static void RunStageTwo(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		case 0:
			m(width, height, source, target);
			isBasic = true;
			break;
		case 1:
			q(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			u(width, height, source, target);
			isBasic = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same pattern: mode 0 calls l, 1 calls p and 2 calls t. Modes 3 and 4 end in LimitFault.
	/// </summary>
	internal unsafe static void RunStageThree(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		case 0:
			l(width, height, source, target);
			isBasic = true;
			break;
		case 1:
			p(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			t(width, height, source, target);
			isBasic = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same pattern: mode 0 calls su, 1 calls o and 2 calls s.
	/// </summary>
	internal unsafe static void RunStageFour(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		case 0:
			su(width, height, source, target);
			isBasic = true;
			break;
		case 1:
			o(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			s(width, height, source, target);
			isBasic = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same pattern: mode 0 calls ss, 1 calls c and 2 calls g.
	/// </summary>
	internal unsafe static void RunStageFive(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		case 0:
			ss(width, height, source, target);
			isBasic = true;
			break;
		case 1:
			c(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			g(width, height, source, target);
			isBasic = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same pattern: mode 0 calls st, 1 calls d and 2 calls h.
	/// </summary>
	internal unsafe static void RunStageSix(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		case 0:
			st(width, height, source, target);
			isBasic = true;
			break;
		case 1:
			d(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			h(width, height, source, target);
			isBasic = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same pattern: mode 0 calls a, 1 calls e and 2 calls i.
	/// </summary>
	internal unsafe static void RunStageSeven(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		case 0:
			a(width, height, source, target);
			isBasic = true;
			break;
		case 1:
			e(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			i(width, height, source, target);
			isBasic = false;
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same pattern: mode 0 calls b, 1 calls f and 2 calls j. For example, mode 1 calls f and then
	/// leaves isBasic false.
	/// </summary>
	internal unsafe static void RunStageEight(int width, int height, uint* source, uint* target, int mode, ref bool isBasic)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		if (target == null)
		{
			throw new IndexFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new IndexFault();
		}
		int num = mode;
		switch (num)
		{
		case 0:
			b(width, height, source, target);
			isBasic = true;
			break;
		case 1:
			f(width, height, source, target);
			isBasic = false;
			break;
		case 2:
			j(width, height, source, target);
			isBasic = false;
			break;
		// As in every RunStage method, LimitFault here is distinct from the IndexFault thrown for
		// out-of-range arguments.
		default:
			throw new LimitFault();
		}
	}
}
