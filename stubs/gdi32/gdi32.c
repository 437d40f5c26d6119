/* Stand-in for gdi32.dll's GetDeviceCaps, which Mono's libgdiplus lacks. It answers the logical
   pixels per inch of the screen (LOGPIXELSX 88, LOGPIXELSY 90) with 96, the resolution that Mono's
   Graphics reports for the X display; every other capability reads 0 ("not there"). Mapped for
   Tw.Core.dll by its Tw.Core.dll.config. */
int GetDeviceCaps(void *hdc, int index)
{
	return index == 88 || index == 90 ? 96 : 0;
}
