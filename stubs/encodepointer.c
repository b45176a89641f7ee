/* Stand-in for KERNEL32's EncodePointer and DecodePointer, which are Windows functions.
   A pointer is encoded by XOR with one value chosen once per process, so decoding undoes
   encoding. Program.dll.config maps the two KERNEL32.dll entries here. */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

static uintptr_t process_secret;

static uintptr_t secret(void)
{
    if (process_secret == 0)
        process_secret = ((uintptr_t)getpid() << 20 ^ (uintptr_t)time(NULL) ^ (uintptr_t)&process_secret) | 1;
    return process_secret;
}

void *EncodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ secret());
}

void *DecodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ secret());
}
