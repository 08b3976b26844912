/* Stand-in for the NVMe health library (the device's side). GetNvmeInfo finds a drive listed in the
   text file named by NVME_DEVICES, one "<drive name>\t<model>\t<serial>" a line, and fills its
   model and serial with DRIVEFOUND 1; any other drive gets DRIVEFOUND 0. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    int DRIVEFOUND;
    char SN[50];
    char MN[80];
    int health[25];
} NVMEHealth;

void *GetNvmeInfo(const char *driveName, void **error, NVMEHealth *nvmeHealth)
{
    char line[512];
    const char *devices = getenv("NVME_DEVICES");
    FILE *file = devices ? fopen(devices, "r") : NULL;
    *error = NULL;
    nvmeHealth->DRIVEFOUND = 0;
    while (file && !nvmeHealth->DRIVEFOUND && fgets(line, sizeof line, file))
    {
        char *name = strtok(line, "\t\r\n"), *model = strtok(NULL, "\t\r\n"), *serial = strtok(NULL, "\t\r\n");
        if (name && model && serial && strcmp(name, driveName) == 0)
        {
            nvmeHealth->DRIVEFOUND = 1;
            snprintf(nvmeHealth->MN, sizeof nvmeHealth->MN, "%s", model);
            snprintf(nvmeHealth->SN, sizeof nvmeHealth->SN, "%s", serial);
        }
    }
    if (file)
        fclose(file);
    return NULL;
}
