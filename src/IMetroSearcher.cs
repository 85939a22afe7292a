/*
 * Declares read access to a list of installed apps: a count plus per-index string properties
 * looked up by index.
 */
namespace MetroLibrary
{
    public interface IMetroSearcher
    {
        int GetCount();
        string GetMetroName(int iIndex);
        string GetMetroFullName(int iIndex);
        string GetMetroLaunchCode(int iIndex);
        string GetMetroIconPath(int iIndex);
        string GetMetroBackground(int iIndex);
        string GetMetroExecutable(int iIndex);
        string GetMetroEntryPoint(int iIndex);
    }
}
