/*
 * Declares a module with one parameterless InitService call that returns nothing.
 */
namespace CyneZo.Framework
{
    public interface IModule
    {
        void InitService();
    }
}
