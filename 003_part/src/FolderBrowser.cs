/*
 * Lets the user pick a folder and keeps the chosen path, holding only an existing directory or an
 * empty string. On Unix it uses the WinForms FolderBrowserDialog. Elsewhere it calls the shell
 * folder browser through ShowNativeDialog, whose callback resizes and centres the dialog, relabels
 * and moves the two buttons, hides Static and Edit children, preselects the stored path, and on
 * each selection change keeps the caret item in view. EnumChildCallback finds the child window
 * handles and rectangles, and BrowseCallback then uses them; ShowNativeDialog clears these fields
 * before each showing. The usual order is construct, ShowDialog2, then GetSelectedPath.
 */
using System;
using System.Drawing;

internal sealed class FolderBrowser
{
    /// <summary>
    /// The title must be non-null and non-empty. selectedPath must be non-null but may name a
    /// missing folder, in which case it is stored as empty.
    /// </summary>
    internal FolderBrowser(string title, string selectedPath)
    {
        if (title == null)
        {
            throw new InvalidArgumentException();
        }
        if (title == string.Empty)
        {
            throw new InvalidArgumentException();
        }
        if (selectedPath == null)
        {
            throw new InvalidArgumentException();
        }
        this.title = title;
        if (AppEnvironment.IsUnixPlatform)
        {
            this.dialog = new System.Windows.Forms.FolderBrowserDialog();
            this.dialog.Description = this.title;
        }
        else
        {
            // 520 bytes hold 260 two-byte characters, the MaxPathLength, for the display-name
            // buffer that the native dialog writes into.
            this.pathBuffer = BlockAllocator.AllocateStandardBytes(520, true);

            if (this.pathBuffer == null)
            {
                throw new AbortException();
            }
            // The flags are computed once here and then reused for every native showing.
            this.browseFlags = this.BuildBrowseFlags();
        }
        this.SetSelectedPath(selectedPath);
    }

    internal string GetSelectedPath()
    {
        return this.selectedPath;
    }

    /// <summary>
    /// A path is stored only if DirectoryExistsSafe accepts it. For example, "C:\\nope" with no
    /// such folder leaves selectedPath as string.Empty and throws nothing. Only null throws.
    /// </summary>
    internal void SetSelectedPath(string path)
    {
        if (path == null)
        {
            throw new InvalidArgumentException();
        }
        if (path == string.Empty)
        {
            this.selectedPath = string.Empty;
            return;
        }
        if (AppEnvironment.DirectoryExistsSafe(path))
        {
            this.selectedPath = path;
            return;
        }
        this.selectedPath = string.Empty;
    }
    /// <summary>
    /// Returns the shell task allocator, or null if SHGetMallocSafe reports a nonzero result. The
    /// caller must handle null.
    /// </summary>
    private static ShellNative.IMalloc GetShellAllocator()
    {
        ShellNative.IMalloc allocator = null;
        if (ShellNative.SHGetMallocSafe(out allocator) == 0)
        {
            return allocator;
        }
        return null;
    }

    /// <summary>
    /// ORs in BrowseIncludeFiles (16384) only when includeFiles is set, then 512 (UseNewUi) and 1
    /// (ReturnOnlyFileSystemDirs). With includeFiles false the result is 513.
    /// </summary>
    private int BuildBrowseFlags()
    {
        uint flags = 0u;
        if (this.includeFiles)
        {
            flags |= 16384u;
        }
        flags |= 512u;
        flags |= 1u;
        return (int)flags;
    }
    /// <summary>
    /// On Unix it shows the managed dialog and reads the path back only on OK. Elsewhere it runs
    /// the shell dialog owned by the primary form.
    /// </summary>
    internal System.Windows.Forms.DialogResult ShowDialog2()
    {
        System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Abort;
        if (AppEnvironment.IsUnixPlatform)
        {
            // The dialog is recreated if missing, so a showing works even if the constructor's
            // instance is gone.
            if (this.dialog == null)
            {
                this.dialog = new System.Windows.Forms.FolderBrowserDialog();
                this.dialog.Description = this.title;
            }
            this.dialog.SelectedPath = this.selectedPath;
            result = this.dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The returned path is passed through SetSelectedPath, so a folder that has
                // vanished becomes empty.
                this.SetSelectedPath(this.dialog.SelectedPath);
            }
            return result;
        }
        return this.ShowNativeDialog(ScreenFormBase.GetPrimaryForm().Handle);
    }

    /// <summary>
    /// Returns OK only when a folder was chosen and it maps to a file-system path. Every other
    /// outcome, including a thrown exception, gives Cancel. The item ID lists from the shell are
    /// freed in finally once the try block is reached.
    /// </summary>
    private unsafe System.Windows.Forms.DialogResult ShowNativeDialog(IntPtr ownerHandle)
    {
        IntPtr rootList = IntPtr.Zero;
        IntPtr owner = IntPtr.Zero;
        IntPtr resultList = IntPtr.Zero;
        ShellNative.IMalloc allocator = null;
        NativeMethods.BROWSEINFOW browseInfo;
        browseInfo = default(NativeMethods.BROWSEINFOW);
        // These handles are cleared so that EnumChildCallback, which fills the first empty button
        // slot, starts afresh for this dialog instance. Otherwise a second showing would find both
        // button slots taken and throw.
        this.dialogHandle = IntPtr.Zero;
        this.treeHandle = IntPtr.Zero;
        this.shellControlHandle = IntPtr.Zero;
        this.scrollBarHandle = IntPtr.Zero;
        this.okButtonHandle = IntPtr.Zero;
        this.cancelButtonHandle = IntPtr.Zero;
        if (ownerHandle != IntPtr.Zero)
        {
            owner = ownerHandle;
        }
        else
        {
            // With no owner passed in, the active window is used. If there is none, it returns
            // Cancel before any shell memory is taken.
            owner = NativeMethods.GetActiveWindowSafe();
            if (owner == IntPtr.Zero)
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }
        }
        // The integer value of rootFolder is used as the special-folder id for the root of the
        // tree. A failure here returns before the try, so there is nothing to free.
        if (ShellNative.SHGetSpecialFolderLocationSafe(owner, (int)this.rootFolder, out rootList) != 0)
        {
            return System.Windows.Forms.DialogResult.Cancel;
        }
        if (rootList == IntPtr.Zero)
        {
            return System.Windows.Forms.DialogResult.Cancel;
        }
        try
        {
            browseInfo.pidlRoot = rootList;
            browseInfo.hwndOwner = owner;
            // The shell writes the chosen item's display name into the pooled 520-byte buffer, not
            // into pathBuilder.
            browseInfo.pszDisplayName = (IntPtr)((void*)this.pathBuffer.baseAddress);
            // The title is left empty here because BrowseCallback sets the window text itself on
            // initialization.
            browseInfo.lpszTitle = string.Empty;
            browseInfo.ulFlags = this.browseFlags;
            // BrowseCallback runs while SHBrowseForFolderSafe blocks. It relies on this instance's
            // fields being set before the call.
            browseInfo.lpfn = new NativeMethods.BrowseCallbackProc(this.BrowseCallback);
            resultList = ShellNative.SHBrowseForFolderSafe(ref browseInfo);
            if (resultList == IntPtr.Zero)
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }
            // The builder is cleared so that no text from an earlier showing survives a partial
            // write.
            this.pathBuilder.Length = 0;
            // A result of 0 means the chosen item has no file-system path, so the choice is
            // treated as a cancel.
            if (ShellNative.SHGetPathFromIDListSafe(resultList, this.pathBuilder) == 0)
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }
            this.SetSelectedPath(this.pathBuilder.ToString());
            return System.Windows.Forms.DialogResult.OK;
        }
        catch (Exception)
        {
            return System.Windows.Forms.DialogResult.Cancel;
        }
        finally
        {
            try
            {
                // On Mono the ID lists are released through ItemListMemory. Elsewhere they go back
                // to the shell allocator, and they are not freed if no allocator could be
                // obtained. Errors while freeing are swallowed so they can't replace the return
                // value already chosen.
                if (AppEnvironment.IsMonoRuntime)
                {
                    ItemListMemory.Free(rootList);
                    if (resultList != IntPtr.Zero)
                    {
                        ItemListMemory.Free(resultList);
                    }
                }
                else
                {
                    allocator = GetShellAllocator();
                    if (allocator != null)
                    {
                        allocator.Free(rootList);
                    }
                    if (resultList != IntPtr.Zero && allocator != null)
                    {
                        allocator.Free(resultList);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Callback from the shell folder browser. Message 1 (MessageInitialized) lays out the dialog
    /// and preselects the path. Message 2 (MessageSelectionChanged) expands the new selection and,
    /// in some tree layouts, scrolls so the caret item sits near the middle of the view. It always
    /// returns 0.
    /// </summary>
    private int BrowseCallback(IntPtr hwnd, uint message, IntPtr lParam, IntPtr data)
    {
        IntPtr caretItem = IntPtr.Zero;
        IntPtr nextItem = IntPtr.Zero;
        IntPtr childOfPrevious = IntPtr.Zero;
        IntPtr childItem = IntPtr.Zero;
        IntPtr previousVisible = IntPtr.Zero;
        IntPtr childPrevious = IntPtr.Zero;
        IntPtr itemPrevious = IntPtr.Zero;
        IntPtr adjacentItem = IntPtr.Zero;
        IntPtr parentOfPrevious = IntPtr.Zero;
        IntPtr firstVisible = IntPtr.Zero;
        IntPtr rootItem = IntPtr.Zero;
        IntPtr walkItem = IntPtr.Zero;
        NativeMethods.SCROLLINFO scrollInfo;
        scrollInfo = default(NativeMethods.SCROLLINFO);
        NativeMethods.RECT dialogRect;
        dialogRect = default(NativeMethods.RECT);
        int width = 0;
        int height = 0;
        int itemCount = 0;
        int caretIndex = 0;
        int dialogWidth = 0;
        int dialogHeight = 0;
        int dialogLeft = 0;
        int dialogTop = 0;
        // Initialization runs once per dialog, and it must run before message 2 can use
        // treeHandle.
        if (message == 1u)
        {
            this.dialogHandle = hwnd;
            NativeMethods.SetWindowTextSafe(this.dialogHandle, this.title);
            Rectangle areaForWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // The size comes from the primary screen's working area. For a 1920x1040 area the
            // width is (int)(1920*0.55)=1056 and the height (int)(1040*0.75)=780. The left edge is
            // (1920-1056)>>1=432 and the top is (1040-780)>>1=130, which centres the dialog.
            dialogWidth = (int)((float)areaForWidth.Width * 0.55f);
            Rectangle areaForHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            dialogHeight = (int)((float)areaForHeight.Height * 0.75f);
            Rectangle areaForLeft = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            dialogLeft = areaForLeft.Width - dialogWidth >> 1;
            dialogTop = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - dialogHeight >> 1;
            // The same flag value 516 is used for every window move in this method.
            NativeMethods.SetWindowPosSafe(this.dialogHandle, IntPtr.Zero, dialogLeft, dialogTop, dialogWidth, dialogHeight, 516u);
            NativeMethods.GetClientRectSafe(this.dialogHandle, out dialogRect);
            // Enumeration must come before the button layout below. It fills the button handles
            // and their window rectangles, of which only the width and height are used.
            NativeMethods.EnumChildWindowsSafe(this.dialogHandle, new NativeMethods.EnumChildProc(this.EnumChildCallback), IntPtr.Zero);
            // Cancel is pinned 10 pixels from the bottom-right corner of the client area. For a
            // client rect right=1040, bottom=740 and a 75x23 button, it goes to left 955, top 707,
            // right 1030, bottom 730.
            width = this.cancelButtonRect.right - this.cancelButtonRect.left;
            height = this.cancelButtonRect.bottom - this.cancelButtonRect.top;
            this.cancelButtonRect.right = dialogRect.right - 10;
            this.cancelButtonRect.bottom = dialogRect.bottom - 10;
            this.cancelButtonRect.left = this.cancelButtonRect.right - width;
            this.cancelButtonRect.top = this.cancelButtonRect.bottom - height;
            NativeMethods.SetWindowPosSafe(this.cancelButtonHandle, IntPtr.Zero, this.cancelButtonRect.left, this.cancelButtonRect.top, width, height, 516u);
            // OK keeps its own size and sits 10 pixels left of cancel on the same bottom edge.
            // Continuing the example, it spans 870..945 horizontally with top 707.
            width = this.okButtonRect.right - this.okButtonRect.left;
            height = this.okButtonRect.bottom - this.okButtonRect.top;
            this.okButtonRect.right = this.cancelButtonRect.left - 10;
            this.okButtonRect.bottom = this.cancelButtonRect.bottom;
            this.okButtonRect.left = this.okButtonRect.right - width;
            this.okButtonRect.top = this.okButtonRect.bottom - height;
            NativeMethods.SetWindowPosSafe(this.okButtonHandle, IntPtr.Zero, this.okButtonRect.left, this.okButtonRect.top, width, height, 516u);
            // The tree fills the client area with a 10-pixel margin and ends 10 pixels above the
            // OK button. In the example it is placed at (10,10) with width 1020 and height
            // 707-0-20=687.
            NativeMethods.SetWindowPosSafe(this.treeHandle, IntPtr.Zero, dialogRect.left + 10, dialogRect.top + 10, dialogRect.right - dialogRect.left - 20, this.okButtonRect.top - dialogRect.top - 20, 516u);
            // The existing path is checked again because the folder may have gone since it was
            // stored. The path is first selected and then expanded, both passed as text with
            // wParam 1.
            if (this.selectedPath != string.Empty && AppEnvironment.DirectoryExistsSafe(this.selectedPath))
            {
                NativeMethods.SendMessageTextSafe(this.dialogHandle, FolderBrowser.MessageSetSelection, (IntPtr)1, this.selectedPath);
                NativeMethods.SendMessageTextSafe(this.dialogHandle, FolderBrowser.MessageSetExpanded, (IntPtr)1, this.selectedPath);
            }
            return 0;
        }
        // On a selection change, lParam carries the new selection, which is expanded first. The
        // tree checks that follow decide whether to stop, only ensure the caret is visible, or
        // fall through to the centring scroll below.
        if (message == 2u)
        {
            NativeMethods.SendMessageSafe(this.dialogHandle, FolderBrowser.MessageSetExpanded, (IntPtr)0, lParam);
            // If the tree has no caret item there is nothing to keep in view.
            caretItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)9, IntPtr.Zero);
            if (caretItem == IntPtr.Zero)
            {
                return 0;
            }
            childItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)4, caretItem);
            nextItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)1, caretItem);
            // The caret has a next sibling. The code checks whether that sibling's previous
            // visible item is the caret itself or one of the caret's descendants.
            if (nextItem != IntPtr.Zero)
            {
                previousVisible = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)7, nextItem);
                if (previousVisible != IntPtr.Zero)
                {
                    // If the caret is directly above its sibling, it returns unless the caret has
                    // a child and isn't already the first visible item, in which case it goes on
                    // to centre.
                    if (caretItem == previousVisible)
                    {
                        if (childItem != IntPtr.Zero)
                        {
                            firstVisible = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)5, IntPtr.Zero);
                            if (firstVisible == caretItem)
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        // If the item above the sibling is a direct child of the caret, the caret
                        // is expanded with visible children. Otherwise only EnsureVisible is sent
                        // on the caret.
                        parentOfPrevious = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)3, previousVisible);
                        if (parentOfPrevious == caretItem)
                        {
                            if (childItem != IntPtr.Zero)
                            {
                                childPrevious = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)7, childItem);
                                if (childPrevious != IntPtr.Zero)
                                {
                                    // For an expanded caret it centres only when the caret isn't
                                    // already the first visible item. When the last visible child
                                    // has no next sibling, this also requires that child to have a
                                    // child of its own.
                                    adjacentItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)1, previousVisible);
                                    if (adjacentItem != IntPtr.Zero)
                                    {
                                        firstVisible = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)5, IntPtr.Zero);
                                        if (firstVisible == caretItem)
                                        {
                                            return 0;
                                        }
                                    }
                                    else
                                    {
                                        childOfPrevious = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)4, previousVisible);
                                        if (childOfPrevious != IntPtr.Zero)
                                        {
                                            firstVisible = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)5, IntPtr.Zero);
                                            if (firstVisible == caretItem)
                                            {
                                                return 0;
                                            }
                                        }
                                        else
                                        {
                                            return 0;
                                        }
                                    }
                                }
                                else
                                {
                                    NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeEnsureVisible, (IntPtr)0, caretItem);
                                    return 0;
                                }
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeEnsureVisible, (IntPtr)0, caretItem);
                            return 0;
                        }
                    }
                }
                else
                {
                    NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeEnsureVisible, (IntPtr)0, caretItem);
                    return 0;
                }
            }
            else if (childItem != IntPtr.Zero)
            {
                // When there is no next sibling but the caret has a child, it centres only if that
                // child is shown directly below the caret and the caret isn't already first
                // visible. Otherwise it only ensures the caret is visible.
                childPrevious = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)7, childItem);
                if (childPrevious != IntPtr.Zero)
                {
                    if (caretItem == childPrevious)
                    {
                        firstVisible = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)5, IntPtr.Zero);
                        if (firstVisible == caretItem)
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeEnsureVisible, (IntPtr)0, caretItem);
                        return 0;
                    }
                }
                else
                {
                    NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeEnsureVisible, (IntPtr)0, caretItem);
                    return 0;
                }
            }
            else
            {
                // When the caret has neither a next sibling nor a child, it never centres: it
                // either returns at once or only ensures the caret is visible.
                itemPrevious = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)7, caretItem);
                if (itemPrevious != IntPtr.Zero)
                {
                    adjacentItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)6, itemPrevious);
                    if (adjacentItem != IntPtr.Zero)
                    {
                        return 0;
                    }
                    NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeEnsureVisible, (IntPtr)0, caretItem);
                    return 0;
                }
                return 0;
            }
            // The visible items are counted by walking NextVisible from the root's first child.
            // The step happens before the comparison, so the item after that first child gets
            // index 1. A caret that is the first child itself keeps caretIndex 0.
            rootItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)0, IntPtr.Zero);
            walkItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)4, rootItem);
            itemCount = 0;
            caretIndex = 0;
            while (walkItem != IntPtr.Zero)
            {
                walkItem = NativeMethods.SendMessageSafe(this.treeHandle, FolderBrowser.TreeGetNextItem, (IntPtr)6, walkItem);
                itemCount++;
                if (caretItem == walkItem)
                {
                    caretIndex = itemCount;
                }
            }
            scrollInfo = default(NativeMethods.SCROLLINFO);
            // 28 is the byte size of SCROLLINFO. Mask 7 asks for the range, the page and the
            // position, read from the vertical bar (1).
            scrollInfo.cbSize = 28u;
            scrollInfo.fMask = 7u;
            NativeMethods.GetScrollInfoSafe(this.treeHandle, 1, ref scrollInfo);
            // From here on, nPage holds half a page. It is used to skip carets that lie within
            // half a page of either end of the scroll range.
            scrollInfo.nPage >>= 1;
            // For example, with nMin 0, nMax 100 and a half page of 10, a caretIndex of 50
            // qualifies because 10 < 50 <= 90, while 5 or 95 would not.
            if (caretIndex > (int)(scrollInfo.nMin + (long)scrollInfo.nPage) && caretIndex <= (int)(scrollInfo.nMax - scrollInfo.nMin - (long)scrollInfo.nPage))
            {
                // nMax is reused as the target: the index that now sits at the middle of the view.
                // With nPos 20 and a half page of 10 the target is 30, so a caret at 50 is moved
                // with 20 line-down messages.
                scrollInfo.nMax = scrollInfo.nPos - scrollInfo.nMin + (int)scrollInfo.nPage;
                while (caretIndex < scrollInfo.nMax)
                {
                    // Each line-up or line-down scroll is posted, and a failed post is retried
                    // every 10 ms. Only the local caretIndex counts the steps; nothing is read
                    // back from the tree.
                    while (IntPtr.Zero == NativeMethods.PostMessageSafe(this.treeHandle, FolderBrowser.VerticalScrollMessage, (IntPtr)0, IntPtr.Zero))
                    {
                        ThreadYielder.Wait(10);
                    }
                    caretIndex++;
                }
                while (caretIndex > scrollInfo.nMax)
                {
                    while (IntPtr.Zero == NativeMethods.PostMessageSafe(this.treeHandle, FolderBrowser.VerticalScrollMessage, (IntPtr)1, IntPtr.Zero))
                    {
                        ThreadYielder.Wait(10);
                    }
                    caretIndex--;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Runs for each child of the dialog during initialization. It sorts the children by window
    /// class, records the handles and rectangles that BrowseCallback needs, and hides Static and
    /// Edit children. Non-button children always return true so enumeration continues.
    /// </summary>
    private bool EnumChildCallback(IntPtr childHandle, IntPtr data)
    {
        this.classNameBuilder.Length = 0;
        NativeMethods.GetClassNameSafe(childHandle, this.classNameBuilder, FolderBrowser.MaxPathLength);
        // The first Button found becomes OK and the second becomes cancel, so the enumeration
        // order decides which is which. The window rectangles read here are only used for their
        // width and height.
        if (this.classNameBuilder.ToString().CompareTo("Button") == 0)
        {
            if (this.okButtonHandle == IntPtr.Zero)
            {
                this.okButtonHandle = childHandle;
                NativeMethods.GetWindowRectSafe(this.okButtonHandle, out this.okButtonRect);
                NativeMethods.SetWindowTextSafe(this.okButtonHandle, "ok");
                return true;
            }
            if (this.cancelButtonHandle == IntPtr.Zero)
            {
                this.cancelButtonHandle = childHandle;
                NativeMethods.SetWindowTextSafe(this.cancelButtonHandle, "cancel");
                NativeMethods.GetWindowRectSafe(this.cancelButtonHandle, out this.cancelButtonRect);
                return true;
            }
            // A third button throws. This is only reachable if the handles weren't cleared, or if
            // the dialog has more than two buttons.
            throw new InvalidStateException();
        }
        else
        {
            // Static and Edit children are hidden (show command 0). The tree is later stretched
            // over the space they took.
            if (this.classNameBuilder.ToString().CompareTo("Static") == 0)
            {
                NativeMethods.ShowWindowSafe(childHandle, 0);
                return true;
            }
            if (this.classNameBuilder.ToString().CompareTo("SHBrowseForFolder ShellNameSpace Control") == 0)
            {
                this.shellControlHandle = childHandle;
                return true;
            }
            if (this.classNameBuilder.ToString().CompareTo("SysTreeView32") == 0)
            {
                this.treeHandle = childHandle;
                return true;
            }
            if (this.classNameBuilder.ToString().CompareTo("Edit") == 0)
            {
                NativeMethods.ShowWindowSafe(childHandle, 0);
                return true;
            }
            if (this.classNameBuilder.ToString().CompareTo("ScrollBar") == 0)
            {
                this.scrollBarHandle = childHandle;
                NativeMethods.GetWindowRectSafe(this.scrollBarHandle, out this.scrollBarRect);
                return true;
            }
            return true;
        }
    }

    /// <summary>
    /// The layout gaps and dialog flag values. Of the constants in this group, GapSmall and
    /// GapMedium share the same value of 10.
    /// </summary>
    public const int GapSmall = 10;
    public const int GapMedium = 10;
    public const int OffsetTop = -16;
    public const int NewUiFlag = 262144;
    public const int SkipSelectionFlag = 4;
    public const int ShowEditFlag = 512;
    public const int ValidateFlag = 32;
    public const int NoFlags = 0;
    private const int UserMessageBase = 1024;
    private const int MessageInitialized = 1;
    private const int MessageSelectionChanged = 2;
    /// <summary>
    /// These are the shell dialog messages sent in BrowseCallback: set the selection, and expand an
    /// item given as a path or ID list.
    /// </summary>
    private const int MessageSetSelection = 1127;
    private const int MessageSetExpanded = 1130;
    private const int ReturnOnlyFileSystemDirs = 1;
    private const int TreeViewFirst = 4352;
    private const int TreeCollapse = 1;
    private const int TreeExpand = 2;
    /// <summary>
    /// This is the tree-view message that returns a related item. Its wParam picks the relation
    /// from the Node constants below, for example 9 for the caret or 7 for the previous visible
    /// item.
    /// </summary>
    private const int TreeGetNextItem = 4362;
    private const int TreeExpandMessage = 4354;
    private const int TreeEnsureVisible = 4372;
    private const int NodeRoot = 0;
    private const int NodeNext = 1;
    private const int NodeParent = 3;
    private const int NodeChild = 4;
    private const int NodeFirstVisible = 5;
    private const int NodeNextVisible = 6;
    private const int NodePreviousVisible = 7;
    private const int NodeCaret = 9;
    private const int ScrollBarVertical = 1;
    private const int ScrollBarControl = 2;
    private const int ScrollInfoPosition = 4;
    private const int ScrollInfoRange = 1;
    private const int ScrollLineUp = 0;
    private const int ScrollLineDown = 1;
    /// <summary>
    /// The vertical-scroll message is posted with wParam ScrollLineUp (0) or ScrollLineDown (1) to
    /// move the tree by one line.
    /// </summary>
    private const int VerticalScrollMessage = 277;
    private const int MaxPathLength = 260;

    /// <summary>
    /// These bit values mirror the flags that BuildBrowseFlags ORs in as literals. The enum itself
    /// isn't used when the flags are built.
    /// </summary>
    private enum BrowseFlags
    {
        EditBox = 0x0010,
        Validate = 0x0020,
        NewDialogStyle = 0x0040,
        NoTranslateTargets = 0x0100,
        UseNewUi = 0x200,
        BrowseIncludeFiles = 16384
    }
    /// <summary>
    /// Type of rootFolder, whose integer value is used as the special-folder id of the browse root.
    /// </summary>
    private enum TreeCommand
    {
        Root = 0,
        Next = 4,
        Previous = 5,
        Parent = 6,
        Child = 8,
        FirstVisible = 9,
        NextVisible = 11,
        SelectedItem = 17,
        DropHighlight = 18,
        ItemHandle = 21,
        ItemLabel = 39,
        ItemRoot = 49
    }

    /// <summary>
    /// The dialog is used only on Unix, and pathBuffer only on the native path.
    /// </summary>
    private System.Windows.Forms.FolderBrowserDialog dialog;
    private FolderBrowser.TreeCommand rootFolder;
    private bool includeFiles;
    private int browseFlags;
    private PooledBlock pathBuffer;
    private string title = string.Empty;
    private string selectedPath = string.Empty;
    private System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder(260);
    private System.Text.StringBuilder classNameBuilder = new System.Text.StringBuilder(260);
    /// <summary>
    /// The window handles and rectangles are valid only while a native dialog is open. They are set
    /// by EnumChildCallback and cleared at the start of each ShowNativeDialog.
    /// </summary>
    private IntPtr dialogHandle = IntPtr.Zero;
    private IntPtr treeHandle = IntPtr.Zero;
    private IntPtr shellControlHandle = IntPtr.Zero;
    private IntPtr scrollBarHandle = IntPtr.Zero;
    private IntPtr okButtonHandle = IntPtr.Zero;
    private IntPtr cancelButtonHandle = IntPtr.Zero;
    private NativeMethods.RECT scrollBarRect = default(NativeMethods.RECT);
    /// <summary>
    /// The button rectangles first hold the window rectangles read during enumeration. They are
    /// then overwritten with the client-area positions computed in BrowseCallback.
    /// </summary>
    private NativeMethods.RECT okButtonRect = default(NativeMethods.RECT);
    private NativeMethods.RECT cancelButtonRect = default(NativeMethods.RECT);
}
