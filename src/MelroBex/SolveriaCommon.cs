/*
 * Declares the managed side of the boundary with one native library: static extern entry points
 * that create, drive and delete native objects held as IntPtr handles, plus the delegate types and
 * callback structs through which the native side calls back into managed code. AddonBase_Create
 * returns a handle, the other AddonBase_ functions take an aAddon handle, and the Register
 * functions attach groups of callbacks to it. Native objects such as configs, HTTP servers, user
 * data and parsers come in Create/Delete pairs. Callbacks receive integer ids under names such as
 * aCallable, aIntCompletable and aStringCompletable, and the CompleteCallback_,
 * CompleteHTTPRequest and ProgressHTTPRequest functions take an aCompletableId of the same type.
 */
namespace MelroBex
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using MelroBex.Handlers;

    /// <summary>
    /// Holds only static externs, delegate types and nested structs, with no instance state. Unless
    /// an attribute says otherwise, each extern uses the platform's default calling convention and
    /// the ANSI character set. Strings and bools are marshalled as their explicit MarshalAs
    /// attributes state, so the native signatures must match those choices exactly.
    /// </summary>
    internal class SolveriaCommon
    {
        /// <summary>
        /// Holds the same literal that every DllImport attribute below repeats. The attributes
        /// spell the text out instead of referencing this constant, so renaming the library means
        /// editing each attribute as well as this value. The name has no extension, so on Windows
        /// the loader appends .dll when it resolves it.
        /// </summary>
        internal const string KDLLImportName = "SolveRia_Common_LANDANO IFC";

        /// <summary>
        /// Bool flags are marshalled as one byte (I1), which matches a C++ bool rather than the
        /// four-byte Win32 BOOL used by default. Each delegate argument reaches native code as a
        /// function pointer. The runtime does not keep a delegate alive just because native code
        /// holds its pointer, so the caller must keep a reference to every delegate passed here for
        /// as long as the returned handle can invoke it. If the garbage collector reclaims a
        /// delegate, a later native call through its pointer fails.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr AddonBase_Create([MarshalAs(UnmanagedType.I1)] bool aExecuteRequestsInMainThread, [MarshalAs(UnmanagedType.I1)] bool aProcessDownloadInMainThread,
                                                     int aPeriodicCheckIntervalS, BTVersion aVersion, AddonBaseCB_ProcessCompleted aProcessCompleted,
                                                     AddonBaseCB_GetCredentialsForRealm aGetCredentialsForRealm, AddonBaseCB_ProcessFilesOfDirectory aProcessFilesOfDirectory,
                                                     AddonBaseCB_HandleCustomUserMessage aHandleCustomUserMessage, AddonBaseCB_Finished aFinishedCallback,
                                                     AddonBaseCB_InitProgressWindow aInitProgressWindow, AddonBaseCB_ShowApproval aShowApproval, AddonBaseCB_ShowAlert aShowAlert,
                                                     AddonBaseCB_ShowWarning aShowWarning, AddonBaseCB_DoEvents aDoEvents, AddonBaseCB_UndoableOperation aOp);

        /// <summary>
        /// Takes the handle that AddonBase_Create returned. After this call, that IntPtr must not
        /// be passed to any other AddonBase_ function.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_Delete(IntPtr aAddon);

        /// <summary>
        /// LPStr strings are converted to narrow char buffers for the length of the call.
        /// Characters that the system ANSI code page cannot represent are replaced during
        /// conversion, so brand and server address values should stay within that code page.
        /// aHideOnClose travels as a one-byte bool.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_InitAddon(IntPtr aAddon, IntPtr aAddonServerWindow, [MarshalAs(UnmanagedType.LPStr)] string aAddonSoftware,
                                                      [MarshalAs(UnmanagedType.LPStr)] string aBrand, [MarshalAs(UnmanagedType.LPStr)] string aServerAddress,
                                                      [MarshalAs(UnmanagedType.I1)] bool aHideOnClose);

        /// <summary>
        /// Optional and DefaultParameterValue let C# callers write AddonBase_InitServer(addon), and
        /// the compiler then fills in 24000 and 100. The compiler writes these defaults into the
        /// calling assembly, so changing them here has no effect on callers until those callers are
        /// recompiled.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_InitServer(IntPtr aAddon, [Optional] [DefaultParameterValue(24000)] int aPort, [Optional] [DefaultParameterValue(100)] int aPortRange);

        /// <summary>
        /// Data and data type go across as UTF-16 pointers. The "" defaults pass a pointer to an
        /// empty string rather than a null pointer, so the native side never sees null when the
        /// caller omits them. An explicit null argument would still arrive as a null pointer.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ExecuteAddonCommand(IntPtr aAddon, int aCommandID, [Optional] [DefaultParameterValue("")] [MarshalAs(UnmanagedType.LPWStr)] string aData,
                                                                [Optional] [DefaultParameterValue("")] [MarshalAs(UnmanagedType.LPWStr)] string aDataType);

        /// <summary>
        /// Same shape as ExecuteAddonCommand, except that the command is identified by a UTF-16
        /// string instead of an int. The optional data arguments likewise default to empty strings,
        /// not null.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ExecuteAddonCustomCommand(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] string aCommandID, [Optional] [DefaultParameterValue("")] [MarshalAs(UnmanagedType.LPWStr)] string aData,
                                                                      [Optional] [DefaultParameterValue("")] [MarshalAs(UnmanagedType.LPWStr)] string aDataType);

        /// <summary>
        /// The title is an int while the text is a UTF-16 string. This differs from the
        /// AddonBaseCB_ShowAlert callback further down, which receives both title and text as
        /// strings.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ShowAlert(IntPtr aAddon, int aTitle, [MarshalAs(UnmanagedType.LPWStr)] string aText);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ShowWarning(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] string aText);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ShowCefWindow(IntPtr aAddon);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_CloseCefWindow(IntPtr aAddon);

        /// <summary>
        /// The URL is marshalled as a narrow LPStr, unlike most other text parameters in this
        /// class, which use LPWStr.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_TestNetworkConnectivity(IntPtr aAddon, [MarshalAs(UnmanagedType.LPStr)] string aURL);

        /// <summary>
        /// aData is passed through untouched and the marshaler does nothing with it. Whatever it
        /// points at must stay valid at least until the call returns.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_SelectionChanged(IntPtr aAddon, IntPtr aData);

        /// <summary>
        /// Callers that omit aPossibly pass true, sent as a one-byte bool.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ProjectSettingsChanged(IntPtr aAddon, [Optional] [DefaultParameterValue(true)] [MarshalAs(UnmanagedType.I1)] bool aPossibly);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ProjectOpened(IntPtr aAddon);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_ProjectClosed(IntPtr aAddon);

        /// <summary>
        /// For this and every other BStr return in this class, the marshaler copies the returned
        /// BSTR into a managed string and then frees it with SysFreeString. The native side must
        /// therefore allocate the result with the SysAllocString family and hand its ownership over
        /// with the return.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string AddonBase_GetUID(IntPtr aAddon);

        /// <summary>
        /// Takes a path and a progress title as UTF-16 plus a one-byte bool, and returns a BSTR
        /// that the marshaler frees once it has copied it.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string AddonBase_DecorateIfcExport(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] string aPath,
                                                                [MarshalAs(UnmanagedType.LPWStr)] string aProgressTitle, [MarshalAs(UnmanagedType.I1)] bool aDeleteInputFile);

        /// <summary>
        /// Registers six status callbacks on the addon handle; the delegate lifetime rule from
        /// AddonBase_Create applies to each of them. Most of these delegates return their output
        /// through a ref BStr parameter instead of a return value.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_RegisterStatusHandler(IntPtr aAddon, StatusHandler_DoGetSelection aGetSelection, StatusHandler_DoSetSelection aSetSelection,
                                                                  StatusHandler_DoGetPens aGetPens, StatusHandler_DoGetAddonInfo aGetAddonInfo,
                                                                  StatusHandler_DoGetLocalizationInfo aGetLocalizationInfo, StatusHandler_ReloadLocalizations aReloadLocalizations);

        /// <summary>
        /// Registers six attribute callbacks; all six delegates must stay referenced while the
        /// addon handle can call them. Several take an attributeId marshalled as a narrow LPStr.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_RegisterAttributeHandler(IntPtr aAddon, AttributeHandler_HandleAttribute aHandleAttribute,
                                                                     AttributeHandler_HandleSetAttribute aHandleSetAttribute, AttributeHandler_HandleAttributes aHandleAttributes,
                                                                     AttributeHandler_GetSupportedAttributes aGetSupportedAttributes, AttributeHandler_GetAttributeUserData aGetAttributeUserData,
                                                                     AttributeHandler_SetAttributeUserData aSetAttributeUserData);

        /// <summary>
        /// The fifteen delegates are passed by position. Their order here (list, delete, then the
        /// twelve per-element getters starting with wall and slab, then the request callback) must
        /// match the native parameter order even though it differs from the order in which the
        /// delegate types are declared below. Reordering the declared types is harmless, but
        /// reordering these parameters is not.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_RegisterElementHandler(IntPtr aAddon, ElementHandler_ListElements aListElements, ElementHandler_DeleteElements aDeleteElements,
                                                                   ElementHandler_GetWallHandler aWallCB, ElementHandler_GetSlabHandler aSlabCB, ElementHandler_GetRoofHandler aRoofCB,
                                                                   ElementHandler_GetShellHandler aShellCB, ElementHandler_GetDoorHandler aDoorCB, ElementHandler_GetWindowHandler aWindowCB,
                                                                   ElementHandler_GetSkylightHandler aSkylightCB, ElementHandler_GetLampHandler aLampCB, ElementHandler_GetBeamHandler aBeamCB,
                                                                   ElementHandler_GetColumnHandler aColumnCB, ElementHandler_GetObjectHandler aObjectCB,
                                                                   ElementHandler_GetOpeningHandler aOpeningCB, ElementHandler_HandleRequest aRequestCB);

        /// <summary>
        /// Takes a handler pointer and a request pointer, the same types as the first two
        /// parameters of the ElementHandler_HandleRequest callback. An implementation of that
        /// callback can therefore pass along requests it does not handle itself.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void ElementHandler_DefaultRequestHandle(IntPtr handler, IntPtr request);

        /// <summary>
        /// Both custom data callbacks receive their byte payload sized by a length parameter; see
        /// the SizeParamIndex note on those delegate types.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void AddonBase_RegisterCustomDataHandler(IntPtr aAddon, CustomDataHandler_HandleProjectData aHandleProjectData, CustomDataHandler_HandleAddonData aHandleAddonData);

        /// <summary>
        /// The method and URI come back as BSTRs and are freed after copying. aRequest is the
        /// pointer that HTTPServer_RequestCallback receives.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string HTTPRequest_GetMethod(IntPtr aRequest);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string HTTPRequest_GetURI(IntPtr aRequest);

        /// <summary>
        /// The byte array reaches native code as a pointer to its first element. A byte[] is
        /// blittable, so it is pinned rather than copied, and bytes written by native code show up
        /// in the managed array. Native code sees only the pointer and aBufferLength, so
        /// aBufferLength must not exceed aOutputBuffer.Length; for example, a 4096-byte array
        /// allows a value of at most 4096.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int HTTPRequest_GetBody(IntPtr aRequest, [MarshalAs(UnmanagedType.LPArray)] byte[] aOutputBuffer, int aBufferLength);

        /// <summary>
        /// Returns a one-byte bool for the request pointer it is given.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HTTPRequest_IsShortRequest(IntPtr aRequest);

        /// <summary>
        /// The server name is marshalled as a narrow string. The returned handle goes to
        /// HTTPServer_Delete once it is no longer needed.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr HTTPServer_Create([MarshalAs(UnmanagedType.LPStr)] string aName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void HTTPServer_Delete(IntPtr aServer);

        /// <summary>
        /// Both arguments default to 0, unlike the 24000 and 100 that AddonBase_InitServer uses.
        /// Omitting them therefore sends zeros.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void HTTPServer_StartServer(IntPtr aServer, [Optional] [DefaultParameterValue(0)] int aPort, [Optional] [DefaultParameterValue(0)] int aRange);

        /// <summary>
        /// Returns a one-byte bool, so the native function must return a C++ bool.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HTTPServer_IsRunning(IntPtr aServer);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void HTTPServer_StopServer(IntPtr aServer);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int HTTPServer_GetPort(IntPtr aServer);

        /// <summary>
        /// Sets the name with a narrow LPStr string, while the matching getter below returns a
        /// BSTR.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void HTTPServer_SetServerName(IntPtr aServer, [MarshalAs(UnmanagedType.LPStr)] string aServerName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string HTTPServer_GetServerName(IntPtr aServer);

        /// <summary>
        /// This is the only declaration in the class that sets Cdecl and CharSet.Unicode, so the
        /// native export must use the cdecl convention. On x64 there is a single calling convention
        /// and the setting has no effect, but on 32-bit x86 a mismatch corrupts the stack. The
        /// returned IntPtr, together with the same address string, is what
        /// HTTPServer_UnregisterRequestHandler takes. aCallback must stay referenced until that
        /// unregistration.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr HTTPServer_RegisterRequestHandler(IntPtr aServer, HTTPServer_RequestCallback aCallback, [MarshalAs(UnmanagedType.LPWStr)] string aAddress);

        /// <summary>
        /// Uses the default convention and character set, unlike its registering counterpart.
        /// aHandler is the value HTTPServer_RegisterRequestHandler returned, and aAddress should be
        /// the string used when registering.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void HTTPServer_UnregisterRequestHandler(IntPtr aServer, IntPtr aHandler, [MarshalAs(UnmanagedType.LPWStr)] string aAddress);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string LocalizationManager_Get(int aCode);

        /// <summary>
        /// Takes a narrow string code and returns a BSTR, while LocalizationManager_Get takes an
        /// int code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string LocalizationManager_GetCode([MarshalAs(UnmanagedType.LPStr)] string aCode);

        /// <summary>
        /// aOnlyIfChanged travels as a one-byte bool.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void LocalizationManager_ReloadLocalizations([MarshalAs(UnmanagedType.I1)] bool aOnlyIfChanged);

        /// <summary>
        /// The LangInfo struct is passed by ref, so it is marshalled to native code and copied back
        /// afterwards. The identificator defaults to null, which sends a null pointer. This differs
        /// from the "" defaults used elsewhere in this class.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void LocalizationManager_GetLang(ref LangInfo aInfo, [Optional] [DefaultParameterValue(null)] [MarshalAs(UnmanagedType.LPWStr)] string aIdentificator);

        /// <summary>
        /// Fills the same ref LangInfo struct from an int Windows code; see the LangInfo layout
        /// below.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void LocalizationManager_GetLangFromWindows(ref LangInfo aInfo, int aWindowsLangCode);

        /// <summary>
        /// The OSX id arrives as a narrow string, and the result is written into the ref LangInfo
        /// struct.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void LocalizationManager_GetLangFromOSX(ref LangInfo aInfo, [MarshalAs(UnmanagedType.LPStr)] string aOSXId);

        /// <summary>
        /// Returns an int count, and LocalizationManager_GetLanguage takes an int index. The two
        /// are meant to be used together to walk the list of languages.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int LocalizationManager_GetLanguagesCount();

        /// <summary>
        /// aOutLanguage is passed by ref and copied back when the call returns. The one-byte bool
        /// result comes from native code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool LocalizationManager_GetLanguage(ref LangInfo aOutLanguage, int aLanguageIndex);

        /// <summary>
        /// Takes no addon handle, so these three callbacks are registered globally and must stay
        /// referenced for as long as native code may call them.
        /// ProjectSettings_GetCoordinateSystemOffset returns a plain bool, which marshals as the
        /// four-byte default.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void InitProjectSettings(ProjectSettings_SyncFromSystem aSyncFromSystemCB, ProjectSettings_SaveToSystem aPropertyChangedCB, ProjectSettings_GetCoordinateSystemOffset aGetOffset);

        /// <summary>
        /// Completes an id with a result code only. The string variants below add one or two UTF-16
        /// results.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void CompleteCallback_Int(int aCompletableId, int aResultCode);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void CompleteCallback_String(int aCompletableId, int aResultCode, [MarshalAs(UnmanagedType.LPWStr)] string aResult);

        /// <summary>
        /// Passes two UTF-16 strings alongside the id and the result code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void CompleteCallback_Strings(int aCompletableId, int aResultCode, [MarshalAs(UnmanagedType.LPWStr)] string aResult1, [MarshalAs(UnmanagedType.LPWStr)] string aResult2);

        /// <summary>
        /// aData has no MarshalAs, so it goes as a pointer to the pinned array. aDataLength must
        /// not exceed aData.Length. Content type and response reason are narrow LPStr strings.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void CompleteHTTPRequest(int aCompletableId, int aHTTPCode, byte[] aData, int aDataLength, [MarshalAs(UnmanagedType.LPStr)] string aContentType,
                                                      [MarshalAs(UnmanagedType.LPStr)] string aResponseReason);

        /// <summary>
        /// Passes numerator and denominator unchanged, so any ratio is computed on the native side;
        /// the message is UTF-16.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void ProgressHTTPRequest(int aCompletableId, int numerator, int denominator, [MarshalAs(UnmanagedType.LPWStr)] string aProgressMessage);

        /// <summary>
        /// Global call with a UTF-16 path and no config handle. It stands apart from the
        /// Config_Create and Config_Delete handle pair.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void Config_Initialize([MarshalAs(UnmanagedType.LPWStr)] string aConfigFile);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr Config_Create();

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void Config_Delete(IntPtr aConfig);

        /// <summary>
        /// Property names go in as UTF-16 here and in Config_SetProperty, but as narrow LPStr in
        /// Config_GetBoolProperty. The same name therefore crosses the boundary in two encodings,
        /// which matters only for characters outside ASCII.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string Config_GetProperty(IntPtr aConfig, [MarshalAs(UnmanagedType.LPWStr)] string aProperty);

        /// <summary>
        /// Takes a one-byte bool default, and the one-byte bool result comes back from native code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Config_GetBoolProperty(IntPtr aConfig, [MarshalAs(UnmanagedType.LPStr)] string aProperty, [MarshalAs(UnmanagedType.I1)] bool aDefaultValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Config_SetProperty(IntPtr aConfig, [MarshalAs(UnmanagedType.LPWStr)] string aProperty, [MarshalAs(UnmanagedType.LPWStr)] string aValue);

        /// <summary>
        /// Reads a setting by int id and returns it as a BSTR.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string Config_GetSetting(IntPtr aConfig, int aSetting);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void ExceptionTest();

        /// <summary>
        /// The delegate is stored on the native side, so it must stay referenced for as long as
        /// exceptions can be reported. Its message is narrow and its formatted text UTF-16; see
        /// Exception_Handler.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void RegisterExceptionHandler(Exception_Handler aHandler);

        /// <summary>
        /// Sends a UTF-16 message and an int code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void ThrowException([MarshalAs(UnmanagedType.LPWStr)] string aMessage, int aCode);

        /// <summary>
        /// Returns a user data handle. SolveriaUserData_Delete takes the same kind of handle, and
        /// CMaterialXMLParser_GetUserData can take one as its target.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaUserData_Create();

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void SolveriaUserData_Delete(IntPtr aUserData);

        /// <summary>
        /// aData is pinned and passed as a pointer, and aDataLength must not exceed its length. The
        /// int result comes straight from native code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int SolveriaUserData_ReadFromMemory(IntPtr aUserData, [MarshalAs(UnmanagedType.LPArray)] byte[] aData, int aDataLength);

        /// <summary>
        /// Unlike the BSTR returns elsewhere, this message comes back as a narrow char pointer that
        /// the marshaler copies into a managed string.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string SolveriaUserData_GetLastParseErrorMsg(IntPtr aUserData);

        /// <summary>
        /// Same caller-supplied buffer rule as HTTPRequest_GetBody: the array is pinned, native
        /// code writes into it, and aBufferLength must stay within aOutputBuffer.Length.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int SolveriaUserData_Serialize(IntPtr aUserData, [MarshalAs(UnmanagedType.LPArray)] byte[] aOutputBuffer, int aBufferLength);

        /// <summary>
        /// Returns a one-byte bool for the given user data handle.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaUserData_IsDefault(IntPtr aUserData);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void SolveriaUserData_MakeDefault(IntPtr aUserData);

        /// <summary>
        /// These three getters return raw pointers that the SolveriaXMLProperties_ and
        /// SolveriaXMLPropertySets_ functions take as their first argument.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaUserData_GetProperties(IntPtr aUserData);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaUserData_GetIfcProperties(IntPtr aUserData);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaUserData_GetPropertySets(IntPtr aUserData);

        /// <summary>
        /// Data names are narrow LPStr strings in HasData, GetData and ClearData.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaUserData_HasData(IntPtr aUserData, [MarshalAs(UnmanagedType.LPStr)] string aDataName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaUserData_GetData(IntPtr aUserData, [MarshalAs(UnmanagedType.LPStr)] string aDataName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void SolveriaUserData_ClearData(IntPtr aUserData, [MarshalAs(UnmanagedType.LPStr)] string aDataName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string SolveriaUserData_ToJson(IntPtr aUserData);

        /// <summary>
        /// Takes the JSON as UTF-16, while ToJson returns it as a BSTR.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void SolveriaUserData_FromJson(IntPtr aUserData, [MarshalAs(UnmanagedType.LPWStr)] string aJson);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void SolveriaXMLProperties_Delete(IntPtr aProperties);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_IsEmpty(IntPtr aProperties);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void SolveriaXMLProperties_Clear(IntPtr aProperties);

        /// <summary>
        /// Here the property name is narrow but the default value is UTF-16, and the same mix
        /// recurs in the other UniqueProperty functions below.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string SolveriaXMLProperties_GetUniquePropertyValueOrDefault(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName, [MarshalAs(UnmanagedType.LPWStr)] string aDefaultValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string SolveriaXMLProperties_GetUniquePropertyValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_HasUniquePropertyValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_SetUniquePropertyValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName, [MarshalAs(UnmanagedType.LPWStr)] string aValue);

        /// <summary>
        /// Takes the value as raw bytes instead of a string. The array is pinned, and aValueLength
        /// must not exceed its length.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_SetUniquePropertyCDataValue(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName, [MarshalAs(UnmanagedType.LPArray)] byte[] aValue, int aValueLength);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SolveriaXMLProperties_ClearUniqueProperty(IntPtr aProperties, [MarshalAs(UnmanagedType.LPStr)] string aPropertyName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string SolveriaXMLProperties_ToJson(IntPtr aProperties);

        /// <summary>
        /// Returns an element pointer. The TiXmlElement_ functions below each take such a pointer,
        /// and NextSibling and FirstChildElement return another, so walking the properties chains
        /// these calls.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaXMLProperties_GetFirstUniqueProperty(IntPtr aProperties);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr TiXmlElement_NextSibling(IntPtr aElement);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string TiXmlElement_Name(IntPtr aElement);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string TiXmlElement_TextValue(IntPtr aElement);

        /// <summary>
        /// The attribute name is UTF-16, while the result is a BSTR that is freed after copying.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string TiXmlElement_Attribute(IntPtr aElement, [MarshalAs(UnmanagedType.LPWStr)] string aAttributeName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr TiXmlElement_FirstChildElement(IntPtr aElement);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void SolveriaXMLPropertySets_Delete(IntPtr aSets);

        /// <summary>
        /// GetFirstSet and NextSet return set pointers that can be chained to walk the sets, and
        /// SolveriaXMLPropertySet_GetName reads each set's name.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaXMLPropertySets_GetFirstSet(IntPtr aSets);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaXMLPropertySets_NextSet(IntPtr aProperties);

        /// <summary>
        /// Looks up a set by UTF-16 name instead of walking the sets.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr SolveriaXMLPropertySets_GetSet(IntPtr aSets, [MarshalAs(UnmanagedType.LPWStr)] string aSetName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string SolveriaXMLPropertySet_GetName(IntPtr aProperties);

        /// <summary>
        /// Returns an IFC user data handle that IFCUserData_Delete takes. Its sets can be reached
        /// by name or through the count-and-index pair below.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserData_Create();

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void IFCUserData_Delete(IntPtr aIFC);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserData_ToJSON(IntPtr aIFC);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserData_HasProperty(IntPtr aIFC, [MarshalAs(UnmanagedType.LPWStr)] string aSetName, [MarshalAs(UnmanagedType.LPWStr)] string aPropertyName);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserData_GetPropertySetByName(IntPtr aIFC, [MarshalAs(UnmanagedType.LPWStr)] string aSetName);

        /// <summary>
        /// Takes an int index. The set count that bounds the walk comes from
        /// IFCUserData_GetPropertySetsCount.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserData_GetPropertySet(IntPtr aIFC, int aIndex);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int IFCUserData_GetPropertySetsCount(IntPtr aIFC);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void IFCUserDataPropertySet_Delete(IntPtr aSet);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataPropertySet_ToJSON(IntPtr aSet);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataPropertySet_GetName(IntPtr aSet);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataPropertySet_GetDisplayName(IntPtr aSet);

        /// <summary>
        /// The entity name goes in as UTF-16, and a one-byte bool comes back.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataPropertySet_IsApplicableOnEntity(IntPtr aSet, [MarshalAs(UnmanagedType.LPWStr)] string aEntity);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataPropertySet_HasProperty(IntPtr aSet, [MarshalAs(UnmanagedType.LPWStr)] string aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserDataPropertySet_GetPropertyByName(IntPtr aSet, [MarshalAs(UnmanagedType.LPWStr)] string aName);

        /// <summary>
        /// Takes an index and, together with IFCUserDataPropertySet_GetPropertiesCount, allows
        /// walking the properties of a set.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserDataPropertySet_GetProperty(IntPtr aSet, int aIndex);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int IFCUserDataPropertySet_GetPropertiesCount(IntPtr aSet);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void IFCUserDataProperty_Delete(IntPtr aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataProperty_ToJSON(IntPtr aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataProperty_GetName(IntPtr aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataProperty_GetDisplayName(IntPtr aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataProperty_GetDescription(IntPtr aProperty);

        /// <summary>
        /// Returns the property type as a raw int, while IFCUserDataProperty_SetPropertyType takes
        /// the same kind of int back.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int IFCUserDataProperty_GetTypeEnum(IntPtr aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataProperty_GetValueAsString(IntPtr aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataProperty_GetValueAsDisplayString(IntPtr aProperty);

        /// <summary>
        /// Takes a column, while IFCUserDataProperty_GetValue takes both an index and a column.
        /// Values are therefore addressed in two dimensions, with
        /// IFCUserDataProperty_GetValuesCount supplying the count.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserDataProperty_GetValueType(IntPtr aProperty, int aColumn);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserDataProperty_GetValue(IntPtr aProperty, int aIndex, int aColumn);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int IFCUserDataProperty_GetValuesCount(IntPtr aProperty);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataProperty_IsCustom(IntPtr aProperty);

        /// <summary>
        /// Takes an int type and returns a one-byte bool.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataProperty_SetPropertyType(IntPtr aProperty, int aIFCPropertyType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void IFCUserDataValue_Delete(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValue_ToJSON(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValue_GetAsString(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValue_GetAsDisplayString(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValue_GetDefinition(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern double IFCUserDataValue_GetAsReal(IntPtr aValue);

        /// <summary>
        /// Returns a long, matching a 64-bit native integer. Storing the result in a C# int
        /// overflows for values above 2,147,483,647.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern long IFCUserDataValue_GetAsInt(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_GetAsBool(IntPtr aValue);

        /// <summary>
        /// Unlike GetAsBool, which returns a one-byte bool, this returns an int.
        /// IFCUserDataValue_SetLogicalValue takes an int as well.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int IFCUserDataValue_GetAsLogical(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_IsReferenced(IntPtr aValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserDataValue_GetDataType(IntPtr aValue);

        /// <summary>
        /// Takes an int index and returns a pointer for a sub-value, which the other
        /// IFCUserDataValue_ functions can take.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserDataValue_GetSubValue(IntPtr aValue, int aIndex);

        /// <summary>
        /// Each setter returns a one-byte bool. SetIntValue takes a 64-bit long, in line with
        /// GetAsInt.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetDoubleValue(IntPtr aValue, double aDoubleValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetIntValue(IntPtr aValue, long aIntValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetBoolValue(IntPtr aValue, [MarshalAs(UnmanagedType.I1)] bool aBoolValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetLogicalValue(IntPtr aValue, int aIntValue);

        /// <summary>
        /// Sets the value from a UTF-16 string instead of a typed number.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValue_SetValue(IntPtr aValue, [MarshalAs(UnmanagedType.LPWStr)] string aStringValue);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void IFCUserDataValueType_Delete(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValueType_ToJSON(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValueType_GetIfcType(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int IFCUserDataValueType_GetPrimitiveTypeEnum(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValueType_GetDisplayName(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValueType_GetDefinition(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValueType_GetUnitName(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string IFCUserDataValueType_GetUnit(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValueType_IsDerived(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValueType_HasBaseType(IntPtr aType);

        /// <summary>
        /// Returns a pointer of the same kind that the other IFCUserDataValueType_ functions take.
        /// IFCUserDataValueType_HasBaseType is the one-byte bool query that goes with it.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr IFCUserDataValueType_GetBaseType(IntPtr aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int IFCUserDataValueType_GetComplexComponentsCount(IntPtr aType);

        /// <summary>
        /// Both type strings are UTF-16, and the one-byte bool result comes from native code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IFCUserDataValueType_SetType(IntPtr aType, [MarshalAs(UnmanagedType.LPWStr)] string aIfcType, [MarshalAs(UnmanagedType.LPWStr)] string aPrimitiveType);

        /// <summary>
        /// Returns a parser handle that CMaterialXMLParser_Delete takes.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr CMaterialXMLParser_Create();

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void CMaterialXMLParser_Delete(IntPtr aParser);

        /// <summary>
        /// Takes a UTF-16 file name and returns an int from native code.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int CMaterialXMLParser_Parse(IntPtr aParser, [MarshalAs(UnmanagedType.LPWStr)] string aFileName);

        /// <summary>
        /// aSolveriaUserDataTarget is a handle that the caller supplies, for example one from
        /// SolveriaUserData_Create.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CMaterialXMLParser_GetUserData(IntPtr aParser, [MarshalAs(UnmanagedType.LPWStr)] string aPath, IntPtr aSolveriaUserDataTarget);

        /// <summary>
        /// Converts between an int attribute type and its narrow string form. The string returned
        /// here is copied from a char pointer rather than a BSTR.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string AttributeTypeToString(int aType);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int AttributeTypeFromString([MarshalAs(UnmanagedType.LPStr)] string aType);

        /// <summary>
        /// Sends the plugin name and the data as UTF-16 and returns a BSTR.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string AddonBase_ExecutePlugin(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] string plugin, [MarshalAs(UnmanagedType.LPWStr)] string data);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddonBase_PreprocessDirectory(IntPtr aAddon, [MarshalAs(UnmanagedType.LPWStr)] string aPath);

        /// <summary>
        /// List and delete callbacks receive their id vectors as IntPtr. StringVector_GetSize and
        /// StringVector_Get read such a vector, and StringVector_Append adds UTF-16 strings to it.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern int StringVector_GetSize(IntPtr aVector);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string StringVector_Get(IntPtr aVector, int index);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void StringVector_Append(IntPtr aVector, [MarshalAs(UnmanagedType.LPWStr)] string aVal);

        /// <summary>
        /// Takes the IntPtr that the AddonBaseCB_UndoableOperation callback receives as undoableOp,
        /// as does UndoableOperation_GetName.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void UndoableOperation_PeformAndDelete(IntPtr aOp);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string UndoableOperation_GetName(IntPtr aOp);

        /// <summary>
        /// The whole array is pinned and passed as a pointer, with offset and bytesLength sent as
        /// separate ints. These arguments describe the range from offset to offset + bytesLength,
        /// which must lie inside the array; for a 100-byte array, offset 40 allows a length of at
        /// most 60.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void OutputStream_Write(IntPtr aStream, byte[] bytes, int offset, int bytesLength);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void OutputStream_Flush(IntPtr aStream);

        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern void OutputStream_Close(IntPtr aStream);

        /// <summary>
        /// Takes only an id, an HTTP code and a narrow reason, with no body bytes, and returns a
        /// pointer, unlike CompleteHTTPRequest, which returns nothing.
        /// </summary>
        [DllImport("SolveRia_Common_LANDANO IFC", ExactSpelling = false)]
        public static extern IntPtr CompleteHTTPRequestDelayed(int aCompletableId, int aHTTPCode, [MarshalAs(UnmanagedType.LPStr)] string aReason);

        /// <summary>
        /// None of the delegate types here carry UnmanagedFunctionPointer, so native code calls
        /// them with the platform default convention, which is stdcall on 32-bit Windows. Bool
        /// returns marked I1 are one byte, and bool returns without that mark use the four-byte
        /// default.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_DoEvents();

        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_Finished();

        /// <summary>
        /// Returns nothing. It receives the resource URI and realm as UTF-16, a one-byte proxy
        /// flag, an int error and an int aCallable id.
        /// </summary>
        public delegate void AddonBaseCB_GetCredentialsForRealm([MarshalAs(UnmanagedType.LPWStr)] string aResourceURI, [MarshalAs(UnmanagedType.I1)] bool aIsProxy,
                                                                [MarshalAs(UnmanagedType.LPWStr)] string aRealm, int aLastError, int aCallable);

        /// <summary>
        /// Receives two int parameters and one pointer-sized parameter, and returns an int.
        /// </summary>
        public delegate int AddonBaseCB_HandleCustomUserMessage(int aCommand, int aParamH, IntPtr aParamL);

        /// <summary>
        /// Returns another delegate, which the marshaler hands to native code as a function
        /// pointer. The returned delegate must therefore stay referenced on the managed side for as
        /// long as native code may call it.
        /// </summary>
        public delegate ProgressWindowHandler_HandleCommand AddonBaseCB_InitProgressWindow(IntPtr aMainWindow);

        public delegate void AddonBaseCB_ProcessCompleted();

        /// <summary>
        /// Receives a UTF-16 path together with an int aCallable id, and returns nothing.
        /// </summary>
        public delegate void AddonBaseCB_ProcessFilesOfDirectory([MarshalAs(UnmanagedType.LPWStr)] string aPath, int aCallable);

        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_ShowAlert([MarshalAs(UnmanagedType.LPWStr)] string aText, [MarshalAs(UnmanagedType.LPWStr)] string aTitle);

        /// <summary>
        /// Returns an int, while the alert and warning callbacks return one-byte bools.
        /// </summary>
        public delegate int AddonBaseCB_ShowApproval([MarshalAs(UnmanagedType.LPWStr)] string aText, [MarshalAs(UnmanagedType.LPWStr)] string aTitle);

        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_ShowWarning([MarshalAs(UnmanagedType.LPWStr)] string aText);

        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool AddonBaseCB_UndoableOperation(IntPtr undoableOp);

        /// <summary>
        /// aOutUserData is a raw pointer that the marshaler does not touch.
        /// </summary>
        public delegate int AttributeHandler_GetAttributeUserData(int attributeType, [MarshalAs(UnmanagedType.LPStr)] string attributeId, IntPtr aOutUserData);

        public delegate int AttributeHandler_GetSupportedAttributes();

        /// <summary>
        /// On entry, aSerializedJson holds the string that native code passed. Whatever the method
        /// leaves in it is converted to a BSTR for native code on return. HandleAttributes and the
        /// StatusHandler delegates below use the same ref BStr pattern.
        /// </summary>
        public delegate int AttributeHandler_HandleAttribute(int aAttributeType, [MarshalAs(UnmanagedType.LPStr)] string attributeId, int aProperties,
                                                             [MarshalAs(UnmanagedType.BStr)] ref string aSerializedJson);

        public delegate int AttributeHandler_HandleAttributes(int attributeType, int aProperties, [MarshalAs(UnmanagedType.BStr)] ref string aSerializedJson);

        /// <summary>
        /// Unlike HandleAttribute, this receives the JSON by value as UTF-16, with no ref output.
        /// </summary>
        public delegate int AttributeHandler_HandleSetAttribute(int attributeType, [MarshalAs(UnmanagedType.LPStr)] string attributeId, [MarshalAs(UnmanagedType.LPWStr)] string aSerializedJson);

        public delegate int AttributeHandler_SetAttributeUserData(int attributeType, [MarshalAs(UnmanagedType.LPStr)] string attributeId, IntPtr aUserData);

        /// <summary>
        /// SizeParamIndex = 4 is zero-based and points at aDataLength. If native code passes a
        /// length of 12, the handler receives a 12-element copy of the native bytes. Because the
        /// array is a copy made for the callback, changes the handler makes to it do not flow back
        /// to native code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool CustomDataHandler_HandleAddonData(int aRequestCB, [MarshalAs(UnmanagedType.LPWStr)] string aType, [MarshalAs(UnmanagedType.LPWStr)] string aModule,
                                                               [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] aDataToSet, int aDataLength);

        /// <summary>
        /// Same layout and SizeParamIndex rule as CustomDataHandler_HandleAddonData.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool CustomDataHandler_HandleProjectData(int aRequestCB, [MarshalAs(UnmanagedType.LPWStr)] string aType, [MarshalAs(UnmanagedType.LPWStr)] string aModule,
                                                                 [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] aDataToSet, int aDataLength);

        /// <summary>
        /// The int type selects the element kind, and the IntPtr is a string vector read with
        /// StringVector_GetSize and StringVector_Get.
        /// </summary>
        public delegate void ElementHandler_DeleteElements(int aType, IntPtr aConstStringVectorIds);

        /// <summary>
        /// The handler fills the out struct. The marshaler then converts each delegate field into a
        /// function pointer in the native copy of the struct. That native copy does not keep the
        /// delegates alive, so the delegate instances must also stay referenced on the managed
        /// side. The eleven Get...Handler delegates that follow have the same shape.
        /// </summary>
        public delegate void ElementHandler_GetBeamHandler(out TBeamHandler_CB aCB);

        public delegate void ElementHandler_GetColumnHandler(out TColumnHandler_CB aCB);

        public delegate void ElementHandler_GetDoorHandler(out TDoorHandler_CB aCB);

        public delegate void ElementHandler_GetLampHandler(out TLampHandler_CB aCB);

        public delegate void ElementHandler_GetObjectHandler(out TObjectHandler_CB aCB);

        public delegate void ElementHandler_GetOpeningHandler(out TOpeningHandler_CB aCB);

        public delegate void ElementHandler_GetRoofHandler(out TRoofHandler_CB aCB);

        public delegate void ElementHandler_GetShellHandler(out TShellHandler_CB aCB);

        public delegate void ElementHandler_GetSkylightHandler(out TSkylightHandler_CB aCB);

        public delegate void ElementHandler_GetSlabHandler(out TSlabHandler_CB aCB);

        public delegate void ElementHandler_GetWallHandler(out TWallHandler_CB aCB);

        public delegate void ElementHandler_GetWindowHandler(out TWindowHandler_CB aCB);

        /// <summary>
        /// Returns a plain bool without MarshalAs, so it crosses as a four-byte value, unlike the
        /// one-byte bools elsewhere. It receives the handler pointer, the request pointer and an
        /// int request id.
        /// </summary>
        public delegate bool ElementHandler_HandleRequest(IntPtr aElementHandler, IntPtr aRequest, int aRequestId);

        /// <summary>
        /// The ids vector comes in as an IntPtr, and the callback adds entries with
        /// StringVector_Append.
        /// </summary>
        public delegate void ElementHandler_ListElements(int aType, IntPtr aStringVectorIds);

        /// <summary>
        /// aMessage arrives narrow and aFormattedException as UTF-16, matching the mix on
        /// RegisterExceptionHandler's side.
        /// </summary>
        public delegate void Exception_Handler([MarshalAs(UnmanagedType.LPStr)] string aMessage, int aCode, [MarshalAs(UnmanagedType.LPWStr)] string aFormattedException);

        /// <summary>
        /// aRequest can be given to the HTTPRequest_ functions. aCallbackId is an int of the same
        /// type as the aCompletableId taken by CompleteHTTPRequest and ProgressHTTPRequest.
        /// </summary>
        public delegate void HTTPServer_RequestCallback(IntPtr aRequest, int aCallbackId);

        /// <summary>
        /// Each element kind from beam to window repeats this group of four shapes: List takes a
        /// string vector to fill, Delete takes a vector of ids, and GetInfo and SetInfo take a
        /// DetailsType and an info pointer. Only SetInfo returns something, a string.
        /// </summary>
        public delegate void IBeamHandler_DeleteBeams(IntPtr aConstStringVectorIds);

        public delegate void IBeamHandler_GetBeamInfo(DetailsType aDetails, IntPtr info);

        public delegate void IBeamHandler_ListBeams(IntPtr aStringVectorIds);

        /// <summary>
        /// The returned managed string is allocated as a new BSTR that native code then receives,
        /// and a null return arrives as a null pointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IBeamHandler_SetBeamInfo(DetailsType aDetails, IntPtr info);

        public delegate void IColumnHandler_DeleteColumns(IntPtr aConstStringVectorIds);

        public delegate void IColumnHandler_GetColumnInfo(DetailsType aDetails, IntPtr info);

        public delegate void IColumnHandler_ListColumns(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IColumnHandler_SetColumnInfo(DetailsType aDetails, IntPtr info);

        public delegate void IDoorHandler_DeleteDoors(IntPtr aConstStringVectorIds);

        public delegate void IDoorHandler_GetDoorInfo(DetailsType aDetails, IntPtr info);

        public delegate void IDoorHandler_ListDoors(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IDoorHandler_SetDoorInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// One delegate type serves the Features slot of all twelve handler structs, so a single
        /// instance can be shared among them. It takes an int type and returns an int.
        /// </summary>
        public delegate int IElementHandler_GetFeatures(int aType);

        public delegate void ILampHandler_DeleteLamps(IntPtr aConstStringVectorIds);

        public delegate void ILampHandler_GetLampInfo(DetailsType aDetails, IntPtr info);

        public delegate void ILampHandler_ListLamps(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string ILampHandler_SetLampInfo(DetailsType aDetails, IntPtr info);

        public delegate void IObjectHandler_DeleteObjects(IntPtr aConstStringVectorIds);

        public delegate void IObjectHandler_GetObjectInfo(DetailsType aDetails, IntPtr info);

        public delegate void IObjectHandler_ListObjects(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IObjectHandler_SetObjectInfo(DetailsType aDetails, IntPtr info);

        public delegate void IOpeningHandler_DeleteOpenings(IntPtr aConstStringVectorIds);

        public delegate void IOpeningHandler_GetOpeningInfo(DetailsType aDetails, IntPtr info);

        public delegate void IOpeningHandler_ListOpenings(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IOpeningHandler_SetOpeningInfo(DetailsType aDetails, IntPtr info);

        public delegate void IRoofHandler_DeleteRoofs(IntPtr aConstStringVectorIds);

        public delegate void IRoofHandler_GetRoofInfo(DetailsType aDetails, IntPtr info);

        public delegate void IRoofHandler_ListRoofs(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IRoofHandler_SetRoofInfo(DetailsType aDetails, IntPtr info);

        public delegate void IShellHandler_DeleteShells(IntPtr aConstStringVectorIds);

        public delegate void IShellHandler_GetShellInfo(DetailsType aDetails, IntPtr info);

        public delegate void IShellHandler_ListShells(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IShellHandler_SetShellInfo(DetailsType aDetails, IntPtr info);

        public delegate void ISkylightHandler_DeleteSkylights(IntPtr aConstStringVectorIds);

        public delegate void ISkylightHandler_GetSkylightInfo(DetailsType aDetails, IntPtr info);

        public delegate void ISkylightHandler_ListSkylights(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string ISkylightHandler_SetSkylightInfo(DetailsType aDetails, IntPtr info);

        public delegate void ISlabHandler_DeleteSlabs(IntPtr aConstStringVectorIds);

        public delegate void ISlabHandler_GetSlabInfo(DetailsType aDetails, IntPtr info);

        public delegate void ISlabHandler_ListSlabs(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string ISlabHandler_SetSlabInfo(DetailsType aDetails, IntPtr info);

        public delegate void IWallHandler_DeleteWalls(IntPtr aConstStringVectorIds);

        public delegate void IWallHandler_GetWallInfo(DetailsType aDetails, IntPtr info);

        public delegate void IWallHandler_ListWalls(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IWallHandler_SetWallInfo(DetailsType aDetails, IntPtr info);

        public delegate void IWindowHandler_DeleteWindows(IntPtr aConstStringVectorIds);

        public delegate void IWindowHandler_GetWindowInfo(DetailsType aDetails, IntPtr info);

        public delegate void IWindowHandler_ListWindows(IntPtr aStringVectorIds);

        [return: MarshalAs(UnmanagedType.BStr)]
        public delegate string IWindowHandler_SetWindowInfo(DetailsType aDetails, IntPtr info);

        /// <summary>
        /// Pack = 1 with the Unicode char set gives two bytes per character and no padding. The
        /// size works out to 3×2 + 6×2 + 64×2 + 4 + 32×2 = 214 bytes, which the native struct must
        /// match exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct LangInfo
        {
            /// <summary>
            /// ByValTStr reserves SizeConst characters including the terminator, so a managed
            /// string is cut to SizeConst − 1 characters, here 2, when it is sent to native code.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string iShortCode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string iFullCode;

            /// <summary>
            /// Holds up to 63 characters plus the terminator in its 128 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string iDisplayName;

            /// <summary>
            /// Because of Pack = 1, this int starts at byte offset 6 + 12 + 128 = 146, which is not
            /// four-byte aligned. The native definition must also be packed for the offsets to line
            /// up.
            /// </summary>
            public int iWindowsId;

            /// <summary>
            /// Occupies the last 64 bytes, leaving room for up to 31 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string iOSXId;
        }

        /// <summary>
        /// Native code obtains this delegate type from AddonBaseCB_InitProgressWindow. It receives
        /// a ProgressWindowInfo by value and an int command, and returns an int.
        /// </summary>
        public delegate int ProgressWindowHandler_HandleCommand(ProgressWindowInfo aWindow, int aCommand);

        /// <summary>
        /// Uses a four-byte default bool return and fills a TPoint3D through an out parameter.
        /// </summary>
        public delegate bool ProjectSettings_GetCoordinateSystemOffset(out TPoint3D aTarget);

        /// <summary>
        /// Receives the serialized data as UTF-16 and an int id whose name matches
        /// CompleteCallback_Int.
        /// </summary>
        public delegate void ProjectSettings_SaveToSystem([MarshalAs(UnmanagedType.LPWStr)] string aSerializedData, int aIntCompletable);

        /// <summary>
        /// Receives only an int id whose name matches CompleteCallback_String.
        /// </summary>
        public delegate void ProjectSettings_SyncFromSystem(int aStringCompletable);

        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetAddonInfo([MarshalAs(UnmanagedType.BStr)] ref string aOutputValue);

        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetLocalizationInfo([MarshalAs(UnmanagedType.BStr)] ref string aOutputValue);

        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetPens([MarshalAs(UnmanagedType.BStr)] ref string aOutputValue);

        /// <summary>
        /// Besides the ref BStr output, it takes a one-byte withDetails flag.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool StatusHandler_DoGetSelection([MarshalAs(UnmanagedType.BStr)] ref string aOutputValue, [MarshalAs(UnmanagedType.I1)] bool withDetails);

        /// <summary>
        /// Returns nothing. Its only parameter is the ref BStr input.
        /// </summary>
        public delegate void StatusHandler_DoSetSelection([MarshalAs(UnmanagedType.BStr)] ref string aInputValue);

        public delegate void StatusHandler_ReloadLocalizations();

        /// <summary>
        /// Sequential with Pack = 1. The five delegate fields become five function pointers, which
        /// is 40 bytes on a 64-bit process and 20 on a 32-bit one. All twelve handler structs use
        /// the same field order (List, Delete, GetInfo, SetInfo, Features), which must match the
        /// native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TBeamHandler_CB
        {
            internal IBeamHandler_ListBeams List;
            internal IBeamHandler_DeleteBeams Delete;
            internal IBeamHandler_GetBeamInfo GetInfo;
            internal IBeamHandler_SetBeamInfo SetInfo;
            /// <summary>
            /// A null Features, or any other null field, reaches native code as a null function
            /// pointer.
            /// </summary>
            internal IElementHandler_GetFeatures Features;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TColumnHandler_CB
        {
            internal IColumnHandler_ListColumns List;
            internal IColumnHandler_DeleteColumns Delete;
            internal IColumnHandler_GetColumnInfo GetInfo;
            internal IColumnHandler_SetColumnInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Same five-slot layout as TBeamHandler_CB, with door-specific delegate types in the first
        /// four fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TDoorHandler_CB
        {
            internal IDoorHandler_ListDoors List;
            internal IDoorHandler_DeleteDoors Delete;
            internal IDoorHandler_GetDoorInfo GetInfo;
            internal IDoorHandler_SetDoorInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TLampHandler_CB
        {
            internal ILampHandler_ListLamps List;
            internal ILampHandler_DeleteLamps Delete;
            internal ILampHandler_GetLampInfo GetInfo;
            internal ILampHandler_SetLampInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TObjectHandler_CB
        {
            internal IObjectHandler_ListObjects List;
            internal IObjectHandler_DeleteObjects Delete;
            internal IObjectHandler_GetObjectInfo GetInfo;
            internal IObjectHandler_SetObjectInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TOpeningHandler_CB
        {
            internal IOpeningHandler_ListOpenings List;
            internal IOpeningHandler_DeleteOpenings Delete;
            internal IOpeningHandler_GetOpeningInfo GetInfo;
            internal IOpeningHandler_SetOpeningInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Same layout and lifetime rules as the other handler structs. It is filled by
        /// ElementHandler_GetRoofHandler.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TRoofHandler_CB
        {
            internal IRoofHandler_ListRoofs List;
            internal IRoofHandler_DeleteRoofs Delete;
            internal IRoofHandler_GetRoofInfo GetInfo;
            internal IRoofHandler_SetRoofInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TShellHandler_CB
        {
            internal IShellHandler_ListShells List;
            internal IShellHandler_DeleteShells Delete;
            internal IShellHandler_GetShellInfo GetInfo;
            internal IShellHandler_SetShellInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TSkylightHandler_CB
        {
            internal ISkylightHandler_ListSkylights List;
            internal ISkylightHandler_DeleteSkylights Delete;
            internal ISkylightHandler_GetSkylightInfo GetInfo;
            internal ISkylightHandler_SetSkylightInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Filled through ElementHandler_GetSlabHandler. The delegates stored in its fields must
        /// outlive the native copy of the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TSlabHandler_CB
        {
            internal ISlabHandler_ListSlabs List;
            internal ISlabHandler_DeleteSlabs Delete;
            internal ISlabHandler_GetSlabInfo GetInfo;
            internal ISlabHandler_SetSlabInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TWallHandler_CB
        {
            internal IWallHandler_ListWalls List;
            internal IWallHandler_DeleteWalls Delete;
            internal IWallHandler_GetWallInfo GetInfo;
            internal IWallHandler_SetWallInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }

        /// <summary>
        /// Last of the twelve handler structs. It has the same field order and packing, and the
        /// same delegate lifetime requirement, as the rest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TWindowHandler_CB
        {
            internal IWindowHandler_ListWindows List;
            internal IWindowHandler_DeleteWindows Delete;
            internal IWindowHandler_GetWindowInfo GetInfo;
            internal IWindowHandler_SetWindowInfo SetInfo;
            internal IElementHandler_GetFeatures Features;
        }
    }
}
