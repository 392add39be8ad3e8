/*
 * Hosts a two-pane split layout in a WinForms Panel: a tool pane and a side pane (both
 * ContentPane), a CollapseBar and three GripStrip children, arranged as side pane docked left or
 * right, side pane collapsed, or tool pane fullscreen. Callers build a panel through the Create*
 * factories, supply items once through SetToolItems and SetSidePaneItems, then route keys to
 * HandleKeyDown and HandleKeyUp, which drive the layout changes and forward Ctrl shortcuts to the
 * tool pane. Every layout change is bracketed by Select/Deselect, a nesting counter that suspends
 * layout, is passed to every child and repaints once when it returns to zero. SetParent brings
 * each new child's counter and depth in step with the panel's. A static, lock-guarded array
 * records every panel built, and BringToFront/SendToBack form a second nesting counter that swaps
 * in an override cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Several public members here (Select, Show, Hide, Focus, BringToFront, SendToBack) have the names
/// of Control members and hide them rather than override them. A call made through a plain Control
/// reference reaches the WinForms version and bypasses the counters and flags kept in this class.
/// </summary>
internal sealed class SplitPanel:Panel,IVisualElement,IHoverHandler {
	
	    /// <summary>
	    /// Guards the instances array. Register spins on TryAcquire until it hands back a nonzero
	    /// token, and passes that same token to Release.
	    /// </summary>
	    private static SpinLock registryLock=null;
	    /// <summary>
	    /// Every constructed panel, in slot order, with null marking a free slot. Register grows it
	    /// by 1024 slots whenever no free slot is left.
	    /// </summary>
	    private static SplitPanel[] instances=null;
	    /// <summary>
	    /// Starts the registry with 1024 empty slots before any panel can register.
	    /// </summary>
	    static SplitPanel() {
	        SplitPanel.registryLock=new SpinLock();
	        SplitPanel.instances=new SplitPanel[1024];
	        for(int i=0; i<SplitPanel.instances.Length; i++) {
	            SplitPanel.instances[i]=null;
	        }
	    }
	    /// <summary>
	    /// Defaults: enabled, selected (visible), side pane on the left because dockRight is false,
	    /// and item navigation through the side pane because contentNavigation is false.
	    /// </summary>
	    internal static SplitPanel CreateDefault (IVisualElement container,System.Drawing.Point location,System.Drawing.Size size) {
	    	return CreateAndAttach(container,location,size,true,true,false,false,true);
	    }
	    /// <summary>
	    /// Each overload below exposes one more leading flag and fills the remaining ones with the
	    /// same defaults CreateDefault uses.
	    /// </summary>
	    internal static SplitPanel CreateWithLayout (IVisualElement container,System.Drawing.Point location,System.Drawing.Size size,
	                  bool enabled) {
	    	return CreateAndAttach(container,location,size,enabled,true,false,false,true);
	    }
	    internal static SplitPanel CreateWithFlags (IVisualElement container,System.Drawing.Point location,System.Drawing.Size size,
	                  bool enabled,bool selected) {
	    	return CreateAndAttach(container,location,size,enabled,selected,false,false,true);
	    }
	    internal static SplitPanel CreateWithOptions (IVisualElement container,System.Drawing.Point location,System.Drawing.Size size,
	                       bool enabled,bool selected,bool dockRight) {
	    	return CreateAndAttach(container,location,size,enabled,selected,dockRight,false,true);
	    }
	    internal static SplitPanel CreateWithState (IVisualElement container,System.Drawing.Point location,System.Drawing.Size size,
	                       bool enabled,bool selected,bool dockRight,bool contentNavigation) {
	    	return CreateAndAttach(container,location,size,enabled,selected,dockRight,contentNavigation,true);
	    }
	    /// <summary>
	    /// Rejects a null container before anything is built. It then constructs the panel, which
	    /// registers it in the static array, and passes the finished panel to container.SetParent
	    /// to attach it. The panel is therefore registered even if the attach call throws.
	    /// </summary>
	    internal static SplitPanel CreateAndAttach (IVisualElement container,System.Drawing.Point location,System.Drawing.Size size,
	                   bool enabled,bool selected,bool dockRight,bool contentNavigation,bool reserved) {
	    	SplitPanel panel=null;
	        if(container==null) {
	        	throw new NullArgumentFault();
	        }
	        panel=new SplitPanel(location,size,enabled,selected,dockRight,contentNavigation,reserved);
	        container.SetParent(panel);
	        return panel;
	    }
	    /// <summary>
	    /// When true, the Alt navigation keys step through the tool pane, falling back to the side
	    /// pane. When false, they use the side pane's own w1/x1/u1/v1 calls, and SetToolItems calls
	    /// bgy on the new tool pane.
	    /// </summary>
	    private bool navigateContent=false;
	    /// <summary>
	    /// Result of toolPane.y1() captured on entering fullscreen. On leaving fullscreen, bgx is
	    /// called only when this was false, that is, only when entering had to call bgy.
	    /// </summary>
	    private bool toolPaneWasExpanded=false;
	    private bool probeNotifySuppressed=false;
	    /// <summary>
	    /// The four built-in entries SetSidePaneItems places ahead of the caller's items, at
	    /// indices 0 to 3 in the order firstFixedItem, secondFixedItem, workspaceItem,
	    /// fourthFixedItem. The workspace methods read workspaceItem through its HoverTracker
	    /// parent.
	    /// </summary>
	    private OptionsPanel secondFixedItem=null;
	    private OptionsPanel fourthFixedItem=null;
	    private OptionsPanel workspaceItem=null;
	    private OptionsPanel firstFixedItem=null;
	    /// <summary>
	    /// Number of BringToFront calls not yet matched by SendToBack. The override cursor is in
	    /// effect while this is above zero, and SetParent raises each new child to the same depth.
	    /// </summary>
	    private int depth=0;
	    /// <summary>
	    /// currentCursor is what WndProc applies. While depth is above zero it holds
	    /// CursorCatalog.eaw, and savedCursor keeps the cursor to restore when depth returns to
	    /// zero.
	    /// </summary>
	    private System.Windows.Forms.Cursor savedCursor=System.Windows.Forms.Cursors.Default;
	    private System.Windows.Forms.Cursor currentCursor=System.Windows.Forms.Cursors.Default;
	    /// <summary>
	    /// One flag per guarded key. HandleKeyDown sets it when the action runs; HandleKeyUp clears
	    /// it, and ReleaseKeyO, ReleaseKeyB and ReleaseKeyN also clear the O, B and N flags. This
	    /// stops auto-repeat key-downs from running an action again while the key is held.
	    /// </summary>
	    private bool f8Down=false;
	    private bool f9Down=false;
	    private bool f10Down=false;
	    private bool f12Down=false;
	    private bool escapeDown=false;
	    private bool homeDown=false;
	    private bool endDown=false;
	    private bool enterDown=false;
	    private bool aDown=false;
	    private bool bDown=false;
	    private bool cDown=false;
	    private bool deleteDown=false;
	    private bool dDown=false;
	    private bool eDown=false;
	    private bool nDown=false;
	    private bool oDown=false;
	    private bool pDown=false;
	    private bool rDown=false;
	    private bool sDown=false;
	    private bool uDown=false;
	    private bool vDown=false;
	    private bool yDown=false;
	    /// <summary>
	    /// fullscreen means the tool pane fills the panel with the side pane and collapse bar
	    /// hidden. Entering fullscreen leaves sidePaneCollapsed as it was, while leaving fullscreen
	    /// always clears it.
	    /// </summary>
	    private bool fullscreen=false;
	    /// <summary>
	    /// visibleState mirrors Visible through ShowElement/UpdateState and is what IsPressed
	    /// reports. enabledState mirrors Enabled through Show/Hide and is what IsVisible reports.
	    /// The setters touch the real property only when the mirror actually changes.
	    /// </summary>
	    private bool visibleState=true;
	    private bool enabledState=true;
	    private bool sidePaneCollapsed=false;
	    /// <summary>
	    /// Nesting depth of Select calls not yet matched by Deselect. Layout stays suspended while
	    /// this is above zero, and OnPaint, HandleHover and Deselect wait for it to reach zero
	    /// before drawing or invalidating.
	    /// </summary>
	    private int suspendCount=0;
	    /// <summary>
	    /// SetSidePaneItems and SetToolItems each create one of these exactly once.
	    /// ToggleFullscreen, ToggleSidePane, the pane suspend/resume/refresh methods and the key
	    /// handlers throw InvalidStateFault while either pane is null.
	    /// </summary>
	    private ContentPane sidePane=null;
	    private ContentPane toolPane=null;
	    private CollapseBar collapseBar=null;
	    /// <summary>
	    /// true puts the side pane at the right edge and the tool pane at x=0. false mirrors that,
	    /// with the collapse bar at x=0. The constructor overwrites this initial value from its
	    /// dockRight argument.
	    /// </summary>
	    private bool dockedRight=true;
	    /// <summary>
	    /// Created by the constructor for the starting side. Their x positions are recomputed from
	    /// the panel width and the CursorCatalog constants whenever the layout changes.
	    /// </summary>
	    private GripStrip innerGrip=null;
	    private GripStrip outerGrip=null;
	    private GripStrip edgeGrip=null;
	    /// <summary>
	    /// Children attached through SetParent that implement IPointProbe. The array grows by one
	    /// slot per attach; OnPaint paints them, HandleHover checks callers against them, and
	    /// Select, Deselect, BringToFront and SendToBack are forwarded to each.
	    /// </summary>
	    private IPointProbe[] probes=null;
	    /// <summary>
	    /// Surface built from the current back colour by TextDrawingHelper.ddk. OnPaint tiles it
	    /// below panes shorter than the panel, and SetBackColor frees and rebuilds it.
	    /// </summary>
	    private PixelSurface backgroundTile=null;
	    /// <summary>
	    /// Copy of the most recent mouse press. Coordinates of (-1,-1) mean no press is in
	    /// progress; OnMouseUp restores that value.
	    /// </summary>
	    private System.Windows.Forms.MouseEventArgs lastMouseDown=
	                                new System.Windows.Forms.MouseEventArgs(
	                                  System.Windows.Forms.MouseButtons.Left,
	                                  1,-1,-1,0);
	    /// <summary>
	    /// The whole body runs inside one Select/Deselect pair, so the size, visibility and child
	    /// creation below settle in a single layout pass at the end. Registration comes last, once
	    /// the panel is fully built.
	    /// </summary>
	    private SplitPanel(System.Drawing.Point location,System.Drawing.Size size,
	               bool enabled,bool selected,bool dockRight,bool contentNavigation,bool reserved) {
	        // With no children yet, this only raises the counter to 1 and suspends layout. The
	        // Deselect at the end matches it.
	        this.Select();
	        /* ControlStyles */
	        base.SetStyle(System.Windows.Forms.ControlStyles.UserPaint,true);
	        base.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint,true);
	        this.BorderStyle=System.Windows.Forms.BorderStyle.None;
	        // SetSize goes through SetBorderWidth and SetTabIndex, so a size narrower than
	        // CursorCatalog.N or shorter than CursorCatalog.O throws from the constructor.
	        this.SetLocation(location);
	        this.SetSize(size);
	        // These set the enabledState and visibleState mirrors together with Enabled and
	        // Visible.
	        this.SetEnabled(enabled);
	        this.SetSelected(selected);
	        this.AutoScroll=false;
	        this.navigateContent=contentNavigation;
	        this.dockedRight=dockRight;
	        // Right-docked geometry for width W: collapse bar at W-Q, inner grip at W-(Q+P+R+T),
	        // outer grip at W-(Q+T), edge grip at 0. Taking W=1000, P=200, Q=20, R=10 and T=2 as
	        // an example, the inner grip is at 768 and the outer at 978. Later moves place the
	        // collapse bar at W minus its own width instead.
	        if(this.dockedRight) {
	            this.collapseBar=CollapseBar.x(this,size.Height,
	                          new System.Drawing.Point(this.GetTabIndex()-
	                                     (CursorCatalog.Q),0),
	                          false);
	            // Grips take the primary screen's working-area height rather than the panel's
	            // height. OnSizeChanged only moves them and never resizes them.
	            this.innerGrip=GripStrip.A(this,
	                          new System.Drawing.Point(this.GetTabIndex()-
	                                     (CursorCatalog.Q+CursorCatalog.P+CursorCatalog.R+CursorCatalog.T),0),
	                          System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height,true,
	                          true,CursorCatalog.R+CursorCatalog.S);
	            this.outerGrip=GripStrip.A(this,
	                          new System.Drawing.Point(this.GetTabIndex()-(CursorCatalog.Q+CursorCatalog.T),0),
	                          System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height,true,
	                          true,CursorCatalog.S);
	            this.edgeGrip=GripStrip.A(this,new System.Drawing.Point(0,0),
	                          System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height,true,
	                          true,CursorCatalog.S);
	        }
	        else {
	            // Left-docked mirror: collapse bar at 0, outer grip at Q-T, inner grip at Q+P-T,
	            // edge grip at W-T. With the example numbers above, these come to 18, 218 and 998.
	            this.collapseBar=CollapseBar.x(this,size.Height,
	                          new System.Drawing.Point(0,0),
	                          true);
	            this.innerGrip=GripStrip.A(this,
	                          new System.Drawing.Point(CursorCatalog.Q+CursorCatalog.P-CursorCatalog.T,0),
	                          System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height,true,
	                          true,CursorCatalog.R+CursorCatalog.S);
	            this.outerGrip=GripStrip.A(this,
	                          new System.Drawing.Point(CursorCatalog.Q-CursorCatalog.T,0),
	                          System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height,true,
	                          true,CursorCatalog.S);
	            this.edgeGrip=GripStrip.A(this,
	                          new System.Drawing.Point(this.GetTabIndex()-CursorCatalog.T,0),
	                          System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height,true,
	                          true,CursorCatalog.S);
	        }
	        // The same colour goes to the panel, each grip and the tile OnPaint draws, so the
	        // areas OnPaint fills match the panel itself. SetBackColor keeps all of them in step
	        // later.
	        this.BackColor=HoverTracker.azm;
	        this.innerGrip.SetBackColor(HoverTracker.azm);
	        this.edgeGrip.SetBackColor(HoverTracker.azm);
	        this.outerGrip.SetBackColor(HoverTracker.azm);
	        this.backgroundTile=TextDrawingHelper.ddk(HoverTracker.azm);
	        // Returns the counter to zero, which resumes layout. The usual invalidate is skipped
	        // because Parent is still null until CreateAndAttach attaches the panel.
	        this.Deselect();
	        SplitPanel.Register(this);
	        return;
	    }
	    /// <summary>
	    /// Adds the panel to the shared registry under the spin lock. A panel already present is
	    /// rejected; otherwise it takes the first null slot, and if none is free the array grows.
	    /// Example: with all 1024 slots full, a 2048-slot array is made, entries 0 to 1023 are
	    /// copied over and cleared in the old array, and the new panel lands at index 1024.
	    /// </summary>
	    private static void Register (SplitPanel panel) {
	    	int token=0;
	    	SplitPanel[] previous=null;
	        if(panel==null) {
	        	throw new NullArgumentFault();
	        }
	        try {
	            // Spins with no back-off or timeout until TryAcquire sets a nonzero token, so the
	            // caller waits for as long as another thread holds the lock.
	            do {
	            	SplitPanel.registryLock.TryAcquire(ref token);
	            }
	            while (token==0);
	            // Linear scan of the whole array, free slots included, to find the same instance.
	            for(int i=0; i<SplitPanel.instances.Length; i++) {
	                if(SplitPanel.instances[i]==panel) {
	                	throw new InvalidStateFault();
	                }
	            }
	            for(int i=0; i<SplitPanel.instances.Length; i++) {
	                if(SplitPanel.instances[i]==null) {
	                    SplitPanel.instances[i]=panel;
	                    // Released here because the return skips the Release at the end of the
	                    // growth path.
	                    SplitPanel.registryLock.Release(token);
	                    return;
	                }
	            }
	            previous=SplitPanel.instances;
	            SplitPanel.instances=new SplitPanel[previous.Length+1024];
	            for(int i=0; i<previous.Length; i++) {
	                SplitPanel.instances[i]=previous[i];
	                previous[i]=null;
	            }
	            SplitPanel.instances[previous.Length]=panel;
	            for(int i=previous.Length+1; i<SplitPanel.instances.Length; i++) {
	                SplitPanel.instances[i]=null;
	            }
	            previous=null;
	            SplitPanel.registryLock.Release(token);
	        }
	        catch(System.Exception) {
	            if(token!=0)
	                SplitPanel.registryLock.Release(token);
	        }
	        return;
	    }
	    private void NotifyProbeChanged () {
	    }
	    internal bool IsFullscreenState () {
	    	return this.fullscreen;
	    }
	    internal bool HasCollapsedPane () {
	    	return this.sidePaneCollapsed;
	    }
	    /// <summary>
	    /// Switches between fullscreen and the normal expanded layout; both panes must exist.
	    /// Entering leaves sidePaneCollapsed unchanged, so a side pane that is already collapsed is
	    /// not hidden a second time. Leaving always restores the expanded layout for the current
	    /// side, whatever it was before entering.
	    /// </summary>
	    internal void ToggleFullscreen () {
	        if((this.sidePane==null) || (this.toolPane==null)) {
	        	throw new InvalidStateFault();
	        }
	        if(!this.fullscreen) {
	            // When y1 reports false, bgy is called first, and a false result returns before
	            // any flag or layout changes.
	            this.toolPaneWasExpanded=this.toolPane.y1();
	            if(!toolPaneWasExpanded) {
	                if(!this.toolPane.bgy())
	                    return;
	            }
	            this.fullscreen=true;
	            this.Select();
	            // A visible side pane is hidden here and takes one extra Select. A collapsed side
	            // pane already holds that Select from when it was collapsed. Either way it holds
	            // exactly one extra Select until the Deselect that shows it again.
	            if(!this.sidePaneCollapsed) {
	                this.sidePane.Select();
	                this.sidePane.Visible=false;
	            }
	            this.toolPane.F1();
	            this.sidePane.G1();
	            // The collapse bar also keeps one extra Select while hidden, balanced when leaving
	            // fullscreen.
	            this.collapseBar.Select();
	            this.collapseBar.Visible=false;
	            // The tool pane takes the whole panel, W by H from the origin. OnSizeChanged
	            // repeats this on every resize while fullscreen is set.
	            this.toolPane.SetSize(new System.Drawing.Size(this.GetTabIndex(),this.GetBorderWidth()));
	            this.toolPane.SetLocation(new System.Drawing.Point(0,0));
	            this.Deselect();
	        }
	        else {
	            // The collapsed flag is cleared first. The steps that follow match
	            // ToggleSidePane's expand path, plus placing and showing the collapse bar, which
	            // was hidden too.
	            this.sidePaneCollapsed=false;
	            this.Select();
	            this.sidePane.Deselect();
	            this.sidePane.Visible=true;
	            // The link call depends on the side: right-docked uses sidePane.I1(toolPane) and
	            // left-docked uses toolPane.H1(sidePane). SetToolItems, SetSidePaneItems and
	            // ToggleSidePane use the same direction.
	            if(this.dockedRight) {
	                this.sidePane.I1(this.toolPane);
	            }
	            else {
	                this.toolPane.H1(this.sidePane);
	            }
	            // Tool pane width is W-(P+Q+R) and side pane width is P. With W=1000, P=200, Q=20
	            // and R=10, that gives 770 and 200.
	            this.toolPane.SetBorderWidth(this.GetTabIndex()-(CursorCatalog.P+CursorCatalog.Q+CursorCatalog.R));
	            this.sidePane.SetBorderWidth(CursorCatalog.P);
	            if(!this.dockedRight) {
	                // Left-docked: collapse bar at 0, side pane from Q, tool pane from P+Q+R,
	                // which is 230 with the example numbers.
	                this.toolPane.SetLocation(new System.Drawing.Point(CursorCatalog.P+CursorCatalog.Q+CursorCatalog.R,0));
	                this.sidePane.SetLocation(new System.Drawing.Point(CursorCatalog.Q,0));
	                this.innerGrip.SetLocation(new System.Drawing.Point(CursorCatalog.Q+CursorCatalog.P-CursorCatalog.T,0));
	                this.outerGrip.SetLocation(new System.Drawing.Point(CursorCatalog.Q-CursorCatalog.T,0));
	                this.edgeGrip.SetLocation(new System.Drawing.Point(this.GetTabIndex()-CursorCatalog.T,0));
	                this.collapseBar.SetLocation(new System.Drawing.Point(0,0));
	            }
	            else {
	                // Right-docked: the tool pane keeps x=0 from fullscreen, the side pane goes to
	                // W-(P+Q), which is 780, and the collapse bar sits flush right by its own
	                // width.
	                this.sidePane.SetLocation(new System.Drawing.Point(this.GetTabIndex()-(CursorCatalog.P+CursorCatalog.Q),0));
	                this.innerGrip.SetLocation(new System.Drawing.Point(this.GetTabIndex()-
	                                          (CursorCatalog.Q+CursorCatalog.P+CursorCatalog.R+CursorCatalog.T),0));
	                this.outerGrip.SetLocation(new System.Drawing.Point(this.GetTabIndex()-
	                                          (CursorCatalog.Q+CursorCatalog.T),0));
	                this.edgeGrip.SetLocation(new System.Drawing.Point(0,0));
	                this.collapseBar.SetLocation(new System.Drawing.Point(
	                                    this.GetTabIndex()-this.collapseBar.GetTabIndex(),0));
	            }
	            this.collapseBar.Deselect();
	            this.collapseBar.Visible=true;
	            // bgx runs only when y1 was false at entry, pairing it with the bgy call made
	            // then.
	            if(!this.toolPaneWasExpanded) {
	                this.toolPane.bgx();
	            }
	            this.Deselect();
	            this.fullscreen=false;
	        }
	        return;
	    }
	    /// <summary>
	    /// Makes the same collapseBar.O call that ResumePanes makes, without touching the panes.
	    /// </summary>
	    internal void RevealCollapseBar () {
	        this.collapseBar.O();
	        return;
	    }
	    /// <summary>
	    /// Collapses or expands the side pane; both panes must exist. From fullscreen it first
	    /// leaves fullscreen, which always expands the side pane, so the rest of the call then
	    /// collapses it. F9 pressed in fullscreen therefore ends in the normal view with the side
	    /// pane collapsed.
	    /// </summary>
	    private void ToggleSidePane() {
	        bool leftFullscreen=false;
	        if((this.sidePane==null) || (this.toolPane==null)) {
	        	throw new InvalidStateFault();
	        }
	        if(this.fullscreen) {
	            leftFullscreen=true;
	            // This extra Select is held across the nested ToggleFullscreen so the whole change
	            // settles in one layout pass. The extra Deselect in the branch that ends the call
	            // balances it.
	            this.Select();
	            this.ToggleFullscreen();
	        }
	        if(this.sidePaneCollapsed) {
	            if(leftFullscreen) {
	                leftFullscreen=false;
	                this.Deselect();
	                return;
	            }
	            // Expanding undoes the collapse. One Deselect on the side pane balances the Select
	            // taken when it was hidden, widths return to P and W-(P+Q+R), and the grips are
	            // put back for the current side. The collapse bar is not moved because collapsing
	            // never moved it.
	            this.sidePaneCollapsed=false;
	            this.Select();
	            this.sidePane.Deselect();
	            this.sidePane.Visible=true;
	            if(this.dockedRight) {
	                this.sidePane.I1(this.toolPane);
	            }
	            else {
	                this.toolPane.H1(this.sidePane);
	            }
	            this.toolPane.SetBorderWidth(this.GetTabIndex()-
	                         (CursorCatalog.P+CursorCatalog.Q+CursorCatalog.R));
	            this.sidePane.SetBorderWidth(CursorCatalog.P);
	            if(!this.dockedRight) {
	                this.toolPane.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.P+CursorCatalog.Q+CursorCatalog.R,0));
	                this.sidePane.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.Q,0));
	                this.innerGrip.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.Q+CursorCatalog.P-CursorCatalog.T,0));
	                this.outerGrip.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.Q-CursorCatalog.T,0));
	                this.edgeGrip.SetLocation(new
	                           System.Drawing.Point(this.GetTabIndex()-CursorCatalog.T,0));
	            }
	            else {
	                this.sidePane.SetLocation(new
	                           System.Drawing.Point(this.GetTabIndex()-
	                                           (CursorCatalog.P+CursorCatalog.Q),0));
	                this.innerGrip.SetLocation(new
	                           System.Drawing.Point(this.GetTabIndex()-
	                                          (CursorCatalog.Q+CursorCatalog.P+CursorCatalog.R+CursorCatalog.T),
	                                          0));
	                this.outerGrip.SetLocation(new
	                           System.Drawing.Point(this.GetTabIndex()-(CursorCatalog.Q+CursorCatalog.T),
	                                          0));
	                this.edgeGrip.SetLocation(new
	                           System.Drawing.Point(0,0));
	            }
	            this.Deselect();
	        }
	        else {
	            // Collapsing hides the side pane, which keeps one extra Select until it is shown
	            // again, and widens the tool pane to W-Q (980 with W=1000 and Q=20). On the left,
	            // the tool pane moves to x=Q, just right of the collapse bar. Grips stay where
	            // they are.
	            this.sidePaneCollapsed=true;
	            this.Select();
	            this.sidePane.Select();
	            this.sidePane.Visible=false;
	            this.toolPane.F1();
	            this.sidePane.G1();
	            this.toolPane.SetBorderWidth(this.GetTabIndex()-CursorCatalog.Q);
	            if(!this.dockedRight) {
	                this.toolPane.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.Q,0));
	            }
	            this.Deselect();
	            // Balances the Select taken before leaving fullscreen.
	            if(leftFullscreen) {
	                this.Deselect();
	            }
	        }
	        return;
	    }
	    /// <summary>
	    /// Sends bgz to the tool pane when it exists, otherwise to the side pane, and throws when
	    /// neither exists or when fullscreen is set. HandleKeyDown checks fullscreen before
	    /// calling, so Alt+Enter in fullscreen does nothing instead of throwing.
	    /// </summary>
	    private void ActivateCurrentItem() {
	        if(this.fullscreen) {
	        	throw new InvalidStateFault();
	        }
	        if(this.toolPane!=null) {
	            this.toolPane.bgz();
	        }
	        else if(this.sidePane!=null) {
	            this.sidePane.bgz();
	        }
	        else {
	        	throw new InvalidStateFault();
	        }
	    return;
	    }
	    
	    /// <summary>
	    /// One-time setup of the tool pane. A second call throws InvalidStateFault; a null array,
	    /// an empty array or any null entry throws NullArgumentFault. The items are wrapped by
	    /// HoverTracker.D, and the pane is placed for the current side at width W-(P+Q+R). It is
	    /// linked to the side pane if that already exists, then attached. Either pane may be set
	    /// first, and whichever comes second does the linking.
	    /// </summary>
	    internal void SetToolItems(OptionsPanel[] items) {
	        HoverTracker[] trackers=null;
	        if(this.toolPane!=null) {
	        	throw new InvalidStateFault();
	        }
	        if(items==null) {
	        	throw new NullArgumentFault();
	        }
	        if(items.Length<1) {
	        	throw new NullArgumentFault();
	        }
	        for(int i=0; i<items.Length; i++) {
	            if(items[i]==null) {
	            	throw new NullArgumentFault();
	            }
	        }
	        trackers=HoverTracker.D(items);
	        if(this.dockedRight) {
	            // toolPane is assigned before SetParent attaches it because OnControlAdded accepts
	            // a ContentPane only if it is already toolPane or sidePane.
	            this.toolPane=
	             new ContentPane(trackers,
	                    new System.Drawing.Point(0,0),
	                    this.GetTabIndex()-(CursorCatalog.P+CursorCatalog.Q+
	                                        CursorCatalog.R));
	            // Without content navigation, bgy is called once on the new pane before it is
	            // linked and attached.
	            if(!this.navigateContent) {
	                this.toolPane.bgy();
	            }
	            if(this.sidePane!=null) {
	                this.sidePane.I1(this.toolPane);
	            }
	        }
	        else {
	            this.toolPane=
	             new ContentPane(trackers,
	                    new System.Drawing.Point(CursorCatalog.Q+CursorCatalog.P+
	                                       CursorCatalog.R,0),
	                    this.GetTabIndex()-(CursorCatalog.P+CursorCatalog.Q+CursorCatalog.R));
	            if(!this.navigateContent) {
	                this.toolPane.bgy();
	            }
	            if(this.sidePane!=null) {
	                this.toolPane.H1(this.sidePane);
	            }
	        }
	        this.SetParent(this.toolPane);
	        return;
	    }
	    /// <summary>
	    /// Returns W4 from the HoverTracker that is workspaceItem's parent. This works only after
	    /// SetSidePaneItems has set workspaceItem; before that the field is null.
	    /// </summary>
	    internal bool IsWorkspaceActive () {
	    	return ((this.workspaceItem.Parent as HoverTracker).W4());
	    }
	    /// <summary>
	    /// Calls bdf on the same workspace tracker IsWorkspaceActive reads.
	    /// </summary>
	    internal void RefreshWorkspace () {
	        (this.workspaceItem.Parent as HoverTracker).bdf();
	    }
	    /// <summary>
	    /// Passes the workspace tracker to HoverTracker.L together with a local flag that starts
	    /// false.
	    /// </summary>
	    internal void ResolveWorkspace () {
	        bool resolved=false;
	        HoverTracker.L((this.workspaceItem.Parent as HoverTracker),
	              ref resolved);
	        return;
	    }
	    /// <summary>
	    /// One-time setup of the side pane, with the same argument checks and exceptions as
	    /// SetToolItems. The pane's list is the four built-in items followed by the caller's. With
	    /// 3 caller items the list has 7 entries, and the caller's sit at indices 4 to 6.
	    /// </summary>
	    internal void SetSidePaneItems (OptionsPanel[] items) {
	        HoverTracker[] trackers=null;
	        OptionsPanel[] all=null;
	        if(this.sidePane!=null) {
	            throw new InvalidStateFault();
	        }
	        if(items==null) {
	        	throw new NullArgumentFault();
	        }
	        if(items.Length<1) {
	        	throw new NullArgumentFault();
	        }
	        for(int i=0; i<items.Length; i++) {
	            if(items[i]==null) {
	            	throw new NullArgumentFault();
	            }
	        }
	        all=new OptionsPanel[items.Length+4];
	        this.firstFixedItem=OptionsPanel.J();
	        all[0]=this.firstFixedItem;
	        this.secondFixedItem=OptionsPanel.G();
	        all[1]=this.secondFixedItem;
	        this.workspaceItem=OptionsPanel.I();
	        all[2]=this.workspaceItem;
	        this.fourthFixedItem=OptionsPanel.H();
	        all[3]=this.fourthFixedItem;
	        for(int i=0; i<items.Length; i++) {
	            all[i+4]=items[i];
	        }
	        // HoverTracker.D wraps the combined list, so the built-in items get trackers too; the
	        // workspace methods depend on workspaceItem's tracker.
	        trackers=HoverTracker.D(all);
	        // The side pane is P wide, at W-(P+Q) on the right (780 with the example numbers) or
	        // at Q on the left.
	        if(this.dockedRight) {
	            this.sidePane=new
	                   ContentPane(trackers,new System.Drawing.Point(this.GetTabIndex()-
	                                               (CursorCatalog.P+CursorCatalog.Q),0),
	                                  CursorCatalog.P);
	            if(this.toolPane!=null) {
	                this.sidePane.I1(this.toolPane);
	            }
	        }
	        else {
	            this.sidePane=new
	                   ContentPane(trackers,new System.Drawing.Point(CursorCatalog.Q,0),
	                                  CursorCatalog.P);
	            if(this.toolPane!=null) {
	                this.toolPane.H1(this.sidePane);
	            }
	        }
	        // Attached after assignment for the same OnControlAdded reason as in SetToolItems.
	        this.SetParent(this.sidePane);
	        this.Select();
	        // Y is called on the fourth built-in item only when both CursorCatalog.ebf and
	        // CursorCatalog.ebg are false. The call sits inside a Select/Deselect pair, so any
	        // layout it causes is deferred to one pass.
	        if((!CursorCatalog.ebf)&&(!CursorCatalog.ebg)) {
	            all[3].Y();
	        }
	        this.Deselect();
	        return;
	    }
	    public System.Drawing.Point GetLocation () {
	        return this.Location;
	    }
	    public System.Drawing.Size GetSize () {
	        return this.Size;
	    }
	    public void SetLocation (System.Drawing.Point location) {
	        this.Location=location;
	        return;
	    }
	    /// <summary>
	    /// Acts only when width or height actually differs. SetBorderWidth assigns Width and
	    /// SetTabIndex assigns Height, and each checks its own minimum.
	    /// </summary>
	    public void SetSize (System.Drawing.Size size) {
	        if((size.Width!=this.GetTabIndex())||
	           (size.Height!=this.GetBorderWidth())) {
	            this.Select();
	            this.SetBorderWidth(size.Width);
	            this.SetTabIndex(size.Height);
	            this.Deselect();
	        }
	        return;
	    }
	    /// <summary>
	    /// Throws NullArgumentFault below CursorCatalog.N. Otherwise a change of Width inside
	    /// Select/Deselect fires OnSizeChanged, which lays out the children.
	    /// </summary>
	    public void SetBorderWidth (int width) {
	        if(width<CursorCatalog.N) {
	        	throw new NullArgumentFault();
	        }
	        if(width!=this.GetTabIndex()) {
	            this.Select();
	            this.Width=width;
	            this.Deselect();
	        }
	        return;
	    }
	    /// <summary>
	    /// Throws NullArgumentFault below CursorCatalog.O; otherwise changes Height inside a
	    /// Select/Deselect pair.
	    /// </summary>
	    public void SetTabIndex (int height) {
	        if(height<CursorCatalog.O) {
	        	throw new NullArgumentFault();
	        }
	        if(height!=this.GetBorderWidth()) {
	            this.Select();
	            this.Height=height;
	            this.Deselect();
	        }
	        return;
	    }
	    /// <summary>
	    /// GetTabIndex returns the width and GetBorderWidth the height. All layout arithmetic in
	    /// this class reads them this way, and children are queried through the same pair.
	    /// </summary>
	    public int GetTabIndex () {
	        return this.Width;
	    }
	    public int GetBorderWidth () {
	        return this.Height;
	    }
	    /// <summary>
	    /// Reports the visibleState mirror, not Visible itself.
	    /// </summary>
	    public bool IsPressed () {
	        return this.visibleState;
	    }
	    /// <summary>
	    /// ShowElement and UpdateState change visibleState and Visible together, and only when the
	    /// mirror differs from the request.
	    /// </summary>
	    public void ShowElement () {
	        if(!this.visibleState) {
	            this.visibleState=true;
	            this.Visible=true;
	        }
	        return;
	    }
	    public void UpdateState () {
	        if(this.visibleState) {
	            this.visibleState=false;
	            this.Visible=false;
	        }
	        return;
	    }
	    /// <summary>
	    /// Flips visibility using the mirror: hidden becomes shown, shown becomes hidden.
	    /// </summary>
	    public void Release() {
	        if(!this.visibleState) {
	            ShowElement();
	        }
	        else {
	            UpdateState();
	        }
	        return;
	    }
	    /// <summary>
	    /// Advances the combined panel and host layout one step through a ring of ten states. The
	    /// first five states have the host out of full screen, the next five in it. Within each
	    /// half the order is left expanded, left collapsed, right expanded, right collapsed, panel
	    /// fullscreen. Each step moves to the next state and wraps from 9 back to 0.
	    /// </summary>
	    private void CycleLayout() {
	        int state=0;
	        int next=0;
	        // Current state = 5 if the host BaseForm is full screen, plus 4 for panel fullscreen,
	        // or else 2 if docked right plus 1 if collapsed. Example: host windowed, docked right,
	        // collapsed gives 3, so the next step runs HideRightPane's neighbour 4,
	        // ToggleFullscreen.
	        if(!this.IsHostReady()) {
	            if(!this.IsFullscreenState()) {
	                if(!this.IsDockedRight()) {
	                    if(!this.HasCollapsedPane()) {
	                        state=0;
	                    }
	                    else {
	                        state=1;
	                    }
	                }
	                else {
	                    if(!this.HasCollapsedPane()) {
	                        state=2;
	                    }
	                    else {
	                        state=3;
	                    }
	                }
	            }
	            else {
	                state=4;
	            }
	        }
	        else {
	            if(!this.IsFullscreenState()) {
	                if(!this.IsDockedRight()) {
	                    if(!this.HasCollapsedPane()) {
	                        state=5;
	                    }
	                    else {
	                        state=6;
	                    }
	                }
	                else {
	                    if(!this.HasCollapsedPane()) {
	                        state=7;
	                    }
	                    else {
	                        state=8;
	                    }
	                }
	            }
	            else {
	                state=9;
	            }
	        }
	        // Only 9 wraps; every other state moves to state+1.
	        if(state==9) {
	            next=0;
	        }
	        else {
	            next=state+1;
	        }
	        (this.Parent as IVisualElement).Select();
	        switch(next) {
	            case 0:
	            // Going from 9 to 0 tells the host to leave full screen, and going from 4 to 5
	            // tells it to enter full screen. In both cases the panel is then reset to the
	            // left-docked expanded view.
	            this.NotifyHostRefresh();
	            this.ShowLeftPane();
	            break;
	            case 1:
	            this.HideLeftPane();
	            break;
	            case 2:
	            this.ShowRightPane();
	            break;
	            case 3:
	            this.HideRightPane();
	            break;
	            case 4:
	            this.ToggleFullscreen();
	            break;
	            case 5:
	            this.NotifyHostNext();
	            this.ShowLeftPane();
	            break;
	            case 6:
	            this.HideLeftPane();
	            break;
	            case 7:
	            this.ShowRightPane();
	            break;
	            case 8:
	            this.HideRightPane();
	            break;
	            case 9:
	            this.ToggleFullscreen();
	            break;
	            default:
	            throw new InvalidStateFault();
	        }
	        (this.Parent as IVisualElement).Deselect();
	        return;
	    }
	    /// <summary>
	    /// Moves the side pane, grips and collapse bar to the opposite edge and flips dockedRight.
	    /// From fullscreen it first leaves fullscreen, which expands the side pane, so the expanded
	    /// path is taken. collapseBar.M is called before anything moves.
	    /// </summary>
	    private void SwapSides () {
	        bool leftFullscreen=false;
	        if(this.fullscreen) {
	            leftFullscreen=true;
	            this.Select();
	            this.ToggleFullscreen();
	        }
	        this.Select();
	        this.collapseBar.M();
	        if(!this.sidePaneCollapsed) {
	            // Expanded path: all positions are recomputed for the new side with the same
	            // formulas the constructor and ToggleFullscreen use. The pane moves are skipped
	            // for a pane that does not exist yet.
	            if(!this.dockedRight) {
	                this.dockedRight=true;
	                if(this.toolPane!=null) {
	                    this.toolPane.SetLocation(new
	                               System.Drawing.Point(0,0));
	                }
	                if(this.sidePane!=null) {
	                    this.sidePane.SetLocation(new
	                               System.Drawing.Point(
	                                     this.GetTabIndex()-(CursorCatalog.P+CursorCatalog.Q),0));
	                }
	                this.innerGrip.SetLocation(new
	                           System.Drawing.Point(this.GetTabIndex()-
	                                          (CursorCatalog.Q+CursorCatalog.P+CursorCatalog.R+CursorCatalog.T),0));
	                this.outerGrip.SetLocation(new
	                           System.Drawing.Point(this.GetTabIndex()-
	                                          (CursorCatalog.Q+CursorCatalog.T),0));
	                this.edgeGrip.SetLocation(new
	                           System.Drawing.Point(0,0));
	                this.collapseBar.SetLocation(new
	                           System.Drawing.Point(
	                                  this.GetTabIndex()-this.collapseBar.GetTabIndex(),0));
	            }
	            else {
	                this.dockedRight=false;
	                if(this.toolPane!=null) {
	                    this.toolPane.SetLocation(new
	                               System.Drawing.Point(CursorCatalog.Q+CursorCatalog.P+CursorCatalog.R,0));
	                }
	                if(this.sidePane!=null) {
	                    this.sidePane.SetLocation(new
	                               System.Drawing.Point(CursorCatalog.Q,0));
	                }
	                this.innerGrip.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.Q+CursorCatalog.P-CursorCatalog.T,0));
	                this.outerGrip.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.Q-CursorCatalog.T,0));
	                this.edgeGrip.SetLocation(new
	                           System.Drawing.Point(this.GetTabIndex()-CursorCatalog.T,0));
	                this.collapseBar.SetLocation(new
	                           System.Drawing.Point(0,0));
	            }
	            // B1 is called on the tool pane only when both panes exist.
	            if((this.sidePane!=null)&&(this.toolPane!=null)) {
	                this.toolPane.B1();
	            }
	        }
	        else {
	            // Collapsed path: the hidden side pane and the grips keep their old positions, and
	            // only the tool pane and collapse bar move. ToggleSidePane repositions the grips
	            // for the new side when it expands. toolPane is not null-checked here because only
	            // ToggleSidePane sets the collapsed flag, and it requires both panes.
	            if(!this.dockedRight) {
	                this.dockedRight=true;
	                this.toolPane.SetLocation(new
	                           System.Drawing.Point(0,0));
	                this.collapseBar.SetLocation(new
	                           System.Drawing.Point(
	                                  this.GetTabIndex()-this.collapseBar.GetTabIndex(),
	                                  0));
	            }
	            else {
	                this.dockedRight=false;
	                this.toolPane.SetLocation(new
	                           System.Drawing.Point(CursorCatalog.Q,0));
	                this.collapseBar.SetLocation(new System.Drawing.Point(0,0));
	            }
	        }
	        this.Deselect();
	        // Balances the Select taken before leaving fullscreen.
	        if(leftFullscreen) {
	            this.Deselect();
	        }
	        return;
	    }
	    
	    /// <summary>
	    /// Calls z on both panes and N on the collapse bar; both panes must exist.
	    /// </summary>
	    internal void SuspendPanes () {
	        if((this.sidePane==null) || (this.toolPane==null)) {
	        	throw new InvalidStateFault();
	        }
	        this.toolPane.z();
	        this.sidePane.z();
	        this.collapseBar.N();
	        return;
	    }
	    /// <summary>
	    /// Calls A on both panes and O on the collapse bar; both panes must exist.
	    /// </summary>
	    internal void ResumePanes () {
	        if((this.sidePane==null) || (this.toolPane==null)) {
	        	throw new InvalidStateFault();
	        }
	        this.toolPane.A();
	        this.sidePane.A();
	        this.collapseBar.O();
	        return;
	    }
	    /// <summary>
	    /// In fullscreen, calls X on the side pane only. Otherwise it calls X on the tool pane, and
	    /// also on the side pane when that pane is collapsed.
	    /// </summary>
	    internal void RefreshPanes () {
	        if((this.sidePane==null) || (this.toolPane==null)) {
	        	throw new InvalidStateFault();
	        }
	        if(this.fullscreen) {
	            this.sidePane.X();
	        }
	        else {
	            this.toolPane.X();
	            if(this.sidePaneCollapsed) {
	                this.sidePane.X();
	            }
	        }
	        return;
	    }
	    /// <summary>
	    /// The parent must be a Form here, and the host calls below need a BaseForm parent.
	    /// Otherwise the as-cast yields null and the call throws NullReferenceException.
	    /// </summary>
	    internal void CloseHost () {
	        (this.Parent as System.Windows.Forms.Form).Close();
	        return;
	    }
	    internal void NotifyHostBack () {
	        (this.Parent as BaseForm).MinimizeForm();
	    }
	    internal void NotifyHostNext () {
	        (this.Parent as BaseForm).EnterFullScreen();
	        return;
	    }
	    internal void NotifyHostRefresh () {
	        (this.Parent as BaseForm).ExitFullScreen();
	        return;
	    }
	    /// <summary>
	    /// Reports whether the host BaseForm is in full screen; CycleLayout splits its states on
	    /// this.
	    /// </summary>
	    internal bool IsHostReady () {
	        return (this.Parent as BaseForm).IsFullScreen();
	    }
	    
	    /// <summary>
	    /// Enters fullscreen when not already there; it never leaves fullscreen.
	    /// </summary>
	    internal void EnsureCollapsed() {
	        if(!this.fullscreen) {
	            this.ToggleFullscreen();
	        }
	        return;
	    }
	    internal bool IsDockedRight() {
	        return this.dockedRight;
	    }
	    /// <summary>
	    /// Shows the expanded side pane on whichever side it is currently docked.
	    /// </summary>
	    internal void ToggleDockedPane() {
	        if(this.dockedRight) {
	            this.ShowRightPane();
	        }
	        else {
	            this.ShowLeftPane();
	        }
	        return;
	    }
	    /// <summary>
	    /// Collapses the side pane on whichever side it is currently docked.
	    /// </summary>
	    internal void ToggleDockedPaneAlt() {
	        if(this.dockedRight) {
	            this.HideRightPane();
	        }
	        else {
	            this.HideLeftPane();
	        }
	        return;
	    }
	    /// <summary>
	    /// Brings the panel to the left-docked, expanded, non-fullscreen layout, and does nothing
	    /// if it is already there. Leaving fullscreen already expands the side pane, which is why
	    /// the expand is in an else. The swap comes last so SwapSides takes its expanded path and
	    /// moves the grips too.
	    /// </summary>
	    internal void ShowLeftPane () {
	        if((this.dockedRight)||
	           (this.sidePaneCollapsed)||
	           (this.fullscreen)) {
	            this.Select();
	            if(this.fullscreen) {
	                this.ToggleFullscreen();
	            }
	            else if(this.sidePaneCollapsed) {
	                this.ToggleSidePane();
	            }
	            if(this.dockedRight) {
	                this.SwapSides();
	            }
	            this.Deselect();
	        }
	        return;
	    }
	    /// <summary>
	    /// Mirror of ShowLeftPane with the right side as the target.
	    /// </summary>
	    internal void ShowRightPane () {
	        if((!this.dockedRight)||
	           (this.sidePaneCollapsed)||
	           (this.fullscreen)) {
	            this.Select();
	            if(this.fullscreen) {
	                this.ToggleFullscreen();
	            }
	            else if(this.sidePaneCollapsed) {
	                this.ToggleSidePane();
	            }
	            if(!this.dockedRight) {
	                this.SwapSides();
	            }
	            this.Deselect();
	        }
	        return;
	    }
	    /// <summary>
	    /// Target: left-docked, collapsed, not fullscreen. From fullscreen it leaves fullscreen,
	    /// which expands the side pane, and then collapses it. Collapsing happens before the swap,
	    /// so SwapSides takes its collapsed path and moves only the tool pane and collapse bar.
	    /// </summary>
	    internal void HideLeftPane () {
	        if((this.dockedRight)||
	           (!this.sidePaneCollapsed)||
	           (this.fullscreen)) {
	            this.Select();
	            if(this.fullscreen) {
	                this.ToggleFullscreen();
	                this.ToggleSidePane();
	            }
	            else if(!this.sidePaneCollapsed) {
	                this.ToggleSidePane();
	            }
	            if(this.dockedRight) {
	                this.SwapSides();
	            }
	            this.Deselect();
	        }
	        return;
	    }
	    /// <summary>
	    /// Mirror of HideLeftPane with the right side as the target.
	    /// </summary>
	    internal void HideRightPane () {
	        if((!this.dockedRight)||
	           (!this.sidePaneCollapsed)||
	           (this.fullscreen)) {
	            this.Select();
	            if(this.fullscreen) {
	                this.ToggleFullscreen();
	                this.ToggleSidePane();
	            }
	            else if(!this.sidePaneCollapsed) {
	                this.ToggleSidePane();
	            }
	            if(!this.dockedRight) {
	                this.SwapSides();
	            }
	            this.Deselect();
	        }
	        return;
	    }
	    
	    /// <summary>
	    /// With navigateContent set, it calls t1 on the tool pane, or on the side pane when there
	    /// is no tool pane. Without it, it calls the side pane's w1. It throws in fullscreen and
	    /// when the chosen pane is missing.
	    /// </summary>
	    internal void SelectPreviousItem() {
	        if(this.fullscreen) {
	        	throw new InvalidStateFault();
	        }
	        if(this.navigateContent) {
	            if(this.toolPane!=null) {
	                this.toolPane.t1();
	            }
	            else if(this.sidePane!=null) {
	                this.sidePane.t1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        else {
	            if(this.sidePane!=null) {
	                this.sidePane.w1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        return;
	    }
	    /// <summary>
	    /// Same dispatch as SelectPreviousItem, using s1 for content navigation and x1 otherwise.
	    /// </summary>
	    internal void SelectNextItem() {
	        if(this.fullscreen) {
	        	throw new InvalidStateFault();
	        }
	        if(this.navigateContent) {
	            if(this.toolPane!=null) {
	                this.toolPane.s1();
	            }
	            else if(this.sidePane!=null) {
	                this.sidePane.s1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        else {
	            if(this.sidePane!=null) {
	                this.sidePane.x1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        return;
	    }
	    /// <summary>
	    /// Same dispatch as SelectPreviousItem, using m1 for content navigation and u1 otherwise.
	    /// </summary>
	    internal void SelectFirstItem() {
	        if(this.fullscreen) {
	        	throw new InvalidStateFault();
	        }
	        if(this.navigateContent) {
	            if(this.toolPane!=null) {
	                this.toolPane.m1();
	            }
	            else if(this.sidePane!=null) {
	                this.sidePane.m1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        else {
	            if(this.sidePane!=null) {
	                this.sidePane.u1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        return;
	    }
	    /// <summary>
	    /// Same dispatch as SelectPreviousItem, using n1 for content navigation and v1 otherwise.
	    /// </summary>
	    internal void SelectLastItem() {
	        if(this.fullscreen) {
	        	throw new InvalidStateFault();
	        }
	        if(this.navigateContent) {
	            if(this.toolPane!=null) {
	                this.toolPane.n1();
	            }
	            else if(this.sidePane!=null) {
	                this.sidePane.n1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        else {
	            if(this.sidePane!=null) {
	                this.sidePane.v1();
	            }
	            else {
	            	throw new InvalidStateFault();
	        	}
	        }
	        return;
	    }
	    
	    /// <summary>
	    /// Sets visibility, not the suspend counter: true shows the panel through ShowElement, and
	    /// false hides it through UpdateState.
	    /// </summary>
	    public void SetSelected (bool selected) {
	        if(selected)
	            this.ShowElement();
	        else
	            this.UpdateState();
	        return;
	    }
	    /// <summary>
	    /// IsFocusable reads Enabled directly. IsShown below reads Visible, and IsVisible reads the
	    /// enabledState mirror.
	    /// </summary>
	    public bool IsFocusable () {
	        return this.Enabled;
	    }
	    public bool IsShown () {
	        return this.Visible;
	    }
	    public bool IsVisible () {
	        return this.enabledState;
	    }
	    /// <summary>
	    /// Show and Hide change Enabled and the enabledState mirror, not Visible. They hide
	    /// Control.Show and Control.Hide, which a Control reference would still reach.
	    /// </summary>
	    public void Show () {
	        if(!this.enabledState) {
	            this.enabledState=true;
	            this.Enabled=true;
	        }
	        return;
	    }
	    public void Hide () {
	        if(this.enabledState) {
	            this.enabledState=false;
	            this.Enabled=false;
	        }
	        return;
	    }
	    /// <summary>
	    /// Flips Enabled through Show or Hide; it does not move input focus.
	    /// </summary>
	    public void Focus () {
	        if(!this.enabledState) {
	            this.Show();
	        }
	        else
	        Hide();
	        return;
	    }
	    public void SetEnabled (bool enabled) {
	        if(enabled) {
	            this.Show();
	        }
	        else
	            Hide();
	        return;
	    }
	    

	    /// <summary>
	    /// Checks each child as it is added. Only ContentPane and CollapseBar are accepted, and a
	    /// ContentPane must already be stored in toolPane or sidePane. For the two panes it checks
	    /// the counter SetParent just synchronised: a pane that is not IActivatable, or is
	    /// inactive, must equal the panel's count, and an active one must be exactly one above. For
	    /// example, with the panel at 1, an active pane must report 2 and an inactive one 1.
	    /// </summary>
	    protected sealed override void OnControlAdded(System.Windows.Forms.ControlEventArgs e) {
	        // The base handler runs first, so ControlAdded is raised even when the checks below
	        // then throw.
	        base.OnControlAdded(e);
	        if(e.Control!=null) {
	            if((!(e.Control is ContentPane))&&
	                (!(e.Control is CollapseBar))) {
	                throw new InvalidStateFault();
	            }
	            if((e.Control==this.toolPane)||
	                (e.Control==this.sidePane)) {
	                if(this.suspendCount!=(e.Control as IVisualElement).GetSuspendCount()) {
	                    if(!(e.Control is IActivatable)) {
	                        throw new InvalidStateFault();
	                    }
	                }
	                if(this.suspendCount!=
	                   ((e.Control as IVisualElement).
	                             GetSuspendCount()-1)) {
	                    if(e.Control is IActivatable) {
	                        if((e.Control as IActivatable).IsActive()) {
	                            throw new InvalidStateFault();
	                        }
	                    }
	                }
	                if(this.suspendCount!=
	                   (e.Control as IVisualElement).
	                             GetSuspendCount()) {
	                    if(e.Control is IActivatable) {
	                        if(!(e.Control as IActivatable).IsActive()) {
	                            throw new InvalidStateFault();
	                        }
	                    }
	                }
	            }
	            else {
	                // Any ContentPane other than the two stored panes is rejected.
	                if(e.Control is ContentPane) {
	                    throw new InvalidStateFault();
	                }
	            }
	        }
	        else {
	            throw new InvalidStateFault();
	        }
	        return;

	    }
	    /// <summary>
	    /// Removing any child throws InvalidStateFault, and the base handler, which raises
	    /// ControlRemoved, is not called.
	    /// </summary>
	    protected sealed override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e) {
	        throw new InvalidStateFault();
	    }
	    /// <summary>
	    /// Relays out the children for the current mode on every size change, inside one
	    /// Select/Deselect pair. A width below CursorCatalog.N is first raised to N. That
	    /// assignment re-enters this method, which performs the layout, so the outer call only
	    /// deselects and returns.
	    /// </summary>
	    protected sealed override void OnSizeChanged(System.EventArgs e) {
	        base.OnSizeChanged(e);
	    	this.Select();
	    	
	    	if(this.GetTabIndex()<CursorCatalog.N) {
	    		this.SetBorderWidth(CursorCatalog.N);
	    		this.Deselect();
	    		return;
	    	}
	    	
	        // Expanded layout: the side pane is restored to width P, and on the right it is kept
	        // at W-(P+Q) as the width changes.
	        if(!this.fullscreen) {
	            if(!this.sidePaneCollapsed) {
	                if(this.sidePane!=null) {
	                    this.sidePane.SetBorderWidth(CursorCatalog.P);
	                    if(this.dockedRight) {
	                        this.sidePane.SetLocation(new
	                                   System.Drawing.Point(
	                                         this.GetTabIndex()-(CursorCatalog.P+CursorCatalog.Q),0));
	                    }
	                }
	                // Grips are repositioned only once at least one probe has been attached and
	                // innerGrip exists; the constructor creates all three grips together.
	                if(this.probes!=null) {
	                    if(this.dockedRight) {
	                        if(this.innerGrip!=null) {
	                            this.innerGrip.SetLocation(new
	                                       System.Drawing.Point(
	                                                this.GetTabIndex()-
	                                                (CursorCatalog.Q+CursorCatalog.P+CursorCatalog.R+CursorCatalog.T),
	                                                0));
	                            this.outerGrip.SetLocation(new
	                                       System.Drawing.Point(
	                                                this.GetTabIndex()-
	                                                (CursorCatalog.Q+CursorCatalog.T),0));
	                            this.edgeGrip.SetLocation(new
	                                       System.Drawing.Point(
	                                                0,0));
	                        }
	                    }
	                    else {
	                        if(this.innerGrip!=null) {
	                            this.innerGrip.SetLocation(new
	                                       System.Drawing.Point(
	                                             CursorCatalog.Q+CursorCatalog.P-CursorCatalog.T,0));
	                            this.outerGrip.SetLocation(new
	                                       System.Drawing.Point(
	                                            CursorCatalog.Q-CursorCatalog.T,0));
	                            this.edgeGrip.SetLocation(new
	                                       System.Drawing.Point(
	                                             this.GetTabIndex()-CursorCatalog.T,0));
	                        }
	                    }
	                }
	                // The tool pane takes width W-(P+Q+R). Its height follows the panel only while
	                // y1 reports true.
	                if(this.toolPane!=null) {
	                    this.toolPane.SetBorderWidth(this.GetTabIndex()-(CursorCatalog.P+CursorCatalog.Q+
	                                             CursorCatalog.R));
	                    if(this.toolPane.y1()) {
	                        this.toolPane.SetTabIndex(this.Height);
	                    }
	                    if(!this.dockedRight) {
	                        this.toolPane.SetLocation(new
	                                   System.Drawing.Point(
	                                         CursorCatalog.P+CursorCatalog.Q+CursorCatalog.R,0));
	                    }
	                }
	                // On the right, the collapse bar is kept flush with the new right edge.
	                if((this.collapseBar!=null)&&(this.dockedRight)) {
	                    this.collapseBar.SetLocation(new
	                               System.Drawing.Point(
	                                         this.GetTabIndex()-this.collapseBar.GetTabIndex(),0));
	                }
	            }
	            else {
	                // Collapsed: the tool pane takes W-Q and, on the left, sits at x=Q; on the
	                // right, the collapse bar stays flush right. Both panes exist here because
	                // only ToggleSidePane sets the collapsed flag.
	                this.toolPane.SetBorderWidth(this.GetTabIndex()-CursorCatalog.Q);
	                if(!this.dockedRight) {
	                    this.toolPane.SetLocation(new
	                               System.Drawing.Point(CursorCatalog.Q,0));
	                }
	                else {
	                    this.collapseBar.SetLocation(new
	                               System.Drawing.Point(
	                                         this.GetTabIndex()-this.collapseBar.GetTabIndex(),0));
	                }
	            }
	        }
	        else {
	            // In fullscreen the tool pane takes the full width, as ToggleFullscreen gives it.
	            this.toolPane.SetSize(new
	                       System.Drawing.Size(this.GetTabIndex(),
	                                     this.GetBorderWidth()));
	        }
	        // The collapse bar's height follows the panel in every mode.
	        if(this.collapseBar!=null) {
	            this.collapseBar.SetTabIndex(this.Height);
	        }
	        this.Deselect();
	        return;
	    }
	    /// <summary>
	    /// The press is copied before base.OnMouseDown so MouseDown handlers already see it.
	    /// </summary>
	    protected sealed override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
	        this.lastMouseDown=new
	                System.Windows.Forms.MouseEventArgs(e.Button,
	                                              e.Clicks,e.X,
	                                              e.Y,e.Delta);
	        base.OnMouseDown(e);
	    }
	    /// <summary>
	    /// Restores the no-press value after MouseUp handlers have run.
	    /// </summary>
	    protected sealed override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
	        base.OnMouseUp(e);
	        this.lastMouseDown=new
	                System.Windows.Forms.MouseEventArgs(
	                      System.Windows.Forms.MouseButtons.Left,
	                      1,-1,-1,0);
	    }
	    protected sealed override void OnClick(System.EventArgs e) {
	        base.OnClick(e);
	    }
	    protected sealed override void OnDoubleClick(System.EventArgs e) {
	        base.OnDoubleClick(e);
	    }
	    
	    /// <summary>
	    /// Nesting suspend counter. Only the first Select suspends layout, and each call is
	    /// forwarded to the side pane, every probe, the tool pane and the collapse bar, so
	    /// children's counters rise with the panel's. Every Select needs exactly one Deselect. This
	    /// hides Control.Select, so Select through a Control reference leaves the counter alone.
	    /// </summary>
	    public void Select() {
	        this.suspendCount++;
	        if(this.suspendCount==1) {
	            this.SuspendLayout();
	        }
	        if(this.sidePane!=null) {
	            this.sidePane.Select();
	        }
	        if(this.probes!=null) {
	            for(int i=0; i<this.probes.Length; i++) {
	                this.probes[i].Select();
	            }
	        }
	        if(this.toolPane!=null) {
	            this.toolPane.Select();
	        }
	        if(this.collapseBar!=null) {
	            this.collapseBar.Select();
	        }
	        return;
	    }
	    /// <summary>
	    /// Lowers the counter, throwing if it goes negative, and forwards to the same children in
	    /// the same order. At zero it resumes layout. It then invalidates once only if the panel is
	    /// shown and its parent IVisualElement is not itself suspended.
	    /// </summary>
	    public void Deselect() {
	        this.suspendCount--;
	        if(this.suspendCount<0) {
	            throw new InvalidStateFault();
	        }
	        if(this.sidePane!=null) {
	            this.sidePane.Deselect();
	        }
	        if(this.probes!=null) {
	            for(int i=0; i<this.probes.Length; i++) {
	                this.probes[i].Deselect();
	            }
	        }
	        if(this.toolPane!=null) {
	            this.toolPane.Deselect();
	        }
	        if(this.collapseBar!=null) {
	            this.collapseBar.Deselect();
	        }
	        if(this.suspendCount==0) {
	            this.ResumeLayout(true);
	            if((this.visibleState)&&
	               (this.IsShown())&&
	               (this.Parent!=null)&&
	               ((this.Parent as IVisualElement).GetSuspendCount()==0)) {
	               this.Invalidate();
	            }
	        }
	        return;
	    }
	    
	    public void Paint(System.Drawing.Graphics g,
	                                System.Drawing.Rectangle r) {
	        return;
	    }
	    /// <summary>
	    /// Attaches the given element as a child of this panel. The child's suspend counter is
	    /// first raised to the panel's count, plus one if the child is an active IActivatable, by
	    /// calling child.Select the missing number of times, and depth is matched the same way with
	    /// BringToFront. ContentPane and CollapseBar then become WinForms child controls, and
	    /// IPointProbe children are appended to probes. Any other type throws.
	    /// </summary>
	    public void SetParent (IVisualElement child) {
	        int difference=0;
	        int active=0;
	        IPointProbe[] previous=null;
	        if(child==null) {
	            throw new NullArgumentFault();
	        }
	        if(child is IActivatable) {
	            if((child as IActivatable).IsActive()) {
	                active=1;
	            }
	        }
	        // Example: with the panel at 2 and an active child at 1, the target is 3 and the child
	        // gets two Select calls. A child already at 4 would throw, because a counter is never
	        // lowered here.
	        if((this.suspendCount+active)!=child.GetSuspendCount()) {
	            difference=(this.suspendCount+active)-child.GetSuspendCount();
	            if(difference>0) {
	                for(int i=0; i<difference; i++) {
	                    child.Select();
	                }
	            }
	            else {
	                throw new InvalidStateFault();
	            }
	        }
	        // A child deeper than the panel throws; a shallower one gets BringToFront until the
	        // depths match.
	        if(this.depth!=child.GetDepth()) {
	            difference=this.depth-child.GetDepth();
	            if(difference>0) {
	                for(int i=0; i<difference; i++) {
	                    child.BringToFront();
	                }
	            }
	            else {
	                throw new InvalidStateFault();
	            }
	        }
	        // Controls.Add raises OnControlAdded, which checks the counters matched just above.
	        if(child is ContentPane) {
	            this.Controls.Add(child as System.Windows.Forms.Control);
	        }
	        else if(child is CollapseBar) {
	            this.Controls.Add(child as System.Windows.Forms.Control);
	        }
	        else if(child is IPointProbe) {
	            // The probe array is reallocated one slot larger on each attach, keeping earlier
	            // probes in order with the new one last.
	            if(this.probes==null) {
	                this.probes=new IPointProbe[1];
	                this.probes[0]=child as IPointProbe;
	            }
	            else {
	                previous=this.probes;
	                this.probes=
	                  new IPointProbe[previous.Length+1];
	                for(int i=0; i<previous.Length; i++) {
	                    this.probes[i]=previous[i];
	                }
	                previous=null;
	                this.probes[this.probes.Length-1]=child as IPointProbe;
	            }
	        }
	        else {
	            throw new InvalidStateFault();
	        }
	        return;
	    }
	    /// <summary>
	    /// Called by a registered probe to ask for a repaint. An empty probe list or an
	    /// unregistered probe throws, and nothing happens while the panel is suspended. Otherwise,
	    /// if the panel and its parent are shown and the parent is not suspended, it invalidates
	    /// the whole panel when whole is set, or only the probe's rectangle otherwise.
	    /// </summary>
	    public void HandleHover (IPointProbe control,bool whole) {
	        bool found=false;
	        if((this.probes==null)||
	           (this.probes.Length==0)) {
	            throw new InvalidStateFault();
	        }
	        for(int i=0; i<this.probes.Length; i++) {
	            if(this.probes[i]==control) {
	                found=true;
	                break;
	            }
	        }
	        if(!found) {
	            throw new InvalidStateFault();
	        }
	        if(this.suspendCount==0) {
	            if(!probeNotifySuppressed) {
	                if(whole) {
	                    NotifyProbeChanged();
	                }
	            }
	            if((this.visibleState)&&
	               (this.IsShown())&&
	               (this.Parent!=null)&&
	               ((this.Parent as IVisualElement).GetSuspendCount()==0)) {
	                // Horizontal overlap test. A probe at X=-30 that is 20 wide ends at -10 and is
	                // skipped; a probe at X=990 in a 1000-wide panel passes.
	                if((control.GetLocation().X+control.GetTabIndex())>0) {
	                    if(control.GetLocation().X<this.GetTabIndex()) {
	                        if(whole) {
	                            this.Invalidate();
	                        }
	                        else {
	                            this.Invalidate(new
	                                            System.Drawing.Rectangle(
	                                               control.GetLocation().X,
	                                               control.GetLocation().Y,
	                                               control.GetTabIndex(),
	                                               control.GetBorderWidth()));
	                        }
	                    }
	                }
	            }
	        }
	        return;
	    }
	    
	    /// <summary>
	    /// Paints only at zero suspend count with visibleState and Visible both set, and draws
	    /// nothing in fullscreen. The panel paints no background of its own. Under each pane
	    /// shorter than the panel it tiles backgroundTile, then asks each probe to paint into the
	    /// same clip.
	    /// </summary>
	    protected sealed override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
	        if((this.suspendCount==0) &&
	           (this.visibleState) &&
	           (this.IsShown())) {
	           if(!this.fullscreen) {
	               if(this.backgroundTile!=null) {
	                   // The strip starts at the pane's height and covers the rest of the panel at
	                   // the pane's x and width. A 450-high pane in a 600-high panel gets a
	                   // 150-high strip from y=450.
	                   if(this.Height!=this.sidePane.Height) {
	                       TextDrawingHelper.DrawTile(
	                           e.Graphics,
	                           e.ClipRectangle,
	                           this.backgroundTile,
	                           this.sidePane.GetLocation().X,
	                           this.sidePane.GetBorderWidth(),
	                           this.sidePane.GetTabIndex(),
	                           this.GetBorderWidth()-
	                             this.sidePane.GetBorderWidth());
	                   }
	                   if(this.Height!=this.toolPane.Height) {
	                       TextDrawingHelper.DrawTile(
	                           e.Graphics,
	                           e.ClipRectangle,
	                           this.backgroundTile,
	                           this.toolPane.GetLocation().X,
	                           this.toolPane.GetBorderWidth(),
	                           this.toolPane.GetTabIndex(),
	                           this.GetBorderWidth()-this.toolPane.GetBorderWidth());
	                   }
	               }
	               if(this.probes!=null) {
	                   for(int i=0; i<this.probes.Length; i++) {
	                       this.probes[i].Paint(
	                           e.Graphics,
	                           e.ClipRectangle);
	                   }
	               }
	           }
	        }
	        return;
	    }
	    /// <summary>
	    /// Left empty, so WinForms does not erase the background. With UserPaint and
	    /// AllPaintingInWmPaint set in the constructor, all drawing happens in OnPaint.
	    /// </summary>
	    protected sealed override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
	        return;
	    }
	    /// <summary>
	    /// Acts only on a real change. The old tile is freed with ddl before a new one is built
	    /// from the new colour, and the panel and grips are recoloured inside Select/Deselect so
	    /// one repaint follows.
	    /// </summary>
	    public void SetBackColor (System.Drawing.Color color) {
	        if(this.BackColor!=color) {
	            this.Select();
	            this.BackColor=color;
	            this.edgeGrip.SetBackColor(color);
	            this.outerGrip.SetBackColor(color);
	            this.innerGrip.SetBackColor(color);
	            TextDrawingHelper.ddl(this.backgroundTile);
	            this.backgroundTile=TextDrawingHelper.ddk(color);
	            this.Deselect();
	        }
	        return;
	    }
	    
	    public int GetSuspendCount() {
	        return this.suspendCount;
	    }
	    /// <summary>
	    /// Clears the O held-flag on the SplitPanel that contains element, so the next Ctrl+O
	    /// key-down runs its action again. For the four listed element types the search starts from
	    /// the control each one returns; any other element must itself be a Control.
	    /// </summary>
	    internal static void ReleaseKeyO (IVisualElement element) {
	        System.Windows.Forms.Control control=null;
	        SplitPanel panel=null;
	        if(element==null) {
	            throw new NullArgumentFault();
	        }
	        if(element is CommandButton) {
	            control=(element as CommandButton).Parent();
	        }
	        else if(element is ChildHolder) {
	            control=(element as ChildHolder).B();
	        }
	        else if(element is ChildPanel) {
	            control=(element as ChildPanel).R();
	        }
	        else if(element is ChildGroup) {
	            control=(element as ChildGroup).brw();
	        }
	        else if(element is SplitPanel) {
	            panel=element as SplitPanel;
	            panel.oDown=false;
	            return;
	        }
	        else {
	            control=element as System.Windows.Forms.Control;
	        }
	        // Only ancestors are checked, not the starting control itself; the loop stops at the
	        // first SplitPanel and does nothing if there is none.
	        while(control.Parent!=null) {
	            control=control.Parent;
	            if(control is SplitPanel) {
	                panel=control as SplitPanel;
	                panel.oDown=false;
	                break;
	            }
	        }
	        return;
	    }
	    /// <summary>
	    /// Same search as ReleaseKeyO, clearing the B flag.
	    /// </summary>
	    internal static void ReleaseKeyB (IVisualElement element) {
	        System.Windows.Forms.Control control=null;
	        SplitPanel panel=null;
	        if(element==null) {
	            throw new NullArgumentFault();
	        }
	        if(element is CommandButton) {
	            control=(element as CommandButton).Parent();
	        }
	        else if(element is ChildHolder) {
	            control=(element as ChildHolder).B();
	        }
	        else if(element is ChildPanel) {
	            control=(element as ChildPanel).R();
	        }
	        else if(element is ChildGroup) {
	            control=(element as ChildGroup).brw();
	        }
	        else if(element is SplitPanel) {
	            panel=element as SplitPanel;
	            panel.bDown=false;
	            return;
	        }
	        else {
	            control=element as System.Windows.Forms.Control;
	        }
	        while(control.Parent!=null) {
	            control=control.Parent;
	            if(control is SplitPanel) {
	                panel=control as SplitPanel;
	                panel.bDown=false;
	                break;
	            }
	        }
	        return;
	    }
	    /// <summary>
	    /// Same search as ReleaseKeyO, clearing the N flag.
	    /// </summary>
	    internal static void ReleaseKeyN (IVisualElement element) {
	        System.Windows.Forms.Control control=null;
	        SplitPanel panel=null;
	        if(element==null) {
	            throw new NullArgumentFault();
	        }
	        if(element is CommandButton) {
	            control=(element as CommandButton).Parent();
	        }
	        else if(element is ChildHolder) {
	            control=(element as ChildHolder).B();
	        }
	        else if(element is ChildPanel) {
	            control=(element as ChildPanel).R();
	        }
	        else if(element is ChildGroup) {
	            control=(element as ChildGroup).brw();
	        }
	        else if(element is SplitPanel) {
	            panel=element as SplitPanel;
	            panel.nDown=false;
	            return;
	        }
	        else {
	            control=element as System.Windows.Forms.Control;
	        }
	        while(control.Parent!=null) {
	            control=control.Parent;
	            if(control is SplitPanel) {
	                panel=control as SplitPanel;
	                panel.nDown=false;
	                break;
	            }
	        }
	        return;
	    }
	    /// <summary>
	    /// Keyboard entry point; both panes must exist. F8, F9, F10, F12 and Escape are matched on
	    /// KeyData, so they act only with no modifier held. Exactly Ctrl, with no Shift or Alt,
	    /// sends shortcuts to the tool pane, and exactly Alt drives item navigation. Each guarded
	    /// key acts only on its first key-down, and every recognised key is marked handled even
	    /// when its action is skipped.
	    /// </summary>
	    internal void HandleKeyDown (System.Windows.Forms.KeyEventArgs e) {
	        if((this.toolPane==null)||(this.sidePane==null)) {
	            throw new InvalidStateFault();
	        }
	        // F8 toggles fullscreen, Escape shows the pane on the current side, F9 collapses or
	        // expands, F10 swaps sides, and F12 steps CycleLayout.
	        if(e.KeyData==System.Windows.Forms.Keys.F8) {
	            if(!this.f8Down) {
	                this.f8Down=true;
	                this.ToggleFullscreen();
	            }
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.Escape) {
	            if(!this.escapeDown) {
	                this.escapeDown=true;
	                this.ToggleDockedPane();
	            }
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.F9) {
	            if(!this.f9Down) {
	                this.f9Down=true;
	                this.ToggleSidePane();
	            }
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.F10) {
	            if(!this.f10Down) {
	                this.f10Down=true;
	                this.SwapSides();
	            }
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.F12) {
	            if(!this.f12Down) {
	                this.f12Down=true;
	                this.CycleLayout();
	            }
	            e.Handled=true;
	        }
	        else if(e.Modifiers==System.Windows.Forms.Keys.Control) {
	            if(e.KeyCode==System.Windows.Forms.Keys.Home) {
	                if(!this.homeDown) {
	                    this.homeDown=true;
	                    // Each Ctrl shortcut tries toolPane.b1 with one or more values in the
	                    // listed order. The first value b1 accepts ends the handling; only when
	                    // all are refused is the key code passed to a1.
	                    if(this.toolPane.b1(1048576)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.Left) {
	                // Ctrl+Left and Ctrl+Right have no held flag, so every auto-repeat key-down is
	                // forwarded.
	                if(this.toolPane.b1(2097152)) {
	                    e.Handled=true;
	                    return;
	                }
	                this.toolPane.a1(e.KeyCode);
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.Right) {
	                if(this.toolPane.b1(4194304)) {
	                    e.Handled=true;
	                    return;
	                }
	                this.toolPane.a1(e.KeyCode);
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.End) {
	                if(!this.endDown) {
	                    this.endDown=true;
	                    if(this.toolPane.b1(8388608)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.A) {
	                if(!this.aDown) {
	                    this.aDown=true;
	                    if(this.toolPane.b1(8)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.B) {
	                if(!this.bDown) {
	                    this.bDown=true;
	                    if(this.toolPane.b1(65536)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.C) {
	                if(!this.cDown) {
	                    this.cDown=true;
	                    // Ctrl+C tries three values and stops at the first that b1 accepts.
	                    if(this.toolPane.b1(256)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(131072)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(262144)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.D) {
	                if(!this.dDown) {
	                    this.dDown=true;
	                    if(this.toolPane.b1(64)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.Delete) {
	                if(!this.deleteDown) {
	                    this.deleteDown=true;
	                    // Ctrl+Delete tries the same value as Ctrl+D but has its own held flag.
	                    if(this.toolPane.b1(64)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.E) {
	                if(!this.eDown) {
	                    this.eDown=true;
	                    if(this.toolPane.b1(4096)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.N) {
	                if(!this.nDown) {
	                    this.nDown=true;
	                    if(this.toolPane.b1(16384)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(2)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.O) {
	                if(!this.oDown) {
	                    this.oDown=true;
	                    if(this.toolPane.b1(32768)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(32)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.P) {
	                if(!this.pDown) {
	                    this.pDown=true;
	                    if(this.toolPane.b1(16)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(1024)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.R) {
	                if(!this.rDown) {
	                    this.rDown=true;
	                    if(this.toolPane.b1(4)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.S) {
	                if(!this.sDown) {
	                    this.sDown=true;
	                    if(this.toolPane.b1(512)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(2048)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(1)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.U) {
	                if(!this.uDown) {
	                    this.uDown=true;
	                    if(this.toolPane.b1(128)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    if(this.toolPane.b1(524288)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.V) {
	                if(!this.vDown) {
	                    this.vDown=true;
	                    // Ctrl+V tries 16, the same first value Ctrl+P tries.
	                    if(this.toolPane.b1(16)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.Y) {
	                if(!this.yDown) {
	                    this.yDown=true;
	                    if(this.toolPane.b1(8192)) {
	                        e.Handled=true;
	                        return;
	                    }
	                    this.toolPane.a1(e.KeyCode);
	                }
	                e.Handled=true;
	            }
	        }
	        else if(e.Modifiers==System.Windows.Forms.Keys.Alt) {
	            if(e.KeyCode==System.Windows.Forms.Keys.Enter) {
	                if(!this.enterDown) {
	                    this.enterDown=true;
	                    // Alt navigation is skipped in fullscreen, so the fullscreen throws in
	                    // ActivateCurrentItem and the Select*Item methods are never reached from
	                    // here.
	                    if(!this.fullscreen) {
	                        this.ActivateCurrentItem();
	                    }
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.Up) {
	                // Alt+Up and Alt+Down repeat with the key. Alt+Home and Alt+End share homeDown
	                // and endDown with their Ctrl forms.
	                if(!this.fullscreen) {
	                    this.SelectPreviousItem();
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.Down) {
	                if(!this.fullscreen) {
	                    this.SelectNextItem();
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.Home) {
	                if(!this.homeDown) {
	                    this.homeDown=true;
	                    if(!this.fullscreen) {
	                        this.SelectFirstItem();
	                    }
	                }
	                e.Handled=true;
	            }
	            else if(e.KeyCode==System.Windows.Forms.Keys.End) {
	                if(!this.endDown) {
	                    this.endDown=true;
	                    if(!this.fullscreen) {
	                        this.SelectLastItem();
	                    }
	                }
	                e.Handled=true;
	            }
	        }
	        return;
	    }
	    /// <summary>
	    /// Clears the held flag for each key. Letter and navigation keys are matched on KeyCode, so
	    /// their flag clears even when the modifier was released first. PageUp, PageDown, Left and
	    /// Right are only marked handled.
	    /// </summary>
	    internal void HandleKeyUp (System.Windows.Forms.KeyEventArgs e) {
	        if((this.toolPane==null)||(this.sidePane==null)) {
	            throw new InvalidStateFault();
	        }
	        if(e.KeyData==System.Windows.Forms.Keys.F8) {
	            this.f8Down=false;
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.Escape) {
	            this.escapeDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.F9) {
	            this.f9Down=false;
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.F10) {
	            this.f10Down=false;
	            e.Handled=true;
	        }
	        else if(e.KeyData==System.Windows.Forms.Keys.F12) {
	            this.f12Down=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.PageUp) {
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.PageDown) {
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.Home) {
	            this.homeDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.Left) {
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.Right) {
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.End) {
	            this.endDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.Enter) {
	            this.enterDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.A) {
	            this.aDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.B) {
	            this.bDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.C) {
	            this.cDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.D) {
	            this.dDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.Delete) {
	            this.deleteDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.E) {
	            this.eDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.N) {
	            this.nDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.O) {
	            this.oDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.P) {
	            this.pDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.R) {
	            this.rDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.S) {
	            this.sDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.U) {
	            this.uDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.V) {
	            this.vDown=false;
	            e.Handled=true;
	        }
	        else if(e.KeyCode==System.Windows.Forms.Keys.Y) {
	            this.yDown=false;
	            e.Handled=true;
	        }
	        return;
	    }
	    /// <summary>
	    /// Both report true in every state.
	    /// </summary>
	    public bool IsDragging () {
	        return true;
	    }
	    public bool IsEnabled () {
	        return true;
	    }
	    /// <summary>
	    /// Nesting counter like Select. The first call saves the cursor, switches currentCursor to
	    /// CursorCatalog.eaw and sends message 32 to the panel's own window so WndProc applies it.
	    /// Every call is forwarded to the side pane, probes, tool pane and collapse bar. This hides
	    /// Control.BringToFront and does not change z-order.
	    /// </summary>
	    public void BringToFront () {
	        this.depth++;
	        if(this.depth==1) {
	            this.savedCursor=this.currentCursor;
	            this.currentCursor=CursorCatalog.eaw;
	            if(this.Handle!=System.IntPtr.Zero) {
	                NativeMethods.SendMessageSafe(this.Handle,
	                       32,
	                       this.Handle,
	                       new System.IntPtr(1));
	            }
	        }
	        if(this.sidePane!=null) {
	            this.sidePane.BringToFront();
	        }
	        if(this.probes!=null) {
	            for(int i=0; i<this.probes.Length; i++) {
	                this.probes[i].BringToFront();
	            }
	        }
	        if(this.toolPane!=null) {
	            this.toolPane.BringToFront();
	        }
	        if(this.collapseBar!=null) {
	            this.collapseBar.BringToFront();
	        }
	        return;
	    }
	    /// <summary>
	    /// Undoes one BringToFront, throwing if depth goes below zero, and forwards to the same
	    /// children. At zero it restores the saved cursor and sends message 32 again.
	    /// </summary>
	    public void SendToBack () {
	        this.depth--;
	        if(this.depth<0) {
	            throw new InvalidStateFault();
	        }
	        if(this.sidePane!=null) {
	            this.sidePane.SendToBack();
	        }
	        if(this.probes!=null) {
	            for(int i=0; i<this.probes.Length; i++) {
	                this.probes[i].SendToBack();
	            }
	        }
	        if(this.toolPane!=null) {
	            this.toolPane.SendToBack();
	        }
	        if(this.collapseBar!=null) {
	            this.collapseBar.SendToBack();
	        }
	        if(this.depth==0) {
	            this.currentCursor=this.savedCursor;
	            if(this.Handle!=System.IntPtr.Zero) {
	                NativeMethods.SendMessageSafe(this.Handle,
	                       32,
	                       this.Handle,
	                       new System.IntPtr(1));
	            }
	        }
	        return;
	    }
	    /// <summary>
	    /// While the override cursor is active, it reports the saved cursor, so callers see the one
	    /// they set rather than the override.
	    /// </summary>
	    public System.Windows.Forms.Cursor GetCursor () {
	        if(this.currentCursor==CursorCatalog.eaw) {
	            return this.savedCursor;
	        }
	        return this.currentCursor;
	    }
	    /// <summary>
	    /// Rejects null and the override cursor itself. While the override is active, the new
	    /// cursor is only stored in savedCursor and appears when SendToBack brings depth back to
	    /// zero.
	    /// </summary>
	    public void SetCursor (System.Windows.Forms.Cursor cursor) {
	        if(cursor==null) {
	        	throw new NullArgumentFault();
	        }
	        if(cursor==CursorCatalog.eaw) {
	        	throw new NullArgumentFault();
	        }
	        if(this.currentCursor==CursorCatalog.eaw) {
	            this.savedCursor=cursor;
	            return;
	        }
	        this.currentCursor=cursor;
	        if(this.Handle!=System.IntPtr.Zero) {
	            NativeMethods.SendMessageSafe(this.Handle,
	                   32,
	                   this.Handle,
	                   new System.IntPtr(1));
	        }
	        return;
	    }
	    public int GetDepth () {
	        return this.depth;
	    }
	    /// <summary>
	    /// On message 32, copies currentCursor into Cursor before the base handling, so the cursor
	    /// set by BringToFront, SendToBack or SetCursor is the one applied. All other messages go
	    /// straight to the base.
	    /// </summary>
	    protected sealed override void WndProc(ref System.Windows.Forms.Message m) {
	        int message=m.Msg;
	        if(message==32) {
	            if(this.Cursor!=this.currentCursor) {
	                this.Cursor=this.currentCursor;
	            }
	            base.WndProc(ref m);
	        }
	        else {
	            base.WndProc(ref m);
	        }
	        return;
	    }
}
