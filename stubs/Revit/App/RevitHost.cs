// Part of the Revit API stand-in, not a Revit type: Autodesk.Revit.Host.RevitHost does Revit's own part for a
// console program or a test (loads add-ins from an .addin manifest, opens documents, runs external commands, runs
// the main loop). One host per process at a time (the ribbon, the toolbar and the external events are process-wide).
//
// The host owns a dedicated "Revit main thread" (STA) with a SynchronizationContext: every call below runs there and
// the caller waits for it (exceptions come back to the caller). Threads of the add-in or of native code have no
// SynchronizationContext: product code (e.g. RevitEvent) tells the main thread by that, and from them it raises
// ExternalEvents, which only the main loop runs.
//
//   var host = new RevitHost();                       // optional: new RevitHost(LanguageType.Czech)
//   host.LoadManifest("x/Solveria.addin");            // loads the assemblies, OnStartup of each <AddIn Type="Application">
//                                                     // (a start's exception is printed and the others go on), then
//                                                     // ApplicationInitialized once
//   Document doc = host.OpenDocument("model.rvt");    // OpenDocumentFile, DocumentOpened, active document, ViewActivated
//   host.SetSelection(12, 15);                        // the active document's selection
//   host.AnswerPick("12", "cancel");                  // queued answers to PickObject ("<id>", "<id>@x,y,z", "cancel");
//                                                     // none left = Esc (OperationCanceledException)
//   host.AnswerTaskDialog(TaskDialogResult.No);       // queued answers to TaskDialog.Show (none left = its default)
//   Result r = host.RunCommand("TalriTor.LayersTag.CmdLayersTag", out string message);
//                                                     // checks the button's availability class first (not available:
//                                                     // Cancelled); a command's exception gives Failed + its message
//   host.RunLoop(TimeSpan.FromSeconds(5));            // main loop: queued ExternalEvents, availability polling
//                                                     // (every button with an availability class, the toolbar one too);
//                                                     // at least one pass; also RunLoop(CancellationToken)
//   host.CloseDocument();                             // DocumentClosing (sender = Application), no save
//   host.Shutdown();                                  // OnShutdown of each started application
//   host.SaveDocument("out.rvt", doc);                // writes the model file (works after Shutdown too)
//   host.Dispose();                                   // ends the main thread
// Also: Application, UIApplication, ActiveDocument, AddIns, Buttons, Invoke(action),
// Notes (what the stand-in did instead of showing something: shown elements, placements), IdleInterval.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.Revit.Host
{
    /// <summary>One add-in entry of a manifest, as the host loaded it.</summary>
    public sealed partial class AddInInfo
    {
        internal AddInInfo()
        {
        }

        /// <summary>"Application" or "Command".</summary>
        public string Kind { get; internal set; }
        public string Name { get; internal set; }
        public string AssemblyPath { get; internal set; }
        public string FullClassName { get; internal set; }
        public Guid AddInId { get; internal set; }
        /// <summary>For a Command entry: its availability class.</summary>
        public string AvailabilityClassName { get; internal set; }
        /// <summary>An application whose OnStartup returned Succeeded.</summary>
        public bool Started { get; internal set; }
        /// <summary>Why it did not start (load or OnStartup), or null.</summary>
        public Exception Error { get; internal set; }
        public object Instance { get; internal set; }
        internal Assembly Assembly { get; set; }
        internal UIControlledApplication UIControlledApplication { get; set; }
    }

    public sealed partial class RevitHost : IDisposable
    {
        readonly Thread mainThread;
        readonly object workGate = new object();
        readonly Queue<Action> work = new Queue<Action>();
        readonly AutoResetEvent workSignal = new AutoResetEvent(false);
        readonly ManualResetEvent ready = new ManualResetEvent(false);
        readonly List<AddInInfo> addIns = new List<AddInInfo>();
        readonly Dictionary<string, Assembly> assembliesByPath = new Dictionary<string, Assembly>(StringComparer.Ordinal);
        readonly Dictionary<string, IExternalCommandAvailability> availabilityCache = new Dictionary<string, IExternalCommandAvailability>();
        readonly HashSet<string> availabilityErrors = new HashSet<string>();
        readonly List<string> probeDirs = new List<string>();
        readonly UISession session;
        int looping;
        volatile bool exitThread;
        volatile bool raiseWithoutDelay;
        bool initialized;
        bool shutDown;
        bool disposed;

        public RevitHost() : this(LanguageType.English_USA)
        {
        }

        public RevitHost(LanguageType language)
        {
            Application = new Autodesk.Revit.ApplicationServices.Application { Language = language };
            session = Application.Session;
            UISession.Current = session;
            Autodesk.Windows.ComponentManager.Reset();
            ExternalEvent.ClearPending();
            UIApplication = new UIApplication(Application);
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            mainThread = new Thread(MainThreadLoop) { Name = "Revit main thread", IsBackground = true };
            mainThread.SetApartmentState(ApartmentState.STA);
            mainThread.Start();
            ready.WaitOne();
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        public UIApplication UIApplication { get; }

        /// <summary>The document of the active view, or null.</summary>
        public Document ActiveDocument
        {
            get
            {
                UIDocument uidoc = UIApplication.ActiveUIDocument;
                return uidoc != null ? uidoc.Document : null;
            }
        }

        public IReadOnlyList<AddInInfo> AddIns
        {
            get { lock (addIns) { return addIns.ToList(); } }
        }

        /// <summary>Every push button the add-ins created.</summary>
        public IReadOnlyList<PushButton> Buttons => session.Buttons;

        /// <summary>What the stand-in did instead of showing something (shown elements, placements).</summary>
        public IReadOnlyList<string> Notes
        {
            get { lock (session.Log) { return session.Log.ToList(); } }
        }

        /// <summary>Pause between two passes of the main loop.</summary>
        public TimeSpan IdleInterval { get; set; } = TimeSpan.FromMilliseconds(100);

        // ---- the main thread ----

        void MainThreadLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new HostSynchronizationContext(this));
            ready.Set();
            WaitHandle[] handles = { workSignal, ExternalEvent.Raised };
            while (true)
            {
                RunWorkItems();
                if (exitThread)
                {
                    break;
                }
                bool isLooping = Volatile.Read(ref looping) > 0;
                if (isLooping)
                {
                    IdlePass();
                    RunWorkItems();
                }
                int timeout = isLooping ? (raiseWithoutDelay ? 0 : (int)Math.Max(1, IdleInterval.TotalMilliseconds)) : Timeout.Infinite;
                raiseWithoutDelay = false;
                WaitHandle.WaitAny(handles, timeout);
            }
        }

        void RunWorkItems()
        {
            while (true)
            {
                Action item;
                lock (workGate)
                {
                    if (work.Count == 0)
                    {
                        return;
                    }
                    item = work.Dequeue();
                }
                try
                {
                    item();
                }
                catch (Exception ex)
                {
                    EventRaiserReport("main thread", ex);
                }
            }
        }

        internal void Post(Action action)
        {
            lock (workGate)
            {
                if (exitThread)
                {
                    throw new ObjectDisposedException("RevitHost");
                }
                work.Enqueue(action);
            }
            workSignal.Set();
        }

        bool OnMainThread => Thread.CurrentThread == mainThread;

        /// <summary>Runs the action on the Revit main thread and waits for it (directly when called there).</summary>
        public void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>Runs the function on the Revit main thread and waits for its value.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("RevitHost");
            }
            if (OnMainThread)
            {
                return func();
            }
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
            return result;
        }

        // ---- add-ins ----

        /// <summary>
        /// Reads the manifest, loads its assemblies (paths relative to the manifest's folder), starts each external
        /// application, then raises ApplicationInitialized (once per host, on the first call).
        /// </summary>
        public void LoadManifest(string manifestPath)
        {
            Invoke(() => DoLoadManifest(manifestPath));
        }

        void DoLoadManifest(string manifestPath)
        {
            CheckRunning();
            string dir = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            XDocument xml = XDocument.Load(manifestPath);
            List<AddInInfo> loaded = new List<AddInInfo>();
            foreach (XElement entry in xml.Root.Elements().Where(e => e.Name.LocalName == "AddIn"))
            {
                AddInInfo info = new AddInInfo
                {
                    Kind = (string)entry.Attribute("Type") ?? "Application",
                    Name = Child(entry, "Name") ?? Child(entry, "Text") ?? Child(entry, "FullClassName"),
                    FullClassName = Child(entry, "FullClassName"),
                    AvailabilityClassName = Child(entry, "AvailabilityClassName"),
                };
                string assembly = Child(entry, "Assembly") ?? "";
                if (Path.DirectorySeparatorChar != '\\')
                {
                    assembly = assembly.Replace('\\', Path.DirectorySeparatorChar);
                }
                info.AssemblyPath = Path.GetFullPath(Path.IsPathRooted(assembly) ? assembly : Path.Combine(dir, assembly));
                Guid id;
                info.AddInId = Guid.TryParse(Child(entry, "AddInId") ?? Child(entry, "ClientId") ?? "", out id) ? id : Guid.Empty;
                lock (addIns)
                {
                    addIns.Add(info);
                }
                try
                {
                    info.Assembly = LoadAssembly(info.AssemblyPath);
                }
                catch (Exception ex)
                {
                    info.Error = ex;
                    Console.Error.WriteLine("[Revit] cannot load " + info.AssemblyPath + ": " + ex.Message);
                    continue;
                }
                if (info.Kind == "Application")
                {
                    loaded.Add(info);
                }
            }

            foreach (AddInInfo info in loaded)
            {
                StartApplication(info);
            }
            if (!initialized)
            {
                initialized = true;
                Application.RaiseApplicationInitialized();
            }
        }

        static string Child(XElement entry, string name)
        {
            XElement e = entry.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return e != null ? e.Value.Trim() : null;
        }

        void StartApplication(AddInInfo info)
        {
            AddInId previous = session.ActiveAddInId;
            try
            {
                Type type = info.Assembly.GetType(info.FullClassName, true);
                IExternalApplication app = (IExternalApplication)Activator.CreateInstance(type, true);
                info.Instance = app;
                info.UIControlledApplication = new UIControlledApplication(Application, new AddInId(info.AddInId));
                session.ActiveAddInId = info.UIControlledApplication.ActiveAddInId;
                Result result = app.OnStartup(info.UIControlledApplication);
                info.Started = result == Result.Succeeded;
                if (!info.Started)
                {
                    Console.Error.WriteLine("[Revit] " + info.Name + ": OnStartup returned " + result);
                }
            }
            catch (Exception ex)
            {
                Exception shown = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                info.Error = shown;
                Console.Error.WriteLine("[Revit] " + info.Name + " (" + info.FullClassName + ") failed to start: "
                    + shown.GetType().FullName + ": " + shown.Message);
                Console.Error.WriteLine(shown.StackTrace);
            }
            finally
            {
                session.ActiveAddInId = previous;
            }
        }

        Assembly LoadAssembly(string path)
        {
            string full = Path.GetFullPath(path);
            Assembly asm;
            if (assembliesByPath.TryGetValue(full, out asm))
            {
                return asm;
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                string location = SafeLocation(a);
                if (location.Length > 0 && Path.GetFullPath(location) == full)
                {
                    assembliesByPath[full] = a;
                    return a;
                }
            }
            string dir = Path.GetDirectoryName(full);
            if (!probeDirs.Contains(dir))
            {
                probeDirs.Add(dir);
            }
            asm = Assembly.LoadFrom(full);
            assembliesByPath[full] = asm;
            return asm;
        }

        static string SafeLocation(Assembly a)
        {
            try
            {
                return a.IsDynamic ? "" : (a.Location ?? "");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>Dependencies of the add-ins: an assembly already loaded by that name, else one beside an add-in.</summary>
        Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            AssemblyName wanted = new AssemblyName(args.Name);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(a.GetName().Name, wanted.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return a;
                }
            }
            foreach (string dir in probeDirs.ToList())
            {
                string candidate = Path.Combine(dir, wanted.Name + ".dll");
                if (File.Exists(candidate))
                {
                    return Assembly.LoadFrom(candidate);
                }
            }
            return null;
        }

        /// <summary>The type by full name (non-public too) in the given assembly file, else in any add-in assembly.</summary>
        Type FindType(string assemblyPath, string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(assemblyPath))
            {
                try
                {
                    Type t = LoadAssembly(assemblyPath).GetType(fullName, false);
                    if (t != null)
                    {
                        return t;
                    }
                }
                catch (Exception)
                {
                    // fall back to the add-in assemblies
                }
            }
            foreach (AddInInfo info in AddIns)
            {
                if (info.Assembly != null)
                {
                    Type t = info.Assembly.GetType(fullName, false);
                    if (t != null)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        AddInInfo AddInOf(Assembly asm)
        {
            return AddIns.FirstOrDefault(i => i.Assembly == asm && i.Kind == "Application")
                ?? AddIns.FirstOrDefault(i => i.Assembly == asm);
        }

        // ---- documents ----

        /// <summary>Opens a model file (DocumentOpened) and makes it the active document (ViewActivated).</summary>
        public Document OpenDocument(string path)
        {
            return Invoke(() =>
            {
                CheckRunning();
                return UIApplication.OpenAndActivateDocument(path).Document;
            });
        }

        /// <summary>Makes an open document the active one (ViewActivated).</summary>
        public void ActivateDocument(Document doc)
        {
            Invoke(() => { session.Activate(doc, UIApplication); });
        }

        /// <summary>Closes the document (the active one by default) without saving; DocumentClosing is raised.</summary>
        public void CloseDocument(Document doc = null)
        {
            Invoke(() =>
            {
                Document d = doc ?? ActiveDocument;
                if (d == null)
                {
                    throw new InvalidOperationException("No document is open.");
                }
                session.ClosingByUser = true;
                try
                {
                    d.Close(false);
                }
                finally
                {
                    session.ClosingByUser = false;
                }
            });
        }

        /// <summary>Writes the document (the active one by default) to a model file; its own path stays.</summary>
        public void SaveDocument(string path, Document doc = null)
        {
            Action save = () =>
            {
                Document d = doc ?? ActiveDocument;
                if (d == null)
                {
                    throw new InvalidOperationException("No document to save.");
                }
                d.SaveToFile(path);
            };
            if (disposed)
            {
                save();
            }
            else
            {
                Invoke(save);
            }
        }

        // ---- selection and answers ----

        /// <summary>Selects the elements in the active document.</summary>
        public void SetSelection(params long[] ids)
        {
            SetSelection(ids.Select(i => new ElementId(i)).ToList());
        }

        public void SetSelection(ICollection<ElementId> ids)
        {
            Invoke(() =>
            {
                UIDocument uidoc = UIApplication.ActiveUIDocument;
                if (uidoc == null)
                {
                    throw new InvalidOperationException("No document is open.");
                }
                uidoc.Selection.SetElementIds(ids);
            });
        }

        public ICollection<ElementId> GetSelection()
        {
            return Invoke(() =>
            {
                UIDocument uidoc = UIApplication.ActiveUIDocument;
                return uidoc == null ? (ICollection<ElementId>)new List<ElementId>() : uidoc.Selection.GetElementIds();
            });
        }

        /// <summary>Queues answers to PickObject: "&lt;id&gt;", "&lt;id&gt;@x,y,z" (the picked point, feet) or "cancel".</summary>
        public void AnswerPick(params string[] answers)
        {
            foreach (string a in answers)
            {
                session.EnqueuePick(a);
            }
        }

        /// <summary>Queues answers to TaskDialog.Show, in order.</summary>
        public void AnswerTaskDialog(params TaskDialogResult[] answers)
        {
            foreach (TaskDialogResult a in answers)
            {
                session.EnqueueDialogAnswer(a);
            }
        }

        // ---- commands ----

        public Result RunCommand(string fullClassName)
        {
            string message;
            return RunCommand(fullClassName, out message);
        }

        /// <summary>
        /// Runs an external command as a click on its button would: the button's availability class (or, without
        /// one, an open document) must allow it, else Cancelled. A command's exception gives Failed and its message.
        /// </summary>
        public Result RunCommand(string fullClassName, out string message)
        {
            string msg = null;
            Result result = Invoke(() =>
            {
                CheckRunning();
                return DoRunCommand(fullClassName, ref msg);
            });
            message = msg;
            return result;
        }

        Result DoRunCommand(string fullClassName, ref string message)
        {
            PushButton button = session.Buttons.FirstOrDefault(b => b.ClassName == fullClassName);
            AddInInfo tool = button == null ? AddIns.FirstOrDefault(i => i.Kind == "Command" && i.FullClassName == fullClassName) : null;
            string assemblyPath = button != null ? button.AssemblyName : (tool != null ? tool.AssemblyPath : null);
            string availability = button != null ? button.AvailabilityClassName : (tool != null ? tool.AvailabilityClassName : null);

            if (!Available(assemblyPath, availability, button))
            {
                message = "The command " + fullClassName + " is not available now.";
                Console.WriteLine("[Revit] " + message);
                return Result.Cancelled;
            }

            Type type = FindType(assemblyPath, fullClassName);
            if (type == null)
            {
                throw new ArgumentException("No external command class " + fullClassName + " in the loaded add-ins.", "fullClassName");
            }
            IExternalCommand command = (IExternalCommand)Activator.CreateInstance(type, true);
            AddInInfo owner = AddInOf(type.Assembly);
            AddInId previous = session.ActiveAddInId;
            session.ActiveAddInId = owner != null ? new AddInId(owner.AddInId) : null;
            Result result;
            try
            {
                string msg = "";
                result = command.Execute(new ExternalCommandData(UIApplication), ref msg, new ElementSet());
                message = msg;
            }
            catch (Exception ex)
            {
                Exception shown = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.Error.WriteLine("[Revit] external command " + fullClassName + " threw " + shown.GetType().FullName + ": " + shown.Message);
                Console.Error.WriteLine(shown.StackTrace);
                message = shown.Message;
                result = Result.Failed;
            }
            finally
            {
                session.ActiveAddInId = previous;
            }
            if (result == Result.Failed && !string.IsNullOrEmpty(message))
            {
                Console.WriteLine("[Revit] " + fullClassName + " failed: " + message);
            }
            RunPostedPlacements();
            return result;
        }

        bool Available(string assemblyPath, string availabilityClassName, PushButton button)
        {
            if (button != null && (!button.Enabled || (button.Panel != null && !button.Panel.Enabled)))
            {
                return false;
            }
            bool available;
            if (string.IsNullOrEmpty(availabilityClassName))
            {
                available = UIApplication.ActiveUIDocument != null;
            }
            else
            {
                available = AskAvailability(assemblyPath, availabilityClassName);
            }
            if (button != null)
            {
                button.LastAvailability = available;
            }
            return available;
        }

        bool AskAvailability(string assemblyPath, string className)
        {
            string key = (assemblyPath ?? "") + "|" + className;
            try
            {
                IExternalCommandAvailability availability;
                if (!availabilityCache.TryGetValue(key, out availability))
                {
                    Type type = FindType(assemblyPath, className);
                    if (type == null)
                    {
                        throw new TypeLoadException("No availability class " + className + " in " + assemblyPath);
                    }
                    availability = (IExternalCommandAvailability)Activator.CreateInstance(type, true);
                    availabilityCache[key] = availability;
                }
                return availability.IsCommandAvailable(UIApplication, SelectedCategories());
            }
            catch (Exception ex)
            {
                if (availabilityErrors.Add(key))
                {
                    EventRaiserReport("availability class " + className, ex);
                }
                return false;
            }
        }

        CategorySet SelectedCategories()
        {
            CategorySet set = new CategorySet();
            UIDocument uidoc = UIApplication.ActiveUIDocument;
            if (uidoc == null)
            {
                return set;
            }
            foreach (ElementId id in uidoc.Selection.GetElementIds())
            {
                Element e = uidoc.Document.GetElement(id);
                if (e != null && e.Category != null)
                {
                    set.Insert(e.Category);
                }
            }
            return set;
        }

        void RunPostedPlacements()
        {
            foreach (ElementType type in session.TakePostedPlacements())
            {
                try
                {
                    Document doc = type.Document;
                    if (doc != null && doc.IsValidObject)
                    {
                        session.GetUIDocument(doc).Place(type);
                    }
                }
                catch (Exception ex)
                {
                    EventRaiserReport("placement of " + type.Id, ex);
                }
            }
        }

        // ---- the main loop ----

        /// <summary>Runs the main loop for the given time (Timeout.InfiniteTimeSpan: without end).</summary>
        public void RunLoop(TimeSpan duration)
        {
            RunLoop(duration, CancellationToken.None);
        }

        /// <summary>Runs the main loop until the cancellation.</summary>
        public void RunLoop(CancellationToken cancellation)
        {
            RunLoop(Timeout.InfiniteTimeSpan, cancellation);
        }

        /// <summary>
        /// Runs the main loop: each pass runs the queued ExternalEvents (and placements they posted) and polls every
        /// button's availability class. Makes one pass at once, then passes every IdleInterval until the time is up or
        /// the cancellation is requested. Not callable on the main thread.
        /// </summary>
        public void RunLoop(TimeSpan duration, CancellationToken cancellation)
        {
            if (OnMainThread)
            {
                throw new InvalidOperationException("RunLoop waits for the main thread: call it from another thread.");
            }
            CheckRunning();
            DateTime end = duration == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + duration;
            Invoke(IdlePass);
            Interlocked.Increment(ref looping);
            workSignal.Set();
            try
            {
                WaitHandle[] handles = { cancellation.WaitHandle };
                while (true)
                {
                    TimeSpan left = end == DateTime.MaxValue ? TimeSpan.FromMilliseconds(-1) : end - DateTime.UtcNow;
                    if (end != DateTime.MaxValue && left <= TimeSpan.Zero)
                    {
                        break;
                    }
                    int ms = end == DateTime.MaxValue ? Timeout.Infinite : (int)Math.Min(int.MaxValue, Math.Ceiling(left.TotalMilliseconds));
                    if (WaitHandle.WaitAny(handles, ms) != WaitHandle.WaitTimeout)
                    {
                        break;
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref looping);
            }
        }

        /// <summary>One pass of the main loop (on the main thread).</summary>
        void IdlePass()
        {
            if (shutDown)
            {
                return;
            }
            ExternalEvent.RunPending(UIApplication, e => RunPostedPlacements());
            RunPostedPlacements();
            if (ExternalEvent.AnyPending)
            {
                raiseWithoutDelay = true;
            }
            foreach (PushButton button in session.Buttons)
            {
                if (!string.IsNullOrEmpty(button.AvailabilityClassName))
                {
                    Available(button.AssemblyName, button.AvailabilityClassName, button);
                }
            }
        }

        // ---- end ----

        /// <summary>Calls OnShutdown of each started application (load order); documents stay open.</summary>
        public void Shutdown()
        {
            Invoke(() =>
            {
                if (shutDown)
                {
                    return;
                }
                foreach (AddInInfo info in AddIns.Where(i => i.Started))
                {
                    AddInId previous = session.ActiveAddInId;
                    session.ActiveAddInId = info.UIControlledApplication.ActiveAddInId;
                    try
                    {
                        ((IExternalApplication)info.Instance).OnShutdown(info.UIControlledApplication);
                    }
                    catch (Exception ex)
                    {
                        EventRaiserReport("OnShutdown of " + info.Name, ex);
                    }
                    finally
                    {
                        session.ActiveAddInId = previous;
                    }
                    info.Started = false;
                }
                shutDown = true;
                ExternalEvent.ClearPending();
            });
        }

        /// <summary>Ends the main thread (after Shutdown if it was not called).</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            if (!shutDown)
            {
                try
                {
                    Shutdown();
                }
                catch (Exception ex)
                {
                    EventRaiserReport("Shutdown", ex);
                }
            }
            lock (workGate)
            {
                exitThread = true;
            }
            workSignal.Set();
            if (!OnMainThread)
            {
                mainThread.Join(TimeSpan.FromSeconds(10));
            }
            disposed = true;
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
            if (UISession.Current == session)
            {
                UISession.Current = null;
            }
        }

        void CheckRunning()
        {
            if (shutDown)
            {
                throw new InvalidOperationException("The host has been shut down.");
            }
        }

        static void EventRaiserReport(string what, Exception ex)
        {
            Exception shown = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
            Console.Error.WriteLine("[Revit] " + what + ": " + shown.GetType().FullName + ": " + shown.Message);
            Console.Error.WriteLine(shown.StackTrace);
        }

        /// <summary>The main thread's context: Post queues work on the main thread, Send runs it there and waits.</summary>
        sealed partial class HostSynchronizationContext : SynchronizationContext
        {
            readonly RevitHost host;

            internal HostSynchronizationContext(RevitHost host)
            {
                this.host = host;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                host.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                host.Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
