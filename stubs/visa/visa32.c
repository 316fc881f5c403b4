/*
 * VISA stand-in (not a VISA library): it replaces the VISA driver and the GPIB bus, with only the
 * functions that GPIBConnector calls. Its resources come from the environment variable
 * VISA_STANDIN, a comma-separated list of <GPIB address>=<TCP port>: "7=10001" makes
 * GPIB0::7::INSTR the instrument stand-in's socket side on 127.0.0.1:10001. viOpen connects there,
 * viWrite sends, viRead reads up to the line feed.
 * Build: cc -shared -fPIC -o libvisa32.so visa32.c
 */
#include <errno.h>
#include <netinet/in.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

typedef unsigned int ViUInt32;
typedef ViUInt32 ViSession;
typedef int ViStatus;

#define VI_SUCCESS 0
#define VI_SUCCESS_TERM_CHAR 0x3FFF0005
#define VI_SUCCESS_MAX_CNT 0x3FFF0006
#define VI_ERROR_RSRC_NFOUND ((ViStatus)0xBFFF0011)
#define VI_ERROR_TMO ((ViStatus)0xBFFF0015)
#define VI_ERROR_IO ((ViStatus)0xBFFF003E)
#define VI_FIND_BUFLEN 256
#define RESOURCE_MANAGER 0x10000u
#define FIND_LIST 0x20000u

static int next_found;

/* The TCP port of the n-th configured resource (from 0) and its GPIB address; 0 when none. */
static int resource(int n, int *address)
{
    const char *setting = getenv("VISA_STANDIN");
    int port, used;
    while (setting && sscanf(setting, "%d=%d%n", address, &port, &used) == 2) {
        if (n-- == 0)
            return port;
        setting += used;
        if (*setting == ',')
            setting++;
    }
    return 0;
}

ViStatus viOpenDefaultRM(ViSession *session)
{
    *session = RESOURCE_MANAGER;
    return VI_SUCCESS;
}

ViStatus viFindNext(ViUInt32 list, char *description)
{
    int address;
    if (!resource(next_found, &address))
        return VI_ERROR_RSRC_NFOUND;
    next_found++;
    snprintf(description, VI_FIND_BUFLEN, "GPIB0::%d::INSTR", address);
    return VI_SUCCESS;
}

ViStatus viFindRsrc(ViSession session, const char *expression, ViUInt32 *list, ViUInt32 *count, char *description)
{
    int address;
    for (*count = 0; resource(*count, &address); (*count)++)
        ;
    *list = FIND_LIST;
    next_found = 0;
    return viFindNext(*list, description);
}

ViStatus viOpen(ViSession session, const char *name, ViUInt32 mode, ViUInt32 timeout, ViSession *vi)
{
    int wanted, address, port, n = 0;
    if (sscanf(name, "GPIB0::%d::INSTR", &wanted) != 1)
        return VI_ERROR_RSRC_NFOUND;
    while ((port = resource(n++, &address)) && address != wanted)
        ;
    if (!port)
        return VI_ERROR_RSRC_NFOUND;

    int fd = socket(AF_INET, SOCK_STREAM, 0);
    struct sockaddr_in peer = { .sin_family = AF_INET, .sin_port = htons(port), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    struct timeval read_timeout = { 5, 0 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &read_timeout, sizeof read_timeout);
    if (connect(fd, (struct sockaddr *)&peer, sizeof peer) != 0) {
        close(fd);
        return VI_ERROR_RSRC_NFOUND;
    }
    *vi = (ViSession)fd;
    return VI_SUCCESS;
}

ViStatus viWrite(ViSession vi, const unsigned char *buffer, ViUInt32 count, ViUInt32 *written)
{
    ssize_t sent = send(vi, buffer, count, 0);
    *written = sent < 0 ? 0 : (ViUInt32)sent;
    return sent == (ssize_t)count ? VI_SUCCESS : VI_ERROR_IO;
}

ViStatus viRead(ViSession vi, unsigned char *buffer, ViUInt32 count, ViUInt32 *read)
{
    for (*read = 0; *read < count;) {
        ssize_t got = recv(vi, buffer + *read, 1, 0);
        if (got <= 0)
            return got < 0 && (errno == EAGAIN || errno == EWOULDBLOCK) ? VI_ERROR_TMO : VI_ERROR_IO;
        if (buffer[(*read)++] == '\n')
            return VI_SUCCESS_TERM_CHAR;
    }
    return VI_SUCCESS_MAX_CNT;
}

ViStatus viClose(ViSession vi)
{
    if (vi < RESOURCE_MANAGER)
        close(vi);
    return VI_SUCCESS;
}
