// Managed MelroBex bridge: small types of namespace MelroBex (versions, points, commands, languages, config).
// The native exchange is described at the top of Addon.cs.
namespace MelroBex
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;

    // Product version handed to AddonBase_Create (by value, int-sized).
    public enum BTVersion
    {
        /// <summary>
        /// This is passed by value as an int, so the number itself is what the core sees.
        /// </summary>
        Revit2024 = 2024
    }

    /// <summary>
    /// Three doubles give 24 bytes with no padding, with or without Pack = 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPoint3D
    {
        public double x;
        public double y;
        public double z;
    }

    // A map offset (cadastre maps).
    public struct Point2D
    {
        public double X;
        public double Y;
    }

    // What the core hands to a progress window command: C layout with natural alignment
    // { uint16_t* title; int phases; uint16_t* phaseTitle; double value, min, max; }, strings UTF-16 or NULL.
    [StructLayout(LayoutKind.Sequential)]
    public struct ProgressWindowInfo
    {
        public IntPtr iTitle;
        public int iPhases;
        public IntPtr iPhaseTitle;
        public double iValue;
        public double iMinValue;
        public double iMaxValue;
    }

    // A catalogue command: a numeric command of the core or a custom (named) one.
    public class AddonCommand
    {
        public int Id { get; }
        public string CustomId { get; }

        public AddonCommand(string customId)
        {
            // Id -1 goes with a custom command. ExecuteAddonCommand chooses by CustomId.
            this.Id = -1;
            this.CustomId = customId;
        }

        public static implicit operator string(AddonCommand command)
        {
            // A null command converts to null.
            return command?.ToString();
        }

        public override string ToString()
        {
            // The invariant culture keeps a number such as -1 as "-1" in every locale.
            return this.CustomId ?? this.Id.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class LanguageInfo
    {
        public string iShortCode;
        public string iFullCode;
        public string iDisplayName;
        public string iOSXId;
        public int iWindowsId;

        internal LanguageInfo(SolveriaCommon.LangInfo info)
        {
            this.iShortCode = info.iShortCode;
            this.iFullCode = info.iFullCode;
            this.iDisplayName = info.iDisplayName;
            this.iOSXId = info.iOSXId;
            this.iWindowsId = info.iWindowsId;
        }
    }

    // Texts and languages of the core (LocalizationManager_*).
    public static class LocalizationManager
    {
        // The text of a code (the code itself when unknown); its line breaks become newLine, then v is formatted in.
        public static string GetString(string code, char newLine, params object[] v)
        {
            string text = SolveriaCommon.LocalizationManager_GetCode(code) ?? code;
            // Replacing is skipped when the line break is already '\n'.
            if (newLine != '\n')
            {
                text = text.Replace('\n', newLine);
            }
            if (v == null || v.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(text, v);
            }
            catch (FormatException)
            {
                // A text whose braces do not fit the arguments, for example "{2}" with one
                // argument, is returned unformatted.
                return text;
            }
        }

        // The language of an identifier (short or full code; null = the current one), null if unknown.
        public static LanguageInfo GetLang(string identificator)
        {
            SolveriaCommon.LangInfo info = new SolveriaCommon.LangInfo();
            SolveriaCommon.LocalizationManager_GetLang(ref info, identificator);
            // An empty short code after the call means the language is unknown.
            return string.IsNullOrEmpty(info.iShortCode) ? null : new LanguageInfo(info);
        }

        public static void ReloadLocalizations(bool onlyIfChanged)
        {
            SolveriaCommon.LocalizationManager_ReloadLocalizations(onlyIfChanged);
        }
    }

    // The core's key=value configuration.
    public class Config : IDisposable
    {
        IntPtr handle;

        public Config()
        {
            this.handle = SolveriaCommon.Config_Create();
        }

        ~Config()
        {
            // The finalizer frees the native object when Dispose was never called.
            this.Dispose();
        }

        // The value of a key, "" when missing.
        public string GetProperty(string name)
        {
            return SolveriaCommon.Config_GetProperty(this.handle, name) ?? "";
        }

        public void Dispose()
        {
            if (this.handle != IntPtr.Zero)
            {
                SolveriaCommon.Config_Delete(this.handle);
                this.handle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }
}
