/*
 * Lets the user move the Unity LocalLow folder under the user profile to another directory by
 * replacing it with a directory symbolic link. The window reads the folder's reparse-point
 * attribute to show its state. For a move it asks for a target, requires 15 GB free on that
 * volume, deletes the existing folder or link, then creates the link through kernel32. Restore
 * removes only the link.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BusLinkManager
{
    public partial class MainWindow
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CreateSymbolicLink(
            string lpSymlinkFileName,
            string lpTargetFileName,
            int dwFlags);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetDiskFreeSpaceEx(
            string lpDirectoryName,
            out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes,
            out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Passed as dwFlags so the link is created as a directory link rather than a file link.
        /// </summary>
        private const int SYMLINK_FLAG_DIRECTORY = 0x1;
        private ulong _freeBytesAvailable, _totalBytes;
        /// <summary>
        /// Built once per window from USERPROFILE; every check, delete and link creation works on
        /// this one path.
        /// </summary>
        private readonly string _gameDataPath =
            Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"),
                         @"AppData\LocalLow\Unity");
        public MainWindow()
        {
            InitializeComponent();
            RefreshStatus();
        }

        // ========== 状态检测 ==========
        private void RefreshStatus()
        {
            if (IsLink(_gameDataPath))
            {
                tbStatus.Text = "当前为软链接。";
                btnCreate.Content = "更改路径";
            }
            else
            {
                tbStatus.Text = "当前为普通文件夹。";
                btnCreate.Content = "更改路径";
            }
        }

        // ========== 按钮事件 ==========
        private void BtnCheck_Click(object sender, RoutedEventArgs e)
        { 
            // The checker is looked up in the program's own base directory and started through the
            // shell without waiting for it.
            string checkExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "084_link_check.exe");
            if (!File.Exists(checkExe))
            {
                MessageBox.Show("未找到 084_link_check.exe 检测工具！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var psi = new ProcessStartInfo(checkExe) { UseShellExecute = true };
            Process.Start(psi);
        }
        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Read before any change, so the later delete picks a plain removal for a link and a
            // recursive one for a real folder.
            bool isLink = IsLink(_gameDataPath);

            // The warning appears only for a real folder, since removing a link leaves the
            // target's files in place.
            if (!isLink && MessageBox.Show("这会删除游戏资源数据！\n若先前已更改到其他文件夹则不会删除。\n继续？",
                         "请操作", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;

            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择新的资源存储目录（不能是盘符根目录）"
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string newTarget = dialog.SelectedPath;
            ulong totalFree;
            // The third out value counts all free bytes on the volume, ignoring per-user quotas;
            // _freeBytesAvailable and _totalBytes are filled but not read here.
            if (!GetDiskFreeSpaceEx(newTarget, out _freeBytesAvailable, out _totalBytes, out totalFree))
            {
                MessageBox.Show("无法获取磁盘空间信息！", "错误",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // 15UL * 1024 * 1024 * 1024 = 16,106,127,360 bytes; the UL suffix keeps the product in
            // 64-bit arithmetic.
            if (totalFree < 15UL * 1024 * 1024 * 1024)
            {
                MessageBox.Show("目标磁盘可用空间不足 15 GB，无法继续！",
                                "空间不足",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
        {
            try
            {
            // A non-recursive delete removes only the link entry, not the files it points at; a
            // real folder is deleted with its contents so the link name is free.
            if (isLink)
                Directory.Delete(_gameDataPath);
            else if (Directory.Exists(_gameDataPath))
                Directory.Delete(_gameDataPath, recursive: true);

            CreateDirectorySymbolicLink(_gameDataPath, newTarget);
            MessageBox.Show("指向完成！", "完成",
                MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // A locked file or a volume without link support stops the delete or the link;
                // the error is shown instead of ending the program, and the status shows what is left.
                MessageBox.Show("操作失败：" + ex.Message, "错误",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            RefreshStatus();
            }
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLink(_gameDataPath))
            {
                MessageBox.Show("当前不是软链接，无需恢复！", "提示",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Removes only the link; the data stays in the target folder and the default path is
            // absent afterwards.
            Directory.Delete(_gameDataPath);
            MessageBox.Show("已恢复默认目录！", "完成",
                MessageBoxButton.OK, MessageBoxImage.Information);
            RefreshStatus();
        }

        // ========== 工具 ==========
        private static void CreateDirectorySymbolicLink(string link, string target)
        {
            // Creating a missing target first means the new link points at an existing folder.
            if (!Directory.Exists(target))
                Directory.CreateDirectory(target);

            // The error code kept by SetLastError is wrapped in a Win32Exception, which
            // BtnCreate_Click catches and shows.
            if (!CreateSymbolicLink(link, target, SYMLINK_FLAG_DIRECTORY))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "创建软链接失败");
        }

        private static bool IsLink(string path)
        {
            // A missing path counts as not a link, so the status then reads as a plain folder.
            if (!Directory.Exists(path)) return false;
            var di = new DirectoryInfo(path);
            // Any reparse point, a junction as well as a symbolic link, is reported as a link.
            return (di.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", "https://blog.example/2237.html/");
        }
    }
}
