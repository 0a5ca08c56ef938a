// Stands in for the host's API, namespace Autodesk.Revit.DB.ExternalService. The add-in only imports the
// namespace, so it holds nothing the add-in uses. Not the real product's code.
namespace Autodesk.Revit.DB.ExternalService
{
    internal static class ExternalServices
    {
    }
}
