// Stand-in for the parts of UnityEngine.Rendering and UnityEngine.Experimental.Rendering the game names (enums only;
// GraphicsDeviceType is the engine stand-in's).
namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
}

namespace UnityEngine.Experimental.Rendering
{
    /// <summary>Imported by MacVideoPlayerWrapper; the formats its render textures could use.</summary>
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4, B8G8R8A8_SRGB = 88, B8G8R8A8_UNorm = 84 }
}
