using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;

namespace chick
{
    /// <summary>
    /// Plug-in entry point; Rhino creates it once and the constructor records that instance.
    /// </summary>
    public class chickPlugin : PlugIn
    {
        public chickPlugin()
        {
            Instance = this;
        }
        ///<summary>Gets the only instance of the chickPlugin plug-in.</summary>
        public static chickPlugin Instance { get; private set; }
    }
}
