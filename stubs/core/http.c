/* Core stand-in (see core.c for the URL scheme and the agreements): the HTTP listener, requests, completables,
 * the routes and the default element handler. */
#define _GNU_SOURCE
#include "core.h"

#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define MAXSEG 32
#define MAX_HEADER (64 * 1024)
#define MAX_BODY ((size_t)1 << 30)

static const char *const g_kinds[ELEMENT_KINDS] = {"wall", "slab", "roof", "shell", "door", "window",
                                                   "skylight", "lamp", "beam", "column", "object", "opening"};

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;   /* requests, completables, routes, listener */
static pthread_mutex_t g_progress_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_listen_fd = -1;
static int g_port;
static int g_next_id;

int core_debug(void)
{
  static int v = -1;
  if (v < 0)
  {
    const char *e = getenv("SOLVERIA_CORE_LOG");
    v = e && *e && strcmp(e, "0") != 0;
  }
  return v;
}

static int timeout_s(void)
{
  static int v = 0;
  if (!v)
  {
    const char *e = getenv("SOLVERIA_CORE_TIMEOUT");
    int t = e ? atoi(e) : 0;
    v = t > 0 ? t : 60;
  }
  return v;
}

/* ======================================================================= requests */

typedef struct Req
{
  int refs;
  char method[16];
  char *target, *path, *query;   /* raw target, its path, its query without '?' ("" if none) */
  char *body;
  size_t body_len;
  int port;
  int completable;
  struct Req *next;
} Req;

static Req *g_reqs;

static Req *req_find(void *p)
{
  Req *q;
  for (q = g_reqs; q; q = q->next)
    if ((void *)q == p)
      return q;
  return NULL;
}

static Req *req_acquire(void *p)
{
  Req *q;
  pthread_mutex_lock(&g_lock);
  q = req_find(p);
  if (q)
    q->refs++;
  pthread_mutex_unlock(&g_lock);
  return q;
}

static void req_release(Req *q)
{
  Req **pp;
  int gone = 0;
  pthread_mutex_lock(&g_lock);
  if (--q->refs == 0)
  {
    for (pp = &g_reqs; *pp; pp = &(*pp)->next)
      if (*pp == q)
      {
        *pp = q->next;
        break;
      }
    gone = 1;
  }
  pthread_mutex_unlock(&g_lock);
  if (gone)
  {
    free(q->target);
    free(q->path);
    free(q->query);
    free(q->body);
    free(q);
  }
}

EXPORT u16 *HTTPRequest_GetURI(void *aRequest)
{
  Req *q;
  u16 *r;
  sbuf b = {0};
  pthread_mutex_lock(&g_lock);
  q = req_find(aRequest);
  if (q)
    sb_fmt(&b, "http://127.0.0.1:%d%s", q->port, q->target);
  pthread_mutex_unlock(&g_lock);
  r = bstr_from_utf8(b.p ? b.p : "");
  free(b.p);
  return r;
}

/* ======================================================================= completables */

enum { K_NONE, K_INT, K_STRING, K_STRINGS, K_HTTP };

typedef struct Comp
{
  int id, done, kind, code, streaming;
  char *s1, *s2, *ctype, *reason;
  sbuf body;
  struct timespec deadline;
  pthread_cond_t cond;
  struct Comp *next;
} Comp;

static Comp *g_comps;

static void deadline_from_now(struct timespec *t)
{
  clock_gettime(CLOCK_MONOTONIC, t);
  t->tv_sec += timeout_s();
}

static Comp *comp_new(void)
{
  Comp *c = calloc(1, sizeof *c);
  pthread_condattr_t at;
  if (!c)
    abort();
  pthread_condattr_init(&at);
  pthread_condattr_setclock(&at, CLOCK_MONOTONIC);
  pthread_cond_init(&c->cond, &at);
  pthread_condattr_destroy(&at);
  pthread_mutex_lock(&g_lock);
  if (++g_next_id <= 0)
    g_next_id = 1;
  c->id = g_next_id;
  deadline_from_now(&c->deadline);
  c->next = g_comps;
  g_comps = c;
  pthread_mutex_unlock(&g_lock);
  return c;
}

static Comp *comp_find(int id)
{
  Comp *c;
  for (c = g_comps; c; c = c->next)
    if (c->id == id)
      return c;
  return NULL;
}

/* waits for completion or the deadline (extended by stream writes), then takes c out of the table: no completion
 * can touch it afterwards. Answers whether it was completed. */
static int comp_wait_take(Comp *c)
{
  Comp **pp;
  int done;
  pthread_mutex_lock(&g_lock);
  while (!c->done)
  {
    int rc = pthread_cond_timedwait(&c->cond, &g_lock, &c->deadline);
    if (rc == ETIMEDOUT && !c->done)
    {
      struct timespec now;
      clock_gettime(CLOCK_MONOTONIC, &now);
      if (now.tv_sec > c->deadline.tv_sec || (now.tv_sec == c->deadline.tv_sec && now.tv_nsec >= c->deadline.tv_nsec))
        break;
    }
  }
  done = c->done;
  for (pp = &g_comps; *pp; pp = &(*pp)->next)
    if (*pp == c)
    {
      *pp = c->next;
      break;
    }
  pthread_mutex_unlock(&g_lock);
  return done;
}

static void comp_free(Comp *c)
{
  pthread_cond_destroy(&c->cond);
  free(c->s1);
  free(c->s2);
  free(c->ctype);
  free(c->reason);
  free(c->body.p);
  free(c);
}

/* completes id with a result (strings owned by the callee afterwards) */
static void comp_complete(int id, int kind, int code, char *s1, char *s2)
{
  Comp *c;
  pthread_mutex_lock(&g_lock);
  c = comp_find(id);
  if (c && !c->done && !c->streaming)
  {
    c->kind = kind;
    c->code = code;
    c->s1 = s1;
    c->s2 = s2;
    s1 = s2 = NULL;
    c->done = 1;
    pthread_cond_broadcast(&c->cond);
  }
  pthread_mutex_unlock(&g_lock);
  free(s1);
  free(s2);
}

static void comp_complete_http(int id, int status, const char *ctype, const char *reason, const void *data, size_t len)
{
  Comp *c;
  pthread_mutex_lock(&g_lock);
  c = comp_find(id);
  if (c && !c->done && !c->streaming)
  {
    c->kind = K_HTTP;
    c->code = status;
    c->ctype = xstrdup(ctype);
    c->reason = xstrdup(reason);
    sb_add(&c->body, data ? data : "", data ? len : 0);
    c->done = 1;
    pthread_cond_broadcast(&c->cond);
  }
  pthread_mutex_unlock(&g_lock);
}

EXPORT void CompleteCallback_Int(int aCompletableId, int aResultCode)
{
  comp_complete(aCompletableId, K_INT, aResultCode, NULL, NULL);
}

EXPORT void CompleteCallback_String(int aCompletableId, int aResultCode, const u16 *aResult)
{
  comp_complete(aCompletableId, K_STRING, aResultCode, u16_to_utf8(aResult), NULL);
}

EXPORT void CompleteCallback_Strings(int aCompletableId, int aResultCode, const u16 *aResult1, const u16 *aResult2)
{
  comp_complete(aCompletableId, K_STRINGS, aResultCode, u16_to_utf8(aResult1), u16_to_utf8(aResult2));
}

EXPORT void CompleteHTTPRequest(int aCompletableId, int aHTTPCode, const uint8_t *aData, int aDataLength, const char *aContentType,
                                const char *aResponseReason)
{
  comp_complete_http(aCompletableId, aHTTPCode, aContentType, aResponseReason, aData, aData && aDataLength > 0 ? (size_t)aDataLength : 0);
}

/* the stream handle is the completable id itself (never dangling); the answer is sent on OutputStream_Close */
EXPORT void *CompleteHTTPRequestDelayed(int aCompletableId, int aHTTPCode, const char *aReason)
{
  Comp *c;
  pthread_mutex_lock(&g_lock);
  c = comp_find(aCompletableId);
  if (c && !c->done && !c->streaming)
  {
    c->streaming = 1;
    c->kind = K_HTTP;
    c->code = aHTTPCode;
    c->ctype = xstrdup("application/octet-stream");
    c->reason = xstrdup(aReason);
    deadline_from_now(&c->deadline);
  }
  pthread_mutex_unlock(&g_lock);
  return (void *)(intptr_t)aCompletableId;
}

EXPORT void OutputStream_Write(void *aStream, const uint8_t *aBytes, int aOffset, int aLength)
{
  Comp *c;
  if (!aBytes || aOffset < 0 || aLength <= 0)
    return;
  pthread_mutex_lock(&g_lock);
  c = comp_find((int)(intptr_t)aStream);
  if (c && c->streaming && !c->done)
  {
    sb_add(&c->body, aBytes + aOffset, (size_t)aLength);
    deadline_from_now(&c->deadline);
  }
  pthread_mutex_unlock(&g_lock);
}

EXPORT void OutputStream_Flush(void *aStream)
{
  (void)aStream; /* collected until Close, sent with Content-Length */
}

EXPORT void OutputStream_Close(void *aStream)
{
  Comp *c;
  pthread_mutex_lock(&g_lock);
  c = comp_find((int)(intptr_t)aStream);
  if (c && c->streaming && !c->done)
  {
    c->done = 1;
    pthread_cond_broadcast(&c->cond);
  }
  pthread_mutex_unlock(&g_lock);
}

/* ======================================================================= routes registered by the add-in */

typedef struct Server
{
  char *name;
} Server;

typedef struct Route
{
  Server *server;
  HTTPServer_RequestCallback cb;
  char *address;
  char *segs[MAXSEG];
  int ns;
  struct Route *next;
} Route;

static Route *g_routes, *g_routes_tail;

static int split(const char *s, char **segs, int max, int decode);

EXPORT void *HTTPServer_Create(const char *aName)
{
  Server *s = calloc(1, sizeof *s);
  if (!s)
    abort();
  s->name = xstrdup(aName ? aName : "");
  return s;
}

static void route_free(Route *r)
{
  int i;
  for (i = 0; i < r->ns; i++)
    free(r->segs[i]);
  free(r->address);
  free(r);
}

/* removes the routes matching (server, handler, address); NULL = any */
static void routes_remove(Server *s, Route *h, const char *address)
{
  Route **pp = &g_routes, *r;
  g_routes_tail = NULL;
  while ((r = *pp))
  {
    if ((!s || r->server == s) && (!h || r == h) && (!address || strcmp(r->address, address) == 0))
    {
      *pp = r->next;
      route_free(r);
      continue;
    }
    g_routes_tail = r;
    pp = &r->next;
  }
}

EXPORT void HTTPServer_Delete(void *aServer)
{
  Server *s = aServer;
  if (!s)
    return;
  pthread_mutex_lock(&g_lock);
  routes_remove(s, NULL, NULL);
  pthread_mutex_unlock(&g_lock);
  free(s->name);
  free(s);
}

EXPORT void *HTTPServer_RegisterRequestHandler(void *aServer, HTTPServer_RequestCallback aCallback, const u16 *aAddress)
{
  Route *r = calloc(1, sizeof *r);
  sbuf b = {0};
  if (!r)
    abort();
  r->server = aServer;
  r->cb = aCallback;
  r->address = u16_to_utf8(aAddress);
  if (!r->address)
    r->address = xstrdup("");
  r->ns = split(r->address, r->segs, MAXSEG, 0);
  pthread_mutex_lock(&g_lock);
  if (g_routes_tail)
    g_routes_tail->next = r;
  else
    g_routes = r;
  g_routes_tail = r;
  pthread_mutex_unlock(&g_lock);
  sb_str(&b, ",\"address\":");
  sb_json_str(&b, r->address);
  event_add("RegisterRequestHandler", b.p);
  free(b.p);
  return r;
}

EXPORT void HTTPServer_UnregisterRequestHandler(void *aServer, void *aHandler, const u16 *aAddress)
{
  char *address = u16_to_utf8(aAddress);
  sbuf b = {0};
  pthread_mutex_lock(&g_lock);
  routes_remove(aServer, aHandler, aHandler ? NULL : address);
  pthread_mutex_unlock(&g_lock);
  sb_str(&b, ",\"address\":");
  sb_json_str(&b, address);
  event_add("UnregisterRequestHandler", b.p);
  free(b.p);
  free(address);
}

/* pattern segments: literal, "(name)" = one segment, "(name*)" = the rest (possibly empty) */
static int route_match(const Route *r, char **segs, int ns)
{
  int i;
  for (i = 0; i < r->ns; i++)
  {
    const char *p = r->segs[i];
    size_t n = strlen(p);
    if (p[0] == '(' && n >= 3 && p[n - 1] == ')' && p[n - 2] == '*')
      return 1;
    if (i >= ns)
      return 0;
    if (p[0] == '(' && n >= 2 && p[n - 1] == ')')
      continue;
    if (strcmp(p, segs[i]) != 0)
      return 0;
  }
  return i == ns;
}

/* ======================================================================= helpers */

typedef struct
{
  int status;
  char *ctype, *reason, *body;
  size_t len;
} Resp;

static const char *JSON = "application/json; charset=utf-8";

static int resp_set(Resp *r, int status, const char *ctype, char *body, size_t len)
{
  free(r->body);
  free(r->ctype);
  r->status = status;
  r->ctype = xstrdup(ctype);
  r->body = body;
  r->len = len;
  return 0;
}

static int resp_json(Resp *r, int status, char *json)
{
  resp_set(r, status, JSON, json, strlen(json));
  return 0;
}

static int resp_err(Resp *r, int status, const char *msg)
{
  sbuf b = {0};
  sb_str(&b, "{\"error\":");
  sb_json_str(&b, msg);
  sb_str(&b, "}");
  resp_json(r, status, sb_take(&b));
  return 0;
}

static int resp_code_err(Resp *r, int status, int code, const char *msg)
{
  sbuf b = {0};
  sb_fmt(&b, "{\"error\":%d,\"message\":", code);
  sb_json_str(&b, msg);
  sb_str(&b, "}");
  resp_json(r, status, sb_take(&b));
  return 0;
}

/* a handler's error code; its JSON text (e.g. {"error":..}) is answered as is, other text as "message" */
static int map_code(int rc);
static int resp_handler_error(Resp *r, int rc, char *s)
{
  if (s && *s == '{')
    return resp_json(r, map_code(rc), s);
  resp_code_err(r, map_code(rc), rc, s);
  free(s);
  return 0;
}

static int map_code(int rc)
{
  if (rc == 0)
    return 200;
  if (rc >= 100 && rc <= 599)
    return rc;
  return 500;
}

static int is_2xx(int status)
{
  return status >= 200 && status < 300;
}

static int hexv(int c)
{
  if (c >= '0' && c <= '9')
    return c - '0';
  if (c >= 'a' && c <= 'f')
    return c - 'a' + 10;
  if (c >= 'A' && c <= 'F')
    return c - 'A' + 10;
  return -1;
}

static char *url_decode(const char *s, size_t n, int plus)
{
  char *r = malloc(n + 1), *w = r;
  size_t i;
  if (!r)
    abort();
  for (i = 0; i < n; i++)
  {
    if (s[i] == '%' && i + 2 < n && hexv((unsigned char)s[i + 1]) >= 0 && hexv((unsigned char)s[i + 2]) >= 0)
    {
      *w++ = (char)(hexv((unsigned char)s[i + 1]) * 16 + hexv((unsigned char)s[i + 2]));
      i += 2;
    }
    else if (plus && s[i] == '+')
      *w++ = ' ';
    else
      *w++ = s[i];
  }
  *w = 0;
  return r;
}

/* splits on '/', skipping empty segments; returns the count */
static int split(const char *s, char **segs, int max, int decode)
{
  int n = 0;
  while (s && *s && n < max)
  {
    const char *e;
    while (*s == '/')
      s++;
    if (!*s)
      break;
    e = strchr(s, '/');
    if (!e)
      e = s + strlen(s);
    segs[n++] = decode ? url_decode(s, (size_t)(e - s), 0) : xstrndup(s, (size_t)(e - s));
    s = e;
  }
  return n;
}

/* decoded value of query parameter `name` or NULL */
static char *qget(const char *query, const char *name)
{
  const char *p = query;
  size_t nl = strlen(name);
  while (p && *p)
  {
    const char *e = strchr(p, '&'), *eq;
    size_t len = e ? (size_t)(e - p) : strlen(p);
    eq = memchr(p, '=', len);
    if ((eq ? (size_t)(eq - p) : len) == nl && strncmp(p, name, nl) == 0)
      return eq ? url_decode(eq + 1, len - (size_t)(eq + 1 - p), 1) : xstrdup("");
    p = e ? e + 1 : NULL;
  }
  return NULL;
}

static int qint(const char *query, const char *name, int def)
{
  char *v = qget(query, name), *end;
  long l;
  if (!v)
    return def;
  l = strtol(v, &end, 10);
  if (end == v)
    l = def;
  free(v);
  return (int)l;
}

static int parse_int(const char *s, int *out)
{
  char *end;
  long l = strtol(s, &end, 10);
  if (!*s || *end)
    return 0;
  *out = (int)l;
  return 1;
}

/* takes a BSTR out of a slot: UTF-8 copy, frees the BSTR */
static char *take_bstr(u16 *b)
{
  char *s = bstr_to_utf8(b);
  bstr_free(b);
  return s;
}

/* ======================================================================= built-in routes */

static int route_events(Req *q, char **segs, int ns, Resp *r)
{
  (void)segs;
  if (ns != 1)
    return resp_err(r, 404, "not found");
  if (strcmp(q->method, "GET") != 0)
    return resp_err(r, 405, "method not allowed");
  resp_json(r, 200, events_json(qint(q->query, "since", 0)));
  return 0;
}

/* calls a `ref string` getter and answers its JSON */
static int answer_getter(Resp *r, i1 ok, u16 *slot, const char *what)
{
  char *s = take_bstr(slot);
  if (!ok)
  {
    free(s);
    return resp_err(r, 500, what);
  }
  resp_json(r, 200, s && *s ? s : (free(s), xstrdup("{}")));
  return 0;
}

static int route_status(Addon *a, Req *q, char **segs, int ns, Resp *r)
{
  int get = strcmp(q->method, "GET") == 0, post = strcmp(q->method, "POST") == 0;
  const char *what = ns == 2 ? segs[1] : "";
  u16 *slot = NULL;
  if (ns != 2)
    return resp_err(r, 404, "not found");
  if (!a || !a->status.registered)
    return resp_err(r, 503, "no status handler registered");
  if (strcmp(what, "info") == 0)
  {
    i1 ok;
    if (!get)
      return resp_err(r, 405, "method not allowed");
    if (!a->status.getAddonInfo)
      return resp_err(r, 501, "not supported by the add-in");
    ok = a->status.getAddonInfo(&slot);
    return answer_getter(r, ok, slot, "the add-in failed");
  }
  if (strcmp(what, "selection") == 0)
  {
    if (get)
    {
      i1 ok;
      if (!a->status.getSelection)
        return resp_err(r, 501, "not supported by the add-in");
      ok = a->status.getSelection(&slot, (i1)(qint(q->query, "details", 0) != 0));
      return answer_getter(r, ok, slot, "the add-in failed");
    }
    if (post)
    {
      u16 *in;
      if (!a->status.setSelection)
        return resp_err(r, 501, "not supported by the add-in");
      in = slot = bstr_from_utf8n(q->body, q->body_len);
      a->status.setSelection(&slot);
      if (slot != in)
        bstr_free(slot);
      bstr_free(in);
      return resp_json(r, 200, xstrdup("{\"result\":\"ok\"}"));
    }
    return resp_err(r, 405, "method not allowed");
  }
  if (strcmp(what, "reload") == 0)
  {
    if (!get && !post)
      return resp_err(r, 405, "method not allowed");
    if (!a->status.reload)
      return resp_err(r, 501, "not supported by the add-in");
    a->status.reload();
    return resp_json(r, 200, xstrdup("{\"result\":\"ok\"}"));
  }
  resp_err(r, 404, "not found");
  return 0;
}

static int route_attributes(Addon *a, Req *q, char **segs, int ns, Resp *r)
{
  int get = strcmp(q->method, "GET") == 0, post = strcmp(q->method, "POST") == 0;
  int type = 0, props = qint(q->query, "properties", -1), rc;
  u16 *slot = NULL;
  if (!a || !a->attr.registered)
    return resp_err(r, 503, "no attribute handler registered");
  if (ns < 2 || ns > 4 || !parse_int(segs[1], &type))
    return resp_err(r, 404, "not found (/attributes/<int type>[/<id>[/userdata]])");
  if (ns == 2)
  {
    char *s;
    if (!get)
      return resp_err(r, 405, "method not allowed");
    if (!a->attr.list)
      return resp_err(r, 501, "not supported by the add-in");
    rc = a->attr.list(type, props, &slot);
    s = take_bstr(slot);
    if (!is_2xx(map_code(rc)))
      return resp_handler_error(r, rc, s);
    return resp_json(r, map_code(rc), s && *s ? s : (free(s), xstrdup("{}")));
  }
  if (ns == 3)
  {
    if (get)
    {
      char *s;
      if (!a->attr.get)
        return resp_err(r, 501, "not supported by the add-in");
      rc = a->attr.get(type, segs[2], props, &slot);
      s = take_bstr(slot);
      if (!is_2xx(map_code(rc)))
        return resp_handler_error(r, rc, s);
      if (!s || !*s)
      {
        free(s);
        return resp_err(r, 404, "no such attribute");
      }
      return resp_json(r, map_code(rc), s);
    }
    if (post)
    {
      size_t n;
      u16 *body;
      sbuf b = {0};
      if (!a->attr.set)
        return resp_err(r, 501, "not supported by the add-in");
      body = utf8_to_u16(q->body ? q->body : "", q->body_len, &n);
      rc = a->attr.set(type, segs[2], body);
      free(body);
      sb_fmt(&b, "{\"result\":%d}", rc);
      return resp_json(r, map_code(rc), sb_take(&b));
    }
    return resp_err(r, 405, "method not allowed");
  }
  if (strcmp(segs[3], "userdata") != 0)
    return resp_err(r, 404, "not found");
  if (get)
  {
    char *s;
    if (!a->attr.getUserData)
      return resp_err(r, 501, "not supported by the add-in");
    rc = a->attr.getUserData(type, segs[2], &slot);
    s = slot ? take_bstr(slot) : NULL;
    if (!is_2xx(map_code(rc)))
      return resp_handler_error(r, rc, s);
    if (!s)
      return resp_err(r, 404, "no user data");
    return resp_set(r, map_code(rc), "application/xml; charset=utf-8", s, strlen(s));
  }
  if (post)
  {
    u16 *in;
    sbuf b = {0};
    if (!a->attr.setUserData)
      return resp_err(r, 501, "not supported by the add-in");
    in = slot = bstr_from_utf8n(q->body, q->body_len);
    rc = a->attr.setUserData(type, segs[2], &slot);
    if (slot != in)
      bstr_free(slot);
    bstr_free(in);
    sb_fmt(&b, "{\"result\":%d}", rc);
    return resp_json(r, map_code(rc), sb_take(&b));
  }
  resp_err(r, 405, "method not allowed");
  return 0;
}

static int route_settings(Req *q, char **segs, int ns, Resp *r)
{
  ProjectSettingsReg ps = core_project_settings();
  int get = strcmp(q->method, "GET") == 0, post = strcmp(q->method, "POST") == 0;
  if (ns == 2 && strcmp(segs[1], "offset") == 0)
  {
    TPoint3D pt = {0, 0, 0};
    sbuf b = {0};
    if (!get)
      return resp_err(r, 405, "method not allowed");
    if (!ps.offset)
      return resp_err(r, 503, "no project settings registered");
    if (!ps.offset(&pt))
      return resp_err(r, 500, "the add-in gave no offset");
    sb_fmt(&b, "{\"x\":%.17g,\"y\":%.17g,\"z\":%.17g}", pt.x, pt.y, pt.z);
    return resp_json(r, 200, sb_take(&b));
  }
  if (ns != 1)
    return resp_err(r, 404, "not found");
  if (get || post)
  {
    Comp *c;
    int done;
    if (get ? !ps.sync : !ps.save)
      return resp_err(r, 503, "no project settings registered");
    c = comp_new();
    if (get)
      ps.sync(c->id);
    else
    {
      size_t n;
      u16 *body = utf8_to_u16(q->body ? q->body : "", q->body_len, &n);
      ps.save(body, c->id);
      free(body);
    }
    done = comp_wait_take(c);
    if (!done)
      resp_err(r, 504, "the add-in did not answer in time");
    else if (c->code != 0)
      resp_code_err(r, 500, c->code, c->s1);
    else if (get)
      resp_json(r, 200, xstrdup(c->s1 && *c->s1 ? c->s1 : "{}"));
    else
      resp_json(r, 200, xstrdup("{\"result\":0}"));
    comp_free(c);
    return 0;
  }
  resp_err(r, 405, "method not allowed");
  return 0;
}

static int route_download(Addon *a, Req *q, int ns, Resp *r)
{
  char *dir;
  Comp *c;
  u16 *wdir;
  size_t n;
  if (ns != 1)
    return resp_err(r, 404, "not found");
  if (strcmp(q->method, "POST") != 0)
    return resp_err(r, 405, "method not allowed");
  if (!a || !a->processFiles)
    return resp_err(r, 503, "no ProcessFilesOfDirectory callback");
  dir = qget(q->query, "dir");
  if (!dir || !*dir)
  {
    free(dir);
    return resp_err(r, 400, "dir missing");
  }
  c = comp_new();
  wdir = utf8_to_u16(dir, strlen(dir), &n);
  a->processFiles(wdir, c->id);
  free(wdir);
  free(dir);
  if (!comp_wait_take(c))
    resp_err(r, 504, "the add-in did not answer in time");
  else if (c->code != 0)
    resp_code_err(r, 500, c->code, c->s1);
  else
    resp_json(r, 200, xstrdup("{\"result\":0}"));
  comp_free(c);
  return 0;
}

static int route_credentials(Addon *a, Req *q, int ns, Resp *r)
{
  char *uri, *realm;
  u16 *wuri, *wrealm;
  size_t n;
  Comp *c;
  if (ns != 1)
    return resp_err(r, 404, "not found");
  if (strcmp(q->method, "GET") != 0)
    return resp_err(r, 405, "method not allowed");
  if (!a || !a->getCredentials)
    return resp_err(r, 503, "no GetCredentialsForRealm callback");
  uri = qget(q->query, "uri");
  realm = qget(q->query, "realm");
  wuri = utf8_to_u16(uri ? uri : "", uri ? strlen(uri) : 0, &n);
  wrealm = utf8_to_u16(realm ? realm : "", realm ? strlen(realm) : 0, &n);
  c = comp_new();
  a->getCredentials(wuri, (i1)(qint(q->query, "proxy", 0) != 0), wrealm, qint(q->query, "error", 0), c->id);
  free(wuri);
  free(wrealm);
  free(uri);
  free(realm);
  if (!comp_wait_take(c))
    resp_err(r, 504, "the add-in did not answer in time");
  else if (c->code != 0 || c->kind != K_STRINGS)
    resp_code_err(r, 403, c->code, c->s1);
  else
  {
    sbuf b = {0};
    sb_str(&b, "{\"user\":");
    sb_json_str(&b, c->s1 ? c->s1 : "");
    sb_str(&b, ",\"password\":");
    sb_json_str(&b, c->s2 ? c->s2 : "");
    sb_str(&b, "}");
    resp_json(r, 200, sb_take(&b));
  }
  comp_free(c);
  return 0;
}

static int route_progress(Addon *a, Req *q, int ns, Resp *r)
{
  static const char *const cmds[] = {"show", "phase", "value", "hide"};
  char *body, *cmd = NULL, *title = NULL, *phase = NULL;
  double d;
  int command = -1, i, rc;
  ProgressWindowInfo info;
  ProgressWindowHandler_HandleCommand h;
  u16 *wtitle, *wphase;
  size_t n;
  sbuf b = {0};
  if (ns != 1)
    return resp_err(r, 404, "not found");
  if (strcmp(q->method, "POST") != 0)
    return resp_err(r, 405, "method not allowed");
  if (!a || !a->initProgress)
    return resp_err(r, 503, "no InitProgressWindow callback");
  body = xstrndup(q->body ? q->body : "", q->body_len);
  json_get_string(body, "cmd", &cmd);
  for (i = 0; cmd && i < 4; i++)
    if (strcmp(cmd, cmds[i]) == 0)
      command = i;
  if (command < 0)
  {
    free(body);
    free(cmd);
    return resp_err(r, 400, "cmd must be show, phase, value or hide");
  }
  memset(&info, 0, sizeof info);
  json_get_string(body, "title", &title);
  json_get_string(body, "phase", &phase);
  if (json_get_number(body, "phases", &d))
    info.iPhases = (int32_t)d;
  if (json_get_number(body, "value", &d))
    info.iValue = d;
  if (json_get_number(body, "min", &d))
    info.iMinValue = d;
  info.iMaxValue = 100;
  if (json_get_number(body, "max", &d))
    info.iMaxValue = d;
  wtitle = utf8_to_u16(title ? title : "", title ? strlen(title) : 0, &n);
  wphase = utf8_to_u16(phase ? phase : "", phase ? strlen(phase) : 0, &n);
  info.iTitle = wtitle;
  info.iPhaseTitle = wphase;
  pthread_mutex_lock(&g_progress_lock);
  if (!a->progress)
    a->progress = a->initProgress(a->mainWindow);
  h = a->progress;
  if (h)
    rc = h(info, command);
  pthread_mutex_unlock(&g_progress_lock);
  if (!h)
    resp_err(r, 503, "the add-in gave no progress window");
  else
  {
    sb_fmt(&b, "{\"result\":%d}", rc);
    resp_json(r, 200, sb_take(&b));
  }
  free(wtitle);
  free(wphase);
  free(title);
  free(phase);
  free(cmd);
  free(body);
  return 0;
}

/* answer of a completable that stands for an HTTP request (registered handlers, elements) */
static int answer_http(Comp *c, int done, Resp *r)
{
  if (!done)
    return resp_err(r, 504, "the add-in did not answer in time");
  if (c->kind == K_HTTP)
  {
    int status = c->code >= 100 && c->code <= 599 ? c->code : 500;
    const char *ct = c->ctype && *c->ctype ? c->ctype : "text/plain; charset=utf-8";
    size_t len = c->body.n;
    resp_set(r, status, ct, sb_take(&c->body), len);
    if (c->reason && *c->reason)
      r->reason = xstrdup(c->reason);
    return 0;
  }
  if (c->code != 0)
    return resp_code_err(r, map_code(c->code), c->code, c->s1);
  if (c->s1 && *c->s1)
    return resp_json(r, 200, xstrdup(c->s1));
  {
    sbuf b = {0};
    sb_fmt(&b, "{\"result\":%d}", c->code);
    resp_json(r, 200, sb_take(&b));
  }
  return 0;
}

static int route_registered(Req *q, char **segs, int ns, Resp *r)
{
  Route *rt;
  HTTPServer_RequestCallback cb = NULL;
  Comp *c;
  pthread_mutex_lock(&g_lock);
  for (rt = g_routes; rt; rt = rt->next)
    if (route_match(rt, segs, ns))
    {
      cb = rt->cb;
      break;
    }
  pthread_mutex_unlock(&g_lock);
  if (!cb)
    return resp_err(r, 404, "not found");
  c = comp_new();
  q->completable = c->id;
  cb(q, c->id);
  answer_http(c, comp_wait_take(c), r);
  comp_free(c);
  return 0;
}

/* ======================================================================= elements */

typedef struct
{
  TKindHandler_CB cb;
  ElementReg *e;
  int kind;
  StrVec *ids;
} DeleteCtx;

static void do_delete(void *p)
{
  DeleteCtx *d = p;
  if (d->cb.Delete)
    d->cb.Delete(d->ids);
  else if (d->e->del)
    d->e->del(d->kind, d->ids);
}

static void json_ids(sbuf *b, const StrVec *v)
{
  int i;
  sb_str(b, "[");
  for (i = 0; i < v->n; i++)
  {
    if (i)
      sb_str(b, ",");
    sb_json_str(b, v->items[i]);
  }
  sb_str(b, "]");
}

static int strvec_has(const StrVec *v, const char *s)
{
  int i;
  for (i = 0; i < v->n; i++)
    if (strcmp(v->items[i], s) == 0)
      return 1;
  return 0;
}

/* the kind's ids into v; 0 when the kind can't list */
static int list_kind(TKindHandler_CB *cb, ElementReg *e, int k, StrVec *v)
{
  if (cb->List)
    cb->List(v);
  else if (e->list)
    e->list(k, v);
  else
    return 0;
  return 1;
}

static void element_default(ElementReg *e, Req *q, Resp *r)
{
  char *segs[MAXSEG];
  int ns = split(q->path, segs, MAXSEG, 1), k = -1, i;
  int get = strcmp(q->method, "GET") == 0, post = strcmp(q->method, "POST") == 0, del = strcmp(q->method, "DELETE") == 0;
  TKindHandler_CB cb;
  Addon *a = (Addon *)(void *)((char *)e - offsetof(Addon, elem));
  memset(&cb, 0, sizeof cb);
  for (i = 0; ns >= 2 && i < ELEMENT_KINDS; i++)
    if (strcmp(segs[1], g_kinds[i]) == 0)
      k = i;
  if (ns < 2 || ns > 3 || k < 0)
  {
    resp_err(r, 404, "not found (/elements/<kind>[/<id>|/features])");
    goto end;
  }
  if (e->get[k])
    e->get[k](&cb);
  if (ns == 2 && get)
  {
    StrVec *v = strvec_new();
    sbuf b = {0};
    if (!list_kind(&cb, e, k, v))
    {
      strvec_free(v);
      resp_err(r, 501, "listing not supported for this kind");
      goto end;
    }
    json_ids(&b, v);
    strvec_free(v);
    resp_json(r, 200, sb_take(&b));
  }
  else if (ns == 2 && del)
  {
    DeleteCtx d;
    char *ids = qget(q->query, "ids"), *p, *tok;
    sbuf b = {0};
    StrVec *before, *after, *gone;
    if (!cb.Delete && !e->del)
    {
      free(ids);
      resp_err(r, 501, "deleting not supported for this kind");
      goto end;
    }
    d.cb = cb;
    d.e = e;
    d.kind = k;
    d.ids = strvec_new();
    for (p = ids; p; p = tok)
    {
      tok = strchr(p, ',');
      if (tok)
        *tok++ = 0;
      if (*p)
        strvec_add(d.ids, p);
    }
    free(ids);
    before = strvec_new();
    list_kind(&cb, e, k, before);
    if (d.ids->n)
    {
      char name[64];
      snprintf(name, sizeof name, "Delete %s elements", g_kinds[k]);
      core_undoable(a, name, do_delete, &d);
    }
    /* deleted: the requested ids that the kind listed before and no longer lists */
    after = strvec_new();
    gone = strvec_new();
    list_kind(&cb, e, k, after);
    for (i = 0; i < d.ids->n; i++)
      if (strvec_has(before, d.ids->items[i]) && !strvec_has(after, d.ids->items[i]))
        strvec_add(gone, d.ids->items[i]);
    sb_str(&b, "{\"deleted\":");
    json_ids(&b, gone);
    sb_str(&b, "}");
    strvec_free(d.ids);
    strvec_free(before);
    strvec_free(after);
    strvec_free(gone);
    resp_json(r, 200, sb_take(&b));
  }
  else if (ns == 3 && get && strcmp(segs[2], "features") == 0)
  {
    sbuf b = {0};
    int f, op = qint(q->query, "op", -1);
    if (!cb.Features)
    {
      resp_err(r, 501, "features not supported for this kind");
      goto end;
    }
    f = cb.Features(k);
    sb_str(&b, "{\"kind\":");
    sb_json_str(&b, g_kinds[k]);
    sb_fmt(&b, ",\"type\":%d,\"features\":%d", k, f);
    if (op >= 0)
      sb_fmt(&b, ",\"op\":%d,\"supported\":%s", op, op && (f & op) == op ? "true" : "false");
    sb_str(&b, "}");
    resp_json(r, 200, sb_take(&b));
  }
  else if (ns == 3 && get)
  {
    sbuf b = {0};
    u16 *in, *slot;
    char *s;
    if (!cb.GetInfo)
    {
      resp_err(r, 501, "info not supported for this kind");
      goto end;
    }
    sb_str(&b, "{\"Header\":{\"Id\":");
    sb_json_str(&b, segs[2]);
    sb_str(&b, "}}");
    in = slot = bstr_from_utf8(b.p);
    free(b.p);
    cb.GetInfo(qint(q->query, "details", -1), &slot);
    if (slot == in || !slot)
    {
      bstr_free(in);
      resp_err(r, 404, "no such element");
      goto end;
    }
    s = take_bstr(slot);
    bstr_free(in);
    resp_json(r, 200, s);
  }
  else if (ns == 2 && post)
  {
    u16 *in, *slot, *id;
    char *s;
    int details;
    sbuf b = {0};
    if (!cb.SetInfo)
    {
      resp_err(r, 501, "creating not supported for this kind");
      goto end;
    }
    in = slot = bstr_from_utf8n(q->body, q->body_len);
    details = qint(q->query, "details", 0xFFFF);
    if (!(details >> 16))
      details |= 1 << 16 | 1 << 17 | 1 << 18;   /* no batch bits: a batch of one */
    id = cb.SetInfo(details, &slot);
    if (slot != in)
      bstr_free(slot);
    bstr_free(in);
    if (!id)
    {
      resp_err(r, 500, "the add-in created nothing");
      goto end;
    }
    s = take_bstr(id);
    sb_str(&b, "{\"id\":");
    sb_json_str(&b, s);
    sb_str(&b, "}");
    free(s);
    resp_json(r, 200, sb_take(&b));
  }
  else
    resp_err(r, 405, "method not allowed");
end:
  for (i = 0; i < ns; i++)
    free(segs[i]);
}

/* the core's default for /elements/...: answers the request's completable */
EXPORT void ElementHandler_DefaultRequestHandle(void *aHandler, void *aRequest)
{
  Req *q = req_acquire(aRequest);
  Addon *a;
  ElementReg *e = aHandler;
  Resp r = {0};
  if (!q)
    return;
  if (!e)
  {
    a = core_addon();
    e = a ? &a->elem : NULL;
  }
  if (e)
    element_default(e, q, &r);
  else
    resp_err(&r, 503, "no element handler registered");
  comp_complete_http(q->completable, r.status, r.ctype, r.reason, r.body, r.len);
  free(r.body);
  free(r.ctype);
  free(r.reason);
  req_release(q);
}

static int route_elements(Addon *a, Req *q, Resp *r)
{
  Comp *c;
  if (!a || !a->elem.registered)
    return resp_err(r, 503, "no element handler registered");
  c = comp_new();
  q->completable = c->id;
  if (!a->elem.handleRequest || !a->elem.handleRequest(&a->elem, q, c->id))
    ElementHandler_DefaultRequestHandle(&a->elem, q);
  answer_http(c, comp_wait_take(c), r);
  comp_free(c);
  return 0;
}

/* ======================================================================= dispatch */

static void dispatch(Req *q, Resp *r)
{
  char *segs[MAXSEG];
  int ns = split(q->path, segs, MAXSEG, 1), i;
  Addon *a = core_addon();
  const char *s0 = ns ? segs[0] : "";
  if (strcmp(s0, "events") == 0)
    route_events(q, segs, ns, r);
  else if (strcmp(s0, "status") == 0)
    route_status(a, q, segs, ns, r);
  else if (strcmp(s0, "attributes") == 0)
    route_attributes(a, q, segs, ns, r);
  else if (strcmp(s0, "settings") == 0)
    route_settings(q, segs, ns, r);
  else if (strcmp(s0, "elements") == 0)
    route_elements(a, q, r);
  else if (strcmp(s0, "download") == 0)
    route_download(a, q, ns, r);
  else if (strcmp(s0, "credentials") == 0)
    route_credentials(a, q, ns, r);
  else if (strcmp(s0, "progress") == 0)
    route_progress(a, q, ns, r);
  else
    route_registered(q, segs, ns, r);
  for (i = 0; i < ns; i++)
    free(segs[i]);
  if (!r->status)
    resp_err(r, 500, "no answer");
}

/* ======================================================================= connections */

static const char *reason_of(int s)
{
  switch (s)
  {
  case 100: return "Continue";
  case 200: return "OK";
  case 201: return "Created";
  case 202: return "Accepted";
  case 204: return "No Content";
  case 206: return "Partial Content";
  case 301: return "Moved Permanently";
  case 302: return "Found";
  case 304: return "Not Modified";
  case 400: return "Bad Request";
  case 401: return "Unauthorized";
  case 403: return "Forbidden";
  case 404: return "Not Found";
  case 405: return "Method Not Allowed";
  case 409: return "Conflict";
  case 411: return "Length Required";
  case 413: return "Payload Too Large";
  case 431: return "Request Header Fields Too Large";
  case 500: return "Internal Server Error";
  case 501: return "Not Implemented";
  case 502: return "Bad Gateway";
  case 503: return "Service Unavailable";
  case 504: return "Gateway Timeout";
  default: return s < 300 ? "OK" : s < 400 ? "Redirect" : s < 500 ? "Client Error" : "Server Error";
  }
}

static int send_all(int fd, const char *p, size_t n)
{
  while (n > 0)
  {
    ssize_t k = send(fd, p, n, MSG_NOSIGNAL);
    if (k < 0 && errno == EINTR)
      continue;
    if (k <= 0)
      return -1;
    p += k;
    n -= (size_t)k;
  }
  return 0;
}

static void send_resp(int fd, Resp *r, int head_only)
{
  sbuf h = {0};
  const char *reason = r->reason && *r->reason ? r->reason : reason_of(r->status);
  sb_fmt(&h, "HTTP/1.1 %d %s\r\nServer: SolveRia core stand-in\r\nContent-Type: %s\r\nContent-Length: %lu\r\n"
             "Access-Control-Allow-Origin: *\r\nConnection: close\r\n\r\n",
         r->status, reason, r->ctype ? r->ctype : JSON, (unsigned long)r->len);
  if (send_all(fd, h.p, h.n) == 0 && !head_only && r->len)
    send_all(fd, r->body, r->len);
  free(h.p);
}

static void simple_answer(int fd, int status, const char *msg)
{
  Resp r = {0};
  resp_err(&r, status, msg);
  send_resp(fd, &r, 0);
  free(r.body);
  free(r.ctype);
}

static ssize_t recv_some(int fd, char *buf, size_t n)
{
  for (;;)
  {
    ssize_t k = recv(fd, buf, n, 0);
    if (k < 0 && errno == EINTR)
      continue;
    return k;
  }
}

/* header value (trimmed, malloc'd) of `name` in the header block, or NULL */
static char *header_get(const char *headers, const char *name)
{
  const char *p = headers;
  size_t nl = strlen(name);
  while (p && *p)
  {
    const char *e = strstr(p, "\r\n");
    size_t len = e ? (size_t)(e - p) : strlen(p);
    if (len > nl && p[nl] == ':' && strncasecmp(p, name, nl) == 0)
    {
      const char *v = p + nl + 1;
      const char *end = p + len;
      while (v < end && (*v == ' ' || *v == '\t'))
        v++;
      while (end > v && (end[-1] == ' ' || end[-1] == '\t'))
        end--;
      return xstrndup(v, (size_t)(end - v));
    }
    p = e ? e + 2 : NULL;
  }
  return NULL;
}

static void *conn_main(void *arg)
{
  int fd = (int)(intptr_t)arg;
  struct timeval tv = {30, 0};
  sbuf in = {0};
  char buf[16384], *hend = NULL, *line_end, *sp1, *sp2, *v;
  size_t hlen, clen = 0;
  Req *q = NULL;
  Resp r = {0};
  setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
  setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
  while (!hend)
  {
    ssize_t k = recv_some(fd, buf, sizeof buf);
    if (k <= 0)
      goto done;
    sb_add(&in, buf, (size_t)k);
    hend = strstr(in.p, "\r\n\r\n");
    if (!hend && in.n > MAX_HEADER)
    {
      simple_answer(fd, 431, "header too large");
      goto done;
    }
  }
  hlen = (size_t)(hend - in.p) + 4;
  *hend = 0;
  line_end = strstr(in.p, "\r\n");
  if (line_end)
    *line_end = 0;
  sp1 = strchr(in.p, ' ');
  sp2 = sp1 ? strchr(sp1 + 1, ' ') : NULL;
  if (!sp1 || !sp2 || (size_t)(sp1 - in.p) >= sizeof q->method || sp1[1] != '/')
  {
    simple_answer(fd, 400, "bad request line");
    goto done;
  }
  q = calloc(1, sizeof *q);
  if (!q)
    abort();
  q->refs = 1;
  memcpy(q->method, in.p, (size_t)(sp1 - in.p));
  q->target = xstrndup(sp1 + 1, (size_t)(sp2 - sp1 - 1));
  {
    char *qm = strchr(q->target, '?');
    q->path = qm ? xstrndup(q->target, (size_t)(qm - q->target)) : xstrdup(q->target);
    q->query = xstrdup(qm ? qm + 1 : "");
  }
  if (line_end)
  {
    const char *headers = line_end + 2;
    v = header_get(headers, "Transfer-Encoding");
    if (v && strcasecmp(v, "identity") != 0)
    {
      free(v);
      simple_answer(fd, 411, "send the body with Content-Length");
      goto done;
    }
    free(v);
    v = header_get(headers, "Content-Length");
    if (v)
    {
      char *end;
      unsigned long long l = strtoull(v, &end, 10);
      int bad = end == v || *end || l > MAX_BODY;
      free(v);
      if (bad)
      {
        simple_answer(fd, 413, "bad or too large Content-Length");
        goto done;
      }
      clen = (size_t)l;
    }
    v = header_get(headers, "Expect");
    if (v && strcasecmp(v, "100-continue") == 0 && clen > in.n - hlen)
      send_all(fd, "HTTP/1.1 100 Continue\r\n\r\n", 25);
    free(v);
  }
  {
    size_t have = in.n - hlen;
    q->body = malloc(clen + 1);
    if (!q->body)
      abort();
    memcpy(q->body, in.p + hlen, have < clen ? have : clen);
    while (have < clen)
    {
      ssize_t k = recv_some(fd, q->body + have, clen - have);
      if (k <= 0)
        goto done;
      have += (size_t)k;
    }
    q->body[clen] = 0;
    q->body_len = clen;
  }
  q->port = http_port();
  pthread_mutex_lock(&g_lock);
  q->next = g_reqs;
  g_reqs = q;
  pthread_mutex_unlock(&g_lock);
  dispatch(q, &r);
  if (core_debug())
    fprintf(stderr, "[core] %s %s -> %d (%lu bytes)\n", q->method, q->target, r.status, (unsigned long)r.len);
  send_resp(fd, &r, strcmp(q->method, "HEAD") == 0);
  req_release(q);
  q = NULL;
done:
  if (q)
  {
    free(q->target);
    free(q->path);
    free(q->query);
    free(q->body);
    free(q);
  }
  free(r.body);
  free(r.ctype);
  free(r.reason);
  free(in.p);
  shutdown(fd, SHUT_WR);
  close(fd);
  return NULL;
}

static void *accept_main(void *arg)
{
  int lfd = (int)(intptr_t)arg;
  for (;;)
  {
    pthread_t t;
    pthread_attr_t at;
    int fd = accept(lfd, NULL, NULL);
    if (fd < 0)
    {
      if (errno == EINTR || errno == ECONNABORTED || errno == EMFILE || errno == ENFILE || errno == ENOBUFS || errno == ENOMEM)
      {
        if (errno != EINTR && errno != ECONNABORTED)
          usleep(10000);
        continue;
      }
      break; /* closed by http_stop */
    }
    pthread_attr_init(&at);
    pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
    if (pthread_create(&t, &at, conn_main, (void *)(intptr_t)fd) != 0)
    {
      simple_answer(fd, 503, "no thread");
      close(fd);
    }
    pthread_attr_destroy(&at);
  }
  return NULL;
}

static void write_port_file(int port)
{
  const char *path = getenv("SOLVERIA_PORT_FILE");
  sbuf tmp = {0};
  FILE *f;
  if (!path || !*path)
    return;
  sb_fmt(&tmp, "%s.%d.tmp", path, (int)getpid());
  f = fopen(tmp.p, "w");
  if (f)
  {
    fprintf(f, "%d\n", port);
    if (fclose(f) == 0)
      rename(tmp.p, path);
  }
  free(tmp.p);
}

int http_start(int port, int range)
{
  int p, fd = -1, result;
  pthread_t t;
  pthread_attr_t at;
  pthread_mutex_lock(&g_lock);
  if (g_listen_fd >= 0)
  {
    result = g_port;
    pthread_mutex_unlock(&g_lock);
    return result;
  }
  if (port <= 0)
    port = 24000;
  if (range <= 0)
    range = 100;
  for (p = port; p < port + range && p <= 65535; p++)
  {
    struct sockaddr_in sa;
    int one = 1;
    fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0)
      break;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_port = htons((uint16_t)p);
    sa.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (bind(fd, (struct sockaddr *)&sa, sizeof sa) == 0 && listen(fd, 64) == 0)
      break;
    close(fd);
    fd = -1;
  }
  if (fd < 0)
  {
    pthread_mutex_unlock(&g_lock);
    return 0;
  }
  pthread_attr_init(&at);
  pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
  if (pthread_create(&t, &at, accept_main, (void *)(intptr_t)fd) != 0)
  {
    pthread_attr_destroy(&at);
    close(fd);
    pthread_mutex_unlock(&g_lock);
    return 0;
  }
  pthread_attr_destroy(&at);
  g_listen_fd = fd;
  g_port = p;
  pthread_mutex_unlock(&g_lock);
  write_port_file(p);
  if (core_debug())
    fprintf(stderr, "[core] listening on 127.0.0.1:%d\n", p);
  return p;
}

void http_stop(void)
{
  pthread_mutex_lock(&g_lock);
  if (g_listen_fd >= 0)
  {
    shutdown(g_listen_fd, SHUT_RDWR); /* wakes accept() */
    close(g_listen_fd);
    g_listen_fd = -1;
    g_port = 0;
  }
  pthread_mutex_unlock(&g_lock);
}

int http_port(void)
{
  int p;
  pthread_mutex_lock(&g_lock);
  p = g_port;
  pthread_mutex_unlock(&g_lock);
  return p;
}
