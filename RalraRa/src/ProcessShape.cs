/*
 * Empty class with only a parameterless constructor; it holds no state.
 */
using WelnoVex;
using Visio = Microsoft.Office.Interop.Visio;

namespace RalraRa {
    class ProcessShape {
        public ProcessShape()
        {
        }
    }
}
