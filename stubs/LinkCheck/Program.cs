// Stand-in for the outside check tool 084_link_check.exe that the 检测 button of MainWindow
// starts. It reports on the folder that MainWindow manages and waits for Enter.
using System;
using System.IO;

namespace LinkCheck
{
    internal static class Program
    {
        private static void Main()
        {
            // Built the same way as MainWindow._gameDataPath, since the button passes no arguments.
            string gameDataPath =
                Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"),
                             @"AppData\LocalLow\Unity");
            Console.WriteLine(gameDataPath);

            if (!Directory.Exists(gameDataPath))
            {
                Console.WriteLine("文件夹不存在。");
            }
            else
            {
                // The same ReparsePoint test as MainWindow.IsLink.
                var di = new DirectoryInfo(gameDataPath);
                if ((di.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    Console.WriteLine("当前为软链接。");
                else
                    Console.WriteLine("当前为普通文件夹。");

                // Entries are read through the link, so a link shows what its target holds.
                Console.WriteLine("共 " + Directory.GetFileSystemEntries(gameDataPath).Length + " 项。");
            }

            Console.WriteLine("按 Enter 键退出。");
            Console.ReadLine();
        }
    }
}
