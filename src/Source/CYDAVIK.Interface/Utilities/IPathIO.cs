/*
 * Abstracts getting a path's directory name so each platform can supply its own.
 */
namespace CYDAVIK.CacheServices.V1.Interfaces
{
    /// <summary>
    /// Wrapper for the System.IO.Path for different platforms.
    /// </summary>
    public interface IPathIO
    {
        string GetDirectoryName(string path);
    }
}
