/*
 * Stand-in for Windows' kernel32 and the 8-channel programmer device behind it, for running
 * src/Ralrono/Sector.cs under Mono on Linux. Only the five functions that Sector.cs imports.
 *
 * A drive \\.\PHYSICALDRIVEn is the plain file PHYSICALDRIVEn in the folder named by the
 * environment variable STUB_DRIVES; each file is one programmer channel, whose ID stands at the
 * start of sector 7 (offset 0xE00). A 512-byte write to sector 7 is a command to the programmer
 * and its reply is kept in sector 7. The chip's memory lives in the same file from offset 0x1000,
 * 256 bytes a block address; bytes past the end of the file read as zero.
 *
 * A handle is the file descriptor plus one, so that 0 and -1 stay invalid handles as on Windows.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define SECTOR_SIZE 512
#define COMMAND_SECTOR 0xE00
#define CHIP_MEMORY 0x1000
#define BLOCK_SIZE 256
#define MAX_HANDLES 1024

/* Command codes at 0x22, as usb_programmator.Commands numbers them. */
enum { EN_UCC = 2, DIS_UCC = 3, READ_A = 5, WRITE = 6 };

/* For each handle, the block address the next read of sector 7 returns after READ_A, or -1. */
static int next_block[MAX_HANDLES];

static int descriptor(intptr_t handle)
{
    return (int)(handle - 1);
}

static int known(int fd)
{
    return fd >= 0 && fd < MAX_HANDLES;
}

/* Reads length bytes at offset, zero past the end of the file. */
static int read_at(int fd, unsigned char *buffer, int length, off_t offset)
{
    memset(buffer, 0, length);
    return pread(fd, buffer, length, offset) >= 0;
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, uint32_t security,
                    uint32_t disposition, uint32_t flags, int template_file)
{
    const char *folder = getenv("STUB_DRIVES");
    const char *drive = strrchr(name, '\\');
    drive = drive ? drive + 1 : name;
    if (folder == NULL)
        return -1;
    char *path = malloc(strlen(folder) + strlen(drive) + 2);
    strcpy(path, folder);
    strcat(path, "/");
    strcat(path, drive);
    int fd = open(path, O_RDWR);
    free(path);
    if (fd < 0)
        return -1;
    if (!known(fd)) {
        close(fd);
        return -1;
    }
    next_block[fd] = -1;
    return (intptr_t)fd + 1;
}

/* Sector passes 0 for the high part of the distance. */
uint32_t SetFilePointer(intptr_t handle, uint32_t distance, uint32_t distance_high, uint32_t method)
{
    off_t position = lseek(descriptor(handle), distance, (int)method);
    return position < 0 ? 0xFFFFFFFFu : (uint32_t)position;
}

int ReadFile(intptr_t handle, unsigned char *buffer, int length, int *read, int overlapped)
{
    int fd = descriptor(handle);
    off_t position = lseek(fd, 0, SEEK_CUR);
    if (position < 0 || !read_at(fd, buffer, length, position))
        return 0;
    if (position == COMMAND_SECTOR && length == SECTOR_SIZE && known(fd) && next_block[fd] >= 0) {
        if (!read_at(fd, buffer + BLOCK_SIZE, BLOCK_SIZE,
                     CHIP_MEMORY + (off_t)next_block[fd] * BLOCK_SIZE))
            return 0;
        next_block[fd]++;
    }
    lseek(fd, position + length, SEEK_SET);
    *read = length;
    return 1;
}

/* Carries out the command in sector and turns sector into its reply. */
static int run_command(int fd, unsigned char *sector)
{
    unsigned char last_reply[SECTOR_SIZE];
    if (!read_at(fd, last_reply, SECTOR_SIZE, COMMAND_SECTOR))
        return 0;
    int supply = last_reply[0x24] & 1;
    next_block[fd] = -1;
    switch (sector[0x22]) {
    case EN_UCC:
        supply = 1;
        break;
    case DIS_UCC:
        supply = 0;
        break;
    case READ_A:
        next_block[fd] = sector[0x25];
        break;
    case WRITE: {
        /* One-time programmable: bits only go from 0 to 1. */
        unsigned char cell[BLOCK_SIZE];
        off_t offset = CHIP_MEMORY + (off_t)sector[0x25] * BLOCK_SIZE;
        if (!read_at(fd, cell, BLOCK_SIZE, offset))
            return 0;
        for (int i = 0; i < BLOCK_SIZE; i++)
            cell[i] |= sector[BLOCK_SIZE + i];
        if (pwrite(fd, cell, BLOCK_SIZE, offset) != BLOCK_SIZE)
            return 0;
        break;
    }
    }
    sector[0x23] |= 1;
    sector[0x24] = (unsigned char)supply;
    return 1;
}

int WriteFile(intptr_t handle, const unsigned char *buffer, int length, int *written, int overlapped)
{
    int fd = descriptor(handle);
    off_t position = lseek(fd, 0, SEEK_CUR);
    if (position < 0)
        return 0;
    unsigned char sector[SECTOR_SIZE];
    const unsigned char *data = buffer;
    if (position == COMMAND_SECTOR && length == SECTOR_SIZE && known(fd)) {
        memcpy(sector, buffer, SECTOR_SIZE);
        if (!run_command(fd, sector))
            return 0;
        data = sector;
    }
    if (pwrite(fd, data, length, position) != length)
        return 0;
    lseek(fd, position + length, SEEK_SET);
    *written = length;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return close(descriptor(handle)) == 0;
}
