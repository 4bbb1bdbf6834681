using Autodesk.Revit.DB;

namespace TalriTor.Common
{
    // Copying between documents: types whose names already exist in the target keep the target's types.
    public class TransferHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
