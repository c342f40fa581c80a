/* Stands in for the three kernel32.dll functions that EldeDor calls, where the OS is not Windows:
   Mono maps kernel32.dll to this library (App.config). There is no DLL search path to set and no
   console to attach, and standard output is always usable. */
#include <stdint.h>

int SetDllDirectory(const void *path) { return 1; }

int AttachConsole(uint32_t processId) { return 0; }

void *GetStdHandle(int handle) { return (void *)(intptr_t)1; }
