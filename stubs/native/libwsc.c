/* Stand-in for the Tuxedo workstation client library (libwsc): the ATMI calls that
 * EI.Bea.Tuxedo.ATMI.TuxedoATMInterop imports. Typed buffers are real memory carrying their
 * type, subtype and size; tpinit connects over TCP to WSNADDR (set with tuxputenv, "//host:port");
 * tpcall and tpacall send the service name and the buffer to the stand-in application server
 * (stubs/AppServer) with the protocol of wire.h. Single-context only. */
#include <stdio.h>
#include "wire.h"

#define TPEINVAL 4
#define TPENOENT 6
#define TPEOS 7
#define TPEPROTO 9
#define TPESYSTEM 12
#define TPSINGLECONTEXT 0
#define TPNULLCONTEXT (-2)
#define MAGIC 0x54505546

typedef struct {
    int magic;
    char type[9];
    char subtype[17];
    int size;
} header_t;

static __thread int tperrno_;
static int conn_ = -1;
static int descriptor_ = 0;
static char wsnaddr_[256];

static header_t *head(char *ptr)
{
    header_t *h = ptr ? (header_t *)(ptr - sizeof(header_t)) : NULL;
    return h && h->magic == MAGIC ? h : NULL;
}

static int fail(int err)
{
    tperrno_ = err;
    return -1;
}

int gettperrno(void) { return tperrno_; }

int tperrordetail(int flags) { (void)flags; return 0; }

const char *tpstrerror(int err)
{
    static const char *names[] = { "", "TPEABORT - transaction aborted", "TPEBADDESC - bad descriptor",
        "TPEBLOCK - blocking condition", "TPEINVAL - invalid arguments", "TPELIMIT - limit reached",
        "TPENOENT - no entry", "TPEOS - operating system error", "TPEPERM - permission denied",
        "TPEPROTO - protocol error", "TPESVCERR - service error", "TPESVCFAIL - application level service failure",
        "TPESYSTEM - system error (no connection to the server)", "TPETIME - timeout" };
    static __thread char other[32];
    if (err > 0 && err < (int)(sizeof names / sizeof names[0]))
        return names[err];
    snprintf(other, sizeof other, "TP error %d", err);
    return other;
}

char *tpalloc(const char *type, const char *subtype, int size)
{
    header_t *h;
    if (type == NULL || (strcmp(type, "CARRAY") && strcmp(type, "STRING") && strcmp(type, "TPINIT"))) {
        fail(TPENOENT);
        return NULL;
    }
    if (size < 0) {
        fail(TPEINVAL);
        return NULL;
    }
    h = calloc(1, sizeof(header_t) + (size_t)size + 1);
    if (h == NULL) {
        fail(TPEOS);
        return NULL;
    }
    h->magic = MAGIC;
    strncpy(h->type, type, 8);
    strncpy(h->subtype, subtype ? subtype : "", 16);
    h->size = size;
    return (char *)(h + 1);
}

char *tprealloc(char *ptr, int size)
{
    header_t *h = head(ptr);
    if (h == NULL || size < 0) {
        fail(TPEINVAL);
        return NULL;
    }
    h = realloc(h, sizeof(header_t) + (size_t)size + 1);
    if (h == NULL) {
        fail(TPEOS);
        return NULL;
    }
    h->size = size;
    return (char *)(h + 1);
}

void tpfree(char *ptr)
{
    header_t *h = head(ptr);
    if (h != NULL) {
        h->magic = 0;
        free(h);
    }
}

int tptypes(char *ptr, char *type, char *subtype)
{
    header_t *h = head(ptr);
    if (h == NULL)
        return fail(TPEINVAL);
    if (type)
        strcpy(type, h->type);
    if (subtype)
        strcpy(subtype, h->subtype);
    return h->size;
}

int tuxputenv(const char *env)
{
    if (strncmp(env, "WSNADDR=", 8) == 0) {
        strncpy(wsnaddr_, env + 8, sizeof wsnaddr_ - 1);
        wsnaddr_[sizeof wsnaddr_ - 1] = 0;
    }
    return putenv(strdup(env));
}

int tpinit(void *tpinfo)
{
    char host[200];
    const char *port;
    (void)tpinfo;
    if (conn_ >= 0)
        return 0;
    if (wire_split(wsnaddr_[0] ? wsnaddr_ : (getenv("WSNADDR") ? getenv("WSNADDR") : ""), host, sizeof host, &port))
        return fail(TPEINVAL);
    conn_ = wire_connect(host, port, 0);
    return conn_ < 0 ? fail(TPESYSTEM) : 0;
}

int tpterm(void)
{
    if (conn_ >= 0)
        close(conn_);
    conn_ = -1;
    return 0;
}

int tpgetctxt(int *context, int flags)
{
    (void)flags;
    *context = conn_ >= 0 ? TPSINGLECONTEXT : TPNULLCONTEXT;
    return 0;
}

int tpsetctxt(int context, int flags)
{
    (void)flags;
    return context == TPSINGLECONTEXT || context == TPNULLCONTEXT ? 0 : fail(TPEINVAL);
}

static int send_buffer(const char *svc, char *idata, int ilen, uint32_t flags)
{
    header_t *h = head(idata);
    if (conn_ < 0)
        return fail(TPEPROTO);
    if (h == NULL)
        return fail(TPEINVAL);
    if (ilen <= 0 && strcmp(h->type, "STRING") == 0)
        ilen = (int)strlen(idata) + 1;
    if (wire_request(conn_, flags, svc, h->type, h->subtype, idata, (uint32_t)(ilen < 0 ? 0 : ilen)))
        return fail(TPESYSTEM);
    return 0;
}

int tpcall(const char *svc, char *idata, int ilen, char **odata, int *olen, int flags)
{
    uint32_t status, tlen, slen, dlen;
    char *type = NULL, *subtype = NULL, *data = NULL;
    header_t *oh;
    int result = 0;
    (void)flags;
    if (send_buffer(svc, idata, ilen, 0))
        return -1;
    if (wire_get_u32(conn_, &status) || wire_get_part(conn_, &type, &tlen)
        || wire_get_part(conn_, &subtype, &slen) || wire_get_part(conn_, &data, &dlen)) {
        free(type);
        free(subtype);
        return fail(TPESYSTEM);
    }
    /* The reply comes back in *odata when its type fits, else in a new buffer of the reply's type. */
    oh = head(*odata);
    if (oh == NULL || strcmp(oh->type, type) || strcmp(oh->subtype, subtype)) {
        char *fresh = tpalloc(type, subtype, (int)dlen);
        if (fresh == NULL)
            result = -1;
        else {
            tpfree(*odata);
            *odata = fresh;
        }
    } else if (oh->size < (int)dlen) {
        char *bigger = tprealloc(*odata, (int)dlen);
        if (bigger == NULL)
            result = -1;
        else
            *odata = bigger;
    }
    if (result == 0) {
        memcpy(*odata, data, dlen);
        *olen = (int)dlen;
        if (status != 0)
            result = fail((int)status);
    }
    free(type);
    free(subtype);
    free(data);
    return result;
}

int tpacall(const char *svc, char *idata, int ilen, int flags)
{
    (void)flags;
    if (send_buffer(svc, idata, ilen, 1))
        return -1;
    return ++descriptor_;
}
