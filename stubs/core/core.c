/*
 * Core stand-in: libSolveRiaCommon.so stands in for the native MelroBex core "SolveRia_Common_LANDANO IFC"
 * (the DllImports of src/MelroBex/SolveriaCommon.cs). Plain C99, pthreads and sockets only.
 * Mapped by `<dllmap dll="SolveRia_Common_LANDANO IFC" target="libSolveRiaCommon.so"/>` in Solveria.dll.config.
 * Files: core.c (this: strings, config, localization, addon, notifications, event log), http.c (listener, requests,
 * completables, routes, default element handler), core.h. Build: `make -C stubs/core` (or `sh stubs/core/build.sh`).
 * Exported: only what the add-in reaches (Config_*, LocalizationManager_*, AddonBase_*, InitProjectSettings,
 * HTTPServer_*, HTTPRequest_*, CompleteHTTPRequest(Delayed), OutputStream_*, CompleteCallback_*,
 * ElementHandler_DefaultRequestHandle, StringVector_*, UndoableOperation_*). SolveriaUserData_*, SolveriaXML*,
 * TiXmlElement_*, CMaterialXMLParser_* are absent: the managed side does user data itself.
 *
 * Marshalling (proven under Mono 6.8):
 * - LPWStr = UTF-16 `uint16_t*` (not wchar_t); LPStr = UTF-8 `char*`.
 * - BSTR = malloc(4 + 2n + 2): 4-byte byte-length prefix, UTF-16 text, 2-byte 0; the pointer handed out is p+4,
 *   freed with free(p-4). BSTR returns of exports are freed by Mono; BSTRs returned by callbacks are freed here.
 * - `[BStr] ref string` callback parameters: the core passes a pointer to a slot; Mono writes a NEW BSTR into the
 *   slot and does NOT free the old one, so the core frees both its input and the answer.
 * - Bool parameters/returns marked I1 are one byte; unmarked delegate bools (ElementHandler_HandleRequest,
 *   ProjectSettings_GetCoordinateSystemOffset) are 4-byte BOOL.
 *
 * Config: Config_Create() reads a `key=value` file (lines, `#` comments, spaces around key and value trimmed, UTF-8).
 *   Path: environment variable SOLVERIA_CONFIG if set; else the file given to Config_Initialize (an absolute path as
 *   is, a relative one inside `$HOME/.config/SolveRia Tools/`); else `$HOME/.config/SolveRia Tools/config.txt`.
 *   Config_GetProperty answers "" (an empty BSTR, never null) for a missing key.
 * Localization: LocalizationManager_GetCode(code) looks the code up in `<dir of the config file>/lang/<lang>.txt`
 *   (UTF-8 lines `CODE=text`; in text `\n` = newline, `\t` = tab, `\\` = backslash); lang = config key `lang`,
 *   default cs; an unknown code answers the code itself. LocalizationManager_ReloadLocalizations re-reads config and
 *   file (with aOnlyIfChanged only when the language, the file or its mtime changed).
 *   LocalizationManager_GetLang(ref LangInfo, id) fills the 214-byte LangInfo (Pack 1, UTF-16: iShortCode[3],
 *   iFullCode[6], iDisplayName[64], int iWindowsId, iOSXId[32]) for cs en de sl hr fr es pl (id = short or full
 *   code, case-insensitive; null/empty id = the current language); for any other id the whole struct is zeroed
 *   (iShortCode "" tells the managed side "unknown").
 *
 * HTTP: one listener on 127.0.0.1, first free port in [aPort, aPort + aPortRange) of AddonBase_InitServer (range
 *   <= 0: 100). The port is written to the file named by SOLVERIA_PORT_FILE if set. HTTP/1.1, one request per
 *   connection (Connection: close), a thread per connection, bodies with Content-Length (chunked requests get 411),
 *   nothing chunked. Answers are JSON (application/json; charset=utf-8) unless a handler gives another type; errors
 *   are {"error":...}.
 *   Every request that waits on the add-in gets an int completable id and waits until it is completed
 *   (CompleteCallback_Int/_String/_Strings, CompleteHTTPRequest, CompleteHTTPRequestDelayed + OutputStream_Close)
 *   or SOLVERIA_CORE_TIMEOUT seconds (default 60; each OutputStream_Write restarts it), then 504. A streamed answer
 *   (CompleteHTTPRequestDelayed) is collected and sent with Content-Length on OutputStream_Close. Completions of an
 *   unknown/expired id are ignored. The HTTPRequest handle stays valid until its connection is answered; after that
 *   HTTPRequest_GetURI answers "". SOLVERIA_CORE_LOG=1 prints each request to stderr.
 *   Int results of handlers (attribute callbacks, completions): 0 -> 200, 100..599 -> that status, else 500; on an
 *   error a JSON object the handler left (e.g. {"error":"..."}) is the answer, else {"error":code,"message":text}.
 *
 * URL scheme (JSON bodies and answers, UTF-8):
 *   GET  /events?since=n                  -> JSON array of notifications, oldest first, each {"seq":n,"event":..,args}:
 *                                            "ProjectOpened" | "ProjectClosed" | "CloseCefWindow" |
 *                                            "ProjectSettingsChanged" {"possibly":bool} | "SelectionChanged" {"data":null|n} |
 *                                            "ExecuteAddonCommand" {"command":n,"data":s,"dataType":s} |
 *                                            "ExecuteAddonCustomCommand" {"command":s,"data":s,"dataType":s} |
 *                                            "InitAddon" {"software","brand","server","hideOnClose"} |
 *                                            "InitServer"/"InitServerFailed" {"port","requested","range"} |
 *                                            "PreprocessDirectory" {"path","exists"} |
 *                                            "AddonCreated" {"version",..} | "AddonDeleted" |
 *                                            "Register{Status,Attribute,Element}Handler" | "InitProjectSettings" |
 *                                            "RegisterRequestHandler"/"UnregisterRequestHandler" {"address"};
 *                                            since=n gives only seq > n
 *   GET  /status/info                     -> StatusHandler_DoGetAddonInfo
 *   GET  /status/selection?details=0|1    -> StatusHandler_DoGetSelection
 *   POST /status/selection                -> StatusHandler_DoSetSelection (body = JSON) -> {"result":"ok"}
 *   POST /status/reload   (GET too)       -> StatusHandler_ReloadLocalizations -> {"result":"ok"}
 *   GET  /attributes/<type>?properties=n  -> AttributeHandler_HandleAttributes (type = int AttributeType; n default -1)
 *   GET  /attributes/<type>/<id>?properties=n -> AttributeHandler_HandleAttribute
 *   POST /attributes/<type>/<id>          -> AttributeHandler_HandleSetAttribute (body JSON) -> {"result":n}
 *   GET  /attributes/<type>/<id>/userdata -> AttributeHandler_GetAttributeUserData (slot: BSTR of the user-data XML;
 *                                            answered as application/xml; empty slot -> 404)
 *   POST /attributes/<type>/<id>/userdata -> AttributeHandler_SetAttributeUserData (body = user-data XML, slot BSTR)
 *   GET  /settings                        -> ProjectSettings_SyncFromSystem(completable); completed with a JSON string
 *                                            (CompleteCallback_String code 0) -> that JSON; code 0 without string -> {}
 *   POST /settings                        -> ProjectSettings_SaveToSystem(body JSON, completable) -> {"result":0}
 *   GET  /settings/offset                 -> ProjectSettings_GetCoordinateSystemOffset -> {"x":..,"y":..,"z":..}
 *   /elements/...                         -> ElementHandler_HandleRequest(handler, request, id); if it returns false
 *                                            or the add-in calls ElementHandler_DefaultRequestHandle, the core's default:
 *      GET    /elements/<kind>               list ids -> ["id",..]  (kind: wall slab roof shell door window skylight
 *                                            lamp beam column object opening; int TElementType = index in that list)
 *                                            The kind's T*Handler_CB (Get<Kind>Handler, asked per request) is used;
 *                                            without List/Delete the general ListElements/DeleteElements(kind) are;
 *                                            a missing callback answers 501, an unknown kind 404.
 *      DELETE /elements/<kind>?ids=a,b       delete (through AddonBaseCB_UndoableOperation) -> {"deleted":["a",..]}: the
 *                                            requested ids that the kind listed before and no longer lists
 *      GET    /elements/<kind>/<id>?details=n   info (DetailsType int, default -1 = all bits) -> the record JSON
 *      GET    /elements/<kind>/features?op=n    Features -> {"kind":k,"type":t,"features":mask[,"op":n,"supported":b]}
 *      POST   /elements/<kind>?details=n     SetInfo (body = record JSON) -> {"id": new id}; n default 0xFFFF (all flags);
 *                                            as the core does, n without batch bits (16 first, 17 last, count from
 *                                            18) is a batch of one: both bits and count 1 are added
 *   POST /download?dir=<folder>           -> AddonBaseCB_ProcessFilesOfDirectory(folder, callable) -> {"result":0} when
 *                                            completed with code 0, else 500 {"error":code,"message":..}
 *   GET  /credentials?uri=..&proxy=0|1&realm=..&error=n -> AddonBaseCB_GetCredentialsForRealm ->
 *                                            {"user":..,"password":..} (CompleteCallback_Strings code 0) or 403 {"error":code}
 *   POST /progress  body {"title":..,"phases":n,"phase":..,"value":..,"min":..,"max":..,"cmd":"show|phase|value|hide"}
 *                                         -> drives the ProgressWindowHandler_HandleCommand obtained (once) from
 *                                            AddonBaseCB_InitProgressWindow(main window of InitAddon) -> {"result":n}
 *                                            (aCommand: show 0, phase 1, value 2, hide 3; ProgressWindowInfo strings UTF-16)
 *   anything else                         -> the table of HTTPServer_RegisterRequestHandler patterns (one table for all
 *                                            HTTPServer_Create handles; e.g. "temp/(path*)": literal segments, (name) one
 *                                            segment, (name*) the rest, possibly empty), first match wins, else 404.
 *   HTTPRequest_GetURI answers the absolute URI http://127.0.0.1:<port><request target>.
 *
 * Info-slot JSON agreement (no native layout exists for the T*Info records and the user data):
 *   `IntPtr info` of the element handlers' GetInfo/SetInfo and `IntPtr aOutUserData`/`aUserData` of the attribute
 *   user-data callbacks point to ONE pointer-sized slot holding a BSTR (or NULL).
 *   - GetInfo(details, slot): on entry the slot holds a BSTR of `{"Header":{"Id":"<id>"}}` (the record with only its
 *     id); the bridge reads it (Marshal.PtrToStringBSTR), fills the record, serialises it to JSON (Newtonsoft, public
 *     fields/properties) and stores a NEW BSTR (Marshal.StringToBSTR) in the slot. The bridge frees nothing; the core
 *     frees its input and the answer. A slot left unchanged (or NULL) means "not found" -> 404.
 *   - SetInfo(details, slot): the slot holds a BSTR of the request body (record JSON); the bridge reads and
 *     deserialises it and returns the new id as [BStr]; the core frees the slot after the call (and anything the
 *     bridge left in it) and the returned id. A null id -> 500.
 *   - GetAttributeUserData: slot NULL on entry, the bridge stores a BSTR of the user-data XML; SetAttributeUserData:
 *     the slot holds a BSTR of the XML body. The core frees.
 * Undoable operation: the default element handler's DELETE calls AddonBaseCB_UndoableOperation(op) (when given);
 *   the add-in is expected to open a transaction named UndoableOperation_GetName(op), call
 *   UndoableOperation_PeformAndDelete(op) (runs the deletion, synchronously, at most once) and commit. If the
 *   callback returns without performing it, the core performs it directly. The op is freed by the core after the
 *   callback returns; later calls on it are ignored.
 */
#define _GNU_SOURCE
#include "core.h"

#include <ctype.h>
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* ======================================================================= strings */

char *xstrdup(const char *s)
{
  return s ? xstrndup(s, strlen(s)) : NULL;
}

char *xstrndup(const char *s, size_t n)
{
  char *r;
  if (!s)
    return NULL;
  r = malloc(n + 1);
  if (!r)
    abort();
  memcpy(r, s, n);
  r[n] = 0;
  return r;
}

size_t u16_len(const u16 *s)
{
  size_t n = 0;
  if (!s)
    return 0;
  while (s[n])
    n++;
  return n;
}

static void put_utf8(sbuf *b, uint32_t c)
{
  char t[4];
  if (c < 0x80)
  {
    t[0] = (char)c;
    sb_add(b, t, 1);
  }
  else if (c < 0x800)
  {
    t[0] = (char)(0xC0 | (c >> 6));
    t[1] = (char)(0x80 | (c & 0x3F));
    sb_add(b, t, 2);
  }
  else if (c < 0x10000)
  {
    t[0] = (char)(0xE0 | (c >> 12));
    t[1] = (char)(0x80 | ((c >> 6) & 0x3F));
    t[2] = (char)(0x80 | (c & 0x3F));
    sb_add(b, t, 3);
  }
  else
  {
    t[0] = (char)(0xF0 | (c >> 18));
    t[1] = (char)(0x80 | ((c >> 12) & 0x3F));
    t[2] = (char)(0x80 | ((c >> 6) & 0x3F));
    t[3] = (char)(0x80 | (c & 0x3F));
    sb_add(b, t, 4);
  }
}

char *u16n_to_utf8(const u16 *s, size_t n)
{
  sbuf b = {0};
  size_t i;
  sb_add(&b, "", 0);
  for (i = 0; i < n; i++)
  {
    uint32_t c = s[i];
    if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
    {
      c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
      i++;
    }
    else if (c >= 0xD800 && c < 0xE000)
      c = 0xFFFD;
    put_utf8(&b, c);
  }
  return sb_take(&b);
}

char *u16_to_utf8(const u16 *s)
{
  return s ? u16n_to_utf8(s, u16_len(s)) : NULL;
}

/* decodes one UTF-8 sequence at s[*i] (n bytes total); invalid -> U+FFFD */
static uint32_t get_utf8(const unsigned char *s, size_t n, size_t *i)
{
  unsigned char c = s[*i];
  uint32_t r;
  int k, j;
  if (c < 0x80)
  {
    (*i)++;
    return c;
  }
  if (c >= 0xC2 && c < 0xE0)
  {
    k = 1;
    r = c & 0x1F;
  }
  else if (c >= 0xE0 && c < 0xF0)
  {
    k = 2;
    r = c & 0x0F;
  }
  else if (c >= 0xF0 && c < 0xF5)
  {
    k = 3;
    r = c & 0x07;
  }
  else
  {
    (*i)++;
    return 0xFFFD;
  }
  if (*i + (size_t)k >= n)
  {
    (*i)++;
    return 0xFFFD;
  }
  for (j = 1; j <= k; j++)
  {
    if ((s[*i + j] & 0xC0) != 0x80)
    {
      (*i)++;
      return 0xFFFD;
    }
    r = (r << 6) | (s[*i + j] & 0x3F);
  }
  *i += k + 1;
  if ((k == 2 && r < 0x800) || (k == 3 && (r < 0x10000 || r > 0x10FFFF)) || (r >= 0xD800 && r < 0xE000))
    return 0xFFFD;
  return r;
}

u16 *utf8_to_u16(const char *s, size_t n, size_t *outlen)
{
  u16 *r = malloc(2 * n + 2);
  size_t i = 0, k = 0;
  if (!r)
    abort();
  while (i < n)
  {
    uint32_t c = get_utf8((const unsigned char *)s, n, &i);
    if (c >= 0x10000)
    {
      c -= 0x10000;
      r[k++] = (u16)(0xD800 + (c >> 10));
      r[k++] = (u16)(0xDC00 + (c & 0x3FF));
    }
    else
      r[k++] = (u16)c;
  }
  r[k] = 0;
  if (outlen)
    *outlen = k;
  return r;
}

u16 *bstr_from_utf8n(const char *s, size_t n)
{
  size_t len;
  u16 *u = utf8_to_u16(s ? s : "", s ? n : 0, &len);
  char *p = malloc(4 + 2 * len + 2);
  uint32_t bytes = (uint32_t)(2 * len);
  if (!p)
    abort();
  memcpy(p, &bytes, 4);
  memcpy(p + 4, u, 2 * len + 2);
  free(u);
  return (u16 *)(p + 4);
}

u16 *bstr_from_utf8(const char *s)
{
  return bstr_from_utf8n(s, s ? strlen(s) : 0);
}

char *bstr_to_utf8(const u16 *b)
{
  uint32_t bytes;
  if (!b)
    return NULL;
  memcpy(&bytes, (const char *)b - 4, 4);
  return u16n_to_utf8(b, bytes / 2);
}

void bstr_free(u16 *b)
{
  if (b)
    free((char *)b - 4);
}

/* ======================================================================= sbuf */

void sb_add(sbuf *b, const void *s, size_t n)
{
  if (b->n + n + 1 > b->cap)
  {
    size_t c = b->cap ? b->cap : 64;
    while (c < b->n + n + 1)
      c *= 2;
    b->p = realloc(b->p, c);
    if (!b->p)
      abort();
    b->cap = c;
  }
  if (n)
    memcpy(b->p + b->n, s, n);
  b->n += n;
  b->p[b->n] = 0;
}

void sb_str(sbuf *b, const char *s)
{
  sb_add(b, s, strlen(s));
}

void sb_fmt(sbuf *b, const char *fmt, ...)
{
  char tmp[512];
  int n;
  va_list ap;
  va_start(ap, fmt);
  n = vsnprintf(tmp, sizeof tmp, fmt, ap);
  va_end(ap);
  if (n < 0)
    return;
  if ((size_t)n < sizeof tmp)
  {
    sb_add(b, tmp, (size_t)n);
    return;
  }
  {
    char *big = malloc((size_t)n + 1);
    if (!big)
      abort();
    va_start(ap, fmt);
    vsnprintf(big, (size_t)n + 1, fmt, ap);
    va_end(ap);
    sb_add(b, big, (size_t)n);
    free(big);
  }
}

void sb_json_str(sbuf *b, const char *s)
{
  const unsigned char *p;
  if (!s)
  {
    sb_str(b, "null");
    return;
  }
  sb_add(b, "\"", 1);
  for (p = (const unsigned char *)s; *p; p++)
  {
    switch (*p)
    {
    case '"': sb_str(b, "\\\""); break;
    case '\\': sb_str(b, "\\\\"); break;
    case '\n': sb_str(b, "\\n"); break;
    case '\r': sb_str(b, "\\r"); break;
    case '\t': sb_str(b, "\\t"); break;
    default:
      if (*p < 0x20)
        sb_fmt(b, "\\u%04x", *p);
      else
        sb_add(b, p, 1);
    }
  }
  sb_add(b, "\"", 1);
}

char *sb_take(sbuf *b)
{
  char *r;
  if (!b->p)
    sb_add(b, "", 0);
  r = b->p;
  b->p = NULL;
  b->n = b->cap = 0;
  return r;
}

/* ======================================================================= tiny JSON reader */

static const char *js_ws(const char *p)
{
  while (p && (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n'))
    p++;
  return p;
}

static int hexval(int c)
{
  if (c >= '0' && c <= '9')
    return c - '0';
  if (c >= 'a' && c <= 'f')
    return c - 'a' + 10;
  if (c >= 'A' && c <= 'F')
    return c - 'A' + 10;
  return -1;
}

/* p at '"'; returns the char after the closing quote or NULL; *out (if out) = decoded UTF-8 */
static const char *js_string(const char *p, char **out)
{
  sbuf b = {0};
  p++;
  while (*p && *p != '"')
  {
    if (*p == '\\')
    {
      p++;
      switch (*p)
      {
      case 'n': sb_add(&b, "\n", 1); break;
      case 'r': sb_add(&b, "\r", 1); break;
      case 't': sb_add(&b, "\t", 1); break;
      case 'b': sb_add(&b, "\b", 1); break;
      case 'f': sb_add(&b, "\f", 1); break;
      case 'u':
      {
        uint32_t c = 0;
        int i;
        for (i = 1; i <= 4; i++)
        {
          int h = hexval((unsigned char)p[i]);
          if (h < 0)
            goto fail;
          c = c * 16 + (uint32_t)h;
        }
        p += 4;
        if (c >= 0xD800 && c < 0xDC00 && p[1] == '\\' && p[2] == 'u')
        {
          uint32_t d = 0;
          for (i = 3; i <= 6; i++)
          {
            int h = hexval((unsigned char)p[i]);
            if (h < 0)
              goto fail;
            d = d * 16 + (uint32_t)h;
          }
          if (d >= 0xDC00 && d < 0xE000)
          {
            c = 0x10000 + ((c - 0xD800) << 10) + (d - 0xDC00);
            p += 6;
          }
        }
        if (c >= 0xD800 && c < 0xE000)
          c = 0xFFFD;
        put_utf8(&b, c);
        break;
      }
      case 0: goto fail;
      default: sb_add(&b, p, 1);
      }
      p++;
    }
    else
    {
      sb_add(&b, p, 1);
      p++;
    }
  }
  if (*p != '"')
    goto fail;
  if (out)
    *out = sb_take(&b);
  else
    free(b.p);
  return p + 1;
fail:
  free(b.p);
  return NULL;
}

static const char *js_skip(const char *p)
{
  p = js_ws(p);
  if (!p || !*p)
    return NULL;
  if (*p == '"')
    return js_string(p, NULL);
  if (*p == '{' || *p == '[')
  {
    char close = *p == '{' ? '}' : ']';
    p = js_ws(p + 1);
    if (p && *p == close)
      return p + 1;
    for (;;)
    {
      if (close == '}')
      {
        p = js_ws(p);
        if (!p || *p != '"' || !(p = js_string(p, NULL)))
          return NULL;
        p = js_ws(p);
        if (*p != ':')
          return NULL;
        p++;
      }
      if (!(p = js_skip(p)))
        return NULL;
      p = js_ws(p);
      if (*p == ',')
      {
        p++;
        continue;
      }
      if (*p == close)
        return p + 1;
      return NULL;
    }
  }
  while (*p && (isalnum((unsigned char)*p) || *p == '-' || *p == '+' || *p == '.'))
    p++;
  return p;
}

/* finds member `key` of the top-level object; returns the start of its value or NULL */
static const char *js_member(const char *json, const char *key)
{
  const char *p = js_ws(json);
  if (!p || *p != '{')
    return NULL;
  p = js_ws(p + 1);
  if (*p == '}')
    return NULL;
  for (;;)
  {
    char *k = NULL;
    int match;
    p = js_ws(p);
    if (*p != '"' || !(p = js_string(p, &k)))
      return NULL;
    match = strcmp(k, key) == 0;
    free(k);
    p = js_ws(p);
    if (*p != ':')
      return NULL;
    p = js_ws(p + 1);
    if (match)
      return p;
    if (!(p = js_skip(p)))
      return NULL;
    p = js_ws(p);
    if (*p != ',')
      return NULL;
    p++;
  }
}

int json_get_string(const char *json, const char *key, char **out)
{
  const char *v = json ? js_member(json, key) : NULL;
  if (!v || *v != '"')
    return 0;
  return js_string(v, out) != NULL;
}

int json_get_number(const char *json, const char *key, double *out)
{
  const char *v = json ? js_member(json, key) : NULL;
  char *end;
  if (!v)
    return 0;
  if (strncmp(v, "true", 4) == 0)
  {
    *out = 1;
    return 1;
  }
  if (strncmp(v, "false", 5) == 0)
  {
    *out = 0;
    return 1;
  }
  if (*v == '"')
  {
    char *s = NULL;
    int ok;
    if (!js_string(v, &s))
      return 0;
    *out = strtod(s, &end);
    ok = end != s && *end == 0;
    free(s);
    return ok;
  }
  *out = strtod(v, &end);
  return end != v;
}

/* ======================================================================= event log */

typedef struct Event
{
  long seq;
  char *json;
  struct Event *next;
} Event;

#define EVENTS_MAX 10000
static pthread_mutex_t g_ev_lock = PTHREAD_MUTEX_INITIALIZER;
static Event *g_ev_head, *g_ev_tail;
static long g_ev_seq;
static int g_ev_count;

void event_add(const char *name, const char *members)
{
  sbuf b = {0};
  Event *e = calloc(1, sizeof *e);
  if (!e)
    abort();
  pthread_mutex_lock(&g_ev_lock);
  e->seq = ++g_ev_seq;
  sb_fmt(&b, "{\"seq\":%ld,\"event\":", e->seq);
  sb_json_str(&b, name);
  sb_str(&b, members ? members : "");
  sb_str(&b, "}");
  e->json = sb_take(&b);
  if (g_ev_tail)
    g_ev_tail->next = e;
  else
    g_ev_head = e;
  g_ev_tail = e;
  if (++g_ev_count > EVENTS_MAX)
  {
    Event *old = g_ev_head;
    g_ev_head = old->next;
    free(old->json);
    free(old);
    g_ev_count--;
  }
  pthread_mutex_unlock(&g_ev_lock);
  if (core_debug())
    fprintf(stderr, "[core] event %s%s\n", name, members ? members : "");
}

char *events_json(long since)
{
  sbuf b = {0};
  Event *e;
  int first = 1;
  sb_str(&b, "[");
  pthread_mutex_lock(&g_ev_lock);
  for (e = g_ev_head; e; e = e->next)
  {
    if (e->seq <= since)
      continue;
    if (!first)
      sb_str(&b, ",");
    sb_str(&b, e->json);
    first = 0;
  }
  pthread_mutex_unlock(&g_ev_lock);
  sb_str(&b, "]");
  return sb_take(&b);
}

/* ======================================================================= config */

typedef struct
{
  int n;
  char **keys, **vals;
} KV;

typedef struct
{
  char *path;
  KV kv;
} Config;

static pthread_mutex_t g_cfg_lock = PTHREAD_MUTEX_INITIALIZER;
static char *g_cfg_init;   /* Config_Initialize argument */

static void kv_free(KV *kv)
{
  int i;
  for (i = 0; i < kv->n; i++)
  {
    free(kv->keys[i]);
    free(kv->vals[i]);
  }
  free(kv->keys);
  free(kv->vals);
  kv->n = 0;
  kv->keys = kv->vals = NULL;
}

static const char *kv_get(const KV *kv, const char *key)
{
  int i;
  for (i = kv->n - 1; i >= 0; i--)
    if (strcmp(kv->keys[i], key) == 0)
      return kv->vals[i];
  return NULL;
}

static void kv_set(KV *kv, const char *key, const char *val)
{
  int i;
  for (i = 0; i < kv->n; i++)
    if (strcmp(kv->keys[i], key) == 0)
    {
      free(kv->vals[i]);
      kv->vals[i] = xstrdup(val);
      return;
    }
  kv->keys = realloc(kv->keys, sizeof(char *) * (size_t)(kv->n + 1));
  kv->vals = realloc(kv->vals, sizeof(char *) * (size_t)(kv->n + 1));
  if (!kv->keys || !kv->vals)
    abort();
  kv->keys[kv->n] = xstrdup(key);
  kv->vals[kv->n] = xstrdup(val);
  kv->n++;
}

static char *read_file(const char *path, size_t *len)
{
  FILE *f = fopen(path, "rb");
  sbuf b = {0};
  char tmp[8192];
  size_t n;
  if (!f)
    return NULL;
  while ((n = fread(tmp, 1, sizeof tmp, f)) > 0)
    sb_add(&b, tmp, n);
  fclose(f);
  if (len)
    *len = b.n;
  return sb_take(&b);
}

static char *trim(char *s)
{
  char *e;
  while (*s == ' ' || *s == '\t')
    s++;
  e = s + strlen(s);
  while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n'))
    *--e = 0;
  return s;
}

/* parses `key=value` lines; unescape: handle \n \t \\ in values (localization files) */
static void kv_parse(KV *kv, char *text, int unescape)
{
  char *line = text, *next;
  if ((unsigned char)text[0] == 0xEF && (unsigned char)text[1] == 0xBB && (unsigned char)text[2] == 0xBF)
    line += 3;
  for (; line && *line; line = next)
  {
    char *eq, *key, *val;
    next = strchr(line, '\n');
    if (next)
      *next++ = 0;
    key = trim(line);
    if (!*key || *key == '#' || *key == ';')
      continue;
    eq = strchr(key, '=');
    if (!eq)
      continue;
    *eq = 0;
    val = trim(eq + 1);
    key = trim(key);
    if (unescape)
    {
      char *r = val, *w = val;
      while (*r)
      {
        if (r[0] == '\\' && (r[1] == 'n' || r[1] == 't' || r[1] == '\\' || r[1] == 'r'))
        {
          *w++ = r[1] == 'n' ? '\n' : r[1] == 't' ? '\t' : r[1] == 'r' ? '\r' : '\\';
          r += 2;
        }
        else
          *w++ = *r++;
      }
      *w = 0;
    }
    kv_set(kv, key, val);
  }
}

static char *config_path(void)
{
  const char *env = getenv("SOLVERIA_CONFIG");
  const char *home = getenv("HOME");
  char *init;
  sbuf b = {0};
  if (env && *env)
    return xstrdup(env);
  pthread_mutex_lock(&g_cfg_lock);
  init = xstrdup(g_cfg_init);
  pthread_mutex_unlock(&g_cfg_lock);
  if (init && init[0] == '/')
    return init;
  sb_str(&b, home && *home ? home : "/tmp");
  sb_str(&b, "/.config/SolveRia Tools/");
  sb_str(&b, init && *init ? init : "config.txt");
  free(init);
  return sb_take(&b);
}

static void config_load(Config *c)
{
  char *text;
  kv_free(&c->kv);
  free(c->path);
  c->path = config_path();
  text = read_file(c->path, NULL);
  if (text)
  {
    kv_parse(&c->kv, text, 0);
    free(text);
  }
}

EXPORT void Config_Initialize(const u16 *aConfigFile)
{
  char *s = u16_to_utf8(aConfigFile);
  pthread_mutex_lock(&g_cfg_lock);
  free(g_cfg_init);
  g_cfg_init = s;
  pthread_mutex_unlock(&g_cfg_lock);
}

EXPORT void *Config_Create(void)
{
  Config *c = calloc(1, sizeof *c);
  if (!c)
    abort();
  config_load(c);
  return c;
}

EXPORT void Config_Delete(void *aConfig)
{
  Config *c = aConfig;
  if (!c)
    return;
  kv_free(&c->kv);
  free(c->path);
  free(c);
}

EXPORT u16 *Config_GetProperty(void *aConfig, const u16 *aProperty)
{
  Config *c = aConfig;
  char *key = u16_to_utf8(aProperty);
  const char *v = c && key ? kv_get(&c->kv, key) : NULL;
  u16 *r = bstr_from_utf8(v ? v : "");
  free(key);
  return r;
}

/* ======================================================================= localization */

#pragma pack(push, 1)
typedef struct
{
  u16 iShortCode[3];
  u16 iFullCode[6];
  u16 iDisplayName[64];
  int32_t iWindowsId;
  u16 iOSXId[32];
} LangInfo;
#pragma pack(pop)
typedef char LangInfo_is_214_bytes[sizeof(LangInfo) == 214 ? 1 : -1];

static const struct
{
  const char *shortCode, *fullCode, *name;
  int windowsId;
  const char *osx;
} g_langs[] = {
  {"cs", "cs-CZ", "\xC4\x8C" "e\xC5\xA1tina", 1029, "cs"},
  {"en", "en-GB", "English", 2057, "en"},
  {"de", "de-DE", "Deutsch", 1031, "de"},
  {"sl", "sl-SI", "Sloven\xC5\xA1\xC4\x8Dina", 1060, "sl"},
  {"hr", "hr-HR", "Hrvatski", 1050, "hr"},
  {"fr", "fr-FR", "Fran\xC3\xA7" "ais", 1036, "fr"},
  {"es", "es-ES", "Espa\xC3\xB1ol", 3082, "es"},
  {"pl", "pl-PL", "Polski", 1045, "pl"},
};

static pthread_mutex_t g_loc_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_loc_loaded;
static char g_loc_lang[32];
static char *g_loc_file;
static time_t g_loc_mtime;
static KV g_loc;

/* (re)loads config + language file; caller holds g_loc_lock */
static void loc_load(int onlyIfChanged)
{
  Config c = {0};
  const char *lang;
  char *dir, *slash, *text;
  sbuf file = {0};
  struct stat st;
  time_t mtime = 0;
  config_load(&c);
  lang = kv_get(&c.kv, "lang");
  if (!lang || !*lang)
    lang = "cs";
  dir = xstrdup(c.path);
  slash = strrchr(dir, '/');
  if (slash)
    slash[1] = 0;
  else
    dir[0] = 0;
  sb_fmt(&file, "%slang/%s.txt", dir, lang);
  free(dir);
  if (stat(file.p, &st) == 0)
    mtime = st.st_mtime;
  if (onlyIfChanged && g_loc_loaded && strcmp(lang, g_loc_lang) == 0 && g_loc_file && strcmp(g_loc_file, file.p) == 0 &&
      mtime == g_loc_mtime)
  {
    free(file.p);
    kv_free(&c.kv);
    free(c.path);
    return;
  }
  snprintf(g_loc_lang, sizeof g_loc_lang, "%s", lang);
  kv_free(&g_loc);
  text = read_file(file.p, NULL);
  if (text)
  {
    kv_parse(&g_loc, text, 1);
    free(text);
  }
  free(g_loc_file);
  g_loc_file = sb_take(&file);
  g_loc_mtime = mtime;
  g_loc_loaded = 1;
  kv_free(&c.kv);
  free(c.path);
}

EXPORT u16 *LocalizationManager_GetCode(const char *aCode)
{
  const char *v;
  u16 *r;
  pthread_mutex_lock(&g_loc_lock);
  if (!g_loc_loaded)
    loc_load(0);
  v = aCode ? kv_get(&g_loc, aCode) : NULL;
  r = bstr_from_utf8(v ? v : (aCode ? aCode : ""));
  pthread_mutex_unlock(&g_loc_lock);
  return r;
}

EXPORT void LocalizationManager_ReloadLocalizations(i1 aOnlyIfChanged)
{
  pthread_mutex_lock(&g_loc_lock);
  loc_load(aOnlyIfChanged);
  pthread_mutex_unlock(&g_loc_lock);
}

static void put_u16(u16 *dst, size_t cap, const char *s)
{
  size_t n;
  u16 *u = utf8_to_u16(s, strlen(s), &n);
  if (n > cap - 1)
    n = cap - 1;
  memcpy(dst, u, 2 * n);
  dst[n] = 0;
  free(u);
}

EXPORT void LocalizationManager_GetLang(LangInfo *aInfo, const u16 *aIdentificator)
{
  char *id = u16_to_utf8(aIdentificator);
  size_t i;
  if (!aInfo)
  {
    free(id);
    return;
  }
  memset(aInfo, 0, sizeof *aInfo);
  if (!id || !*id)
  {
    free(id);
    pthread_mutex_lock(&g_loc_lock);
    if (!g_loc_loaded)
      loc_load(0);
    id = xstrdup(g_loc_lang);
    pthread_mutex_unlock(&g_loc_lock);
  }
  for (i = 0; i < sizeof g_langs / sizeof g_langs[0]; i++)
  {
    char full[8];
    snprintf(full, sizeof full, "%s", g_langs[i].fullCode);
    full[2] = '_';
    if (strcasecmp(id, g_langs[i].shortCode) == 0 || strcasecmp(id, g_langs[i].fullCode) == 0 || strcasecmp(id, full) == 0)
    {
      put_u16(aInfo->iShortCode, 3, g_langs[i].shortCode);
      put_u16(aInfo->iFullCode, 6, g_langs[i].fullCode);
      put_u16(aInfo->iDisplayName, 64, g_langs[i].name);
      aInfo->iWindowsId = g_langs[i].windowsId;
      put_u16(aInfo->iOSXId, 32, g_langs[i].osx);
      break;
    }
  }
  free(id);
}

/* ======================================================================= addon */

static pthread_mutex_t g_addon_lock = PTHREAD_MUTEX_INITIALIZER;
static Addon *g_addon;
static ProjectSettingsReg g_ps;

Addon *core_addon(void)
{
  Addon *a;
  pthread_mutex_lock(&g_addon_lock);
  a = g_addon;
  pthread_mutex_unlock(&g_addon_lock);
  return a;
}

ProjectSettingsReg core_project_settings(void)
{
  ProjectSettingsReg r;
  pthread_mutex_lock(&g_addon_lock);
  r = g_ps;
  pthread_mutex_unlock(&g_addon_lock);
  return r;
}

/* helpers building event members */
static void mem_str(sbuf *b, const char *key, const char *val)
{
  sb_fmt(b, ",\"%s\":", key);
  sb_json_str(b, val);
}

static void mem_u16(sbuf *b, const char *key, const u16 *val)
{
  char *s = u16_to_utf8(val);
  mem_str(b, key, s);
  free(s);
}

static void event_simple(const char *name)
{
  event_add(name, "");
}

EXPORT void *AddonBase_Create(i1 aExecuteRequestsInMainThread, i1 aProcessDownloadInMainThread, int aPeriodicCheckIntervalS,
                              int aVersion, AddonBaseCB_ProcessCompleted aProcessCompleted,
                              AddonBaseCB_GetCredentialsForRealm aGetCredentialsForRealm,
                              AddonBaseCB_ProcessFilesOfDirectory aProcessFilesOfDirectory,
                              AddonBaseCB_HandleCustomUserMessage aHandleCustomUserMessage, AddonBaseCB_Finished aFinishedCallback,
                              AddonBaseCB_InitProgressWindow aInitProgressWindow, AddonBaseCB_ShowApproval aShowApproval,
                              AddonBaseCB_ShowAlert aShowAlert, AddonBaseCB_ShowWarning aShowWarning, AddonBaseCB_DoEvents aDoEvents,
                              AddonBaseCB_UndoableOperation aOp)
{
  Addon *a = calloc(1, sizeof *a);
  sbuf b = {0};
  if (!a)
    abort();
  (void)aProcessCompleted, (void)aHandleCustomUserMessage, (void)aFinishedCallback, (void)aShowApproval, (void)aShowAlert,
    (void)aShowWarning, (void)aDoEvents;
  a->getCredentials = aGetCredentialsForRealm;
  a->processFiles = aProcessFilesOfDirectory;
  a->initProgress = aInitProgressWindow;
  a->undoable = aOp;
  pthread_mutex_lock(&g_addon_lock);
  g_addon = a;
  pthread_mutex_unlock(&g_addon_lock);
  sb_fmt(&b, ",\"version\":%d,\"executeInMainThread\":%s,\"downloadInMainThread\":%s,\"periodicCheckS\":%d", aVersion,
         aExecuteRequestsInMainThread ? "true" : "false", aProcessDownloadInMainThread ? "true" : "false", aPeriodicCheckIntervalS);
  event_add("AddonCreated", b.p);
  free(b.p);
  return a;
}

/* the addon is never freed: core threads may still hold it */
EXPORT void AddonBase_Delete(void *aAddon)
{
  Addon *a = aAddon;
  int stop = 0;
  if (!a)
    return;
  pthread_mutex_lock(&g_addon_lock);
  if (g_addon == a)
  {
    g_addon = NULL;
    stop = 1;
  }
  pthread_mutex_unlock(&g_addon_lock);
  if (stop)
    http_stop();
  event_simple("AddonDeleted");
}

EXPORT void AddonBase_InitAddon(void *aAddon, void *aAddonServerWindow, const char *aAddonSoftware, const char *aBrand,
                                const char *aServerAddress, i1 aHideOnClose)
{
  Addon *a = aAddon;
  sbuf b = {0};
  if (a)
    a->mainWindow = aAddonServerWindow;
  mem_str(&b, "software", aAddonSoftware);
  mem_str(&b, "brand", aBrand);
  mem_str(&b, "server", aServerAddress);
  sb_fmt(&b, ",\"hideOnClose\":%s", aHideOnClose ? "true" : "false");
  event_add("InitAddon", b.p);
  free(b.p);
}

EXPORT void AddonBase_InitServer(void *aAddon, int aPort, int aPortRange)
{
  sbuf b = {0};
  int port;
  (void)aAddon;
  port = http_start(aPort, aPortRange);
  sb_fmt(&b, ",\"port\":%d,\"requested\":%d,\"range\":%d", port, aPort, aPortRange);
  event_add(port ? "InitServer" : "InitServerFailed", b.p);
  free(b.p);
}

EXPORT void AddonBase_RegisterStatusHandler(void *aAddon, StatusHandler_DoGetSelection aGetSelection,
                                            StatusHandler_DoSetSelection aSetSelection, StatusHandler_DoGetString aGetPens,
                                            StatusHandler_DoGetString aGetAddonInfo, StatusHandler_DoGetString aGetLocalizationInfo,
                                            StatusHandler_ReloadLocalizations aReloadLocalizations)
{
  Addon *a = aAddon;
  (void)aGetPens, (void)aGetLocalizationInfo;
  if (!a)
    return;
  pthread_mutex_lock(&g_addon_lock);
  a->status.getSelection = aGetSelection;
  a->status.setSelection = aSetSelection;
  a->status.getAddonInfo = aGetAddonInfo;
  a->status.reload = aReloadLocalizations;
  a->status.registered = 1;
  pthread_mutex_unlock(&g_addon_lock);
  event_simple("RegisterStatusHandler");
}

EXPORT void AddonBase_RegisterAttributeHandler(void *aAddon, AttributeHandler_HandleAttribute aHandleAttribute,
                                               AttributeHandler_HandleSetAttribute aHandleSetAttribute,
                                               AttributeHandler_HandleAttributes aHandleAttributes,
                                               AttributeHandler_GetSupportedAttributes aGetSupportedAttributes,
                                               AttributeHandler_UserData aGetAttributeUserData, AttributeHandler_UserData aSetAttributeUserData)
{
  Addon *a = aAddon;
  (void)aGetSupportedAttributes;
  if (!a)
    return;
  pthread_mutex_lock(&g_addon_lock);
  a->attr.get = aHandleAttribute;
  a->attr.set = aHandleSetAttribute;
  a->attr.list = aHandleAttributes;
  a->attr.getUserData = aGetAttributeUserData;
  a->attr.setUserData = aSetAttributeUserData;
  a->attr.registered = 1;
  pthread_mutex_unlock(&g_addon_lock);
  event_simple("RegisterAttributeHandler");
}

EXPORT void AddonBase_RegisterElementHandler(void *aAddon, ElementHandler_ListElements aListElements,
                                             ElementHandler_DeleteElements aDeleteElements, ElementHandler_GetKindHandler aWallCB,
                                             ElementHandler_GetKindHandler aSlabCB, ElementHandler_GetKindHandler aRoofCB,
                                             ElementHandler_GetKindHandler aShellCB, ElementHandler_GetKindHandler aDoorCB,
                                             ElementHandler_GetKindHandler aWindowCB, ElementHandler_GetKindHandler aSkylightCB,
                                             ElementHandler_GetKindHandler aLampCB, ElementHandler_GetKindHandler aBeamCB,
                                             ElementHandler_GetKindHandler aColumnCB, ElementHandler_GetKindHandler aObjectCB,
                                             ElementHandler_GetKindHandler aOpeningCB, ElementHandler_HandleRequest aRequestCB)
{
  Addon *a = aAddon;
  ElementHandler_GetKindHandler g[ELEMENT_KINDS] = {aWallCB, aSlabCB, aRoofCB, aShellCB, aDoorCB, aWindowCB,
                                                    aSkylightCB, aLampCB, aBeamCB, aColumnCB, aObjectCB, aOpeningCB};
  if (!a)
    return;
  pthread_mutex_lock(&g_addon_lock);
  a->elem.list = aListElements;
  a->elem.del = aDeleteElements;
  memcpy(a->elem.get, g, sizeof g);
  a->elem.handleRequest = aRequestCB;
  a->elem.registered = 1;
  pthread_mutex_unlock(&g_addon_lock);
  event_simple("RegisterElementHandler");
}

EXPORT void InitProjectSettings(ProjectSettings_SyncFromSystem aSyncFromSystemCB, ProjectSettings_SaveToSystem aPropertyChangedCB,
                                ProjectSettings_GetCoordinateSystemOffset aGetOffset)
{
  pthread_mutex_lock(&g_addon_lock);
  g_ps.sync = aSyncFromSystemCB;
  g_ps.save = aPropertyChangedCB;
  g_ps.offset = aGetOffset;
  pthread_mutex_unlock(&g_addon_lock);
  event_simple("InitProjectSettings");
}

/* ---- notifications from the add-in: logged */

EXPORT void AddonBase_ProjectOpened(void *aAddon)
{
  (void)aAddon;
  event_simple("ProjectOpened");
}

EXPORT void AddonBase_ProjectClosed(void *aAddon)
{
  (void)aAddon;
  event_simple("ProjectClosed");
}

EXPORT void AddonBase_CloseCefWindow(void *aAddon)
{
  (void)aAddon;
  event_simple("CloseCefWindow");
}

EXPORT void AddonBase_ProjectSettingsChanged(void *aAddon, i1 aPossibly)
{
  (void)aAddon;
  event_add("ProjectSettingsChanged", aPossibly ? ",\"possibly\":true" : ",\"possibly\":false");
}

EXPORT void AddonBase_SelectionChanged(void *aAddon, void *aData)
{
  char m[64];
  (void)aAddon;
  if (aData)
    snprintf(m, sizeof m, ",\"data\":%lu", (unsigned long)(uintptr_t)aData);
  else
    snprintf(m, sizeof m, ",\"data\":null");
  event_add("SelectionChanged", m);
}

EXPORT void AddonBase_ExecuteAddonCommand(void *aAddon, int aCommandID, const u16 *aData, const u16 *aDataType)
{
  sbuf b = {0};
  (void)aAddon;
  sb_fmt(&b, ",\"command\":%d", aCommandID);
  mem_u16(&b, "data", aData);
  mem_u16(&b, "dataType", aDataType);
  event_add("ExecuteAddonCommand", b.p);
  free(b.p);
}

EXPORT void AddonBase_ExecuteAddonCustomCommand(void *aAddon, const u16 *aCommandID, const u16 *aData, const u16 *aDataType)
{
  sbuf b = {0};
  (void)aAddon;
  mem_u16(&b, "command", aCommandID);
  mem_u16(&b, "data", aData);
  mem_u16(&b, "dataType", aDataType);
  event_add("ExecuteAddonCustomCommand", b.p);
  free(b.p);
}

/* the real core unpacks downloaded archives here; the stand-in only logs and checks the folder */
EXPORT i1 AddonBase_PreprocessDirectory(void *aAddon, const u16 *aPath)
{
  sbuf b = {0};
  char *path = u16_to_utf8(aPath);
  struct stat st;
  i1 ok = path && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
  (void)aAddon;
  mem_str(&b, "path", path);
  sb_fmt(&b, ",\"exists\":%s", ok ? "true" : "false");
  event_add("PreprocessDirectory", b.p);
  free(b.p);
  free(path);
  return ok;
}

/* ======================================================================= string vectors */

StrVec *strvec_new(void)
{
  StrVec *v = calloc(1, sizeof *v);
  if (!v)
    abort();
  return v;
}

void strvec_add(StrVec *v, const char *s)
{
  if (v->n == v->cap)
  {
    v->cap = v->cap ? v->cap * 2 : 16;
    v->items = realloc(v->items, sizeof(char *) * (size_t)v->cap);
    if (!v->items)
      abort();
  }
  v->items[v->n++] = xstrdup(s ? s : "");
}

void strvec_free(StrVec *v)
{
  int i;
  if (!v)
    return;
  for (i = 0; i < v->n; i++)
    free(v->items[i]);
  free(v->items);
  free(v);
}

EXPORT int StringVector_GetSize(void *aVector)
{
  StrVec *v = aVector;
  return v ? v->n : 0;
}

EXPORT u16 *StringVector_Get(void *aVector, int aIndex)
{
  StrVec *v = aVector;
  if (!v || aIndex < 0 || aIndex >= v->n)
    return bstr_from_utf8("");
  return bstr_from_utf8(v->items[aIndex]);
}

EXPORT void StringVector_Append(void *aVector, const u16 *aVal)
{
  StrVec *v = aVector;
  char *s;
  if (!v)
    return;
  s = u16_to_utf8(aVal);
  strvec_add(v, s);
  free(s);
}

/* ======================================================================= undoable operations */

typedef struct UndoOp
{
  char *name;
  void (*fn)(void *ctx);
  void *ctx;
  int done;
  struct UndoOp *next;
} UndoOp;

static pthread_mutex_t g_op_lock = PTHREAD_MUTEX_INITIALIZER;
static UndoOp *g_ops;

static UndoOp *op_find(void *p)
{
  UndoOp *o;
  for (o = g_ops; o; o = o->next)
    if (o == p)
      return o;
  return NULL;
}

EXPORT u16 *UndoableOperation_GetName(void *aOp)
{
  u16 *r;
  UndoOp *o;
  pthread_mutex_lock(&g_op_lock);
  o = op_find(aOp);
  r = bstr_from_utf8(o ? o->name : "");
  pthread_mutex_unlock(&g_op_lock);
  return r;
}

EXPORT void UndoableOperation_PeformAndDelete(void *aOp)
{
  UndoOp *o;
  int run = 0;
  pthread_mutex_lock(&g_op_lock);
  o = op_find(aOp);
  if (o && !o->done)
  {
    o->done = 1;
    run = 1;
  }
  pthread_mutex_unlock(&g_op_lock);
  if (run)
    o->fn(o->ctx); /* o stays alive: only core_undoable frees it, after the callback returned */
}

void core_undoable(Addon *a, const char *name, void (*fn)(void *ctx), void *ctx)
{
  UndoOp *o = calloc(1, sizeof *o), **pp;
  int run;
  if (!o)
    abort();
  o->name = xstrdup(name);
  o->fn = fn;
  o->ctx = ctx;
  pthread_mutex_lock(&g_op_lock);
  o->next = g_ops;
  g_ops = o;
  pthread_mutex_unlock(&g_op_lock);
  if (a && a->undoable)
    a->undoable(o);
  pthread_mutex_lock(&g_op_lock);
  for (pp = &g_ops; *pp; pp = &(*pp)->next)
    if (*pp == o)
    {
      *pp = o->next;
      break;
    }
  run = !o->done;
  o->done = 1;
  pthread_mutex_unlock(&g_op_lock);
  if (run)
    fn(ctx);
  free(o->name);
  free(o);
}
