/*
 * A Revit failures preprocessor that deletes every warning raised in a transaction and then lets
 * failure processing continue.
 */
using Autodesk.Revit.DB;

namespace Solveria
{
	public class WarningSuppressor : Autodesk.Revit.DB.IFailuresPreprocessor
	{
		public Autodesk.Revit.DB.FailureProcessingResult PreprocessFailures(Autodesk.Revit.DB.FailuresAccessor failuresAccessor)
		{
			failuresAccessor.DeleteAllWarnings();
			return FailureProcessingResult.Continue;
		}
	}
}
