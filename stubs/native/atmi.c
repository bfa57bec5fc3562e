/* Stand-in for the iMTOP client library (atmi.dll): the px_* calls that EI.ImtopInterop imports.
 * px_setsrvaddr takes "host:port[;host:port...]"; px_init connects over TCP to the first address
 * that answers; px_call sends the service name and the bytes to the stand-in application server
 * (stubs/AppServer) with the protocol of wire.h and returns its reply in a new buffer. */
#include <stdio.h>
#include "wire.h"

#define PX_ECONN 1
#define PX_ENOINIT 2
#define PX_ESVC 3
#define PX_EIO 4

static char addrs_[1024];
static int conn_ = -1;
static int conntime_ = 0;
static char svcmsg_[512];

int px_setsrvaddr(const char *ips)
{
    if (ips == NULL || strlen(ips) >= sizeof addrs_)
        return -1;
    strcpy(addrs_, ips);
    return 0;
}

int px_setconntime(int sec_time)
{
    conntime_ = sec_time;
    return 0;
}

int px_init(int i)
{
    char list[1024], host[200];
    char *save = NULL, *addr;
    const char *port;
    (void)i;
    if (conn_ >= 0)
        return 0;
    strcpy(list, addrs_);
    for (addr = strtok_r(list, ";", &save); addr != NULL && conn_ < 0; addr = strtok_r(NULL, ";", &save))
        if (wire_split(addr, host, sizeof host, &port) == 0)
            conn_ = wire_connect(host, port, conntime_);
    return conn_ < 0 ? -PX_ECONN : 0;
}

int px_term(void)
{
    if (conn_ >= 0)
        close(conn_);
    conn_ = -1;
    return 0;
}

int px_call(const char *svc, const char *idata, int ilen, char **odata, int *olen, int *appcode, int flags)
{
    uint32_t status, tlen, slen, dlen;
    char *type = NULL, *subtype = NULL, *data = NULL;
    (void)flags;
    *odata = NULL;
    *olen = 0;
    *appcode = 0;
    if (conn_ < 0)
        return -PX_ENOINIT;
    if (wire_request(conn_, 0, svc, "CARRAY", "", idata, (uint32_t)(ilen < 0 ? 0 : ilen))
        || wire_get_u32(conn_, &status) || wire_get_part(conn_, &type, &tlen)
        || wire_get_part(conn_, &subtype, &slen) || wire_get_part(conn_, &data, &dlen)) {
        free(type);
        free(subtype);
        return -PX_EIO;
    }
    free(type);
    free(subtype);
    if (status != 0) {
        snprintf(svcmsg_, sizeof svcmsg_, "service failed: %s", data);
        free(data);
        *appcode = (int)status;
        return -PX_ESVC;
    }
    *odata = data;
    *olen = (int)dlen;
    return 0;
}

int px_acall(const char *svc, char *idata, int ilen, int flags)
{
    (void)flags;
    if (conn_ < 0)
        return -PX_ENOINIT;
    return wire_request(conn_, 1, svc, "CARRAY", "", idata, (uint32_t)(ilen < 0 ? 0 : ilen)) ? -PX_EIO : 0;
}

int px_free(char *idata)
{
    free(idata);
    return 0;
}

const char *px_geterrstr(int pxerrno)
{
    switch (pxerrno) {
    case PX_ECONN: return "cannot connect to the server";
    case PX_ENOINIT: return "px_init has not been called";
    case PX_ESVC: return svcmsg_;
    case PX_EIO: return "connection to the server lost";
    default: return "unknown error";
    }
}
