/*
 * Drives a window's taskbar progress indicator through the COM ITaskbarList3 interface. One shared
 * instance is created when the class is first used. Both public setters forward to that instance
 * only when the OS version is 6.1 or higher, and do nothing on older systems.
 */
using System;
using System.Runtime.InteropServices;

namespace Branelor.MultiwellAnalyzer
{
  /// <summary>
  /// Class for updating Windows7-Taskbar with analysis-Progress
  /// </summary>
  public static partial class TaskbarProgress
  {
    #region Internal Enums and Interfaces Declaration

    /// <summary>
    /// These numeric values are passed unchanged to SetProgressState, so they must keep matching
    /// the taskbar's progress flag values.
    /// </summary>
    public enum enTaskbarStates
    {
      NoProgress = 0,
      Indeterminate = 0x1,
      Normal = 0x2,
      Error = 0x4,
      Paused = 0x8
    }

    /// <summary>
    /// COM calls go by slot position, so these methods must stay in this order, including the ones
    /// never called here.
    /// </summary>
    [ComImport()]
    [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ITaskbarList3
    {
      // ITaskbarList
      [PreserveSig]
      void HrInit();

      [PreserveSig]
      void AddTab(IntPtr hwnd);

      [PreserveSig]
      void DeleteTab(IntPtr hwnd);

      [PreserveSig]
      void ActivateTab(IntPtr hwnd);

      [PreserveSig]
      void SetActiveAlt(IntPtr hwnd);

      // ITaskbarList2
      [PreserveSig]
      void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);

      // ITaskbarList3
      [PreserveSig]
      void SetProgressValue(IntPtr hwnd, UInt64 ullCompleted, UInt64 ullTotal);

      [PreserveSig]
      void SetProgressState(IntPtr hwnd, enTaskbarStates state);
    }
    #endregion

    private static ITaskbarList3 taskbarInstance = (ITaskbarList3) new TaskbarInstance();
    private static bool taskbarSupported = Environment.OSVersion.Version >= new Version(6, 1);

    #region Public Methods

    public static void SetState(IntPtr windowHandle, enTaskbarStates enTaskbarState)
    {
      if (taskbarSupported)
      {
        taskbarInstance.SetProgressState(windowHandle, enTaskbarState);
      }
    }

    public static void SetValue(IntPtr windowHandle, double progressValue, double progressMax)
    {
      if (taskbarSupported)
      {
        // Both doubles are truncated to whole numbers, so 42.9 of 100.0 becomes 42 of 100.
        taskbarInstance.SetProgressValue(windowHandle, (ulong) progressValue, (ulong) progressMax);
      }
    }

    #endregion
  }
}
