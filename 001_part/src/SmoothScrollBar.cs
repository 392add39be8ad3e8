using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Scroll bar class
/// </summary>
internal sealed class SmoothScrollBar : VScrollBar , IVisualElement {
  ///////////////////
  // Public fields //
  ///////////////////

  /// <summary>Window message sent when left mouse button is pressed</summary>
  public const int LeftButtonDownMessage = 513 ;
  /// <summary>Window message sent when mouse capture is changed</summary>
  public const int CaptureChangedMessage = 533 ;

  //////////////////////////////////
  // Non-public static attributes //
  //////////////////////////////////

  /// <summary>Spin lock object that guards list of created scroll bars</summary>
  private static SpinLock listLock ;
  /// <summary>List of created scroll bars</summary>
  private static SmoothScrollBar [ ] createdBars ;

  ////////////////////////
  // Static constructor //
  ////////////////////////

  /// <summary>Static constructor</summary>
  static SmoothScrollBar ( ) {
    // Initialize array of created scroll bars
    listLock = null ;
    createdBars = null ;
    // The list starts with 1024 empty slots. Register grows it in steps of the same size.
    listLock = new SpinLock ( ) ;
    createdBars = new SmoothScrollBar [ 1024 ] ;
    for ( int index = 0 ; index < createdBars.Length ; index ++ )
      createdBars [ index ] = null ;
  }

  ///////////////////////////
  // Non-public attributes //
  ///////////////////////////

  /// <summary>Hover tracker used for smooth scrolling</summary>
  private HoverTracker hoverTracker = null ;
  /// <summary>Cursor saved while cursor override is entered</summary>
  private Cursor savedCursor = Cursors.Default ;
  /// <summary>Current cursor</summary>
  private Cursor currentCursor = Cursors.Default ;
  /// <summary>Cursor override enter-leave level</summary>
  private int cursorOverrideLevel = 0 ;
  /// <summary>True if hover tracker is used</summary>
  private bool hoverTracking = true ;
  /// <summary>True if smooth scrolling is enabled</summary>
  private bool smoothScrolling = false ;
  /// <summary>Visibility state</summary>
  private bool visibleState = true ;
  /// <summary>Enabling state</summary>
  private bool enabledState = true ;
  /// <summary>True if focus is given to parent control when scrolling ends</summary>
  private bool parentFocusing = true ;
  /// <summary>True while focus is being changed</summary>
  private bool focusChanging = false ;
  /// <summary>True after thumb track until value is synchronized</summary>
  private bool trackPending = false ;
  /// <summary>True while current position is being set by code</summary>
  private bool settingPosition = false ;
  /// <summary>Step size (value)</summary>
  private int stepSize = 1 ;
  /// <summary>Step size (scroll)</summary>
  private int wheelStep = 1 ;
  /// <summary>Current position</summary>
  private int position = 0 ;
  /// <summary>Last scroll position</summary>
  private int lastPosition = 0 ;
  /// <summary>True while thumb is being dragged</summary>
  private bool tracking = false ;
  /// <summary>True if value change was caused by user</summary>
  private bool userChange = false ;
  /// <summary>True if mouse button is not held on scroll bar</summary>
  private bool buttonReleased = true ;
  /// <summary>Change counter</summary>
  private int changeCounter = 0 ;

  //////////////////
  // Constructors //
  //////////////////

  /// <summary>Constructor</summary>
  /// <param name="trackHover">If true then hover tracker is used</param>
  /// <param name="focusParent">If true then give focus to parent control when scrolling ends</param>
  /// <param name="smoothScroll">If true then scroll smoothly (only when hover tracker is used)</param>
  private SmoothScrollBar ( bool trackHover , bool focusParent , bool smoothScroll ) {
    // Layout is suspended while the initial size and range are set, and resumed once by the
    // matching Deselect.
    Select ( ) ;
    hoverTracking = trackHover ;
    parentFocusing = focusParent ;
    // Smooth scrolling requires hover tracker
    if ( ! hoverTracking )
      smoothScrolling = false ;
    else
      smoothScrolling = smoothScroll ;
    // The width always comes from CursorCatalog.ebi. OnSizeChanged restores it whenever it
    // changes.
    SetBorderWidth ( CursorCatalog.ebi ) ;
    Maximum = 0 ;
    Minimum = 0 ;
    Value = 0 ;
    SmallChange = 1 ;
    LargeChange = 1 ;
    // The bar starts disabled with an empty range. SetMaximum enables it once the range becomes
    // non-empty.
    Hide ( ) ;
    Deselect ( ) ;
    // Registration happens last, so only fully set-up bars enter the shared list.
    Register ( this ) ;
  }

  ////////////
  // Methods /
  ////////////

  /// <summary>Create scroll bar</summary>
  /// <param name="parent">Parent control</param>
  /// <returns>Scroll bar</returns>
  /// <exception cref="NullArgumentFault">
  /// 'parent' argument is null reference
  /// </exception>
  internal static SmoothScrollBar Create ( IVisualElement parent ) { return Create ( parent , true , true , false ) ; }

  /// <summary>Create scroll bar</summary>
  /// <param name="parent">Parent control</param>
  /// <param name="trackHover">If true then hover tracker is used</param>
  /// <returns>Scroll bar</returns>
  /// <exception cref="NullArgumentFault">
  /// 'parent' argument is null reference
  /// </exception>
  internal static SmoothScrollBar Create ( IVisualElement parent , bool trackHover ) { return Create ( parent , trackHover , true , false ) ; }

  /// <summary>Create scroll bar</summary>
  /// <param name="parent">Parent control</param>
  /// <param name="trackHover">If true then hover tracker is used</param>
  /// <param name="focusParent">If true then give focus to parent control when scrolling ends</param>
  /// <returns>Scroll bar</returns>
  /// <exception cref="NullArgumentFault">
  /// 'parent' argument is null reference
  /// </exception>
  internal static SmoothScrollBar Create ( IVisualElement parent , bool trackHover , bool focusParent ) { return Create ( parent , trackHover , focusParent , false ) ; }

  /// <summary>Create scroll bar</summary>
  /// <param name="parent">Parent control</param>
  /// <param name="trackHover">If true then hover tracker is used</param>
  /// <param name="focusParent">If true then give focus to parent control when scrolling ends</param>
  /// <param name="smoothScroll">If true then scroll smoothly (only when hover tracker is used)</param>
  /// <returns>Scroll bar</returns>
  /// <exception cref="NullArgumentFault">
  /// 'parent' argument is null reference
  /// </exception>
  internal static SmoothScrollBar Create ( IVisualElement parent , bool trackHover , bool focusParent , bool smoothScroll ) {
    SmoothScrollBar bar = null ;
    // The parent is checked before construction, so no bar is created or registered for a null
    // parent.
    if ( parent == null )
      throw new NullArgumentFault ( ) ;
    // Create scroll bar
    bar = new SmoothScrollBar ( trackHover , focusParent , smoothScroll ) ;
    // Add scroll bar to collection of parent control
    parent.SetParent ( bar ) ;
    return bar ;
  }

  /// <summary>Add scroll bar to list of created scroll bars</summary>
  /// <param name="bar">Scroll bar</param>
  /// <exception cref="NullArgumentFault">
  /// 'bar' is null reference
  /// </exception>
  private static void Register ( SmoothScrollBar bar ) {
    int token = 0 ;
    SmoothScrollBar [ ] oldBars = null ;
    if ( ( object ) bar == null )
      throw new NullArgumentFault ( ) ;
    try {
      // Enter spin lock object
      do { listLock.TryAcquire ( ref token ) ; } while ( token == 0 ) ;
      // Search specified scroll bar in list of created scroll bars
      for ( int index = 0 ; index < createdBars.Length ; index ++ )
        if ( ( object ) createdBars [ index ] == ( object ) bar )
          // Specified scroll bar is in list of created scroll bars, incorrect operation
          throw new InvalidStateFault ( ) ;
      // Search null reference in list of created scroll bars
      for ( int index = 0 ; index < createdBars.Length ; index ++ )
        if ( ( object ) createdBars [ index ] == null ) {
          // Add scroll bar to list of created scroll bars
          createdBars [ index ] = bar ;
          // Release lock
          listLock.Release ( token ) ;
          return ;
        }
      // Expand capacity of list of scroll bars by 1024 entries
      oldBars = createdBars ;
      createdBars = new SmoothScrollBar [ oldBars.Length + 1024 ] ;
      for ( int index = 0 ; index < oldBars.Length ; index ++ ) {
        createdBars [ index ] = oldBars [ index ] ;
        // Old slots are cleared so the discarded array keeps no references to bars.
        oldBars [ index ] = null ;
      }
      // Add specified scroll bar to list of created scroll bars
      createdBars [ oldBars.Length ] = bar ;
      // Fill remainder of array with null references
      for ( int index = oldBars.Length + 1 ; index < createdBars.Length ; index ++ )
        createdBars [ index ] = null ;
      oldBars = null ;
      // Release lock
      listLock.Release ( token ) ;
    }
    // Exception detected, release lock
    catch ( System.Exception ) {
      // The lock is released only if it was acquired. The exception is not rethrown.
      if ( token != 0 )
        listLock.Release ( token ) ;
    }
  }

  /// <summary>Get top left corner coordinates</summary>
  /// <returns>Top left corner coordinates</returns>
  public Point GetLocation ( ) { return Location ; }

  /// <summary>Get size</summary>
  /// <returns>Size</returns>
  public Size GetSize ( ) { return Size ; }

  /// <summary>Set top left corner coordinates (control also moved)</summary>
  /// <param name="location">Top left corner coordinates</param>
  public void SetLocation ( Point location ) { Location = location ; }

  /// <summary>Set size (control also resized)</summary>
  /// <param name="size">Size</param>
  public void SetSize ( Size size ) {
    // GetTabIndex returns the width and GetBorderWidth the height. Likewise, SetBorderWidth sets
    // the width and SetTabIndex the height.
    if ( size.Width != GetTabIndex ( ) || size.Height != GetBorderWidth ( ) ) {
      Select ( ) ;
      SetBorderWidth ( size.Width ) ;
      SetTabIndex ( size.Height ) ;
      Deselect ( ) ;
    }
  }

  /// <summary>Set width (control also resized)</summary>
  /// <param name="width">Width</param>
  /// <exception cref="NullArgumentFault">
  /// Width is less than 1
  /// </exception>
  public void SetBorderWidth ( int width ) {
    // If width is correct
    if ( width >= 1 )
      // Set width
      Width = width ;
    // Width is incorrect
    else
      throw new NullArgumentFault ( ) ;
  }

  /// <summary>Set height (control also resized)</summary>
  /// <param name="height">Height</param>
  /// <exception cref="NullArgumentFault">
  /// Height is less than 1
  /// </exception>
  public void SetTabIndex ( int height ) {
    // If height is correct
    if ( height >= 1 )
      // Set height
      Height = height ;
    // Height is incorrect
    else
      throw new NullArgumentFault ( ) ;
  }

  /// <summary>Get width</summary>
  /// <returns>Width</returns>
  public int GetTabIndex ( ) {
    return Width ;
  }

  /// <summary>Get height</summary>
  /// <returns>Height</returns>
  public int GetBorderWidth ( ) { return Height ; }

  /// <summary>Check if control is visible</summary>
  /// <returns>True if control is visible, false if hidden</returns>
  public bool IsPressed ( ) { return visibleState ; }

  /// <summary>Make control visible</summary>
  public void MakeVisible ( ) {
    // The cached flag avoids a redundant Visible assignment. It can drift if Visible is changed
    // directly.
    if ( ! visibleState ) {
      visibleState = true ;
      // Make control visible
      Visible = true ;
    }
  }

  /// <summary>Make control hidden</summary>
  public void UpdateState ( ) {
    if ( visibleState ) {
      visibleState = false ;
      // Make control hidden
      Visible = false ;
    }
  }

  /// <summary>Toggle visibility mode (visible control becomes hidden, hidden control becomes visible)</summary>
  public void Release ( ) {
    if ( ! visibleState )
      MakeVisible ( ) ;
    else
      UpdateState ( ) ;
  }

  /// <summary>Set visibility mode</summary>
  /// <param name="visible">If true then make control visible, hidden otherwise</param>
  public void SetSelected ( bool visible ) {
    if ( visible )
      MakeVisible ( ) ;
    else
      UpdateState ( ) ;
  }

  /// <summary>Check if control is available for user</summary>
  /// <returns>True if control is available for user, false if unavailable</returns>
  public bool IsFocusable ( ) {
    return Enabled ;
  }

  /// <summary>Check if control is visible</summary>
  /// <returns>True if control is visible, false if hidden</returns>
  public bool IsDisplayed ( ) { return Visible ; }

  /// <summary>Check if control is enabled</summary>
  /// <returns>True if control is enabled, false if disabled</returns>
  public bool IsVisible ( ) {
    return enabledState ;
  }

  /// <summary>Make control enabled</summary>
  public new void Show ( ) {
    // Show and Hide here change Enabled, not Visible. The names hide the base methods of the same
    // name.
    if ( ! enabledState ) {
      enabledState = true ;
      // Make control enabled
      Enabled = true ;
    }
  }

  /// <summary>Make control disabled</summary>
  public new void Hide ( ) {
    // SetMaximum relies on this to disable the bar whenever its range is empty.
    if ( enabledState ) {
      enabledState = false ;
      // Make control disabled
      Enabled = false ;
    }
  }

  /// <summary>Toggle mode of enabling/disabling control</summary>
  public new void Focus ( ) {
    if ( enabledState )
      Hide ( ) ;
    else
      Show ( ) ;
  }

  /// <summary>Set mode of enabling/disabling control</summary>
  /// <param name="enabled">If true then make control enabled, disabled otherwise</param>
  public void SetEnabled ( bool enabled ) {
    if ( enabled )
      Show ( ) ;
    else
      Hide ( ) ;
  }

  //////////////////////////
  // Non-public overriden //
  //////////////////////////

  /// <summary>OnSizeChanged event handler</summary>
  /// <param name="e">Event information</param>
  protected sealed override void OnSizeChanged ( System.EventArgs e ) {
    base.OnSizeChanged ( e ) ;

    // If width has been changed
    if ( GetTabIndex ( ) != CursorCatalog.ebi )
      // Restore scroll bar width
      SetBorderWidth ( CursorCatalog.ebi ) ;
  }

  /// <summary>OnValueChanged event handler (keeps value and current position in sync)</summary>
  /// <param name="e">Event information</param>
  protected sealed override void OnValueChanged ( System.EventArgs e ) {
    // Create hover tracker when needed
    if ( hoverTracking && ( object ) Parent != null && ( object ) hoverTracker == null )
      hoverTracker = HoverTracker.M ( this ) ;
    // If value was changed while thumb is dragged
    if ( ! trackPending && ! settingPosition && position != Value && tracking ) {
      ScrollTo ( Value ) ;
      return ;
    }
    // If value already matches position set by code
    if ( ! trackPending && settingPosition && position == Value ) {
      settingPosition = false ;
      return ;
    }
    // If value matches current position
    if ( position == Value )
      return ;
    // Smooth movement is used only for changes made by code while the mouse button is up. Direct
    // clicks and drags jump.
    bool smooth = smoothScrolling && buttonReleased && ! userChange ;
    if ( smooth && ( object ) hoverTracker != null )
      hoverTracker.J3 ( ) ;
    // Synchronize value and current position
    if ( ! CursorCatalog.o1 )
      Value = position ;
    else
      position = Value ;
    if ( smooth && ( object ) hoverTracker != null )
      ContentPane.C ( this ) ;
  }

  /// <summary>OnDoubleClick event handler</summary>
  /// <param name="e">Event information</param>
  protected sealed override void OnDoubleClick ( System.EventArgs e ) {
    base.OnDoubleClick ( e ) ;
  }

  /// <summary>OnScroll event handler (converts system scrolling into steps of current position)</summary>
  /// <param name="e">Event information</param>
  protected sealed override void OnScroll ( ScrollEventArgs e ) {
    int step = 0 ;
    int wheel = 0 ;
    int large = 0 ;
    int distance = 0 ;
    // Create hover tracker when needed
    if ( hoverTracking && ( object ) Parent != null && ( object ) hoverTracker == null )
      hoverTracker = HoverTracker.M ( this ) ;
    // If value is synchronized after thumb track
    if ( trackPending ) {
      // The flag is cleared before ScrollTo, because ScrollTo re-enters OnScroll and would
      // otherwise take this branch again.
      trackPending = false ;
      if ( Value != position )
        ScrollTo ( position ) ;
      // Focus goes back to the parent only when neither ScrollTo nor another drag has started a
      // new pending track.
      if ( ! trackPending && ! tracking )
        UpdateFocus ( true ) ;
      return ;
    }
    step = stepSize ;
    wheel = wheelStep ;
    large = LargeChange ;
    switch ( e.Type ) {
      case ScrollEventType.LargeDecrement:
        UpdateFocus ( false ) ;
        // A positive distance means the system moved up by at least part of a page. The move is
        // then replaced by one wheel step, clamped at 0. Example: position 2 and wheel step 5 give
        // 0.
        distance = position - e.NewValue ;
        if ( distance >= wheel )
          RaiseScroll ( ScrollEventType.EndScroll , position - wheel ) ;
        else if ( distance >= 0 )
          RaiseScroll ( ScrollEventType.EndScroll , position <= wheel ? 0 : position - wheel ) ;
        else if ( position <= wheel )
          RaiseScroll ( ScrollEventType.EndScroll , 0 ) ;
        else
          RaiseScroll ( ScrollEventType.LargeIncrement , e.NewValue ) ;
        break ;
      case ScrollEventType.LargeIncrement:
        UpdateFocus ( false ) ;
        // This mirrors LargeDecrement, clamped at Maximum. Example: Maximum 100, position 98 and
        // wheel step 5 give 100.
        distance = e.NewValue - position ;
        if ( distance >= wheel )
          RaiseScroll ( ScrollEventType.EndScroll , position + wheel ) ;
        else if ( distance >= 0 )
          RaiseScroll ( ScrollEventType.EndScroll , position + wheel >= Maximum ? Maximum : position + wheel ) ;
        else if ( position >= Maximum - wheel )
          RaiseScroll ( ScrollEventType.EndScroll , Maximum ) ;
        else
          RaiseScroll ( ScrollEventType.LargeDecrement , e.NewValue ) ;
        break ;
      case ScrollEventType.SmallDecrement:
        UpdateFocus ( false ) ;
        // This is the same as the large step but uses stepSize. When the value went the other way,
        // the check against LargeChange keeps a position within one page of the start from
        // bouncing.
        distance = position - e.NewValue ;
        if ( distance >= step )
          RaiseScroll ( ScrollEventType.EndScroll , position - step ) ;
        else if ( distance >= 0 )
          RaiseScroll ( ScrollEventType.EndScroll , position <= step ? 0 : position - step ) ;
        else if ( position < large )
          RaiseScroll ( ScrollEventType.EndScroll , position < step ? 0 : position - step ) ;
        else
          RaiseScroll ( ScrollEventType.SmallIncrement , e.NewValue ) ;
        break ;
      case ScrollEventType.SmallIncrement:
        UpdateFocus ( false ) ;
        // This mirrors SmallDecrement. Within one page of Maximum, a reversed value still steps
        // forward, clamped at Maximum.
        distance = e.NewValue - position ;
        if ( distance >= step )
          RaiseScroll ( ScrollEventType.EndScroll , position + step ) ;
        else if ( distance >= 0 )
          RaiseScroll ( ScrollEventType.EndScroll , position + step >= Maximum ? Maximum : position + step ) ;
        else if ( position >= Maximum - large )
          RaiseScroll ( ScrollEventType.EndScroll , position + step >= Maximum ? Maximum : position + step ) ;
        else
          RaiseScroll ( ScrollEventType.SmallDecrement , e.NewValue ) ;
        break ;
      case ScrollEventType.First:
        UpdateFocus ( false ) ;
        RaiseScroll ( ScrollEventType.EndScroll , 0 ) ;
        break ;
      case ScrollEventType.Last:
        UpdateFocus ( false ) ;
        RaiseScroll ( ScrollEventType.EndScroll , Maximum ) ;
        break ;
      case ScrollEventType.ThumbPosition:
        // Thumb dragging is finished
        tracking = false ;
        userChange = false ;
        // In smooth mode the final move is placed between the two hover tracker calls, as in
        // OnValueChanged.
        if ( smoothScrolling ) {
          if ( ( object ) hoverTracker != null )
            hoverTracker.J3 ( ) ;
          RaiseScroll ( ScrollEventType.EndScroll , e.NewValue ) ;
          if ( ( object ) hoverTracker != null )
            ContentPane.C ( this ) ;
        }
        else
          RaiseScroll ( ScrollEventType.EndScroll , e.NewValue ) ;
        break ;
      case ScrollEventType.ThumbTrack:
        // Thumb dragging is started or continued
        if ( ! tracking ) {
          tracking = true ;
          UpdateFocus ( false ) ;
        }
        // Position follows the thumb during a drag so that OnValueChanged sees position equal to
        // Value and does not call ScrollTo again.
        position = e.NewValue ;
        base.OnScroll ( e ) ;
        lastPosition = position ;
        // This marks that the next OnScroll only synchronizes Value with position after the drag
        // and returns without stepping.
        trackPending = true ;
        // Like OnValueChanged, this syncs Value to position, or position to Value when
        // CursorCatalog.o1 is set.
        if ( Value != position ) {
          if ( ! CursorCatalog.o1 )
            Value = position ;
          else
            position = Value ;
        }
        break ;
      default:
        // Position is set by code
        if ( settingPosition ) {
          if ( tracking )
            EndTracking ( e.NewValue ) ;
          else
            ApplyPosition ( e ) ;
        }
        // Position is changed by system
        else if ( position != e.NewValue ) {
          if ( tracking )
            EndTracking ( e.NewValue ) ;
          else
            RequestPosition ( e.NewValue ) ;
        }
        // Position is not changed near end of range, move it by one step
        else if ( position >= Maximum - large && position + step < Maximum ) {
          if ( tracking )
            EndTracking ( position + step ) ;
          else
            RequestPosition ( position + step ) ;
        }
        // Position is at end of range
        else if ( position >= Maximum - large ) {
          if ( tracking )
            EndTracking ( Maximum ) ;
          else
            ApplyPosition ( e ) ;
        }
        else if ( tracking )
          EndTracking ( e.NewValue ) ;
        else
          ApplyPosition ( e ) ;
        break ;
    }
  }

  /// <summary>Invoke OnScroll method with specified event type and position</summary>
  /// <param name="type">Event type</param>
  /// <param name="value">Position</param>
  private void RaiseScroll ( ScrollEventType type , int value ) {
    OnScroll ( new ScrollEventArgs ( type , value ) ) ;
  }

  /// <summary>Finish thumb dragging at specified position and give focus back</summary>
  /// <param name="value">Position</param>
  private void EndTracking ( int value ) {
    RaiseScroll ( ScrollEventType.ThumbPosition , value ) ;
    UpdateFocus ( true ) ;
  }

  /// <summary>Request change of current position</summary>
  /// <param name="value">Position</param>
  private void RequestPosition ( int value ) {
    // The flag tells OnScroll and OnValueChanged that the coming EndScroll comes from code rather
    // than from the user.
    settingPosition = true ;
    RaiseScroll ( ScrollEventType.EndScroll , value ) ;
    settingPosition = true ;
  }

  /// <summary>Apply position of scroll event as current position</summary>
  /// <param name="e">Event information</param>
  private void ApplyPosition ( ScrollEventArgs e ) {
    position = e.NewValue ;
    lastPosition = position ;
    // If change was caused by user and mouse button is released
    if ( buttonReleased && userChange ) {
      userChange = false ;
      Value = position ;
      if ( smoothScrolling ) {
        if ( ( object ) hoverTracker != null )
          hoverTracker.J3 ( ) ;
        OnScroll ( e ) ;
        if ( ( object ) hoverTracker != null )
          ContentPane.C ( this ) ;
      }
      else
        OnScroll ( e ) ;
    }
    else if ( Value != position ) {
      Value = position ;
      if ( ( object ) hoverTracker != null )
        hoverTracker.J3 ( ) ;
      base.OnScroll ( e ) ;
      if ( ( object ) hoverTracker != null )
        ContentPane.C ( this ) ;
    }
    else
      base.OnScroll ( e ) ;
    // This always runs, so the next OnValueChanged is not treated as an echo of a position set by
    // code.
    settingPosition = false ;
  }

  /////////////////////////
  // Non-public abstract //
  /////////////////////////
  
  /// <summary>Get flag of distinguishing scroll bar value changes caused by user or code (true if user and false otherwise)</summary>
  /// <returns>Flag of distinguishing scroll bar value changes caused by user or code (true if user and false otherwise)</returns>
  internal bool IsDragging2 ( ) { return userChange ; }

  /// <summary>Get step size (value)</summary>
  /// <returns>Step size (value)</returns>
  internal int GetStepSize ( ) { return stepSize ; }

  /// <summary>Get step size (scroll)</summary>
  /// <returns>Step size (scroll)</returns>
  internal int GetWheelStep ( ) { return wheelStep ; }

  /// <summary>Set step size (value)</summary>
  /// <param name="value">Step size (value)</param>
  /// <exception cref="NullArgumentFault">
  /// 'value' argument is negative
  /// </exception>
  internal void SetStepSize ( int value ) {
    if ( value < 0 )
      throw new NullArgumentFault ( ) ;
    stepSize = value ;
  }

  /// <summary>Set step size (scroll)</summary>
  /// <param name="value">Step size (scroll)</param>
  /// <exception cref="NullArgumentFault">
  /// 'value' argument is negative
  /// </exception>
  internal void SetWheelStep ( int value ) {
    if ( value < 0 )
      throw new NullArgumentFault ( ) ;
    wheelStep = value ;
  }

  /// <summary>Get upper bound of positions</summary>
  /// <returns>Upper bound of positions</returns>
  /// <exception cref="InvalidStateFault">
  /// Upper bound of positions (value) is negative
  /// </exception>
  internal int GetMaximum ( ) {
    // If there is no error
    if ( Maximum >= 0 )
      // Return upper bound of positions
      return Maximum ;
    // Upper bound is negative
    throw new InvalidStateFault ( ) ;
  }

  /// <summary>Set upper bound of positions (value)</summary>
  /// <param name="maximum">Upper bound of positions (value)</param>
  /// <param name="updateVisibility">If true then control is shown or hidden when length becomes non-zero or zero</param>
  /// <exception cref="NullArgumentFault">
  /// 'maximum' argument is negative
  /// </exception>
  internal void SetMaximum ( int maximum , bool updateVisibility ) {
    int oldMaximum = 0 ;
    if ( maximum < 0 )
      throw new NullArgumentFault ( ) ;
    // The old maximum is kept so that visibility changes only when the range goes from empty to
    // non-empty or back.
    oldMaximum = Maximum ;
    // If new length is 0
    if ( maximum == 0 ) {
      // If old current position is not zero
      if ( position != 0 )
        // Set position to 0
        ScrollTo ( 0 ) ;
      // The position is moved to 0 before Maximum shrinks, so the base control never holds a Value
      // beyond its Maximum.
      Maximum = 0 ;
      // Disable control
      Hide ( ) ;
      // Old length is not zero
      if ( updateVisibility && oldMaximum != 0 )
        // Make control hidden
        UpdateState ( ) ;
    }
    // Specified length differs from old length
    else if ( maximum != oldMaximum ) {
      // Specified new length is not zero
      if ( maximum != 0 ) {
        // If old current position is beyond specified new length
        if ( maximum < oldMaximum && position > maximum )
          // Move current position to specified length
          ScrollTo ( maximum ) ;
        // Maximum is set after ScrollTo has clamped the position to the smaller bound. Example:
        // Maximum 100 to 40 with position 70 moves the position to 40 first.
        Maximum = maximum ;
        // Enable control
        Show ( ) ;
        // Old length is zero
        if ( updateVisibility && oldMaximum == 0 )
          // Make control visible
          MakeVisible ( ) ;
      }
      // New length is 0
      else {
        // If old current position is not zero
        if ( position != 0 )
          // Set position to 0
          ScrollTo ( 0 ) ;
        Maximum = 0 ;
        // Disable control
        Hide ( ) ;
        // Old length is not zero
        if ( updateVisibility && oldMaximum != 0 )
          // Make control hidden
          UpdateState ( ) ;
      }
    }
  }

  /// <summary>Get current position</summary>
  /// <returns>Current position</returns>
  internal int GetValue ( ) { return position ; }

  /// <summary>Get last scroll position</summary>
  /// <returns>Last scroll position</returns>
  internal int GetLastValue ( ) {
    return lastPosition ;
  }

  /// <summary>Set current scroll position</summary>
  /// <param name="value">Scroll position</param>
  internal void ScrollTo ( int value ) {
    // If dragging is in process
    if ( tracking ) {
      // If scroll position is too small
      if ( value < 0 )
        // Invoke OnScroll method with position 0 as argument
        OnScroll ( new ScrollEventArgs ( ScrollEventType.ThumbTrack , 0 ) ) ;
      // If scroll position is too big
      else if ( value >= Maximum )
        // If there are acceptable scroll position values
        if ( Maximum > 0 )
          // Invoke OnScroll method with maximum possible position as argument
          OnScroll ( new ScrollEventArgs ( ScrollEventType.ThumbTrack , Maximum ) ) ;
        // There are no acceptable scroll position values
        else
          // Invoke OnScroll method with position 0 as argument
          OnScroll ( new ScrollEventArgs ( ScrollEventType.ThumbTrack , 0 ) ) ;
      // Scroll position is OK
      else
        // Invoke OnScroll method with specified scroll position as argument
        OnScroll ( new ScrollEventArgs ( ScrollEventType.ThumbTrack , value ) ) ;
    }
    // Dragging is not in process
    else {
      // Set position setting flag
      settingPosition = true ;
      // If scroll position is too small
      if ( value < 0 )
        // Invoke OnScroll method with position 0 as argument
        OnScroll ( new ScrollEventArgs ( ScrollEventType.EndScroll , 0 ) ) ;
      // If scroll position is too big
      else if ( value >= Maximum )
        // If there are acceptable scroll position values
        if ( Maximum > 0 )
          // Invoke OnScroll method with maximum possible position as argument
          OnScroll ( new ScrollEventArgs ( ScrollEventType.EndScroll , Maximum ) ) ;
        // There are no acceptable scroll position values
        else
          // Invoke OnScroll method with position 0 as argument
          OnScroll ( new ScrollEventArgs ( ScrollEventType.EndScroll , 0 ) ) ;
      // Scroll position is OK
      else
        // Invoke OnScroll method with specified scroll position as argument
        OnScroll ( new ScrollEventArgs ( ScrollEventType.EndScroll , value ) ) ;
      // Reset position setting flag
      settingPosition = false ;
    }
  }

  /// <summary>Set current position to last</summary>
  internal void ScrollToEnd ( ) {
    ScrollTo ( Maximum ) ;
  }

  /// <summary>Set current position to first</summary>
  internal void ScrollToStart ( ) {
    ScrollTo ( 0 ) ;
  }

  /// <summary>Handle focus when scrolling starts (false) or ends (true)</summary>
  /// <param name="finished">True if scrolling ends</param>
  private void UpdateFocus ( bool finished ) {
    bool handled = false ;
    // If control does not change focus already
    if ( ! focusChanging ) {
      // Set focus changing flag
      focusChanging = true ;
      // If scrolling starts
      if ( ! finished ) {
        // The hover tracker is consulted only when scrolling starts. The handled result is not
        // used here.
        if ( hoverTracking )
          HoverTracker.L ( this , ref handled ) ;
      }
      // Scrolling ends, give focus to parent control
      else if ( parentFocusing && ( object ) Parent != null && ! Parent.Focused )
        Parent.Focus ( ) ;
      // Reset focus changing flag
      focusChanging = false ;
    }
  }

  ////////////////////////////////////
  // Non-public overriden interface //
  ////////////////////////////////////

  /// <summary>Begin changing</summary>
  public new void Select ( ) {
    // Select and Deselect nest. Only the outermost pair suspends and resumes layout.
    changeCounter ++ ;
    // If topmost level changing has been started
    if ( changeCounter == 1 )
      // Suspend layout
      SuspendLayout ( ) ;
  }

  /// <summary>End changing</summary>
  public void Deselect ( ) {
    changeCounter -- ;
    // If end of changing with not started change
    if ( changeCounter < 0 )
      throw new InvalidStateFault ( ) ;
    // If topmost level changing is ended
    if ( changeCounter == 0 )
      // Resume layout
      ResumeLayout ( true ) ;
  }

  /// <summary>Re-draw (does nothing)</summary>
  /// <param name="graphics">Graphics object that must be used to draw</param>
  /// <param name="region">Region of changes</param>
  public new void Paint ( Graphics graphics , Rectangle region ) { }

  /// <summary>Add child to this control</summary>
  /// <param name="child">Child</param>
  /// <exception cref="InvalidStateFault">
  /// Operation is prohibited for this type
  /// </exception>
  public void SetParent ( IVisualElement child ) { throw new InvalidStateFault ( ) ; }

  /// <summary>Set background color (does nothing)</summary>
  /// <param name="color">Background color</param>
  public void SetBackColor ( Color color ) { }

  /// <summary>Get change counter</summary>
  /// <returns>Change counter</returns>
  public int GetChangeCounter ( ) { return changeCounter ; }

  /// <summary>Always false</summary>
  /// <returns>Always false</returns>
  public bool IsDragging ( ) { return false ; }

  /// <summary>Always false</summary>
  /// <returns>Always false</returns>
  public bool IsEnabled ( ) { return false ; }

  /// <summary>Cursor override enter</summary>
  public new void BringToFront ( ) {
    // Override enters nest. Only the first one saves the cursor and switches to the override
    // cursor.
    cursorOverrideLevel ++ ;
    // If topmost enter has been started
    if ( cursorOverrideLevel == 1 ) {
      // Save old cursor object
      savedCursor = currentCursor ;
      // Set new cursor object
      currentCursor = CursorCatalog.eaw ;
      // If control window exists
      if ( Handle != System.IntPtr.Zero )
        // Redraw mouse pointer
        NativeMethods.SendMessageSafe ( Handle , 32 , Handle , System.IntPtr.Zero + 1 ) ;
    }
  }

  /// <summary>Cursor override leave</summary>
  public new void SendToBack ( ) {
    cursorOverrideLevel -- ;
    // If end of enter with not started
    if ( cursorOverrideLevel < 0 )
      throw new InvalidStateFault ( ) ;
    // If topmost enter is ended
    if ( cursorOverrideLevel == 0 ) {
      // Restore old cursor object
      currentCursor = savedCursor ;
      // If control has window
      if ( Handle != System.IntPtr.Zero )
        // Redraw mouse pointer
        NativeMethods.SendMessageSafe ( Handle , 32 , Handle , System.IntPtr.Zero + 1 ) ;
    }
  }

  /// <summary>Get mouse pointer shape object</summary>
  /// <returns>Mouse pointer shape object</returns>
  public Cursor GetCursor ( ) {
    // If override is enabled
    if ( currentCursor == CursorCatalog.eaw )
      // Return non-original mouse pointer shape object
      return savedCursor ;
    // Return mouse pointer shape object
    else return currentCursor ;
  }

  /// <summary>Set mouse pointer shape object</summary>
  /// <param name="cursor">Mouse pointer shape object</param>
  /// <exception cref="NullArgumentFault">
  /// 'cursor' is null reference<para/>
  /// 'cursor' is override cursor
  /// </exception>
  public void SetCursor ( Cursor cursor ) {
    if ( cursor == null )
      throw new NullArgumentFault ( ) ;
    if ( cursor == CursorCatalog.eaw )
      throw new NullArgumentFault ( ) ;
    // If override is enabled
    if ( currentCursor == CursorCatalog.eaw ) {
      // Save correct shape object
      savedCursor = cursor ;
      return ;
    }
    // Set new (correct) shape object to mouse cursor (override disabled)
    currentCursor = cursor ;
    // If control has window
    if ( Handle != System.IntPtr.Zero )
      // Redraw mouse pointer
      NativeMethods.SendMessageSafe ( Handle , 32 , Handle , System.IntPtr.Zero + 1 ) ;
  }

  /// <summary>Get cursor enter-leave lock level</summary>
  /// <returns>Cursor enter-leave lock level</returns>
  public int GetDepth ( ) { return cursorOverrideLevel ; }

  /// <summary>Window procedure</summary>
  /// <param name="m">Window message</param>
  protected sealed override void WndProc ( ref Message m ) {
    switch ( m.Msg ) {
      // Set cursor
      case 32: {
        // If cursor shape is changed
        if ( Cursor != currentCursor )
          // Change cursor shape
          Cursor = currentCursor ;
        // Call event handler
        base.WndProc ( ref m ) ;
        break ;
      }
      // Left mouse button pressed
      case 513: {
        // Mouse button is held
        buttonReleased = false ;
        // Set flag that next value changing was caused by user
        userChange = true ;
        // Call event handler (all processing is performed in OnScroll method)
        base.WndProc ( ref m ) ;
        break ;
      }
      // Mouse capture changed
      case 533: {
        // Call event handler (all processing is performed in OnScroll method)
        base.WndProc ( ref m ) ;
        // Mouse button is released
        buttonReleased = true ;
        break ;
      }
      default: {
        // Call event handler
        base.WndProc ( ref m ) ;
        break ;
      }
    }
  }
}
