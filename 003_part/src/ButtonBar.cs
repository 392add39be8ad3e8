/*
 * ButtonBar is a WinForms panel fixed at 26 pixels high that builds one of a set of predefined
 * rows of TextButton children. The layout value passed to the constructor chooses the row, and the
 * buttons are placed by dividing the spare width into equal gaps. Child buttons are collected
 * through SetParent into the buttons array, painted by OnPaint over a background image taken from
 * the grandparent TitledStackPanel, and hit-tested by OnClick and OnDoubleClick. Two nesting
 * counters pair calls: suspendCount (Show/Arrange) suspends layout and painting, and waitDepth
 * (Update/Repaint) swaps in a wait cursor; each of these four calls is passed on to every child
 * button. Per-button wrapper methods query, show, hide, enable, disable and invoke a named button,
 * and each bar that finishes its constructor is entered in a static, lock-guarded registry until
 * Dispose removes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Three rules hold for every bar. SetTop and OnSizeChanged keep the height at 26. OnParentChanged
/// accepts only a CollapsiblePanel parent, or none. OnPaint reads the parent's parent as a
/// TitledStackPanel to get its background images.
/// </summary>
internal sealed class ButtonBar : Panel, IControlElement, IKeyHandler
{
   /// <summary>
   /// The three margin constants equal the literal 20 used as the right-edge inset in the
   /// start/stop layouts 3584 and 2560.
   /// </summary>
   public const int EdgeMargin = 20;
   public const int SideMargin = 20;
   public const int InnerMargin = 20;
   /// <summary>
   /// Counts how deeply Update/Repaint pairs are nested. The wait cursor is active while this is
   /// above zero, Repaint throws if it would drop below zero, and GetLayer reports it.
   /// </summary>
   private int waitDepth;
   /// <summary>
   /// Holds the layout value chosen at construction. SetLeft, OnClick and OnDoubleClick switch on
   /// it to know which buttons exist and at which index of buttons each one sits. It stays 0 until
   /// after the first SetSize call, so that call does not try to place buttons that have not been
   /// created yet.
   /// </summary>
   private uint layoutFlags;
   /// <summary>
   /// Holds the child buttons in the order SetParent received them, and is null until the first one
   /// arrives. SetLeft and the click handlers index into it by position, so each button's index
   /// must match its creation order in the constructor.
   /// </summary>
   private TextButton[] buttons;
   /// <summary>
   /// There is one field per possible button. Each layout assigns only the fields it uses and the
   /// rest stay null, which the per-button wrapper methods below turn into InvalidStateException.
   /// </summary>
   private TextButton applyButton;
   private TextButton resetButton;
   private TextButton browseButton;
   private TextButton saveButton;
   private TextButton saveAsButton;
   private TextButton primaryButton;
   private TextButton openButton;
   private TextButton deleteButton;
   private TextButton updateButton;
   private TextButton unlistButton;
   private TextButton startButton;
   private TextButton cleanButton;
   private TextButton copyButton;
   private TextButton stopButton;
   private TextButton pauseButton;
   private TextButton cancelButton;
   private TextButton editButton;
   private TextButton firstPageButton;
   private TextButton previousButton;
   private TextButton nextPageButton;
   private TextButton lastPageButton;
   private TextButton yesButton;
   private TextButton noButton;
   private TextButton okButton;
   /// <summary>
   /// Makes OnPaint choose the silver background images rather than the gray ones. Only BeginHover
   /// and EndHover change it.
   /// </summary>
   private bool isHovered;
   /// <summary>
   /// Holds the cursor to restore when the last Repaint ends a wait. While a wait is in progress,
   /// SetCursor writes here instead of to currentCursor.
   /// </summary>
   private Cursor savedCursor;
   /// <summary>
   /// Holds the cursor that WndProc applies. It contains AppEnvironment.WaitCursor while waitDepth
   /// is above zero.
   /// </summary>
   private Cursor currentCursor;
   /// <summary>
   /// Deactivate sets this and base.Visible to true together, and Reset sets both to false.
   /// IsPressed reports this flag.
   /// </summary>
   private bool isShown;
   /// <summary>
   /// Holds the caller's handlers, one per created button in creation order. The array reference
   /// itself is stored.
   /// </summary>
   private TextButton.SimpleClickHandler[] clickHandlers;
   /// <summary>
   /// BeginDrag sets this and base.Enabled to true together, and EndDrag clears both. IsDragging
   /// reports this flag.
   /// </summary>
   private bool isInteractive;
   /// <summary>
   /// Counts how deeply Show/Arrange pairs are nested. While it is above zero, WinForms layout is
   /// suspended and OnPaint draws nothing. GetKind exposes it so that SetParent and Arrange can
   /// compare depths between parent and child.
   /// </summary>
   private int suspendCount;
   /// <summary>
   /// Guards instances in Register and Dispose. Both spin on TryEnter until it hands back a nonzero
   /// token, then pass that token to Exit.
   /// </summary>
   private static CriticalLock registryLock;
   /// <summary>
   /// Registry of live bars, where null marks a free slot. When every slot is taken it grows in
   /// steps of 1024.
   /// </summary>
   private static ButtonBar[] instances;
   /// <summary>
   /// Copy of the last mouse-down. OnClick and OnDoubleClick use it when their event carries no
   /// coordinates. X and Y of -1 mean that no mouse-down is pending.
   /// </summary>
   private MouseEventArgs lastMouseDown;

   /// <summary>
   /// Starts the registry with 1024 empty slots.
   /// </summary>
   static ButtonBar()
   {
      registryLock = new CriticalLock();
      instances = new ButtonBar[1024];
      for (int i = 0; i < instances.Length; i++)
      {
         instances[i] = default(ButtonBar);
      }
   }

   /// <summary>
   /// Builds the bar in a fixed order: validate the arguments, open a Show/Arrange bracket, size
   /// and place the panel, create the buttons for the requested layout, close the bracket with
   /// Arrange, then register. Each layout value accepts an exact number of handlers and throws
   /// InvalidArgumentException for any other count. An unknown nonzero value throws
   /// InvalidStateException, and 0 builds an empty bar that takes no handlers.
   /// </summary>
   internal ButtonBar(Point location, int width, uint flags, TextButton.SimpleClickHandler[] handlers)
   {
      int totalWidth = 0;
      int gap = 0;
      savedCursor = Cursors.Default;
      currentCursor = Cursors.Default;
      isShown = true;
      isInteractive = true;
      // Starts with the no-position marker (-1, -1), the same value OnMouseUp restores.
      lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

      // The width must reach AppEnvironment.LayoutMetric01 before any layout arithmetic runs.
      if (width < AppEnvironment.LayoutMetric01)
      {
         throw new InvalidArgumentException();
      }

      if (handlers == null)
      {
         throw new InvalidArgumentException();
      }

      clickHandlers = handlers;

      // Every handler is checked for null before any button is created.
      for (int i = 0; i < clickHandlers.Length; i++)
      {
         if (clickHandlers[i] == null)
         {
            throw new InvalidArgumentException();
         }
      }

      // Raises suspendCount to 1, so layout stays suspended until the Arrange at the end of the
      // constructor. Buttons created in between are therefore added while the bar is one level
      // deep.
      Show();
      SetStyle(ControlStyles.UserPaint, value: true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
      DoubleBuffered = true;
      base.Margin = new Padding(0);
      base.BorderStyle = BorderStyle.None;
      AutoSize = false;
      AutoScroll = false;
      // SetSize runs its own nested Show/Arrange. Because layoutFlags is still 0 here, SetLeft
      // only stores the width and does not move buttons. The height passed must be 26, or SetTop
      // throws.
      SetLocation(location);
      SetSize(new Size(width, 26));
      SetVisible(true);
      SetEnabled(true);
      // Assigned only after SetSize on purpose; see the note above on why layoutFlags must still
      // be 0 during that call.
      layoutFlags = flags;
      // Layout 786506 puts save as, copy, delete and unlist in one row, plus an apply button
      // parked at (-100, -100) outside the bar. Handlers 0 to 3 go to the row in order, and the
      // fifth handler goes to apply.
      if (flags == 786506)
      {
         if (clickHandlers.Length != 5)
         {
            throw new InvalidArgumentException();
         }

         saveAsButton = TextButton.CreateSimpleFull(this, "save as", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         saveAsButton.SetVerticalAlign(1);
         saveAsButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveAsButton.SetTextColor(Color.Black);
         copyButton = TextButton.CreateSimpleFull(this, "copy", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         copyButton.SetVerticalAlign(1);
         copyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         copyButton.SetTextColor(Color.Black);
         deleteButton = TextButton.CreateSimpleFull(this, "delete", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), false, true);
         deleteButton.SetVerticalAlign(1);
         deleteButton.SetFont("Verdana", 8f, FontStyle.Bold);
         deleteButton.SetTextColor(Color.Black);
         unlistButton = TextButton.CreateSimpleFull(this, "unlist", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), false, true);
         unlistButton.SetVerticalAlign(1);
         unlistButton.SetFont("Verdana", 8f, FontStyle.Bold);
         unlistButton.SetTextColor(Color.Black);
         // Width() here is the width SetSize just applied. The button widths come from
         // TextButton's own sizing for each caption.
         totalWidth = saveAsButton.Width() + copyButton.Width() + deleteButton.Width() + unlistButton.Width();

         if (totalWidth > Width())
         {
            throw new InvalidStateException();
         }

         // Four buttons get five gaps. With a width of 400 and four 60-pixel buttons, gap is 160 /
         // 5 = 32, so the buttons start at 32, 124, 216 and 308, each 32 pixels apart. The outer
         // pairs are anchored to the left and right edges, so any remainder of the division widens
         // only the middle gap.
         gap = (Width() - totalWidth) / 5;
         saveAsButton.SetLocation(new Point(gap, 0));
         copyButton.SetLocation(new Point((gap * 2) + saveAsButton.Width(), 0));
         deleteButton.SetLocation(new Point(Width() - (gap * 2) - deleteButton.Width() - unlistButton.Width(), 0));
         unlistButton.SetLocation(new Point(Width() - gap - unlistButton.Width(), 0));
         // Parked left of the bar. ProcessKeyState skips invalidation for a button whose right
         // edge is at or left of x = 0. This button is buttons[4], and SetLeft never moves it.
         applyButton = TextButton.CreateSimpleFull(this, "apply", clickHandlers[4], new Point(-100, -100), false, new Size(0, 23), false, false);
         applyButton.SetVerticalAlign(1);
         applyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         applyButton.SetTextColor(Color.Black);
      }
      else if (flags == 4481)
      {
         // Layout 4481 holds two pairs: edit with save, and cancel with update. Each pair is
         // spaced over the full width with the three-gap rule, so the second pair takes the same
         // positions as the first.
         if (clickHandlers.Length != 4)
         {
            throw new InvalidArgumentException();
         }

         editButton = TextButton.CreateSimpleFull(this, "edit", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         editButton.SetVerticalAlign(1);
         editButton.SetFont("Verdana", 8f, FontStyle.Bold);
         editButton.SetTextColor(Color.Black);
         saveButton = TextButton.CreateSimpleFull(this, "save", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         saveButton.SetVerticalAlign(1);
         saveButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveButton.SetTextColor(Color.Black);
         // Two buttons get three gaps. With width 300 and button widths 60 and 80, gap is 160 / 3
         // = 53, so edit starts at 53 and save at 300 - 53 - 80 = 167. That leaves 54 between
         // them, because the remainder falls in the middle.
         gap = (Width() - editButton.Width() - saveButton.Width()) / 3;
         editButton.SetLocation(new Point(gap, 0));
         saveButton.SetLocation(new Point(Width() - gap - saveButton.Width(), 0));
         cancelButton = TextButton.CreateSimpleFull(this, "cancel", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), true, false);
         cancelButton.SetVerticalAlign(1);
         cancelButton.SetFont("Verdana", 8f, FontStyle.Bold);
         cancelButton.SetTextColor(Color.Black);
         updateButton = TextButton.CreateSimpleFull(this, "update", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), true, false);
         updateButton.SetVerticalAlign(1);
         updateButton.SetFont("Verdana", 8f, FontStyle.Bold);
         updateButton.SetTextColor(Color.Black);
         gap = (Width() - cancelButton.Width() - updateButton.Width()) / 3;
         cancelButton.SetLocation(new Point(gap, 0));
         updateButton.SetLocation(new Point(Width() - gap - updateButton.Width(), 0));
      }
      else if (flags == 6295937)
      {
         // Layout 6295937 puts previous (<), edit, save and next (>) in a row, with cancel and
         // update placed in the stretch between previous and next. Handlers are used in creation
         // order: <, edit, save, cancel, update, >.
         if (clickHandlers.Length != 6)
         {
            throw new InvalidArgumentException();
         }

         previousButton = TextButton.CreateSimpleFull(this, "<", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         previousButton.SetVerticalAlign(1);
         previousButton.SetFont("Verdana", 8f, FontStyle.Bold);
         previousButton.SetTextColor(Color.Black);
         editButton = TextButton.CreateSimpleFull(this, "edit", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         editButton.SetVerticalAlign(1);
         editButton.SetFont("Verdana", 8f, FontStyle.Bold);
         editButton.SetTextColor(Color.Black);
         saveButton = TextButton.CreateSimpleFull(this, "save", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), false, true);
         saveButton.SetVerticalAlign(1);
         saveButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveButton.SetTextColor(Color.Black);
         cancelButton = TextButton.CreateSimpleFull(this, "cancel", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), true, false);
         cancelButton.SetVerticalAlign(1);
         cancelButton.SetFont("Verdana", 8f, FontStyle.Bold);
         cancelButton.SetTextColor(Color.Black);
         updateButton = TextButton.CreateSimpleFull(this, "update", clickHandlers[4], new Point(0, 0), false, new Size(0, 23), true, false);
         updateButton.SetVerticalAlign(1);
         updateButton.SetFont("Verdana", 8f, FontStyle.Bold);
         updateButton.SetTextColor(Color.Black);
         nextPageButton = TextButton.CreateSimpleFull(this, ">", clickHandlers[5], new Point(0, 0), false, new Size(0, 23), false, true);
         nextPageButton.SetVerticalAlign(1);
         nextPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         nextPageButton.SetTextColor(Color.Black);
         totalWidth = previousButton.Width() + editButton.Width() + saveButton.Width() + nextPageButton.Width();

         if (totalWidth > Width())
         {
            throw new InvalidStateException();
         }

         gap = (Width() - totalWidth) / 5;
         previousButton.SetLocation(new Point(gap, 0));
         editButton.SetLocation(new Point((gap * 2) + previousButton.Width(), 0));
         saveButton.SetLocation(new Point(Width() - (gap * 2) - saveButton.Width() - nextPageButton.Width(), 0));
         nextPageButton.SetLocation(new Point(Width() - gap - nextPageButton.Width(), 0));
         totalWidth = cancelButton.Width() + updateButton.Width();
         Point nextLocation = nextPageButton.Location();
         // Cancel and update are spaced over the span between the right edge of previous and the
         // left edge of next, not over the whole bar. If previous ends at 60, next starts at 340
         // and both buttons are 70 wide, gap is (280 - 140) / 3 = 46, which puts cancel at 106 and
         // update at 224.
         gap = (nextLocation.X - (previousButton.Location().X + previousButton.Width()) - totalWidth) / 3;
         cancelButton.SetLocation(new Point(previousButton.Location().X + previousButton.Width() + gap, 0));
         updateButton.SetLocation(new Point(nextPageButton.Location().X - gap - updateButton.Width(), 0));
      }
      else if (flags == 262144)
      {
         // Layouts 262144, 4, 2 and 65536 each hold one centered button. The right shift halves
         // the spare width, so a 60-pixel button in a 300-pixel bar starts at 120.
         if (clickHandlers.Length != 1)
         {
            throw new InvalidArgumentException();
         }

         copyButton = TextButton.CreateSimpleFull(this, "copy", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), true, true);
         copyButton.SetVerticalAlign(1);
         copyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         copyButton.SetTextColor(Color.Black);
         gap = (Width() - copyButton.Width()) >> 1;
         copyButton.SetLocation(new Point(gap, 0));
      }
      else if (flags == 4)
      {
         if (clickHandlers.Length != 1)
         {
            throw new InvalidArgumentException();
         }

         resetButton = TextButton.CreateSimpleFull(this, "reset", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         resetButton.SetVerticalAlign(1);
         resetButton.SetFont("Verdana", 8f, FontStyle.Bold);
         resetButton.SetTextColor(Color.Black);
         gap = (Width() - resetButton.Width()) >> 1;
         resetButton.SetLocation(new Point(gap, 0));
      }
      else if (flags == 2)
      {
         if (clickHandlers.Length != 1)
         {
            throw new InvalidArgumentException();
         }

         saveAsButton = TextButton.CreateSimpleFull(this, "save as", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), true, true);
         saveAsButton.SetVerticalAlign(1);
         saveAsButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveAsButton.SetTextColor(Color.Black);
         gap = (Width() - saveAsButton.Width()) >> 1;
         saveAsButton.SetLocation(new Point(gap, 0));
      }
      else if (flags == 65536)
      {
         if (clickHandlers.Length != 1)
         {
            throw new InvalidArgumentException();
         }

         browseButton = TextButton.CreateSimpleFull(this, "browse", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         browseButton.SetVerticalAlign(1);
         browseButton.SetFont("Verdana", 8f, FontStyle.Bold);
         browseButton.SetTextColor(Color.Black);
         gap = (Width() - browseButton.Width()) >> 1;
         browseButton.SetLocation(new Point(gap, 0));
         // In the constructor, this single-browse layout is the only place that calls BeginDrag on
         // a button right after creating it.
         browseButton.BeginDrag();
      }
      else if (flags == 65568)
      {
         // Layouts 65568, 130, 6291456, 262146, 12, 24576 and 33024 each place two buttons with
         // the three-gap rule shown for edit and save. SetLeft repeats that rule by index.
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         openButton = TextButton.CreateSimpleFull(this, "open", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), true, true);
         openButton.SetVerticalAlign(1);
         openButton.SetFont("Verdana", 8f, FontStyle.Bold);
         openButton.SetTextColor(Color.Black);
         browseButton = TextButton.CreateSimpleFull(this, "browse", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), true, true);
         browseButton.SetVerticalAlign(1);
         browseButton.SetFont("Verdana", 8f, FontStyle.Bold);
         browseButton.SetTextColor(Color.Black);
         gap = (Width() - openButton.Width() - browseButton.Width()) / 3;
         openButton.SetLocation(new Point(gap, 0));
         browseButton.SetLocation(new Point(Width() - gap - browseButton.Width(), 0));
      }
      else if (flags == 130)
      {
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         saveAsButton = TextButton.CreateSimpleFull(this, "save as", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         saveAsButton.SetVerticalAlign(1);
         saveAsButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveAsButton.SetTextColor(Color.Black);
         updateButton = TextButton.CreateSimpleFull(this, "update", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         updateButton.SetVerticalAlign(1);
         updateButton.SetFont("Verdana", 8f, FontStyle.Bold);
         updateButton.SetTextColor(Color.Black);
         gap = (Width() - saveAsButton.Width() - updateButton.Width()) / 3;
         saveAsButton.SetLocation(new Point(gap, 0));
         updateButton.SetLocation(new Point(Width() - gap - updateButton.Width(), 0));
      }
      else if (flags == 6291456)
      {
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         previousButton = TextButton.CreateSimpleFull(this, "<", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), true, true);
         previousButton.SetVerticalAlign(1);
         previousButton.SetFont("Verdana", 8f, FontStyle.Bold);
         previousButton.SetTextColor(Color.Black);
         nextPageButton = TextButton.CreateSimpleFull(this, ">", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         nextPageButton.SetVerticalAlign(1);
         nextPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         nextPageButton.SetTextColor(Color.Black);
         gap = (Width() - previousButton.Width() - nextPageButton.Width()) / 3;
         previousButton.SetLocation(new Point(gap, 0));
         nextPageButton.SetLocation(new Point(Width() - gap - nextPageButton.Width(), 0));
      }
      else if (flags == 262146)
      {
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         saveAsButton = TextButton.CreateSimpleFull(this, "save as", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), true, true);
         saveAsButton.SetVerticalAlign(1);
         saveAsButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveAsButton.SetTextColor(Color.Black);
         copyButton = TextButton.CreateSimpleFull(this, "copy", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), true, true);
         copyButton.SetVerticalAlign(1);
         copyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         copyButton.SetTextColor(Color.Black);
         gap = (Width() - saveAsButton.Width() - copyButton.Width()) / 3;
         saveAsButton.SetLocation(new Point(gap, 0));
         copyButton.SetLocation(new Point(Width() - gap - copyButton.Width(), 0));
      }
      else if (flags == 12)
      {
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         resetButton = TextButton.CreateSimpleFull(this, "reset", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         resetButton.SetVerticalAlign(1);
         resetButton.SetFont("Verdana", 8f, FontStyle.Bold);
         resetButton.SetTextColor(Color.Black);
         applyButton = TextButton.CreateSimpleFull(this, "apply", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         applyButton.SetVerticalAlign(1);
         applyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         applyButton.SetTextColor(Color.Black);
         gap = (Width() - resetButton.Width() - applyButton.Width()) / 3;
         resetButton.SetLocation(new Point(gap, 0));
         applyButton.SetLocation(new Point(Width() - gap - applyButton.Width(), 0));
      }
      else if (flags == 16252992)
      {
         // Layout 16252992 holds six buttons (<<, <, delete, unlist, >, >>) with seven gaps. The
         // left three are anchored from the left edge and the right three from the right edge, so
         // the remainder of the division widens only the gap between delete and unlist.
         if (clickHandlers.Length != 6)
         {
            throw new InvalidArgumentException();
         }

         firstPageButton = TextButton.CreateSimpleFull(this, "<<", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         firstPageButton.SetVerticalAlign(1);
         firstPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         firstPageButton.SetTextColor(Color.Black);
         previousButton = TextButton.CreateSimpleFull(this, "<", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         previousButton.SetVerticalAlign(1);
         previousButton.SetFont("Verdana", 8f, FontStyle.Bold);
         previousButton.SetTextColor(Color.Black);
         deleteButton = TextButton.CreateSimpleFull(this, "delete", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), false, true);
         deleteButton.SetVerticalAlign(1);
         deleteButton.SetFont("Verdana", 8f, FontStyle.Bold);
         deleteButton.SetTextColor(Color.Black);
         unlistButton = TextButton.CreateSimpleFull(this, "unlist", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), false, true);
         unlistButton.SetVerticalAlign(1);
         unlistButton.SetFont("Verdana", 8f, FontStyle.Bold);
         unlistButton.SetTextColor(Color.Black);
         nextPageButton = TextButton.CreateSimpleFull(this, ">", clickHandlers[4], new Point(0, 0), false, new Size(0, 23), false, true);
         nextPageButton.SetVerticalAlign(1);
         nextPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         nextPageButton.SetTextColor(Color.Black);
         lastPageButton = TextButton.CreateSimpleFull(this, ">>", clickHandlers[5], new Point(0, 0), false, new Size(0, 23), false, true);
         lastPageButton.SetVerticalAlign(1);
         lastPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         lastPageButton.SetTextColor(Color.Black);
         totalWidth = firstPageButton.Width() + previousButton.Width() + deleteButton.Width() + unlistButton.Width() + nextPageButton.Width() + lastPageButton.Width();

         if (totalWidth > Width())
         {
            throw new InvalidStateException();
         }

         // With width 500 and six 50-pixel buttons, gap is 200 / 7 = 28. The left three start at
         // 28, 106 and 184, and the right three at 500 - 84 - 150 = 266, then 344 and 422. Delete
         // ends at 234, which leaves 32 before unlist.
         gap = (Width() - totalWidth) / 7;
         firstPageButton.SetLocation(new Point(gap, 0));
         previousButton.SetLocation(new Point((gap * 2) + firstPageButton.Width(), 0));
         deleteButton.SetLocation(new Point((gap * 2) + gap + firstPageButton.Width() + previousButton.Width(), 0));
         unlistButton.SetLocation(new Point(Width() - (gap * 2) - gap - nextPageButton.Width() - lastPageButton.Width() - unlistButton.Width(), 0));
         nextPageButton.SetLocation(new Point(Width() - (gap * 2) - nextPageButton.Width() - lastPageButton.Width(), 0));
         lastPageButton.SetLocation(new Point(Width() - gap - lastPageButton.Width(), 0));
      }
      else if (flags == 15728640)
      {
         // Layout 15728640 holds only the four paging buttons, spaced like the four-button row of
         // layout 786506.
         if (clickHandlers.Length != 4)
         {
            throw new InvalidArgumentException();
         }

         firstPageButton = TextButton.CreateSimpleFull(this, "<<", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         firstPageButton.SetVerticalAlign(1);
         firstPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         firstPageButton.SetTextColor(Color.Black);
         previousButton = TextButton.CreateSimpleFull(this, "<", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         previousButton.SetVerticalAlign(1);
         previousButton.SetFont("Verdana", 8f, FontStyle.Bold);
         previousButton.SetTextColor(Color.Black);
         nextPageButton = TextButton.CreateSimpleFull(this, ">", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), false, true);
         nextPageButton.SetVerticalAlign(1);
         nextPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         nextPageButton.SetTextColor(Color.Black);
         lastPageButton = TextButton.CreateSimpleFull(this, ">>", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), false, true);
         lastPageButton.SetVerticalAlign(1);
         lastPageButton.SetFont("Verdana", 8f, FontStyle.Bold);
         lastPageButton.SetTextColor(Color.Black);
         totalWidth = firstPageButton.Width() + previousButton.Width() + nextPageButton.Width() + lastPageButton.Width();

         if (totalWidth > Width())
         {
            throw new InvalidStateException();
         }

         gap = (Width() - totalWidth) / 5;
         firstPageButton.SetLocation(new Point(gap, 0));
         previousButton.SetLocation(new Point((gap * 2) + firstPageButton.Width(), 0));
         nextPageButton.SetLocation(new Point(Width() - (gap * 2) - nextPageButton.Width() - lastPageButton.Width(), 0));
         lastPageButton.SetLocation(new Point(Width() - gap - lastPageButton.Width(), 0));
      }
      else if (flags == 262158)
      {
         // Layout 262158 holds save as, copy, reset and apply. Reset sits at index 2, which the
         // click handlers rely on when they call EndDrag on reset.
         if (clickHandlers.Length != 4)
         {
            throw new InvalidArgumentException();
         }

         saveAsButton = TextButton.CreateSimpleFull(this, "save as", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         saveAsButton.SetVerticalAlign(1);
         saveAsButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveAsButton.SetTextColor(Color.Black);
         copyButton = TextButton.CreateSimpleFull(this, "copy", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         copyButton.SetVerticalAlign(1);
         copyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         copyButton.SetTextColor(Color.Black);
         resetButton = TextButton.CreateSimpleFull(this, "reset", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), false, true);
         resetButton.SetVerticalAlign(1);
         resetButton.SetFont("Verdana", 8f, FontStyle.Bold);
         resetButton.SetTextColor(Color.Black);
         applyButton = TextButton.CreateSimpleFull(this, "apply", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), false, true);
         applyButton.SetVerticalAlign(1);
         applyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         applyButton.SetTextColor(Color.Black);
         totalWidth = saveAsButton.Width() + copyButton.Width() + resetButton.Width() + applyButton.Width();

         if (totalWidth > Width())
         {
            throw new InvalidStateException();
         }

         gap = (Width() - totalWidth) / 5;
         saveAsButton.SetLocation(new Point(gap, 0));
         copyButton.SetLocation(new Point((gap * 2) + saveAsButton.Width(), 0));
         resetButton.SetLocation(new Point(Width() - (gap * 2) - resetButton.Width() - applyButton.Width(), 0));
         applyButton.SetLocation(new Point(Width() - gap - applyButton.Width(), 0));
      }
      else if (flags == 15)
      {
         // Layout 15 holds save, save as, reset and apply. Reset again sits at index 2 for the
         // click handlers.
         if (clickHandlers.Length != 4)
         {
            throw new InvalidArgumentException();
         }

         saveButton = TextButton.CreateSimpleFull(this, "save", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         saveButton.SetVerticalAlign(1);
         saveButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveButton.SetTextColor(Color.Black);
         saveAsButton = TextButton.CreateSimpleFull(this, "save as", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         saveAsButton.SetVerticalAlign(1);
         saveAsButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveAsButton.SetTextColor(Color.Black);
         resetButton = TextButton.CreateSimpleFull(this, "reset", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), false, true);
         resetButton.SetVerticalAlign(1);
         resetButton.SetFont("Verdana", 8f, FontStyle.Bold);
         resetButton.SetTextColor(Color.Black);
         applyButton = TextButton.CreateSimpleFull(this, "apply", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), false, true);
         applyButton.SetVerticalAlign(1);
         applyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         applyButton.SetTextColor(Color.Black);
         totalWidth = saveButton.Width() + saveAsButton.Width() + resetButton.Width() + applyButton.Width();

         if (totalWidth > Width())
         {
            throw new InvalidStateException();
         }

         gap = (Width() - totalWidth) / 5;
         saveButton.SetLocation(new Point(gap, 0));
         saveAsButton.SetLocation(new Point((gap * 2) + saveButton.Width(), 0));
         resetButton.SetLocation(new Point(Width() - (gap * 2) - resetButton.Width() - applyButton.Width(), 0));
         applyButton.SetLocation(new Point(Width() - gap - applyButton.Width(), 0));
      }
      else if (flags == 262159)
      {
         // Layout 262159 holds five buttons with six gaps. Reset sits at index 3 for the click
         // handlers.
         if (clickHandlers.Length != 5)
         {
            throw new InvalidArgumentException();
         }

         saveButton = TextButton.CreateSimpleFull(this, "save", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         saveButton.SetVerticalAlign(1);
         saveButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveButton.SetTextColor(Color.Black);
         saveAsButton = TextButton.CreateSimpleFull(this, "save as", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         saveAsButton.SetVerticalAlign(1);
         saveAsButton.SetFont("Verdana", 8f, FontStyle.Bold);
         saveAsButton.SetTextColor(Color.Black);
         copyButton = TextButton.CreateSimpleFull(this, "copy", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), false, true);
         copyButton.SetVerticalAlign(1);
         copyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         copyButton.SetTextColor(Color.Black);
         resetButton = TextButton.CreateSimpleFull(this, "reset", clickHandlers[3], new Point(0, 0), false, new Size(0, 23), false, true);
         resetButton.SetVerticalAlign(1);
         resetButton.SetFont("Verdana", 8f, FontStyle.Bold);
         resetButton.SetTextColor(Color.Black);
         applyButton = TextButton.CreateSimpleFull(this, "apply", clickHandlers[4], new Point(0, 0), false, new Size(0, 23), false, true);
         applyButton.SetVerticalAlign(1);
         applyButton.SetFont("Verdana", 8f, FontStyle.Bold);
         applyButton.SetTextColor(Color.Black);
         totalWidth = saveButton.Width() + saveAsButton.Width() + copyButton.Width() + resetButton.Width() + applyButton.Width();

         if (totalWidth > Width())
         {
            throw new InvalidStateException();
         }

         // With width 500 and five 60-pixel buttons, gap is 200 / 6 = 33. Save starts at 33, save
         // as at 126, copy at 219, reset at 500 - 66 - 120 = 314 and apply at 407. That leaves 35
         // between copy and reset.
         gap = (Width() - totalWidth) / 6;
         saveButton.SetLocation(new Point(gap, 0));
         saveAsButton.SetLocation(new Point((gap * 2) + saveButton.Width(), 0));
         copyButton.SetLocation(new Point((gap * 2) + saveButton.Width() + gap + saveAsButton.Width(), 0));
         resetButton.SetLocation(new Point(Width() - (gap * 2) - resetButton.Width() - applyButton.Width(), 0));
         applyButton.SetLocation(new Point(Width() - gap - applyButton.Width(), 0));
      }
      else if (flags == 3584)
      {
         // Layout 3584 holds start, pause and stop. Start is centered, and pause and stop are both
         // placed 20 pixels from the right edge, at the same spot. Positions are set through
         // buttons[0..2], so this branch needs each button to have been appended to buttons, in
         // creation order, as it was created.
         if (clickHandlers.Length != 3)
         {
            throw new InvalidArgumentException();
         }

         startButton = TextButton.CreateSimpleFull(this, "start", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         startButton.SetVerticalAlign(1);
         startButton.SetFont("Verdana", 8f, FontStyle.Bold);
         startButton.SetTextColor(Color.Black);
         pauseButton = TextButton.CreateSimpleFull(this, "pause", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), true, false);
         pauseButton.SetVerticalAlign(1);
         pauseButton.SetFont("Verdana", 8f, FontStyle.Bold);
         pauseButton.SetTextColor(Color.Black);
         stopButton = TextButton.CreateSimpleFull(this, "stop", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), true, false);
         stopButton.SetVerticalAlign(1);
         stopButton.SetFont("Verdana", 8f, FontStyle.Bold);
         stopButton.SetTextColor(Color.Black);
         buttons[0].SetLocation(new Point((Width() - buttons[0].Width()) >> 1, 0));
         buttons[1].SetLocation(new Point(Width() - 20 - buttons[1].Width(), 0));
         buttons[2].SetLocation(new Point(Width() - 20 - buttons[2].Width(), 0));
      }
      else if (flags == 2560)
      {
         // Layout 2560 puts start and stop at the same spot, 20 pixels from the right edge.
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         startButton = TextButton.CreateSimpleFull(this, "start", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         startButton.SetVerticalAlign(1);
         startButton.SetFont("Verdana", 8f, FontStyle.Bold);
         startButton.SetTextColor(Color.Black);
         stopButton = TextButton.CreateSimpleFull(this, "stop", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, false);
         stopButton.SetVerticalAlign(1);
         stopButton.SetFont("Verdana", 8f, FontStyle.Bold);
         stopButton.SetTextColor(Color.Black);
         startButton.SetLocation(new Point(Width() - 20 - startButton.Width(), 0));
         stopButton.SetLocation(new Point(Width() - 20 - stopButton.Width(), 0));
      }
      else if (flags == 133632)
      {
         // Layout 133632 centers start, stop and clean, each on its own width, so all three
         // overlap around the middle of the bar.
         if (clickHandlers.Length != 3)
         {
            throw new InvalidArgumentException();
         }

         startButton = TextButton.CreateSimpleFull(this, "start", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), true, true);
         startButton.SetVerticalAlign(1);
         startButton.SetFont("Verdana", 8f, FontStyle.Bold);
         startButton.SetTextColor(Color.Black);
         stopButton = TextButton.CreateSimpleFull(this, "stop", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), true, false);
         stopButton.SetVerticalAlign(1);
         stopButton.SetFont("Verdana", 8f, FontStyle.Bold);
         stopButton.SetTextColor(Color.Black);
         cleanButton = TextButton.CreateSimpleFull(this, "clean", clickHandlers[2], new Point(0, 0), false, new Size(0, 23), true, false);
         cleanButton.SetVerticalAlign(1);
         cleanButton.SetFont("Verdana", 8f, FontStyle.Bold);
         cleanButton.SetTextColor(Color.Black);
         gap = (Width() - startButton.Width()) >> 1;
         startButton.SetLocation(new Point(gap, 0));
         gap = (Width() - stopButton.Width()) >> 1;
         stopButton.SetLocation(new Point(gap, 0));
         gap = (Width() - cleanButton.Width()) >> 1;
         cleanButton.SetLocation(new Point(gap, 0));
      }
      else if (flags == 24576)
      {
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         yesButton = TextButton.CreateSimpleFull(this, "yes", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         yesButton.SetVerticalAlign(1);
         yesButton.SetFont("Verdana", 8f, FontStyle.Bold);
         yesButton.SetTextColor(Color.Black);
         noButton = TextButton.CreateSimpleFull(this, "no", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         noButton.SetVerticalAlign(1);
         noButton.SetFont("Verdana", 8f, FontStyle.Bold);
         noButton.SetTextColor(Color.Black);
         gap = (Width() - yesButton.Width() - noButton.Width()) / 3;
         yesButton.SetLocation(new Point(gap, 0));
         noButton.SetLocation(new Point(Width() - gap - noButton.Width(), 0));
      }
      else if (flags == 33024)
      {
         if (clickHandlers.Length != 2)
         {
            throw new InvalidArgumentException();
         }

         okButton = TextButton.CreateSimpleFull(this, "ok", clickHandlers[0], new Point(0, 0), false, new Size(0, 23), false, true);
         okButton.SetVerticalAlign(1);
         okButton.SetFont("Verdana", 8f, FontStyle.Bold);
         okButton.SetTextColor(Color.Black);
         cancelButton = TextButton.CreateSimpleFull(this, "cancel", clickHandlers[1], new Point(0, 0), false, new Size(0, 23), false, true);
         cancelButton.SetVerticalAlign(1);
         cancelButton.SetFont("Verdana", 8f, FontStyle.Bold);
         cancelButton.SetTextColor(Color.Black);
         gap = (Width() - okButton.Width() - cancelButton.Width()) / 3;
         okButton.SetLocation(new Point(gap, 0));
         cancelButton.SetLocation(new Point(Width() - gap - cancelButton.Width(), 0));
      }
      else
      {
         // Besides the values above, only 0 is accepted, and it must come with an empty handler
         // array.
         if (flags != 0)
         {
            throw new InvalidStateException();
         }

         if (clickHandlers.Length != 0)
         {
            throw new InvalidArgumentException();
         }
      }

      // Closes the bracket opened at the top of the constructor. Layout resumes, the bar
      // invalidates if it is shown, and every button in buttons receives Arrange, which balances
      // the Show calls SetParent made to bring it to the bar's depth.
      Arrange();
      // Registration is the last step, so a constructor that throws before this point never enters
      // the registry.
      Register(this);
   }

   /// <summary>
   /// Checks that the bar is not already registered, then puts it in the first free slot of
   /// instances under registryLock. When no slot is free, the array is replaced by one 1024 slots
   /// larger. For example, with 1024 live bars a 2048-slot array is made and the new bar lands at
   /// index 1024. The old array's slots are cleared as they are copied.
   /// </summary>
   static private void Register(ButtonBar bar)
   {
      int lockToken = 0;
      ButtonBar[] previous = null;
      if (bar == null)
      {
         throw new InvalidArgumentException();
      }

      try
      {
         do
         {
            // Spins until TryEnter hands back a nonzero token. The same token must be passed to
            // Exit.
            registryLock.TryEnter(ref lockToken);
         }
         while (lockToken == 0);
         for (int i = 0; i < instances.Length; i++)
         {
            if (instances[i] == bar)
            {
               throw new InvalidStateException();
            }
         }

         for (int j = 0; j < instances.Length; j++)
         {
            if (instances[j] == null)
            {
               instances[j] = bar;
               // This early return releases the lock itself, because the handler below runs only
               // when an exception is thrown.
               registryLock.Exit(lockToken);
               return;
            }
         }

         previous = instances;
         instances = new ButtonBar[previous.Length + 1024];
         for (int k = 0; k < previous.Length; k++)
         {
            instances[k] = previous[k];
            previous[k] = null;
         }

         instances[previous.Length] = bar;
         for (int l = previous.Length + 1; l < instances.Length; l++)
         {
            instances[l] = null;
         }

         previous = null;
         registryLock.Exit(lockToken);
      }
      catch (Exception)
      {
         // Releases the lock only if it had been taken before the exception.
         if (lockToken != 0)
         {
            registryLock.Exit(lockToken);
         }
      }
   }

   /// <summary>
   /// A disposed bar leaves the static registry, so that it can be collected.
   /// </summary>
   protected override void Dispose(bool disposing)
   {
      // Takes the same spinning lock as Register and clears every slot that holds this bar. The
      // finally block releases the lock even if the scan throws, and base.Dispose runs only after
      // the lock is free.
      int lockToken = 0;
      try
      {
         do
         {
            registryLock.TryEnter(ref lockToken);
         }
         while (lockToken == 0);
         for (int i = 0; i < instances.Length; i++)
         {
            if (instances[i] == this)
            {
               instances[i] = null;
            }
         }
      }
      finally
      {
         if (lockToken != 0)
         {
            registryLock.Exit(lockToken);
         }
      }

      base.Dispose(disposing);
   }

   /// <summary>
   /// These accessors expose Control properties as methods. Width() and Height() below hide the
   /// base properties, so code in this class reads the current size through them.
   /// </summary>
   public new Point Location()
   {
      return base.Location;
   }

   public Size ElementSize()
   {
      return base.Size;
   }

   public void SetLocation(Point location)
   {
      base.Location = location;
   }

   /// <summary>
   /// Applies width and height inside one extra Show/Arrange level. The Arrange calls inside
   /// SetLeft and SetTop therefore only lower the count, and layout resumes with a single repaint
   /// at the final Arrange here. Nothing happens when both dimensions already match.
   /// </summary>
   public void SetSize(Size size)
   {
      if(size.Width != Width() || size.Height != Height())
      {
         Show();
         SetLeft(size.Width);
         SetTop(size.Height);
         Arrange();
      }
   }

   /// <summary>
   /// Repositions the current layout's buttons for a new width, then stores that width. Positions
   /// are computed from the parameter, because Width() still reports the old width until base.Width
   /// is assigned at the end. Widths below 1 throw InvalidArgumentException. Rows of four or more
   /// buttons throw InvalidStateException when their total width exceeds the new width.
   /// </summary>
   public void SetLeft(int width)
   {
      int total = 0;
      int gap = 0;
      if(width < 1)
      {
         throw new InvalidArgumentException();
      }

      if(Width() != width)
      {
         Show();
         // Indexes 0 and 1 are edit and save, and 2 and 3 are cancel and update, as in the
         // constructor.
         if(layoutFlags == 4481u)
         {
            gap = (width - buttons[0].Width() - buttons[1].Width()) / 3;
            buttons[0].SetLocation(new Point(gap, 0));
            buttons[1].SetLocation(new Point(width - gap - buttons[1].Width(), 0));
            gap = (width - buttons[2].Width() - buttons[3].Width()) / 3;
            buttons[2].SetLocation(new Point(gap, 0));
            buttons[3].SetLocation(new Point(width - gap - buttons[3].Width(), 0));
         }
         else if(layoutFlags == 6295937u)
         {
            // Uses the same two-step placement as the constructor: first the row of four, then
            // cancel and update within the span between previous and next. The second step reads
            // the positions the first step just set.
            total = previousButton.Width() + editButton.Width() + saveButton.Width() + nextPageButton.Width();
            if(total > width)
            {
               throw new InvalidStateException();
            }

            gap = (width - total) / 5;
            previousButton.SetLocation(new Point(gap, 0));
            editButton.SetLocation(new Point((gap << 1) + previousButton.Width(), 0));
            saveButton.SetLocation(new Point(width - (gap << 1) - saveButton.Width() - nextPageButton.Width(), 0));
            nextPageButton.SetLocation(new Point(width - gap - nextPageButton.Width(), 0));
            total = cancelButton.Width() + updateButton.Width();
            Point point = nextPageButton.Location();
            gap = (point.X - (previousButton.Location().X + previousButton.Width()) - total) / 3;
            cancelButton.SetLocation(new Point(previousButton.Location().X + previousButton.Width() + gap, 0));
            updateButton.SetLocation(new Point(nextPageButton.Location().X - gap - updateButton.Width(), 0));
         }
         else if((layoutFlags == 4u) || (layoutFlags == 65536u) || (layoutFlags == 2u) || (layoutFlags == 262144u))
         {
            // Single-button layouts: recenter buttons[0].
            buttons[0].SetLocation(new Point((width - buttons[0].Width()) >> 1, 0));
         }
         else if(layoutFlags == 16252992u)
         {
            total = buttons[0].Width() + buttons[1].Width() + buttons[2].Width() + buttons[3].Width() + buttons[4].Width() + buttons[5].Width();
            if(total > width)
            {
               throw new InvalidStateException();
            }

            gap = (width - total) / 7;
            buttons[0].SetLocation(new Point(gap, 0));
            buttons[1].SetLocation(new Point((gap << 1) + buttons[0].Width(), 0));
            buttons[2].SetLocation(new Point((gap << 1) + gap + buttons[0].Width() + buttons[1].Width(), 0));
            buttons[3].SetLocation(new Point(width - (gap << 1) - gap - buttons[3].Width() - buttons[4].Width() - buttons[5].Width(), 0));
            buttons[4].SetLocation(new Point(width - (gap << 1) - buttons[4].Width() - buttons[5].Width(), 0));
            buttons[5].SetLocation(new Point(width - gap - buttons[5].Width(), 0));
         }
         else if((layoutFlags == 15u) || (layoutFlags == 786506u) || (layoutFlags == 15728640u) || (layoutFlags == 262158u))
         {
            // Layouts with four buttons in a row, including 786506. In that layout apply is
            // buttons[4] and stays parked outside the bar.
            total = buttons[0].Width() + buttons[1].Width() + buttons[2].Width() + buttons[3].Width();
            if(total > width)
            {
               throw new InvalidStateException();
            }

            gap = (width - total) / 5;
            buttons[0].SetLocation(new Point(gap, 0));
            buttons[1].SetLocation(new Point((gap << 1) + buttons[0].Width(), 0));
            buttons[2].SetLocation(new Point(width - (gap << 1) - buttons[2].Width() - buttons[3].Width(), 0));
            buttons[3].SetLocation(new Point(width - gap - buttons[3].Width(), 0));
         }
         else if(layoutFlags == 262159u)
         {
            // Layout 262159 uses the five-button, six-gap rule shown in the constructor.
            total = buttons[0].Width() + buttons[1].Width() + buttons[2].Width() + buttons[3].Width() + buttons[4].Width();
            if(total > width)
            {
               throw new InvalidStateException();
            }

            gap = (width - total) / 6;
            buttons[0].SetLocation(new Point(gap, 0));
            buttons[1].SetLocation(new Point((gap << 1) + buttons[0].Width(), 0));
            buttons[2].SetLocation(new Point((gap << 1) + buttons[0].Width() + gap + buttons[1].Width(), 0));
            buttons[3].SetLocation(new Point(width - (gap << 1) - buttons[3].Width() - buttons[4].Width(), 0));
            buttons[4].SetLocation(new Point(width - gap - buttons[4].Width(), 0));
         }
         else if(layoutFlags == 133632u)
         {
            // Each of the three buttons is centered independently, as in the constructor.
            gap = (width - buttons[0].Width()) >> 1;
            buttons[0].SetLocation(new Point(gap, 0));
            gap = (width - buttons[1].Width()) >> 1;
            buttons[1].SetLocation(new Point(gap, 0));
            gap = (width - buttons[2].Width()) >> 1;
            buttons[2].SetLocation(new Point(gap, 0));
         }
         else if(layoutFlags == 3584u)
         {
            // Layout 3584: start is centered again, and pause and stop go back to 20 pixels from
            // the new right edge.
            buttons[0].SetLocation(new Point((width - buttons[0].Width()) >> 1, 0));
            buttons[1].SetLocation(new Point(width - 20 - buttons[1].Width(), 0));
            buttons[2].SetLocation(new Point(width - 20 - buttons[2].Width(), 0));
         }
         else if(layoutFlags == 2560u)
         {
            buttons[0].SetLocation(new Point(width - 20 - buttons[0].Width(), 0));
            buttons[1].SetLocation(new Point(width - 20 - buttons[1].Width(), 0));
         }
         else if((layoutFlags == 24576u) || (layoutFlags == 33024u) || (layoutFlags == 12u) || (layoutFlags == 130u) || (layoutFlags == 65568u) || (layoutFlags == 262146u) || (layoutFlags == 6291456u))
         {
            // All two-button layouts share the three-gap rule.
            gap = (width - buttons[0].Width() - buttons[1].Width()) / 3;
            buttons[0].SetLocation(new Point(gap, 0));
            buttons[1].SetLocation(new Point(width - gap - buttons[1].Width(), 0));
         }
         else
         {
            // Layout 0 has no buttons to move. Any other value throws InvalidStateException.
            if(layoutFlags != 0)
            {
               throw new InvalidStateException();
            }
         }

         // The width is stored only after the buttons are placed, and the Arrange then closes the
         // Show taken above.
         base.Width = width;
         Arrange();
      }
   }

   /// <summary>
   /// The height is fixed. Any value other than 26 throws InvalidArgumentException, and 26 is
   /// applied only when the current height differs. Buttons keep their y of 0.
   /// </summary>
   public void SetTop(int height)
   {
      if(height != 26)
      {
         throw new InvalidArgumentException();
      }

      if(base.Height != height)
      {
         Show();
         base.Height = height;
         Arrange();
      }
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
   /// Draws nothing while suspendCount is above zero. Otherwise it picks one of four background
   /// images from the grandparent TitledStackPanel, by hover state and by whether the bar is shown
   /// and visible. It then stretches or tiles that image across the width and lets each button in
   /// buttons draw itself over it.
   /// </summary>
   protected sealed override void OnPaint(PaintEventArgs e)
   {
      PixelBuffer image = null;
      int remaining = 0;
      int tileWidth = 0;
      int offset = 0;
      if(suspendCount == 0)
      {
         if(isShown && IsActive())
         {
            if(isHovered)
            {
               image = (base.Parent.Parent as TitledStackPanel).GetSilverImage();
            }
            else
            {
               image = (base.Parent.Parent as TitledStackPanel).GetGrayImage();
            }
         }
         else if(isHovered)
         {
            image = (base.Parent.Parent as TitledStackPanel).GetSilverInactiveImage();
         }
         else
         {
            image = (base.Parent.Parent as TitledStackPanel).GetGrayInactiveImage();
         }

         // GetOriginX() and GetOriginY() serve here as the image's horizontal and vertical extent.
         // The rightmost 13 pixels of the image are always drawn separately as a right-hand cap.
         if(image != null)
         {
            if(Width() == image.GetOriginX())
            {
               image.PaintTo(e.Graphics, 0, 0);
            }
            else if(Width() < image.GetOriginX())
            {
               // For a bar narrower than the image, the image minus its last 13 pixels is scaled
               // into Width() - 13, and those last 13 pixels then fill the right end.
               image.PaintScaledTo(e.Graphics, 0, 0, (uint)(Width() - 13), (uint)image.GetOriginY());
               image.PaintTransformedTo(e.Graphics, Width() - 13, 0, (uint)(image.GetOriginX() - 13), 0u, 13u, (uint)image.GetOriginY());
            }
            else
            {
               // For a bar wider than the image, the left part is drawn once, then the middle band
               // (image width minus 26) is repeated. A partial band fills what is left, and the
               // 13-pixel cap closes the bar. Example: for an image 100 wide and a bar 250 wide,
               // the left part covers 0 to 87, full 74-pixel bands start at 87 and 161, a 2-pixel
               // band starts at 235, and the cap starts at 237.
               image.PaintScaledTo(e.Graphics, 0, 0, (uint)(image.GetOriginX() - 13), (uint)image.GetOriginY());
               for(remaining = Width() - image.GetOriginX(), tileWidth = image.GetOriginX() - 26, offset = image.GetOriginX() - 13; remaining > tileWidth; remaining -= tileWidth, offset += tileWidth)
               {
                  image.PaintTransformedTo(e.Graphics, offset, 0, 13u, 0u, (uint)tileWidth, (uint)image.GetOriginY());
               }

               image.PaintTransformedTo(e.Graphics, offset, 0, 13u, 0u, (uint)remaining, (uint)image.GetOriginY());
               image.PaintTransformedTo(e.Graphics, Width() - 13, 0, (uint)(image.GetOriginX() - 13), 0u, 13u, (uint)image.GetOriginY());
            }
         }

         // Buttons paint in the order they were added, so where two overlap, the later one covers
         // the earlier.
         if(buttons != null)
         {
            for(int i = 0; i < buttons.Length; i++)
            {
               buttons[i].Draw(e.Graphics, e.ClipRectangle);
            }
         }
      }
   }

   /// <summary>
   /// The background is left unpainted here. OnPaint draws the background image itself, and the
   /// constructor sets AllPaintingInWmPaint and double buffering.
   /// </summary>
   protected sealed override void OnPaintBackground(PaintEventArgs e)
   {
   }

   /// <summary>
   /// Returns the shown flag set by Deactivate and Reset, not a press state.
   /// </summary>
   public bool IsPressed()
   {
      return isShown;
   }

   /// <summary>
   /// Shows the bar by setting isShown and base.Visible together, and does nothing when the bar is
   /// already shown. Reset below is the hiding counterpart.
   /// </summary>
   public void Deactivate()
   {
      if(!isShown)
      {
         isShown = true;
         base.Visible = true;
      }
   }

   public void Reset()
   {
      if(isShown)
      {
         isShown = false;
         base.Visible = false;
      }
   }

   /// <summary>
   /// Switches between shown and hidden.
   /// </summary>
   public void Activate()
   {
      if(!isShown)
      {
         Deactivate();
      }
      else
      {
         Reset();
      }
   }

   /// <summary>
   /// Maps true to Deactivate and false to Reset, so it changes isShown and base.Visible.
   /// base.Enabled, which IsEnabled reads, is changed only by BeginDrag and EndDrag.
   /// </summary>
   public void SetEnabled(bool shown)
   {
      if(shown)
      {
         Deactivate();
      }
      else
      {
         Reset();
      }
   }

   public bool IsEnabled()
   {
      return base.Enabled;
   }

   /// <summary>
   /// IsActive reports base.Visible, and IsDragging reports isInteractive, the flag kept in step
   /// with base.Enabled.
   /// </summary>
   public bool IsActive()
   {
      return base.Visible;
   }

   public bool IsDragging()
   {
      return isInteractive;
   }

   /// <summary>
   /// Sets isInteractive and base.Enabled together, and EndDrag below clears both. Each method does
   /// nothing when the state already matches.
   /// </summary>
   public void BeginDrag()
   {
      if(!isInteractive)
      {
         isInteractive = true;
         base.Enabled = true;
      }
   }

   public void EndDrag()
   {
      if(isInteractive)
      {
         isInteractive = false;
         base.Enabled = false;
      }
   }

   /// <summary>
   /// Switches between BeginDrag and EndDrag.
   /// </summary>
   public void Collapse()
   {
      if(!isInteractive)
      {
         BeginDrag();
      }
      else
      {
         EndDrag();
      }
   }

   /// <summary>
   /// Maps true to BeginDrag and false to EndDrag, so it controls base.Enabled rather than
   /// visibility.
   /// </summary>
   public void SetVisible(bool interactive)
   {
      if(interactive)
      {
         BeginDrag();
      }
      else
      {
         EndDrag();
      }
   }

   /// <summary>
   /// Repaints only when the change can be seen: the bar is not suspended, is shown and is visible.
   /// A hover change made while suspended is still recorded and appears at the next paint.
   /// </summary>
   internal void BeginHover()
   {
      if(!isHovered)
      {
         isHovered = true;
         if((suspendCount == 0) && isShown && IsActive())
         {
            base.Invalidate();
         }
      }
   }

   internal void EndHover()
   {
      if(isHovered)
      {
         isHovered = false;
         if((suspendCount == 0) && isShown && IsActive())
         {
            base.Invalidate();
         }
      }
   }

   /// <summary>
   /// Each Is...Shown method returns the named button's IsPressed result. Like every per-button
   /// wrapper below, it throws InvalidStateException when the current layout did not create that
   /// button.
   /// </summary>
   internal bool IsPrimaryButtonShown()
   {
      if(primaryButton != null)
      {
         return primaryButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsOpenButtonShown()
   {
      if(openButton != null)
      {
         return openButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsDeleteButtonShown()
   {
      if(deleteButton != null)
      {
         return deleteButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsUpdateButtonShown()
   {
      if(updateButton != null)
      {
         return updateButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsUnlistButtonShown()
   {
      if(unlistButton != null)
      {
         return unlistButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsApplyButtonShown()
   {
      if(applyButton != null)
      {
         return applyButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsYesButtonShown()
   {
      if(yesButton != null)
      {
         return yesButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsNoButtonShown()
   {
      if(noButton != null)
      {
         return noButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsOkButtonShown()
   {
      if(okButton != null)
      {
         return okButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsBrowseButtonShown()
   {
      if(browseButton != null)
      {
         return browseButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsResetButtonShown()
   {
      if(resetButton != null)
      {
         return resetButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsSaveAsButtonShown()
   {
      if(saveAsButton != null)
      {
         return saveAsButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsSaveButtonShown()
   {
      if(saveButton != null)
      {
         return saveButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsStartButtonShown()
   {
      if(startButton != null)
      {
         return startButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsStopButtonShown()
   {
      if(stopButton != null)
      {
         return stopButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsPauseButtonShown()
   {
      if(pauseButton != null)
      {
         return pauseButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsCancelButtonShown()
   {
      if(cancelButton != null)
      {
         return cancelButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsCleanButtonShown()
   {
      if(cleanButton != null)
      {
         return cleanButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsCopyButtonShown()
   {
      if(copyButton != null)
      {
         return copyButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsEditButtonShown()
   {
      if(editButton != null)
      {
         return editButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsFirstPageButtonShown()
   {
      if(firstPageButton != null)
      {
         return firstPageButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsPreviousButtonShown()
   {
      if(previousButton != null)
      {
         return previousButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsNextPageButtonShown()
   {
      if(nextPageButton != null)
      {
         return nextPageButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   internal bool IsLastPageButtonShown()
   {
      if(lastPageButton != null)
      {
         return lastPageButton.IsPressed();
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Each Show... method calls Deactivate on the named button, and each Hide... method further
   /// down calls Reset. These are the same two names this bar uses to show and hide itself.
   /// </summary>
   internal void ShowPrimaryButton()
   {
      if(primaryButton != null)
      {
         primaryButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowOpenButton()
   {
      if(openButton != null)
      {
         openButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowDeleteButton()
   {
      if(deleteButton != null)
      {
         deleteButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowUpdateButton()
   {
      if(updateButton != null)
      {
         updateButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowUnlistButton()
   {
      if(unlistButton != null)
      {
         unlistButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowApplyButton()
   {
      if(applyButton != null)
      {
         applyButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowYesButton()
   {
      if(yesButton != null)
      {
         yesButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowNoButton()
   {
      if(noButton != null)
      {
         noButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowOkButton()
   {
      if(okButton != null)
      {
         okButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowBrowseButton()
   {
      if(browseButton != null)
      {
         browseButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowResetButton()
   {
      if(resetButton != null)
      {
         resetButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowSaveAsButton()
   {
      if(saveAsButton != null)
      {
         saveAsButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowSaveButton()
   {
      if(saveButton != null)
      {
         saveButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowStartButton()
   {
      if(startButton != null)
      {
         startButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowStopButton()
   {
      if(stopButton != null)
      {
         stopButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowPauseButton()
   {
      if(pauseButton != null)
      {
         pauseButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowCancelButton()
   {
      if(cancelButton != null)
      {
         cancelButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowCleanButton()
   {
      if(cleanButton != null)
      {
         cleanButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowCopyButton()
   {
      if(copyButton != null)
      {
         copyButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowEditButton()
   {
      if(editButton != null)
      {
         editButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Works on firstPageButton, calling its Deactivate like the Show... methods around it.
   /// </summary>
   internal void ButtonBarEvents()
   {
      if(firstPageButton != null)
      {
         firstPageButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowPreviousButton()
   {
      if(previousButton != null)
      {
         previousButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowNextPageButton()
   {
      if(nextPageButton != null)
      {
         nextPageButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ShowLastPageButton()
   {
      if(lastPageButton != null)
      {
         lastPageButton.Deactivate();
         return;
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Hide... counterparts of the Show... methods: each calls the named button's Reset, or throws
   /// when the layout has no such button.
   /// </summary>
   internal void HidePrimaryButton()
   {
      if(primaryButton != null)
      {
         primaryButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideOpenButton()
   {
      if(openButton != null)
      {
         openButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideDeleteButton()
   {
      if(deleteButton != null)
      {
         deleteButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideUpdateButton()
   {
      if(updateButton != null)
      {
         updateButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideUnlistButton()
   {
      if(unlistButton != null)
      {
         unlistButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideApplyButton()
   {
      if(applyButton != null)
      {
         applyButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideYesButton()
   {
      if(yesButton != null)
      {
         yesButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideNoButton()
   {
      if(noButton != null)
      {
         noButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideOkButton()
   {
      if(okButton != null)
      {
         okButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideBrowseButton()
   {
      if(browseButton != null)
      {
         browseButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideResetButton()
   {
      if(resetButton != null)
      {
         resetButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideSaveAsButton()
   {
      if(saveAsButton != null)
      {
         saveAsButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideSaveButton()
   {
      if(saveButton != null)
      {
         saveButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideStartButton()
   {
      if(startButton != null)
      {
         startButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideStopButton()
   {
      if(stopButton != null)
      {
         stopButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HidePauseButton()
   {
      if(pauseButton != null)
      {
         pauseButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideCancelButton()
   {
      if(cancelButton != null)
      {
         cancelButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideCleanButton()
   {
      if(cleanButton != null)
      {
         cleanButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideCopyButton()
   {
      if(copyButton != null)
      {
         copyButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideEditButton()
   {
      if(editButton != null)
      {
         editButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideFirstPageButton()
   {
      if(firstPageButton != null)
      {
         firstPageButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HidePreviousButton()
   {
      if(previousButton != null)
      {
         previousButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideNextPageButton()
   {
      if(nextPageButton != null)
      {
         nextPageButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   internal void HideLastPageButton()
   {
      if(lastPageButton != null)
      {
         lastPageButton.Reset();
         return;
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Each Is...Enabled method returns the named button's IsDragging result. The Enable... and
   /// Disable... methods that follow call its BeginDrag and EndDrag, the names this bar maps to
   /// base.Enabled.
   /// </summary>
   internal bool IsPrimaryButtonEnabled()
   {
      if(primaryButton != null)
      {
         return primaryButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsOpenButtonEnabled()
   {
      if(openButton != null)
      {
         return openButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsDeleteButtonEnabled()
   {
      if(deleteButton != null)
      {
         return deleteButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsUpdateButtonEnabled()
   {
      if(updateButton != null)
      {
         return updateButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsUnlistButtonEnabled()
   {
      if(unlistButton != null)
      {
         return unlistButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsApplyButtonEnabled()
   {
      if(applyButton != null)
      {
         return applyButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsYesButtonEnabled()
   {
      if(yesButton != null)
      {
         return yesButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsNoButtonEnabled()
   {
      if(noButton != null)
      {
         return noButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsOkButtonEnabled()
   {
      if(okButton != null)
      {
         return okButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsBrowseButtonEnabled()
   {
      if(browseButton != null)
      {
         return browseButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsResetButtonEnabled()
   {
      if(resetButton != null)
      {
         return resetButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsSaveAsButtonEnabled()
   {
      if(saveAsButton != null)
      {
         return saveAsButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsSaveButtonEnabled()
   {
      if(saveButton != null)
      {
         return saveButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsStartButtonEnabled()
   {
      if(startButton != null)
      {
         return startButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsStopButtonEnabled()
   {
      if(stopButton != null)
      {
         return stopButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsPauseButtonEnabled()
   {
      if(pauseButton != null)
      {
         return pauseButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsCancelButtonEnabled()
   {
      if(cancelButton != null)
      {
         return cancelButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsCleanButtonEnabled()
   {
      if(cleanButton != null)
      {
         return cleanButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsCopyButtonEnabled()
   {
      if(copyButton != null)
      {
         return copyButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsEditButtonEnabled()
   {
      if(editButton != null)
      {
         return editButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsFirstPageButtonEnabled()
   {
      if(firstPageButton != null)
      {
         return firstPageButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsPreviousButtonEnabled()
   {
      if(previousButton != null)
      {
         return previousButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsNextPageButtonEnabled()
   {
      if(nextPageButton != null)
      {
         return nextPageButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   internal bool IsLastPageButtonEnabled()
   {
      if(lastPageButton != null)
      {
         return lastPageButton.IsDragging();
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Each Enable... method calls BeginDrag on the named button.
   /// </summary>
   internal void EnablePrimaryButton()
   {
      if(primaryButton != null)
      {
         primaryButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableOpenButton()
   {
      if(openButton != null)
      {
         openButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableDeleteButton()
   {
      if(deleteButton != null)
      {
         deleteButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableUpdateButton()
   {
      if(updateButton != null)
      {
         updateButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableUnlistButton()
   {
      if(unlistButton != null)
      {
         unlistButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableApplyButton()
   {
      if(applyButton != null)
      {
         applyButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableYesButton()
   {
      if(yesButton != null)
      {
         yesButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableNoButton()
   {
      if(noButton != null)
      {
         noButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableOkButton()
   {
      if(okButton != null)
      {
         okButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableBrowseButton()
   {
      if(browseButton != null)
      {
         browseButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableResetButton()
   {
      if(resetButton != null)
      {
         resetButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableSaveAsButton()
   {
      if(saveAsButton != null)
      {
         saveAsButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableSaveButton()
   {
      if(saveButton != null)
      {
         saveButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableStartButton()
   {
      if(startButton != null)
      {
         startButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableStopButton()
   {
      if(stopButton != null)
      {
         stopButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnablePauseButton()
   {
      if(pauseButton != null)
      {
         pauseButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableCancelButton()
   {
      if(cancelButton != null)
      {
         cancelButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableCleanButton()
   {
      if(cleanButton != null)
      {
         cleanButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableCopyButton()
   {
      if(copyButton != null)
      {
         copyButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableEditButton()
   {
      if(editButton != null)
      {
         editButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableFirstPageButton()
   {
      if(firstPageButton != null)
      {
         firstPageButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnablePreviousButton()
   {
      if(previousButton != null)
      {
         previousButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableNextPageButton()
   {
      if(nextPageButton != null)
      {
         nextPageButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void EnableLastPageButton()
   {
      if(lastPageButton != null)
      {
         lastPageButton.BeginDrag();
         return;
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Each Disable... method calls EndDrag on the named button.
   /// </summary>
   internal void DisablePrimaryButton()
   {
      if(primaryButton != null)
      {
         primaryButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableOpenButton()
   {
      if(openButton != null)
      {
         openButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableDeleteButton()
   {
      if(deleteButton != null)
      {
         deleteButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableUpdateButton()
   {
      if(updateButton != null)
      {
         updateButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableUnlistButton()
   {
      if(unlistButton != null)
      {
         unlistButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableApplyButton()
   {
      if(applyButton != null)
      {
         applyButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableYesButton()
   {
      if(yesButton != null)
      {
         yesButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableNoButton()
   {
      if(noButton != null)
      {
         noButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableOkButton()
   {
      if(okButton != null)
      {
         okButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableBrowseButton()
   {
      if(browseButton != null)
      {
         browseButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableResetButton()
   {
      if(resetButton != null)
      {
         resetButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableSaveAsButton()
   {
      if(saveAsButton != null)
      {
         saveAsButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableSaveButton()
   {
      if(saveButton != null)
      {
         saveButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableStartButton()
   {
      if(startButton != null)
      {
         startButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableStopButton()
   {
      if(stopButton != null)
      {
         stopButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisablePauseButton()
   {
      if(pauseButton != null)
      {
         pauseButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableCancelButton()
   {
      if(cancelButton != null)
      {
         cancelButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableCleanButton()
   {
      if(cleanButton != null)
      {
         cleanButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableCopyButton()
   {
      if(copyButton != null)
      {
         copyButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableEditButton()
   {
      if(editButton != null)
      {
         editButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableFirstPageButton()
   {
      if(firstPageButton != null)
      {
         firstPageButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisablePreviousButton()
   {
      if(previousButton != null)
      {
         previousButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableNextPageButton()
   {
      if(nextPageButton != null)
      {
         nextPageButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void DisableLastPageButton()
   {
      if(lastPageButton != null)
      {
         lastPageButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Calls InvokeIfActive on apply and then EndDrag whatever the result, whereas
   /// IsPressedApplyButton only invokes.
   /// </summary>
   internal void CommitApplyButton()
   {
      if(applyButton != null)
      {
         applyButton.InvokeIfActive();
         applyButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Each IsPressed... method returns the named button's InvokeIfActive result. Three add a
   /// follow-up when the result is true: open, browse and save as tell SplitPanelHost to clear a
   /// pending state for this bar. Reset calls EndDrag on its button after every invoke.
   /// </summary>
   internal bool IsPressedPrimaryButton()
   {
      if(primaryButton != null)
      {
         return primaryButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedOpenButton()
   {
      bool result = false;
      if(openButton != null)
      {
         result = openButton.InvokeIfActive();
         if(result)
         {
            // Runs only on a true result, so a call that does not invoke leaves the pending open
            // for this bar in place.
            SplitPanelHost.ClearPendingOpen(this);
         }

         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedDeleteButton()
   {
      if(deleteButton != null)
      {
         return deleteButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedUpdateButton()
   {
      if(updateButton != null)
      {
         return updateButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedUnlistButton()
   {
      if(unlistButton != null)
      {
         return unlistButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedApplyButton()
   {
      if(applyButton != null)
      {
         return applyButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedYesButton()
   {
      if(yesButton != null)
      {
         return yesButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedNoButton()
   {
      if(noButton != null)
      {
         return noButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedOkButton()
   {
      if(okButton != null)
      {
         return okButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedBrowseButton()
   {
      bool result = false;
      if(browseButton != null)
      {
         result = browseButton.InvokeIfActive();
         if(result)
         {
            // As with open, the pending close is cleared only on a true result.
            SplitPanelHost.ClearPendingClose(this);
         }

         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedResetButton()
   {
      bool result = false;
      if(resetButton != null)
      {
         result = resetButton.InvokeIfActive();
         // EndDrag runs even when the invoke returned false.
         resetButton.EndDrag();
         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedSaveAsButton()
   {
      bool result = false;
      if(saveAsButton != null)
      {
         result = saveAsButton.InvokeIfActive();
         if(result)
         {
            SplitPanelHost.ClearPendingSelect(this);
         }

         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedSaveButton()
   {
      if(saveButton != null)
      {
         return saveButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedStartButton()
   {
      if(startButton != null)
      {
         return startButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedStopButton()
   {
      if(stopButton != null)
      {
         return stopButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedPauseButton()
   {
      if(pauseButton != null)
      {
         return pauseButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedCancelButton()
   {
      if(cancelButton != null)
      {
         return cancelButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedCleanButton()
   {
      if(cleanButton != null)
      {
         return cleanButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedCopyButton()
   {
      if(copyButton != null)
      {
         return copyButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedEditButton()
   {
      if(editButton != null)
      {
         return editButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedFirstPageButton()
   {
      if(firstPageButton != null)
      {
         return firstPageButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedPreviousButton()
   {
      if(previousButton != null)
      {
         return previousButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedNextPageButton()
   {
      if(nextPageButton != null)
      {
         return nextPageButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   internal bool IsPressedLastPageButton()
   {
      if(lastPageButton != null)
      {
         return lastPageButton.InvokeIfActive();
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Each Release... method calls RaiseClick on the named button and returns nothing. Open, browse
   /// and save as then clear their SplitPanelHost state, and reset calls EndDrag, with none of
   /// these depending on a result.
   /// </summary>
   internal void ReleasePrimaryButton()
   {
      if(primaryButton != null)
      {
         primaryButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseOpenButton()
   {
      if(openButton != null)
      {
         openButton.RaiseClick();
         // Cleared on every call here, whereas IsPressedOpenButton and IsFocusedOpenButton clear
         // it only when their invoke returns true.
         SplitPanelHost.ClearPendingOpen(this);
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseDeleteButton()
   {
      if(deleteButton != null)
      {
         deleteButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseUpdateButton()
   {
      if(updateButton != null)
      {
         updateButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseUnlistButton()
   {
      if(unlistButton != null)
      {
         unlistButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseApplyButton()
   {
      if(applyButton != null)
      {
         applyButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseYesButton()
   {
      if(yesButton != null)
      {
         yesButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseNoButton()
   {
      if(noButton != null)
      {
         noButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseOkButton()
   {
      if(okButton != null)
      {
         okButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseBrowseButton()
   {
      if(browseButton != null)
      {
         browseButton.RaiseClick();
         SplitPanelHost.ClearPendingClose(this);
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseResetButton()
   {
      if(resetButton != null)
      {
         resetButton.RaiseClick();
         // As in the IsPressed... and IsFocused... variants, reset gets EndDrag after its click.
         resetButton.EndDrag();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseSaveAsButton()
   {
      if(saveAsButton != null)
      {
         saveAsButton.RaiseClick();
         // Cleared on every call, as in ReleaseOpenButton and ReleaseBrowseButton.
         SplitPanelHost.ClearPendingSelect(this);
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseSaveButton()
   {
      if(saveButton != null)
      {
         saveButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseStartButton()
   {
      if(startButton != null)
      {
         startButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseStopButton()
   {
      if(stopButton != null)
      {
         stopButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleasePauseButton()
   {
      if(pauseButton != null)
      {
         pauseButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseCancelButton()
   {
      if(cancelButton != null)
      {
         cancelButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseCleanButton()
   {
      if(cleanButton != null)
      {
         cleanButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseCopyButton()
   {
      if(copyButton != null)
      {
         copyButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseEditButton()
   {
      if(editButton != null)
      {
         editButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseFirstPageButton()
   {
      if(firstPageButton != null)
      {
         firstPageButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleasePreviousButton()
   {
      if(previousButton != null)
      {
         previousButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseNextPageButton()
   {
      if(nextPageButton != null)
      {
         nextPageButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   internal void ReleaseLastPageButton()
   {
      if(lastPageButton != null)
      {
         lastPageButton.RaiseClick();
         return;
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Each IsFocused... method returns the named button's Invoke result. Open, browse, save as and
   /// reset get the same follow-ups as in the IsPressed... methods.
   /// </summary>
   internal bool IsFocusedPrimaryButton()
   {
      if(primaryButton != null)
      {
         return primaryButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedOpenButton()
   {
      bool result = false;
      if(openButton != null)
      {
         result = openButton.Invoke();
         if(result)
         {
            SplitPanelHost.ClearPendingOpen(this);
         }

         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedDeleteButton()
   {
      if(deleteButton != null)
      {
         return deleteButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedUpdateButton()
   {
      if(updateButton != null)
      {
         return updateButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedUnlistButton()
   {
      if(unlistButton != null)
      {
         return unlistButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedApplyButton()
   {
      if(applyButton != null)
      {
         return applyButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedYesButton()
   {
      if(yesButton != null)
      {
         return yesButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedNoButton()
   {
      if(noButton != null)
      {
         return noButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedOkButton()
   {
      if(okButton != null)
      {
         return okButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedBrowseButton()
   {
      bool result = false;
      if(browseButton != null)
      {
         result = browseButton.Invoke();
         if(result)
         {
            SplitPanelHost.ClearPendingClose(this);
         }

         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedResetButton()
   {
      bool result = false;
      if(resetButton != null)
      {
         result = resetButton.Invoke();
         // EndDrag runs whatever Invoke returned.
         resetButton.EndDrag();
         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedSaveAsButton()
   {
      bool result = false;
      if(saveAsButton != null)
      {
         result = saveAsButton.Invoke();
         if(result)
         {
            SplitPanelHost.ClearPendingSelect(this);
         }

         return result;
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedSaveButton()
   {
      if(saveButton != null)
      {
         return saveButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedStartButton()
   {
      if(startButton != null)
      {
         return startButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedStopButton()
   {
      if(stopButton != null)
      {
         return stopButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedPauseButton()
   {
      if(pauseButton != null)
      {
         return pauseButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedCancelButton()
   {
      if(cancelButton != null)
      {
         return cancelButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedCleanButton()
   {
      if(cleanButton != null)
      {
         return cleanButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedCopyButton()
   {
      if(copyButton != null)
      {
         return copyButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedEditButton()
   {
      if(editButton != null)
      {
         return editButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedFirstPageButton()
   {
      if(firstPageButton != null)
      {
         return firstPageButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedPreviousButton()
   {
      if(previousButton != null)
      {
         return previousButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedNextPageButton()
   {
      if(nextPageButton != null)
      {
         return nextPageButton.Invoke();
      }

      throw new InvalidStateException();
   }

   internal bool IsFocusedLastPageButton()
   {
      if(lastPageButton != null)
      {
         return lastPageButton.Invoke();
      }

      throw new InvalidStateException();
   }

   /// <summary>
   /// Accepts only a CollapsiblePanel as parent, or no parent. OnPaint additionally reads the
   /// parent's parent as a TitledStackPanel.
   /// </summary>
   protected sealed override void OnParentChanged(EventArgs e)
   {
      base.OnParentChanged(e);
      if(base.Parent != null && !(base.Parent is CollapsiblePanel))
      {
         throw new InvalidStateException();
      }
   }

   /// <summary>
   /// Throws InvalidStateException for any non-null control added to Controls, after the base
   /// handler has run.
   /// </summary>
   protected sealed override void OnControlAdded(ControlEventArgs e)
   {
      base.OnControlAdded(e);
      if(e.Control != null)
      {
         throw new InvalidStateException();
      }
   }

   /// <summary>
   /// Takes the click point from the event, or from lastMouseDown when the event has no
   /// coordinates, and ignores right-button clicks. It then offers the point to the buttons in list
   /// order until one accepts it. Unlike OnClick, it does not call
   /// CollapsiblePanel.RouteActivation.
   /// </summary>
   protected sealed override void OnDoubleClick(EventArgs e)
   {
      MouseEventArgs mouseEventArgs = null;
      bool hit = false;
      Point location;
      location = default(Point);
      if (e is MouseEventArgs)
      {
         mouseEventArgs = e as MouseEventArgs;
         location.X = mouseEventArgs.X;
         location.Y = mouseEventArgs.Y;
         if(mouseEventArgs.Button == MouseButtons.Right)
         {
            return;
         }
      }
      else if(lastMouseDown.X >= 0 && lastMouseDown.Y >= 0)
      {
         location.X = lastMouseDown.X;
         location.Y = lastMouseDown.Y;
         if(lastMouseDown.Button == MouseButtons.Right)
         {
            return;
         }
      }
      else
      {
         // Throws InvalidStateException when neither the event nor a pending mouse-down gives a
         // position.
         throw new InvalidStateException();
      }

      if(buttons != null)
      {
         for(int i=0;i<buttons.Length;i++)
         {
            // At most one button handles the click, because the loop stops at the first button
            // whose TryClick returns true.
            hit = buttons[i].TryClick(location);
            if(!hit)
            {
               continue;
            }

            // In layouts that own a reset button, a hit on reset is followed by reset.EndDrag. The
            // index tested is reset's position in buttons for each layout: 0 in layouts 4 and 12,
            // 2 in 15 and 262158, and 3 in 262159.
            if(layoutFlags == 4u)
            {
               resetButton.EndDrag();
            }
            else if(layoutFlags == 12u)
            {
               if(i == 0)
               {
                  resetButton.EndDrag();
               }
            }
            else if((layoutFlags == 15u) || (layoutFlags == 262158u))
            {
               if(i == 2)
               {
                  resetButton.EndDrag();
               }
            }
            else if((layoutFlags == 262159u) && (i == 3))
            {
               resetButton.EndDrag();
            }

            break;
         }
      }
   }

   /// <summary>
   /// Stores a fresh copy of the arguments before the base handler runs, so a click arriving
   /// without coordinates can fall back on this position.
   /// </summary>
   protected sealed override void OnMouseDown(MouseEventArgs e)
   {
      lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
      base.OnMouseDown(e);
   }

   /// <summary>
   /// After the base handler, resets lastMouseDown to the no-position marker (-1, -1).
   /// </summary>
   protected sealed override void OnMouseUp(MouseEventArgs e)
   {
      base.OnMouseUp(e);
      lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
   }

   /// <summary>
   /// Finds the click point and hit-tests the buttons the same way OnDoubleClick does, including
   /// the reset EndDrag follow-up, but first calls CollapsiblePanel.RouteActivation for this bar.
   /// </summary>
   protected sealed override void OnClick(EventArgs e)
   {
      MouseEventArgs mouseEventArgs = null;
      bool hit = false;
      bool routed = false;
      Point location;
      location = default(Point);
      if (e is MouseEventArgs)
      {
         mouseEventArgs = e as MouseEventArgs;
         location.X = mouseEventArgs.X;
         location.Y = mouseEventArgs.Y;
         if (mouseEventArgs.Button == MouseButtons.Right)
         {
            return;
         }
      }
      else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0)
      {
         location.X = lastMouseDown.X;
         location.Y = lastMouseDown.Y;
         if (lastMouseDown.Button == MouseButtons.Right)
         {
            return;
         }
      }
      else
      {
         throw new InvalidStateException();
      }

      // Runs before any button is hit-tested, so activation is routed even when the click lands on
      // no button.
      CollapsiblePanel.RouteActivation(this, ref routed);
      if(buttons != null)
      {
         for (int i = 0; i < buttons.Length; i++)
         {
            hit = buttons[i].TryClick(location);
            if(!hit)
            {
               continue;
            }

            if(layoutFlags == 4u)
            {
               resetButton.EndDrag();
            }
            else if(layoutFlags == 12u)
            {
               if(i == 0)
               {
                  resetButton.EndDrag();
               }
            }
            else if((layoutFlags == 15u) || (layoutFlags == 262158u))
            {
               if(i == 2)
               {
                  resetButton.EndDrag();
               }
            }
            else if((layoutFlags == 262159u) && (i == 3))
            {
               resetButton.EndDrag();
            }

            break;
         }
      }
   }

   /// <summary>
   /// Any resize that changes the height is pulled back to 26 through SetTop, while the width is
   /// left as set.
   /// </summary>
   protected sealed override void OnSizeChanged(EventArgs e)
   {
      base.OnSizeChanged(e);
      if(Height() != 26)
      {
         SetTop(26);
      }
   }

   /// <summary>
   /// Enters one level of suspension, and each call must be matched by one Arrange. The first level
   /// suspends WinForms layout. Every call is passed on to each child button, which keeps the
   /// children at the bar's depth.
   /// </summary>
   public new void Show()
   {
      suspendCount++;
      if(suspendCount == 1)
      {
         base.SuspendLayout();
      }

      if(buttons != null)
      {
         for (int i = 0; i < buttons.Length; i++)
         {
            buttons[i].Show();
         }
      }
   }

   /// <summary>
   /// Leaves one level of suspension, and throws InvalidStateException if the count drops below
   /// zero. Reaching zero resumes layout and invalidates when the bar is shown and visible and its
   /// parent reports a GetKind of 0. The call then goes to every child button, after the bar's own
   /// resume.
   /// </summary>
   public void Arrange()
   {
      int index = 0;
      suspendCount--;
      if(suspendCount < 0)
      {
         throw new InvalidStateException();
      }

      if(suspendCount == 0)
      {
         base.ResumeLayout(performLayout: true);
         if(isShown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0)
         {
            base.Invalidate();
         }
      }

      if(buttons != null)
      {
         for (int count = buttons.Length; index < count; index++)
         {
            buttons[index].Arrange();
         }
      }
   }

   /// <summary>
   /// Handles a repaint request from a child button, which must be in buttons or
   /// InvalidStateException is thrown. It does nothing while the bar or its parent is suspended,
   /// while the bar is hidden, or when the button lies wholly outside 0 to Width(). Otherwise it
   /// invalidates either the whole bar or only the button's rectangle.
   /// </summary>
   public void ProcessKeyState(TextButton button, bool invalidateAll)
   {
      bool found = false;
      for(int i=0;i<buttons.Length;i++)
      {
         if(button == buttons[i])
         {
            found = true;
            break;
         }
      }

      if(!found)
      {
         throw new InvalidStateException();
      }

      if(suspendCount != 0 || !isShown || !IsActive() || base.Parent == null || (base.Parent as IControlElement).GetKind() != 0)
      {
         return;
      }

      Point point = button.Location();
      // A button at x = -100 that is 60 wide ends at -40, so the method returns here without
      // invalidating.
      if(point.X + button.Width() <= 0)
      {
         return;
      }

      Point point2 = button.Location();
      if(point2.X >= Width())
      {
         return;
      }

      if(invalidateAll)
      {
         base.Invalidate();
      }
      else
      {
         base.Invalidate(new Rectangle(button.Location().X, button.Location().Y, button.Width(), button.Height()));
      }
   }

   /// <summary>
   /// Empty, because the bar draws itself and its buttons in OnPaint.
   /// </summary>
   public void Draw(Graphics graphics, Rectangle clip)
   {
   }

   /// <summary>
   /// Receives a new child element. It first raises the child's depth (GetKind) to the bar's own by
   /// calling the child's Show as often as needed, adding one level when the child is an
   /// IDisplayable that can render; a child already deeper throws. A TextButton is then appended to
   /// buttons, and any other element must be a Control and goes into Controls.
   /// </summary>
   public void SetParent(IControlElement element)
   {
      int missing = 0;
      int extra = 0;
      TextButton[] previous = null;
      if (element == null)
      {
         throw new InvalidStateException();
      }

      if(element is IDisplayable && (element as IDisplayable).CanRender())
      {
         extra = 1;
      }

      // Example: during the constructor suspendCount is 1, so a new TextButton that reports 0 and
      // cannot render gets one Show. The constructor's final Arrange, passed on to every button,
      // brings it back to 0.
      if(suspendCount + extra != element.GetKind())
      {
         missing = suspendCount + extra - element.GetKind();
         if(missing > 0)
         {
            for(int i=0;i<missing;i++)
            {
               element.Show();
            }
         }
         else
         {
            throw new InvalidStateException();
         }
      }

      if(element is TextButton)
      {
         if(buttons == null)
         {
            buttons = new TextButton[1];
            buttons[0] = element as TextButton;
            return;
         }

         // Grows the array by one and copies it on each arrival, keeping arrival order, which the
         // index-based layout and click code depend on.
         previous = buttons;
         buttons = new TextButton[previous.Length + 1];
         for (int j = 0; j < previous.Length; j++)
         {
            buttons[j] = previous[j];
         }

         previous = null;
         buttons[buttons.Length - 1] = element as TextButton;
      }
      else
      {
         if(!(element is Control))
         {
            throw new InvalidStateException();
         }

         base.Controls.Add(element as Control);
      }
   }

   public void SetBackColor(Color color)
   {
   }

   /// <summary>
   /// Reports suspendCount, the depth that SetParent and Arrange compare against.
   /// </summary>
   public int GetKind()
   {
      return suspendCount;
   }

   /// <summary>
   /// Returns constant answers: IsLocked returns false and IsReadOnly returns true.
   /// </summary>
   public bool IsLocked()
   {
      return false;
   }

   public bool IsReadOnly()
   {
      return true;
   }

   /// <summary>
   /// Throws InvalidStateException on every call.
   /// </summary>
   public bool IsKeyHandled(Keys key)
   {
      throw new InvalidStateException();
   }

   /// <summary>
   /// Enters one wait level. The first level stores the current cursor in savedCursor, switches to
   /// AppEnvironment.WaitCursor and sends message 32 to the window, which WndProc answers by
   /// applying currentCursor. The call is then passed to every child button.
   /// </summary>
   public new void Update()
   {
      waitDepth++;
      if(waitDepth == 1)
      {
         savedCursor = currentCursor;
         currentCursor = AppEnvironment.WaitCursor;
         // Reading base.Handle creates the window handle if it does not exist yet.
         if(base.Handle != System.IntPtr.Zero)
         {
            NativeMethods.SendMessage(base.Handle, 32, base.Handle, (System.IntPtr)1);
         }
      }

      if(buttons != null)
      {
         for (int i = 0; i < buttons.Length; i++)
         {
            buttons[i].Update();
         }
      }
   }

   /// <summary>
   /// Leaves one wait level, and throws InvalidStateException if the count drops below zero.
   /// Children are released before the bar, the reverse of Update, and the cursor is restored only
   /// when the last level ends.
   /// </summary>
   public void Repaint()
   {
      waitDepth--;
      if(waitDepth < 0)
      {
         throw new InvalidStateException();
      }

      if(buttons != null)
      {
         for (int i = 0; i < buttons.Length; i++)
         {
            buttons[i].Repaint();
         }
      }

      if(waitDepth == 0)
      {
         currentCursor = savedCursor;
         if(base.Handle != System.IntPtr.Zero)
         {
            NativeMethods.SendMessage(base.Handle, 32, base.Handle, (System.IntPtr)1);
         }
      }
   }

   /// <summary>
   /// During a wait, returns the cursor last set by callers rather than the temporary wait cursor.
   /// </summary>
   public Cursor GetCursor()
   {
      if(currentCursor == AppEnvironment.WaitCursor)
      {
         return savedCursor;
      }

      return currentCursor;
   }

   /// <summary>
   /// Rejects null and the wait cursor itself. During a wait, the new cursor is kept in savedCursor
   /// and appears when the last Repaint ends the wait. Otherwise it takes effect at once through
   /// message 32.
   /// </summary>
   public void SetCursor(Cursor cursor)
   {
      if (cursor == null)
      {
         throw new InvalidArgumentException();
      }

      if(cursor == AppEnvironment.WaitCursor)
      {
         throw new InvalidArgumentException();
      }

      if(currentCursor == AppEnvironment.WaitCursor)
      {
         savedCursor = cursor;
      }
      else
      {
         currentCursor = cursor;
         if(base.Handle != System.IntPtr.Zero)
         {
            NativeMethods.SendMessage(base.Handle, 32, base.Handle, (System.IntPtr)1);
         }
      }
   }

   /// <summary>
   /// Reports waitDepth.
   /// </summary>
   public int GetLayer()
   {
      return waitDepth;
   }

   /// <summary>
   /// For message 32, sets the control's Cursor from currentCursor before default processing. All
   /// other messages go straight to the base handler.
   /// </summary>
   protected sealed override void WndProc(ref Message m)
   {
      int msg = m.Msg;
      if(msg == 32)
      {
         if(base.Cursor != currentCursor)
         {
            base.Cursor = currentCursor;
         }

         base.WndProc(ref m);
      }
      else
      {
         base.WndProc(ref m);
      }
   }
}
