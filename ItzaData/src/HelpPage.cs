/*
 * Content type for one help page, holding an ordered list of positioned text entries.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace ItzaData
{
    public class HelpPage
    {
        public List<HelpText> Text;
    }
}
