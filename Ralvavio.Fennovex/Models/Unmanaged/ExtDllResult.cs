/*
 * Status values where zero means Ok and one means Error.
 */
namespace Ralvavio.Fennovex.Models.Unmanaged
{
    public enum ExtDllResult
    {
        Ok = 0,
        Error = 1
    }
}
