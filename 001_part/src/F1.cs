using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Command button object.
/// This object draws a text that reacts to clicks and shortcut keys.
/// </summary>
internal sealed partial class CommandButton : IVisualElement
{  
 // Hit area padding.
 public const int HitPadding = 8;

 // Vertical alignment constants.
 public const int VAlignNear   = 0;
 public const int VAlignCenter = 1;
 public const int VAlignFar    = 2;

 // Horizontal alignment constants.
 public const int HAlignNear   = 0;
 public const int HAlignCenter = 1;
 public const int HAlignFar    = 2;



 private HoverTracker tracker;        // Tracker of the owner.
 private bool invalid;                // Invalid flag.
 private int busyCount;               // Cursor disable count.
 private Cursor savedCursor;          // Old display cursor.
 private Cursor cursor;               // Display cursor.
 private ClickHandler clickHandler;   // External method to support a mouse left click event.
 private ActionHandler actionHandler; // External method to support a mouse left click event.
 private bool renderBlocked;          // Render block flag.
 private bool optionFlag;
 private bool secondaryFlag;
 private bool visible;                // Visible flag.
 private bool enabled;                // Enabled flag.
 private Size size;                   // Size.
 private Size textSize;               // Text area size.
 private Point location;              // Position.
 private Color enabledColor;          // Color at enabled state.
 private Brush enabledBrush;          // Text at enabled state.
 private Color disabledColor;         // Color at disabled state.
 private Brush disabledBrush;         // Text at disabled state.
 private Font font;                   // Font.
 private string caption;              // Text string.
 private float fontSize;              // Font size.
 private FontStyle fontStyle;         // Font style.
 private string text;                 // Name.
 private Control owner;               // Control holding this object.

 // Current values of Text alignment and spacing.
 private int verticalAlign;
 private int horizontalAlign;
 private int offsetY;
 private int offsetX;

 // Frame for mouse hilighting.
 private bool highlight;

 // Render suppression counter.
 private int suppressCount;

 // Instance registry.
 private static SpinLock registryLock;
 private static CommandButton[] registry;

 // Static constructor.
 static CommandButton()
 {
    registryLock = null;
    registry = null;

    registryLock = new SpinLock();

    // Initial capacity is 1024 empty slots; Register grows it in steps of the same size.
    registry = new CommandButton[1024];
    for (int i = 0; i < registry.Length; i++)
        registry[i] = null;
 }
// End of static constructor.


 // The method to create and register an instance.
 internal static CommandButton Create(IVisualElement owner, string s1, ClickHandler s2, Point s3, bool b1, Size s4)
 {
    return CreateWithOptions(owner, s1, s2, s3, b1, s4, true, true);
 }
// End of public static method.

 // The method to create and register an instance.
 internal static CommandButton CreateVisible(IVisualElement owner, string s1, ClickHandler s2, Point s3, bool b1, Size s4, bool b2)
 {
    return CreateWithOptions(owner, s1, s2, s3, b1, s4, b2, true);
 }
// End of public static method.

 // The method to create and register an instance.
 internal static CommandButton CreateWithOptions(IVisualElement owner, string s1, ClickHandler s2, Point s3, bool b1, Size s4, bool b2, bool b3)
 {
    CommandButton instance = null;

    instance = new CommandButton(owner, s1, s2, null, s3, b1, s4, b2, b3);

    owner.SetParent(instance);

    return instance;
 }
// End of public static method.

 // The method to create and register an instance.
 internal static CommandButton CreateAction(IVisualElement owner, string s1, ActionHandler s2, Point s3, bool b1, Size s4)
 {
    return CreateActionWithOptions(owner, s1, s2, s3, b1, s4, true, true);
 }
// End of public static method.

 // The method to create and register an instance.
 internal static CommandButton CreateActionVisible(IVisualElement owner, string s1, ActionHandler s2, Point s3, bool b1, Size s4, bool b2)
 {
    return CreateActionWithOptions(owner, s1, s2, s3, b1, s4, b2, true);
 }
// End of public static method.

 // The method to create and register an instance.
 internal static CommandButton CreateActionWithOptions(IVisualElement owner, string s1, ActionHandler s2, Point s3, bool b1, Size s4, bool b2, bool b3)
 {
    CommandButton instance = null;

    instance = new CommandButton(owner, s1, null, s2, s3, b1, s4, b2, b3);

    owner.SetParent(instance);

    return instance;
 }
// End of public static method.

 private static void Register(CommandButton s1)
 {
    int i = 0;
    CommandButton[] temp;

    if (s1 == null)
        throw new NullArgumentFault();

    try
    {
       do
       {    
          // Spins until TryAcquire sets i to nonzero. i also records that the lock is held, so the
          // catch block releases it only when it was actually taken.
          registryLock.TryAcquire(ref i);
       }
       while (i == 0);
       
       // Look for existing entry.
       for (int j = 0; j < registry.Length; j++)
       {
          // This is a reference comparison, so only the very same instance counts as a duplicate.
          // Registering an instance twice throws here, and the catch below releases the lock and
          // absorbs the fault.
          if ((object)registry[j] == (object)s1)
             throw new InvalidStateFault();
       }
       // End of for loop to look for existing entry.


       // Look for available slot.
       for (int j = 0; j < registry.Length; j++)
       {
          if (registry[j] == null)
          {
             registry[j] = s1;

             // The lock is released before this early return because the Release at the end of the
             // try block is skipped on this path.
             registryLock.Release(i);

             return;
          }
       }
       // End of for loop to look for available slot.


       // Re-allocate the array.
       temp = registry;

       // The registry grows by 1024 slots whenever no free slot is left. For example, a full
       // 1024-slot array becomes 2048 slots, and the new instance takes index 1024, the first slot
       // past the copied entries.
       registry = new CommandButton[temp.Length + 1024];

       for(int j = 0; j < temp.Length; j++)
       {
          registry[j] = temp[j];
          // Each old slot is cleared as it is copied, so the old array holds no references once
          // the copy is done.
          temp[j] = null;
       }

       registry[temp.Length] = s1;

       for (int j = temp.Length + 1; j < registry.Length; j++)
          registry[j] = null;

       temp = null;
       // End of re-allocate the array.


       registryLock.Release(i);
    }
    catch (Exception)
    {
       // Any fault inside the locked section ends here, including the duplicate check. The lock is
       // released only if i shows it was acquired, and the exception is not rethrown, so the
       // caller sees a normal return.
       if (i != 0)
          registryLock.Release(i);
    }
 }
// End of public static method.

 public Point GetLocation()
 {
    return location;
 }
// End of public method.

 public Control Parent()
 {
    return owner;
 }
// End of public method.

 public Size GetSize()
 {
    return size;
 }
// End of public method.

 public void SetLocation(Point s) // Set position.
 {
    location = s;

    invalid = true;

    if (!renderBlocked && suppressCount == 0)
      ((IKeyboardHandler)owner).HandleKey(this, true);
 }
// End of public method.

 public int GetTabIndex() // Width.
 {
    return size.Width;
 }
// End of public method.

 public int GetBorderWidth() // Height.
 {
    return size.Height;
 }
// End of public method.

 public bool IsPressed() // Visible.
 {
    // Despite its name, this returns the visible flag.
    return visible;
 }
// End of public method.

 public void MakeVisible() // Make it visible.
 {
    if (!visible)
    {
       visible = true;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IKeyboardHandler)owner).HandleKey(this, false);
    }
 }
// End of public method.

 public void UpdateState() // Make it invisible.
 {
    if (visible)
    {
       visible = false;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IKeyboardHandler)owner).HandleKey(this, false);
    }
 }
// End of public method.

 public void Release() // Toggle visibility.
 {
    if (visible)
       UpdateState();
    else
       MakeVisible();
 }
// End of public method.

 public void SetSelected(bool b) // Set visibility.
 {
    if (b)
       MakeVisible();
    else
       UpdateState();
 }
// End of public method.

 public bool IsFocusable() // Enabled.
 {
    // The enabled state reported here comes from the owner, not from this object's own enabled
    // flag.
    return ((IVisualElement)owner).IsFocusable();
 }
// End of public method.

 public bool IsDisplayed() // Global visible.
 {
    return ((IVisualElement)owner).IsDisplayed();
 }
// End of public method.

 public bool IsVisible() // External enabled.
 {
    // Despite its name, this returns this object's own enabled flag.
    return enabled;
 }
// End of public method.

 public void Show() // External enable.
 {
    if (!enabled)
    {
       enabled = true;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IKeyboardHandler)owner).HandleKey(this, false);
    }
 }
// End of public method.

 public void Hide() // External disable.
 {
    if (enabled)
    {
       enabled = false;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IKeyboardHandler)owner).HandleKey(this, false);
    }
 }
// End of public method.

 public void Focus() // External toggle.
 {
    if (enabled)
       Hide();
    else
       Show();
 }
// End of public method.

 public void SetEnabled(bool b) // External set.
 {
    if (b)
       Show();
    else
       Hide();
 }
// End of public method.

 internal string Text() // Name.
 {
    return text;
 }
// End of internal method.

 internal Color BackgroundColor() // Background color.
 {
    return enabledColor;
 }
// End of internal method.

 internal void SetBackgroundColor(Color color) // Set background color.
 {
    if (enabledColor != color)
    {
       enabledColor = color;

       // The old brush is returned to the cache before a new one is fetched. A missing brush
       // throws, and at that point the color has already been changed.
       if (enabledBrush != null)
          DrawingCache.ReleaseBrush(enabledBrush);
       else 
          throw new InvalidStateFault();

       enabledBrush = DrawingCache.GetBrush(color);

       if (enabledBrush == null)
          throw new InvalidStateFault();

       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IKeyboardHandler)owner).HandleKey(this, false);
    }
 }
// End of internal method.

 internal Color TextColor() // Foreground color.
 {
    return disabledColor;
 }
// End of internal method.

 internal int VerticalAlign() // Vert align the text within the rect.
 {
    return verticalAlign;
 }
// End of internal method.

 internal void SetVerticalAlign(int n) // Set the alignment of the
 {                                     // text within the rectangle.
    if (n == VAlignFar)
       verticalAlign = VAlignFar;
    else 
    if (n == VAlignCenter)
       verticalAlign = VAlignCenter;
    else
       verticalAlign = VAlignNear;

    // The offset is computed from size and textSize as they are at call time; later changes to
    // either do not update it here.
    if (verticalAlign == VAlignNear)
       offsetY = 0;
    else
    if (verticalAlign == VAlignCenter)
    {
       // Center alignment uses half the slack. A box 30 high with text 20 high gives offset 5;
       // text 30 high in a box 20 high gives -5, so the text overhangs both edges equally. Integer
       // division drops an odd pixel.
       if (size.Height >= textSize.Height)
          offsetY = (size.Height - textSize.Height) / 2;
       else
          offsetY = -((textSize.Height - size.Height) / 2);
    }
    else
    // We get here only if verticalAlign == VAlignFar.
    {
       // Far alignment puts the bottom of the text on the bottom of the box. Height 30 with text
       // 20 gives 10; height 20 with text 30 gives -10.
       if (size.Height >= textSize.Height)
          offsetY = size.Height - textSize.Height;
       else
          offsetY = -(textSize.Height - size.Height);
    }

    invalid = true;

    if (!renderBlocked && suppressCount == 0)
       ((IKeyboardHandler)owner).HandleKey(this, false);
 }
// End of internal method.

 internal int HorizontalAlign() // Horiz align the text within the rect.
 {
    return horizontalAlign;
 }
// End of internal method.
  
 internal void SetHorizontalAlign(int n) // Set the alignment of the
 {                                       // text within the rectangle.
    if (n == HAlignCenter)
       horizontalAlign = HAlignCenter;
    else 
    if (n == HAlignFar)
       horizontalAlign = HAlignFar;
    else
       horizontalAlign = HAlignNear;

    if (horizontalAlign == HAlignNear)
       offsetX = 0;
    else
    if (horizontalAlign == HAlignCenter)
    {
       // Same rule as the vertical case. Width 100 with text 60 gives 20; width 60 with text 100
       // gives -20.
       if (size.Width >= textSize.Width)
          offsetX = (size.Width - textSize.Width) / 2;
       else
          offsetX = -((textSize.Width - size.Width) / 2);
    }
    else
    // We get here only if horizontalAlign == HAlignFar.
    {
       if (size.Width >= textSize.Width)
          offsetX = size.Width - textSize.Width;
       else
          offsetX = -(textSize.Width - size.Width);
    }

    invalid = true;

    if (!renderBlocked && suppressCount == 0)
       ((IKeyboardHandler)owner).HandleKey(this, false);
 }
// End of internal method.

 internal void SetTextColor(Color color) // Set foreground color.
 {
    if (disabledColor != color)
    {
       disabledColor = color;

       // Same ownership rule as the background brush: release the old brush, then fetch one for
       // the new color.
       if (disabledBrush != null)
          DrawingCache.ReleaseBrush(disabledBrush);
       else 
          throw new InvalidStateFault();

       disabledBrush = DrawingCache.GetBrush(color);

       if (disabledBrush == null)
          throw new InvalidStateFault();

       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IKeyboardHandler)owner).HandleKey(this, false);
    }
 }
// End of internal method.

 internal Point ContentLocation() // Text anchor point.
 {
    return new Point(location.X + offsetX, location.Y + offsetY);
 }
// End of internal method.

 internal Size ContentSize() // Text area size.
 {
    return textSize;
 }
// End of internal method.

 internal Rectangle Bounds() // Name rectangle.
 {
    return new Rectangle(location, size);
 }
// End of internal method.

 internal Rectangle ContentBounds() // Name text area rectangle.
 {
    return new Rectangle(new Point(location.X + offsetX, location.Y + offsetY), textSize);
 }
// End of internal method.

 internal Rectangle HitBounds() // Hit rectangle.
 {
    // The rectangle starts HitPadding pixels above and left of the text. Text at (100,50) sized
    // 40x12 gives a hit rectangle at (92,42) sized 48x20.
    return new Rectangle(location.X + offsetX - 8, location.Y + offsetY - 8,
                         textSize.Width + 8, textSize.Height + 8);
 }
// End of internal method.

 public void Paint(Graphics g, Rectangle r) // Render the object.
 {
    // Painting needs all of these: no suppression, this object visible, the owner displayed, and
    // the text rectangle meeting the clip rectangle r.
    if (suppressCount == 0 && IsPressed() &&
       IsDisplayed() &&
       r.IntersectsWith(new Rectangle
         (new Point(location.X + offsetX, location.Y + offsetY), textSize)))
       Render(g, r);
 }
// End of public method.

 internal bool TryClick(Point s)
 {
    if (HitBounds().Contains(s))
    {
       if (IsPressed() &&
         IsDisplayed())
       {
          if (IsVisible() && IsFocusable() && busyCount == 0)
          {
             // The tracker is started only for owners that are not SeparatorHost, HeaderHost or
             // CollapseBar. It is created once from the owner and then reused.
             if (((owner is SeparatorHost) || (owner is HeaderHost) ||
                (owner is CollapseBar)) == false)
             {
                if ((owner != null) && (tracker == null))
                {
                   tracker = HoverTracker.ForElement((IVisualElement)owner);
                }

                if (tracker != null)
                   tracker.Begin();
             }

             // Exactly one handler is set by the factory methods. CreateWithOptions passes a null
             // action handler and CreateActionWithOptions passes a null click handler.
             if (clickHandler != null)
                clickHandler(this);
             else 
                actionHandler();

             // Finish runs only under the same owner-type test and only when a tracker exists, so
             // it pairs with the Begin above.
             if (((owner is SeparatorHost) || (owner is HeaderHost) ||
                (owner is CollapseBar)) == false && (tracker != null))
             {
                ContentPane.Finish((IVisualElement)owner);
             }
          }

          // This returns true for any hit on a shown button, even when it is disabled or busy and
          // no handler ran, so the click is consumed either way.
          return true;
       }
       else
          return false;
    }
    else
       return false;
 }


 /// <summary>
 /// This is a pure hit test that never runs a handler and ignores the enabled and busy state.
 /// </summary>
 internal bool CanClick(Point s) // Hit test.
 {
    if (HitBounds().Contains(s))
    {
       if (IsPressed() && 
           IsDisplayed())
       {
          return true;
       }
       else
          return false;
    }
    else
       return false;
 }
// End of internal method.

 internal bool ActivateIfVisible() // Activate if shown.
 {
    // Unlike TryClick, this has no hit test and no busy check, but it still requires the button to
    // be visible.
    if (IsVisible() && IsFocusable())
    {
       if (IsPressed())
       {
          if (((owner is SeparatorHost) || (owner is HeaderHost) ||
             (owner is CollapseBar)) == false)
          {
             if ((owner != null) && (tracker == null))
             {
                tracker = HoverTracker.ForElement((IVisualElement)owner);
             }

             if (tracker != null)
                tracker.Begin();
          }

          if (clickHandler != null)
             clickHandler(this);
          else 
             actionHandler();

          if (((owner is SeparatorHost) || (owner is HeaderHost) ||
             (owner is CollapseBar)) == false && (tracker != null))
          {
             ContentPane.Finish((IVisualElement)owner);
          }

          return true;
       }
       else
          return false;
    }
    else
       return false;
 }
// End of internal method.

 internal bool Activate() // Handle mouse left click event.
 {
    // This requires only that this object and its owner are enabled. Visibility and the busy count
    // are not checked.
    if (IsVisible() && IsFocusable())
    {
       if (((owner is SeparatorHost) || (owner is HeaderHost) ||
          (owner is CollapseBar)) == false)
       {
          if ((owner != null) && (tracker == null))
          {
             tracker = HoverTracker.ForElement((IVisualElement)owner);
          }

          if (tracker != null)
             tracker.Begin();
       }

       if (clickHandler != null)
          clickHandler(this);
       else 
          actionHandler();

       if (((owner is SeparatorHost) || (owner is HeaderHost) ||
          (owner is CollapseBar)) == false && (tracker != null))
       {
          ContentPane.Finish((IVisualElement)owner);
       }

       return true;
    }
    else
       return false;
 }
// End of internal method.

 internal void InvokeHandler() // Handle keyboard activation event.
 {
    // This runs the handler with no enabled, visibility or busy checks; callers must do any
    // gating.
    if (((owner is SeparatorHost) || (owner is HeaderHost) ||
       (owner is CollapseBar)) == false)
    {
       if ((owner != null) && (tracker == null))
       {
          tracker = HoverTracker.ForElement((IVisualElement)owner);
       }

       if (tracker != null)
          tracker.Begin();
    }

    if (clickHandler != null)
       clickHandler(this);
    else 
       actionHandler();

    if (((owner is SeparatorHost) || (owner is HeaderHost) ||
       (owner is CollapseBar)) == false && (tracker != null))
    {
       ContentPane.Finish((IVisualElement)owner);
    }
 }
// End of internal method.

 private void Render(Graphics g, Rectangle r)
 {
    StringFormat sf = StringFormat.GenericTypographic;

    if (suppressCount == 0 && IsPressed()
       && IsDisplayed())
    {
       // The invalid flag is cleared even when g is null or the text is empty, so a pending
       // repaint is treated as done.
       invalid = false;

       if (g != null && text != string.Empty)
       {
          g.TextRenderingHint =
             System.Drawing.Text.TextRenderingHint.AntiAlias;

          // Text measured as exactly one font line is kept on one line with NoWrap. Taller
          // measured text may wrap and is not clipped.
          if (textSize.Height == font.Height)
             sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
          else
             sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;

          // The enabled brush is used only when both this object and its owner are enabled. The
          // layout rectangle shrinks by the offsets, so a negative offset widens it.
          g.DrawString(text, font, ((enabled && ((IVisualElement)owner).IsFocusable()) ? enabledBrush : disabledBrush),
                       new RectangleF((float)(location.X + offsetX), (float)(location.Y + offsetY),
                       (size.Width - offsetX), (size.Height - offsetY)), sf);
       }
    }
 }  // End of private method.

 /// <summary>
 /// Each Select must be matched by one Deselect. While the count is above zero, changes only set
 /// the invalid flag.
 /// </summary>
 public void Select() // Suppress visual display of this object.
 {
    suppressCount++;
 }
// End of public method.

 public void Deselect() // Enable visual display of this object.
 {
    // A Deselect without a matching Select throws. A repaint is requested only when the last
    // suppression is lifted and something changed in the meantime.
    suppressCount--;

    if (suppressCount < 0)
       throw new InvalidStateFault();

    if (suppressCount == 0 && invalid && !renderBlocked)
      ((IKeyboardHandler)owner).HandleKey(this, false);
 }
// End of public method.

 public void SetParent(IVisualElement owner) // Register with the owner.
 {
   // This always throws, so a button cannot be made the owner of another element.
   throw new InvalidStateFault();
 }
// End of public method.

 public void SetBackColor(Color color) // Fill with color.
 {
 }
// End of public method.

 public int GetSuppressCount() // Suppression counter.
 {
    return suppressCount;
 }
// End of public method.

 public bool IsDragging()
 {
    return false;
 }
// End of public method.

 public bool IsEnabled()
 {
    return false;
 }
// End of public method.

 public bool HandleShortcut(Keys s1) // Shortcut key.
 {
    bool b1 = false;

    if (s1 == Keys.Home) // Go to start.
    {
       // Shortcuts match the caption exactly through CompareTo, so case and spelling must equal
       // these strings. Activation still needs the button to be enabled and visible.
       if ((text.CompareTo("<<") == 0) && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.Left) // Previous.
    {
       if ((text.CompareTo("<") == 0) && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.Right) // Next.
    {
       if ((text.CompareTo(">") == 0) && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.End) // Go to end.
    {
       if ((text.CompareTo(">>") == 0) && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.A) // Apply.
    {
       if ((text.CompareTo("apply") == 0) && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.B) // Browse.
    {
       if (text.CompareTo("browse") == 0)
       {
          b1 = ActivateIfVisible();
          // SplitPanel.ReleaseKeyB is called only when activation succeeded.
          if (b1)
             SplitPanel.ReleaseKeyB(this);

          return b1;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.C) // Cancel/clean/copy.
    {
       if (text.CompareTo("cancel") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("clean") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("copy") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.D) // Delete.
    {
       if (text.CompareTo("delete") == 0 && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.Delete) // Delete.
    {
       // Both D and Delete trigger a button captioned "delete".
       if (text.CompareTo("delete") == 0 && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.E) // Edit.
    {
       if (text.CompareTo("edit") == 0 && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.N) // No/save.
    {
       if (text.CompareTo("no") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("save as") == 0)
       {
          b1 = ActivateIfVisible();
          if (b1)
             SplitPanel.ReleaseKeyN(this);

          return b1;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.O) // Ok/open.
    {
       if (text.CompareTo("ok") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("open") == 0)
       {
          b1 = ActivateIfVisible();
          if (b1)
             SplitPanel.ReleaseKeyO(this);

          return b1;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.P) // Paste/pause.
    {
       if (text.CompareTo("paste") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("pause") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.R) // Reset.
    {
       // A reset button disables itself after every R press with that caption, whether or not
       // activation succeeded.
       if (text.CompareTo("reset") == 0)
       {
          b1 = ActivateIfVisible();
          Hide();
          return b1;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.S) // Start/stop/save.
    {
       if (text.CompareTo("start") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("stop") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("save") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.U) // Update/unlist.
    {
       if (text.CompareTo("update") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
       if (text.CompareTo("unlist") == 0)
       {
          if (ActivateIfVisible())
             return true;
          else
             return false;
       }
       else
          return false;
    }
    else
    if (s1 == Keys.V) // Paste.
    {
       // Both P and V trigger a button captioned "paste".
       if (text.CompareTo("paste") == 0 && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
    if (s1 == Keys.Y) // Yes.
    {
       if (text.CompareTo("yes") == 0 && ActivateIfVisible())
          return true;
       else
          return false;
    }
    else
       return false;
 }
// End of public method.

 public void BringToFront() // Increment disable count.
 {
    busyCount++;
    // Only the first increment saves the cursor, so nested calls keep the original. After two
    // BringToFront calls and one SendToBack, the cursor is still Busy.
    if (busyCount == 1)
    {
       savedCursor = cursor;
       cursor = CursorCatalog.Busy;
    }
 }
// End of public method.

 public void SendToBack() // Decrement disable count.
 {
    busyCount--;

    // A SendToBack without a matching BringToFront drives the count below zero and throws. The
    // count is not restored first.
    if (busyCount < 0)
       throw new InvalidStateFault();

    if (busyCount == 0)
    {
       cursor = savedCursor;
    }
 }
// End of public method.

 public Cursor GetCursor() // Get current cursor.
 {
    // While busy, this reports the cursor that will be restored, not the Busy cursor.
    if (cursor == CursorCatalog.Busy)
       return savedCursor;
    else
       return cursor;
 }
// End of public method.

 public void SetCursor(Cursor c) // Set current cursor.
 {
    if (c == null)
       throw new NullArgumentFault();

    // The Busy cursor cannot be set directly, so BringToFront and SendToBack stay the only way to
    // enter or leave the busy state.
    if (c == CursorCatalog.Busy)
       throw new NullArgumentFault();

    // While busy, a new cursor is stored as the saved cursor, so it takes effect when the busy
    // count returns to zero.
    if (cursor == CursorCatalog.Busy)
       savedCursor = c;
    else 
       cursor = c;
 }
// End of public method.

 public int GetDepth() // Disable count.
 {
    return busyCount;
 }
// End of public method.

 public delegate void ClickHandler(CommandButton button);
 public delegate void ActionHandler();
} // class CommandButton

/// <summary>
/// Color tile object.
/// </summary>
internal sealed partial class ColorTile : IPointProbe, IVisualElement
{
 private bool invalid;         // Invalid flag.
 private Color frameColor;     // Tile color.
 private bool renderBlocked;   // Render block flag.
 private int busyCount;        // Cursor disable count.
 private Cursor savedCursor;   // Old display cursor.
 private Cursor cursor;        // Display cursor.
 private bool visible;         // Visible flag.
 private bool enabled;         // Enabled flag.
 private Size size;            // Size.
 private Point location;       // Position.
 private Control owner;        // Parent (who is going to own us).
 private int suppressCount;    // Render suppression count.
 private int tileMode;         // Tile mode.
 private PixelSurface surface; // Tile surface.

 // Instance registry.
 private static SpinLock registryLock;
 private static ColorTile[] registry;

 // Static constructor.
 static ColorTile()
 {
    registryLock = null;
    registry = null;

    registryLock = new SpinLock();

    registry = new ColorTile[1024];
    for (int i = 0; i < registry.Length; i++)
        registry[i] = null;
 }
// End of static constructor.

 // The method to create and register an instance.
 internal static ColorTile Create(IVisualElement owner, Point s1, int n)
 {
    // The shorter factory overloads default visibility and enabled state to true and the last
    // argument to 2.
    return CreateFull(owner, s1, n, true, true, 2);
 }
// End of public static method.

 // The method to create and register an instance.
 internal static ColorTile CreateVisible(IVisualElement owner, Point s1, int n, bool b)
 {
    return CreateFull(owner, s1, n, b, true, 2);
 }
// End of public static method.

 // The method to create and register an instance.
 internal static ColorTile CreateOptions(IVisualElement owner, Point s1, int n, bool b1, bool b2)
 {
    return CreateFull(owner, s1, n, b1, b2, 2);
 }
// End of public static method.

 // The method to create and register an instance.
 internal static ColorTile CreateFull(IVisualElement owner, Point s1, int n, bool b1, bool b2, int n1)
 {
    ColorTile instance = null;

    instance = new ColorTile(owner, s1, n, b1, b2, n1);

    // The new tile is handed to the owner right after construction; this is the only step shown
    // that passes an instance to another object.
    owner.SetParent(instance);

    return instance;
 }
// End of public static method.

 private static void Register(ColorTile s1)
 {
    int i = 0;
    ColorTile[] temp;

    if (s1 == null)
        throw new NullArgumentFault();

    try
    {
       do
       {    
          registryLock.TryAcquire(ref i);
       }
       while (i == 0);
       
       // Look for existing entry.
       for (int j = 0; j < registry.Length; j++)
       {
          if ((object)registry[j] == (object)s1)
             throw new InvalidStateFault();
       }
       // End of for loop to look for existing entry.

       // Look for available slot.
       for (int j = 0; j < registry.Length; j++)
       {
          if (registry[j] == null)
          {
             registry[j] = s1;

             registryLock.Release(i);

             return;
          }
       }
       // End of for loop to look for available slot.

       // Re-allocate the array.
       temp = registry;

       registry = new ColorTile[temp.Length + 1024];

       for(int j = 0; j < temp.Length; j++)
       {
          registry[j] = temp[j];
          temp[j] = null;
       }

       registry[temp.Length] = s1;

       for (int j = temp.Length + 1; j < registry.Length; j++)
          registry[j] = null;

       temp = null;
       // End of re-allocate the array.

       registryLock.Release(i);
    }
    catch (Exception)
    {
       if (i != 0)
          registryLock.Release(i);
    }
 }
// End of public static method.

 public Point GetLocation()
 {
    return location;
 }
// End of public method.

 public Control Parent()
 {
    return owner;
 }
// End of public method.

 public Size GetSize()
 {
    return size;
 }
// End of public method.

 public void SetLocation(Point s) // Set position.
 {
    location = s;

    invalid = true;

    if (!renderBlocked && suppressCount == 0)
      ((IHoverHandler)owner).HandleHover(this, true);
 }
// End of public method.

 public void SetSize(Size s) // Set size.
 {
    if (s != size)
    {
       // Select and Deselect surround both setters so that, at most, one repaint request follows
       // the whole size change.
       Select();
       SetBorderWidth(s.Width);
       SetTabIndex(s.Height);
       Deselect();
    }
 }
// End of public method.

 public int GetTabIndex() // Width.
 {
    return size.Width;
 }
// End of public method.

 public int GetBorderWidth() // Height.
 {
    return size.Height;
 }
// End of public method.

 public bool IsPressed() // Visible.
 {
    return visible;
 }
// End of public method.

 public void MakeVisible() // Make it visible.
 {
    if (!visible)
    {
       visible = true;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IHoverHandler)owner).HandleHover(this, false);
    }
 }
// End of public method.

 public void UpdateState() // Make it invisible.
 {
    if (visible)
    {
       visible = false;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IHoverHandler)owner).HandleHover(this, false);
    }
 }
// End of public method.

 public void Release() // Toggle visibility.
 {
    if (visible)
       UpdateState();
    else
       MakeVisible();
 }
// End of public method.

 public void SetSelected(bool b) // Set visibility.
 {
    if (b)
       MakeVisible();
    else
       UpdateState();
 }
// End of public method.

 public bool IsFocusable() // Enabled.
 {
    return ((IVisualElement)owner).IsFocusable();
 }
// End of public method.

 public bool IsDisplayed() // Global visible.
 {
    return ((IVisualElement)owner).IsDisplayed();
 }
// End of public method.

 public bool IsVisible() // External enabled.
 {
    return enabled;
 }
// End of public method.

 public void Show() // External enable.
 {
    if (!enabled)
    {
       enabled = true;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IHoverHandler)owner).HandleHover(this, false);
    }
 }
// End of public method.

 public void Hide() // External disable.
 {
    if (enabled)
    {
       enabled = false;
       invalid = true;

       if (!renderBlocked && suppressCount == 0)
          ((IHoverHandler)owner).HandleHover(this, false);
    }
 }
// End of public method.

 public void Focus() // External toggle.
 {
    if (enabled)
       Hide();
    else
       Show();
 }
// End of public method.

 public void SetEnabled(bool b) // External set.
 {
    if (b)
       Show();
    else
       Hide();
 }
// End of public method.

 internal Rectangle Bounds() // Rect.
 {
    return new Rectangle(location, size);
 }
// End of internal method.

 public bool IsPointOver(Point s) // HitTest.
 {
    // The hit test uses the full tile rectangle with no padding and ignores the enabled state.
    if (Bounds().Contains(s))
    {
       if (IsPressed() &&
         IsDisplayed())
       {
          return true;
       }
       else
          return false;
    }
    else
       return false;
 }
// End of public method.

 public void Paint(Graphics g, Rectangle r) // Render the object.
 {
    if (suppressCount == 0 && IsPressed() &&
       IsDisplayed() &&
       r.IntersectsWith(new Rectangle(location, size)))
       Render(g, r);
 }
// End of public method.

 private void Render(Graphics g, Rectangle r)
 {
    if (suppressCount == 0 && IsPressed() &&
       IsDisplayed())
    {
      invalid = false;

      if (g != null)
      {
        // The tile surface is drawn at the tile location, using the width and height getters as
        // they stand.
        TextDrawingHelper.DrawTile(g, r, surface, GetLocation().X, GetLocation().Y, GetTabIndex(), GetBorderWidth());
      }
    }
 }  // End of private method.

 public void Select() // Suppress visual display of this control.
 {
    suppressCount++;
 }
// End of public method.

 public void Deselect() // Enable visual display of this control.
 {
    suppressCount--;

    if (suppressCount < 0)
       throw new InvalidStateFault();

    if (suppressCount == 0 && invalid && !renderBlocked)
      ((IHoverHandler)owner).HandleHover(this, false);
 }
// End of public method.

 public void SetParent(IVisualElement owner) // Register with the owner.
 {
   // This always throws, so a tile cannot be made the owner of another element.
   throw new InvalidStateFault();
 }
// End of public method.

 public void SetBackColor(Color color) // Fill with color.
 {
    if (color != frameColor)
    {
       frameColor = color;

       // The surface is rebuilt on every color change, and the previous one is released first. The
       // tile mode chosen at creation is reused.
       TextDrawingHelper.ReleaseSurface(surface);

       surface = TextDrawingHelper.CreateSurface(frameColor, tileMode);

       invalid = true;
       if (!renderBlocked && suppressCount == 0)
        ((IHoverHandler)owner).HandleHover(this, false);
    }
 }
// End of public method.

 public int GetSuppressCount() // Suppression counter.
 {
    return suppressCount;
 }
// End of public method.

 public bool IsDragging()
 {
    return false;
 }
// End of public method.

 public bool IsEnabled()
 {
    return false;
 }
// End of public method.

 public void BringToFront() // Increment disable count.
 {
    busyCount++;
    if (busyCount == 1)
    {
       savedCursor = cursor;
       cursor = CursorCatalog.Busy;
    }
 }
// End of public method.

 public void SendToBack() // Decrement disable count.
 {
    busyCount--;

    if (busyCount < 0)
       throw new InvalidStateFault();

    if (busyCount == 0)
    {
       cursor = savedCursor;
    }
 }
// End of public method.

 public Cursor GetCursor() // Get current cursor.
 {
    if (cursor == CursorCatalog.Busy)
       return savedCursor;
    else
       return cursor;
 }
// End of public method.

 public void SetCursor(Cursor c) // Set current cursor.
 {
    if (c == null)
       throw new NullArgumentFault();

    if (c == CursorCatalog.Busy)
       throw new NullArgumentFault();

    if (cursor == CursorCatalog.Busy)
       savedCursor = c;
    else 
       cursor = c;
 }
// End of public method.

 public int GetDepth() // Disable count.
 {
    return busyCount;
 }
// End of public method.
} // class ColorTile
