/* Stand-in for user32.dll's GetWindowThreadProcessId, which Mono lacks. The program's windows are X11
   windows here, none of them a Win32 window that a thread of this machine created, so it answers as
   Windows does for a handle that is no window: thread id 0, no process id. Mapped for Tw.Core.dll by
   its Tw.Core.dll.config (TwForm.ActivateForm). */
unsigned int GetWindowThreadProcessId(void *hwnd, unsigned int *processId)
{
	if (processId)
		*processId = 0;
	return 0;
}
