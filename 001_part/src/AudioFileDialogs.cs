/*
 * Wraps the open and save file dialogs and two folder pickers that choose audio files and folders,
 * and remembers the last source and target folders between calls. Before each pick the code works
 * out where the dialog starts. The save dialog and the target picker use the target folder if it
 * still exists, else an existing source folder, else CursorCatalog.DefaultFolder. The open dialog
 * and the source picker use only the source folder or the default. A successful pick stores the
 * chosen folder, so the next dialog opens there and the Get methods return it. CollectAudioFiles
 * lists a folder's audio files using the same three-way filter numbering as the open dialog.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
internal sealed class AudioFileDialogs
{
    private OpenFileDialog openDialog = null;
    private FolderPicker sourceFolderPicker = null;
    private SaveFileDialog saveDialog = null;
    private FolderPicker targetFolderPicker = null;
    /// <summary>
    /// Last path returned by PickOpenFileByFilter; set back to empty when that dialog is cancelled.
    /// </summary>
    private string openFilePath = string.Empty;
    /// <summary>
    /// Folder that seeds the open dialog and the source picker. After a pick it ends with a
    /// backslash, but the constructor and SetSourceFolder store paths exactly as given.
    /// </summary>
    private string sourceFolder = string.Empty;
    private string saveFilePath = string.Empty;
    /// <summary>
    /// Starts empty. It is filled by a save or target pick, by SetTargetFolder, or on demand from
    /// sourceFolder by GetTargetFolder, PickSaveFile and PickTargetFolder.
    /// </summary>
    private string targetFolder = string.Empty;
    /// <summary>
    /// Counts PickSaveFile calls, cancelled ones included, and numbers the proposed file name.
    /// </summary>
    private int saveCounter = 0;
    // Internal methods...
    internal AudioFileDialogs()
    {
        this.openDialog = new OpenFileDialog();
        // RestoreDirectory is off and InitialDirectory is rewritten before each pick, so the
        // remembered folders decide where every dialog opens.
        this.openDialog.RestoreDirectory = false;
        this.openDialog.Filter = "all audio files (*.mp3,*.wav,*.wave)|*.mp3;*.wav;*.wave|mp3 files (*.mp3)|*.mp3|wave files (*.wav,*.wav)|*.wav;*.wave";
        // Index 1 is the combined filter. CollectAudioFiles and PickOpenFileByFilter use the same
        // numbering: 1 is all audio, 2 is mp3 only, 3 is wav and wave.
        this.openDialog.FilterIndex = 1;
        this.openDialog.InitialDirectory = CursorCatalog.DefaultFolder;
        this.openDialog.FileName = string.Empty;
        this.sourceFolderPicker = new FolderPicker("Source folder picker", string.Empty);
        this.sourceFolder = CursorCatalog.DefaultFolder;
        this.saveDialog = new SaveFileDialog();
        this.saveDialog.RestoreDirectory = false;
        // PickSaveFile asks about overwriting itself, after the .mp3 extension has been appended,
        // so the dialog's own prompt is turned off.
        this.saveDialog.OverwritePrompt = false;
        this.saveDialog.Filter = "mp3 files (*.mp3)|*.mp3";
        // There is one filter, so index 1 is set; PickSaveFile accepts only index 1 after the
        // dialog closes.
        this.saveDialog.FilterIndex = 1;
        this.saveDialog.InitialDirectory = CursorCatalog.DefaultFolder;
        this.saveDialog.FileName = string.Empty;
        this.targetFolderPicker = new FolderPicker("Target folder picker", string.Empty);
    }
    /// <summary>
    /// Passes the open dialog's current FilterIndex. WinForms updates that index to the filter the
    /// user last chose, so the listing follows the last open pick.
    /// </summary>
    internal string[] GetAudioFiles(bool _Option1, bool _Option2, bool _Option3)
    {
        return AudioFileDialogs.CollectAudioFiles(this.sourceFolder, this.openDialog.FilterIndex, _Option1, _Option2, _Option3);
    }
    /// <summary>
    /// Returns the matching files of _Folder, sorted with Array.Sort. The three flags are passed
    /// unchanged to every CursorCatalog.GetFiles call.
    /// </summary>
    internal static string[] CollectAudioFiles(string _Folder, int _FilterIndex, bool _Option1, bool _Option2, bool _Option3)
    {
        string[] _mp3Files = null;
        string[] _waveFiles = null;
        string[] _wavFiles = null;
        string[] _Files = null;
        int _wavFilesCount = 0;
        int _waveFilesCount = 0;
        int _mp3FilesCount = 0;
        int _FilesCount = 0;
        int _Index_1 = 0;
        // An index outside 1 to 3, or a null or empty folder, throws before any file lookup.
        if ((_FilterIndex < 1) || (_FilterIndex > 3)) throw new NullArgumentFault();
        if (_Folder == null || _Folder == string.Empty) throw new NullArgumentFault();
        _Index_1 = (_FilterIndex - 1);
        switch (_Index_1)
        {
            // All audio: the mp3, .wave and .wav lists are packed into one array in that order.
            // _Files holds the mp3 list here, and _mp3Files becomes the combined result. With 2
            // mp3, 1 .wave and 3 .wav files the array has 6 slots: mp3 at 0 to 1, .wave at 2 and
            // .wav at 3 to 5.
            case 0:
                _Files = CursorCatalog.GetFiles(_Folder, ".mp3", _Option1, _Option2, _Option3);
                _mp3FilesCount = _Files.Length;
                _waveFiles = CursorCatalog.GetFiles(_Folder, ".wave", _Option1, _Option2, _Option3);
                _waveFilesCount = _waveFiles.Length;
                _wavFiles = CursorCatalog.GetFiles(_Folder, ".wav", _Option1, _Option2, _Option3);
                _wavFilesCount = _wavFiles.Length;
                _FilesCount = (_mp3FilesCount + _wavFilesCount + _waveFilesCount);
                _mp3Files = new string[_FilesCount];
                // Empty lists are skipped, so a folder with no matches yields a zero-length array
                // rather than null.
                if (_mp3FilesCount > 0)
                {
                    _Files.CopyTo(_mp3Files, 0);
                    _Files = null;
                }
                if (_waveFilesCount > 0)
                {
                    _waveFiles.CopyTo(_mp3Files, _mp3FilesCount);
                    _waveFiles = null;
                }
                if (_wavFilesCount > 0)
                {
                    _wavFiles.CopyTo(_mp3Files, (_mp3FilesCount + _waveFilesCount));
                    _wavFiles = null;
                }
                break;
            case 1:
                // Mp3 only: the GetFiles result itself is sorted and returned.
                _mp3Files = CursorCatalog.GetFiles(_Folder, ".mp3", _Option1, _Option2, _Option3);
                _FilesCount = _mp3Files.Length;
                break;
            case 2:
                // .wav and .wave: the .wave entries come first, then the .wav entries at offset
                // _waveFilesCount.
                _waveFiles = CursorCatalog.GetFiles(_Folder, ".wave", _Option1, _Option2, _Option3);
                _waveFilesCount = _waveFiles.Length;
                _wavFiles = CursorCatalog.GetFiles(_Folder, ".wav", _Option1, _Option2, _Option3);
                _wavFilesCount = _wavFiles.Length;
                _FilesCount = (_wavFilesCount + _waveFilesCount);
                _mp3Files = new string[_FilesCount];
                if (_waveFilesCount > 0)
                {
                    _waveFiles.CopyTo(_mp3Files, 0);
                    _waveFiles = null;
                }
                if (_wavFilesCount > 0)
                {
                    _wavFiles.CopyTo(_mp3Files, _waveFilesCount);
                    _wavFiles = null;
                }
                break;
            default:
                throw new InvalidStateFault();
        }
        // Sorting makes the returned order independent of the order in which the lists were
        // packed.
        Array.Sort(_mp3Files);
        return _mp3Files;
    }
    /// <summary>
    /// Makes sure the folder part of a file path exists, creating it if needed. The path is cut
    /// just after its last separator, so "C:/music/out.mp3" becomes "C:\music\". A path with no
    /// separator returns false, and any failure while checking or creating returns false instead of
    /// throwing.
    /// </summary>
    internal static bool EnsureDirectory(string _Path)
    {
        DirectoryInfo _DI = null;
        string _Temp = string.Empty;
        if (_Path == null || _Path == string.Empty) return false;
        // Forward slashes become backslashes, so LastIndexOf finds either kind of separator.
        _Temp = _Path.Replace("/", "\\");
        if (_Temp.LastIndexOf("\\") == -1) return false;
        _Temp = _Temp.Substring(0, (_Temp.LastIndexOf("\\") + 1));
        try
        {
            if (CursorCatalog.FolderExists(_Temp) == true)
            {
                _Temp = null;
                return true;
            }
            // CreateDirectory also creates any missing parent folders.
            _DI = Directory.CreateDirectory(_Temp);
            if (_DI == null) return false;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// Shows the save dialog until the user accepts a name or cancels, and returns the chosen path,
    /// or empty on cancel. It starts in the target folder if that still exists, and a missing
    /// target is cleared. Otherwise it starts in an existing source folder, which then also becomes
    /// the target, or else in the default folder.
    /// </summary>
    internal string PickSaveFile()
    {
        DialogResult _Result = DialogResult.None;
        string _FilePath = string.Empty;
        if (this.targetFolder == null || this.targetFolder == string.Empty)
        {
            if (this.sourceFolder == null || this.sourceFolder == string.Empty)
            {
                this.saveDialog.InitialDirectory = CursorCatalog.DefaultFolder;
            }
            else
            {
                if (CursorCatalog.FolderExists(this.sourceFolder) == true)
                {
                    this.targetFolder = this.sourceFolder;
                    this.saveDialog.InitialDirectory = this.sourceFolder;
                }
                else
                {
                    this.targetFolder = string.Empty;
                    this.saveDialog.InitialDirectory = CursorCatalog.DefaultFolder;
                }
            }
        }
        else
        {
            if (CursorCatalog.FolderExists(this.targetFolder) == true)
            {
                this.saveDialog.InitialDirectory = this.targetFolder;
            }
            else
            {
                this.targetFolder = string.Empty;
                this.saveDialog.InitialDirectory = CursorCatalog.DefaultFolder;
            }
        }
        // The counter rises on every call, cancelled or not. The first proposal is audio_mp3_0001
        // and the twelfth is audio_mp3_0012; PadLeft only widens, so 12345 stays five digits.
        this.saveCounter++;
        this.saveDialog.FileName = ("audio_mp3_" + (saveCounter.ToString()).PadLeft(4, '0'));
        // The dialog reopens after a declined overwrite and after any result other than OK or
        // Cancel.
        while (true)
        {
            _Result = this.saveDialog.ShowDialog();
            if (_Result == DialogResult.OK)
            {
                _FilePath = this.saveDialog.FileName;
                switch (this.saveDialog.FilterIndex)
                {
                    case 0:
                        throw new InvalidStateFault();
                    case 1:
                        // Adds .mp3 unless the name already ends with it in any letter case:
                        // "song" becomes "song.mp3", while "song.MP3" is kept.
                        if (!(_FilePath.Length > 4 && _FilePath.Substring(_FilePath.Length - 4, 4).ToLower() == ".mp3"))
                        {
                            _FilePath = _FilePath + (".mp3");
                        }
                        break;
                    default:
                        throw new InvalidStateFault();
                }
                // The existence check runs on the final name with its extension, which the dialog
                // itself never saw.
                if (File.Exists(_FilePath) == true)
                {
                    _Result = MessageBox.Show("The choosen file already exists. Are you sure you want to overwrite it ?", "Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    // Any answer but Yes returns to the dialog instead of ending the save.
                    if (_Result != DialogResult.Yes) continue;
                    this.saveFilePath = _FilePath;
                    // The target folder becomes the file's folder with a trailing backslash, so
                    // "D:\out\a.mp3" gives "D:\out\". The index taken from the normalized copy
                    // fits the original string, because Replace keeps its length.
                    this.targetFolder = this.saveFilePath.Substring(0, this.saveFilePath.Replace('/', '\\').LastIndexOf('\\')) + ("\\");
                    return this.saveFilePath;
                }
                else
                {
                    this.saveFilePath = _FilePath;
                    this.targetFolder = this.saveFilePath.Substring(0, this.saveFilePath.Replace('/', '\\').LastIndexOf('\\')) + ("\\");
                    return this.saveFilePath;
                }
            }
            if (_Result == DialogResult.Cancel)
            {
                break;
            }
        }
        // Cancel clears saveFilePath but leaves the remembered target folder in place.
        this.saveFilePath = string.Empty;
        return this.saveFilePath;
    }
    internal string PickOpenFile()
    {
        // Reuses the filter index the dialog holds, which is the one the user last picked or the
        // one PickOpenFileByFilter last set.
        return PickOpenFileByFilter(this.openDialog.FilterIndex);
    }
    /// <summary>
    /// Shows the open dialog with the given filter (1 to 3, otherwise it throws) until the user
    /// picks an existing audio file or cancels, and returns the path or empty. The dialog starts in
    /// the source folder if that exists; a missing source folder is cleared and the default folder
    /// is used.
    /// </summary>
    internal string PickOpenFileByFilter(int _FilterIndex)
    {
        DialogResult _Result = DialogResult.None;
        string _FilePath = string.Empty;
        if ((_FilterIndex < 1) || (_FilterIndex > 3)) throw new NullArgumentFault();
        this.openDialog.FilterIndex = _FilterIndex;
        if (this.sourceFolder == null || this.sourceFolder == string.Empty)
        {
            this.openDialog.InitialDirectory = CursorCatalog.DefaultFolder;
        }
        else
        {
            if (CursorCatalog.FolderExists(this.sourceFolder) == true)
            {
                this.openDialog.InitialDirectory = this.sourceFolder;
            }
            else
            {
                this.sourceFolder = string.Empty;
                this.openDialog.InitialDirectory = CursorCatalog.DefaultFolder;
            }
        }
        // Clears the previous file name, so every call starts with an empty name box.
        this.openDialog.FileName = string.Empty;
        while (true)
        {
            _Result = this.openDialog.ShowDialog();
            if (_Result == DialogResult.OK)
            {
                _FilePath = this.openDialog.FileName;
                if (File.Exists(_FilePath) == true)
                {
                    // The extension check ignores letter case and the filter that was shown, so
                    // any .mp3, .wave or .wav file passes. A failed check shows an error and
                    // reopens the dialog.
                    if ((_FilePath.Length > 4 && _FilePath.Substring(_FilePath.Length - 4, 4).ToLower() == ".mp3") || (_FilePath.Length > 5 && _FilePath.Substring(_FilePath.Length - 5, 5).ToLower() == ".wave") || (_FilePath.Length > 4 && _FilePath.Substring(_FilePath.Length - 4, 4).ToLower() == ".wav"))
                    {
                        this.openFilePath = _FilePath;
                        // A successful pick moves the source folder to the file's folder, with a
                        // trailing backslash.
                        this.sourceFolder = this.openFilePath.Substring(0, this.openFilePath.Replace('/', '\\').LastIndexOf('\\')) + ("\\");
                        return this.openFilePath;
                    }
                    else
                    {
                        MessageBox.Show("There was a problem selecting the file to open, as the selected extension does not correspond to one of the accepted ones!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("There was a problem selecting the file to open, as it does not exist!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (_Result == DialogResult.Cancel)
            {
                break;
            }
        }
        this.openFilePath = string.Empty;
        return this.openFilePath;
    }
    /// <summary>
    /// Shows the source folder picker until the user picks an existing folder or cancels. Unlike
    /// PickOpenFileByFilter, a source folder that no longer exists is replaced by the default
    /// folder rather than cleared. Cancel returns empty and keeps sourceFolder.
    /// </summary>
    internal string PickSourceFolder()
    {
        DialogResult _Result = DialogResult.None;
        if (this.sourceFolder == null || this.sourceFolder == string.Empty)
        {
            this.sourceFolderPicker.SetSelectedPath(CursorCatalog.DefaultFolder);
        }
        else
        {
            if (CursorCatalog.FolderExists(this.sourceFolder) == true)
            {
                this.sourceFolderPicker.SetSelectedPath(this.sourceFolder);
            }
            else
            {
                this.sourceFolder = CursorCatalog.DefaultFolder;
                this.sourceFolderPicker.SetSelectedPath(CursorCatalog.DefaultFolder);
            }
        }
        while (true)
        {
            _Result = this.sourceFolderPicker.ShowDialog2();
            if (_Result == DialogResult.OK)
            {
                if (CursorCatalog.FolderExists(this.sourceFolderPicker.GetSelectedPath()) == true)
                {
                    this.sourceFolder = this.sourceFolderPicker.GetSelectedPath();
                    // A backslash is appended unless the path already ends with a separator, so
                    // "D:\music" becomes "D:\music\".
                    if (this.sourceFolder.Replace('/', '\\').EndsWith("\\") == false)
                    {
                        this.sourceFolder = this.sourceFolder + ("\\");
                    }
                    return this.sourceFolder;
                }
                else
                {
                    MessageBox.Show("There was a problem selecting the source folder, as the selected one does not exist!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (_Result == DialogResult.Cancel)
            {
                break;
            }
        }
        return string.Empty;
    }
    internal void SetSourceFolder(string _Path)
    {
        // A missing folder is ignored without error. The path is stored as given, with no trailing
        // backslash added as the pickers do.
        if (_Path == null || _Path == string.Empty) throw new NullArgumentFault();
        if (CursorCatalog.FolderExists(_Path) == true) this.sourceFolder = _Path;
    }
    internal void SetTargetFolder(string _Path)
    {
        // Same rules as SetSourceFolder, applied to the target folder.
        if (_Path == null || _Path == string.Empty) throw new NullArgumentFault();
        if (CursorCatalog.FolderExists(_Path) == true) this.targetFolder = _Path;
    }
    /// <summary>
    /// Returns the target folder. An empty target is filled from the source folder if that exists,
    /// else from the default folder, and the choice is stored, so later calls return it unchanged.
    /// A non-empty target is returned without checking that it still exists.
    /// </summary>
    internal string GetTargetFolder()
    {
        if (this.targetFolder == null || this.targetFolder == string.Empty)
        {
            if (this.sourceFolder == null || this.sourceFolder == string.Empty)
            {
                this.targetFolder = CursorCatalog.DefaultFolder;
            }
            else
            {
                if (CursorCatalog.FolderExists(this.sourceFolder) == true)
                {
                    this.targetFolder = this.sourceFolder;
                }
                else
                {
                    this.targetFolder = CursorCatalog.DefaultFolder;
                }
            }
        }
        return this.targetFolder;
    }
    /// <summary>
    /// Mirror of GetTargetFolder: an empty source folder is filled from an existing target folder,
    /// else from the default folder.
    /// </summary>
    internal string GetSourceFolder()
    {
        if (this.sourceFolder == null || this.sourceFolder == string.Empty)
        {
            if (this.targetFolder == null || this.targetFolder == string.Empty)
            {
                this.sourceFolder = CursorCatalog.DefaultFolder;
            }
            else
            {
                if (CursorCatalog.FolderExists(this.targetFolder) == true)
                {
                    this.sourceFolder = this.targetFolder;
                }
                else
                {
                    this.sourceFolder = CursorCatalog.DefaultFolder;
                }
            }
        }
        return this.sourceFolder;
    }
    /// <summary>
    /// Picks the starting folder as PickSaveFile does: the target, then an existing source, then
    /// the default. It loops until an existing folder is chosen or the user cancels. The chosen
    /// folder gets a trailing backslash and becomes the target folder; cancel returns empty.
    /// </summary>
    internal string PickTargetFolder()
    {
        DialogResult _Result = DialogResult.None;
        if (this.targetFolder == null || this.targetFolder == string.Empty)
        {
            if (this.sourceFolder == null || this.sourceFolder == string.Empty)
            {
                this.targetFolderPicker.SetSelectedPath(CursorCatalog.DefaultFolder);
            }
            else
            {
                if (CursorCatalog.FolderExists(this.sourceFolder) == true)
                {
                    this.targetFolder = this.sourceFolder;
                    this.targetFolderPicker.SetSelectedPath(this.sourceFolder);
                }
                else
                {
                    this.targetFolder = string.Empty;
                    this.targetFolderPicker.SetSelectedPath(CursorCatalog.DefaultFolder);
                }
            }
        }
        else
        {
            if (CursorCatalog.FolderExists(this.targetFolder) == true)
            {
                this.targetFolderPicker.SetSelectedPath(this.targetFolder);
            }
            else
            {
                this.targetFolder = string.Empty;
                this.targetFolderPicker.SetSelectedPath(CursorCatalog.DefaultFolder);
            }
        }
        while (true)
        {
            _Result = this.targetFolderPicker.ShowDialog2();
            if (_Result == DialogResult.OK)
            {
                if (CursorCatalog.FolderExists(this.targetFolderPicker.GetSelectedPath()) == true)
                {
                    this.targetFolder = this.targetFolderPicker.GetSelectedPath();
                    if (this.targetFolder.Replace('/', '\\').EndsWith("\\") == false)
                    {
                        this.targetFolder = this.targetFolder + ("\\");
                    }
                    return this.targetFolder;
                }
                else
                {
                    MessageBox.Show("There was a problem selecting the target folder, as the selected one does not exist!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (_Result == DialogResult.Cancel)
            {
                break;
            }
        }
        return string.Empty;
    }
}
