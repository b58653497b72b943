/*
 * Stand-in for the kernel32 calls ADSFile makes (CreateFile, ReadFile, WriteFile, GetFileSize,
 * CloseHandle). An NTFS alternate data stream "file:stream" is kept as a plain file of that name
 * (a colon is legal in a Linux file name). Handles are file descriptors; 0xFFFFFFFF is the
 * invalid handle.
 */
#include <fcntl.h>
#include <stdint.h>
#include <sys/stat.h>
#include <unistd.h>

#define GENERIC_WRITE 0x40000000u
#define GENERIC_READ 0x80000000u
#define CREATE_NEW 1
#define CREATE_ALWAYS 2
#define OPEN_EXISTING 3
#define OPEN_ALWAYS 4
#define INVALID_HANDLE 0xFFFFFFFFu

uint32_t CreateFile(const char *name, uint32_t access, uint32_t share, void *attributes,
                    uint32_t disposition, uint32_t flags, void *templateFile)
{
    int mode = (access & GENERIC_WRITE) ? ((access & GENERIC_READ) ? O_RDWR : O_WRONLY) : O_RDONLY;
    switch (disposition) {
    case CREATE_NEW: mode |= O_CREAT | O_EXCL; break;
    case CREATE_ALWAYS: mode |= O_CREAT | O_TRUNC; break;
    case OPEN_ALWAYS: mode |= O_CREAT; break;
    default: break;
    }
    int fd = open(name, mode, 0644);
    return fd < 0 ? INVALID_HANDLE : (uint32_t)fd;
}

uint32_t GetFileSize(uint32_t handle, void *high)
{
    struct stat st;
    return fstat((int)handle, &st) < 0 ? INVALID_HANDLE : (uint32_t)st.st_size;
}

uint32_t ReadFile(uint32_t handle, uint8_t *buffer, uint32_t count, uint32_t *read_count, void *overlapped)
{
    ssize_t n = read((int)handle, buffer, count);
    *read_count = n < 0 ? 0 : (uint32_t)n;
    return n < 0 ? 0 : 1;
}

int32_t WriteFile(uint32_t handle, const uint8_t *buffer, uint32_t count, uint32_t *written, void *overlapped)
{
    ssize_t n = write((int)handle, buffer, count);
    *written = n < 0 ? 0 : (uint32_t)n;
    return n < 0 || (uint32_t)n != count ? 0 : 1;
}

int32_t CloseHandle(uint32_t handle)
{
    return close((int)handle) == 0;
}
