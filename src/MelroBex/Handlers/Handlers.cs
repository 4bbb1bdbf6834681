// Managed MelroBex bridge: namespace MelroBex.Handlers (status handler, details of element requests).
namespace MelroBex.Handlers
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    // What Addon.InitAttributeHandler returns (a MelroBex.Handlers.Attribute.AttributeHandler).
    public interface IAttributeHandler
    {
    }

    // What Addon.InitElementHandler returns (a MelroBex.Handlers.Element.ElementHandler).
    public interface IElementHandler
    {
    }

    // What an element request asks for. Besides these flags the core sets, for a batch of SetInfo calls,
    // bit 16 on the first item, bit 17 on the last and the item count from bit 18 on (a single item: both bits, count 1).
    [Flags]
    public enum DetailsType : int
    {
        /// <summary>
        /// These flags occupy bits 0 to 7, clear of the batch bits from 16 on, so one value can
        /// carry both. For example, Attributes | Geometry = 9.
        /// </summary>
        Attributes = 1,
        Placement = 2,
        Quantities = 4,
        Geometry = 8,
        UserData = 16,
        CompositeQuantities = 32,
        Location2D = 64,
        BasicAttrib = 128
    }

    public static class DetailsTypeMethods
    {
        const int FirstInBatch = 1 << 16;
        const int LastInBatch = 1 << 17;
        /// <summary>
        /// Worked value: a single-item batch asking for Attributes is 1 + 65536 + 131072 + (1
        /// &lt;&lt; 18) = 458753, and 458753 &gt;&gt; 18 gives the count 1.
        /// </summary>
        const int CountShift = 18;

        public static bool IsFirstInBatch(this DetailsType details)
        {
            return ((int)details & FirstInBatch) != 0;
        }

        public static bool IsLastInBatch(this DetailsType details)
        {
            return ((int)details & LastInBatch) != 0;
        }

        public static int GetBatchCount(this DetailsType details)
        {
            // This is an arithmetic shift on int, so the flag and batch bits below 18 drop out.
            // Counts up to 8191 read back as written, and a count reaching bit 31 reads back
            // negative.
            return (int)details >> CountShift;
        }
    }

    // Answers the web UI's status requests; JSON both ways as BSTR.
    public abstract class StatusHandler
    {
        /// <summary>
        /// Kept in fields so the delegates given to the core stay reachable as long as this handler
        /// does.
        /// </summary>
        readonly SolveriaCommon.StatusHandler_DoGetSelection getSelection;
        readonly SolveriaCommon.StatusHandler_DoSetSelection setSelection;
        readonly SolveriaCommon.StatusHandler_DoGetPens getPens;
        readonly SolveriaCommon.StatusHandler_DoGetAddonInfo getAddonInfo;
        readonly SolveriaCommon.StatusHandler_DoGetLocalizationInfo getLocalizationInfo;
        readonly SolveriaCommon.StatusHandler_ReloadLocalizations reloadLocalizations;

        protected StatusHandler()
        {
            this.getSelection = this.DoGetSelection;
            this.setSelection = this.DoSetSelection;
            this.getPens = this.DoGetPens;
            this.getAddonInfo = this.DoGetAddonInfo;
            this.getLocalizationInfo = this.DoGetLocalizationInfo;
            this.reloadLocalizations = this.DoReloadLocalizations;
        }

        /// <summary>
        /// Fills json and returns true when it has info. The default false still sends "{}" to the
        /// core through Answer.
        /// </summary>
        public virtual bool GetAddonInfo(ref JObject json)
        {
            return false;
        }

        /// <summary>
        /// GetSelection is reached only when this returns true, so both have to be overridden for
        /// selection to be answered.
        /// </summary>
        public virtual bool IsSelectionSupported()
        {
            return false;
        }

        public virtual bool GetSelection(ref JObject json, bool withDetails)
        {
            return false;
        }

        /// <summary>
        /// Receives the parsed input, or an empty object when the input was null or empty.
        /// </summary>
        public virtual void SetSelection(JObject json)
        {
        }

        public virtual void ReloadLocalizations()
        {
            LocalizationManager.ReloadLocalizations(false);
        }

        // Pens of the host: none by default.
        public virtual bool GetPens(ref JArray pens)
        {
            return false;
        }

        // The current language of the core.
        public virtual bool GetLocalizationInfo(ref JObject json)
        {
            LanguageInfo lang = LocalizationManager.GetLang(null);
            if (lang == null)
            {
                // When no language is found, the result is false and json stays empty, so the core
                // receives "{}".
                return false;
            }
            // The answer's keys are lang, culture and name.
            json["lang"] = lang.iShortCode;
            json["culture"] = lang.iFullCode;
            json["name"] = lang.iDisplayName;
            return true;
        }

        internal void Register(IntPtr addon)
        {
            // Registers all six status delegates in one call. This object has to stay alive while
            // the core may call them.
            SolveriaCommon.AddonBase_RegisterStatusHandler(addon, this.getSelection, this.setSelection, this.getPens, this.getAddonInfo,
                                                           this.getLocalizationInfo, this.reloadLocalizations);
        }

        bool DoGetAddonInfo(ref string output)
        {
            return Answer(ref output, (ref JObject j) => this.GetAddonInfo(ref j));
        }

        bool DoGetSelection(ref string output, bool withDetails)
        {
            // The && short-circuits: when selection is unsupported, GetSelection never runs and
            // the answer is "{}" with false.
            return Answer(ref output, (ref JObject j) => this.IsSelectionSupported() && this.GetSelection(ref j, withDetails));
        }

        bool DoGetLocalizationInfo(ref string output)
        {
            return Answer(ref output, (ref JObject j) => this.GetLocalizationInfo(ref j));
        }

        bool DoGetPens(ref string output)
        {
            try
            {
                JArray pens = new JArray();
                bool ok = this.GetPens(ref pens);
                // An override may set pens to null, which is sent as "[]".
                output = (pens ?? new JArray()).ToString(Formatting.None);
                return ok;
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("pens", ex);
                // On failure the output is an error object, not an array, e.g. {"error":"..."}.
                output = new JObject { ["error"] = BridgeErrors.Message(ex) }.ToString(Formatting.None);
                return false;
            }
        }

        void DoSetSelection(ref string input)
        {
            try
            {
                // Null or empty input parses as {}. Malformed JSON or an exception from the
                // override is only logged, and nothing tells the core.
                this.SetSelection(JObject.Parse(string.IsNullOrEmpty(input) ? "{}" : input));
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("set selection", ex);
            }
        }

        void DoReloadLocalizations()
        {
            try
            {
                this.ReloadLocalizations();
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("reload localizations", ex);
            }
        }

        /// <summary>
        /// A custom delegate is needed because Func cannot declare ref parameters.
        /// </summary>
        delegate bool JsonGetter(ref JObject json);

        /// <summary>
        /// Gives the getter a new empty object, which it may fill or replace. Output is always set:
        /// the compact JSON (null becomes "{}") together with the getter's result, or {"error":
        /// message} with false when the getter throws.
        /// </summary>
        static bool Answer(ref string output, JsonGetter getter)
        {
            try
            {
                JObject json = new JObject();
                bool ok = getter(ref json);
                output = (json ?? new JObject()).ToString(Formatting.None);
                return ok;
            }
            catch (Exception ex)
            {
                BridgeErrors.Log("status", ex);
                output = new JObject { ["error"] = BridgeErrors.Message(ex) }.ToString(Formatting.None);
                return false;
            }
        }
    }
}
