/*
 * Prepares Windows for a program that needs a TAP network adapter. Main may first append the
 * working folder's resources\dll subfolder to the per-user PATH, but only when the working
 * directory path contains Cyrillic letters. In that case it then kills VPNGame.exe, asks for a
 * restart and exits. Otherwise it goes on to the driver step: the /uninstall argument removes the
 * TAP driver, and without it the driver is installed only when no adapter description starts with
 * "TAP".
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace addpath
{
    [StandardModule]
    internal sealed class Module1
    {
        /// <summary>
        /// Main calls each Tapu.dll driver export only after InitializeModuleA has been given the
        /// key and the dll folder.
        /// </summary>
        [DllImport("Tapu.dll", EntryPoint = "InstallTapDriver")]
        public static extern bool InstallTapDriver();

        [DllImport("Tapu.dll", EntryPoint = "UninstallTapDriver")]
        public static extern bool UninstallTapDriver();

        [DllImport("Tapu.dll", EntryPoint = "InitializeModuleA")]
        public static extern bool InitializeModuleA(string lpszAccesskey, string lpszWorkDir);

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [STAThread]
        public static void Main()
        {
            try
            {
                // A missing PATH value becomes an empty string, so the Contains check below still
                // works.
                string userPath = Conversions.ToString(My.MyProject.Computer.Registry.GetValue("HKEY_CURRENT_USER\\Environment", "PATH", null)) ?? "";
                // This is a plain substring test, so any PATH text containing the folder path
                // counts as present.
                bool folderMissing = !userPath.Contains(Directory.GetCurrentDirectory() + "\\resources\\dll");
                string currentDirectory = Directory.GetCurrentDirectory();
                // A working directory such as C:\Games\VPN has no Cyrillic letters, so PATH is
                // left unchanged.
                if (folderMissing && Module1.Russtext(ref currentDirectory))
                {
                    My.MyProject.Computer.Registry.SetValue("HKEY_CURRENT_USER\\Environment", "PATH", userPath + ";" + Directory.GetCurrentDirectory() + "\\resources\\dll");
                    string commandLine = "taskkill /f /im VPNGame.exe";
                    // The shell runs hidden and is not waited on.
                    Interaction.Shell("cmd /c" + commandLine, AppWinStyle.Hide, false, -1);
                    Interaction.MsgBox("Restart program to complete the installation.", MsgBoxStyle.OkOnly, "VPNgame");
                    // The process ends here, so the driver step only runs on a later start.
                    ProjectData.EndApp();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the PATH step ends the program before the driver step runs.
                ProjectData.SetProjectError(ex);
                ProjectData.EndApp();
                ProjectData.ClearProjectError();
            }
            // The comparison is case-sensitive and covers the whole argument string, so
            // "/Uninstall" or extra arguments fall through to the install branch.
            if (Operators.CompareString(Interaction.Command(), "/uninstall", false) == 0)
            {
                InitializeModuleA("{FCB4E0F5-CFBF-4CF7-880F-03459D4A5D4F}", Directory.GetCurrentDirectory() + "\\resources\\dll");
                UninstallTapDriver();
            }
            else
            {
                int tapAdapterCount = 0;
                NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < allNetworkInterfaces.Length; i++)
                {
                    // This is a case-sensitive match on the first three characters of the
                    // description, and a single matching adapter is enough to skip the install.
                    if (Operators.CompareString(Strings.Left(allNetworkInterfaces[i].Description, 3), "TAP", false) == 0)
                    {
                        tapAdapterCount++;
                    }
                }
                if (tapAdapterCount < 1)
                {
                    InitializeModuleA("{FCB4E0F5-CFBF-4CF7-880F-03459D4A5D4F}", Directory.GetCurrentDirectory() + "\\resources\\dll");
                    InstallTapDriver();
                }
            }
        }

        /// <summary>
        /// Returns true when the text has at least one Cyrillic letter. Ё and ё are listed
        /// separately because they lie outside the А-Я and а-я code ranges. The ref text is only
        /// read, and an exception from the match gives false.
        /// </summary>
        public static bool Russtext(ref string text)
        {
            try
            {
                if (LikeOperator.LikeString(text, "*[А-Яа-яЁё]*", CompareMethod.Binary)) {
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }
        }
    }
}
