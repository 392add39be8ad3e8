/*
 * Shows a folder chooser and keeps the chosen folder in selectedPath, which only ever holds an
 * empty string or a directory that existed when it was checked. When
 * CursorCatalog.UseManagedDialogs is set, it wraps the WinForms FolderBrowserDialog. Otherwise it
 * calls the shell browse-for-folder API directly, with OnBrowseCallback as the callback. On the
 * initialized message, the callback resizes and centers the dialog and uses OnEnumChild to find
 * the child controls, hide some of them and lay out the rest. On each selection change, the
 * callback expands the selected item and may scroll the tree so the selection sits near the
 * middle. Handle and rectangle fields are shared between these callbacks and are reset at the
 * start of every native show.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
internal sealed class FolderPicker {
    public const int PaddingStep = 10;
    public const int PaddingOffset = 10;
    public const int NegativeSpacing = -16;
    public const int DialogStyleExtended = 262144;
    public const int BrowseFlagStatusText = 4;
    public const int BrowseFlagNewUi = 512;
    public const int BrowseFlagEditBox = 32;
    public const int BrowseFlagNone = 0;
    private const int WmUser = 1024;
    private const int BffmInitialized = 1;
    private const int BffmSelChanged = 2;
    private const int BffmSetSelection = 0x467;
    private const int BffmSetExpanded = 0x46a;
    private const int SelectionByPath = 1;
    private const int TvFirst = 0x1100;
    private const int TveCollapse = 1;
    private const int TveExpand = 2;
    private const int TvmGetNextItem = 0x110a;
    private const int TvmExpand = 0x1102;
    private const int TvmEnsureVisible = 0x1114;
    private const int TvgnRoot = 0;
    private const int TvgnNext = 1;
    private const int TvgnParent = 3;
    private const int TvgnChild = 4;
    private const int TvgnFirstVisible = 5;
    private const int TvgnNextVisible = 6;
    private const int TvgnPreviousVisible = 7;
    private const int TvgnCaret = 9;
    private const int SwpNoSize = 1;
    private const int SwpNoMove = 2;
    private const int SwpNoZOrder = 4;
    private const int SbVert = 0x1;
    private const int SbLineUp = 0;
    private const int SbLineDown = 1;
    private const int WmVScroll = 0x115;
    private const int MaxPath = 0x104;

    private System.Windows.Forms.FolderBrowserDialog folderDialog = null;
    private SpecialFolder rootFolder = SpecialFolder.Desktop;
    private String description = String.Empty;
    private String selectedPath = String.Empty;
    private bool hideNewFolderButton = false;
    /// <summary>
    /// ShowNativeDialog clears this buffer and GetPathFromIdList fills it with the path of the
    /// chosen item.
    /// </summary>
    private System.Text.StringBuilder pathBuffer = new System.Text.StringBuilder(260);
    /// <summary>
    /// OnEnumChild reuses this buffer for the class name of every child window, clearing it first
    /// each time.
    /// </summary>
    private System.Text.StringBuilder classNameBuffer = new System.Text.StringBuilder(260);
    /// <summary>
    /// Computed once by BuildBrowseFlags in the native branch of the constructor and passed
    /// unchanged into every BrowseInfo.
    /// </summary>
    private int browseFlags = 0;
    /// <summary>
    /// Rented only in the native branch and handed to the shell as the display-name output buffer;
    /// it is 520 bytes, twice the 260 used for the StringBuilders.
    /// </summary>
    private PooledBuffer displayNameBuffer = null;
    private IntPtr dialogHandle = IntPtr.Zero;
    private IntPtr treeHandle = IntPtr.Zero;
    private IntPtr nameSpaceHandle = IntPtr.Zero;
    private IntPtr scrollBarHandle = IntPtr.Zero;
    /// <summary>
    /// OnEnumChild sets these two button handles only while they are zero, so ShowNativeDialog must
    /// reset them before each show.
    /// </summary>
    private IntPtr okButtonHandle = IntPtr.Zero;
    private IntPtr cancelButtonHandle = IntPtr.Zero;
    private NativeMethods.NativeRect scrollBarRect = new NativeMethods.NativeRect();
    /// <summary>
    /// GetWindowRect first fills these rectangles in screen coordinates, and only the width and
    /// height are taken from that. OnBrowseCallback then overwrites them with positions in the
    /// dialog's client coordinates.
    /// </summary>
    private NativeMethods.NativeRect okButtonRect = new NativeMethods.NativeRect();
    private NativeMethods.NativeRect cancelButtonRect = new NativeMethods.NativeRect();
    private enum BrowseFlags {
        EditBox = 0x0010,
        Validate = 0x0020,
        NewDialogStyle = 0x0040,
        BrowseForComputer = 0x0100,
        BrowseForPrinter = 0x0200,
        NoNewFolderButton = 0x4000,
    }
    private enum SpecialFolder {
        Desktop = 0,
        Personal = 4,
        Favorites = 5,
        Startup = 6,
        Recent = 8,
        SendTo = 9,
        ProgramsCommon = 11,
        MyComputer = 17,
        NetworkNeighborhood = 18,
        Cookies = 21,
        ProgramFiles = 39,
        Fonts = 49
    }
    /// <summary>
    /// Throws NullArgumentFault for a null or empty description or a null initial path. The initial
    /// path goes through SetSelectedPath, so a folder that does not exist becomes an empty
    /// selection instead of an error.
    /// </summary>
    internal FolderPicker(String dialogDescription, String initialPath) {
        if(dialogDescription == null) {
            throw new NullArgumentFault();

        }
        if(dialogDescription == String.Empty) {
            throw new NullArgumentFault();

        }
        if(initialPath == null) {
            throw new NullArgumentFault();

        }
        this.description = dialogDescription;
        if(CursorCatalog.UseManagedDialogs) {
            this.folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.folderDialog.Description = this.description;
        } else {
            // A null rental is reported as DisposedFault. Flags are computed only here, so the
            // native path depends on this branch having run.
            this.displayNameBuffer = MemoryPool.RentBytes(520, true);
            if(this.displayNameBuffer == null) {
                throw new DisposedFault();

            }
            this.browseFlags = BuildBrowseFlags();
        }
        this.SetSelectedPath(initialPath);
    }
    internal String GetSelectedPath() {
        return this.selectedPath;
    }
    /// <summary>
    /// Null throws. An empty string, or a path that CursorCatalog.DirectoryExists rejects, both
    /// leave selectedPath empty, so callers cannot tell the two cases apart.
    /// </summary>
    internal void SetSelectedPath(String path) {
        if(path == null) {
            throw new NullArgumentFault();

        }
        if(path == String.Empty) {
            this.selectedPath = String.Empty;
            return;
        }
        if(CursorCatalog.DirectoryExists(path)) {
            this.selectedPath = path;
        } else {
            this.selectedPath = String.Empty;
        }
    }
    /// <summary>
    /// Returns null instead of throwing when GetMalloc reports a nonzero status.
    /// </summary>
    private static ShellApi.ShellMalloc GetShellMalloc() {
        ShellApi.ShellMalloc malloc = null;
        if(ShellApi.GetMalloc(out malloc) == 0) {
            return malloc;
        }
        return null;
    }
    /// <summary>
    /// Sets the bit from the enum value named BrowseForPrinter and bit 1, and adds
    /// NoNewFolderButton only when hideNewFolderButton is true.
    /// </summary>
    private int BuildBrowseFlags() {
        uint flags = 0x00000000;
        if(this.hideNewFolderButton) {
            flags |= (uint)BrowseFlags.NoNewFolderButton;
        }
        flags |= (uint)BrowseFlags.BrowseForPrinter;
        flags |= 1u;
        return (int)flags;
    }
    /// <summary>
    /// In the managed branch the dialog is created lazily and seeded with the current selection. An
    /// OK result still goes through SetSelectedPath, so a folder that has vanished is stored as
    /// empty while the method still returns OK.
    /// </summary>
    internal DialogResult ShowDialog2() {
        System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Abort;
        if(CursorCatalog.UseManagedDialogs) {
            if(this.folderDialog == null) {
                this.folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                this.folderDialog.Description = this.description;
            }
            this.folderDialog.SelectedPath = this.selectedPath;
            result = this.folderDialog.ShowDialog();
            if(result == System.Windows.Forms.DialogResult.OK) {
                this.SetSelectedPath(this.folderDialog.SelectedPath);
            }
            return result;
        }
        // The native branch always uses the main form's handle as owner.
        return this.ShowNativeDialog(BaseForm.GetMainForm().Handle);
    }
    private unsafe DialogResult ShowNativeDialog(System.IntPtr ownerHandle) {
        IntPtr rootPidl = IntPtr.Zero;
        IntPtr owner = IntPtr.Zero;
        IntPtr resultPidl = IntPtr.Zero;
        ShellApi.ShellMalloc malloc = null;
        NativeMethods.BrowseInfo browseInfo = new NativeMethods.BrowseInfo();
        // These resets are required. Without them, a second show would find both button handles
        // already set, and OnEnumChild would throw InvalidStateFault on the first button it meets.
        this.dialogHandle = IntPtr.Zero;
        this.treeHandle = IntPtr.Zero;
        nameSpaceHandle = IntPtr.Zero;
        scrollBarHandle = IntPtr.Zero;
        okButtonHandle = IntPtr.Zero;
        cancelButtonHandle = IntPtr.Zero;
        // If there is no owner handle and no active window, the method returns Cancel without
        // showing anything.
        if(ownerHandle != IntPtr.Zero) {
            owner = ownerHandle;
        } else {
            owner = NativeMethods.GetActiveWindow();
            if(owner == IntPtr.Zero) {
                return System.Windows.Forms.DialogResult.Cancel;
            }
        }
        // The root of the tree is the special folder in rootFolder (Desktop), passed as its
        // integer value. A nonzero status or a null item list ends the call with Cancel.
        if(ShellApi.GetSpecialFolderLocation(owner, (int)this.rootFolder, out rootPidl) != 0) {
            return System.Windows.Forms.DialogResult.Cancel;
        }
        if(rootPidl == IntPtr.Zero) {
            return System.Windows.Forms.DialogResult.Cancel;
        }
        try {
            browseInfo.Root = rootPidl;
            browseInfo.Owner = owner;
            browseInfo.DisplayName = (System.IntPtr)(void*)this.displayNameBuffer.dataPointer;
            browseInfo.Title = String.Empty;
            browseInfo.Flags = this.browseFlags;
            // Selection events from the shell come back through this delegate to OnBrowseCallback.
            browseInfo.Callback = new NativeMethods.BrowseCallbackProc(this.OnBrowseCallback);
            resultPidl = ShellApi.BrowseForFolder(ref browseInfo);
            // A zero item list is treated as the user cancelling.
            if(resultPidl == IntPtr.Zero) {
                return System.Windows.Forms.DialogResult.Cancel;
            }
            this.pathBuffer.Length = 0;
            if(ShellApi.GetPathFromIdList(resultPidl, this.pathBuffer) == 0) {
                return System.Windows.Forms.DialogResult.Cancel;
            }
            // OK is returned even when SetSelectedPath rejects the path and stores an empty
            // string.
            this.SetSelectedPath(this.pathBuffer.ToString());
            return System.Windows.Forms.DialogResult.OK;
        } catch(Exception) {
            return System.Windows.Forms.DialogResult.Cancel;
        } finally {
            // Both item lists are freed with whichever allocator CursorCatalog.UseTaskAllocator
            // selects. rootPidl is known to be nonzero here, but resultPidl may still be zero.
            // Failures during the release are swallowed so they cannot replace the result.
            try {
                if(CursorCatalog.UseTaskAllocator) {
                    HandleReleaser.Release(rootPidl);
                    if(resultPidl != IntPtr.Zero) {
                        HandleReleaser.Release(resultPidl);
                    }
                } else {
                    malloc = GetShellMalloc();
                    if(malloc != null) {
                        malloc.Free(rootPidl);
                    }
                    if(resultPidl != IntPtr.Zero && malloc != null) {
                        malloc.Free(resultPidl);
                    }
                }
            } catch(Exception) {
            }
        }
    }
    /// <summary>
    /// Handles the two messages the shell sends here, 1 (BffmInitialized) and 2 (BffmSelChanged),
    /// and always returns 0. Every other message does nothing.
    /// </summary>
    private int OnBrowseCallback(System.IntPtr windowHandle, uint message, System.IntPtr messageParam, System.IntPtr data) {
        System.IntPtr selectedItem = System.IntPtr.Zero;
        System.IntPtr nextSibling = System.IntPtr.Zero;
        System.IntPtr visibleBeforeNext = System.IntPtr.Zero;
        System.IntPtr firstChild = System.IntPtr.Zero;
        System.IntPtr visibleBeforeChild = System.IntPtr.Zero;
        System.IntPtr visibleBeforeSelected = System.IntPtr.Zero;
        System.IntPtr visibleAfter = System.IntPtr.Zero;
        System.IntPtr parentItem = System.IntPtr.Zero;
        System.IntPtr siblingItem = System.IntPtr.Zero;
        System.IntPtr childItem = System.IntPtr.Zero;
        System.IntPtr firstVisible = System.IntPtr.Zero;
        System.IntPtr rootItem = System.IntPtr.Zero;
        System.IntPtr currentItem = System.IntPtr.Zero;
        NativeMethods.ScrollInfo scrollInfo = new NativeMethods.ScrollInfo();
        NativeMethods.NativeRect clientRect = new NativeMethods.NativeRect();
        int width = 0;
        int height = 0;
        int itemCount = 0;
        int selectedIndex = 0;
        int dialogWidth = 0;
        int dialogHeight = 0;
        int dialogLeft = 0;
        int dialogTop = 0;
        if(message == 0x1) {
            this.dialogHandle = windowHandle;
            NativeMethods.SetWindowText(this.dialogHandle, this.description);
            // The dialog takes 55% of the primary screen's working-area width and 75% of its
            // height, and is centered. Subtraction binds tighter than the shift. For a 1920 by
            // 1040 area, this gives a width of 1056 and a height of 780, with left (1920-1056)>>1
            // = 432 and top (1040-780)>>1 = 130.
            dialogWidth = (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width * 0.55f);
            dialogHeight = (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 0.75f);
            dialogLeft = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - dialogWidth >> 1;
            dialogTop = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - dialogHeight >> 1;
            NativeMethods.SetWindowPos(this.dialogHandle, System.IntPtr.Zero, dialogLeft, dialogTop, dialogWidth, dialogHeight, 516u);
            NativeMethods.GetClientRect(this.dialogHandle, out clientRect);
            // Enumeration fills the handle and rectangle fields used by the layout below, so it
            // has to come before that layout.
            NativeMethods.EnumChildWindows(this.dialogHandle, new NativeMethods.EnumChildProc(this.OnEnumChild), System.IntPtr.Zero);
            width = this.cancelButtonRect.Right - this.cancelButtonRect.Left;
            height = this.cancelButtonRect.Bottom - this.cancelButtonRect.Top;
            // Cancel is pinned 10 pixels from the bottom-right client corner and keeps its size.
            // With a 1040 by 740 client area and a 75 by 23 button, it ends at right 1030, bottom
            // 730, left 955 and top 707.
            this.cancelButtonRect.Right = clientRect.Right - 10;
            this.cancelButtonRect.Bottom = clientRect.Bottom - 10;
            this.cancelButtonRect.Left = this.cancelButtonRect.Right - width;
            this.cancelButtonRect.Top = this.cancelButtonRect.Bottom - height;
            NativeMethods.SetWindowPos(this.cancelButtonHandle, System.IntPtr.Zero, this.cancelButtonRect.Left, this.cancelButtonRect.Top, width, height, 516u);
            width = this.okButtonRect.Right - this.okButtonRect.Left;
            height = this.okButtonRect.Bottom - this.okButtonRect.Top;
            // OK sits 10 pixels to the left of Cancel, on the same bottom edge, and keeps its own
            // size.
            this.okButtonRect.Right = this.cancelButtonRect.Left - 10;
            this.okButtonRect.Bottom = this.cancelButtonRect.Bottom;
            this.okButtonRect.Left = this.okButtonRect.Right - width;
            this.okButtonRect.Top = this.okButtonRect.Bottom - height;
            NativeMethods.SetWindowPos(this.okButtonHandle, System.IntPtr.Zero, this.okButtonRect.Left, this.okButtonRect.Top, width, height, 516u);
            // The tree fills the client area with 10-pixel margins and stops 10 pixels above the
            // top of the OK button.
            NativeMethods.SetWindowPos(this.treeHandle, System.IntPtr.Zero, clientRect.Left + 10, clientRect.Top + 10, clientRect.Right - clientRect.Left - 20, this.okButtonRect.Top - clientRect.Top - 20, 516u);
            if(this.selectedPath != String.Empty) {
                if(CursorCatalog.DirectoryExists(this.selectedPath)) {
                    // The stored path is checked again because the folder may have been removed
                    // since it was set. wParam 1 tells the dialog that lParam is a path string.
                    NativeMethods.SendMessageText(this.dialogHandle, BffmSetSelection, (System.IntPtr)1, this.selectedPath);
                    NativeMethods.SendMessageText(this.dialogHandle, BffmSetExpanded, (System.IntPtr)1, this.selectedPath);
                }
            }
            return 0;
        } else if(message == 2) {
            // Expands the newly selected item, given as an item list in messageParam (wParam 0),
            // and then reads the tree's caret item. All 0x110a queries below are TvmGetNextItem,
            // using the Tvgn codes declared above.
            NativeMethods.SendMessage(this.dialogHandle, BffmSetExpanded, (System.IntPtr)0, messageParam);
            selectedItem = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x9, System.IntPtr.Zero);
            if(selectedItem == IntPtr.Zero) {
                return 0;
            }
            // Each branch below either returns at once, or calls TvmEnsureVisible on the caret
            // item and returns. The only exception is the branches where the caret item has a
            // first child but is not the first visible row: they fall through to the centering
            // code after this block.
            firstChild = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x4, selectedItem);
            nextSibling = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x1, selectedItem);
            if(nextSibling != System.IntPtr.Zero) {
                visibleBeforeNext = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x7, nextSibling);
                if(visibleBeforeNext != System.IntPtr.Zero) {
                    // When the row before the next sibling is the selection itself, none of the
                    // selection's children are displayed between them.
                    if(selectedItem == visibleBeforeNext) {
                        if(firstChild != System.IntPtr.Zero) {
                            firstVisible = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x5, System.IntPtr.Zero);
                            if(firstVisible == selectedItem) {
                                return 0;
                            }
                        } else {
                            return 0;
                        }
                    } else {
                        // The parent of the row just above the next sibling shows whether that row
                        // is one of the selection's own displayed children.
                        parentItem = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x3, visibleBeforeNext);
                        if(parentItem == selectedItem) {
                            if(firstChild != System.IntPtr.Zero) {
                                visibleBeforeChild = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x7, firstChild);
                                if(visibleBeforeChild != System.IntPtr.Zero) {
                                    siblingItem = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x1, visibleBeforeNext);
                                    if(siblingItem != System.IntPtr.Zero) {
                                        firstVisible = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x5, System.IntPtr.Zero);
                                        if(firstVisible == selectedItem) {
                                            return 0;
                                        }
                                    } else {
                                        childItem = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x4, visibleBeforeNext);
                                        if(childItem != System.IntPtr.Zero) {
                                            firstVisible = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x5, System.IntPtr.Zero);
                                            if(firstVisible == selectedItem) {
                                                return 0;
                                            }
                                        } else {
                                            return 0;
                                        }
                                    }
                                } else {
                                    NativeMethods.SendMessage(this.treeHandle, TvmEnsureVisible, (System.IntPtr)0, selectedItem);
                                    return 0;
                                }
                            } else {
                                return 0;
                            }
                        } else {
                            NativeMethods.SendMessage(this.treeHandle, TvmEnsureVisible, (System.IntPtr)0, selectedItem);
                            return 0;
                        }
                    }
                } else {
                    NativeMethods.SendMessage(this.treeHandle, TvmEnsureVisible, (System.IntPtr)0, selectedItem);
                    return 0;
                }
            } else if(firstChild != System.IntPtr.Zero) {
                visibleBeforeChild = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x7, firstChild);
                if(visibleBeforeChild != System.IntPtr.Zero) {
                    if(selectedItem == visibleBeforeChild) {
                        firstVisible = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x5, System.IntPtr.Zero);
                        if(firstVisible == selectedItem) {
                            return 0;
                        }
                    } else {
                        NativeMethods.SendMessage(this.treeHandle, TvmEnsureVisible, (System.IntPtr)0, selectedItem);
                        return 0;
                    }
                } else {
                    NativeMethods.SendMessage(this.treeHandle, TvmEnsureVisible, (System.IntPtr)0, selectedItem);
                    return 0;
                }
            } else {
                // With neither a sibling nor a child, the method returns without scrolling
                // whenever a row above exists and the row after that one can be found.
                visibleBeforeSelected = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x7, selectedItem);
                if(visibleBeforeSelected != System.IntPtr.Zero) {
                    visibleAfter = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x6, visibleBeforeSelected);
                    if(visibleAfter != System.IntPtr.Zero) {
                        return 0;
                    }
                    NativeMethods.SendMessage(this.treeHandle, TvmEnsureVisible, (System.IntPtr)0, selectedItem);
                    return 0;
                }
                return 0;
            }
            // Walks visible rows from the root's first child. selectedIndex becomes the number of
            // steps taken to reach the caret item, so the row right after that first child gets
            // index 1. If the caret item is never reached, selectedIndex stays 0.
            rootItem = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x0, System.IntPtr.Zero);
            currentItem = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x4, rootItem);
            itemCount = 0;
            selectedIndex = 0;
            while(currentItem != System.IntPtr.Zero) {
                currentItem = NativeMethods.SendMessage(this.treeHandle, 0x110a, (System.IntPtr)0x6, currentItem);
                itemCount++;
                if(selectedItem == currentItem) {
                    selectedIndex = itemCount;
                }
            }
            scrollInfo = new NativeMethods.ScrollInfo();
            scrollInfo.Size = 28;
            scrollInfo.Mask = 7;
            NativeMethods.GetScrollInfo(this.treeHandle, 1, ref scrollInfo);
            // Halves the page so that the checks and the target below use half a screen of rows.
            scrollInfo.Page = scrollInfo.Page >> 1;
            // Scrolls only when the selection is more than half a page below Min and not past Max
            // minus Min minus half a page. The target row is Position minus Min plus half a page.
            // For example, with Min 0, Page 20, Max 100, Position 30 and selectedIndex 35, the
            // target is 40, and five line-up messages are posted.
            if(selectedIndex > scrollInfo.Min + scrollInfo.Page && selectedIndex <= scrollInfo.Max - scrollInfo.Min - scrollInfo.Page) {
                scrollInfo.Max = scrollInfo.Position - scrollInfo.Min + (int)scrollInfo.Page;
                while(selectedIndex < scrollInfo.Max) {
                    // Each WM_VSCROLL line step is posted, not sent, so it is handled after the
                    // callback returns. A failed post is retried every 10 milliseconds until it
                    // succeeds.
                    while(!(System.IntPtr.Zero != NativeMethods.PostMessage(this.treeHandle, 0x115, (System.IntPtr)0, (System.IntPtr)0))) {
                        MemoryPressure.Sleep(10);
                    }
                    selectedIndex++;
                }
                while(selectedIndex > scrollInfo.Max) {
                    // When the selection lies below the target, the same retry applies, using
                    // line-down steps.
                    while(!(System.IntPtr.Zero != NativeMethods.PostMessage(this.treeHandle, 0x115, (System.IntPtr)1, (System.IntPtr)0))) {
                        MemoryPressure.Sleep(10);
                    }
                    selectedIndex--;
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// Returns true to keep the enumeration going, except for a third Button, which throws
    /// InvalidStateFault. Buttons are assigned in the order they are found: the first becomes OK
    /// and the second Cancel, and their captions are rewritten.
    /// </summary>
    private bool OnEnumChild(System.IntPtr childHandle, System.IntPtr parameter) {
        this.classNameBuffer.Length = 0;
        NativeMethods.GetClassName(childHandle, this.classNameBuffer, MaxPath);
        if(this.classNameBuffer.ToString().CompareTo("Button") == 0) {
            if(this.okButtonHandle == System.IntPtr.Zero) {
                this.okButtonHandle = childHandle;
                NativeMethods.GetWindowRect(this.okButtonHandle, out this.okButtonRect);
                NativeMethods.SetWindowText(this.okButtonHandle, "ok");
                return true;
            } else if(this.cancelButtonHandle == System.IntPtr.Zero) {
                this.cancelButtonHandle = childHandle;
                NativeMethods.SetWindowText(this.cancelButtonHandle, "cancel");
                NativeMethods.GetWindowRect(this.cancelButtonHandle, out this.cancelButtonRect);
                return true;
            } else {
                throw new InvalidStateFault();
            }
        } else if(this.classNameBuffer.ToString().CompareTo("Static") == 0) {
            // Static labels and Edit boxes are hidden so the tree and the two buttons take up the
            // dialog.
            NativeMethods.ShowWindow(childHandle, 0);
            return true;
        } else if(this.classNameBuffer.ToString().CompareTo("SHBrowseForFolder ShellNameSpace Control") == 0) {
            // Stored for later use. The tree handle stored just below is the one that the
            // selection and scroll code relies on.
            this.nameSpaceHandle = childHandle;
            return true;
        } else if(this.classNameBuffer.ToString().CompareTo("SysTreeView32") == 0) {
            this.treeHandle = childHandle;
            return true;
        } else if(this.classNameBuffer.ToString().CompareTo("Edit") == 0) {
            NativeMethods.ShowWindow(childHandle, 0);
            return true;
        } else if(this.classNameBuffer.ToString().CompareTo("ScrollBar") == 0) {
            this.scrollBarHandle = childHandle;
            // The scroll bar's screen rectangle is captured along with its handle. Any other
            // window class is left unchanged.
            NativeMethods.GetWindowRect(this.scrollBarHandle, out this.scrollBarRect);
            return true;
        }
        return true;
    }
}
