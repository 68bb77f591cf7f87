/* Plain stand-in for Tapu.dll, the native installer of the TAP device driver,
   which can't run here. It installs nothing and does not judge the access key:
   each call prints on standard output what it was asked. */
#include <stdio.h>

static char workDir[4096];

int InitializeModuleA(const char *accessKey, const char *dir)
{
    snprintf(workDir, sizeof workDir, "%s", dir);
    printf("Tapu: initialize %s %s\n", accessKey, workDir);
    fflush(stdout);
    return 1;
}

int InstallTapDriver(void)
{
    printf("Tapu: install %s\n", workDir);
    fflush(stdout);
    return 1;
}

int UninstallTapDriver(void)
{
    printf("Tapu: uninstall %s\n", workDir);
    fflush(stdout);
    return 1;
}
