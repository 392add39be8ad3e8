/*
 * Draws a vertical bar of fixed 28-pixel width with thirteen image buttons stacked from the top
 * and a text caption at the bottom, and forwards each button's action to the parent, cast as
 * SplitPanelHost. The static constructor builds every image once and all instances share them; the
 * private constructor sizes the panel, creates a scrolling bar and the widgets, and then adds the
 * instance to a static table. Children are recorded through SetParent and ask for repaints through
 * SetHitTarget or AttachMenu. Two nesting counters are pushed down to every child: Show/Arrange
 * keeps layout suspended while it is nonzero, and Update/Repaint keeps the wait cursor shown while
 * it is nonzero.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// Represents the drawing of a side bar with its buttons.
/// </summary>
internal sealed class SideBar : Panel, IMenuHost, IClickable, IControlElement
{
	// begin constructors

		/// <summary>
		/// Initializes and returns a side bar bound to the given parent.
		/// </summary>
		internal static SideBar Create(IControlElement ad_bindable, int i_size, Point pt_location, bool b_start_menu_layout)
		{
			SideBar l1_return = null;
			
			// The null check runs before construction, so a null parent never produces an instance
			// or a table entry (the constructor registers itself).
			if(ad_bindable == null) {throw new InvalidArgumentException();}
			l1_return = new SideBar(i_size, pt_location, b_start_menu_layout);
			// The parent records the new bar through its own SetParent, which happens only after
			// the bar is fully built and arranged.
			ad_bindable.SetParent(l1_return);
			return l1_return;
		}

		/// <summary>
		/// i_size becomes the panel height; the width is always 28. Everything runs between Show
		/// and Arrange, so layout stays suspended until the final Arrange brings the depth back to
		/// zero.
		/// </summary>
		private SideBar(int i_size, Point pt_location, bool b_start_menu_layout)
		{
			// The widget locals are needed only to chain positions: each button's Y is the
			// previous button's Y plus its Height() plus a gap.
			ScrollingBar scrollingbar_bar = null;
			Widget k1_0 = null;
			Widget k1_1 = null;
			Widget k1_2 = null;
			Widget k1_3 = null;
			Widget k1_4 = null;
			Widget k1_5 = null;
			Widget k1_6 = null;
			Widget k1_7 = null;
			Widget k1_8 = null;
			Widget k1_9 = null;
			Widget k1_10 = null;
			Widget k1_11 = null;
			Widget k1_12 = null;
			
			// Validate.
			if(i_size < 1) {throw new InvalidArgumentException();}
			
			// Initialize.
			Show();
			// UserPaint together with the empty OnPaintBackground means OnPaint alone draws the
			// whole surface, into a double buffer.
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			DoubleBuffered = true;
			Margin = new Padding(0);
			BorderStyle = BorderStyle.None;
			AutoSize = false;
			AutoScroll = false;
			// SetSize nests its own Show/Arrange inside the outer pair, so i_suspend goes 1→2→1
			// and layout is not resumed early. The width passed must be 28, or SetLeft throws.
			SetLocation(pt_location);
			SetSize(new Size(28, i_size));
			// On a fresh instance, b_active and b_shown both start true, so these two calls return
			// without changing anything.
			SetVisible(true);
			SetEnabled(true);
			
			// Add background tint displays.
			if(b_start_menu_layout)
			{
				// The bar goes to x=25, the same right-hand position that ToggleExpanded uses for
				// this orientation.
				b_right_orientation = true;
				scrollingbar_bar = ScrollingBar.CreateWithEnabled(this, new Point(25, 0), i_size, true, true);
				scrollingbar_bar.SetForeColor(Color.Gray);
				scrollingbar_bar.SetBorderColor(Color.WhiteSmoke);
			}
			else
			{
				b_right_orientation = false;
				// The bar goes to x=0, the left-hand position in ToggleExpanded.
				scrollingbar_bar = ScrollingBar.CreateWithEnabled(this, new Point(0, 0), i_size, true, false);
				scrollingbar_bar.SetForeColor(Color.Gray);
				scrollingbar_bar.SetBorderColor(Color.WhiteSmoke);
			}
			
			// Add buttons.
			k1_0 = Widget.Create(this, 0, 0, new Point(6, 6), new Size(16, 16), new Widget.WidgetSimpleHandler(OnCloseButton), new Widget.WidgetSimpleEventHandler(OnCloseButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_0.SetImageWithLayer(SideBar.pb_close, 0);
			k1_1 = Widget.Create(this, 0, 0, new Point(6, k1_0.Location().Y + k1_0.Height() + 5), new Size(16, 16), new Widget.WidgetSimpleHandler(OnCommitButton), new Widget.WidgetSimpleEventHandler(OnCommitButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_1.SetImageWithLayer(SideBar.pb_commit, 0);
			k1_2 = Widget.Create(this, 0, 0, new Point(6, k1_1.Location().Y + k1_1.Height() + 5), new Size(16, 16), new Widget.WidgetSimpleHandler(OnFlushButton), new Widget.WidgetSimpleEventHandler(OnFlushButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_2.SetImageWithLayer(SideBar.pb_flush, 0);
			k1_3 = Widget.Create(this, 0, 0, new Point(6, k1_2.Location().Y + k1_2.Height() + 5), new Size(16, 16), new Widget.WidgetSimpleHandler(OnUpdateButton), new Widget.WidgetSimpleEventHandler(OnUpdateButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_3.SetImageWithLayer(SideBar.pb_update, 0);
			// A gap of 45 instead of 5 starts a new group of buttons, the pane controls.
			k1_4 = Widget.Create(this, 0, 0, new Point(6, k1_3.Location().Y + k1_3.Height() + 45), new Size(16, 16), new Widget.WidgetSimpleHandler(OnLeftPaneButton), new Widget.WidgetSimpleEventHandler(OnLeftPaneButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_4.SetImageWithLayer(SideBar.pb_left_pane, 0);
			k1_5 = Widget.Create(this, 0, 0, new Point(6, k1_4.Location().Y + k1_4.Height() + 5), new Size(16, 16), new Widget.WidgetSimpleHandler(OnMaximizeLeftButton), new Widget.WidgetSimpleEventHandler(OnMaximizeLeftButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_5.SetImageWithLayer(SideBar.pb_maximize_left, 0);
			k1_6 = Widget.Create(this, 0, 0, new Point(6, k1_5.Location().Y + k1_5.Height() + 5), new Size(16, 16), new Widget.WidgetSimpleHandler(OnRightPaneButton), new Widget.WidgetSimpleEventHandler(OnRightPaneButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_6.SetImageWithLayer(SideBar.pb_right_pane, 0);
			k1_7 = Widget.Create(this, 0, 0, new Point(6, k1_6.Location().Y + k1_6.Height() + 5), new Size(16, 16), new Widget.WidgetSimpleHandler(OnMaximizeRightButton), new Widget.WidgetSimpleEventHandler(OnMaximizeRightButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_7.SetImageWithLayer(SideBar.pb_maximize_right, 0);
			k1_8 = Widget.Create(this, 0, 0, new Point(6, k1_7.Location().Y + k1_7.Height() + 5), new Size(16, 16), new Widget.WidgetSimpleHandler(OnExpandButton), new Widget.WidgetSimpleEventHandler(OnExpandButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_8.SetImageWithLayer(SideBar.pb_expand, 0);
			// A second gap of 45 starts the navigation group. These four buttons take their size
			// from their images (width of the measured text, height 16), not a fixed 16×16.
			k1_9 = Widget.Create(this, 0, 0, new Point(6, k1_8.Location().Y + k1_8.Height() + 45), new Size(SideBar.pb_first.GetOriginX(), SideBar.pb_first.GetOriginY()), new Widget.WidgetSimpleHandler(OnFirstButton), new Widget.WidgetSimpleEventHandler(OnFirstButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_9.SetImageWithLayer(SideBar.pb_first, 0);
			k1_10 = Widget.Create(this, 0, 0, new Point(6, k1_9.Location().Y + k1_9.Height() + 10), new Size(SideBar.pb_scroll_up.GetOriginX(), SideBar.pb_scroll_up.GetOriginY()), new Widget.WidgetSimpleHandler(OnScrollUpButton), new Widget.WidgetSimpleEventHandler(OnScrollUpButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_10.SetImageWithLayer(SideBar.pb_scroll_up, 0);
			k1_11 = Widget.Create(this, 0, 0, new Point(6, k1_10.Location().Y + k1_10.Height() + 10), new Size(SideBar.pb_scroll_down.GetOriginX(), SideBar.pb_scroll_down.GetOriginY()), new Widget.WidgetSimpleHandler(OnScrollDownButton), new Widget.WidgetSimpleEventHandler(OnScrollDownButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_11.SetImageWithLayer(SideBar.pb_scroll_down, 0);
			k1_12 = Widget.Create(this, 0, 0, new Point(6, k1_11.Location().Y + k1_11.Height() + 10), new Size(SideBar.pb_last.GetOriginX(), SideBar.pb_last.GetOriginY()), new Widget.WidgetSimpleHandler(OnLastButton), new Widget.WidgetSimpleEventHandler(OnLastButton), true, true, string.Empty, 0, Color.Silver, false);
			k1_12.SetImageWithLayer(SideBar.pb_last, 0);
			
			// Finish.
			Arrange();
			Register(this);
			return;
		}

	// end constructors

	// begin private interface

		// Maintenance.

			private const int i_result_height = 28;

			/// <summary>
			/// Height of the crop used for the arrow images (first, last, scroll up, scroll down).
			/// </summary>
			private const int i_start_menu_section_y_offset = 16;

			private const int i_start_menu_section_x_offset = 5;

			private const int i_start_menu_section_y_2_offset = 45;

			private const int i_control_top_start = 3;

			/// <summary>
			/// Extra width added to the caption crop on top of the text width and the 3-pixel text
			/// offset.
			/// </summary>
			private const int i_button_padding = 5;

			/// <summary>
			/// X and Y of -1 mean no press has been recorded. OnClick and OnDoubleClick fall back
			/// to this value only when their event args carry no position.
			/// </summary>
			private MouseEventArgs mouseeventargs_pressed = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

			/// <summary>
			/// The images in these static fields are built once in the static constructor and
			/// painted by every instance.
			/// </summary>
			private static PixelBuffer pb_background = null;

			private static PixelBuffer pb_caption = null;

			private static PixelBuffer pb_last = null;

			private static PixelBuffer pb_first = null;

			private static PixelBuffer pb_scroll_up = null;

			private static PixelBuffer pb_scroll_down = null;

			private static PixelBuffer pb_tile = null;

			private static PixelBuffer pb_close = null;

			private static PixelBuffer pb_commit = null;

			private static PixelBuffer pb_flush = null;

			private static PixelBuffer pb_update = null;

			private static PixelBuffer pb_left_pane = null;

			private static PixelBuffer pb_maximize_left = null;

			private static PixelBuffer pb_right_pane = null;

			private static PixelBuffer pb_maximize_right = null;

			private static PixelBuffer pb_expand = null;

			/// <summary>
			/// Grows by one entry for each Widget passed to SetParent, in binding order. Hit tests
			/// scan the buttons in this order and stop at the first match.
			/// </summary>
			private Widget[] k1_buttons = null;

			/// <summary>
			/// Depth of Update/Repaint nesting. The wait cursor is in effect while this is above
			/// zero.
			/// </summary>
			private int i_layer = 0;

			/// <summary>
			/// The cursor to restore when the wait cursor ends. SetCursor writes here while the
			/// wait cursor is active.
			/// </summary>
			private Cursor cursor_saved = Cursors.Default;

			private Cursor cursor_current = Cursors.Default;

			/// <summary>
			/// Follows Visible through Deactivate (true) and Reset (false).
			/// </summary>
			private bool b_shown = true;

			/// <summary>
			/// Follows Enabled through BeginDrag (true) and EndDrag (false).
			/// </summary>
			private bool b_active = true;

			/// <summary>
			/// The element chosen by the last click: either a button or the bar itself.
			/// OnDoubleClick uses it to favour the button hit before.
			/// </summary>
			private IControlElement ad_hit = null;

			/// <summary>
			/// Depth of Show/Arrange nesting. GetKind returns it, and SetParent compares it with a
			/// child's depth.
			/// </summary>
			private int i_suspend = 0;

			/// <summary>
			/// True while the styled bar sits at x=25, false while it sits at x=0.
			/// </summary>
			private bool b_right_orientation = true;

			/// <summary>
			/// Holds at most one styled element, because each SetParent with an IStyledElement
			/// replaces the array.
			/// </summary>
			private IStyledElement[] o1_bars = null;

			private static CriticalLock criticallock_instances = new CriticalLock();

			/// <summary>
			/// Slots are filled from the first null. When all are taken, Register grows the array
			/// by 1024.
			/// </summary>
			private static SideBar[] l1_instances = new SideBar[1024];

			/// <summary>
			/// The background strip is 28 wide and as tall as the primary screen's working area,
			/// filled with a horizontal gradient from black to (25,25,25). The caption, the arrow
			/// images and the 16×16 icons are then cut from inverted copies of it, so all images
			/// share its size scale.
			/// </summary>
			static SideBar()
			{
				Graphics graphics_lock_horizontal = null;
				Bitmap bitmap_horizontal = null;
				Brush brush_gradient = null;
				Rectangle rectangle_bar = default(Rectangle);
				PixelBuffer screen_base = null;
				Bitmap bitmap_screen = null;
				Size size = default(Size);
				Font font_text = null;
				int i_top = 0;
				int i_x = 0;
				bool b_swatch = false;
				
				// Initialize.
				for(int i1 = 0; i1 < l1_instances.Length; i1++) {l1_instances[i1] = null;}
				
				// Create screen image.
				try
				{
					// Because the strip matches the working-area height, a bar of that height or
					// less needs no tiling in OnPaint.
					bitmap_horizontal = new Bitmap(SideBar.i_result_height, Screen.PrimaryScreen.WorkingArea.Height);
					// The rectangle and the fill start one pixel outside and run two pixels
					// larger, so the gradient reaches every edge pixel.
					rectangle_bar = new Rectangle(new Point(0, 0), new Size(bitmap_horizontal.Width + 2, bitmap_horizontal.Height + 2));
					graphics_lock_horizontal = Graphics.FromImage(bitmap_horizontal);
					graphics_lock_horizontal.SmoothingMode = SmoothingMode.AntiAlias;
					try
					{
						brush_gradient = new LinearGradientBrush(rectangle_bar, Color.FromArgb(0, 0, 0), Color.FromArgb(25, 25, 25), LinearGradientMode.Horizontal);
						graphics_lock_horizontal.FillRectangle(brush_gradient, -1, -1, bitmap_horizontal.Width + 2, bitmap_horizontal.Height + 2);
						brush_gradient.Dispose();
					}
					catch(Exception)
					{
						if(brush_gradient != null) {try{brush_gradient.Dispose();}catch(Exception){}}
						graphics_lock_horizontal.FillRectangle(Brushes.Black, -1, -1, bitmap_horizontal.Width + 2, bitmap_horizontal.Height + 2);
					}
					graphics_lock_horizontal.Flush();
					pb_background = PooledBitmap.CreateFromBitmapOptional(0, bitmap_horizontal, false);
					bitmap_horizontal.Dispose(); bitmap_horizontal = null;
					graphics_lock_horizontal.Dispose(); graphics_lock_horizontal = null;
				}
				catch(Exception)
				{
					// Handle transient failure.
					if(bitmap_horizontal != null)
					{
						// A bitmap that was already created keeps whatever was drawn on it.
						// Without one, a blank strip of the same size is used, so pb_background is
						// set on every path.
						pb_background = PooledBitmap.CreateFromBitmapOptional(0, bitmap_horizontal, false);
						bitmap_horizontal.Dispose(); bitmap_horizontal = null;
					}
					else
					{
						pb_background = PooledBitmap.CreateBlank(0, SideBar.i_result_height, Screen.PrimaryScreen.WorkingArea.Height);
					}
					if(graphics_lock_horizontal != null) {graphics_lock_horizontal.Dispose(); graphics_lock_horizontal = null;}
				}
				
				// Create screen base for caption text.
				screen_base = pb_background.Invert();
				screen_base.IsEmpty();
				bitmap_screen = screen_base.ToBitmap();
				screen_base.Dispose(); screen_base = null;
				font_text = FontCache.GetFont("Verdana", 9.5f, FontStyle.Bold);
				// The caption text is measured first, so the text can be centred vertically and
				// the crop fits its width.
				size = StripCache.MeasureTextSize(bitmap_screen, AppEnvironment.StartupArgument + " LITE " + AppEnvironment.SecondaryArgument, font_text, true);
				// Subtraction binds tighter than >>, so Y is (height − text height) / 2. For
				// example, (900 − 16) >> 1 = 442.
				StripCache.DrawTextOnBitmap(bitmap_screen, AppEnvironment.StartupArgument + " LITE " + AppEnvironment.SecondaryArgument, font_text, Color.Silver, new Point(3, bitmap_screen.Height - size.Height >> 1), true);
				screen_base = PooledBitmap.CreateFromBitmapOptional(0, bitmap_screen, false);
				// Crop width is text width + 3 + 5. For a text 120 pixels wide, that gives 128.
				pb_caption = screen_base.CropTo(0, 0, size.Width + 3 + SideBar.i_button_padding, bitmap_screen.Height);
				pb_caption.IsSolid();
				screen_base.Dispose(); screen_base = null;
				bitmap_screen.Dispose(); bitmap_screen = null;
				screen_base = SideBar.pb_background;
				// The background loses the caption's height, so background height plus caption
				// height equals the original strip height. This is exactly the sum that OnPaint's
				// first case compares against.
				SideBar.pb_background = screen_base.CropTo(0, 0, screen_base.GetOriginX(), screen_base.GetOriginY() - SideBar.pb_caption.GetOriginY());
				screen_base.Dispose(); screen_base = null;
				FontCache.ReleaseFont(font_text); font_text = null;
				
				// Create first.
				font_text = FontCache.GetFont("Verdana", 12.0f, FontStyle.Bold);
				screen_base = SideBar.pb_background.Invert();
				screen_base.IsEmpty();
				bitmap_screen = screen_base.ToBitmap();
				screen_base.Dispose(); screen_base = null;
				size = StripCache.MeasureTextSize(bitmap_screen, ">>", font_text, true);
				i_top = bitmap_screen.Height - size.Height >> 1;
				StripCache.DrawTextOnBitmap(bitmap_screen, ">>", font_text, Color.Silver, new Point(0, i_top), true);
				screen_base = PooledBitmap.CreateFromBitmapOptional(0, bitmap_screen, false);
				SideBar.pb_first = screen_base.CropTo(0, 6, size.Width, SideBar.i_start_menu_section_y_offset);
				SideBar.pb_first.IsSolid();
				screen_base.Dispose(); screen_base = null;
				bitmap_screen.Dispose(); bitmap_screen = null;
				
				// Create last.
				screen_base = SideBar.pb_background.Invert();
				screen_base.IsSolid();
				bitmap_screen = screen_base.ToBitmap();
				screen_base.Dispose(); screen_base = null;
				size = StripCache.MeasureTextSize(bitmap_screen, ">>", font_text, true);
				i_top = bitmap_screen.Height - size.Height >> 1;
				StripCache.DrawTextOnBitmap(bitmap_screen, ">>", font_text, Color.Silver, new Point(0, i_top), true);
				screen_base = PooledBitmap.CreateFromBitmapOptional(0, bitmap_screen, false);
				SideBar.pb_last = screen_base.CropTo(0, 6, size.Width, SideBar.i_start_menu_section_y_offset);
				SideBar.pb_last.IsEmpty();
				screen_base.Dispose(); screen_base = null;
				bitmap_screen.Dispose(); bitmap_screen = null;
				
				// Create scroll up.
				screen_base = SideBar.pb_background.Invert();
				screen_base.IsEmpty();
				bitmap_screen = screen_base.ToBitmap();
				screen_base.Dispose(); screen_base = null;
				size = StripCache.MeasureTextSize(bitmap_screen, ">", font_text, true);
				i_top = bitmap_screen.Height - size.Height >> 1;
				StripCache.DrawTextOnBitmap(bitmap_screen, ">", font_text, Color.Silver, new Point(0, i_top), true);
				screen_base = PooledBitmap.CreateFromBitmapOptional(0, bitmap_screen, false);
				SideBar.pb_scroll_up = screen_base.CropTo(0, 6, size.Width, SideBar.i_start_menu_section_y_offset);
				SideBar.pb_scroll_up.IsSolid();
				screen_base.Dispose(); screen_base = null;
				bitmap_screen.Dispose(); bitmap_screen = null;
				
				// Create scroll down.
				screen_base = SideBar.pb_background.Invert();
				screen_base.IsSolid();
				bitmap_screen = screen_base.ToBitmap();
				screen_base.Dispose(); screen_base = null;
				size = StripCache.MeasureTextSize(bitmap_screen, ">", font_text, true);
				i_top = bitmap_screen.Height - size.Height >> 1;
				StripCache.DrawTextOnBitmap(bitmap_screen, ">", font_text, Color.Silver, new Point(0, i_top), true);
				screen_base = PooledBitmap.CreateFromBitmapOptional(0, bitmap_screen, false);
				SideBar.pb_scroll_down = screen_base.CropTo(0, 6, size.Width, SideBar.i_start_menu_section_y_offset);
				SideBar.pb_scroll_down.IsEmpty();
				screen_base.Dispose(); screen_base = null;
				bitmap_screen.Dispose(); bitmap_screen = null;
				
				// Cleanup.
				FontCache.ReleaseFont(font_text); font_text = null;
				
				// Create placeholder tile.
				SideBar.pb_tile = SideBar.pb_background.CropTo(0, 6, 16, 16);
				
				// Create commit, flush and update.
				SideBar.pb_commit = SideBar.pb_tile.Invert();
				// These calls pass an x, y, width and height inside the tile, plus Silver. The
				// commit icon covers the full 16×16, flush then adds a 16×1 strip at y=3, and
				// update uses a 16×4 strip at y=12.
				SideBar.pb_commit.TryInvokeFourIntsUintRefBool(0, 0, 16, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_flush = SideBar.pb_commit.Invert();
				SideBar.pb_flush.TryInvokeFourIntsUintRefBool(0, 3, 16, 1, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_update = SideBar.pb_tile.Invert();
				SideBar.pb_update.TryInvokeFourIntsUintRefBool(0, 12, 16, 4, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				
				// Create left pane.
				SideBar.pb_left_pane = SideBar.pb_tile.Invert();
				// Left pane adds one-column strips at x=3 and x=7. The maximized form below keeps
				// only x=3, and the right-hand pair mirrors this with x=12 and x=8.
				SideBar.pb_left_pane.TryInvokeFourIntsUintRefBool(0, 0, 16, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_left_pane.TryInvokeFourIntsUintRefBool(3, 0, 1, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_left_pane.TryInvokeFourIntsUintRefBool(7, 0, 1, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				
				// Create maximized left pane.
				SideBar.pb_maximize_left = SideBar.pb_tile.Invert();
				SideBar.pb_maximize_left.TryInvokeFourIntsUintRefBool(0, 0, 16, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_maximize_left.TryInvokeFourIntsUintRefBool(3, 0, 1, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				
				// Create right pane.
				SideBar.pb_right_pane = SideBar.pb_tile.Invert();
				SideBar.pb_right_pane.TryInvokeFourIntsUintRefBool(0, 0, 16, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_right_pane.TryInvokeFourIntsUintRefBool(12, 0, 1, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_right_pane.TryInvokeFourIntsUintRefBool(8, 0, 1, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				
				// Create maximized right pane.
				SideBar.pb_maximize_right = SideBar.pb_tile.Invert();
				SideBar.pb_maximize_right.TryInvokeFourIntsUintRefBool(0, 0, 16, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				SideBar.pb_maximize_right.TryInvokeFourIntsUintRefBool(12, 0, 1, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
				
				// Create expand.
				SideBar.pb_expand = SideBar.pb_commit.Invert();
				
				// Create close.
				screen_base = SideBar.pb_tile.Invert();
				bitmap_screen = screen_base.ToBitmap();
				screen_base.Dispose(); screen_base = null;
				font_text = FontCache.GetFont("Verdana", 11.0f, FontStyle.Bold);
				size = StripCache.MeasureTextSize(bitmap_screen, "X", font_text, true);
				i_top = bitmap_screen.Height - size.Height >> 1;
				// Centres "X" horizontally the same way i_top centres it vertically. For a glyph
				// 10 pixels wide, i_x is (16 − 10) >> 1 = 3.
				i_x = bitmap_screen.Width - size.Width >> 1;
				StripCache.DrawTextOnBitmap(bitmap_screen, "X", font_text, Color.Silver, new Point(i_x, i_top), true);
				SideBar.pb_close = PooledBitmap.CreateFromBitmapOptional(0, bitmap_screen, false);
				bitmap_screen.Dispose(); bitmap_screen = null;
				FontCache.ReleaseFont(font_text); font_text = null;
				SideBar.pb_close.TryInvokeFourIntsUintRefBool(0, 0, 16, 16, (uint)Color.Silver.ToArgb(), 1, ref b_swatch);
			}

			/// <summary>
			/// Spins until TryEnter gives a nonzero lock id, then stores the control in the first
			/// free slot. If no slot is free, it doubles the table in steps of 1024: with 1024
			/// slots full, the new array has 2048 and the control goes to index 1024. The lock is
			/// released on every path that leaves the try.
			/// </summary>
			private static void Register(SideBar l1_control)
			{
				int i_lock_id = 0;
				SideBar[] l1_retain = null;
				
				// Validate.
				if(l1_control == null) {throw new InvalidArgumentException();}
				
				// Any exception inside, including the duplicate check, reaches the catch. The
				// catch releases the lock and returns without storing anything.
				try
				{
					// Acquire thread lock.
					do {SideBar.criticallock_instances.TryEnter(ref i_lock_id);} while(i_lock_id == 0);
					
					// Validate.
					for(int i1 = 0; i1 < SideBar.l1_instances.Length; i1++) {if(SideBar.l1_instances[i1] == l1_control) {throw new InvalidStateException();}}
					
					// Store.
					for(int i2 = 0; i2 < SideBar.l1_instances.Length; i2++)
					{
						if(SideBar.l1_instances[i2] == null)
						{
							SideBar.l1_instances[i2] = l1_control;
							// This path returns right away, so the lock id is not reset. The catch
							// cannot run afterwards.
							SideBar.criticallock_instances.Exit(i_lock_id);
							return;
						}
					}
					
					// Extend.
					l1_retain = SideBar.l1_instances;
					SideBar.l1_instances = new SideBar[l1_retain.Length + 1024];
					// The old array is cleared while it is copied, so it holds no references once
					// it is replaced.
					for(int i3 = 0; i3 < l1_retain.Length; i3++) {SideBar.l1_instances[i3] = l1_retain[i3]; l1_retain[i3] = null;}
					SideBar.l1_instances[l1_retain.Length] = l1_control;
					for(int i4 = l1_retain.Length + 1; i4 < SideBar.l1_instances.Length; i4++) {SideBar.l1_instances[i4] = null;}
				    l1_retain = null;
				    // i_lock_id is reset to 0 so the catch cannot release the lock a second time.
				    SideBar.criticallock_instances.Exit(i_lock_id); i_lock_id = 0;
				}
				catch(Exception)
				{
					if(i_lock_id != 0) {SideBar.criticallock_instances.Exit(i_lock_id); i_lock_id = 0;}
				}
			}

		// Layout.

			protected sealed override void OnMouseDown(MouseEventArgs e)
			{
				// Keeps a copy of the press so a click raised without position data can still be
				// hit-tested.
				mouseeventargs_pressed = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
				base.OnMouseDown(e);
				return;
			}

			protected sealed override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp(e);
				// Resets to the no-press value only after the base handler has run.
				mouseeventargs_pressed = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
				return;
			}

			/// <summary>
			/// Takes the point from the event args or, failing that, from the recorded press; with
			/// neither, it throws. A right-button click changes nothing. Otherwise the first button
			/// whose IsHit accepts the point becomes ad_hit, and if none does, the bar itself does.
			/// </summary>
			protected sealed override void OnClick(EventArgs e)
			{
				MouseEventArgs mouseeventargs_arguments = null;
				bool b_processed = false;
				Point pt = default(Point);
				
				if(e is MouseEventArgs)
				{
					mouseeventargs_arguments = e as MouseEventArgs;
					pt.X = mouseeventargs_arguments.X;
					pt.Y = mouseeventargs_arguments.Y;
					if(mouseeventargs_arguments.Button == MouseButtons.Right) {return;}
				}
				else if(mouseeventargs_pressed.X >= 0 && mouseeventargs_pressed.Y >= 0)
				{
					pt.X = mouseeventargs_pressed.X;
					pt.Y = mouseeventargs_pressed.Y;
					if(mouseeventargs_pressed.Button == MouseButtons.Right) {return;}
				}
				else {throw new InvalidStateException();}
				
				if(k1_buttons != null)
				{
					for(int i = 0; i < k1_buttons.Length; i++)
					{
						b_processed = k1_buttons[i].IsHit(pt);
						if(b_processed) {ad_hit = k1_buttons[i]; return;}
					}
				}

				ad_hit = this;
				return;
			}

			/// <summary>
			/// Same source rules as OnClick. The button hit by the previous click is checked with
			/// IsOver rather than IsHit, so a double-click on it stays with that button.
			/// </summary>
			protected sealed override void OnDoubleClick(EventArgs e)
			{
				MouseEventArgs mouseeventargs_arguments = null;
				bool b_processed = false;
				Point pt = default(Point);
				
				if(e is MouseEventArgs)
				{
					mouseeventargs_arguments = e as MouseEventArgs;
					pt.X = mouseeventargs_arguments.X;
					pt.Y = mouseeventargs_arguments.Y;
					if(mouseeventargs_arguments.Button == MouseButtons.Right) {return;}
				}
				else if(mouseeventargs_pressed.X >= 0 && mouseeventargs_pressed.Y >= 0)
				{
					pt.X = mouseeventargs_pressed.X;
					pt.Y = mouseeventargs_pressed.Y;
					if(mouseeventargs_pressed.Button == MouseButtons.Right) {return;}
				}
				else {throw new InvalidStateException();}
				
				if(k1_buttons != null)
				{
					for(int i = 0; i < k1_buttons.Length; i++)
					{
						if(ad_hit == k1_buttons[i]) {b_processed = k1_buttons[i].IsOver(pt);}
						else {b_processed = k1_buttons[i].IsHit(pt);}
						if(b_processed) {ad_hit = k1_buttons[i]; return;}
					}
				}

				ad_hit = this;
				return;
			}

			/// <summary>
			/// This handler and the ones below each require Parent to be a SplitPanelHost;
			/// otherwise the as-cast yields null and the call throws NullReferenceException.
			/// </summary>
			private void OnCloseButton()
			{
				((Parent as SplitPanelHost)).CloseParentForm();
			}

			private void OnUpdateButton()
			{
				((Parent as SplitPanelHost)).NotifyParentUpdate();
			}

			private void OnCommitButton()
			{
				((Parent as SplitPanelHost)).NotifyParentCommit();
			}

			private void OnFlushButton()
			{
				((Parent as SplitPanelHost)).NotifyParentFlush();
			}

			private void OnExpandButton()
			{
				((Parent as SplitPanelHost)).EnsureExpanded();
				return;
			}

			private void OnLeftPaneButton()
			{
				((Parent as SplitPanelHost)).ShowLeftPane();
				return;
			}

			private void OnRightPaneButton()
			{
				((Parent as SplitPanelHost)).ShowRightPane();
				return;
			}

			private void OnMaximizeLeftButton()
			{
				((Parent as SplitPanelHost)).MaximizeLeftPane();
				return;
			}

			private void OnMaximizeRightButton()
			{
				((Parent as SplitPanelHost)).MaximizeRightPane();
				return;
			}

			private void OnLastButton()
			{
				((Parent as SplitPanelHost)).MoveToLast();
				return;
			}

			private void OnFirstButton()
			{
				((Parent as SplitPanelHost)).MoveToFirst();
				return;
			}

			private void OnScrollUpButton()
			{
				((Parent as SplitPanelHost)).ScrollUp();
				return;
			}

			private void OnScrollDownButton()
			{
				((Parent as SplitPanelHost)).ScrollDown();
				return;
			}

			/// <summary>
			/// Swaps the orientation flag and moves the styled bar between x=0 and x=25. It needs
			/// o1_bars to be set.
			/// </summary>
			internal void ToggleExpanded()
			{
				if(b_right_orientation)
				{
					b_right_orientation = false;
					o1_bars[0].SetLocation(new Point(0, 0));
				}
				else
				{
					b_right_orientation = true;
					o1_bars[0].SetLocation(new Point(25, 0));
				}
				return;
			}

			/// <summary>
			/// The element must be one of this bar's buttons, or it throws. No repaint happens
			/// while suspended, hidden, not visible, without a parent, when the parent's GetKind is
			/// nonzero, or when the element lies wholly left or right of the bar. For example,
			/// X=−16 with width 16 gives 0, so it is skipped.
			/// </summary>
			public void SetHitTarget(IPointerTarget m1_retain, bool b_cache_mode)
			{
				bool b_display = false;
				
				if(k1_buttons == null || k1_buttons.Length == 0) {throw new InvalidStateException();}
				for(int i = 0; i < k1_buttons.Length; i++) {if(k1_buttons[i] == m1_retain) {b_display = true; break;}}
				if(!b_display) {throw new InvalidStateException();}
				if(i_suspend != 0) {return;}
				if(!b_shown) {return;}
				if(!IsActive()) {return;}
				if(Parent == null) {return;}
				if((Parent as IControlElement).GetKind() != 0) {return;}
				if(m1_retain.Location().X + m1_retain.Width() <= 0) {return;}
				if(m1_retain.Location().X >= Width()) {return;}
				
				// In cache mode the whole bar is invalidated; otherwise only the element's
				// rectangle is.
				if(b_cache_mode) {Invalidate();}
				else {Invalidate(new Rectangle(m1_retain.Location().X, m1_retain.Location().Y, m1_retain.Width(), m1_retain.Height()));}
				return;
			}

			internal void ShowPanel()
			{
				// Despite the names, Deactivate shows the element and Reset hides it, matching
				// this class's own pair of methods.
				o1_bars[0].Deactivate();
				o1_bars[0].ShowBorder();
				return;
			}

			internal void HidePanel()
			{
				o1_bars[0].HideBorder();
				o1_bars[0].Reset();
				return;
			}

			/// <summary>
			/// The same gates as SetHitTarget apply, but the element must be the bound styled bar.
			/// </summary>
			public void AttachMenu(IStyledElement o1_retain, bool b_cache_mode)
			{
				bool b_display = false;
				
				if(o1_bars == null || o1_bars.Length == 0) {throw new InvalidStateException();}
				for(int i = 0; i < o1_bars.Length; i++) {if(o1_bars[i] == o1_retain) {b_display = true; break;}}
				if(!b_display) {throw new InvalidStateException();}
				if(i_suspend != 0) {return;}
				if(!b_shown) {return;}
				if(!IsActive()) {return;}
				if(Parent == null) {return;}
				if((Parent as IControlElement).GetKind() != 0) {return;}
				if(o1_retain.Location().X + o1_retain.Width() <= 0) {return;}
				if(o1_retain.Location().X >= Width()) {return;}
				
				if(b_cache_mode) {Invalidate();}
				else {Invalidate(new Rectangle(o1_retain.Location().X, o1_retain.Location().Y, o1_retain.Width(), o1_retain.Height()));}
				return;
			}

			/// <summary>
			/// Nothing is drawn while i_suspend is nonzero. Let B be the background height and C
			/// the caption height. If the height equals B+C, both are painted at natural size. If
			/// it is at most C, only the caption is painted, at y = Height − C. If it is below B+C,
			/// the background is scaled to Height − C. If it is taller, the background is tiled.
			/// Buttons and the bar are drawn last, on top.
			/// </summary>
			protected sealed override void OnPaint(PaintEventArgs e)
			{
				int i_control_height = 0;
				int i_y_graphics = 0;
				int i_y_end = 0;
				
				// Display content.
				if(i_suspend == 0)
				{
					// Display background.
					if(SideBar.pb_background != null && SideBar.pb_caption != null)
					{
						if(base.Height == SideBar.pb_background.GetOriginY() + SideBar.pb_caption.GetOriginY())
						{
							SideBar.pb_background.PaintTo(e.Graphics, 0, 0);
							SideBar.pb_caption.PaintTo(e.Graphics, 0, base.Height - SideBar.pb_caption.GetOriginY());
						}
						else if(base.Height <= SideBar.pb_caption.GetOriginY())
						{
							SideBar.pb_caption.PaintTo(e.Graphics, 0, base.Height - SideBar.pb_caption.GetOriginY());
						}
						else if(base.Height < SideBar.pb_background.GetOriginY() + SideBar.pb_caption.GetOriginY())
						{
							SideBar.pb_background.PaintScaledTo(e.Graphics, 0, 0, (uint)SideBar.pb_background.GetOriginX(), (uint)(base.Height - SideBar.pb_caption.GetOriginY()));
							SideBar.pb_caption.PaintTo(e.Graphics, 0, base.Height - SideBar.pb_caption.GetOriginY());
						}
						else
						{
							// Display top.
							SideBar.pb_background.PaintTo(e.Graphics, 0, 0);

							// Display middle.
							i_y_graphics = SideBar.pb_background.GetOriginY();
							// For example, with B=900, C=100 and Height=2100, y_end is 2000. The
							// loop paints a full tile at 900, moving to 1800, then scales the
							// remaining 200 pixels.
							i_y_end = base.Height - SideBar.pb_caption.GetOriginY();
							while(true)
							{
								i_control_height = i_y_end - i_y_graphics;
								if(i_control_height <= SideBar.pb_background.GetOriginY()) {SideBar.pb_background.PaintScaledTo(e.Graphics, 0, i_y_graphics, (uint)SideBar.pb_background.GetOriginX(), (uint)i_control_height); break;}
								SideBar.pb_background.PaintTo(e.Graphics, 0, i_y_graphics);
								i_y_graphics += SideBar.pb_background.GetOriginY();
							}
							
							// Display bottom.
							SideBar.pb_caption.PaintTo(e.Graphics, 0, base.Height - SideBar.pb_caption.GetOriginY());
						}
					}
					
					// Display content.
					if(k1_buttons != null) {for(int i1 = 0; i1 < k1_buttons.Length; i1++) {k1_buttons[i1].Draw(e.Graphics, e.ClipRectangle);}}
					for(int i2 = 0; i2 < o1_bars.Length; i2++) {o1_bars[i2].Draw(e.Graphics, e.ClipRectangle);}
				}
				
				// Finish.
				return;
			}

			protected sealed override void OnPaintBackground(PaintEventArgs e)
			{
				// Prevent flickering.
				// No background paint.
				return;
			}

			public new Point Location()
			{
				return base.Location;
			}

			public Size ElementSize()
			{
				return base.Size;
			}

			/// <summary>
			/// This accessor and SetSize are the IControlElement-style wrappers over the base
			/// Location and Size.
			/// </summary>
			public void SetLocation(Point pt)
			{
				base.Location = pt;
				return;
			}

			/// <summary>
			/// Does nothing if the size is unchanged. Otherwise it sets both sizes inside a
			/// Show/Arrange pair, so there is at most one layout resume and one invalidate.
			/// </summary>
			public void SetSize(Size sz)
			{
				if(sz.Width != Width() || sz.Height != Height())
				{
					Show();
					SetLeft(sz.Width);
					SetTop(sz.Height);
					Arrange();
				}

				return;
			}

			/// <summary>
			/// Sets the width, and only 28 is accepted; any other value throws.
			/// </summary>
			public void SetLeft(int i)
			{
				if(i != SideBar.i_result_height) {throw new InvalidArgumentException();}
				if(base.Width != i) {base.Width = i;}
				return;
			}

			/// <summary>
			/// Sets the height, which must be at least 1.
			/// </summary>
			public void SetTop(int i)
			{
				if(i < 1) {throw new InvalidArgumentException();}
				if(base.Height != i) {base.Height = i;}
				return;
			}

			public new int Width()
			{
				return base.Width;
			}

			public new int Height()
			{
				return base.Height;
			}

			/// <summary>
			/// Reports the visibility flag kept by Deactivate and Reset.
			/// </summary>
			public bool IsPressed()
			{
				return b_shown;
			}

			/// <summary>
			/// Makes the bar visible. It returns early if already shown, so repeated calls do
			/// nothing.
			/// </summary>
			public void Deactivate()
			{
				if(b_shown) {return;}
				b_shown = true;
				this.Visible = true;
				return;
			}

			/// <summary>
			/// Hides the bar. It returns early if already hidden.
			/// </summary>
			public void Reset()
			{
				if(!b_shown) {return;}
				b_shown = false;
				this.Visible = false;
				return;
			}

			/// <summary>
			/// Toggles visibility: a shown bar is hidden and a hidden bar is shown.
			/// </summary>
			public void Activate()
			{
				if(b_shown) {Reset();}
				else {Deactivate();}
				return;
			}

			/// <summary>
			/// Maps onto visibility, not Enabled: true shows the bar and false hides it.
			/// </summary>
			public void SetEnabled(bool b)
			{
				if(b) {Deactivate();}
				else {Reset();}
				return;
			}

			public bool IsEnabled()
			{
				return this.Enabled;
			}

			/// <summary>
			/// Used by the repaint gates in SetHitTarget and AttachMenu.
			/// </summary>
			public bool IsActive()
			{
				return this.Visible;
			}

			/// <summary>
			/// Reports the flag kept by BeginDrag and EndDrag, which follows Enabled.
			/// </summary>
			public bool IsDragging()
			{
				return b_active;
			}

			/// <summary>
			/// Sets Enabled to true. It returns early if already active.
			/// </summary>
			public void BeginDrag()
			{
				if(b_active) {return;}
				b_active = true;
				Enabled = true;
				return;
			}

			/// <summary>
			/// Sets Enabled to false. It returns early if already inactive.
			/// </summary>
			public void EndDrag()
			{
				if(!b_active) {return;}
				b_active = false;
				Enabled = false;
				return;
			}

			/// <summary>
			/// Toggles the Enabled state through EndDrag and BeginDrag.
			/// </summary>
			public void Collapse()
			{
				if(b_active) {EndDrag();}
				else {BeginDrag();}
				return;
			}

			/// <summary>
			/// Maps onto Enabled, not Visible: true calls BeginDrag and false calls EndDrag.
			/// </summary>
			public void SetVisible(bool b)
			{
				if(b) {BeginDrag();}
				else {EndDrag();}
				return;
			}

			/// <summary>
			/// Any real child control added to the panel throws. Children take part only through
			/// SetParent and are painted by OnPaint.
			/// </summary>
			protected sealed override void OnControlAdded(ControlEventArgs e)
			{
				base.OnControlAdded(e);
				if(e.Control != null) {throw new InvalidStateException();}
				return;
			}

			/// <summary>
			/// Forces the width back to 28 after any resize, and gives the styled bar the new
			/// height.
			/// </summary>
			protected sealed override void OnSizeChanged(EventArgs e)
			{
				base.OnSizeChanged(e);
				if(this.Width() != SideBar.i_result_height) {SetLeft(SideBar.i_result_height);}
				if(o1_bars != null) {o1_bars[0].SetTop(Height());}
				return;
			}

			/// <summary>
			/// Increments the suspend depth; only the first level calls SuspendLayout. The call is
			/// passed to every child, and each call must be matched by Arrange.
			/// </summary>
			public new void Show()
			{
				i_suspend++;
				if(i_suspend == 1) {SuspendLayout();}
				if(k1_buttons != null) {for(int i = 0; i < k1_buttons.Length; i++) {k1_buttons[i].Show();}}
				if(o1_bars != null) {for(int i = 0; i < o1_bars.Length; i++) {o1_bars[i].Show();}}
				return;
			}

			/// <summary>
			/// Decrements the suspend depth and throws if it goes below zero. Children are arranged
			/// at every level, but layout resumes and the bar is invalidated only when the depth
			/// reaches zero and the bar is shown, visible and parented by a kind-0 element.
			/// </summary>
			public void Arrange()
			{
				i_suspend--;
				if(i_suspend < 0) {throw new InvalidStateException();}
				if(k1_buttons != null) {for(int i = 0; i < k1_buttons.Length; i++) {k1_buttons[i].Arrange();}}
				if(o1_bars != null) {for(int i = 0; i < o1_bars.Length; i++) {o1_bars[i].Arrange();}}
				if(i_suspend == 0)
				{
					ResumeLayout(true);
					if(!b_shown) {return;}
					if(!this.Visible) {return;}
					if(Parent == null) {return;}
					if((Parent as IControlElement).GetKind() != 0) {return;}
					Invalidate();
				}
				return;
			}

			/// <summary>
			/// The bar paints itself in OnPaint, so this call does nothing.
			/// </summary>
			public void Draw(Graphics g, Rectangle rect)
			{
				// Not applicable.
				return;
			}

			/// <summary>
			/// Brings a new child up to this bar's depths before accepting it. The target suspend
			/// depth is i_suspend, plus 1 if the child can render, and the child gets the missing
			/// Show calls. For example, during construction i_suspend is 1, so a rendering child at
			/// depth 0 gets two Show calls. A child deeper than the target, or with a higher layer
			/// than this bar, throws. Layers are matched with Update in the same way.
			/// </summary>
			public void SetParent(IControlElement ad_bindable)
			{
				int i = 0;
				int i_parent = 0;
				Widget[] k1 = null;
				
				// Validate.
				if(o1_bars != null && ad_bindable is AnimatedBar) {throw new InvalidStateException();}
				if(ad_bindable == null) {throw new InvalidStateException();}
				if(ad_bindable is IDisplayable && (ad_bindable as IDisplayable).CanRender()) {i_parent = 1;}
				if(i_suspend + i_parent != ad_bindable.GetKind())
				{
					i = i_suspend + i_parent - ad_bindable.GetKind();
					if(i > 0) {for(int i1 = 0; i1 < i; i1++) {ad_bindable.Show();}}
					else {throw new InvalidStateException();}
				}
				if(i_layer != ad_bindable.GetLayer())
				{
					i = i_layer - ad_bindable.GetLayer();
					if(i > 0) {for(int i1 = 0; i1 < i; i1++) {ad_bindable.Update();}}
					else {throw new InvalidStateException();}
				}

				// Accept.
				if(ad_bindable is IStyledElement)
				{
					o1_bars = new IStyledElement[1];
					o1_bars[0] = ad_bindable as IStyledElement;
				}
				else if(ad_bindable is Widget)
				{
					if(k1_buttons == null)
					{
						k1_buttons = new Widget[1];
						k1_buttons[0] = ad_bindable as Widget;
					}
					else
					{
						k1 = k1_buttons;
						k1_buttons = new Widget[k1.Length + 1];
						for(int i1 = 0; i1 < k1.Length; i1++) {k1_buttons[i1] = k1[i1];}
						k1 = null;
						k1_buttons[k1_buttons.Length - 1] = ad_bindable as Widget;
					}
				}
				else {throw new InvalidStateException();}
				return;
			}

			/// <summary>
			/// The colour is ignored; the background always comes from the shared images.
			/// </summary>
			public void SetBackColor(Color co)
			{
				return;
			}

			/// <summary>
			/// Returns the Show/Arrange depth, which SetParent and the repaint gates compare.
			/// </summary>
			public int GetKind()
			{
				return i_suspend;
			}

			public bool IsLocked()
			{
				return false;
			}

			public bool IsReadOnly()
			{
				return true;
			}
			
			/// <summary>
			/// This bar accepts no keys, so every call throws.
			/// </summary>
			public bool ProcessKey(Keys k)
			{
				throw new InvalidStateException();
			}

			/// <summary>
			/// Increments the layer depth. On the first level it saves the current cursor, switches
			/// to the wait cursor and sends message 32 to its own handle so WndProc applies the
			/// change. Children are updated at every level.
			/// </summary>
			public new void Update()
			{
				i_layer++;
				if(i_layer == 1)
				{
					cursor_saved = cursor_current;
					cursor_current = AppEnvironment.WaitCursor;
					if(Handle != IntPtr.Zero) {NativeMethods.SendMessage(Handle, 32, Handle, (IntPtr)1);}
				}
				if(k1_buttons != null) {for(int i = 0; i < k1_buttons.Length; i++) {k1_buttons[i].Update();}}
				if(o1_bars != null) {for(int i = 0; i < o1_bars.Length; i++) {o1_bars[i].Update();}}
				return;
			}

			/// <summary>
			/// Decrements the layer depth and throws if it goes below zero. At zero it restores the
			/// saved cursor and sends message 32 again.
			/// </summary>
			public void Repaint()
			{
				i_layer--;
				if(i_layer < 0) {throw new InvalidStateException();}
				if(k1_buttons != null) {for(int i = 0; i < k1_buttons.Length; i++) {k1_buttons[i].Repaint();}}
				if(o1_bars != null) {for(int i = 0; i < o1_bars.Length; i++) {o1_bars[i].Repaint();}}
				if(i_layer != 0) {return;}
				cursor_current = cursor_saved;
				if(Handle != IntPtr.Zero) {NativeMethods.SendMessage(Handle, 32, Handle, (IntPtr)1);}
				return;
			}

			/// <summary>
			/// While the wait cursor is showing, returns the cursor that will come back afterwards.
			/// </summary>
			public Cursor GetCursor()
			{
				if(cursor_current == AppEnvironment.WaitCursor) {return cursor_saved;}
				return cursor_current;
			}

			/// <summary>
			/// Null and the wait cursor are rejected. While waiting, only the saved cursor changes,
			/// so the new cursor appears when Repaint reaches depth zero.
			/// </summary>
			public void SetCursor(Cursor c)
			{
				if(c == (Cursor)null) {throw new InvalidArgumentException();}
				if(c == AppEnvironment.WaitCursor) {throw new InvalidArgumentException();}
				if(cursor_current == AppEnvironment.WaitCursor) {cursor_saved = c; return;}
				cursor_current = c;
				if(Handle != IntPtr.Zero) {NativeMethods.SendMessage(Handle, 32, Handle, (IntPtr)1);}
				return;
			}

			public int GetLayer()
			{
				return i_layer;
			}

			/// <summary>
			/// On message 32, copies cursor_current into the control's Cursor before the base
			/// handler runs, so the cursor chosen by Update, Repaint or SetCursor is applied.
			/// </summary>
			protected sealed override void WndProc(ref Message m)
			{
				int i_message_id = 0;
				
				// Process action.
				i_message_id = m.Msg;
				if(i_message_id == 32)
				{
					if(Cursor != cursor_current) {Cursor = cursor_current;}
					base.WndProc(ref m);
					return;
				}
				base.WndProc(ref m);
				return;
			}

	// end private interface
}
