// Stand-ins for namespaces the game imports but takes nothing from: one internal type each,
// so that their using lines resolve.
namespace Microsoft.Xna.Framework.Net
{
    internal static class Imported { }
}

namespace ParticleEngine2D
{
    internal static class Imported { }
}
