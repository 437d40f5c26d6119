/* Stand-in for CoCreateInstance of the Win32 ole32.dll, which Mono's COM activation (Activator.CreateInstance of a
 * type from Type.GetTypeFromCLSID) calls and which this machine lacks: without it Mono aborts the process. No COM
 * class is registered here, so it hands out a bare object that has no interface but IUnknown; the caller's cast to
 * the class's interface gives null, as for an object that does not offer it. Found by Mono through LD_LIBRARY_PATH
 * (a dllmap in a program's .config does not reach the framework's own calls). */
typedef struct { void **vtbl; } Unknown;

static int QueryInterface(Unknown *self, const void *iid, void **obj) { *obj = 0; return (int)0x80004002; /* E_NOINTERFACE */ }
static unsigned AddRef(Unknown *self) { return 1; }
static unsigned Release(Unknown *self) { return 1; }

static void *vtbl[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release };
static Unknown unknown = { vtbl };

int CoCreateInstance(const void *clsid, void *outer, unsigned context, const void *iid, void **obj)
{
	*obj = &unknown;
	return 0;
}
