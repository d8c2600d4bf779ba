/*
 * Declares one process-wide set of routed commands as static fields, and a static constructor that
 * gives some of them default keyboard gestures. Field initializers run before the static
 * constructor body, so every command object exists by the time its gestures are added. All of this
 * happens once, the first time any member of ValdaroCommands is used. FPRoutedCommand holds the
 * gesture list these calls fill. Most commands get no gesture here.
 */
using System.Windows;
using System.Windows.Input;

namespace Valdaro.Utils
{
    /// <summary>
    /// The fields are public, static and not readonly. A command object assigned to one after the
    /// static constructor has run carries none of the gestures added there.
    /// </summary>
    public class ValdaroCommands
    {
        /// <summary>
        /// Of this group, only ValdaroExitCmd gets gestures below: Alt+F4 and Ctrl+Q.
        /// </summary>
        public static FPRoutedCommand MyValdaroCredentialsCmd = new FPRoutedCommand();
        public static FPRoutedCommand MyValdaroLogoutCmd = new FPRoutedCommand();
        public static FPRoutedCommand MyValdaroGoFilesCmd = new FPRoutedCommand();
        public static FPRoutedCommand MyValdaroGroupsCmd = new FPRoutedCommand();
        public static FPRoutedCommand MyValdaroContactsCmd = new FPRoutedCommand();
        public static FPRoutedCommand MyValdaroProfileCmd = new FPRoutedCommand();
        public static FPRoutedCommand AboutCmd = new FPRoutedCommand();
        public static FPRoutedCommand WhatsNewCmd = new FPRoutedCommand();
        public static FPRoutedCommand ValdaroExitCmd = new FPRoutedCommand();

        public static FPRoutedCommand HelpTutorialCmd = new FPRoutedCommand();
        public static FPRoutedCommand HelpSupportCmd = new FPRoutedCommand();

        /// <summary>
        /// No command in this group gets a gesture in the static constructor.
        /// </summary>
        public static FPRoutedCommand BlankDisplayCmd = new FPRoutedCommand();
        public static FPRoutedCommand SetBlankDefaultCmd = new FPRoutedCommand();
        public static FPRoutedCommand SetBlankBrowseCmd = new FPRoutedCommand();
        public static FPRoutedCommand SilenceCmd = new FPRoutedCommand();
        public static FPRoutedCommand DownloadGofileCmd = new FPRoutedCommand();
        public static FPRoutedCommand MFPPlaylistInformationCmd = new FPRoutedCommand();
        public static FPRoutedCommand RegisterUserCmd = new FPRoutedCommand();
        public static FPRoutedCommand BuyNowCmd = new FPRoutedCommand();
        public static FPRoutedCommand ConvertToViewerCmd = new FPRoutedCommand();
        public static FPRoutedCommand ConvertFromViewerCmd = new FPRoutedCommand();
        public static FPRoutedCommand StartTrialCmd = new FPRoutedCommand();

        /// <summary>
        /// ShowNext, ShowPrevious, MoveHome, MoveEnd, SelectLeft and SelectRight get keys below;
        /// the append and play commands in this group get none.
        /// </summary>
        public static FPRoutedCommand ShowNextCmd = new FPRoutedCommand();
        public static FPRoutedCommand ShowPreviousCmd = new FPRoutedCommand();
        public static FPRoutedCommand AppendFileCueCmd = new FPRoutedCommand();
        public static FPRoutedCommand AppendURLCueCmd = new FPRoutedCommand();
        public static FPRoutedCommand MoveHomeCmd = new FPRoutedCommand();
        public static FPRoutedCommand MoveEndCmd = new FPRoutedCommand();
        public static FPRoutedCommand SelectLeftCmd = new FPRoutedCommand();
        public static FPRoutedCommand SelectRightCmd = new FPRoutedCommand();
        public static FPRoutedCommand PlayNextCmd = new FPRoutedCommand();
        public static FPRoutedCommand PlayPreviousCmd = new FPRoutedCommand();

        public static FPRoutedCommand SaveCueAsCmd = new FPRoutedCommand();
        public static FPRoutedCommand PrepVideoCmd = new FPRoutedCommand();
        public static FPRoutedCommand EditSpeakerNotesCmd = new FPRoutedCommand();
        public static FPRoutedCommand EditURLCmd = new FPRoutedCommand();
        public static FPRoutedCommand FileInfoCmd = new FPRoutedCommand();

        public static FPRoutedCommand NavigateBackwardCmd = new FPRoutedCommand();
        public static FPRoutedCommand NavigateForwardCmd = new FPRoutedCommand();
        public static FPRoutedCommand NavigateCmd = new FPRoutedCommand();
        public static FPRoutedCommand WebRefreshCmd = new FPRoutedCommand();
        public static FPRoutedCommand WebSaveFavoriteCmd = new FPRoutedCommand();

        /// <summary>
        /// Only NewCmd in this group gets a gesture (Ctrl+N).
        /// </summary>
        public static FPRoutedCommand NewCmd = new FPRoutedCommand();
        public static FPRoutedCommand RenameParameterCmd = new FPRoutedCommand();
        public static FPRoutedCommand RenameSelectedCmd = new FPRoutedCommand();
        public static FPRoutedCommand CopyParameterCmd = new FPRoutedCommand();
        public static FPRoutedCommand CopySelectedCmd = new FPRoutedCommand();
        public static FPRoutedCommand ImportCmd = new FPRoutedCommand();
        public static FPRoutedCommand DeleteParameterCmd = new FPRoutedCommand();
        public static FPRoutedCommand DeleteSelectedCmd = new FPRoutedCommand();
        public static FPRoutedCommand ExportParameterCmd = new FPRoutedCommand();
        public static FPRoutedCommand ExportSelectedCmd = new FPRoutedCommand();
        public static FPRoutedCommand UploadParameterCmd = new FPRoutedCommand();
        public static FPRoutedCommand UploadSelectedCmd = new FPRoutedCommand();
        public static FPRoutedCommand RefreshLibraryCmd = new FPRoutedCommand();

        public static FPRoutedCommand SoloModeCmd = new FPRoutedCommand();
        public static FPRoutedCommand DualDisplayModeCmd = new FPRoutedCommand();
        public static FPRoutedCommand PrepModeCmd = new FPRoutedCommand();
        public static FPRoutedCommand ExitSoloModeCmd = new FPRoutedCommand();

        public static FPRoutedCommand DissolveCmd = new FPRoutedCommand();
        public static FPRoutedCommand CustomBrandingCmd = new FPRoutedCommand();

        /// <summary>
        /// A command may hold several gestures, and any one of them invokes it. For example, Space,
        /// Right, Down and Page Down all map to ShowNextCmd. Commands that share a key are told
        /// apart only by modifiers, so a new gesture needs a key and modifier pair not already used
        /// in this list.
        /// </summary>
        static ValdaroCommands()
        {
            ValdaroExitCmd.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.Alt));
            ValdaroExitCmd.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
            // Key.Next is the Page Down key.
            ShowNextCmd.InputGestures.Add(new KeyGesture(Key.Space));
            ShowNextCmd.InputGestures.Add(new KeyGesture(Key.Right));
            ShowNextCmd.InputGestures.Add(new KeyGesture(Key.Down));
            ShowNextCmd.InputGestures.Add(new KeyGesture(Key.Next));
            // Shift+Space mirrors plain Space on ShowNextCmd. Key.Prior is the Page Up key.
            ShowPreviousCmd.InputGestures.Add(new KeyGesture(Key.Space, ModifierKeys.Shift));
            ShowPreviousCmd.InputGestures.Add(new KeyGesture(Key.Left));
            ShowPreviousCmd.InputGestures.Add(new KeyGesture(Key.Up));
            ShowPreviousCmd.InputGestures.Add(new KeyGesture(Key.Prior));
            MoveHomeCmd.InputGestures.Add(new KeyGesture(Key.Home));
            MoveEndCmd.InputGestures.Add(new KeyGesture(Key.End));
            // Plain Left and Right already belong to ShowPreviousCmd and ShowNextCmd, so the Shift
            // modifier is what keeps these selection gestures distinct.
            SelectLeftCmd.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Shift));
            SelectRightCmd.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Shift));
            NewCmd.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            // D1 to D3 are the top-row digit keys. WPF's KeyGesture rejects a letter or digit key
            // that has no Control, Alt or Windows modifier, so these and Ctrl+N carry Control. F5
            // is a second way into solo mode.
            SoloModeCmd.InputGestures.Add(new KeyGesture(Key.D1, ModifierKeys.Control));
            SoloModeCmd.InputGestures.Add(new KeyGesture(Key.F5));
            DualDisplayModeCmd.InputGestures.Add(new KeyGesture(Key.D2, ModifierKeys.Control));
            PrepModeCmd.InputGestures.Add(new KeyGesture(Key.D3, ModifierKeys.Control));
            ExitSoloModeCmd.InputGestures.Add(new KeyGesture(Key.Escape));
        }
    }

    /// <summary>
    /// RoutedCommand subclass whose own gesture collection is filled by the static constructor
    /// above.
    /// </summary>
    public class FPRoutedCommand : RoutedCommand
    {
        /// <summary>
        /// This property has the same name as RoutedCommand.InputGestures and hides it. Through an
        /// FPRoutedCommand reference, as in the static constructor, it returns the private
        /// collection below. Through a RoutedCommand-typed reference, the base class's separate
        /// collection is used instead, so gestures added to one don't appear in the other.
        /// </summary>
        public InputGestureCollection InputGestures
        {
            get { return this.gestures; }
        }

        /// <summary>
        /// Created along with the command and never replaced (there is no setter), so gestures
        /// added once stay for the command's lifetime.
        /// </summary>
        private InputGestureCollection gestures = new InputGestureCollection();
    }
}
