/*
 * Implements a window element that keeps a source image, a copy of it fitted to the element's
 * size, and an off-screen surface of exactly its width and height, and paints that surface into a
 * host control at its location. Setters for location, size, image, key and display rectangle
 * update these buffers and mark the element dirty, and most of them call the host's SetHitTarget
 * only when no Show/Arrange bracket is open, the element is shown, the host is active and
 * construction has finished. Show and Arrange form a nesting counter, and the outermost Arrange
 * rebuilds a surface whose size no longer matches. Point queries such as IsHit and IsOver test the
 * element's rectangle and then fire the press or activate callbacks, gated by the shown and
 * draggable flags, the host's enabled state and a lock counter driven by Update and Repaint. Every
 * instance is also recorded in a static, lock-protected registry that grows in blocks of 1024.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class Widget2 : ControlBase, IPointerTarget, IControlElement
{
public const uint None = 0;

/// <summary>
/// Panel looked up from the host the first time IsHit routes activation; it is cached here, and the
/// lookup runs again only while this is still null.
/// </summary>
private CollapsiblePanel owningPanel = null;

/// <summary>
/// Set by every visual change and cleared only in Paint; Arrange rebuilds only when it is set, and
/// SetDisplayBounds and the key-only paths of SetLayerWithKey and ApplyLayer notify the host only
/// when it is set.
/// </summary>
private bool dirty = false;

/// <summary>
/// Border thickness drawn with borderColor whenever the surface is refilled without a layer or with
/// the background key; zero skips the border, and the constructor rejects negatives.
/// </summary>
private int borderWidth = 0;

/// <summary>
/// When true, IsHit and IsOver still fire callbacks while lockCount is above zero.
/// </summary>
private bool clickWhenLocked = false;
			
public void SetClickWhenLocked ( bool enabled )
{

			clickWhenLocked = enabled;
		}
		
public string GetCaption ( )
{
return caption;
}
		
public Point Location ( )
{
			return location;
		}
		
internal PixelBuffer GetSnapshot ( )
{
			if ( layer == null )
				return null;
			return layer.Desaturate ( 9 );
		}
		
public Size ElementSize ( )
{
			return size;
		}
		
/// <summary>
/// Moves the element without a Show/Arrange bracket, so the surface is never rebuilt here. The host
/// is told with true, as the size setters do, whereas content changes pass false.
/// </summary>
public void SetLocation ( Point position )
{

			location = position;
			dirty = true;

			if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
			{
				( ( IClickable ) host ).SetHitTarget ( this, true );
			}
		}
		
/// <summary>
/// Wraps both axis setters in one bracket so that their inner Arrange calls cannot reach zero.
/// Example: the counter goes from 0 to 1 here, SetLeft takes it to 2 and back to 1, SetTop does the
/// same, and the closing Arrange returns it to 0 and rebuilds once, with dirty already set by the
/// axis setter.
/// </summary>
public void SetSize ( Size extent )
{

			if ( extent.Width != this.Width ( ) || extent.Height != this.Height ( ) )
			{

				this.Show ( );

				this.SetLeft ( extent.Width );
				this.SetTop ( extent.Height );

				this.Arrange ( );
			}
		}
		
/// <summary>
/// Changes only the width. Widths below 1 throw, and an unchanged width does nothing. Arrange runs
/// before dirty is set, so a standalone call rebuilds the surface only if the element was already
/// dirty; otherwise it only notifies the host.
/// </summary>
public void SetLeft ( int width )
{

			if ( width < 1 )
				throw new InvalidArgumentException ( );

			if ( width != size.Width )
			{

				this.Show ( );

				size = new Size ( width, size.Height );

				this.Arrange ( );

				dirty = true;

				if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
				{
					( ( IClickable ) host ).SetHitTarget ( this, true );
				}
			}
		}
		
/// <summary>
/// Height counterpart of SetLeft, with the same minimum of 1 and the same order of Arrange before
/// dirty.
/// </summary>
public void SetTop ( int height )
{

			if ( height < 1 )
				throw new InvalidArgumentException ( );

			if ( height != size.Height )
			{

				this.Show ( );

				size = new Size ( size.Width, height );

				this.Arrange ( );

				dirty = true;

				if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
				{
					( ( IClickable ) host ).SetHitTarget ( this, true );
				}
			}
		}
		
/// <summary>
/// When true, IsHit hands the host to CollapsiblePanel.RouteActivation before it fires the press
/// callback.
/// </summary>
private bool routeActivation = true;
		
/// <summary>
/// Rectangle in source-layer coordinates last accepted by SetDisplayBounds; empty means nothing is
/// selected, and every layer change resets it.
/// </summary>
private Rectangle displayBounds = new Rectangle ( );
		
/// <summary>
/// The same rectangle mapped into scaledLayer coordinates by PixelBuffer.TryRasterize;
/// SetDisplayBounds processes this old rectangle before the new one.
/// </summary>
private Rectangle scaledBounds = new Rectangle ( );
		
/// <summary>
/// Passed to TryDispatchIntRefPair when the fitted size is computed; the constructor stores the
/// inverse of its stretch argument here.
/// </summary>
private bool fitLayer = true;
		
/// <summary>
/// Border colour kept as a 32-bit ARGB value, the form the surface border call takes.
/// </summary>
private uint borderColor = ( uint ) Color.Silver.ToArgb ( );
		
/// <summary>
/// Cursor to restore when the last lock ends; while a lock is held, cursor holds the wait cursor
/// instead.
/// </summary>
private Cursor savedCursor = Cursors.Default;
		
private Cursor cursor = Cursors.Default;
		
/// <summary>
/// True until the constructor's last statement; while it is set, Arrange never rebuilds and the
/// setters never notify the host.
/// </summary>
private bool constructing = true;
		
/// <summary>
/// Gate for drawing and hit tests, read through IsPressed; Deactivate sets it and Reset clears it,
/// and SetEnabled maps onto it.
/// </summary>
private bool shown = true;
		
/// <summary>
/// The constructor sets 1x1 before calling SetSize, so any other extent registers as a change.
/// </summary>
private Size size = new Size ( );
		
/// <summary>
/// Gate for firing callbacks, read through IsDragging; BeginDrag sets it and EndDrag clears it, and
/// SetVisible maps onto it.
/// </summary>
private bool draggable = true;
		
private Point location = new Point ( );
		
private string caption = string.Empty;
public Control GetHost ( )
{
return host;
}

/// <summary>
/// Selects the whole source layer as the display rectangle; without a layer it does nothing.
/// </summary>
internal void FitToLayer ( )
{

			if ( layer == null )
				return;

			this.SetDisplayBounds ( new Rectangle ( 0, 0, layer.GetOriginX ( ), layer.GetOriginY ( ) ) );
		}

/// <summary>
/// Accepts a rectangle inside the source layer, or an empty one to clear the selection. Positive
/// sizes must lie wholly within the layer's extents. A zero in only one axis throws
/// InvalidArgumentException, and a negative size falls through to InvalidStateException. Example:
/// (0,0,-1,5) fails the positive test and every zero test, so it throws InvalidStateException.
/// </summary>
internal void SetDisplayBounds ( Rectangle bounds )
{

			int offsetX = 0;
			int offsetY = 0;
			bool changed = false;
			Rectangle scaled = new Rectangle ( 0, 0, 0, 0 );
			int scaledX = 0;
			int scaledY = 0;
			int scaledWidth = 0;
			int scaledHeight = 0;

			if ( bounds.Width > 0 && bounds.Height > 0 )
			{

				if ( layer == null )
					throw new InvalidArgumentException ( );

				if ( bounds.X < 0 || bounds.X >= layer.GetOriginX ( ) )
					throw new InvalidArgumentException ( );

				if ( bounds.Y < 0 || bounds.Y >= layer.GetOriginY ( ) )
					throw new InvalidArgumentException ( );

				if ( bounds.X + bounds.Width > layer.GetOriginX ( ) )
					throw new InvalidArgumentException ( );

				if ( bounds.Y + bounds.Height > layer.GetOriginY ( ) )
					throw new InvalidArgumentException ( );
			}
			else
			{

				if ( bounds.Width == 0 && bounds.Height != 0 )
					throw new InvalidArgumentException ( );

				if ( bounds.Width != 0 && bounds.Height == 0 )
					throw new InvalidArgumentException ( );

				// Clearing does nothing when nothing is selected or when there is no layer to map
				// against.
				if ( bounds.Width == 0 && bounds.Height == 0 )
				{

					if ( displayBounds.Width == 0 )
						return;

					if ( layer == null )
						return;
				}
				else
				{
					throw new InvalidStateException ( );
				}
			}

			// An exact repeat of the current rectangle returns before any surface work.
			if ( displayBounds.Equals ( bounds ) == true )
				return;

			// Maps the rectangle from the source layer's extents to the fitted layer's extents;
			// failure throws.
			if ( PixelBuffer.TryRasterize ( layer.GetOriginX ( ), layer.GetOriginY ( ), scaledLayer.GetOriginX ( ), scaledLayer.GetOriginY ( ), bounds.Width, bounds.Height, bounds.X, bounds.Y, ref scaledX, ref scaledY, ref scaledWidth, ref scaledHeight ) == false )
				throw new InvalidStateException ( );

			scaled = new Rectangle ( scaledX, scaledY, scaledWidth, scaledHeight );

			// When the mapped rectangle equals the current target, only the source rectangle is
			// stored and the surface is left untouched.
			if ( scaledBounds.Equals ( scaled ) == true )
			{

				displayBounds = bounds;
				return;
			}

			// The offsets centre the fitted layer on the surface by halving the size difference
			// with a shift. Example: a surface width of 100 and a fitted width of 60 give offsetX
			// 20, while a fitted width of 120 gives -(20>>1) = -10.
			if ( surface.GetOriginX ( ) > scaledLayer.GetOriginX ( ) )
				offsetX = ( surface.GetOriginX ( ) - scaledLayer.GetOriginX ( ) ) >> 1;
			else
				offsetX = -( ( scaledLayer.GetOriginX ( ) - surface.GetOriginX ( ) ) >> 1 );

			if ( surface.GetOriginY ( ) > scaledLayer.GetOriginY ( ) )
				offsetY = ( surface.GetOriginY ( ) - scaledLayer.GetOriginY ( ) ) >> 1;
			else
				offsetY = -( ( scaledLayer.GetOriginY ( ) - surface.GetOriginY ( ) ) >> 1 );

			// The old rectangle is processed first and the new one second, each shifted by the
			// centring offsets. An empty rectangle on either side is skipped, and a change
			// reported by either call marks the element dirty.
			if ( scaledBounds.Width > 0 )
			{

				if ( surface.TryInvokeFiveIntsRefBool ( scaledBounds.X + offsetX, scaledBounds.Y + offsetY, scaledBounds.Width, scaledBounds.Height, 1, ref changed ) == false )
					throw new InvalidStateException ( );

				dirty = changed || dirty;
			}

			if ( scaled.Width > 0 )
			{

				if ( surface.TryInvokeFiveIntsRefBool ( scaled.X + offsetX, scaled.Y + offsetY, scaled.Width, scaled.Height, 1, ref changed ) == false )
					throw new InvalidStateException ( );

				dirty = changed || dirty;
			}

			displayBounds = bounds;
			scaledBounds = scaled;

			// Unlike the size setters, this notification passes false and also requires dirty, so
			// a call that changed nothing on the surface stays silent.
			if ( dirty == true && suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
			{
				( ( IClickable ) host ).SetHitTarget ( this, false );
			}
		}
		
/// <summary>
/// Replaces the source image while keeping the current key. The display rectangle is cleared first,
/// even when the method then returns because the new buffer is compatible with the current layer. A
/// null buffer removes an existing layer; otherwise ApplyLayer receives the result of
/// buffer.Desaturate rather than the caller's buffer itself.
/// </summary>
internal void SetLayer ( PixelBuffer buffer )
{

			displayBounds = new Rectangle ( 0, 0, 0, 0 );
			scaledBounds = new Rectangle ( 0, 0, 0, 0 );

			if ( buffer == null )
			{

				if ( layer != null )
				{

					this.ApplyLayer ( null, layerKey );
				}
				return;
			}

			if ( layer != null )
			{

				if ( layer.IsCompatibleWith ( buffer ) == true )
					return;

				this.ApplyLayer ( buffer.Desaturate ( 9 ), layerKey );
			}
			else
			{

				this.ApplyLayer ( buffer.Desaturate ( 9 ), layerKey );
			}
		}
		
/// <summary>
/// Like SetLayer, but it also sets the key. With no layer and a null buffer, only the key is
/// stored. A compatible buffer with a new key updates the surface in place over the fitted extents
/// instead of rebuilding it; a compatible buffer with the same key changes nothing beyond clearing
/// the display rectangle.
/// </summary>
internal void SetLayerWithKey ( PixelBuffer buffer, uint key )
{

			bool changed = false;

			displayBounds = new Rectangle ( 0, 0, 0, 0 );
			scaledBounds = new Rectangle ( 0, 0, 0, 0 );

			if ( buffer == null )
			{

				if ( layer != null )
				{

					this.ApplyLayer ( null, key );
				}
				else
				{

					layerKey = key;
				}
				return;
			}

			if ( layer != null )
			{

				if ( layer.IsCompatibleWith ( buffer ) == true )
				{

					if ( layerKey != key )
					{

						// The surface may not exist yet, so it is built before the in-place call
						// uses it.
						if ( surface == null )
						{

							this.RebuildSurface ( );
						}

						if ( surface.TryInvokeWithIntsAndOutFlag ( scaledLayer.GetOriginX ( ), scaledLayer.GetOriginY ( ), key, ref changed ) == false )
							throw new InvalidStateException ( );

						layerKey = key;

						dirty = changed || dirty;

						if ( dirty == true && suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
						{
							( ( IClickable ) host ).SetHitTarget ( this, false );
						}
						return;
					}
				}
				else
				{

					this.ApplyLayer ( buffer.Desaturate ( 9 ), key );
				}
			}
			else
			{

				this.ApplyLayer ( buffer.Desaturate ( 9 ), key );
			}
		}
		
/// <summary>
/// Hands the caller's buffer straight to ApplyLayer, which takes ownership of it: the buffer is
/// disposed at once if compatible with the current layer, or kept as the layer and disposed when it
/// is later replaced.
/// </summary>
internal void SetLayerKeep ( PixelBuffer buffer )
{

			this.ApplyLayer ( buffer, layerKey );
		}
		
/// <summary>
/// Installs buffer as the source layer, or removes the layer when buffer is null, and redraws the
/// surface with key. A compatible buffer is disposed and only a key change is applied. Otherwise
/// the old layer is disposed, a fitted image is produced and the surface is refreshed by one of
/// several branches.
/// </summary>
internal void ApplyLayer ( PixelBuffer buffer, uint key )
{

			int oldWidth = 0;
			int oldHeight = 0;
			int fitWidth = 0;
			int fitHeight = 0;
			bool changed = false;

			displayBounds = new Rectangle ( 0, 0, 0, 0 );
			scaledBounds = new Rectangle ( 0, 0, 0, 0 );

			// Every later branch draws into the surface, so it is created here if missing.
			if ( surface == null )
			{

				this.RebuildSurface ( );
			}

			if ( layer != null )
			{

				if ( buffer != null )
				{

					if ( layer.IsCompatibleWith ( buffer ) == true )
					{

						buffer.Dispose ( );
						buffer = null;

						if ( layerKey != key )
						{

							if ( surface.TryInvokeWithIntsAndOutFlag ( scaledLayer.GetOriginX ( ), scaledLayer.GetOriginY ( ), key, ref changed ) == false )
								throw new InvalidStateException ( );

							layerKey = key;

							dirty = changed || dirty;

							if ( dirty == true && suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
							{
								( ( IClickable ) host ).SetHitTarget ( this, false );
							}
						}
						return;
					}
				}

				// The previous fitted extents are saved for the surface calls below; a nonzero
				// oldWidth later signals that a layer existed before.
				oldWidth = scaledLayer.GetOriginX ( );
				oldHeight = scaledLayer.GetOriginY ( );

				// When the fitted image was the layer itself, there is nothing separate to keep. A
				// separate fitted copy is parked in spareLayer so that a later fit can draw into
				// it with StampMasked instead of allocating through Contrast.
				if ( scaledLayer == layer )
				{

					scaledLayer = null;
				}
				else
				{

					spareLayer = scaledLayer;
					scaledLayer = null;
				}

				layer.Dispose ( );
				layer = null;
			}
			else
			{

				if ( buffer == null )
				{

					layerKey = key;
					return;
				}

				oldWidth = 0;
				oldHeight = 0;
			}

			if ( buffer != null )
			{

				layer = buffer;

				// Yields the fitted size for the element's width and height. When it equals the
				// layer's own extents, the layer is reused as scaledLayer and both fields hold the
				// same object.
				if ( layer.TryDispatchIntRefPair ( this.Width ( ), this.Height ( ), ref fitWidth, ref fitHeight, fitLayer ) == false )
					throw new InvalidStateException ( );

				if ( fitWidth == layer.GetOriginX ( ) && fitHeight == layer.GetOriginY ( ) )
				{

					scaledLayer = layer;
				}
				else
				{

					if ( spareLayer != null )
					{

						scaledLayer = spareLayer;
						spareLayer = null;

						if ( layer.StampMasked ( 9, scaledLayer as PooledBitmap, fitWidth, fitHeight ) == false )
							throw new InvalidStateException ( );
					}
					else
					{

						scaledLayer = layer.Contrast ( 9, fitWidth, fitHeight );
						if ( scaledLayer == null )
							throw new InvalidStateException ( );
					}
				}

				// A layer existed before. A fitted image exactly the element's size refreshes the
				// surface with false, an unchanged key uses TryInvokeWithOptionalTarget with the
				// old extents, and a new key refreshes with true.
				if ( oldWidth != 0 )
				{

					if ( this.Width ( ) == scaledLayer.GetOriginX ( ) && this.Height ( ) == scaledLayer.GetOriginY ( ) )
					{

						layerKey = key;
						surface.ResizeFrom ( scaledLayer, false, layerKey );
					}
					else if ( key == layerKey )
					{

						surface.TryInvokeWithOptionalTarget ( scaledLayer, layerKey, oldWidth, oldHeight );
					}
					else
					{

						layerKey = key;
						surface.ResizeFrom ( scaledLayer, true, layerKey );
					}

					dirty = true;

					if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
					{
						( ( IClickable ) host ).SetHitTarget ( this, false );
					}
				}
				else if ( layerKey == backKey )
				{

					layerKey = key;

					if ( layerKey == backKey )
					{

						if ( borderWidth > 0 )
						{

							surface.TryInvokeFourIntsUintRefBool ( 0, 0, this.Width ( ), this.Height ( ), borderColor, borderWidth, ref changed );
						}
						surface.ResizeFrom ( scaledLayer, false, layerKey );
					}
					else
					{

						surface.ResizeFrom ( scaledLayer, true, layerKey );
					}

					dirty = true;

					if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
					{
						( ( IClickable ) host ).SetHitTarget ( this, false );
					}
				}
				else
				{

					layerKey = key;
					surface.ResizeFrom ( scaledLayer, true, layerKey );

					dirty = true;

					if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
					{
						( ( IClickable ) host ).SetHitTarget ( this, false );
					}
				}
			}
			else
			{

				// Removing the layer. When both the old key and the new key equal the background
				// key, the surface call gets the old fitted extents and false; otherwise it gets
				// the element size and true. The border is then redrawn over the result.
				if ( backKey == layerKey )
				{

					layerKey = key;

					if ( backKey == layerKey )
					{

						surface.TryInvokeWithIntsAndFlags ( oldWidth, oldHeight, false, backKey );
					}
					else
					{

						surface.TryInvokeWithIntsAndFlags ( this.Width ( ), this.Height ( ), true, backKey );
					}
				}
				else
				{

					layerKey = key;
					surface.TryInvokeWithIntsAndFlags ( this.Width ( ), this.Height ( ), true, backKey );
				}

				if ( borderWidth > 0 )
				{

					surface.TryInvokeFourIntsUintRefBool ( 0, 0, this.Width ( ), this.Height ( ), borderColor, borderWidth, ref changed );
				}

				dirty = true;

				if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
				{
					( ( IClickable ) host ).SetHitTarget ( this, false );
				}
			}
		}
		
internal bool HasLayer ( )
{

			if ( layer == null )
				return false;

			return true;
		}
		
/// <summary>
/// Brings the surface to the element's size. A missing surface is only created and filled with
/// backKey, and an existing surface of the right size is left alone. On a size change the surface
/// is refilled; with a layer, the fitted image is recomputed, reusing existing buffers where
/// possible, and the display rectangle is applied again.
/// </summary>
private void RebuildSurface ( )
{

			int fitWidth = 0;
			int fitHeight = 0;
			bool changed = false;
			Rectangle pending = new Rectangle ( 0, 0, 0, 0 );

			if ( surface == null )
			{

				surface = PooledBitmap.CreateWithFormat ( 9, this.Width ( ), this.Height ( ), backKey );
			}
			else if ( surface.GetOriginX ( ) != this.Width ( ) || surface.GetOriginY ( ) != this.Height ( ) )
			{

				if ( layer != null )
				{

					surface.ResizeAndFill ( 9, this.Width ( ), this.Height ( ), backKey );

					if ( layer.TryDispatchIntRefPair ( this.Width ( ), this.Height ( ), ref fitWidth, ref fitHeight, fitLayer ) == false )
						throw new InvalidStateException ( );

					// scaledLayer is a separate copy. If the new fit equals the layer's size, the
					// copy moves to spareLayer and the layer itself is used; otherwise the copy is
					// redrawn in place at the new fit.
					if ( scaledLayer != layer )
					{

						if ( fitWidth != scaledLayer.GetOriginX ( ) || fitHeight != scaledLayer.GetOriginY ( ) )
						{

							if ( fitWidth == layer.GetOriginX ( ) && fitHeight == layer.GetOriginY ( ) )
							{

								spareLayer = scaledLayer;
								scaledLayer = layer;
							}
							else
							{

								if ( layer.StampMasked ( 9, scaledLayer as PooledBitmap, fitWidth, fitHeight ) == false )
									throw new InvalidStateException ( );
							}
						}
					}
					else
					{

						// scaledLayer is the layer itself, so a different fit needs a separate
						// copy, taken from spareLayer when one exists or else made with Contrast.
						if ( fitWidth != layer.GetOriginX ( ) || fitHeight != layer.GetOriginY ( ) )
						{

							if ( spareLayer != null )
							{

								scaledLayer = spareLayer;
								spareLayer = null;

								if ( layer.StampMasked ( 9, scaledLayer as PooledBitmap, fitWidth, fitHeight ) == false )
									throw new InvalidStateException ( );
							}
							else
							{

								scaledLayer = layer.Contrast ( 9, fitWidth, fitHeight );
								if ( scaledLayer == null )
									throw new InvalidStateException ( );
							}
						}
					}

					if ( scaledLayer.GetOriginX ( ) == this.Width ( ) && scaledLayer.GetOriginY ( ) == this.Height ( ) )
					{

						surface.ResizeFrom ( scaledLayer, false, layerKey );
					}
					else
					{

						surface.ResizeFrom ( scaledLayer, true, layerKey );
					}

					dirty = true;

					// Both rectangles are cleared first so that SetDisplayBounds neither returns
					// early on equality nor processes the old target on a surface that was just
					// refilled. It then maps the selection onto the new fitted image and notifies
					// the host itself, since dirty is set.
					if ( displayBounds.Width > 0 )
					{

						pending = displayBounds;

						displayBounds = new Rectangle ( 0, 0, 0, 0 );
						scaledBounds = new Rectangle ( 0, 0, 0, 0 );

						this.SetDisplayBounds ( pending );
					}
					else
					{

						if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
						{
							( ( IClickable ) host ).SetHitTarget ( this, false );
						}
					}
				}
				else
				{

					surface.ResizeAndFill ( 9, this.Width ( ), this.Height ( ), backKey );

					if ( borderWidth > 0 )
					{

						surface.TryInvokeFourIntsUintRefBool ( 0, 0, this.Width ( ), this.Height ( ), borderColor, borderWidth, ref changed );
					}

					dirty = true;

					if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
					{
						( ( IClickable ) host ).SetHitTarget ( this, false );
					}
				}
			}
		}
		
public int Width ( )
{
return size.Width;
}
		
public int Height ( )
{
return size.Height;
}

/// <summary>
/// Reports the shown flag.
/// </summary>
public bool IsPressed ( )
{
			return shown;
		}

/// <summary>
/// Sets shown to true; only an actual change marks dirty and notifies the host.
/// </summary>
public void Deactivate ( )
{

			if ( shown == false )
			{

				shown = true;
				dirty = true;

				if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
				{
					( ( IClickable ) host ).SetHitTarget ( this, false );
				}
			}
		}

/// <summary>
/// Sets shown to false. Its notification drops the shown check, because shown is now false, so the
/// host still hears of the change.
/// </summary>
public void Reset ( )
{

			if ( shown == true )
			{

				shown = false;
				dirty = true;

				if ( suspendCount == 0 && this.IsActive ( ) == true && constructing == false )
				{
					( ( IClickable ) host ).SetHitTarget ( this, false );
				}
			}
		}

/// <summary>
/// Toggles shown through Deactivate or Reset.
/// </summary>
public void Activate ( )
{

			if ( shown == false )
			{
				this.Deactivate ( );
				return;
			}

			this.Reset ( );
		}

/// <summary>
/// True maps to Deactivate, which sets shown, and false maps to Reset.
/// </summary>
public void SetEnabled ( bool enabled )
{

			if ( enabled == true )
			{
				this.Deactivate ( );
				return;
			}

			this.Reset ( );
		}

/// <summary>
/// Read from the host, which must implement IControlElement; the cast throws otherwise.
/// </summary>
public bool IsEnabled ( )
{
			return ( ( IControlElement ) host ).IsEnabled ( );
		}

public bool IsActive ( )
{
			return ( ( IControlElement ) host ).IsActive ( );
		}

/// <summary>
/// Reports draggable, which IsHit, IsOver and the TryInvoke methods require before they fire
/// callbacks.
/// </summary>
public bool IsDragging ( )
{
			return draggable;
		}

public void BeginDrag ( )
{

			if ( draggable == false )
			{

				draggable = true;
				dirty = true;

				if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
				{
					( ( IClickable ) host ).SetHitTarget ( this, false );
				}
			}
		}

public void EndDrag ( )
{

			if ( draggable == true )
			{

				draggable = false;
				dirty = true;

				if ( suspendCount == 0 && shown == true && this.IsActive ( ) == true && constructing == false )
				{
					( ( IClickable ) host ).SetHitTarget ( this, false );
				}
			}
		}

/// <summary>
/// Toggles draggable through BeginDrag or EndDrag.
/// </summary>
public void Collapse ( )
{

			if ( draggable == false )
			{
				this.BeginDrag ( );
				return;
			}

			this.EndDrag ( );
		}

/// <summary>
/// True maps to BeginDrag and false to EndDrag, so this controls draggable, not shown.
/// </summary>
public void SetVisible ( bool visible )
{

			if ( visible == true )
			{
				this.BeginDrag ( );
				return;
			}

			this.EndDrag ( );
		}
		/// <summary>
		/// Source image owned by the element; it is disposed when replaced or removed.
		/// </summary>
		private PixelBuffer layer = null;
		
/// <summary>
/// Image fitted to the element's size; either the same object as layer or a separate copy.
/// </summary>
private PixelBuffer scaledLayer = null;
		
/// <summary>
/// Earlier fitted copy kept as a StampMasked target, so a new fit can avoid a Contrast allocation.
/// </summary>
private PixelBuffer spareLayer = null;
		
/// <summary>
/// Off-screen bitmap sized Width by Height once built; Paint copies it to the host's graphics.
/// </summary>
private PooledBitmap surface = null;
		
/// <summary>
/// Key the surface was last drawn with; compared with backKey to choose how the surface is
/// refreshed.
/// </summary>
private uint layerKey = 0;
		
private uint backKey = 0;
		
/// <summary>
/// Must be a Control and, for the casts elsewhere, also an IControlElement and an IClickable.
/// </summary>
private Control host = null;
		
/// <summary>
/// Show/Arrange nesting depth; zero means no bracket is open.
/// </summary>
private int suspendCount = 0;
		
/// <summary>
/// Guards registry; Register spins on TryEnter until it gets a nonzero token.
/// </summary>
private static CriticalLock registryLock = null;
		
/// <summary>
/// Holds registered instances in the first free slot; it starts with 1024 empty slots.
/// </summary>
private static Widget2 [ ] registry = null;

static Widget2 ( )
{

			try
			{

				registryLock = new CriticalLock ( );

				registry = new Widget2 [ 1024 ];

				for ( int index = 0; index < registry.Length; index++ )
				{

					registry [ index ] = null;
				}
			}
			catch ( Exception )
			{

				throw;
			}
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size )
{

				// Every omitted setting takes the default that all these overloads share: visible,
				// enabled, empty caption, no border, silver border colour, stretch and activation
				// routing on. The nulls are cast because both delegate families have overloads of
				// this shape, and an untyped null would be ambiguous.
				return Create ( parent, layerKey, backKey, location, size, ( PressHandler ) null, ( ActivateHandler ) null, true, true, string.Empty, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressHandler onPress, ActivateHandler onActivate )
{

				return Create ( parent, layerKey, backKey, location, size, onPress, onActivate, true, true, string.Empty, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressHandler onPress, ActivateHandler onActivate, bool visible )
{

				return Create ( parent, layerKey, backKey, location, size, onPress, onActivate, visible, true, string.Empty, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressHandler onPress, ActivateHandler onActivate, bool visible, bool enabled )
{

				return Create ( parent, layerKey, backKey, location, size, onPress, onActivate, visible, enabled, string.Empty, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressHandler onPress, ActivateHandler onActivate, bool visible, bool enabled, string caption )
{

				return Create ( parent, layerKey, backKey, location, size, onPress, onActivate, visible, enabled, caption, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressHandler onPress, ActivateHandler onActivate, bool visible, bool enabled, string caption, int borderWidth )
{

				return Create ( parent, layerKey, backKey, location, size, onPress, onActivate, visible, enabled, caption, borderWidth, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressHandler onPress, ActivateHandler onActivate, bool visible, bool enabled, string caption, int borderWidth, Color borderColor, bool stretch )
{

				return Create ( parent, layerKey, backKey, location, size, onPress, onActivate, visible, enabled, caption, borderWidth, borderColor, stretch, true );
		}
		
/// <summary>
/// Builds the element and only then passes it to parent.SetParent, so registration and the first
/// surface are complete before the parent sees it.
/// </summary>
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressHandler onPress, ActivateHandler onActivate, bool visible, bool enabled, string caption, int borderWidth, Color borderColor, bool stretch, bool routeActivation )
{

			Widget2 widget = null;

			if ( parent == null )
				throw new InvalidArgumentException ( );

			widget = new Widget2 ( parent, layerKey, backKey, location, size, onPress, onActivate, null, null, visible, enabled, caption, borderWidth, borderColor, stretch, routeActivation );

			parent.SetParent ( widget );

			return widget;
		}
		
/// <summary>
/// Same defaults as the handler overloads, for callbacks that take no sender.
/// </summary>
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction )
{

				return Create ( parent, layerKey, backKey, location, size, onPressAction, onActivateAction, true, true, string.Empty, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction, bool visible )
{

				return Create ( parent, layerKey, backKey, location, size, onPressAction, onActivateAction, visible, true, string.Empty, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction, bool visible, bool enabled )
{

				return Create ( parent, layerKey, backKey, location, size, onPressAction, onActivateAction, visible, enabled, string.Empty, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction, bool visible, bool enabled, string caption )
{

				return Create ( parent, layerKey, backKey, location, size, onPressAction, onActivateAction, visible, enabled, caption, 0, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction, bool visible, bool enabled, string caption, int borderWidth )
{

				return Create ( parent, layerKey, backKey, location, size, onPressAction, onActivateAction, visible, enabled, caption, borderWidth, Color.Silver, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction, bool visible, bool enabled, string caption, int borderWidth, Color borderColor )
{

				return Create ( parent, layerKey, backKey, location, size, onPressAction, onActivateAction, visible, enabled, caption, borderWidth, borderColor, true, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction, bool visible, bool enabled, string caption, int borderWidth, Color borderColor, bool stretch )
{

				return Create ( parent, layerKey, backKey, location, size, onPressAction, onActivateAction, visible, enabled, caption, borderWidth, borderColor, stretch, true );
		}
		
internal static Widget2 Create ( IControlElement parent, uint layerKey, uint backKey, Point location, Size size, PressAction onPressAction, ActivateAction onActivateAction, bool visible, bool enabled, string caption, int borderWidth, Color borderColor, bool stretch, bool routeActivation )
{

			Widget2 widget = null;

			if ( parent == null )
				throw new InvalidArgumentException ( );

			widget = new Widget2 ( parent, layerKey, backKey, location, size, null, null, onPressAction, onActivateAction, visible, enabled, caption, borderWidth, borderColor, stretch, routeActivation );

			parent.SetParent ( widget );

			return widget;
		}

/// <summary>
/// Rejects supplying both the sender form and the no-argument form of one callback, and rejects
/// negative borders. The opening Show and the later Arrange bracket all setters, so with
/// constructing also true no setter rebuilds or notifies. The surface is built only afterwards by
/// RebuildSurface, once the widget is registered.
/// </summary>
private Widget2 ( IControlElement parentElement, uint key, uint backgroundKey, Point position, Size extent, PressHandler onPress, ActivateHandler onActivate, PressAction onPressAction, ActivateAction onActivateAction, bool visible, bool enabled, string text, int border, Color frameColor, bool stretch, bool activatesOwner )
{

			if ( onPress != null && onPressAction != null )
				throw new InvalidArgumentException ( );

			if ( onActivate != null && onActivateAction != null )
				throw new InvalidArgumentException ( );

			if ( border < 0 )
				throw new InvalidArgumentException ( );

			this.Show ( );

			fitLayer = !stretch;
			routeActivation = activatesOwner;
			borderWidth = border;
			borderColor = ( uint ) frameColor.ToArgb ( );
			pressHandler = onPress;
			pressAction = onPressAction;
			activateHandler = onActivate;
			activateAction = onActivateAction;
			host = ( Control ) parentElement;
			layerKey = key;
			backKey = backgroundKey;
			// Starting at 1x1 means SetSize sees a difference for any other extent; an extent of
			// exactly 1x1 leaves SetSize with nothing to do.
			size = new Size ( 1, 1 );

			this.SetLocation ( position );
			this.SetSize ( extent );
			this.SetVisible ( visible );
			this.SetEnabled ( enabled );

			caption = text;

			this.Arrange ( );

			Register ( this );
			this.RebuildSurface ( );

			// Cleared last, so notifications and rebuilds in Arrange start only once the instance
			// is fully set up.
			constructing = false;
		}

/// <summary>
/// Spins until the lock is taken, then stores the widget in the first null slot. A full registry
/// grows by 1024: with 1024 entries, the new array holds 2048, the old contents are copied and the
/// widget goes to index 1024. An already registered widget raises InvalidStateException, which the
/// catch absorbs after releasing the lock, so the call returns with the registry unchanged.
/// </summary>
private static void Register ( Widget2 widget )
{

			int token = 0;
			Widget2 [ ] previous = null;

			if ( widget == null )
				throw new InvalidArgumentException ( );

			try
			{

				do
				{
					registryLock.TryEnter ( ref token );
				}
				while ( token == 0 );

				for ( int index = 0; index < registry.Length; index++ )
				{

					if ( ( object ) registry [ index ] == ( object ) widget )
						throw new InvalidStateException ( );
				}

				for ( int index = 0; index < registry.Length; index++ )
				{

					if ( registry [ index ] == null )
					{

						registry [ index ] = widget;
						registryLock.Exit ( token );
						return;
					}
				}

				previous = registry;
				registry = new Widget2 [ previous.Length + 1024 ];

				for ( int index = 0; index < previous.Length; index++ )
				{

					registry [ index ] = previous [ index ];
					previous [ index ] = null;
				}

				registry [ previous.Length ] = widget;

				for ( int index = previous.Length + 1; index < registry.Length; index++ )
				{

					registry [ index ] = null;
				}

				previous = null;
				registryLock.Exit ( token );
			}
			catch ( Exception )
			{

				// Releases the lock on any failure; the exception is not rethrown.
				if ( token != 0 )
					registryLock.Exit ( token );
			}
		}
		
/// <summary>
/// Test with no callbacks: the point must be inside the element's rectangle, the element shown and
/// the host active.
/// </summary>
internal bool HitTest ( Point point )
{

			if ( new Rectangle ( location.X, location.Y, size.Width, size.Height ).Contains ( point ) == false )
				return false;

			if ( this.IsPressed ( ) == true && this.IsActive ( ) == true )
				return true;

			return false;
		}
		
/// <summary>
/// Returns true for any point inside a shown element of an active host, even when no callback
/// fires. Callbacks fire only when draggable is set, the host is enabled, and no lock is held or
/// clickWhenLocked is set. Activation is routed through CollapsiblePanel first, then the press
/// handler runs, or the press action if there is no handler.
/// </summary>
public bool IsHit ( Point point )
{

			if ( new Rectangle ( location.X, location.Y, size.Width, size.Height ).Contains ( point ) == false )
				return false;

			bool routed = false;

			if ( this.IsPressed ( ) == true && this.IsActive ( ) == true )
			{
				if ( this.IsDragging ( ) == true && this.IsEnabled ( ) == true )
				{
					if ( lockCount == 0 || clickWhenLocked == true )
					{
						if ( routeActivation == true && this.GetHost ( ) != null && owningPanel == null )
						{
							owningPanel = CollapsiblePanel.FindOwningPanel ( ( IControlElement ) host );
						}

						if ( routeActivation == true )
						{
							CollapsiblePanel.RouteActivation ( host, ref routed );
						}

						if ( pressHandler != null )
						{
							pressHandler ( this );
						}
						else if ( pressAction != null )
						{
							pressAction ( );
						}
					}
				}
				return true;
			}

			return false;
		}
		
/// <summary>
/// Same gates and return value as IsHit but without panel routing. It prefers the activate
/// callbacks and falls back to the press callbacks when neither is set.
/// </summary>
public bool IsOver ( Point point )
{

			if ( new Rectangle ( location.X, location.Y, size.Width, size.Height ).Contains ( point ) == false )
				return false;

			if ( this.IsPressed ( ) == true && this.IsActive ( ) == true )
			{
				if ( this.IsDragging ( ) == true && this.IsEnabled ( ) == true )
				{
					if ( lockCount == 0 || clickWhenLocked == true )
					{
						if ( activateHandler != null )
						{
							activateHandler ( this );
						}
						else if ( activateAction != null )
						{
							activateAction ( );
						}
						else if ( pressHandler != null )
						{
							pressHandler ( this );
						}
						else if ( pressAction != null )
						{
							pressAction ( );
						}
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Fires the press callback only when draggable is set, the host is enabled and the element
		/// is shown, and returns true even when neither callback exists. The lock count and the
		/// host's active state are not checked.
		/// </summary>
		internal bool TryInvokePress ( )
		{

			if ( this.IsDragging ( ) == true && this.IsEnabled ( ) == true )
			{
				if ( this.IsPressed ( ) == true )
				{
					if ( pressHandler != null )
					{
						pressHandler ( this );
					}
					else if ( pressAction != null )
					{
						pressAction ( );
					}
					return true;
				}
				return false;
			}

			return false;
		}

		/// <summary>
		/// Like TryInvokePress, but without the shown check.
		/// </summary>
		internal bool TryInvokeAction ( )
		{

			if ( this.IsDragging ( ) == true && this.IsEnabled ( ) == true )
			{
				if ( pressHandler != null )
				{
					pressHandler ( this );
				}
				else if ( pressAction != null )
				{
					pressAction ( );
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Fires the press callback without any gating; the handler takes precedence over the
		/// action.
		/// </summary>
		internal void InvokePress ( )
		{

			if ( pressHandler != null )
			{
				pressHandler ( this );
				return;
			}

			if ( pressAction != null )
			{
				pressAction ( );
				return;
			}
		}
		
/// <summary>
/// Paints only outside any Show/Arrange bracket, when shown, with the host active and when the clip
/// meets the element's rectangle.
/// </summary>
public void Draw ( Graphics graphics, Rectangle clip )
{

			if ( suspendCount == 0 && this.IsPressed ( ) == true && this.IsActive ( ) == true )
			{

				if ( clip.IntersectsWith ( new Rectangle ( new Point ( location.X, location.Y ), size ) ) == true )
				{

					this.Paint ( graphics, clip );
				}
			}
		}

		/// <summary>
		/// Clears dirty before painting, even when graphics is null, then copies the surface to the
		/// element's location.
		/// </summary>
		void Paint ( Graphics graphics, Rectangle clip )
		{

			if ( suspendCount == 0 && this.IsPressed ( ) == true && this.IsActive ( ) == true )
			{

				dirty = false;

				if ( graphics != null )
				{

					surface.PaintTo ( graphics, this.Location ( ).X, this.Location ( ).Y );
				}
			}
		}
		
/// <summary>
/// Opens a bracket: while the counter is above zero, setters skip notifications and Arrange defers
/// rebuilds. Each call needs a matching Arrange.
/// </summary>
public void Show ( )
{

			suspendCount++;
		}
		
/// <summary>
/// Closes a bracket, and a count below zero throws. When the outermost bracket closes on a dirty,
/// fully built element, a missing or mismatched surface is rebuilt; otherwise the host is notified
/// directly if the element is shown and the host active.
/// </summary>
public void Arrange ( )
{
suspendCount--;			if ( suspendCount < 0 )
				throw new InvalidStateException ( );

			if ( suspendCount == 0 && dirty == true && constructing == false )
			{

				if ( surface == null || surface.GetOriginX ( ) != this.Width ( ) || surface.GetOriginY ( ) != this.Height ( ) )
				{

					this.RebuildSurface ( );
				}
				else
				{

					if ( shown == true && this.IsActive ( ) == true )
					{
						( ( IClickable ) host ).SetHitTarget ( this, false );
					}
				}
			}
		}
		
/// <summary>
/// The element accepts no children, so this always throws.
/// </summary>
public void SetParent ( IControlElement child )
{
throw new InvalidStateException ( );
}
		
public void SetBackColor ( Color color )
{
		}
		
/// <summary>
/// Returns the Show/Arrange nesting depth.
/// </summary>
public int GetKind ( )
{
return suspendCount;
}
		
/// <summary>
/// True only when the location is exactly (0,0); IsReadOnly below applies the same test.
/// </summary>
public bool IsLocked ( )
{
Point position = this.Location ( );

			if ( position.X != 0 )
				return false;

			if ( this.Location ( ).Y != 0 )
				return false;

			return true;
		}
		
public bool IsReadOnly ( )
{
Point position = this.Location ( );

			if ( position.X != 0 )
				return false;

			if ( this.Location ( ).Y != 0 )
				return false;

			return true;
		}
		
/// <summary>
/// Count of Update calls not yet matched by Repaint. While it is above zero, the wait cursor is in
/// effect and callbacks are suppressed unless clickWhenLocked is set.
/// </summary>
private int lockCount = 0;
		
/// <summary>
/// Only the first level saves the cursor and switches to the wait cursor, so nested calls keep the
/// original for restoring.
/// </summary>
public void Update ( )
{
lockCount++;			if ( lockCount == 1 )
			{

				savedCursor = cursor;
				cursor = AppEnvironment.WaitCursor;
			}
		}
		
/// <summary>
/// Restores the saved cursor when the last level closes; an unmatched call throws.
/// </summary>
public void Repaint ( )
{

			lockCount--;
			if ( lockCount < 0 )
				throw new InvalidStateException ( );
			if ( lockCount == 0 )
			{

				cursor = savedCursor;
			}
		}
		
/// <summary>
/// While a lock shows the wait cursor, reports the cursor that will be restored instead.
/// </summary>
public Cursor GetCursor ( )
{

			if ( cursor == AppEnvironment.WaitCursor )
				return savedCursor;

			return cursor;
		}
		
/// <summary>
/// Rejects null and the wait cursor itself. During a lock the value goes to savedCursor, so it
/// takes effect when the lock ends without replacing the wait cursor.
/// </summary>
public void SetCursor ( Cursor value )
{

			if ( value == null )
				throw new InvalidArgumentException ( );

			if ( value == AppEnvironment.WaitCursor )
				throw new InvalidArgumentException ( );

			if ( cursor == AppEnvironment.WaitCursor )
			{

				savedCursor = value;
			}
			else
			{

				cursor = value;
			}
		}

		/// <summary>
		/// Each callback kind has a sender form and a no-argument form; the constructor allows at
		/// most one of each pair, and callers try the sender form first.
		/// </summary>
		public delegate void PressHandler ( Widget2 sender );
		PressHandler pressHandler = null;
		public delegate void PressAction ( );
		PressAction pressAction = null;
		public delegate void ActivateHandler ( Widget2 sender );
		ActivateHandler activateHandler = null;
		public delegate void ActivateAction ( );
		ActivateAction activateAction = null;
/// <summary>
/// Returns the lock nesting count.
/// </summary>
public int GetLayer()
{
return lockCount;
}
}
