// Stand-in for a namespace the game imports but takes nothing from: one internal type,
// so that its using lines resolve.
namespace Microsoft.Xna.Framework.Net
{
    internal static class Imported { }
}
