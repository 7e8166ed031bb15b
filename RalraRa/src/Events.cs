using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Visio;

namespace RalraRa
{
    /// <summary>
    /// Raises the add-in's marker events, which Visio hands back to application_MarkerEvent as
    /// "/SOLUTION=WelnoVex /EVENT=Vasco.&lt;name&gt; ..." once the current work is done.
    /// </summary>
    public static class Events
    {
        private static string Marker(string eventName, string arguments)
        {
            return $"/SOLUTION=WelnoVex /EVENT=Vasco.{eventName} {arguments}";
        }

        public static void FireShapeSelectEvent(Shape shape)
        {
            Globals.Application.QueueMarkerEvent(Marker("Select", $"/SHAPEID={shape.ID}"));
        }

        public static void FireUpdateAlignmentBoxEvent(Shape shape)
        {
            Globals.Application.QueueMarkerEvent(Marker("UpdateAlighmentBox", $"/SHAPEID={shape.ID}"));
        }

        public static void FireShapeAddedEvent(Shape shape)
        {
            Globals.Application.QueueMarkerEvent(Marker("ShapeAdded", $"/SHAPEID={shape.ID}"));
        }

        public static void FireMarkerEventFinished(int sequenceNum)
        {
            Globals.Application.QueueMarkerEvent(Marker("MarkerEventFinished", $"/NUM={sequenceNum}"));
        }

        /// <summary>
        /// Queues a command for Visio's thread: the shapes named are selected, the command type is
        /// created and run with the parameter (sent as XmlSerializer XML), and done is set when it
        /// has finished. May be called from any thread.
        /// </summary>
        public static void FireCommand(string[] selectionShapeNames, string commandTypeName, object parameter, AutoResetEvent done)
        {
            string typeName = "";
            string xml = "";
            if (parameter != null)
            {
                typeName = parameter.GetType().AssemblyQualifiedName;
                using (StringWriter writer = new StringWriter())
                {
                    new XmlSerializer(parameter.GetType()).Serialize(writer, parameter);
                    xml = writer.ToString();
                }
            }
            string arguments = $"/SELECTION={string.Join(";", selectionShapeNames ?? new string[0])} /COMMAND={Utilities.EncodeTo64(commandTypeName)} /TYPE={Utilities.EncodeTo64(typeName)} /PARAM={Utilities.EncodeTo64(xml)}";
            ZenmerexMarkerEventQueue.Instance.Enqueue(Marker("Command", arguments), done);
        }
    }
}
