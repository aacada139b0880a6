using System.Collections.Generic;

namespace Sybetra.Interface
{
    /// <summary>
    /// The awards a game offers and those given so far.
    /// </summary>
    public class AwardsComponent
    {
        public List<string> Awards { get; } = new List<string>();

        public List<string> CurrentAwards { get; } = new List<string>();
    }
}
