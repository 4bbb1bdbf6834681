// Part of the Revit API stand-in: the failure-handling types. A transaction's FailureHandlingOptions take an
// IFailuresPreprocessor, but nothing in the stand-in posts failures, so no commit calls it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only Warning is defined here; Revit's FailureSeverity also has Error and DocumentCorruption.
    /// </summary>
    public enum FailureSeverity
    {
        Warning = 1
    }

    /// <summary>
    /// Only Continue is defined here; Revit also has ProceedWithCommit and ProceedWithRollBack.
    /// </summary>
    public enum FailureProcessingResult
    {
        Continue = 0
    }

    public partial class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public bool Equals(FailureDefinitionId other) => other != null && other.Guid == Guid;

        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);

        public override int GetHashCode() => Guid.GetHashCode();
    }

    /// <summary>Built-in failure definitions the stand-in's elements post.</summary>
    public static partial class BuiltInFailures
    {
        public static partial class InaccurateFailures
        {
            public static FailureDefinitionId InaccurateLine { get; } =
                new FailureDefinitionId(new Guid("9d9a0be8-e5d6-4f3b-a7f6-5a7e0a5f5e01"));
        }
    }

    public partial class FailureMessage : IDisposable
    {
        internal FailureDefinitionId FailureDefinitionId { get; }

        internal FailureSeverity Severity { get; set; }

        public FailureSeverity GetSeverity() => Severity;

        public void Dispose()
        {
        }
    }

    public partial class FailureMessageAccessor : IDisposable
    {
        internal readonly FailureMessage message;

        internal FailureMessageAccessor(FailureMessage message)
        {
            this.message = message;
        }

        public FailureDefinitionId GetFailureDefinitionId() => message.FailureDefinitionId;

        public FailureSeverity GetSeverity() => message.Severity;

        public void Dispose()
        {
        }
    }

    public partial class FailuresAccessor : IDisposable
    {
        internal readonly List<FailureMessage> remaining;

        internal FailuresAccessor(List<FailureMessage> failures)
        {
            remaining = failures;
        }

        public IList<FailureMessageAccessor> GetFailureMessages() => remaining.Select(m => new FailureMessageAccessor(m)).ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("failure");
            }
            if (failure.message.Severity != FailureSeverity.Warning)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The failure is not a warning.", "failure");
            }
            remaining.Remove(failure.message);
        }

        public void DeleteAllWarnings() => remaining.RemoveAll(m => m.Severity == FailureSeverity.Warning);

        public void Dispose()
        {
        }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailureHandlingOptions : IDisposable
    {
        public FailureHandlingOptions()
        {
        }

        /// <summary>
        /// The preprocessor is dropped and the options are returned unchanged; in Revit it is kept
        /// and called while a commit processes failures.
        /// </summary>
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor)
        {
            return this;
        }

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor accessor;

        internal FailuresProcessingEventArgs(FailuresAccessor accessor)
        {
            this.accessor = accessor;
        }

        public FailuresAccessor GetFailuresAccessor() => accessor;
    }
}
