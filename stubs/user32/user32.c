/* Stand-in for the user32.dll calls that Mono lacks: TwForm.ActivateForm in Tw.Core (mapped by
   Tw.Core.dll.config) and the client's UnsafeNativeMethods (mapped by Admin.Client.exe.config). Under
   Mono's Windows Forms the windows are X11 windows, none of them a Win32 window that a thread of this
   machine created or that another program could find, so each call gives the Windows answer for
   "nothing there": FindWindow no window (NULL), GetActiveWindow and GetForegroundWindow no window,
   IsIconic/IsWindowVisible/ShowWindow/SetForegroundWindow/AttachThreadInput FALSE,
   GetWindowThreadProcessId thread 0 and no process id, SendMessage 0. DestroyIcon frees an icon that the
   shell32 stand-in handed out (a libgdiplus bitmap, see stubs/shell32/shell32.c). */
#include <stdint.h>
void *FindWindowW(const void *cls, const void *title) { return 0; }
void *GetActiveWindow(void) { return 0; }
void *GetForegroundWindow(void) { return 0; }
int IsIconic(void *hwnd) { return 0; }
int IsWindowVisible(void *hwnd) { return 0; }
int ShowWindow(void *hwnd, int cmd) { return 0; }
int SetForegroundWindow(void *hwnd) { return 0; }
int AttachThreadInput(intptr_t from, intptr_t to, intptr_t attach) { return 0; }
intptr_t GetWindowThreadProcessId(void *hwnd, unsigned int *processId) { if (processId) *processId = 0; return 0; }
intptr_t SendMessageW(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
void *FindWindow(const void *cls, const void *title) { return 0; }
intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
int GdipDisposeImage(void *image);
int DestroyIcon(void *hicon) { return GdipDisposeImage(hicon) == 0; }
