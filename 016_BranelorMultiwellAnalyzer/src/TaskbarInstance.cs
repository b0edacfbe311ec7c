// Stand-in for the Windows shell's taskbar list COM class, which TaskbarProgress creates and Mono does not have.
using System;

namespace Branelor.MultiwellAnalyzer
{
    public static partial class TaskbarProgress
    {
        /// <summary>
        /// Stands in for the Windows shell's taskbar list (CLSID_TaskbarList, a COM object of
        /// ole32): under Mono there is neither, so the calls are taken and no progress is shown.
        /// </summary>
        private class TaskbarInstance : ITaskbarList3
        {
            public void HrInit() { }

            public void AddTab(IntPtr hwnd) { }

            public void DeleteTab(IntPtr hwnd) { }

            public void ActivateTab(IntPtr hwnd) { }

            public void SetActiveAlt(IntPtr hwnd) { }

            public void MarkFullscreenWindow(IntPtr hwnd, bool fFullscreen) { }

            public void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal) { }

            public void SetProgressState(IntPtr hwnd, enTaskbarStates state) { }
        }
    }
}
