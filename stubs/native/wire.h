/* Stand-in wire protocol shared by the two native client stand-ins (libwsc.c for the Tuxedo
 * workstation client, atmi.c for the iMTOP client). Not the vendors' protocols: a request is
 * u32 flags (1 = no reply) and four length-prefixed parts (service, type, subtype, data);
 * a reply is u32 status (0 = ok, else the error number) and three parts (type, subtype, data). */
#include <arpa/inet.h>
#include <netdb.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

static int wire_connect(const char *host, const char *port, int timeout_sec)
{
    struct addrinfo hints, *res, *ai;
    int fd = -1;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &res) != 0)
        return -1;
    for (ai = res; ai != NULL && fd < 0; ai = ai->ai_next) {
        fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
        if (fd < 0)
            continue;
        if (timeout_sec > 0) {
            struct timeval tv = { timeout_sec, 0 };
            setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
        }
        if (connect(fd, ai->ai_addr, ai->ai_addrlen) != 0) {
            close(fd);
            fd = -1;
        }
    }
    freeaddrinfo(res);
    return fd;
}

static int wire_write(int fd, const void *buf, size_t len)
{
    const char *p = buf;
    while (len > 0) {
        ssize_t n = send(fd, p, len, MSG_NOSIGNAL);
        if (n <= 0)
            return -1;
        p += n;
        len -= (size_t)n;
    }
    return 0;
}

static int wire_read(int fd, void *buf, size_t len)
{
    char *p = buf;
    while (len > 0) {
        ssize_t n = recv(fd, p, len, 0);
        if (n <= 0)
            return -1;
        p += n;
        len -= (size_t)n;
    }
    return 0;
}

static int wire_put_u32(int fd, uint32_t v)
{
    v = htonl(v);
    return wire_write(fd, &v, 4);
}

static int wire_put_part(int fd, const void *data, uint32_t len)
{
    return wire_put_u32(fd, len) || wire_write(fd, data, len);
}

static int wire_get_u32(int fd, uint32_t *v)
{
    if (wire_read(fd, v, 4))
        return -1;
    *v = ntohl(*v);
    return 0;
}

/* Reads one part into a new malloc'd buffer (zero-terminated past its length). */
static int wire_get_part(int fd, char **data, uint32_t *len)
{
    if (wire_get_u32(fd, len))
        return -1;
    *data = malloc(*len + 1);
    if (*data == NULL || wire_read(fd, *data, *len)) {
        free(*data);
        return -1;
    }
    (*data)[*len] = 0;
    return 0;
}

static int wire_request(int fd, uint32_t flags, const char *svc, const char *type, const char *subtype,
                        const void *data, uint32_t len)
{
    return wire_put_u32(fd, flags) || wire_put_part(fd, svc, strlen(svc))
        || wire_put_part(fd, type, strlen(type)) || wire_put_part(fd, subtype, strlen(subtype))
        || wire_put_part(fd, data, len);
}

/* Splits "host:port" (after any leading "//") at its last colon into host and port. */
static int wire_split(const char *addr, char *host, size_t hostlen, const char **port)
{
    const char *colon;
    while (*addr == '/')
        addr++;
    colon = strrchr(addr, ':');
    if (colon == NULL || (size_t)(colon - addr) >= hostlen)
        return -1;
    memcpy(host, addr, colon - addr);
    host[colon - addr] = 0;
    *port = colon + 1;
    return 0;
}
