/*
 * CanvasElement keeps a set of tile bitmaps indexed 0 to 14, lays them out on a PixelSurface
 * (findsJob) and shows the tile chosen by a state index that pointer positions inside its
 * rectangle select. SetTiles validates and clones a caller's tile set, then ApplyTiles takes
 * ownership, computes the grid offsets with w3 and hands the in-use tiles to findsJob.adu.
 * UpdateTile passes the offset pair of the current state to findsJob.c3, and Paint draws findsJob
 * at the element's location. Visible changes set a pending flag and notify the owner through
 * IPointerHandler.HandlePointer. Select/Deselect nesting holds those notices until the outermost
 * Deselect, which also rebuilds findsJob through OuterBackup when the size has changed.
 * BringToFront/SendToBack count cursor requests and swap in CursorCatalog.eaw while any are open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class	CanvasElement			: ControlBase, IHitTestable, IVisualElement
{

public const UInt32	Version = 0;

/// <summary>
/// When true, pointer handling lazily stores the result of HoverTracker.M(owner) in hoverTracker,
/// and ContainsPoint calls HoverTracker.L for the owner.
/// </summary>
private bool			trackHover;
private HoverTracker	hoverTracker;
/// <summary>
/// When true, ContainsPoint and IsPointHit still route the pointer to OuterMouseAt while
/// cursorRequestsCounter is non-zero.
/// </summary>
private bool			mouseInMe;
/// <summary>
/// A flag, not a count: set by every visible change, cleared by PaintLayer, and checked by Deselect
/// to decide whether a held notice must be flushed.
/// </summary>
private bool			screenWasModifiedCounter;
/// <summary>
/// Depth of open BringToFront calls; SendToBack lowers it and throws below zero.
/// </summary>
private int				cursorRequestsCounter;
/// <summary>
/// Cursor saved by the first BringToFront and restored when the count returns to zero; GetCursor
/// reports it while cursorToUse is CursorCatalog.eaw.
/// </summary>
private Cursor			rbPreviousCursor;
private Cursor			cursorToUse;
/// <summary>
/// Called from RefreshAllStoredBitmaps after each state change, but only once a hoverTracker
/// exists.
/// </summary>
private ChangedHandler	changedHandler;
/// <summary>
/// While true, every HandlePointer notice in this class is skipped, and Deselect does not flush.
/// </summary>
private bool			messageHandler2IsSuspended;
/// <summary>
/// Layer visibility as reported by IsPressed; painting, hit tests and most owner notices require
/// it.
/// </summary>
private bool			messagesOn;
/// <summary>
/// GetTabIndex returns Width and GetBorderWidth returns Height, and findsJob is kept at these
/// values by OuterBackup.
/// </summary>
private Size			size;
/// <summary>
/// Separate from messagesOn: toggled by Show/Hide, and required by ContainsPoint and IsPointHit
/// before a pointer reaches OuterMouseAt.
/// </summary>
private bool			shown;
/// <summary>
/// Tiles as supplied and owned by this element; bitmap[0] being null means the element has no
/// tiles.
/// </summary>
private IBitmap[]		bitmap;
/// <summary>
/// Tiles actually given to findsJob.adu; each slot is either the same object as bitmap[i] when its
/// acy/acz already equal the layout size, or a resized copy of it.
/// </summary>
private IBitmap[]		bitmapInUse;
/// <summary>
/// Resized copies set aside when in-use slots revert to originals or are replaced, so a later
/// resize can refill them with CopyToExact instead of allocating with DuplicateKeyed.
/// </summary>
private IBitmap[]		replacementBitmap;
/// <summary>
/// Drawing surface for the tiles; OuterBackup creates or resizes it whenever its acy/acz differ
/// from the element size.
/// </summary>
private PixelSurface	findsJob;
private UInt32			imageFormat;
private Control			owner;
private Point			location;
private int				nestedVariable;
/// <summary>
/// The three column offsets and five row offsets below are filled together by w3. State index =
/// rowSlot * 3 + columnSlot, with columnSlot 0..2 = column, columnLeft, columnRight and rowSlot
/// 0..4 = row, rowUp, rowMiddle, rowDown, rowUpUp; for example state 7 = rowMiddle (2) * 3 +
/// columnLeft (1).
/// </summary>
private int				column;
private int				columnLeft;
private int				columnRight;
private int				row;
private int				rowUp;
private int				rowMiddle;
private int				rowDown;
private int				rowUpUp;
/// <summary>
/// Current state index returned by GetState; UpdateTile accepts only 0 to 14 and throws for any
/// other value.
/// </summary>
private int				cachedIndexOfBitmapBeingDrawn;
private bool			allowNoFrame;

public delegate void	ChangedHandler (CanvasElement element);

/// <summary>
/// Guards registry; Register spins on it until TryAcquire reports success.
/// </summary>
private static SpinLock			staticDataLock = null;
private static CanvasElement[]	registry = null;

static CanvasElement()
{
staticDataLock = new SpinLock();

// The registry starts with 1024 slots and grows by 1024 whenever Register finds no empty slot.
registry = new CanvasElement[1024];

for	(	int counter = 0;
		counter < registry.Length;
		counter++
	)
	{
	registry[counter] = null;
	}
}

/// <summary>
/// create a new canvas element
/// </summary>
/// <param name="owner"></param>
/// <param name="imageFormat"></param>
/// <param name="location"></param>
/// <param name="size"></param>
/// <returns></returns>
internal static CanvasElement Create(IVisualElement owner, UInt32 imageFormat, Point location, Size size)
	{
	// Default factory: no changed handler and all three flags true.
	return CreateCore(owner, imageFormat, location, size, null, true, true, true);
	}

internal static CanvasElement CreateBound(IVisualElement owner, UInt32 imageFormat, Point location, Size size, ChangedHandler show)
	{
	// Same defaults as Create, plus the handler that RefreshAllStoredBitmaps invokes.
	return CreateCore(owner, imageFormat, location, size, show, true, true, true);
	}

internal static CanvasElement CreateIn(IVisualElement owner, UInt32 imageFormat, Point location, Size size, ChangedHandler show, Boolean messagesOn)
	{
	return CreateCore(owner, imageFormat, location, size, show, messagesOn, true, true);
	}

internal static CanvasElement CreateFull(IVisualElement owner, UInt32 imageFormat, Point location, Size size, ChangedHandler show, Boolean messagesOn, Boolean ownsTheFindsJob)
	{
	return CreateCore(owner, imageFormat, location, size, show, messagesOn, ownsTheFindsJob, true);
	}

/// <summary>
/// All factories end here. The owner is validated before construction and learns of its child
/// through SetParent only after the constructor has finished; passing another CanvasElement as
/// owner ends in InvalidStateFault, because CanvasElement.SetParent always throws.
/// </summary>
internal static CanvasElement CreateCore(IVisualElement owner, UInt32 imageFormat, Point location, Size size, ChangedHandler show, Boolean messagesOn, Boolean ownsTheFindsJob, Boolean unlinkedOwner)
	{
	CanvasElement	newScreen = null;

	if	(owner == null) throw new NullArgumentFault();

	newScreen = new CanvasElement(	owner,
								imageFormat,
								location,
								size,
								show,
								messagesOn,
								ownsTheFindsJob,
								unlinkedOwner
								);

	owner.SetParent(newScreen);
	return newScreen;
	}

/// <summary>
/// Adds screen to the shared registry under the spin lock: a scan for duplicates, then the first
/// empty slot. When the array is full it is replaced by one 1024 slots longer; for example, with
/// 1024 used slots the new array has 2048, screen goes to index 1024 and 1025 to 2047 stay null.
/// </summary>
private static void	Register(CanvasElement screen)
	{
	Int32	lockReturn = 0;
	CanvasElement[]	oldArray = null;

	if	(screen == null) throw new NullArgumentFault();
	
	try
		{
		do
			{
			staticDataLock.TryAcquire(ref lockReturn); // this is necessary to avoid 2 different threads from adding the same item at the same time
			} while (lockReturn == 0);

		// A second registration of the same element raises InvalidStateFault, which the catch
		// below absorbs.
		for	(	int outCounter = 0;
				outCounter < registry.Length;
				outCounter++
			)
			{
			if (registry[outCounter] == screen) throw new InvalidStateFault();
			}

		for	(	int outCounter = 0;
				outCounter < registry.Length;
				outCounter++
			)
			{
			if (registry[outCounter] == null)
				{
				registry[outCounter] = screen;
				// The lock must be released on this early return as well as at the end of the
				// growth path.
				staticDataLock.Release(lockReturn);
				return;
				}
			}

		oldArray = registry;
		registry = new CanvasElement[oldArray.Length + 1024];

		for	(	int outCounter = 0;
				outCounter < oldArray.Length;
				outCounter++
			)
			{
			registry[outCounter]	= oldArray[outCounter];
			// Old entries are cleared after copying so the discarded array holds no references.
			oldArray[outCounter]	= null;
			}

		registry[oldArray.Length] = screen;

		for	(	int outCounter = oldArray.Length + 1;
				outCounter < registry.Length;
				outCounter++
			)
			{
			registry[outCounter] = null;
			}

		oldArray = null;

		staticDataLock.Release(lockReturn);
		}
	catch	(System.Exception)
		{
		// Any exception in the body is caught here; the lock is released if it was taken and the
		// method returns normally.
		if	(lockReturn != 0)
			{
			staticDataLock.Release(lockReturn);
			}
		}
	}

public Point GetLocation()
	{
	return location;
	}

/// <summary>
/// returns a copy of the tile at index, or null if that tile is empty
/// </summary>
/// <param name="index"></param>
/// <returns></returns>
internal IBitmap GetTile(UInt32 index)
	{
	// An index at or past bitmap.Length raises NullArgumentFault rather than an index exception.
	if ((UInt32)index >= bitmap.Length) throw new NullArgumentFault();

	if (bitmap[(Int32)index] == null)
		{
		return null;
		}
	else
		{
		// The caller receives and owns a separate object from CloneWithKeyed; 8U is the same first
		// argument this class passes to every CloneWithKeyed, CopyToExact and DuplicateKeyed call.
		return bitmap[(Int32)index].CloneWithKeyed(8U);
		}
	}

public Size GetSize()
	{
	return size;
	}

internal Int32 GetState()
	{
	return	cachedIndexOfBitmapBeingDrawn;
	}

/// <summary>
/// Runs after each state change. With trackHover false and no existing tracker it does nothing at
/// all, so neither changedHandler nor ContentPane.C is reached.
/// </summary>
private void RefreshAllStoredBitmaps()
	{
	if	(	trackHover == true
		&&	GetHostControl () != null
		&&	hoverTracker == null
		)
		{
		hoverTracker = HoverTracker.M((IVisualElement)owner);
		}

	if	(hoverTracker != null)
		{
		hoverTracker.J3();

		if	(changedHandler != null)
			{
			changedHandler(this);
			}

		ContentPane.C((IVisualElement)owner);
		}
	}

/// <summary>
/// Pushes the current state's tile position to findsJob: the switch picks the column/row offset
/// pair for the index, passes bitmapInUse[0]'s acy/acz with the constant 2, and turns a false
/// result from c3 into InvalidStateFault. Callers check that bitmapInUse[0] is set, since it is
/// dereferenced in every case.
/// </summary>
private void UpdateTile()
	{
	bool freezeHadNoEffect = false;

	switch	(cachedIndexOfBitmapBeingDrawn)
		{
		case 0:
			if	(!findsJob.c3(column, row, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 1:
			if	(!findsJob.c3(columnLeft, row, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 2:
			if	(!findsJob.c3(columnRight, row, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 3:
			if	(!findsJob.c3(column, rowUp, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 4:
			if	(!findsJob.c3(columnLeft, rowUp, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 5:
			if	(!findsJob.c3(columnRight, rowUp, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 6:
			if	(!findsJob.c3(column, rowMiddle, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 7:
			if	(!findsJob.c3(columnLeft, rowMiddle, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 8:
			if	(!findsJob.c3(columnRight, rowMiddle, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 9:
			if	(!findsJob.c3(column, rowDown, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 10:
			if	(!findsJob.c3(columnLeft, rowDown, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 11:
			if	(!findsJob.c3(columnRight, rowDown, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 12:
			if	(!findsJob.c3(column, rowUpUp, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 13:
			if	(!findsJob.c3(columnLeft, rowUpUp, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		case 14:
			if	(!findsJob.c3(columnRight, rowUpUp, bitmapInUse[0].acy(), bitmapInUse[0].acz(), 2, ref freezeHadNoEffect))
				{
				throw new InvalidStateFault();
				}
			break;

		default:
			throw new InvalidStateFault();
		}
	}

/// <summary>
/// Equal values return at once. The old index is passed to UpdateTile before the field is
/// overwritten, then the new one; reversing this order would make both calls use the new state.
/// </summary>
internal void SetState(Int32 val)
	{
	if	(val != cachedIndexOfBitmapBeingDrawn)
		{
		if	(	bitmapInUse[0] != null
			&&	cachedIndexOfBitmapBeingDrawn >= 0
			&&	cachedIndexOfBitmapBeingDrawn <= 14
			)
			{
			UpdateTile();
			}

		// Without tiles any value is stored. With tiles a value outside 0 to 14 makes the second
		// UpdateTile throw after the field has already changed.
		cachedIndexOfBitmapBeingDrawn = val;

		if	(bitmapInUse[0] != null)
			{
			UpdateTile();
			screenWasModifiedCounter = true;

			if	(	nestedVariable == 0
				&&	messagesOn
				&&	PermissionToWork()
				&&	!messageHandler2IsSuspended
				)
				{
				(owner as IPointerHandler).HandlePointer(this, false);
				}
			}

		RefreshAllStoredBitmaps();
		}
	}

/// <summary>
/// change "Location"
/// </summary>
/// <param name="location"></param>
public void SetLocation(Point location)
	{
	this.location = location;

	screenWasModifiedCounter = true;

	if	(	nestedVariable == 0
		&&	messagesOn
		&&	PermissionToWork()
		&&	!messageHandler2IsSuspended
		)
		{
		(owner as IPointerHandler).HandlePointer(this, true);
		}
	}

/// <summary>
/// change "Size"
/// </summary>
/// <param name="size"></param>
public void SetSize(Size size)
	{
	// GetTabIndex and GetBorderWidth return the current width and height, so equal sizes do
	// nothing.
	if	(size.Width != GetTabIndex() || size.Height != GetBorderWidth())
		{
		// The Select/Deselect pair makes the closing Deselect, at nesting zero, the single point
		// where a pending change is flushed and findsJob is resized through OuterBackup.
		Select();
		SetBorderWidth(size.Width);
		SetTabIndex(size.Height);
		Deselect();
		}
	}

public Control GetHostControl()
	{
	return	owner;
	}

/// <summary>
/// Brings findsJob in line with the element size. A missing surface is created filled; a surface
/// that already matches is left alone. On a mismatch without tiles the surface is only resized;
/// with tiles, w3 recomputes the layout size and grid offsets and the in-use tiles are rebuilt to
/// that size before being handed to adu.
/// </summary>
private void OuterBackup()
	{
	int internalWidth = 0;
	int internalHeight = 0;

	if	(findsJob == null)
		{
		findsJob = PixelSurface.CreateFilled(9U, GetTabIndex(), GetBorderWidth(), imageFormat);
		}
	else if	(findsJob.acy() != GetTabIndex() || findsJob.acz() != GetBorderWidth())
			{
			if	(bitmap[0] != null)
				{
				findsJob.ResizeFilled(9U, GetTabIndex(), GetBorderWidth(), imageFormat);

				if	(!bitmap[0].w3	(
										findsJob.acy(),
										findsJob.acz(),
										ref internalWidth,
										ref internalHeight,
										ref column,
										ref columnLeft,
										ref columnRight,
										ref row,
										ref rowUp,
										ref rowMiddle,
										ref rowDown,
										ref rowUpUp,
										false
										)
					)
					{
					throw new InvalidStateFault();
					}

				// Slot 0's identity tells whether the in-use tiles are the originals. If the
				// layout size now differs, each slot receives a resized version: a parked copy
				// refilled with CopyToExact when available, otherwise a new DuplicateKeyed copy.
				if	( (object)bitmapInUse[0] == (object)bitmap[0] )
					{
					if	(	bitmap[0].acy() != internalWidth
						||	bitmap[0].acz() != internalHeight
						)
						{
						for	(	int counter = 0;
									counter < bitmap.Length;
									counter++
								)
							{
							if	(replacementBitmap[counter] != null)
								{
								bitmapInUse[counter] = replacementBitmap[counter];
								replacementBitmap[counter] = null;

								if	(!bitmap[counter].CopyToExact(8U, bitmapInUse[counter] as PixelSurface, internalWidth, internalHeight))
									{
									throw new InvalidStateFault();
									}
								}
							else
								{
								bitmapInUse[counter] = bitmap[counter].DuplicateKeyed(8U, internalWidth, internalHeight);
								if (bitmapInUse[counter] == null) throw new InvalidStateFault();
								}
							}
						}

					findsJob.adu	(
									bitmapInUse[0],
									bitmapInUse[1],
									bitmapInUse[2],
									bitmapInUse[3],
									bitmapInUse[4],
									bitmapInUse[5],
									bitmapInUse[6],
									bitmapInUse[7],
									bitmapInUse[8],
									bitmapInUse[9],
									bitmapInUse[10],
									bitmapInUse[11],
									bitmapInUse[12],
									bitmapInUse[13],
									bitmapInUse[14],
									true,
									imageFormat
									);

					if	(cachedIndexOfBitmapBeingDrawn >= 0 && cachedIndexOfBitmapBeingDrawn <= 14)
						{
						// The new surface has no tile position until the current state is pushed
						// again.
						UpdateTile();
						}

					screenWasModifiedCounter = true;

					if	(	nestedVariable == 0
						&&	messagesOn
						&&	PermissionToWork()
						&&	!messageHandler2IsSuspended
						)
						{
						(owner as IPointerHandler).HandlePointer(this, false);
						}
					}
				else
					{
					// The in-use tiles are already resized copies. If the originals fit the new
					// size exactly, the copies are parked and the slots point back to the
					// originals, which restores the identity tested above; otherwise the originals
					// are copied into the existing copies at the new size.
					if	(	internalWidth	!= bitmapInUse[0].acy()
						||	internalHeight	!= bitmapInUse[0].acz()
						)
						{
						if	(	bitmap[0].acy() == internalWidth
							&& bitmap[0].acz() == internalHeight
							)
							{
							for	(	int counter = 0;
										counter < bitmap.Length;
										counter++
									)
								{
								replacementBitmap[counter] = bitmapInUse[counter];
								bitmapInUse[counter] = bitmap[counter];
								}
							}
						else
							{
							for	(	int counter = 0;
										counter < bitmap.Length;
										counter++
									)
								{
								if	(!bitmap[counter].CopyToExact(8U, bitmapInUse[counter] as PixelSurface, internalWidth, internalHeight))
									{
									throw new InvalidStateFault();
									}
								}
							}
						}

					findsJob.adu	(
									bitmapInUse[0],
									bitmapInUse[1],
									bitmapInUse[2],
									bitmapInUse[3],
									bitmapInUse[4],
									bitmapInUse[5],
									bitmapInUse[6],
									bitmapInUse[7],
									bitmapInUse[8],
									bitmapInUse[9],
									bitmapInUse[10],
									bitmapInUse[11],
									bitmapInUse[12],
									bitmapInUse[13],
									bitmapInUse[14],
									true,
									imageFormat
									);

					if	(cachedIndexOfBitmapBeingDrawn >= 0 && cachedIndexOfBitmapBeingDrawn <= 14)
						{
						UpdateTile();
						}

					screenWasModifiedCounter = true;

					if	(	nestedVariable == 0
						&&	messagesOn
						&&	PermissionToWork()
						&&	!messageHandler2IsSuspended
						)
						{
						(owner as IPointerHandler).HandlePointer(this, false);
						}
					}

				return;
				}
			else
				{
				// Without tiles only the surface is resized; no grid layout is needed.
				findsJob.ResizeFilled(9U, GetTabIndex(), GetBorderWidth(), imageFormat);
				screenWasModifiedCounter = true;

				if	(	nestedVariable == 0
					&&	messagesOn
					&&	PermissionToWork()
					&&	!messageHandler2IsSuspended
					)
					{
					(owner as IPointerHandler).HandlePointer(this, false);
					}
				}
			}
	}

/// <summary>
/// Returns the width, and OuterBackup, SetSize and OuterMouseAt use it as the width.
/// </summary>
public int GetTabIndex()
	{
	return size.Width;
	}

/// <summary>
/// Returns the height, used alongside GetTabIndex as the vertical bound.
/// </summary>
public int GetBorderWidth()
	{
	return size.Height;
	}

/// <summary>
/// Is the layer visible?
/// </summary>
/// <returns></returns>
public Boolean IsPressed()
	{
	return messagesOn;
	}

/// <summary>
/// Make the layer visible.
/// </summary>
public void MakeLayerVisible()
	{
	// Acts only on a real change, so repeated calls send no extra notices.
	if (messagesOn != true)
		{
		messagesOn = true;
		screenWasModifiedCounter = true;

		if	(	nestedVariable == 0
			&&	messagesOn
			&&	PermissionToWork()
			&&	!messageHandler2IsSuspended
			)
			{
			(owner as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

/// <summary>
/// Make the layer invisible.
/// </summary>
public void UpdateState()
	{
	if (messagesOn == true)
		{
		messagesOn			= false;

		screenWasModifiedCounter = true;

		// messagesOn is not tested here because it was just cleared; the owner is still told that
		// the layer went away.
		if	(	nestedVariable == 0
			&&	PermissionToWork()
			&&	!messageHandler2IsSuspended
			)
			{
			(owner as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

/// <summary>
/// Toggle the layer visibility.
/// </summary>
public void Release()
	{
	if	(!messagesOn)
		{
		MakeLayerVisible();
		}
	else
		{
		UpdateState();
		}
	}

/// <summary>
/// Set the layer visibility to a given value
/// </summary>
/// <param name="visible"></param>
public void SetSelected(Boolean visible)
	{
	if (visible)
		{
		MakeLayerVisible();
		}
	else
		{
		UpdateState();
		}
	}

public Boolean IsFocusable()
	{
	// owner must implement IVisualElement: with the as cast, any other owner yields null and the
	// call throws NullReferenceException.
	return (owner as IVisualElement).IsFocusable();
	}

public Boolean PermissionToWork()
	{
	return (owner as IVisualElement).PermissionToWork();
	}

public Boolean IsVisible()
	{
	return shown;
	}

public void Show()
	{
	// Show and Hide flag a change, but the owner is notified only while messagesOn is true.
	if (!shown)
		{
		shown = true;
		screenWasModifiedCounter = true;

		if	(	nestedVariable == 0
			&&	messagesOn
			&&	PermissionToWork()
			&&	!messageHandler2IsSuspended
			)
			{
			(owner as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

public void Hide()
	{
	if (shown)
		{
		shown = false;
		screenWasModifiedCounter = true;

		if	(	nestedVariable == 0
			&&	messagesOn
			&&	PermissionToWork()
			&&	!messageHandler2IsSuspended
			)
			{
			(owner as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

public void Focus()
	{
	if	(!shown)
		{
		Show();
		}
	else
		{
		Hide();
		}
	}

public void SetEnabled(Boolean value)
	{
	if (value)
		{
		Show();
		}
	else
		{
		Hide();
		}
	}

internal Boolean ContainsPoint3(Point point)
	{
	// Rectangle.Contains includes the left and top edges and excludes the right and bottom; for
	// location (10,20) and size 30x40, (10,20) is inside and (40,20) is not.
	if	(	(new Rectangle(location.X, location.Y, size.Width, size.Height)).Contains(point)	)
		{
		if	(IsPressed() && PermissionToWork())
			{
			return true;
			}
		else
			{
			return false;
			}
		}
	else
		{
		return false;
		}
	}

/// <summary>
/// Maps a point relative to the element to a state. Coordinates outside the size raise
/// NullArgumentFault. Columns are tested from columnRight down to column and rows from rowUpUp down
/// to row, so the first offset not above the point wins; this picks the right tile only while the
/// offsets increase in that order. The point must also lie within acy/acz of that tile's origin, so
/// gaps between tiles and points left of column or above row leave the state unchanged.
/// </summary>
private void OuterMouseAt(Int32 pointRelativeToColumn, Int32 pointRelativeToRow)
	{
	if	(pointRelativeToColumn < 0 || pointRelativeToColumn >= GetTabIndex())
		{
		throw new NullArgumentFault();
		}

	if	(pointRelativeToRow < 0 || pointRelativeToRow >= GetBorderWidth())
		{
		throw new NullArgumentFault();
		}

	if (bitmapInUse[0] != null)
		{
		if (pointRelativeToColumn >= columnRight)
			{
			if (pointRelativeToRow >= rowUpUp)
				{
				// Example: columnRight 80, rowUpUp 160, acy() and acz() of 40; point (85,170)
				// passes 85 < 120 and 170 < 200 and selects state 14.
				if (pointRelativeToColumn < (columnRight + bitmapInUse[0].acy()) && pointRelativeToRow < (rowUpUp + bitmapInUse[0].acz()))
					{
					SetState(14);
					}

				return;
				}
			else if (pointRelativeToRow >= rowDown)
				{
				if (pointRelativeToColumn < (columnRight + bitmapInUse[0].acy()) && pointRelativeToRow < (rowDown + bitmapInUse[0].acz()))
					{
					SetState(11);
					}

				return;
				}
			else if (pointRelativeToRow >= rowMiddle)
				{
				if (pointRelativeToColumn < (columnRight + bitmapInUse[0].acy()) && pointRelativeToRow < (rowMiddle + bitmapInUse[0].acz()))
					{
					SetState(8);
					}

				return;
				}
			else if (pointRelativeToRow >= rowUp)
				{
				if (pointRelativeToColumn < (columnRight + bitmapInUse[0].acy()) && pointRelativeToRow < (rowUp + bitmapInUse[0].acz()))
					{
					SetState(5);
					}

				return;
				}
			else if (pointRelativeToRow >= row)
				{
				if (pointRelativeToColumn < (columnRight + bitmapInUse[0].acy()) && pointRelativeToRow < (row + bitmapInUse[0].acz()))
					{
					SetState(2);
					}
				}

			return;
			}
		else if (pointRelativeToColumn >= columnLeft)
			{
			if (pointRelativeToRow >= rowUpUp)
				{
				if (pointRelativeToColumn < (columnLeft + bitmapInUse[0].acy()) && pointRelativeToRow < (rowUpUp + bitmapInUse[0].acz()))
					{
					SetState(13);
					}

				return;
				}
			else if (pointRelativeToRow >= rowDown)
				{
				if (pointRelativeToColumn < (columnLeft + bitmapInUse[0].acy()) && pointRelativeToRow < (rowDown + bitmapInUse[0].acz()))
					{
					SetState(10);
					}

				return;
				}
			else if (pointRelativeToRow >= rowMiddle)
				{
				if (pointRelativeToColumn < (columnLeft + bitmapInUse[0].acy()) && pointRelativeToRow < (rowMiddle + bitmapInUse[0].acz()))
					{
					SetState(7);
					}

				return;
				}
			else if (pointRelativeToRow >= rowUp)
				{
				if (pointRelativeToColumn < (columnLeft + bitmapInUse[0].acy()) && pointRelativeToRow < (rowUp + bitmapInUse[0].acz()))
					{
					SetState(4);
					}

				return;
				}
			else if (pointRelativeToRow >= row)
				{
				if (pointRelativeToColumn < (columnLeft + bitmapInUse[0].acy()) && pointRelativeToRow < (row + bitmapInUse[0].acz()))
					{
					SetState(1);
					}
				}

			return;
			}
		else if (pointRelativeToColumn >= column)
			{
			if (pointRelativeToRow >= rowUpUp)
				{
				if (pointRelativeToColumn < (column + bitmapInUse[0].acy()) && pointRelativeToRow < (rowUpUp + bitmapInUse[0].acz()))
					{
					SetState(12);
					}

				return;
				}
			else if (pointRelativeToRow >= rowDown)
				{
				if (pointRelativeToColumn < (column + bitmapInUse[0].acy()) && pointRelativeToRow < (rowDown + bitmapInUse[0].acz()))
					{
					SetState(9);
					}

				return;
				}
			else if (pointRelativeToRow >= rowMiddle)
				{
				if (pointRelativeToColumn < (column + bitmapInUse[0].acy()) && pointRelativeToRow < (rowMiddle + bitmapInUse[0].acz()))
					{
					SetState(6);
					}

				return;
				}
			else if (pointRelativeToRow >= rowUp)
				{
				if (pointRelativeToColumn < (column + bitmapInUse[0].acy()) && pointRelativeToRow < (rowUp + bitmapInUse[0].acz()))
					{
					SetState(3);
					}

				return;
				}
			else if (pointRelativeToRow >= row)
				{
				if (pointRelativeToColumn < (column + bitmapInUse[0].acy()) && pointRelativeToRow < (row + bitmapInUse[0].acz()))
					{
					SetState(0);
					}
				}
			}
		}
	}

/// <summary>
/// handle a mouse move to a new location
/// </summary>
/// <param name="point"></param>
/// <returns></returns>
public Boolean	ContainsPoint(Point point)
	{
	Int32	value1 = 0;
	Int32	value2 = 0;
	Boolean	mouseWasInMe = false;

	// Returns true for any point in the rectangle while the layer is on and permitted, even when
	// shown, IsFocusable or an open cursor request keeps the point from reaching OuterMouseAt.
	if	(new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
		if	(IsPressed() && PermissionToWork())
			{
			if	(IsVisible() && IsFocusable())
				{
				if	(cursorRequestsCounter == 0 || mouseInMe)
					{
					if	(trackHover && GetHostControl() != null && hoverTracker == null)
						{
						hoverTracker = HoverTracker.M((IVisualElement)owner);
						}

					if	(trackHover)
						{
						HoverTracker.L(owner, ref mouseWasInMe);
						}

					// Converts to element-relative coordinates, which is what OuterMouseAt
					// range-checks against the size.
					value1 = point.X - GetLocation().X;
					value2 = point.Y - GetLocation().Y;

					OuterMouseAt(value1, value2);
					}
				}

			return true;
			}

		return false;
		}
	else
		{
		return false;
		}
	}

/// <summary>
/// handle a mouse click
/// </summary>
/// <param name="point"></param>
/// <returns></returns>
public Boolean	IsPointHit(Point point)
	{
	Int32	value1 = 0;
	Int32	value2 = 0;

	// Same gating and return value as ContainsPoint, without the hover-tracker steps.
	if	(new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
		if	(IsPressed() && PermissionToWork())
			{
			if	(IsVisible() && IsFocusable())
				{
				if	(cursorRequestsCounter == 0 || mouseInMe)
					{
					value1 = point.X - GetLocation().X;
					value2 = point.Y - GetLocation().Y;

					OuterMouseAt(value1, value2);
					}
				}

			return true;
			}

		return false;
		}
	else
		{
		return false;
		}
	}

/// <summary>
/// paint
/// </summary>
/// <param name="g"></param>
/// <param name="targetArea"></param>
public void Paint(Graphics g, Rectangle targetArea)
	{
	// Painting depends on messagesOn, nesting and permission, not on shown; PaintLayer repeats the
	// first three checks.
	if	(	nestedVariable == 0
		&&	IsPressed()
		&&	PermissionToWork()
		&&	targetArea.IntersectsWith
				(
				new Rectangle
						(
						new Point(location.X, location.Y),
						size
						)
				)
		)
		{
		PaintLayer(g, targetArea);
		}
	}

/// <summary>
/// paint
/// </summary>
/// <param name="g"></param>
/// <param name="targetArea"></param>
private void PaintLayer(Graphics g, Rectangle targetArea)
	{
	if	(nestedVariable == 0 && IsPressed() && PermissionToWork())
		{
		// The pending flag is cleared before drawing, and also when g is null.
		screenWasModifiedCounter = false;

		if (g != null)
			{
			findsJob.x4	(
						g,
						GetLocation().X,
						GetLocation().Y
						);
			}
		}
	}

/// <summary>
/// Validates a caller's tile set and hands ApplyTiles a private copy; the caller keeps its own
/// bitmaps. A set of the wrong length raises NullArgumentFault. A null set, a null entry, or an
/// entry whose acy/acz differs from entry 0 clears the current tiles if any exist. A set whose
/// entries all match the current tiles by aee returns without change.
/// </summary>
internal void SetTiles(IBitmap[] replacement)
	{
	IBitmap[]	inUse = null;
	Boolean	seams = false;
	Boolean	no = true;

	if	(replacement != null)
		{
		if	(replacement.Length != bitmap.Length)
			{
			throw new NullArgumentFault();
			}

		seams = false;

		for	(	int counter = 0;
					counter < bitmap.Length;
					counter++
				)
			{
			if	(replacement[counter] == null)
				{
				seams = true;
				break;
				}

			if	(counter > 0)
				{
				if	(	(	replacement[0].acy()
							!= replacement[counter].acy()
						)
					||	(	replacement[0].acz()
							!= replacement[counter].acz()
						)
					)
					{
					seams = true;
					break;
					}
				}
			}
		}
	else
		{
		seams = true;
		}

	if	(seams)
		{
		if	(bitmap[0] != null)
			{
			ApplyTiles(null);
			}

		return;
		}

	if	(bitmap[0] != null)
		{
		no = true;

		for	(	int counter = 0;
					counter < bitmap.Length;
					counter++
				)
			{
			if	(!bitmap[counter].aee(replacement[counter]))
				{
				no = false;
				break;
				}
			}

		if	(no)
			{
			return;
			}

		inUse = new IBitmap[bitmap.Length];

		for	(	int counter = 0;
					counter < bitmap.Length;
					counter++
				)
			{
			// When a clone comes back null, the clones made so far are disposed and ApplyTiles
			// receives null, which clears the tiles rather than applying a partial set.
			inUse[counter] = replacement[counter].CloneWithKeyed(8U);

			if	(inUse[counter] == null)
				{
				for	(	int counter2 = 0;
							counter2 < counter;
							counter2++
						)
					{
					inUse[counter2].Dispose();
					inUse[counter2] = null;
					}

				inUse = null;
				break;
				}
			}

		ApplyTiles(inUse);
		return;
		}

	// No tiles yet, so the comparison with the current set is skipped and every entry is cloned.
	inUse = new IBitmap[bitmap.Length];

	for	(	int counter = 0;
				counter < bitmap.Length;
				counter++
			)
		{
		inUse[counter] = replacement[counter].CloneWithKeyed(8U);

		if	(inUse[counter] == null)
			{
			for	(	int counter2 = 0;
						counter2 < counter;
						counter2++
					)
				{
				inUse[counter2].Dispose();
				inUse[counter2] = null;
				}

			inUse = null;
			break;
			}
		}

	ApplyTiles(inUse);
	}

/// <summary>
/// Takes ownership of replacement and disposes whatever it does not keep. An invalid set (null
/// entry, or acy/acz differing from entry 0) is disposed and treated as null, which clears the
/// tiles. findsJob is created first if missing, because the later adu, c3 and aea calls need it.
/// </summary>
internal void ApplyTiles(IBitmap[] replacement)
	{
	Int32	internalWidth = 0;
	Int32	internalHeight = 0;
	Boolean	assign = false;
	Boolean	no = false;
	Boolean	seams = true;
	Boolean expand = false;

	if	(replacement != null)
		{
		if	(replacement.Length != bitmap.Length)
			{
			throw new NullArgumentFault();
			}

		no = false;

		for	(	int counter = 0;
					counter < bitmap.Length;
					counter++
				)
			{
			if	(replacement[counter] == null)
				{
				no = true;
				break;
				}

			if	(counter > 0)
				{
				if	(	replacement[0].acy()
							!= replacement[counter].acy()
						||	replacement[0].acz()
							!= replacement[counter].acz()
					)
					{
					no = true;
					break;
					}
				}
			}

		if	(no)
			{
			for	(	int counter = 0;
						counter < bitmap.Length;
						counter++
					)
				{
				if	(replacement[counter] != null)
					{
					replacement[counter].Dispose();
					replacement[counter] = null;
					}
				}
			}
		}
	else
		{
		no = true;
		}

	if	(findsJob == null)
		{
		OuterBackup();
		}

	if	(bitmap[0] != null)
		{
		assign = true;

		if	(!no)
			{
			seams = true;

			for	(	int counter = 0;
						counter < bitmap.Length;
						counter++
					)
				{
				// An entry that matches the current tile by aee is disposed and the old tile kept;
				// expand records that some slots stay. If every entry matched, seams stays true
				// and the method returns.
				if	(!bitmap[counter].aee(replacement[counter]))
					{
					seams = false;
					}
				else
					{
					replacement[counter].Dispose();
					replacement[counter] = null;
					expand = true;
					}
				}

			if	(seams)
				{
				return;
				}
			}

		if	(!expand)
			{
			// A full replacement with the same acy/acz as the current originals reuses the grid:
			// the layout size is read from bitmapInUse[0] before the loop below clears that slot,
			// and w3 is skipped.
			if	(	!no
					&& bitmap[0].acy() == replacement[0].acy()
					&& bitmap[0].acz() == replacement[0].acz()
				)
				{
				expand = true;
				internalWidth = bitmapInUse[0].acy();
				internalHeight = bitmapInUse[0].acz();
				}

			for	(	int counter = 0;
						counter < bitmap.Length;
						counter++
					)
				{
				// In-use copies are parked for reuse instead of being disposed; originals are
				// always disposed. On the clearing path every slot is released here.
				if	((object)bitmapInUse[counter] == (object)bitmap[counter])
					{
					bitmapInUse[counter] = null;
					}
				else
					{
					replacementBitmap[counter] = bitmapInUse[counter];
					bitmapInUse[counter] = null;
					}

				bitmap[counter].Dispose();
				bitmap[counter] = null;
				}
			}
		else
			{
			// Partial replacement: the layout size must be read before any slot is cleared, and
			// only slots that received a new entry release their old tiles.
			internalWidth	= bitmapInUse[0].acy();
			internalHeight	= bitmapInUse[0].acz();

			for	(	int counter = 0;
						counter < bitmap.Length;
						counter++
					)
				{
				if	(replacement[counter] != null)
					{
					if	((object)bitmapInUse[counter] == (object)bitmap[counter])
						{
						bitmapInUse[counter] = null;
						}
					else
						{
						replacementBitmap[counter] = bitmapInUse[counter];
						bitmapInUse[counter] = null;
						}

					bitmap[counter].Dispose();
					bitmap[counter] = null;
					}
				}
			}
		}
	else
		{
		if	(no)
			{
			return;
			}
		else
			{
			assign = false;
			}
		}

	if	(!no)
		{
		// w3 recalculates the layout size and grid offsets only when the previous grid could not
		// be reused.
		if		(	!expand
				&&	!replacement[0].w3
					(
					findsJob.acy(),
					findsJob.acz(),
					ref	internalWidth,
					ref	internalHeight,
					ref	column,
					ref	columnLeft,
					ref	columnRight,
					ref	row,
					ref	rowUp,
					ref	rowMiddle,
					ref	rowDown,
					ref	rowUpUp,
					false
					)
				)
			{
			throw new InvalidStateFault();
			}

		for	(	int counter = 0;
					counter < bitmap.Length;
					counter++
				)
			{
			if	(replacement[counter] != null)
				{
				bitmap[counter] = replacement[counter];
				replacement[counter] = null;

				// Each new tile is used directly when it already has the layout size, otherwise a
				// parked copy is refilled, otherwise a new resized duplicate is made; both failure
				// paths throw InvalidStateFault.
				if	(	bitmap[counter].acy() == internalWidth
					&&	bitmap[counter].acz() == internalHeight
					)
					{
					bitmapInUse[counter] = bitmap[counter];
					}
				else if	(replacementBitmap[counter] != null)
					{
					bitmapInUse[counter] = replacementBitmap[counter];
					replacementBitmap[counter] = null;

					if	(	!bitmap[counter].CopyToExact
								(
								8U,
								bitmapInUse[counter] as PixelSurface,
								internalWidth,
								internalHeight
								)
						)
						{
						throw new InvalidStateFault();
						}
					}
				else
					{
					bitmapInUse[counter] = bitmap[counter].DuplicateKeyed(8U, internalWidth, internalHeight);
					if (bitmapInUse[counter] == null) throw new InvalidStateFault();
					}
				}
			}

		// adu receives true only when tiles existed before and the grid was recomputed; a first
		// assignment or a reused grid passes false.
		if	(assign && !expand)
			{
			findsJob.adu	(
							bitmapInUse[0],
							bitmapInUse[1],
							bitmapInUse[2],
							bitmapInUse[3],
							bitmapInUse[4],
							bitmapInUse[5],
							bitmapInUse[6],
							bitmapInUse[7],
							bitmapInUse[8],
							bitmapInUse[9],
							bitmapInUse[10],
							bitmapInUse[11],
							bitmapInUse[12],
							bitmapInUse[13],
							bitmapInUse[14],
							true,
							imageFormat
							);
			}
		else
			{
			findsJob.adu	(
							bitmapInUse[0],
							bitmapInUse[1],
							bitmapInUse[2],
							bitmapInUse[3],
							bitmapInUse[4],
							bitmapInUse[5],
							bitmapInUse[6],
							bitmapInUse[7],
							bitmapInUse[8],
							bitmapInUse[9],
							bitmapInUse[10],
							bitmapInUse[11],
							bitmapInUse[12],
							bitmapInUse[13],
							bitmapInUse[14],
							false,
							imageFormat
							);
			}

		if	(cachedIndexOfBitmapBeingDrawn >= 0 && cachedIndexOfBitmapBeingDrawn <= 14)
			{
			UpdateTile();
			}

		screenWasModifiedCounter = true;

		if	(	nestedVariable == 0
			&&	messagesOn
			&&	PermissionToWork()
			&&	!messageHandler2IsSuspended
			)
			{
			(owner as IPointerHandler).HandlePointer(this, false);
			}

		return;
		}

	// Clearing path: the surface is refilled at the element size with no tiles.
	findsJob.aea(GetTabIndex(), GetBorderWidth(), true, imageFormat);

	screenWasModifiedCounter = true;

	if	(	nestedVariable == 0
		&&	messagesOn
		&&	PermissionToWork()
		&&	!messageHandler2IsSuspended
		)
		{
		(owner as IPointerHandler).HandlePointer(this, false);
		}
	}

internal Boolean HasTiles()
	{
	// Slot 0 alone marks whether tiles are present; SetTiles and ApplyTiles keep all slots filled
	// or all empty.
	if	(bitmap[0] != null)
		{
		return true;
		}
	else
		{
		return false;
		}
	}

public void Select()
	{
	// Each Select must be paired with a Deselect; while the depth is above zero, painting and
	// owner notices are held.
	nestedVariable++;
	}

public void Deselect()
	{
	nestedVariable--;

	// The counter has already been lowered when this throws, so an extra Deselect leaves it at -1.
	if	(nestedVariable < 0 ) throw new InvalidStateFault();

	if	(	nestedVariable == 0
		&&	screenWasModifiedCounter
		&&	!messageHandler2IsSuspended
		)
		{
		// A surface that is missing or sized differently is rebuilt by OuterBackup, whose resize
		// paths send their own notice, so this path returns without notifying again.
		if	(	findsJob == null
			||	findsJob.acy() != GetTabIndex()
			||	findsJob.acz() != GetBorderWidth()
			)
			{
			OuterBackup();
			return;
			}

		if	(	messagesOn
			&&	PermissionToWork()
			)
			{
			(owner as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

public void SetParent(IVisualElement parent)
	{
	// Always throws, so a CanvasElement cannot be given a parent this way.
	throw new InvalidStateFault();
	}

/// <summary>
/// The color is ignored.
/// </summary>
public void SetBackColor(Color color)
	{
	}

public int GetNestingLevel()
	{
	return nestedVariable;
	}

public bool IsDragging()
	{
	// True only when the location is exactly (0,0); IsEnabled below applies the same test.
	if	(GetLocation().X == 0)
		{
		if	(GetLocation().Y == 0)
			{
			return true;
			}
		}

	return false;
	}

public bool IsEnabled()
	{
	if	(GetLocation().X == 0)
		{
		if	(GetLocation().Y == 0)
			{
			return true;
			}
		}

	return false;
	}

public void BringToFront()
	{
	cursorRequestsCounter++;

	// Only the first open request saves the current cursor and switches to CursorCatalog.eaw;
	// nested calls just count.
	if	(cursorRequestsCounter == 1)
		{
		rbPreviousCursor = cursorToUse;
		cursorToUse = CursorCatalog.eaw;
		}
	}

public void SendToBack()
	{
	cursorRequestsCounter--;

	// The counter has already been lowered when this throws, so an unmatched call leaves it
	// negative.
	if	(cursorRequestsCounter < 0 ) throw new InvalidStateFault();

	if	(cursorRequestsCounter == 0)
		{
		cursorToUse = rbPreviousCursor;
		}
	}

public Cursor GetCursor() // Return the cursor that this object wants to be displayed at this moment.
	{
	// While the request cursor is active, callers see the saved cursor instead.
	if	(cursorToUse == CursorCatalog.eaw)
		{
		return rbPreviousCursor;
		}
	else
		{
		return cursorToUse;
		}
	}

public void SetCursor(Cursor value)
	{
	// null and CursorCatalog.eaw are both rejected, since eaw is reserved for open requests.
	if	(value == null) throw new NullArgumentFault();
	if	(value == CursorCatalog.eaw) throw new NullArgumentFault();

	// During an open request the new value replaces the saved cursor, so SendToBack restores it
	// when the count reaches zero.
	if	(cursorToUse == CursorCatalog.eaw)
		{
		rbPreviousCursor = value;
		}
	else
		{
		cursorToUse = value;
		}
	}

public int GetDepth() // Return answer to the question: how many times (at this moment) does the object want to change the cursor?
	{
	return cursorRequestsCounter;
	}
}
