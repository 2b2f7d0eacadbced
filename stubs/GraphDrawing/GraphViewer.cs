// Stand-in for the WPF graph viewer of the graph layout library (Microsoft.Msagl.WpfGraphControl):
// it holds the graph and the label creators it is given, and lays out and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Msagl.Drawing;

namespace Microsoft.Msagl.WpfGraphControl
{
    public class GraphViewer
    {
        private readonly Dictionary<DrawingObject, Func<DrawingObject, FrameworkElement>> labelCreators = new Dictionary<DrawingObject, Func<DrawingObject, FrameworkElement>>();

        public Graph Graph { get; set; }

        public bool LayoutEditingEnabled { get; set; }

        public void BindToPanel(Panel panel)
        {
        }

        public void RegisterLabelCreator(DrawingObject drawingObject, Func<DrawingObject, FrameworkElement> labelCreator)
        {
            labelCreators[drawingObject] = labelCreator;
        }

        public void UnregisterLabelCreator(DrawingObject drawingObject)
        {
            labelCreators.Remove(drawingObject);
        }
    }
}
