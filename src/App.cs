/*
 * Checks at startup whether the current Windows identity is in the built-in Administrators role,
 * and if not shows an error and exits before base startup runs.
 */
using System;
using System.Windows;
using System.Security.Principal;

namespace BusLinkManager
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!IsAdmin())
            {
                MessageBox.Show("请使用“以管理员身份运行”启动本程序！",
                    "权限不足", MessageBoxButton.OK, MessageBoxImage.Error);
                // Exit code 0 ends the process here, so no window is created.
                Environment.Exit(0);
            }

            base.OnStartup(e);
        }

        private static bool IsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        
    }
}
