/*
 * A WinForms panel that hosts child components. It stretches each child so the child's right edge
 * sits a fixed margin inside the panel. It sets its own height to the lowest bottom edge of its
 * shown children plus a bottom margin. A panel is built through the CreateFull family, which
 * records it in a process-wide static array and hands it to a parent's AddChild. Children are then
 * added with AddChild until CompleteInitialization releases the constructor's layout block and
 * runs the first InnerResize. Update suspensions and cursor locks are counted and pushed down to
 * each registered child so the depths stay in step, and size, location and visibility events all
 * lead back to InnerResize.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.ComponentModel;
using System.Windows.Forms;

#region class AutoStackPanel

/// <summary><para>A panel whose child components are stacked and stretched to its width, the panel's height following their total height</para></summary>
internal sealed class AutoStackPanel : System.Windows.Forms.Panel, IPinnable, IDisplayable, IBordered, IKeyHandler, ControlHost, IHostContainer, IAutoSizable, IResizable
{
    #region Variables

    /// <summary><para>Component that has the focus. This instance is set to "this" if no component has the focus.</para></summary>
    private IHostContainer icActive;
    /// <summary><para>Text buttons array</para></summary>
    private TextButton[] BotBuArray;
    /// <summary><para>Renderable items array</para></summary>
    private IRenderable[] BotTeArray;
    /// <summary><para>Shapes array</para></summary>
    private CanvasShape[] BotRaArray;
    /// <summary><para>Components that handle keyboard shortcuts</para></summary>
    private IKeyHandler[] BotCkArray;
    /// <summary><para>Child components array</para></summary>
    private IHostContainer[] BotPaArray;
    /// <summary><para>Images array</para></summary>
    private CanvasImage[] BotLiArray;
    /// <summary><para>Icons array</para></summary>
    private CanvasIcon[] BotLbArray;

    /// <summary>
    /// Parent control whose SizeChanged event OnParentChanged hooks. It is kept so the handler can
    /// be detached when the parent changes, and so TheParentHasBeenChanged can ignore any other
    /// sender.
    /// </summary>
    private System.Windows.Forms.Control ctGradientControl;
    /// <summary>
    /// Solid tile from TileCache for the background color, painted by OnPaint. SetBackgroundColor
    /// replaces it and first passes the previous one to ReleaseSolidTile.
    /// </summary>
    private Surface clClsClr;
    /// <summary>
    /// Set while InnerResize runs. The event handlers, refresh paths and ResumeUpdates all check
    /// it, so size changes that InnerResize itself makes to children or to the panel do not start a
    /// nested pass.
    /// </summary>
    private bool isBlockResizeRecursivityEnabled;
    /// <summary>
    /// Lowest bottom edge (Y plus height) among shown children from the last InnerResize pass. A
    /// change in it counts as a layout change and forces another pass.
    /// </summary>
    private int IntPreviousTotalComponentHeight;

    // Width and height
    private int intInterWidth;
    /// <summary>
    /// intInterWidth and intInterHeight hold the width and height passed to the constructor and act
    /// as margins. InnerResize makes each child end intInterWidth pixels short of the panel's right
    /// edge and adds intInterHeight below the lowest child.
    /// </summary>
    private int intInterHeight;

    /// <summary><para>Number of pending update suspensions</para></summary>
    private int intInterWidthHEIGHTCount;
    /// <summary><para>Number of pending layout blocks</para></summary>
    private int intLayoutBlockCount;
    /// <summary><para>Number of pending cursor locks</para></summary>
    private int intInterHoriz;

    #endregion

    /// <summary>
    /// Win32 message a window receives when its cursor must be set. The panel sends it to itself
    /// after a cursor change so WndProc applies the new cursor at once. HTCLIENT is the client-area
    /// hit-test code passed with it.
    /// </summary>
    private const int WM_SETCURSOR = 0x0020;
    private const int HTCLIENT = 1;

    /// <summary>
    /// Guards arrEasyPanels, which all panels share. AddEasyPanelToStaticList takes it before
    /// reading or growing the array.
    /// </summary>
    private static SpinLock objMutex4interwidthheight;
    /// <summary>
    /// Registry of constructed panels, filled from the first null slot.
    /// </summary>
    private static AutoStackPanel[] arrEasyPanels;

    
    // *****************************************************************************
    // * Static constructor
    // *****************************************************************************
    static AutoStackPanel()
    {
        objMutex4interwidthheight = new SpinLock();

        // Starts with 1024 slots. AddEasyPanelToStaticList grows it in steps of 1024 when no null
        // slot is left.
        arrEasyPanels = new AutoStackPanel[1024];

        for( int i = 0; i < arrEasyPanels.Length; ++i )
            arrEasyPanels[ i ] = null;
    }
    //\\

    
    internal static AutoStackPanel Create(IHostContainer parent, Point ptLocation)
    {
        // Shortest factory: zero margins, enabled, visible and no parent-size coupling. Each
        // overload below fixes one fewer argument and forwards to CreateFull.
        return AutoStackPanel.CreateFull(parent, ptLocation, 0, 0, true, true, false, false, true, false);
    }

    internal static AutoStackPanel CreateSized(IHostContainer parent, Point ptLocation, int width, int height)
    {
        return AutoStackPanel.CreateFull(parent, ptLocation, width, height, true, true, false, false, true, false);
    }


    internal static AutoStackPanel CreateWithFlag(IHostContainer parent, Point ptLocation, int width, int height, bool isEnabled)
    {
        return AutoStackPanel.CreateFull(parent, ptLocation, width, height, isEnabled, true, false, false, true, false);
    }

    internal static AutoStackPanel CreateWithFlags(IHostContainer parent, Point ptLocation, int width, int height, bool isEnabled, bool isVisible)
    {
        return AutoStackPanel.CreateFull(parent, ptLocation, width, height, isEnabled, isVisible, false, false, true, false);
    }

    /// <summary>
    /// useParentSizeWhenEmbed becomes isResizeChildControlEnabled, which makes InnerResize copy the
    /// parent's width onto the panel.
    /// </summary>
    internal static AutoStackPanel CreateWithOn(IHostContainer parent, Point ptLocation, int width, int height, bool isEnabled, bool isVisible, bool useParentSizeWhenEmbed)
    {
        return AutoStackPanel.CreateFull(parent, ptLocation, width, height, isEnabled, isVisible, useParentSizeWhenEmbed, false, true, false);
    }

    /// <summary>
    /// fillControlOnResize becomes isParentSizeChangeEnabled. InnerResize reads it only inside the
    /// useParentSizeWhenEmbed branch, where it sets the parent's height to the panel's height.
    /// </summary>
    internal static AutoStackPanel CreateWithOr(IHostContainer parent, Point ptLocation, int width, int height, bool isEnabled, bool isVisible, bool useParentSizeWhenEmbed, bool fillControlOnResize)
    {
        return AutoStackPanel.CreateFull(parent, ptLocation, width, height, isEnabled, isVisible, useParentSizeWhenEmbed, fillControlOnResize, true, false);
    }

    internal static AutoStackPanel CreateWithAdd(IHostContainer parent, Point ptLocation, int width, int height, bool isEnabled, bool isVisible, bool useParentSizeWhenEmbed, bool fillControlOnResize, bool isHorizontalLayout)
    {
        return AutoStackPanel.CreateFull(parent, ptLocation, width, height, isEnabled, isVisible, useParentSizeWhenEmbed, fillControlOnResize, isHorizontalLayout, false);
    }

    /// <summary>
    /// Builds the panel and registers it with parent through AddChild at once, so the parent must
    /// still be initializing or AddChild raises LimitFault. The returned panel is still
    /// initializing itself: its caller adds children and then calls CompleteInitialization.
    /// </summary>
    internal static AutoStackPanel CreateFull(IHostContainer parent, Point ptLocation, int width, int height, bool isEnabled, bool isVisible, bool useParentSizeWhenEmbed, bool fillControlOnResize, bool isHorizontalLayout, bool hasManualPosition)
    {
        AutoStackPanel ctEasyPanel = null;

        // A null parent is rejected before any panel is built, so nothing reaches the static
        // registry.
        if( parent == null )
            throw new IndexFault();

        ctEasyPanel = new AutoStackPanel(ptLocation, width, height, isEnabled, isVisible, useParentSizeWhenEmbed, fillControlOnResize, isHorizontalLayout, hasManualPosition);

        parent.AddChild(ctEasyPanel);

        return ctEasyPanel;
    }


    // Variables
    /// <summary><para>Cursor restored once all cursor locks are released.</para></summary>
    private System.Windows.Forms.Cursor clHoverCursor = System.Windows.Forms.Cursors.Default;
    /// <summary><para>Cursor shown while the mouse pointer is over the panel.</para></summary>
    private System.Windows.Forms.Cursor clActiveCursor = System.Windows.Forms.Cursors.Default;
    /// <summary><para>Specifies whether the panel is still being initialized and accepts new components</para></summary>
    private bool isComponentHasFocusPropertyPublic = true;
    private bool isHorizontalLayout = true;
    /// <summary><para>Specifies whether the component is visible to the eye</para></summary>
    private bool isComponentVisible = true;
    /// <summary><para>Specifies whether the component is enabled and hence whether it can respond to user input or do other stuff</para></summary>
    private bool isComponentEnabled = true;
    private bool hasManualPosition;
    /// <summary><para>Specifies whether the Parent Control should be resized whenever the size of this present panel is changed</para></summary>
    private bool isParentSizeChangeEnabled;
    /// <summary><para>Specifies whether the height and width of this present panel should be modified whenever the size of its Parent is changed</para></summary>
    private bool isResizeChildControlEnabled;
    // set with MouseDown event and reset with MouseUp
    MouseEventArgs mea = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);


    // *************************************************************************************
    // * AutoStackPanel
    // *************************************************************************************

    private AutoStackPanel(Point ptLocation, int width, int height, bool isEnabled, bool isVisible, bool useParentSizeWhenEmbed, bool fillControlOnResize, bool isHorizontalLayout, bool hasManualPosition)
    {
        // width and height are margins here, so zero is allowed and only negative values raise
        // IndexFault.
        if( width < 0 )
            throw new IndexFault();
        if( height < 0 )
            throw new IndexFault();

        // Layout block held until CompleteInitialization. While it is held InnerResize does
        // nothing, so the size changes below and children added later trigger no layout pass.
        // Being the first block, it also takes the first update suspension.
        this.BeginLayout();

        intInterWidth = width;
        intInterHeight = height;

        // UserPaint, AllPaintingInWmPaint and double buffering route all drawing through OnPaint
        // onto an off-screen buffer. OnPaintBackground is overridden to do nothing, and OnPaint
        // fills the background from clClsClr instead.
        base.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
        base.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
        base.DoubleBuffered = true;

        // Automatic sizing and scrolling are off because InnerResize sets the size itself.
        base.AutoSize = false;
        base.AutoScroll = false;

        base.BackColor = System.Drawing.Color.White;
        // The tile must match BackColor; SetBackgroundColor keeps the two in step.
        clClsClr = TileCache.GetSolidTile(System.Drawing.Color.White);

        base.Margin = new System.Windows.Forms.Padding(0); // set margin between child controls
        base.BorderStyle = System.Windows.Forms.BorderStyle.None;

        this.SetLocation(ptLocation);
        // 1 by 1 is the smallest size SetWidth and SetHeight accept. The real size is computed by
        // InnerResize once the layout block is released.
        this.SetSize(new System.Drawing.Size(1, 1));

        // These go through Enable/Disable and Show/Hide, which only touch the control when the
        // tracked flag differs. Both flags start true, so passing true changes nothing.
        this.SetEnabled(isEnabled);
        this.SetVisible(isVisible);
 
        isResizeChildControlEnabled = useParentSizeWhenEmbed;  
        isParentSizeChangeEnabled = fillControlOnResize;    
        this.isHorizontalLayout = isHorizontalLayout;
        this.hasManualPosition = hasManualPosition;

        AutoStackPanel.AddEasyPanelToStaticList(this);
    }


    // *************************************************************************************
    // * AddEasyPanelToStaticList
    // *************************************************************************************

    private static void AddEasyPanelToStaticList(AutoStackPanel ctEasyPanel)
    {
        // Nonzero once the lock is held; the catch block releases the lock only in that case.
        int theFlag = 0; // to see if the mutex is already in use
        AutoStackPanel[] arrTempo = null;

        if( ctEasyPanel == null )
            throw new IndexFault();

        try
        {
            // Repeats the due call until it leaves theFlag nonzero.
            do
            {
                objMutex4interwidthheight.due(ref theFlag);

            } while (theFlag == 0); // wait while the mutex is in use


            // A panel already present raises LimitFault. The catch below releases the lock and
            // absorbs it, so a repeated registration returns without adding a second entry.
            for( int i = 0; i < arrEasyPanels.Length; ++i )
                if( object.ReferenceEquals(arrEasyPanels[ i ], ctEasyPanel) )
                    throw new LimitFault();


            // The first null slot wins, and the lock is released before the early return, so the
            // growth path below is skipped.
            for( int i = 0; i < arrEasyPanels.Length; ++i )
                if( arrEasyPanels[ i ] == null )
                {
                    arrEasyPanels[ i ] = ctEasyPanel;

                    objMutex4interwidthheight.duf(theFlag);

                    return;
                }

            // No free slot, so the array grows by 1024. Example: with all 1024 slots full, the new
            // array has 2048 slots; entries 0 to 1023 are copied across, the new panel goes to
            // slot 1024, and slots 1025 to 2047 stay null.
            arrTempo = arrEasyPanels;
            arrEasyPanels = new AutoStackPanel[arrTempo.Length + 1024];

            
            for( int i = 0; i < arrTempo.Length; ++i )
            {
                arrEasyPanels[ i ] = arrTempo[ i ];
                arrTempo[ i ] = null;
            }
            arrEasyPanels[ arrTempo.Length ] = ctEasyPanel;

            for( int i = arrTempo.Length + 1; i < arrEasyPanels.Length; ++i )
                arrEasyPanels[ i ] = null;

            arrTempo = null;

            objMutex4interwidthheight.duf(theFlag);
        }
        catch(Exception)
        {
            // Any exception raised above ends here and is not rethrown, including the duplicate
            // check. The lock is released only if it was taken.
            if( theFlag != 0 )
                objMutex4interwidthheight.duf(theFlag);
        }
    }
    //\\

    // ************************************************
    // * GetLocation
    // ************************************************

    public Point GetLocation()
    {
        return this.Location;
    }
    //\\


    // ************************************************
    // * GetSize
    // ************************************************

    public System.Drawing.Size GetSize()
    {
        return this.Size;
    }
    //\\


    // ************************************************
    // * SetLocation
    // ************************************************

    public void SetLocation(Point newLocation)
    {
        this.Location = newLocation;
    }
    //\\


    // ************************************************
    // * SetSize
    // ************************************************

    public void SetSize(System.Drawing.Size newDimension)
    {
        // Width and height are set inside one update suspension. When the closing ResumeUpdates
        // brings the count to zero, it runs InnerResize and invalidates once for the pair. Asking
        // for the current size does nothing.
        if(( newDimension.Width != this.GetWidth() )
          || ( newDimension.Height != this.GetHeight() ))
        {
            this.SuspendUpdates();
            this.SetWidth(newDimension.Width);
            this.SetHeight(newDimension.Height);
            this.ResumeUpdates();
        }
    }
    //\\


    // ************************************************
    // * SetWidth
    // ************************************************

    public void SetWidth(int newWidth)
    {
        // Sizes below 1 are rejected, which is why InnerResize clamps the sizes it computes to at
        // least 1.
        if(newWidth < 1)
            throw new IndexFault();

        // When the width actually changes, WinForms raises OnSizeChanged, which reruns InnerResize
        // unless a pass is already running.
        this.Width = newWidth;
    }
    //\\


    // ************************************************
    // * SetHeight
    // ************************************************

    public void SetHeight(int newHeight)
    {
        if(newHeight < 1)
            throw new IndexFault();

        this.Height = newHeight;
    }
    //\\


    // ************************************************
    // * GetWidth
    // ************************************************

    public int GetWidth()
    {
        return this.Width;
    }
    //\\


    // ************************************************
    // * GetHeight
    // ************************************************

    public int GetHeight()
    {
        return this.Height;
    }
    //\\


    // ************************************************
    // * IsShown
    // ************************************************

    /// <summary><para>Tells whether component is visible (i.e. can be seen)</para></summary>
    /// <returns><para>True is the component is visible</para></returns>
    public bool IsShown()
    {
        // Returns the tracked flag, not Control.Visible. Control.Visible also reads false while a
        // parent is hidden, and IsVisibleState reports that value; InnerResize requires both.
        return this.isComponentVisible;
    }
    //\\


    // ************************************************
    // * Show
    // ************************************************

    /// <summary><para>Makes the component visible</para></summary>
    public new void Show()
    {
        // The tracked flag and Control.Visible change together and only on a real change, so
        // repeated calls raise no extra VisibleChanged event.
        if(!this.isComponentVisible)
        {
            this.isComponentVisible = true;

            this.Visible = true;
        }
    }
    //\\


    // ************************************************
    // * Hide
    // ************************************************

    /// <summary><para>Makes the component invisible</para></summary>
    public new void Hide()
    {
        if( this.isComponentVisible )
        {
            this.isComponentVisible = false;

            this.Visible = false;
        }
    }
    //\\


    // ************************************************
    // * ToggleVisible
    // ************************************************

    /// <summary><para>Swap the isVisible state</para></summary>
    public void ToggleVisible()
    {
        if(!this.isComponentVisible)
            this.Show();
        else
            this.Hide();
    }
    //\\


    // ************************************************
    // * SetVisible
    // ************************************************

    /// <summary><para>Specifies whether component is visible (i.e. can be seen)</para></summary>
    public void SetVisible(bool argIsComponentVisible)
    {
        if(argIsComponentVisible)
            this.Show();
        else
            this.Hide();
    }
    //\\


    public bool IsEnabledState()
    {
        // Reads Control.Enabled, which can be false while a parent is disabled even if the tracked
        // flag returned by IsActive is true.
        return this.Enabled;
    }


    public bool IsVisibleState()
    {
        return this.Visible;
    }


    // ************************************************
    // * IsActive
    // ************************************************

    /// <summary><para>Gets whether or not a component is enabled</para></summary>
    public bool IsActive()
    {
        return isComponentEnabled;
    }
    //\\


    // ************************************************
    // * Enable
    // ************************************************

    /// <summary><para>Enables the component</para></summary>
    public void Enable()
    {
        // Same pattern as Show: the tracked flag and Control.Enabled change together, and only
        // when they differ.
        if(!isComponentEnabled)
        {
            isComponentEnabled = true;

            this.Enabled = true;
        }
    }
    //\\


    // ************************************************
    // * Disable
    // ************************************************

    /// <summary><para>Disables the component</para></summary>
    public void Disable()
    {
        if(isComponentEnabled)
        {
            isComponentEnabled = false;

            this.Enabled = false;
        }
    }
    //\\


    // ************************************************
    // * ToggleEnabled
    // ************************************************

    /// <summary><para>Swap the EnableState</para></summary>
    public void ToggleEnabled()
    {
        if(!isComponentEnabled)
            this.Enable();
        else
            this.Disable();
    }
    //\\


    // ************************************************
    // * SetEnabled
    // ************************************************

    /// <summary><para>Sets whether or not a component is enabled</para></summary>
    public void SetEnabled(bool argIsComponentEnabled)
    {
        if(argIsComponentEnabled)
            this.Enable();
        else
            this.Disable();
    }
    //\\


    // ************************************************
    // * InnerResize
    // ************************************************ 
    private void InnerResize()
    {
        // Recomputes layout in three steps: each child's width from its X position and the panel
        // width, then the panel's height from the lowest shown child, and optionally the width
        // from the parent. It repeats until two passes in a row change nothing, and runs only when
        // the panel is tracked as shown, actually visible, free of layout blocks and not already
        // inside a pass.
        int maxHeight = 0;
        int theComponentHeight = 0;
        int theRightSide = 0;
        bool componentSizeChanged = false;
        bool parentSizeChanged = false;
        IHostContainer ctParent = null;


        // If any condition fails, the whole pass is skipped. Otherwise the flag is set first, so
        // the SetWidth and SetHeight calls below, which raise child and panel resize events,
        // cannot re-enter.
        if( this.IsShown() && this.IsVisibleState() && intLayoutBlockCount == 0 && !isBlockResizeRecursivityEnabled )
        {
            isBlockResizeRecursivityEnabled = true;
            // The suspension is repeated on each registered child, so while this pass resizes
            // them, their counts stay above zero until the matching ResumeUpdates at the end.
            this.SuspendUpdates();

            // parentSizeChanged here records whether the previous pass already changed nothing.
            // The loop ends only after two consecutive unchanged passes, and any change resets it.
            for(; ;)
            {
                componentSizeChanged = false;

                // *************************
                // * normalization
                // *************************
                maxHeight = 0;
                // Hidden children are left out of the height, but their widths are still
                // normalized below.
                if( BotPaArray != null && BotPaArray.Length > 0 )
                {
                    for( int comphe = 0; comphe < BotPaArray.Length; ++comphe )
                    {
                        System.Drawing.Point tempoPoint = default(System.Drawing.Point);

                        if( BotPaArray[ comphe ].IsShown() )
                        {
                            tempoPoint = BotPaArray[ comphe ].GetLocation();

                            // Tracks the lowest bottom edge. Example: shown children at Y=0 with
                            // height 20 and at Y=25 with height 40 give maxHeight 65.
                            if( tempoPoint.Y + BotPaArray[ comphe ].GetHeight() > maxHeight )
                            {
                                tempoPoint = BotPaArray[ comphe ].GetLocation();

                                maxHeight = tempoPoint.Y + BotPaArray[ comphe ].GetHeight();
                            }
                        }

                        
                        tempoPoint = BotPaArray[ comphe ].GetLocation();

                        // A child starting at or past the usable width (panel width minus
                        // intInterWidth) is shrunk to width 1, the smallest width SetWidth allows
                        // here. Example: with panel width 200 and margin 10, a child at X=195 gets
                        // width 1.
                        if( tempoPoint.X >= this.GetWidth() - intInterWidth )
                        {
                            if( BotPaArray[ comphe ].GetWidth() != 1 )
                            {
                                BotPaArray[ comphe ].SetWidth(1);
                                componentSizeChanged = true;
                            }
                        }
                        else
                        {
                            // Otherwise the child stretches to the margin. Example: with panel
                            // width 200 and margin 10, a child at X=30 gets width 200 - 10 - 30 =
                            // 160.
                            theRightSide = this.GetWidth() - intInterWidth - BotPaArray[ comphe ].GetLocation().X;

                            if( BotPaArray[ comphe ].GetWidth() != theRightSide )
                            {
                                BotPaArray[ comphe ].SetWidth(theRightSide);
                                componentSizeChanged = true;
                            }
                        }
                    }
                }

                // A changed lowest edge also counts as a change, so the loop runs at least two
                // more passes after it.
                if( IntPreviousTotalComponentHeight != maxHeight )
                {
                    IntPreviousTotalComponentHeight = maxHeight;
                    componentSizeChanged = true;
                }

                // Example: maxHeight 65 and intInterHeight 5 give 70. With no shown children this
                // is just intInterHeight, and any result of 1 or less is clamped to 1 below.
                theComponentHeight = IntPreviousTotalComponentHeight + intInterHeight;
                
                // Without parent coupling only the height is set; the width stays whatever the
                // caller or the parent gave it.
                if( !isResizeChildControlEnabled )
                {
                    if( this.GetHeight() != (( theComponentHeight > 1 ) ? theComponentHeight : 1) )
                    {
                        this.SetHeight(( theComponentHeight > 1 ) ? theComponentHeight : 1);
                        componentSizeChanged = true;
                    }
                }
                else
                {
                    if( this.Parent != null )
                    {  
                        // With coupling, the parent must be an IHostContainer so its width can be
                        // read; any other parent raises LimitFault.
                        if(!( this.Parent is IHostContainer ))
                            throw new LimitFault();

                        ctParent = this.Parent as IHostContainer;

                        // The panel takes the parent's full width, which changes the child widths
                        // on the next pass.
                        if( this.GetSize() != new System.Drawing.Size(ctParent.GetWidth(), ( theComponentHeight > 1 ) ? theComponentHeight : 1) )
                        {
                            this.SetSize(new System.Drawing.Size(ctParent.GetWidth(), ( theComponentHeight > 1 ) ? theComponentHeight : 1));
                            componentSizeChanged = true;
                        }

                        // Pushes the panel's height to the parent. The parent's resulting
                        // SizeChanged reaches TheParentHasBeenChanged, which does nothing because
                        // the reentry flag is still set.
                        if( isParentSizeChangeEnabled )
                            if( ctParent.GetHeight() != this.GetHeight() )
                                ctParent.SetHeight(this.GetHeight());
                    }
                    else
                    {
                        // Coupling was asked for but there is no parent yet, so only the height is
                        // set, as in the uncoupled case.
                        if( this.GetHeight() != (( theComponentHeight > 1 ) ? theComponentHeight : 1) )
                        {
                            this.SetHeight(( theComponentHeight > 1 ) ? theComponentHeight : 1);
                            componentSizeChanged = true;
                        }
                    }
                }

                if(!componentSizeChanged)
                {
                    if( parentSizeChanged )
                        break;
                    parentSizeChanged = true;
                }
                else
                    parentSizeChanged = false;
            }

            // ResumeUpdates runs before the flag is cleared, so its own InnerResize call at count
            // zero is skipped and this pass does not recurse.
            this.ResumeUpdates();
            isBlockResizeRecursivityEnabled = false;
        }
    }
    //\\


    // ************************************************
    // * Initialization and layout blocks
    // ************************************************
    
    public void CompleteInitialization()
    {
        // Ends the initialization phase once. From then on AddChild and OnControlAdded reject new
        // components, and the constructor's layout block is released, running the first
        // InnerResize. Later calls do nothing.
        if( isComponentHasFocusPropertyPublic )
        {
            isComponentHasFocusPropertyPublic = false;

            this.EndLayout();
        }
    }

    /// <summary>
    /// Returns true until CompleteInitialization has run. AddChild and OnControlAdded use this
    /// state to work out the suspension count a child panel must have.
    /// </summary>
    public bool IsInitialized()
    {
        return isComponentHasFocusPropertyPublic;
    }

    /// <summary>
    /// Layout blocks nest. Only the first takes an update suspension and only the last EndLayout
    /// drops it, so each BeginLayout needs exactly one matching EndLayout.
    /// </summary>
    internal void BeginLayout()
    {
        intLayoutBlockCount++;

        if( intLayoutBlockCount == 1 )
            this.SuspendUpdates();
    }   

    internal void EndLayout()
    {
        intLayoutBlockCount--;

        // An unmatched EndLayout raises LimitFault after the counter has already been decremented.
        if( intLayoutBlockCount < 0 )
            throw new LimitFault();

        if( intLayoutBlockCount == 0 )
        {
            // InnerResize runs while the suspension from BeginLayout is still held. The following
            // ResumeUpdates may run it again at count zero and then invalidate the panel.
            this.InnerResize();
            this.ResumeUpdates();   
        }
    }


    /// <summary>
    /// Moves the SizeChanged subscription from the old parent to the new one, but only when one of
    /// the coupling flags is set. Removing with a new delegate works because delegates compare
    /// equal by target and method. Without the removal, the previous parent would keep triggering
    /// layout on this panel.
    /// </summary>
    protected sealed override void OnParentChanged(System.EventArgs e)
    {
        base.OnParentChanged(e);

        if( ctGradientControl != null )
        {
            if( isResizeChildControlEnabled || isParentSizeChangeEnabled )
                ctGradientControl.SizeChanged -= new System.EventHandler(TheParentHasBeenChanged);
        }

        ctGradientControl = this.Parent;

        if( ctGradientControl != null )
        {
            if( isResizeChildControlEnabled || isParentSizeChangeEnabled )
            {
                ctGradientControl.SizeChanged += new System.EventHandler(TheParentHasBeenChanged);

                // Applies the new parent's width and height rules at once.
                if( !isBlockResizeRecursivityEnabled )
                    InnerResize();
            }
        }
    }


    /// <summary>
    /// Reacts only to SizeChanged from the current parent, and only outside a running pass.
    /// </summary>
    private void TheParentHasBeenChanged(object Sender, EventArgs e)
    {
        if( isResizeChildControlEnabled || isParentSizeChangeEnabled )
            if( Sender != null && (Sender is System.Windows.Forms.Control) && ((System.Windows.Forms.Control)Sender == ctGradientControl) && !isBlockResizeRecursivityEnabled )
                InnerResize();
    }


    /// <summary>
    /// Checks each control added to Controls, which AddChild does for components that are controls.
    /// Only IHostContainer controls are accepted, only during initialization, and only if their
    /// suspension count already equals what AddChild aligns it to.
    /// </summary>
    protected sealed override void OnControlAdded(System.Windows.Forms.ControlEventArgs e)
    {
        bool isEasyPanelHasBeenFound = false;

        base.OnControlAdded(e);

        if( e.Control != null )
            if( e.Control is IHostContainer )
            {
                if( !isComponentHasFocusPropertyPublic )
                    throw new LimitFault();

                // Expected counts, for a host count of 1: a control that is not IPinnable must
                // also have 1. An IPinnable still initializing holds one suspension of its own and
                // must have 2. An IPinnable already initialized must have 1.
                if( intInterWidthHEIGHTCount != ((e.Control as IHostContainer).GetSuspendCount()) && !(e.Control is IPinnable) )
                    throw new LimitFault();

                if( intInterWidthHEIGHTCount != ((e.Control as IHostContainer).GetSuspendCount() - 1) && (e.Control is IPinnable) && (e.Control as IPinnable).IsInitialized() )
                    throw new LimitFault();

                if( intInterWidthHEIGHTCount != ((e.Control as IHostContainer).GetSuspendCount()) && (e.Control is IPinnable) && !(e.Control as IPinnable).IsInitialized() )
                    throw new LimitFault();

                // AddChild fills BotPaArray before it calls Controls.Add, so a control that came
                // through AddChild is found here.
                for( int i = 0; i < BotPaArray.Length; ++i )
                    if( object.ReferenceEquals(e.Control, BotPaArray[ i ]) )
                    {
                        isEasyPanelHasBeenFound = true;
                        break;
                    }

                if( isEasyPanelHasBeenFound)
                {
                    // Afterwards, any change to a child's size, position or visibility reruns
                    // InnerResize through the handlers below.
                    e.Control.Resize += new System.EventHandler(this.TheChildHasBeenResized);
                    e.Control.LocationChanged += new System.EventHandler(TheChildHasBeenRelocated);
                    e.Control.VisibleChanged += new System.EventHandler(TheChildHasChangingVisiblity);

                    if( !isBlockResizeRecursivityEnabled)
                        InnerResize();
                }
            }
            else
                throw new LimitFault();
    }


    protected sealed override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e)
    {
        // Children cannot be taken out: every removal from Controls raises LimitFault.
        throw new LimitFault();
    }


    
    private void TheChildHasChangingVisiblity(object Sender, EventArgs e)
    {
        // A null sender or one that is not a Control raises LimitFault. A sender no longer
        // parented to this panel, or an event raised during a pass, is ignored. The resize and
        // relocation handlers below follow the same rules.
        System.Windows.Forms.Control ctControl = null;

        if( Sender != null )
            if( Sender is System.Windows.Forms.Control )
            {
                ctControl = Sender as System.Windows.Forms.Control;
                if( object.ReferenceEquals(ctControl.Parent, this) && !isBlockResizeRecursivityEnabled )
                    InnerResize();
            }
            else
                throw new LimitFault();
        else
            throw new LimitFault();
    }


    /// <summary>
    /// If a child changes its own width, the next InnerResize pass sets it back to the stretched
    /// width and recomputes the panel height from the child's new height.
    /// </summary>
    private void TheChildHasBeenResized(object Sender, EventArgs e)
    {
        System.Windows.Forms.Control ctControl = null;

        if( Sender != null )
            if( Sender is System.Windows.Forms.Control )
            {
                ctControl = Sender as System.Windows.Forms.Control;
                if( object.ReferenceEquals(ctControl.Parent, this) && !isBlockResizeRecursivityEnabled )
                    InnerResize();
            }
            else
                throw new LimitFault();
        else
            throw new LimitFault();
    }

    /// <summary>
    /// A moved child can change both its stretched width (through X) and the lowest bottom edge
    /// (through Y).
    /// </summary>
    private void TheChildHasBeenRelocated(object Sender, EventArgs e)
    {
        System.Windows.Forms.Control ctControl = null;

        if( Sender != null )
            if( Sender is System.Windows.Forms.Control )
            {
                ctControl = Sender as System.Windows.Forms.Control;
                if( object.ReferenceEquals(ctControl.Parent, this) && !isBlockResizeRecursivityEnabled )
                    InnerResize();
            }
            else
                throw new LimitFault();
        else
            throw new LimitFault();
    }


    /// <summary>
    /// Reached whenever the panel's size changes, including through SetWidth, SetHeight or the
    /// parent coupling; children are stretched again to the new width.
    /// </summary>
    protected sealed override void OnSizeChanged(System.EventArgs e)
    {
        base.OnSizeChanged(e);

        if( !isBlockResizeRecursivityEnabled )
            InnerResize();
    }


    protected sealed override void OnVisibleChanged(System.EventArgs e)
    {
        base.OnVisibleChanged(e);
        // Layout is redone when the panel becomes shown, because InnerResize skips hidden panels;
        // hiding needs no pass.
        if( this.IsShown() )
            if( !isBlockResizeRecursivityEnabled )
                InnerResize();
    }

    
    protected sealed override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
    {
        // The press is recorded so OnClick and OnDoubleClick can use its button and position when
        // they are handed plain EventArgs.
        mea = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);  // send left args to OnClick

        base.OnMouseDown(e);
    }        


    protected sealed override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
    {
        // Reset only after the base handler has run. X and Y of -1 are the marker OnClick and
        // OnDoubleClick treat as no recorded press.
        base.OnMouseUp(e);
        // reset default values
        mea = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }


    
    /// <summary>
    /// Finds the item under the pointer among the non-control children and stores it in icActive.
    /// Items are asked in the order buttons, renderables, shapes, images, icons, and the first that
    /// accepts the point ends the search; if none does, the panel itself becomes icActive.
    /// </summary>
    protected sealed override void OnClick(EventArgs e)
    {
        System.Windows.Forms.MouseEventArgs mouArgs = null;
        bool isComponentFound = false;
        bool isFocusReserved = false;
        Point ptCommandLocation;

        ptCommandLocation = new Point();
        // Coordinates come from the event when it carries them, otherwise from the press recorded
        // in OnMouseDown. With no recorded press (coordinates of -1), LimitFault is raised.
        if( e is System.Windows.Forms.MouseEventArgs )
        {
            mouArgs = e as System.Windows.Forms.MouseEventArgs;
            ptCommandLocation.X = mouArgs.X;  
            ptCommandLocation.Y = mouArgs.Y;

            // A right click calls ClickDispatcher.L and returns without hit testing, leaving
            // icActive unchanged.
            if( mouArgs.Button == System.Windows.Forms.MouseButtons.Right )
            {
                ClickDispatcher.L(this, ref isFocusReserved);

                return; // stop further actions
            }
        }
        else
        {
            if( mea.X >= 0 && mea.Y >= 0 )
            {
                ptCommandLocation.X = mea.X;  
                ptCommandLocation.Y = mea.Y;

                if( mea.Button == System.Windows.Forms.MouseButtons.Right )
                {
                    ClickDispatcher.L(this, ref isFocusReserved);

                    return; // stop further actions
                }
            }
            else
                throw new LimitFault();
        }

        // give the focus
        ClickDispatcher.L(this, ref isFocusReserved);

        // Any click other than a right click has already called ClickDispatcher.L. Each item's
        // test method receives the point in panel coordinates.
        isComponentFound = false;
        if( BotBuArray != null )
            for( int i = 0; i < BotBuArray.Length; ++i )
            {
                isComponentFound = BotBuArray[ i ].HandleMouseClick(ptCommandLocation);

                if( isComponentFound )
                {
                    // OnDoubleClick compares renderables against this value when it picks P1 or
                    // O1.
                    icActive = BotBuArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotTeArray != null )
            for( int i = 0; i < BotTeArray.Length; ++i )
            {
                isComponentFound = BotTeArray[ i ].O1(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotTeArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotRaArray != null )
            for( int i = 0; i < BotRaArray.Length; ++i )
            {
                isComponentFound = BotRaArray[ i ].S(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotRaArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotLiArray != null )
            for( int i = 0; i < BotLiArray.Length; ++i )
            {
                isComponentFound = BotLiArray[ i ].Q1(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotLiArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotLbArray != null )
            for( int i = 0; i < BotLbArray.Length; ++i )
            {
                isComponentFound = BotLbArray[ i ].Q1(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotLbArray[ i ];
                    return;
                }
            }

        icActive = this; // the focus stays on the present panel
    }



    /// <summary>
    /// Same dispatch as OnClick, with two differences: a right double click returns without calling
    /// ClickDispatcher.L, and a renderable that already is icActive is asked through P1 instead of
    /// O1.
    /// </summary>
    protected sealed override void OnDoubleClick(EventArgs e)
    {
        System.Windows.Forms.MouseEventArgs mouArgs = null;
        bool isComponentFound = false;
        Point ptCommandLocation;

        ptCommandLocation = new Point();
        if( e is System.Windows.Forms.MouseEventArgs )
        {
            mouArgs = e as System.Windows.Forms.MouseEventArgs;
            ptCommandLocation.X = mouArgs.X;  
            ptCommandLocation.Y = mouArgs.Y;

            if( mouArgs.Button == System.Windows.Forms.MouseButtons.Right )
                return; // stop further actions
        }
        else
        {
            if( mea.X >= 0 && mea.Y >= 0 )
            {
                ptCommandLocation.X = mea.X;  
                ptCommandLocation.Y = mea.Y;

                if( mea.Button == System.Windows.Forms.MouseButtons.Right )
                    return; // stop further actions
            }
            else
                throw new LimitFault();
        }

        isComponentFound = false;
        if( BotBuArray != null )
            for( int i = 0; i < BotBuArray.Length; ++i )
            {
                isComponentFound = BotBuArray[ i ].HandleMouseClick(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotBuArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotTeArray != null )
            for( int i = 0; i < BotTeArray.Length; ++i )
            {
                // The choice depends on icActive as earlier clicks left it.
                if( object.ReferenceEquals(icActive, BotTeArray[ i ]) )
                    isComponentFound = BotTeArray[ i ].P1(ptCommandLocation);
                else
                    isComponentFound = BotTeArray[ i ].O1(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotTeArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotRaArray != null )
            for( int i = 0; i < BotRaArray.Length; ++i )
            {
                isComponentFound = BotRaArray[ i ].S(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotRaArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotLiArray != null )
            for( int i = 0; i < BotLiArray.Length; ++i )
            {
                isComponentFound = BotLiArray[ i ].Q1(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotLiArray[ i ];
                    return;
                }
            }

        isComponentFound = false;
        if( BotLbArray != null )
            for( int i = 0; i < BotLbArray.Length; ++i )
            {
                isComponentFound = BotLbArray[ i ].Q1(ptCommandLocation);

                if( isComponentFound )
                {
                    icActive = BotLbArray[ i ];
                    return;
                }
            }

        icActive = this; // the focus stays on the present panel
    }

    /// <summary>
    /// Redraws the area of one image item. The caller must be registered in the image array,
    /// otherwise LimitFault is raised. Nothing happens while updates are suspended, because
    /// ResumeUpdates invalidates the whole panel when the count reaches zero.
    /// </summary>
    public void RefreshGridItem(CanvasImage Caller, bool isFullRefresh)
    {
        bool isControlFound = false;

        if( BotLiArray == null || BotLiArray.Length == 0 )
            throw new LimitFault();

        for( int i = 0; i < BotLiArray.Length; ++i )
            if( BotLiArray[ i ] == Caller )
            {
                isControlFound = true;
                break;
            }

        if(!isControlFound)
            throw new LimitFault();

        if( intInterWidthHEIGHTCount == 0)
        {
            // A full refresh may change sizes, so layout is recomputed first unless a pass is
            // already running.
            if(!isBlockResizeRecursivityEnabled )
                if( isFullRefresh )
                    this.InnerResize();

            // Repaints only when the panel can paint and its host has no pending suspension; the
            // host is cast to IHostContainer to read that count.
            if( isComponentVisible && IsVisibleState() && Parent != null && ((Parent as IHostContainer).GetSuspendCount() == 0) )
            {                    
                Point locTemp = Caller.GetLocation();
                // The caller must overlap the panel horizontally. Example, with panel width 200:
                // an item at X=-30 with width 20 ends at -10 and is skipped; one at X=200 starts
                // past the last column and is skipped; one at X=190 with width 20 is repainted.
                if( locTemp.X + Caller.GetWidth() > 0 )
                {
                    Point loc = Caller.GetLocation();
                    if( loc.X < this.GetWidth() )
                    {
                        // A full refresh invalidates everything; otherwise only the caller's own
                        // rectangle is marked for OnPaint.
                        if( isFullRefresh )
                            this.Invalidate();
                        else
                            this.Invalidate(new System.Drawing.Rectangle(Caller.GetLocation().X, Caller.GetLocation().Y, Caller.GetWidth(), Caller.GetHeight()));
                    }
                }
            }
        }
    }


    /// <summary>
    /// Same checks and repaint rules as RefreshGridItem, applied to shapes in BotRaArray.
    /// </summary>
    public void RefreshShapeItem(CanvasShape Caller, bool isFullRefresh)
    {
        bool isControlFound = false;

        if( BotRaArray == null || BotRaArray.Length == 0 )
            throw new LimitFault();

        for( int i = 0; i < BotRaArray.Length; ++i )
            if( BotRaArray[ i ] == Caller )
            {
                isControlFound = true;
                break;
            }

        if(!isControlFound)
            throw new LimitFault();

        if( intInterWidthHEIGHTCount == 0)
        {
            if(!isBlockResizeRecursivityEnabled )
                if( isFullRefresh )
                    this.InnerResize();

            if( isComponentVisible && IsVisibleState() && Parent != null && ((Parent as IHostContainer).GetSuspendCount() == 0 ))
            {                    
                Point locTemp = Caller.GetLocation();
                if( locTemp.X + Caller.GetWidth() > 0 )
                {
                    Point loc = Caller.GetLocation();
                    if( loc.X < this.GetWidth() )
                    {
                        if( isFullRefresh )
                            this.Invalidate();
                        else
                            this.Invalidate(new System.Drawing.Rectangle(Caller.GetLocation().X, Caller.GetLocation().Y, Caller.GetWidth(), Caller.GetHeight()));
                    }
                }
            }
        }
    }


    /// <summary>
    /// Same checks and repaint rules as RefreshGridItem, applied to icons in BotLbArray.
    /// </summary>
    public void RefreshColumnItem(CanvasIcon Caller, bool isFullRefresh)
    {
        bool isControlFound = false;

        if( BotLbArray == null || BotLbArray.Length == 0 )
            throw new LimitFault();

        for( int i = 0; i < BotLbArray.Length; ++i )
            if( BotLbArray[ i ] == Caller )
            {
                isControlFound = true;
                break;
            }

        if(!isControlFound)
            throw new LimitFault();

        if( intInterWidthHEIGHTCount == 0)
        {
            if(!isBlockResizeRecursivityEnabled )
                if( isFullRefresh )
                    this.InnerResize();

            if( isComponentVisible && IsVisibleState() && Parent != null && ((Parent as IHostContainer).GetSuspendCount() == 0 ))
            {                    
                Point locTemp = Caller.GetLocation();
                if( locTemp.X + Caller.GetWidth() > 0 )
                {
                    Point loc = Caller.GetLocation();
                    if( loc.X < this.GetWidth() )
                    {
                        if( isFullRefresh )
                            this.Invalidate();
                        else
                            this.Invalidate(new System.Drawing.Rectangle(Caller.GetLocation().X, Caller.GetLocation().Y, Caller.GetWidth(), Caller.GetHeight()));
                    }
                }
            }
        }
    }


    /// <summary>
    /// Same checks and repaint rules as RefreshGridItem, applied to renderables in BotTeArray.
    /// </summary>
    public void RefreshRowItem(IRenderable Caller, bool isFullRefresh)
    {
        bool isControlFound = false;

        if( BotTeArray == null || BotTeArray.Length == 0 )
            throw new LimitFault();

        for( int i = 0; i < BotTeArray.Length; ++i )
            if( BotTeArray[ i ] == Caller )
            {
                isControlFound = true;
                break;
            }

        if(!isControlFound)
            throw new LimitFault();

        if( intInterWidthHEIGHTCount == 0)
        {
            if(!isBlockResizeRecursivityEnabled )
                if( isFullRefresh )
                    this.InnerResize();

            if( isComponentVisible && IsVisibleState() && Parent != null && ((Parent as IHostContainer).GetSuspendCount() == 0 ))
            {                    
                Point locTemp = Caller.GetLocation();
                if( locTemp.X + Caller.GetWidth() > 0 )
                {
                    Point loc = Caller.GetLocation();
                    if( loc.X < this.GetWidth() )
                    {
                        if( isFullRefresh )
                            this.Invalidate();
                        else
                            this.Invalidate(new System.Drawing.Rectangle(Caller.GetLocation().X, Caller.GetLocation().Y, Caller.GetWidth(), Caller.GetHeight()));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same checks and repaint rules as RefreshGridItem, applied to buttons in BotBuArray.
    /// </summary>
    public void RefreshButtonItem(TextButton Caller, bool isFullRefresh)
    {
        bool isControlFound = false;

        if( BotBuArray == null || BotBuArray.Length == 0 )
            throw new LimitFault();

        for( int i = 0; i < BotBuArray.Length; ++i )
            if( BotBuArray[ i ] == Caller )
            {
                isControlFound = true;
                break;
            }

        if(!isControlFound)
            throw new LimitFault();

        if( intInterWidthHEIGHTCount == 0)
        {
            if(!isBlockResizeRecursivityEnabled )
                if( isFullRefresh )
                    this.InnerResize();

            if( isComponentVisible && IsVisibleState() && Parent != null && ((Parent as IHostContainer).GetSuspendCount() == 0 ))
            {                    
                Point locTemp = Caller.GetLocation();
                if( locTemp.X + Caller.GetWidth() > 0 )
                {
                    Point loc = Caller.GetLocation();
                    if( loc.X < this.GetWidth() )
                    {
                        if( isFullRefresh )
                            this.Invalidate();
                        else
                            this.Invalidate(new System.Drawing.Rectangle(Caller.GetLocation().X, Caller.GetLocation().Y, Caller.GetWidth(), Caller.GetHeight()));
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Counted suspension; the first one also suspends WinForms layout. The call is repeated on
    /// each registered child, so each child's count rises with the host's. This is the alignment
    /// that AddChild and OnControlAdded check.
    /// </summary>
    public void SuspendUpdates()
    {
        intInterWidthHEIGHTCount++;

        if( intInterWidthHEIGHTCount == 1 )
            this.SuspendLayout();

        if( BotPaArray != null )
            for( int comphe = 0; comphe < BotPaArray.Length; ++comphe )
                BotPaArray[ comphe ].SuspendUpdates();
    }


    /// <summary>
    /// Drops one suspension; a count below zero raises LimitFault. At zero, layout is recomputed
    /// before WinForms layout resumes, and the panel is then invalidated if it and its host can
    /// paint. Children are resumed last, after this panel's pass has already set their widths.
    /// </summary>
    public void ResumeUpdates()
    {
        intInterWidthHEIGHTCount--;

        if( intInterWidthHEIGHTCount < 0 )
            throw new LimitFault();

        // Skipped inside InnerResize, which calls this method while its reentry flag is set.
        if( intInterWidthHEIGHTCount == 0 && !isBlockResizeRecursivityEnabled)
            this.InnerResize();

        if( intInterWidthHEIGHTCount == 0 )
        {
            this.ResumeLayout(true);
            if( isComponentVisible && IsVisibleState() && Parent != null && ( (Parent as IHostContainer).GetSuspendCount() == 0 ) )
                this.Invalidate();
        }

        if( BotPaArray != null )
            for( int comphe = 0; comphe < BotPaArray.Length; ++comphe )
                BotPaArray[ comphe ].ResumeUpdates();
    }

    public void PaintItem(System.Drawing.Graphics objMainGraph, System.Drawing.Rectangle afflictedArea)
    {
    }


    /// <summary>
    /// Registers a component during initialization. It goes into BotPaArray, and into BotCkArray if
    /// it handles keys. Its suspension and cursor-lock depths are raised to match this panel, and
    /// it is sorted into one typed array or, failing that, added to Controls. Each array grows by
    /// one slot per call by copying the old contents.
    /// </summary>
    public void AddChild(IHostContainer newComponent)
    {
        TextButton[] temparray1 = null;
        IRenderable[] temparray2 = null;
        IHostContainer[] temparray3 = null;
        CanvasShape[] temparray4 = null;
        CanvasImage[] temparray5 = null;
        CanvasIcon[] temparray6 = null;
        IKeyHandler[] temparray7 = null;
        int decaladre = 0, decaladrf = 0;

        if( newComponent == null )
            throw new IndexFault();

        if( !isComponentHasFocusPropertyPublic )
            throw new LimitFault();

        // BotPaArray is updated before Controls.Add below so OnControlAdded can find the component
        // in it.
        if( BotPaArray == null )
        {
            BotPaArray = new IHostContainer[1];
            BotPaArray[ 0 ] = newComponent;
        }
        else
        {
            temparray3 = BotPaArray;
            BotPaArray = new IHostContainer[temparray3.Length + 1];

            for(int i = 0; i < temparray3.Length; ++i)
                BotPaArray[ i ] = temparray3[ i ];
            temparray3 = null;
            BotPaArray[ BotPaArray.Length - 1 ] = newComponent;
        }

        // Key handlers are kept separately so ProcessKey can offer keys to them in the order they
        // were added.
        if( newComponent is IKeyHandler )
        {
            if( BotCkArray == null )
            {
                BotCkArray = new IKeyHandler[1];
                BotCkArray[ 0 ] = newComponent as IKeyHandler;
            }
            else
            {
                temparray7 = BotCkArray;
                BotCkArray = new IKeyHandler[temparray7.Length + 1];

                for(int i = 0; i < temparray7.Length; ++i)
                    BotCkArray[ i ] = temparray7[ i ];
                temparray7 = null;
                BotCkArray[ BotCkArray.Length - 1 ] = newComponent as IKeyHandler;
            }
        }

        // An IPinnable still initializing holds one suspension of its own from its layout block,
        // so it must end one above this panel's count.
        if( newComponent is IPinnable && (newComponent as IPinnable).IsInitialized() )
            decaladrf = 1;

        // Example: this panel's count is 1 and a new AutoStackPanel child, still initializing, has
        // 1. The target is 1 + 1 = 2, so SuspendUpdates is called once. A child already above the
        // target cannot be lowered and raises LimitFault.
        if( intInterWidthHEIGHTCount + decaladrf != newComponent.GetSuspendCount() )
        {
            decaladre = intInterWidthHEIGHTCount + decaladrf - newComponent.GetSuspendCount();
            if( decaladre > 0 )
            {
                for(int i = 0; i < decaladre; ++i)
                    newComponent.SuspendUpdates();
            }
            else
                throw new LimitFault();
        }

        // Cursor locks are aligned the same way. A child with fewer locks than this panel is
        // locked until equal; one with more raises LimitFault.
        if( intInterHoriz != newComponent.GetCursorLockDepth() )
        {
            decaladre = intInterHoriz - newComponent.GetCursorLockDepth();
            if( decaladre > 0 )
            {
                for(int i = 0; i < decaladre; ++i)
                    newComponent.LockCursor();
            }
            else
                throw new LimitFault();
        }

        // The type tests run in this order and the first match wins, so a component that fits
        // several categories lands only in the first. None of these five kinds is added to
        // Controls.
        if( newComponent is CanvasShape )
        {
            if( BotRaArray == null )
            {
                BotRaArray = new CanvasShape[1];
                BotRaArray[ 0 ] = (newComponent as CanvasShape);
            }
            else
            {
                temparray4 = BotRaArray;
                BotRaArray = new CanvasShape[temparray4.Length + 1];

                for(int i = 0; i < temparray4.Length; ++i)
                    BotRaArray[ i ] = temparray4[ i ];
                temparray4 = null;
                BotRaArray[ BotRaArray.Length - 1 ] = (newComponent as CanvasShape);
            }
        }
        else if( newComponent is TextButton )
        {
            if( BotBuArray == null )
            {
                BotBuArray = new TextButton[1];
                BotBuArray[ 0 ] = (newComponent as TextButton);
            }
            else
            {
                temparray1 = BotBuArray;
                BotBuArray = new TextButton[temparray1.Length + 1];

                for(int i = 0; i < temparray1.Length; ++i)
                    BotBuArray[ i ] = temparray1[ i ];
                temparray1 = null;
                BotBuArray[ BotBuArray.Length - 1 ] = (newComponent as TextButton);
            }
        }
        else if( newComponent is IRenderable )
        {
            if( BotTeArray == null )
            {
                BotTeArray = new IRenderable[1];
                BotTeArray[ 0 ] = (newComponent as IRenderable);
            }
            else
            {
                temparray2 = BotTeArray;
                BotTeArray = new IRenderable[temparray2.Length + 1];

                for(int i = 0; i < temparray2.Length; ++i)
                    BotTeArray[ i ] = temparray2[ i ];
                temparray2 = null;
                BotTeArray[ BotTeArray.Length - 1 ] = (newComponent as IRenderable);
            }
        }
        else if( newComponent is CanvasIcon )
        {
            if( BotLbArray == null )
            {
                BotLbArray = new CanvasIcon[1];
                BotLbArray[ 0 ] = (newComponent as CanvasIcon);
            }
            else
            {
                temparray6 = BotLbArray;
                BotLbArray = new CanvasIcon[temparray6.Length + 1];

                for(int i = 0; i < temparray6.Length; ++i)
                    BotLbArray[ i ] = temparray6[ i ];
                temparray6 = null;
                BotLbArray[ BotLbArray.Length - 1 ] = (newComponent as CanvasIcon);
            }
        }
        else if( newComponent is CanvasImage )
        {
            if( BotLiArray == null )
            {
                BotLiArray = new CanvasImage[1];
                BotLiArray[ 0 ] = (newComponent as CanvasImage);
            }
            else
            {
                temparray5 = BotLiArray;
                BotLiArray = new CanvasImage[temparray5.Length + 1];

                for(int i = 0; i < temparray5.Length; ++i)
                    BotLiArray[ i ] = temparray5[ i ];
                temparray5 = null;
                BotLiArray[ BotLiArray.Length - 1 ] = (newComponent as CanvasImage);
            }
        }
        else if( newComponent is System.Windows.Forms.Control )
            this.Controls.Add(newComponent as System.Windows.Forms.Control);
        else
            throw new LimitFault();
    }

    /// <summary>
    /// Draws nothing while updates are suspended or the panel is hidden. Otherwise it fills the
    /// clipped area with the background tile and then draws renderables, shapes, buttons, icons and
    /// images in that order, so later kinds appear on top; click hit testing asks buttons first.
    /// </summary>
    protected sealed override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
    {         
        if( intInterWidthHEIGHTCount == 0 && isComponentVisible && this.IsVisibleState() )
        {
            if( clClsClr != null )
                TileCache.TileRectangle(pe.Graphics, pe.ClipRectangle, clClsClr, 0, 0, this.GetWidth(), this.GetHeight());

            if( BotTeArray != null )
                for( int i = 0; i < BotTeArray.Length; ++i )
                    BotTeArray[ i ].PaintItem(pe.Graphics, pe.ClipRectangle);

            if( BotRaArray != null )
                for( int i = 0; i < BotRaArray.Length; ++i )
                    BotRaArray[ i ].PaintItem(pe.Graphics, pe.ClipRectangle);

            if( BotBuArray != null )
                for( int i = 0; i < BotBuArray.Length; ++i )
                    BotBuArray[ i ].Paint(pe.Graphics, pe.ClipRectangle);

            if( BotLbArray != null )
                for( int i = 0; i < BotLbArray.Length; ++i )
                    BotLbArray[ i ].PaintItem(pe.Graphics, pe.ClipRectangle);

            if( BotLiArray != null )
                for( int i = 0; i < BotLiArray.Length; ++i )
                    BotLiArray[ i ].PaintItem(pe.Graphics, pe.ClipRectangle);
        }
    }

    /// <summary>
    /// Left empty so the background is drawn only once, by OnPaint from the tile.
    /// </summary>
    protected sealed override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
    {
    }

    /// <summary>
    /// Only a real color change swaps tiles. The old tile goes back through ReleaseSolidTile before
    /// a tile for the new color is taken, and the panel is invalidated if painting is currently
    /// allowed.
    /// </summary>
    public void SetBackgroundColor(System.Drawing.Color newBkgColor)
    {
        if(this.BackColor != newBkgColor)
        {
            this.BackColor = newBkgColor;

            TileCache.ReleaseSolidTile(clClsClr);
            clClsClr = TileCache.GetSolidTile(newBkgColor);
        
            if( intInterWidthHEIGHTCount == 0 && isComponentVisible && this.IsVisibleState() )
                this.Invalidate();
        }
    }
    
    /// <summary>
    /// Read by AddChild and OnControlAdded to align a child's count. Child panels also read it
    /// through their Parent before invalidating in ResumeUpdates and the Refresh methods.
    /// </summary>
    public int GetSuspendCount()
    {
        return intInterWidthHEIGHTCount;
    }

    public bool CanDragItem()
    {
        return false;
    }

    public bool CanDropItem()
    {
        return false;
    }

    /// <summary>
    /// Offers a key first to each button's shortcut, then to each key-handling child in the order
    /// added. The first that returns true ends the search with true; if nothing takes the key, or
    /// both arrays are empty, the result is false.
    /// </summary>
    public bool ProcessKey(Keys keyData)
    { 
        if( BotBuArray != null )
            for(int i = 0; i < BotBuArray.Length; ++i)
                if( BotBuArray[ i ].ProcessShortcut(keyData) )
                    return true;

        if( BotCkArray != null )
            for(int i = 0; i < BotCkArray.Length; ++i)
                if( BotCkArray[ i ].ProcessKey(keyData) )
                    return true;

        return false;   
    }


    /// <summary>
    /// Counted cursor lock. The first lock saves the current cursor in clHoverCursor, switches to
    /// ProgramHost.BlankCursor and sends WM_SETCURSOR so WndProc applies it at once. Each lock is
    /// repeated on every registered child.
    /// </summary>
    public void LockCursor()
    {
        intInterHoriz++;

        if( intInterHoriz == 1 )
        {
            clHoverCursor = clActiveCursor;
            clActiveCursor = ProgramHost.BlankCursor;
            if( this.Handle != System.IntPtr.Zero )
                NativeMethods.SendMessageSafe(this.Handle, WM_SETCURSOR, this.Handle, new System.IntPtr(HTCLIENT));
        }

        if( BotPaArray != null )
            for(int comphe = 0; comphe < BotPaArray.Length; ++comphe)
                BotPaArray[ comphe ].LockCursor();
    }
    

    /// <summary>
    /// Children are unlocked before this panel, the reverse of LockCursor. When the depth returns
    /// to zero, the saved cursor is restored and applied the same way; an unmatched call raises
    /// LimitFault.
    /// </summary>
    public void UnlockCursor()
    {
        intInterHoriz--;

        if( intInterHoriz < 0 )
            throw new LimitFault();

        if( BotPaArray != null )
            for(int comphe = 0; comphe < BotPaArray.Length; ++comphe)
                BotPaArray[ comphe ].UnlockCursor();

        if( intInterHoriz == 0 )
        {
            clActiveCursor = clHoverCursor;

            if( this.Handle != System.IntPtr.Zero )
                NativeMethods.SendMessageSafe(this.Handle, WM_SETCURSOR, this.Handle, new System.IntPtr(HTCLIENT));
        }
    }

    /// <summary>
    /// While locked, returns the saved cursor, so callers see the one that will come back rather
    /// than the blank one.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor()
    {
        if( clActiveCursor == ProgramHost.BlankCursor )
            return clHoverCursor;
        else
            return clActiveCursor;
    }


    /// <summary>
    /// BlankCursor is refused because it marks the locked state here and in GetCursor. While
    /// locked, the new cursor only replaces the saved one and appears at the final UnlockCursor;
    /// otherwise it is shown at once.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor newCursor)
    {
        if( newCursor == null )
            throw new IndexFault();

        if( newCursor == ProgramHost.BlankCursor )
            throw new IndexFault();

        if( clActiveCursor == ProgramHost.BlankCursor )
            clHoverCursor = newCursor;
        else
        {
            clActiveCursor = newCursor;

            if( this.Handle != System.IntPtr.Zero )
                NativeMethods.SendMessageSafe(this.Handle, WM_SETCURSOR, this.Handle, new System.IntPtr(HTCLIENT));
        }
    }

    public int GetCursorLockDepth()
    {
        return intInterHoriz;
    }

    /// <summary>
    /// On WM_SETCURSOR, the control's Cursor is set to clActiveCursor before the base handler runs,
    /// so the base handler shows the cursor chosen by the lock logic. Other messages pass through
    /// unchanged.
    /// </summary>
    protected sealed override void WndProc(ref Message m)
    {
        int messID = m.Msg;

        switch(messID)
        {
            case WM_SETCURSOR:
                if( this.Cursor != clActiveCursor )
                    this.Cursor = clActiveCursor;

                base.WndProc(ref m);

                break;

            default:
                base.WndProc(ref m);

                break;
        }
    }
}
#endregion
