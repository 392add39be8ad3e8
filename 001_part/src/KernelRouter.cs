internal sealed partial class KernelRouter
{
	/// <summary>
	/// Checks that kind is 0, 1 or 2 and passes the remaining arguments unchanged to one of two
	/// routines. Any other kind raises NullArgumentFault before anything is called.
	/// </summary>
	internal unsafe static void DispatchByKind(int kind, int width, int height, uint* source, uint* destination, int kernelIndex, int mode, bool firstOption, bool secondOption, bool thirdOption)
	{
		if (kind < 0 || kind > 2)
		{
			throw new NullArgumentFault();
		}
		switch (kind)
		{
		// Kinds 0 and 1 make the identical call with identical arguments, so from here they behave
		// the same; only these two kinds forward kernelIndex.
		case 0:
			sa(width, height, source, destination, kernelIndex, mode, firstOption, secondOption, thirdOption);
			break;
		case 1:
			sa(width, height, source, destination, kernelIndex, mode, firstOption, secondOption, thirdOption);
			break;
		case 2:
			// Kind 2 does not forward kernelIndex, so its value has no effect for this kind.
			sb(width, height, source, destination, mode, firstOption, secondOption, thirdOption);
			break;
		// The range check above already rejects every kind outside 0 to 2, so this branch is only
		// reached if the check and the cases stop matching.
		default:
			throw new InvalidStateFault();
		}
	}

	/// <summary>
	/// Checks that width and height are positive, both pointers are non-null, kernelIndex is 0 to
	/// 24 and mode is 0 to 4, then makes exactly one call chosen by kernelIndex. changed is passed
	/// by reference, so the chosen routine can report back to the caller through it. All checks
	/// come before the call, so a bad argument causes no call here.
	/// </summary>
	private unsafe static void RunTrackedKernel(int width, int height, uint* source, uint* destination, int mode, int kernelIndex, ref bool changed)
	{
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (source == null)
		{
			throw new NullArgumentFault();
		}
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (kernelIndex < 0 || kernelIndex > 24)
		{
			throw new NullArgumentFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new NullArgumentFault();
		}
		// FirstKernelBank handles indices 0 to 3, 8 and 13 to 16. SecondKernelBank handles 4 to 7
		// and 9 to 12, and ThirdKernelBank handles 17 to 24. Each index is bound to one member as
		// written, not in the order of the member names, so callers rely on each case exactly as
		// it stands.
		switch (kernelIndex)
		{
		case 0:
			FirstKernelBank.sh(width, height, source, destination, mode, ref changed);
			break;
		case 1:
			FirstKernelBank.sf(width, height, source, destination, mode, ref changed);
			break;
		case 2:
			FirstKernelBank.se(width, height, source, destination, mode, ref changed);
			break;
		case 3:
			FirstKernelBank.sg(width, height, source, destination, mode, ref changed);
			break;
		case 4:
			SecondKernelBank.ta(width, height, source, destination, mode, ref changed);
			break;
		case 5:
			SecondKernelBank.tb(width, height, source, destination, mode, ref changed);
			break;
		case 6:
			SecondKernelBank.tc(width, height, source, destination, mode, ref changed);
			break;
		case 7:
			SecondKernelBank.td(width, height, source, destination, mode, ref changed);
			break;
		case 8:
			FirstKernelBank.si(width, height, source, destination, mode, ref changed);
			break;
		case 9:
			SecondKernelBank.te(width, height, source, destination, mode, ref changed);
			break;
		case 10:
			SecondKernelBank.tf(width, height, source, destination, mode, ref changed);
			break;
		case 11:
			SecondKernelBank.tg(width, height, source, destination, mode, ref changed);
			break;
		case 12:
			SecondKernelBank.th(width, height, source, destination, mode, ref changed);
			break;
		case 13:
			FirstKernelBank.sj(width, height, source, destination, mode, ref changed);
			break;
		case 14:
			FirstKernelBank.sk(width, height, source, destination, mode, ref changed);
			break;
		case 15:
			FirstKernelBank.sl(width, height, source, destination, mode, ref changed);
			break;
		case 16:
			FirstKernelBank.sm(width, height, source, destination, mode, ref changed);
			break;
		case 17:
			ThirdKernelBank.sp(width, height, source, destination, mode, ref changed);
			break;
		case 18:
			ThirdKernelBank.sq(width, height, source, destination, mode, ref changed);
			break;
		case 19:
			ThirdKernelBank.sr(width, height, source, destination, mode, ref changed);
			break;
		case 20:
			ThirdKernelBank.ss(width, height, source, destination, mode, ref changed);
			break;
		case 21:
			ThirdKernelBank.st(width, height, source, destination, mode, ref changed);
			break;
		case 22:
			ThirdKernelBank.su(width, height, source, destination, mode, ref changed);
			break;
		case 23:
			ThirdKernelBank.sv(width, height, source, destination, mode, ref changed);
			break;
		case 24:
			ThirdKernelBank.sw(width, height, source, destination, mode, ref changed);
			break;
		default:
			throw new InvalidStateFault();
		}
	}

	/// <summary>
	/// Uses the same checks and the same 0 to 24 index range as RunTrackedKernel, but the routines
	/// it calls take no reference flag.
	/// </summary>
	private unsafe static void RunKernel(int width, int height, uint* source, uint* destination, int mode, int kernelIndex)
	{
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (source == null)
		{
			throw new NullArgumentFault();
		}
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (kernelIndex < 0 || kernelIndex > 24)
		{
			throw new NullArgumentFault();
		}
		if (mode < 0 || mode > 4)
		{
			throw new NullArgumentFault();
		}
		// The groups match RunTrackedKernel. Indices sent there to FirstKernelBank come here to
		// FourthKernelBank, and those sent to ThirdKernelBank come to SixthKernelBank. The
		// SecondKernelBank indices map in order to ModeDispatcher routines One to Four (4 to 7)
		// and Five to Eight (9 to 12). Widening the range means changing both the check and the
		// switch in each method.
		switch (kernelIndex)
		{
		case 0:
			FourthKernelBank.to(width, height, source, destination, mode);
			break;
		case 1:
			FourthKernelBank.tm(width, height, source, destination, mode);
			break;
		case 2:
			FourthKernelBank.tl(width, height, source, destination, mode);
			break;
		case 3:
			FourthKernelBank.tn(width, height, source, destination, mode);
			break;
		case 4:
			ModeDispatcher.ExecuteRoutineOne(width, height, source, destination, mode);
			break;
		case 5:
			ModeDispatcher.ExecuteRoutineTwo(width, height, source, destination, mode);
			break;
		case 6:
			ModeDispatcher.ExecuteRoutineThree(width, height, source, destination, mode);
			break;
		case 7:
			ModeDispatcher.ExecuteRoutineFour(width, height, source, destination, mode);
			break;
		case 8:
			FourthKernelBank.tp(width, height, source, destination, mode);
			break;
		case 9:
			ModeDispatcher.ExecuteRoutineFive(width, height, source, destination, mode);
			break;
		case 10:
			ModeDispatcher.ExecuteRoutineSix(width, height, source, destination, mode);
			break;
		case 11:
			ModeDispatcher.ExecuteRoutineSeven(width, height, source, destination, mode);
			break;
		case 12:
			ModeDispatcher.ExecuteRoutineEight(width, height, source, destination, mode);
			break;
		case 13:
			FourthKernelBank.tq(width, height, source, destination, mode);
			break;
		case 14:
			FourthKernelBank.tr(width, height, source, destination, mode);
			break;
		case 15:
			FourthKernelBank.ts(width, height, source, destination, mode);
			break;
		case 16:
			FourthKernelBank.tt(width, height, source, destination, mode);
			break;
		case 17:
			SixthKernelBank.tw(width, height, source, destination, mode);
			break;
		case 18:
			SixthKernelBank.tx(width, height, source, destination, mode);
			break;
		case 19:
			SixthKernelBank.ty(width, height, source, destination, mode);
			break;
		case 20:
			SixthKernelBank.tz(width, height, source, destination, mode);
			break;
		case 21:
			SixthKernelBank.ua(width, height, source, destination, mode);
			break;
		case 22:
			SixthKernelBank.ub(width, height, source, destination, mode);
			break;
		case 23:
			SixthKernelBank.uc(width, height, source, destination, mode);
			break;
		case 24:
			SixthKernelBank.ud(width, height, source, destination, mode);
			break;
		// The kernelIndex check above rejects every value outside 0 to 24, so this branch is only
		// reached if that check and the cases stop matching.
		default:
			throw new InvalidStateFault();
		}
	}

	/// <summary>
	/// Sets nothing up, since every other member shown here is static.
	/// </summary>
	public KernelRouter()
	{
	}
}
