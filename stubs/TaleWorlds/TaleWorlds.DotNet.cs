// Plain stand-in for the game engine that loads the add-on (TaleWorlds.DotNet): not the engine itself.
namespace TaleWorlds.DotNet
{
    /// <summary>
    /// The base the engine objects share.
    /// </summary>
    public abstract class NativeObject
    {
    }
}
