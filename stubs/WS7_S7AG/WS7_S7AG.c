/* Stand-in for the soft-PLC's native library (WS7_S7AG.dll) that the DORRERIX driver loads: its two calls give the
   addresses of the PLC's peripheral input image (E), which the driver writes, and output image (A), which it reads.
   Here each image is a 64 KB buffer of this library, zero at load, one pair a process; a test plays the soft-PLC
   through the same two calls (reads E, writes A).
   Built by stubs/Stubs.csproj as a shared library named WS7_S7AG.dll, beside the program. The exported names begin
   with '@', which the GNU linker reads as a version mark: they are linked with '_' in its place and renamed in the
   built file (see Stubs.csproj). */

#define IMAGE_SIZE 65536

static unsigned char inputImage[IMAGE_SIZE];
static unsigned char outputImage[IMAGE_SIZE];

void *GetPeriEPtr(void) __asm__("_S7AG_GetPeriEPtr$qqsv");
void *GetPeriAPtr(void) __asm__("_S7AG_GetPeriAPtr$qqsv");

void *GetPeriEPtr(void)
{
    return inputImage;
}

void *GetPeriAPtr(void)
{
    return outputImage;
}
