/*
 * Shows a logic expression, held as an MSAGL graph, inside a WPF panel. Each node's label is a WPF
 * element built from a XAML resource template chosen by the type of the node's UserData. Setting
 * Graph, constructing the control, and every render-size change all call UpdateGraph. UpdateGraph
 * moves the label-creator registrations from the viewer's previous graph to the current one, sets
 * rectilinear edge routing, and hands the graph to the viewer. CreateNode then loads the template,
 * binds UserData as its DataContext, and fixes its size to its measured size.
 */
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Drawing;
using Microsoft.Msagl.WpfGraphControl;
using SafeIOConfigurator.GUI.ViewModels.Logic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionViewer
{
    /// <summary>
    /// Interaction logic for LogicExpressionViewer.xaml
    /// </summary>
    public partial class LogicExpressionViewer : UserControl
    {
        /// <summary>
        /// Any change to this property reaches OnGraphChanged, which rebuilds the viewer from the
        /// new graph, including when it is set to null.
        /// </summary>
        public static readonly DependencyProperty GraphProperty = DependencyProperty.Register("Graph", typeof(Graph), typeof(LogicExpressionViewer), new PropertyMetadata(null, new PropertyChangedCallback(OnGraphChanged)));

        static void OnGraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LogicExpressionViewer logicExpressionViewer = d as LogicExpressionViewer;
            if (logicExpressionViewer != null)
            {
                logicExpressionViewer.UpdateGraph();
            }
        }

        internal Graph Graph { get => (Graph)GetValue(GraphProperty); set => SetValue(GraphProperty, value); }

        /// <summary>
        /// The viewer is bound once to the named panel in the constructor and is reused for every
        /// graph. Layout editing is turned off so users cannot drag nodes.
        /// </summary>
        GraphViewer gv;
        DataTemplate operatorTemplate;
        DataTemplate invertTemplate;
        DataTemplate signalOpTemplate;


        public LogicExpressionViewer()
        {
            InitializeComponent();

            // Templates are looked up once by key. A key that is absent gives null, and CreateNode
            // then returns no label for nodes of the matching types.
            operatorTemplate = this.Resources["OperatorTemplate"] as DataTemplate;
            invertTemplate = this.Resources["InvertDataTemplate"] as DataTemplate;
            signalOpTemplate = this.Resources["SignalOpDataTemplate"] as DataTemplate;


            gv = new GraphViewer();
            gv.BindToPanel(panel);
            gv.LayoutEditingEnabled = false;

            UpdateGraph();
        }

        private void UpdateGraph()
        {
            // gv.Graph still holds the previously shown graph at this point, so its nodes are
            // unregistered before the new graph replaces it. When Graph is the same object, for
            // example after a resize, its nodes are simply unregistered and registered again.
            if(gv.Graph != null)
            {
                foreach (Node node in gv.Graph.Nodes)
                {
                    gv.UnregisterLabelCreator(node);
                }
            }            
            if (Graph != null)
            {
                foreach (Node node in Graph.Nodes)
                {
                    gv.RegisterLabelCreator(node, CreateNode);
                }

                // These settings are written to the graph before it is assigned to the viewer on
                // the next line.
                Graph.LayoutAlgorithmSettings.EdgeRoutingSettings.EdgeRoutingMode = Microsoft.Msagl.Core.Routing.EdgeRoutingMode.Rectilinear;
                Graph.LayoutAlgorithmSettings.EdgeRoutingSettings.Padding = 0.1;
            }
            gv.Graph = Graph;
        }

        /// <summary>
        /// Each size change reruns the full update so the graph is handed to the viewer again at
        /// the new size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateGraph();
        }

        /// <summary>
        /// Returns null for drawing objects that are not nodes, and for nodes whose UserData
        /// matches none of the checked view-model types.
        /// </summary>
        private FrameworkElement CreateNode(Microsoft.Msagl.Drawing.DrawingObject arg)
        {
            FrameworkElement labelFrame = null;
            Node node = arg as Node;
            if (node == null)
            {
                return null;
            }
            DataTemplate template = null;

            // And, Or, Xor, Edge and Copy share the operator template, while Invert and SignalOp
            // each have their own template.
            if (node.UserData is AndViewModel)
            {
                template = operatorTemplate;
            }
            if (node.UserData is OrViewModel)
            {
                template = operatorTemplate;
            }
            if (node.UserData is XorViewModel)
            {
                template = operatorTemplate;
            } 
            if (node.UserData is InvertViewModel)
            {
                template = invertTemplate;
            }
            if(node.UserData is EdgeViewModel)
            {
                template = operatorTemplate;
            }
            if(node.UserData is CopyViewModel)
            {
                template = operatorTemplate;
            }
            if(node.UserData is SignalOpViewModel)
            {
                template = signalOpTemplate;
            }
            if (template != null)
            {
                labelFrame = template.LoadContent() as FrameworkElement;
                labelFrame.DataContext = node.UserData;
            }
            else
            {
                return null;
            }

            // Measuring with infinite space gives the label's natural size. Fixing Width and
            // Height to that size lets the graph node box match the label.
            labelFrame.UpdateLayout();
            labelFrame.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            labelFrame.Width = labelFrame.DesiredSize.Width ;
            labelFrame.Height = labelFrame.DesiredSize.Height ;

            return labelFrame;
        }

    }
}
