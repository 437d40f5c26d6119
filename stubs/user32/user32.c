/* Stand-in for the user32.dll calls of the client (008 UnsafeNativeMethods) that Mono lacks. Under
   Mono's Windows Forms no window of another program can be found or activated by a handle, so each
   call gives the Windows answer for "nothing there": FindWindow no window (NULL), GetActiveWindow
   and GetForegroundWindow no window, IsIconic/IsWindowVisible/ShowWindow/SetForegroundWindow/
   AttachThreadInput FALSE, GetWindowThreadProcessId 0, SendMessage 0. Mapped for Admin.Client.exe by
   its Admin.Client.exe.config. */
#include <stdint.h>
void *FindWindowW(const void *cls, const void *title) { return 0; }
void *GetActiveWindow(void) { return 0; }
void *GetForegroundWindow(void) { return 0; }
int IsIconic(void *hwnd) { return 0; }
int IsWindowVisible(void *hwnd) { return 0; }
int ShowWindow(void *hwnd, int cmd) { return 0; }
int SetForegroundWindow(void *hwnd) { return 0; }
int AttachThreadInput(intptr_t from, intptr_t to, intptr_t attach) { return 0; }
intptr_t GetWindowThreadProcessId(void *hwnd, void *pid) { return 0; }
intptr_t SendMessageW(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
void *FindWindow(const void *cls, const void *title) { return 0; }
intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
