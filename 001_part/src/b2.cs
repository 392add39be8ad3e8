/*
 * Provides a linked queue of PixelSurface items that adds and removes through one compare-and-set
 * helper guarded by a shared spin lock. It also has branchless kernels that fill a uint pixel
 * buffer column by column from two sources, and mode switches that send work to helper methods.
 * The last group scans 24-bit RGB colours with a pooled bit set, to count, cap or list the
 * distinct colours. Callers pass raw pointers sized width*height. Range errors raise
 * NullArgumentFault just as null pointers do.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.Win32;

/// <summary>
/// A first-in, first-out chain with a sentinel head and a count kept apart from the links. The
/// count is raised before new nodes are linked, so it can briefly run ahead of what a reader can
/// reach.
/// </summary>
internal sealed class  LockFreeBag
{
/// <summary>
/// Changed only by Interlocked.CompareExchange retry loops. A reader that finds no node but a
/// nonzero count waits, because an add is still between its count update and its link.
/// </summary>
private int count=0;
/// <summary>
/// Always points at a sentinel. The first real item is head.Next, and a dequeued node becomes the
/// next sentinel.
/// </summary>
private Entry head=null;
/// <summary>
/// May lag behind the true last node. Every user walks Next from here and pushes tail forward
/// before relying on it.
/// </summary>
private Entry tail=null;
/// <summary>
/// The bag starts with one empty sentinel that both ends share, so head.Next == null means there is
/// nothing to take.
/// </summary>
public LockFreeBag(	)	{ head=new Entry(null);
tail=head;	}
/// <summary>
/// Compare-and-set under the static lock: writes value only if location still holds comparand, by
/// reference identity. It always returns the prior content, so a result equal to comparand means
/// the write happened.
/// </summary>
private static Entry Exchange(ref Entry location, Entry value, Entry comparand)
{int token=0;Entry original=null;
try{ spinLock.Acquire(ref token);original=location;
if ((object)location==(object)comparand){ location=value;	}
}finally{ spinLock.Release(token);	}return original;	}
/// <summary>
/// Returns 0 for a null item and leaves wasEmpty untouched. Otherwise it returns 1 and sets
/// wasEmpty from the count seen just before this add raised it.
/// </summary>
public int Add(PixelSurface item, ref bool wasEmpty)
{Entry node=null;Entry last=null;Entry next=null;
SpinBackoff backoff=null;int updated=0;int previous=0;int observed=0;
if (item==null){ return 0;	}node=new Entry(item);
while (true){ previous=count;updated=previous + 1;
observed=Interlocked.CompareExchange(ref count, updated, previous);
if (observed==previous){ break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
while (true){ last=tail;next=last.Next;
// Moves tail to the real end first, so the link attempt below targets a node whose Next is still
// null.
while (next!=null){ Exchange(ref tail, next, last);last=tail;next=last.Next;	}
// Links only if last.Next is still null. If another adder won, it backs off and retries from the
// new tail.
if (Exchange(ref last.Next, node, null)==null){ 
// wasEmpty uses the count before the increment. For example, previous 0 gives true even if a Take
// has since run.
if (previous==0){ wasEmpty=true;break;	}wasEmpty=false;break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
// Losing this swing does no harm, because the next caller advances tail through the Next links
// anyway.
Exchange(ref tail, node, last);return 1;	}
/// <summary>
/// Links copies nodes that all hold the same item with one link attempt. Returns copies, or 0 when
/// item is null or copies &lt; 1.
/// </summary>
public int AddCopies(PixelSurface item, int copies, ref bool wasEmpty)
{Entry first=null;Entry chainEnd=null;Entry node=null;Entry last=null;Entry next=null;
SpinBackoff backoff=null;int updated=0;int previous=0;int observed=0;
if (item==null){ return 0;	}if (copies<1){ return 0;	}
first=new Entry(item);chainEnd=first;
// The chain is private until the link below, so plain Next writes are enough here.
for (int n=1;n < copies;n++){ node=new Entry(item);chainEnd.Next=node;chainEnd=node;	}
while (true){ previous=count;updated=previous + copies;
observed=Interlocked.CompareExchange(ref count, updated, previous);
if (observed==previous){ break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
while (true){ last=tail;next=last.Next;
while (next!=null){ Exchange(ref tail, next, last);last=tail;next=last.Next;	}
if (Exchange(ref last.Next, first, null)==null){ 
if (previous==0){ wasEmpty=true;break;	}wasEmpty=false;break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
Exchange(ref tail, chainEnd, last);return copies;	}
/// <summary>
/// Skips null elements. If items is {a, null, b} it links two nodes and returns 2. A null or
/// all-null array returns 0 and leaves wasEmpty unset.
/// </summary>
public int AddRange(PixelSurface[] items, ref bool wasEmpty)
{Entry first=null;Entry chainEnd=null;Entry node=null;Entry last=null;Entry next=null;
PixelSurface[] present=null;int presentCount=0;int length=0;int filled=0;
SpinBackoff backoff=null;int updated=0;int previous=0;int observed=0;
if (items==null){ return 0;	}length=items.Length;
if (length==0){ return 0;	}
for (int n=0;n < length;n++){ if (items[n]!=null){ presentCount=presentCount + 1;	}	}
if (presentCount==0){ return 0;	}
// Reuses the caller's array when it holds no nulls. The entries are read only once to build nodes.
if (presentCount==length){ present=items;	}else{ present=new PixelSurface[presentCount];
for (int n=0;n < length;n++){ if (items[n]!=null){ present[filled]=items[n];filled=filled + 1;	}	}	}
first=new Entry(present[0]);chainEnd=first;
for (int n=1;n < presentCount;n++){ node=new Entry(present[n]);chainEnd.Next=node;chainEnd=node;	}
while (true){ previous=count;updated=previous + presentCount;
observed=Interlocked.CompareExchange(ref count, updated, previous);
if (observed==previous){ break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
while (true){ last=tail;next=last.Next;
while (next!=null){ Exchange(ref tail, next, last);last=tail;next=last.Next;	}
if (Exchange(ref last.Next, first, null)==null){ 
if (previous==0){ wasEmpty=true;break;	}wasEmpty=false;break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
Exchange(ref tail, chainEnd, last);return presentCount;	}
/// <summary>
/// Removes and returns the oldest item, or null once both the chain and the count are empty.
/// </summary>
public PixelSurface Take(	)
{Entry first=null;Entry next=null;SpinBackoff backoff=null;
int updated=0;int previous=0;int observed=0;
while (true){ first=head;next=first.Next;
if (next==null){ 
// No node is linked but the count is nonzero: an add is in flight, so it spins instead of
// reporting empty.
if (count!=0){ if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();continue;	}
return null;	}
// Only the caller whose swing of head succeeds owns next. Its value is returned, and next stays on
// as the new sentinel.
if ((object)Exchange(ref head, next, first)==(object)first){ 
while (true){ previous=count;updated=previous - 1;
observed=Interlocked.CompareExchange(ref count, updated, previous);
if (observed==previous){ break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
return next.Value;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}	}
/// <summary>
/// Takes every linked item in order by moving head straight to the current last node. Returns null
/// when empty.
/// </summary>
public PixelSurface[] TakeAll(	)
{Entry first=null;Entry last=null;Entry next=null;Entry node=null;
PixelSurface[] items=null;SpinBackoff backoff=null;
int taken=0;int updated=0;int previous=0;int observed=0;
while (true){ first=head;last=tail;next=last.Next;
while (next!=null){ Exchange(ref tail, next, last);last=tail;next=last.Next;	}
// After the swing, the nodes from first.Next through last belong only to this caller. The walk
// counts them; last.Value is included, and last becomes the sentinel.
if ((object)Exchange(ref head, last, first)==(object)first){ node=first;
while ((object)node!=(object)last){ taken=taken + 1;node=node.Next;	}
// A zero count here means head == tail with nothing linked. The swing changed nothing, so it can
// retry or return null.
if (taken==0){ 
if (count!=0){ if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();continue;	}
return null;	}
while (true){ previous=count;updated=previous - taken;
observed=Interlocked.CompareExchange(ref count, updated, previous);
if (observed==previous){ break;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}
items=new PixelSurface[taken];node=first.Next;
for (int n=0;n < taken;n++){ items[n]=node.Value;node=node.Next;	}
return items;	}
if (backoff==null){ backoff=new SpinBackoff();	}backoff.eai();	}	}
/// <summary>
/// Reads the front item without removing it or touching the count. The result may already be taken
/// by the time it is used.
/// </summary>
public PixelSurface Peek(	)
{Entry first=null;Entry next=null;
first=head;next=first.Next;
if (next!=null){ return next.Value;	}return null;	}
/// <summary>
/// Pushes tail to the real end, then returns its value. If the end is still the sentinel, the bag
/// is empty and it returns null.
/// </summary>
public PixelSurface PeekLast(	)
{Entry last=null;Entry next=null;
last=tail;next=last.Next;
while (next!=null){ Exchange(ref tail, next, last);last=tail;next=last.Next;	}
if ((object)last==(object)head){ return null;	}return last.Value;	}
public sealed override string ToString(	)	{ return string.Empty;	}
/// <summary>
/// Static, so every bag instance serialises its Exchange calls on this one lock.
/// </summary>
private static SpinLock spinLock=new SpinLock();
/// <summary>
/// A list node. Value is fixed at creation, and Next is written directly only while building an
/// unpublished chain and through Exchange afterwards.
/// </summary>
private class Entry
{
internal readonly PixelSurface Value=null;
internal Entry Next=null;
public Entry(PixelSurface value)	{ Value=value;	}
}
}// End of class LockFreeBag

/// <summary>
/// Fills a destination buffer row by row, taking each element from one of two equal-sized sources
/// based on its column, without branching.
/// </summary>
internal  class  BitMatrixKernels
{
/// <summary>
/// Columns below width/2 come from first and the rest from second. Width 1 is rejected because its
/// half would be 0.
/// </summary>
internal static unsafe void SelectRows(int width, int height, uint* destination, uint* first, uint* second)	{	int total, mask, column=0, half;	uint value;
uint* output=null;uint* firstPtr=null;uint* secondPtr=null;
if ((IntPtr)destination==IntPtr.Zero){ 
 throw	new  NullArgumentFault (	);	}if ((IntPtr)first==IntPtr.Zero){ 
 throw	new  NullArgumentFault (	);	}if ((IntPtr)second==IntPtr.Zero){ 
 throw	new  NullArgumentFault (	);	}if (width<1){ 
 throw	new  NullArgumentFault (	);	}if (height<1){ 
 throw	new  NullArgumentFault (	);	}if (width==1){ 
 throw	new  NullArgumentFault (	);	}total=width*	height;output=destination;
// (column - half) >> 31 is all ones when column < half and zero otherwise, which picks first or
// second. For width 5, half is 2: columns 0–1 come from first and 2–4 from second. The second mask
// resets column to 0 when it reaches width.
firstPtr=first;secondPtr=second;half=width>>1;for(int i=0;i < total;i++){ mask=column-half>>31;value=(uint)~mask&*secondPtr|(uint) mask&*	firstPtr;column=(column+1);
*output=value;mask=column-width>>31;column=mask &column;output=output + 1;
firstPtr=firstPtr + 1;secondPtr=secondPtr + 1;	}	}internal static unsafe void ShiftRowsWithFill(int width, int height, uint* destination, uint* first, uint* second, uint shift)	{
	// Same selection as SelectRows, but the boundary is shift. Columns below shift come from
	// first, the rest from second, and no data is moved sideways.
	int total, mask, column=0, offset;uint value;
uint* output=null;uint* secondPtr=null;uint* firstPtr=null;
if ((IntPtr)destination==IntPtr.Zero){ 
 throw	new  NullArgumentFault (	);	}if ((IntPtr)first==IntPtr.Zero){ 
 throw	new  NullArgumentFault (	);	}if ((IntPtr)second==IntPtr.Zero){ 
 throw	new  NullArgumentFault (	);	}if (width<1){ 
 throw	new  NullArgumentFault (	);	}if (height<1){ 
 // shift must be below width. With width 1 only shift 0 passes, and that takes the plain copy
 // path.
 throw	new  NullArgumentFault (	);	}if (shift>=width	){ 
 throw	new  NullArgumentFault (	);	}total=width	*height;offset=(int)shift;
// A boundary of 0 takes every element from second, so it becomes a straight copy.
if (offset==0){ 
 output=destination;    secondPtr=second;    firstPtr=first;
for (int i=0;i < total;i++){ 
 *	output=*secondPtr;	output=output + 1;	secondPtr=secondPtr + 1;	firstPtr=firstPtr + 1;	}return;	}output=destination;
firstPtr=first;secondPtr=second;
for (int i=0;i < total;i++){ 
 mask=column-offset>>31;value=(uint)~mask&*secondPtr|(uint) mask&*firstPtr;column=(column+1);
*output=value;mask=column-width>>31;column=mask &column;output=output + 1;
firstPtr=firstPtr + 1;    secondPtr=secondPtr + 1;	}	}public BitMatrixKernels(	)	{;	}}// End of class BitMatrixKernels

internal  class  BufferLimits
{
public const int MaxBlockSize =1024;
public BufferLimits(	)	{;	}}// End of class BufferLimits

internal  partial class  KernelDispatch
{
/// <summary>
/// MaxDoubleOffset equals MaskLow + MaskHigh, 4095 + 4095.
/// </summary>
public const int MaskLow =4095;
public const int MaskHigh =4095;
public const int MaxDoubleOffset =8190;
/// <summary>
/// Modes 0 and 1 go to the same routine. Mode 2 calls a routine that takes no offsets. Any other
/// mode throws before the switch, so the default case cannot be reached.
/// </summary>
internal static unsafe void ExecuteEncode(int mode, int width, int height, uint* pixels, int offsetX, int offsetY, int level)	{	if((mode<0) ||(mode>2)){ 
 throw	new    NullArgumentFault (	);}
int selected=mode;switch(selected){ 
	case 0: 
	qk(width,height,pixels,offsetX,offsetY,level);
	return;case 1: 
	qk(width,height,pixels,offsetX,offsetY,level);
	return;case 2: 
	ql(width,height,pixels,level);
	return;default:

	throw new InvalidStateFault(); 
}

}
/// <summary>
/// Same mode rule as ExecuteEncode, routed to qn, or to qo for mode 2 without offsets.
/// </summary>
internal static unsafe void ExecuteDecode(int mode, int width, int height, uint* pixels, int offsetX, int offsetY, int level)	{
	if((mode<0) ||(mode>2)){ 
 throw	new    NullArgumentFault (	);}int selected=mode;
switch(selected){ 
	case 0: 
	qn(width,height,pixels,offsetX,offsetY,level);
	return;case 1: 
	qn(width,height,pixels,offsetX,offsetY,level);
	return;case 2: 
	qo(width,height,pixels,level);
	return;default:
	throw new InvalidStateFault(); 
}	}internal static unsafe void ExecuteUpdate(int mode, int width, int height, uint* pixels, int offsetX, int offsetY, int level)	{	if((mode<0) ||(mode>2)){throw	new   NullArgumentFault (	);}int selected=mode;
// Modes 0 and 1 call qq with the offsets. Mode 2 calls qr with only the level.
switch(selected){ 
	case 0: 
	qq(width,height,pixels,offsetX,offsetY,level);
	return;case 1: 
	qq(width,height,pixels,offsetX,offsetY,level);
	return;case 2: 
	qr(width,height,pixels,level);
	return;default:
	throw new InvalidStateFault(); 
}

}
/// <summary>
/// Modes 0 and 1 pass the region and anchor through. Mode 2 passes only the three values and drops
/// the region and anchor.
/// </summary>
internal static unsafe void ExecuteCombined(int mode, int width, int height, uint* pixels, int regionLeft, int regionTop, int regionRight, int regionBottom, int anchorX, int anchorY, int valueA, int valueB, int valueC)	{	if((mode<0) ||(mode>2)){ throw	new  NullArgumentFault (	);
}int selected=mode;switch(selected){ 
	case 0: 
	KernelDispatch.a( width,height,pixels,regionLeft,regionTop,regionRight,regionBottom,anchorX,anchorY,valueA,valueB,valueC);	return;case 1: 
	KernelDispatch.a( width,height,pixels,regionLeft,regionTop,regionRight,regionBottom,anchorX,anchorY,valueA,valueB,valueC);	return;case 2: 
	KernelDispatch.b( width,height,pixels,valueA,valueB,valueC);	return;default: throw new InvalidStateFault(); }	}public KernelDispatch(	)	{;	}}// End of class KernelDispatch

internal  partial class  BitmapOps
{

/// <summary>
/// Reports whether the buffer holds more than 256 distinct RGB colours. It stops at the first new
/// colour past 256, so a true result leaves distinct at 257, and a false result leaves it at the
/// exact count.
/// </summary>
internal static unsafe bool ExceedsLimit(int width, int height, uint* pixels, ref int distinct)
{int word, bit, total;
uint* cursor=null;uint* seen=null;
PooledBuffer buffer=null;System.Exception fault=null;
if ((IntPtr)pixels==IntPtr.Zero){ 
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 // The rented buffer is used as a bit set with one bit per 24-bit colour, so it must hold 2^24
 // bits. No bits are cleared here, so the count relies on the rented buffer starting clear.
 throw	new   NullArgumentFault (	);	}buffer=ColorLookupTables.RentLargeBuffer();if(buffer==null){throw	new	 InvalidStateFault (	);	}try{ 
 seen=(uint*)buffer.dataPointer; cursor=pixels;total=( width*height	);distinct=0;
// The alpha byte is masked off, so 0xFF102030 and 0x00102030 count as one colour. For 0x000045,
// word = 0x45 >> 5 = 2 and bit = 0x45 & 31 = 5.
for (int index=0;index < total;index++)
{ word=((int)(*cursor) &16777215) >>5; bit=(int)(*cursor) &31;
if ((seen[word] &(1<<bit))==0)
{ distinct=distinct +1;
// The buffer is returned and the local nulled before the early return, so the catch path cannot
// return it twice.
if (distinct>256)
{ ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;return true;
}seen[word]|=(uint)(1<<bit);
}cursor=cursor + 1;
}ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;return false;
}catch (System.Exception error){fault=new ObjectFault (error);
// The buffer goes back to the pool before the wrapped ObjectFault is rethrown.
if (buffer!=null){ 
 ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;	}throw	fault;	}	}internal static unsafe bool ExceedsLimitCount(int width, int height, uint* pixels, int limit, ref int distinct)
{int word, bit, total;
// Like ExceedsLimit, but with a caller limit of at least 1. It returns true with distinct == limit
// + 1 as soon as the limit is passed.
uint* cursor=null;uint* seen=null;
PooledBuffer buffer=null;System.Exception fault=null;
if ((IntPtr)pixels==IntPtr.Zero){ 
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);	}if (limit<1){ 
 throw	new   NullArgumentFault (	);	}
buffer=ColorLookupTables.RentLargeBuffer();if(buffer==null){throw	new	 InvalidStateFault (	);	}
try{seen=(uint*)buffer.dataPointer;cursor=pixels;
total=(width*height);distinct=0;for(int index=0;index<total;index++){ 
 word=((int)(*cursor) &16777215) >>5;bit=(int)(*cursor) &31;if ((seen[word] &(1<<bit))==0){
distinct=distinct + 1;if (distinct>limit){ ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;return true;
}seen[word]|=(uint)(1<<bit);
}cursor=cursor + 1;
}ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;return false;
}catch (System.Exception error){fault=new ObjectFault (error);if (buffer!=null){
 ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;	}throw	fault;	}	}internal static unsafe int CountDistinct(int width, int height, uint* pixels)
{int word, bit, total, distinct=0;
uint* cursor=null;uint* seen=null;
PooledBuffer buffer=null;System.Exception fault=null;
if ((IntPtr)pixels==IntPtr.Zero){ 
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);	}
buffer=ColorLookupTables.RentLargeBuffer();if(buffer==null){throw	new	 InvalidStateFault (	);	}
try{ seen=(uint*)buffer.dataPointer;cursor=pixels;total=(width*height);
for (int index=0;index<total;index++)
{word=((int)(*cursor) &16777215) >>5;bit=(int)(*cursor) &31;
if ((seen[word] &(1<<bit))==0){
distinct=distinct +1;
seen[word]|=(uint)(1<<bit);}cursor=cursor + 1;
}ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;return distinct;
}catch (System.Exception error){ fault=new ObjectFault (error);if (buffer!=null){
 ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;	}throw	fault;	}	}internal static unsafe int CountAndExpandDistinct(int width, int height, uint* pixels)
{int word, bit, total, distinct=0, written=0;uint* cursor=null;uint* seen=null;
// Counts the distinct RGB colours, then overwrites the start of pixels with each distinct colour
// in ascending order, made fully opaque. Elements past that count keep their old values.
PooledBuffer buffer=null;System.Exception fault=null;
if ((IntPtr)pixels==IntPtr.Zero){ 
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);	}buffer=ColorLookupTables.RentLargeBuffer();
if (buffer==null){ throw	new	 InvalidStateFault (	);	}
try{seen=(uint*)buffer.dataPointer;cursor=pixels;total=(width*height);
for(int index=0;index<total;index++){word=((int)(*cursor) &16777215) >>5;bit=(int)(*cursor) &31;
if ((seen[word] &(1<<bit))==0){
distinct=distinct +1;seen[word]|=(uint)(1<<bit);
}cursor=cursor + 1 ;}cursor=pixels;for(int color=0;color<16777216;color=color + 1) { 
// The second pass visits all 16,777,216 colours whatever the image size. It writes at most
// distinct values, which is never more than width*height, so the writes stay inside the buffer.
word=color>>5;bit=color&31;
// For {0x00000005, 0xFF000002, 0x12000005}, distinct is 2 and the buffer becomes {0xFF000002,
// 0xFF000005, 0x12000005}.
if ((seen[word] &(1<<bit))!=0){cursor[written]=( uint)color|4278190080u ;
written=written +1;}}ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;return distinct;
}catch (System.Exception error){ fault=new ObjectFault (error);if (buffer!=null){
 ColorLookupTables.ReturnLargeBuffer(buffer);buffer=null;	}throw	fault;	}	}internal static unsafe void Transform(int width, int height, uint* pixels, bool alternate)
{if ((IntPtr)pixels==IntPtr.Zero){ 
 // Checks the arguments, then calls qz, or ra when alternate is set.
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);	}if (!alternate)
{qz(width,height,pixels);
return;}ra(width,height,pixels);return;
}internal static unsafe void TransformAlt(int width, int height, uint* pixels, bool alternate)
{if ((IntPtr)pixels==IntPtr.Zero){ 
 // Checks the arguments, then calls rc, or a when alternate is set.
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);
}if (!alternate)
{rc(width,height,pixels);
return;
}a(width,height,pixels);return;
}internal static unsafe void Combine(int width, int height, uint* pixels, uint* other, bool alternate)
{if ((IntPtr)pixels==IntPtr.Zero){ 
 // Both buffers are read through width and height, so other must be non-null as well. It
 // dispatches to h, or j when alternate is set.
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);
}if ((IntPtr)other==IntPtr.Zero){ 
 throw	new   NullArgumentFault (	);}if (!alternate){h(width,height,pixels,other);return;
}j(width,height,pixels,other);
}internal static unsafe void CombineAlt(int width, int height, uint* pixels, uint* other, bool alternate)
{if ((IntPtr)pixels==IntPtr.Zero){ 
 // Same checks as Combine, dispatching to l, or m when alternate is set.
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);
}if ((IntPtr)other==IntPtr.Zero){ 
 throw	new   NullArgumentFault (	);}if (!alternate){l(width,height,pixels,other);return;
}m(width,height,pixels,other);
}internal static unsafe void FillMarker(int width, int height, uint* pixels, uint color)
{int total;uint* cursor=null;uint fill=0;if ((IntPtr)pixels==IntPtr.Zero){ 
 // Writes one value into every element. The alpha byte is forced to 0xFF, so colour 0x00123456 is
 // stored as 0xFF123456.
 throw	new   NullArgumentFault (	);	}if (width<1){ 
 throw	new   NullArgumentFault (	);	}if (height<1){ 
 throw	new   NullArgumentFault (	);
}fill=(color|4278190080u );
total=width	*height;cursor=pixels;
for (int index=0;index < total;index++){ *cursor=fill;cursor=cursor + 1;
}	}public BitmapOps(	)	{;	}}// End of class BitmapOps

internal  partial class  ScalarDispatch
{
public const int MaxLength =4095;
/// <summary>
/// Modes 0 and 1 both call rg and mode 2 calls rh. Other modes throw NullArgumentFault before the
/// switch.
/// </summary>
internal static unsafe void DispatchSimple(int mode, int width, int height, uint* pixels)
{if((mode<0) ||(mode>2)){ 
 throw	new NullArgumentFault (	);	}int selected=mode;
switch(selected){ case 0: 
 rg(width,height,pixels);	return;case 1: 
 rg(width,height,pixels);	return;case 2: rh(width,height,pixels);	return;
default :   throw	new   InvalidStateFault (	);	}	}internal static unsafe void DispatchWide(int mode, int width, int height, uint* pixels, int offsetX, int offsetY, int level)
{if((mode<0) ||(mode>2)){ 
 // Modes 0 and 1 call rj with the offsets and level. Mode 2 calls rk with the level only.
 throw	new   NullArgumentFault (	);	}int selected=mode
;switch(selected){case 0: rj(width,height,pixels,offsetX,offsetY,level);return;case 1: rj(width,height,pixels,offsetX,offsetY,level);
return;case 2: rk(width,height,pixels,level);return;default:
 throw	new   InvalidStateFault (	);	}	}public ScalarDispatch(	)	{; }}// End of class ScalarDispatch
