/* Core stand-in for the native MelroBex core "SolveRia_Common_LANDANO IFC": shared internal declarations.
 * See core.c for what it stands in for, the URL scheme and the agreements with the managed bridge. */
#ifndef SOLVERIA_CORE_H
#define SOLVERIA_CORE_H

#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t u16;        /* UTF-16 code unit (LPWStr, BSTR) */
typedef unsigned char i1;    /* [MarshalAs(UnmanagedType.I1)] bool */

/* ---- strings (strings.c part of core.c) ---- */
size_t u16_len(const u16 *s);
char *u16_to_utf8(const u16 *s);                         /* malloc'd; NULL -> NULL */
char *u16n_to_utf8(const u16 *s, size_t n);              /* malloc'd */
u16 *utf8_to_u16(const char *s, size_t n, size_t *outlen); /* malloc'd, 0-terminated */
u16 *bstr_from_utf8(const char *s);                      /* BSTR: malloc(4+2n+2), returns p+4 */
u16 *bstr_from_utf8n(const char *s, size_t n);
char *bstr_to_utf8(const u16 *b);                        /* malloc'd; uses the length prefix; NULL -> NULL */
void bstr_free(u16 *b);                                  /* free(p-4); NULL is fine */
char *xstrdup(const char *s);                            /* NULL -> NULL */
char *xstrndup(const char *s, size_t n);

/* growing byte buffer */
typedef struct { char *p; size_t n, cap; } sbuf;
void sb_add(sbuf *b, const void *s, size_t n);
void sb_str(sbuf *b, const char *s);
void sb_fmt(sbuf *b, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
void sb_json_str(sbuf *b, const char *s);                /* "escaped" or null */
char *sb_take(sbuf *b);                                  /* 0-terminated, caller frees; b is reset */

/* tiny JSON reader: a member of the top-level object */
int json_get_string(const char *json, const char *key, char **out);   /* 1 if found as string (malloc'd) */
int json_get_number(const char *json, const char *key, double *out);  /* 1 if found as number/bool */

/* ---- event log ---- */
void event_add(const char *name, const char *members);  /* members: "" or ",\"k\":v..." */
char *events_json(long since);                           /* malloc'd JSON array */

/* ---- callbacks of the managed side (SolveriaCommon.cs delegates) ---- */
/* ProgressWindowInfo: MelroBex.ProgressWindowInfo (blittable, default sequential layout; see core.c) */
typedef struct
{
  const u16 *iTitle;
  int32_t iPhases;
  const u16 *iPhaseTitle;
  double iValue, iMinValue, iMaxValue;
} ProgressWindowInfo;

typedef int (*ProgressWindowHandler_HandleCommand)(ProgressWindowInfo aWindow, int aCommand);

typedef void (*AddonBaseCB_ProcessCompleted)(void);
typedef void (*AddonBaseCB_GetCredentialsForRealm)(const u16 *aUri, i1 aIsProxy, const u16 *aRealm, int aLastError, int aCallable);
typedef void (*AddonBaseCB_ProcessFilesOfDirectory)(const u16 *aPath, int aCallable);
typedef int (*AddonBaseCB_HandleCustomUserMessage)(int aCommand, int aParamH, void *aParamL);
typedef i1 (*AddonBaseCB_Finished)(void);
typedef ProgressWindowHandler_HandleCommand (*AddonBaseCB_InitProgressWindow)(void *aMainWindow);
typedef int (*AddonBaseCB_ShowApproval)(const u16 *aText, const u16 *aTitle);
typedef i1 (*AddonBaseCB_ShowAlert)(const u16 *aText, const u16 *aTitle);
typedef i1 (*AddonBaseCB_ShowWarning)(const u16 *aText);
typedef i1 (*AddonBaseCB_DoEvents)(void);
typedef i1 (*AddonBaseCB_UndoableOperation)(void *aOp);

typedef i1 (*StatusHandler_DoGetSelection)(u16 **aOut, i1 aWithDetails);
typedef void (*StatusHandler_DoSetSelection)(u16 **aInOut);
typedef i1 (*StatusHandler_DoGetString)(u16 **aOut);     /* DoGetPens, DoGetAddonInfo, DoGetLocalizationInfo */
typedef void (*StatusHandler_ReloadLocalizations)(void);

typedef int (*AttributeHandler_HandleAttribute)(int aType, const char *aId, int aProperties, u16 **aJson);
typedef int (*AttributeHandler_HandleSetAttribute)(int aType, const char *aId, const u16 *aJson);
typedef int (*AttributeHandler_HandleAttributes)(int aType, int aProperties, u16 **aJson);
typedef int (*AttributeHandler_GetSupportedAttributes)(void);
typedef int (*AttributeHandler_UserData)(int aType, const char *aId, void *aSlot);

/* T<Kind>Handler_CB (Pack 1, five pointers) */
typedef struct
{
  void (*List)(void *aStringVector);
  void (*Delete)(void *aConstStringVector);
  void (*GetInfo)(int aDetails, void *aInfo);
  u16 *(*SetInfo)(int aDetails, void *aInfo);            /* BSTR new id, freed by the core */
  int (*Features)(int aType);
} TKindHandler_CB;

typedef void (*ElementHandler_ListElements)(int aType, void *aStringVector);
typedef void (*ElementHandler_DeleteElements)(int aType, void *aStringVector);
typedef void (*ElementHandler_GetKindHandler)(TKindHandler_CB *aOut);
typedef int (*ElementHandler_HandleRequest)(void *aElementHandler, void *aRequest, int aRequestId); /* 4-byte BOOL */

typedef struct { double x, y, z; } TPoint3D;
typedef int (*ProjectSettings_GetCoordinateSystemOffset)(TPoint3D *aTarget);            /* 4-byte BOOL */
typedef void (*ProjectSettings_SaveToSystem)(const u16 *aSerializedData, int aIntCompletable);
typedef void (*ProjectSettings_SyncFromSystem)(int aStringCompletable);

typedef void (*HTTPServer_RequestCallback)(void *aRequest, int aCallbackId);

#define ELEMENT_KINDS 12

typedef struct
{
  int registered;
  ElementHandler_ListElements list;
  ElementHandler_DeleteElements del;
  ElementHandler_GetKindHandler get[ELEMENT_KINDS];      /* wall slab roof shell door window skylight lamp beam column object opening */
  ElementHandler_HandleRequest handleRequest;
} ElementReg;

typedef struct
{
  void *mainWindow;
  AddonBaseCB_GetCredentialsForRealm getCredentials;
  AddonBaseCB_ProcessFilesOfDirectory processFiles;
  AddonBaseCB_InitProgressWindow initProgress;
  AddonBaseCB_UndoableOperation undoable;
  ProgressWindowHandler_HandleCommand progress;          /* from initProgress, asked once */
  struct
  {
    int registered;
    StatusHandler_DoGetSelection getSelection;
    StatusHandler_DoSetSelection setSelection;
    StatusHandler_DoGetString getAddonInfo;
    StatusHandler_ReloadLocalizations reload;
  } status;
  struct
  {
    int registered;
    AttributeHandler_HandleAttribute get;
    AttributeHandler_HandleSetAttribute set;
    AttributeHandler_HandleAttributes list;
    AttributeHandler_UserData getUserData, setUserData;
  } attr;
  ElementReg elem;
} Addon;

/* the current addon (last AddonBase_Create, NULL after AddonBase_Delete) and project settings callbacks */
Addon *core_addon(void);
typedef struct
{
  ProjectSettings_SyncFromSystem sync;
  ProjectSettings_SaveToSystem save;
  ProjectSettings_GetCoordinateSystemOffset offset;
} ProjectSettingsReg;
ProjectSettingsReg core_project_settings(void);

/* string vector (StringVector_*) */
typedef struct { int n, cap; char **items; } StrVec;
StrVec *strvec_new(void);
void strvec_add(StrVec *v, const char *s);
void strvec_free(StrVec *v);

/* undoable operation (UndoableOperation_*): runs fn(ctx) through AddonBaseCB_UndoableOperation when present */
void core_undoable(Addon *a, const char *name, void (*fn)(void *ctx), void *ctx);

/* ---- HTTP (http.c) ---- */
int http_start(int port, int range);   /* returns the port, 0 on failure; idempotent */
void http_stop(void);
int http_port(void);
int core_debug(void);

#endif
