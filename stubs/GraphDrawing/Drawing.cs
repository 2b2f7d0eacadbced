// Replacement of the graph drawing objects of the graph layout library (Microsoft.Msagl.Drawing):
// a graph of nodes and edges with their drawing attributes, on the layout core of the served
// package AutomaticGraphLayout, which provides the geometry, ports and layout settings.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;

namespace Microsoft.Msagl.Drawing
{
    public enum LayerDirection
    {
        LR,
    }

    public enum ArrowStyle
    {
        None,
    }

    public enum Shape
    {
        Circle,
    }

    /// <summary>
    /// An object of a drawn graph.
    /// </summary>
    public abstract class DrawingObject
    {
    }

    public class GraphAttributes
    {
        public LayerDirection LayerDirection { get; set; }
        public double LayerSeparation { get; set; }
        public double NodeSeparation { get; set; }
    }

    public class NodeAttributes
    {
        public Shape Shape { get; set; }
        public double LineWidth { get; set; }
        public int LabelMargin { get; set; }
        public double XRadius { get; set; }
        public double YRadius { get; set; }
    }

    public class EdgeAttributes
    {
        public ArrowStyle ArrowheadAtSource { get; set; }
        public ArrowStyle ArrowheadAtTarget { get; set; }
    }

    public class Node : DrawingObject
    {
        public string Id { get; }
        public string LabelText { get; set; }
        public object UserData { get; set; }
        public NodeAttributes Attr { get; } = new NodeAttributes();

        /// <summary>
        /// The node's geometry, once the graph is laid out; null before.
        /// </summary>
        public Core.Layout.Node GeometryNode { get; set; }

        public Rectangle BoundingBox => GeometryNode.BoundingBox;
        public double Width => GeometryNode.Width;

        public Node(string id)
        {
            Id = id;
        }
    }

    public class Edge : DrawingObject
    {
        public Node SourceNode { get; }
        public Node TargetNode { get; }
        public Port SourcePort { get; set; }
        public Port TargetPort { get; set; }
        public EdgeAttributes Attr { get; } = new EdgeAttributes();

        public Edge(Node sourceNode, Node targetNode)
        {
            SourceNode = sourceNode;
            TargetNode = targetNode;
        }
    }

    /// <summary>
    /// Groups of nodes that the layout puts in one layer.
    /// </summary>
    public class LayerConstraints
    {
        private readonly List<Node[]> sameLayerGroups = new List<Node[]>();

        public void PinNodesToSameLayer(params Node[] nodes)
        {
            sameLayerGroups.Add(nodes);
        }
    }

    public class Graph : DrawingObject
    {
        private readonly List<Node> nodes = new List<Node>();
        private readonly List<Edge> edges = new List<Edge>();

        public GraphAttributes Attr { get; } = new GraphAttributes();
        public IEnumerable<Node> Nodes => nodes;
        public IEnumerable<Edge> Edges => edges;
        public LayerConstraints LayerConstraints { get; } = new LayerConstraints();
        public LayoutAlgorithmSettings LayoutAlgorithmSettings { get; set; } = new SugiyamaLayoutSettings();

        public void AddNode(Node node)
        {
            nodes.Add(node);
        }

        /// <summary>
        /// Adds an edge between the nodes of the given ids; a node not in the graph yet is added.
        /// </summary>
        public Edge AddEdge(string sourceId, string targetId)
        {
            var edge = new Edge(FindOrAddNode(sourceId), FindOrAddNode(targetId));
            edges.Add(edge);
            return edge;
        }

        private Node FindOrAddNode(string id)
        {
            var node = nodes.FirstOrDefault(n => n.Id == id);
            if (node == null)
            {
                node = new Node(id);
                AddNode(node);
            }
            return node;
        }
    }
}
