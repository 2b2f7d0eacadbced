/*
 * Turns a LogicExpression into an MSAGL drawing graph laid out left to right. The private
 * recursive BuildGraph walks the operator tree depth first, adding every child before its parent
 * and joining each child to its parent with an edge. Signal operands with the same name share one
 * node through a dictionary. The public method then pins the input signal nodes to one layer, adds
 * a node for each resultant fed from the root, removes arrowheads and fixes edge ends to floating
 * ports on the node boxes. Any exception is logged and an empty graph is returned instead.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Drawing;
using SafeIOConfigurator.DataModels.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using Edge = Microsoft.Msagl.Drawing.Edge;
using Node = Microsoft.Msagl.Drawing.Node;
using LogicEdge = SafeIOConfigurator.DataModels.Logic.Edge;

namespace SafeIOConfigurator.GUI.ViewModels.Logic
{
  public static class GraphBuilder
  {
    public static Graph BuildGraph(LogicExpression expression)
    {
      Graph graph = new Graph();
      try
      {
        graph.Attr.LayerDirection = LayerDirection.LR;
        // The separations are in the units of the node sizes, so the nodes stay readable when the
        // graph is scaled to fit.
        graph.Attr.LayerSeparation = 40.0;
        graph.Attr.NodeSeparation = 10.0;
        
        // Each visited operator takes the current value as its numeric node id and then increments
        // it, so operator ids are unique and children get lower ids than their parents.
        int baseId = 0;
        // Keyed by SignalOp.Name, so several references to one signal draw as a single node with
        // several outgoing edges.
        Dictionary<string, Node> createdSignals = new Dictionary<string, Node>();
        Node resultNode = GraphBuilder.BuildGraph(expression.Operation, graph, createdSignals, ref baseId);
        // Only signal operand nodes exist at this point, because resultant nodes are added below.
        // With the LR direction, sharing a layer puts all inputs in one column.
        IEnumerable<Node> inputSignalNodes = graph.Nodes.Where(n => n.UserData is SignalOpViewModel);
        graph.LayerConstraints.PinNodesToSameLayer(inputSignalNodes.ToArray());
        // Resultant nodes use the signal name as their id rather than a number, and each is fed by
        // its own edge from the root operator node.
        foreach ( SignalOp resultant in expression.Resultants )
        {
          Node resultantNode = new Node(resultant.SignalName);
          GraphBuilder.SetDefaultSignalStyle(resultantNode);
          resultantNode.UserData = new SignalOpViewModel(resultant);
          graph.AddNode(resultantNode);
          graph.AddEdge(resultNode.Id, resultantNode.Id);
        }
        GraphBuilder.SetEdgeProperties(graph.Edges);
        foreach ( Edge edge in graph.Edges )
        {
          // The port lambdas run at layout time, when geometry exists. Before that they return a
          // null curve or a default point. The target end sits at the horizontal centre of the
          // target box's top edge: a box with Right 100 and Width 40 gives x = 100 - 40 / 2 = 80.
          edge.TargetPort = new RelativeFloatingPort(() =>
          {
            if ( edge != null && edge.TargetNode != null && edge.TargetNode.GeometryNode != null )
              return edge.TargetNode.GeometryNode.BoundaryCurve;
            return null;
          }, () =>
          {
            if ( edge != null && edge.TargetNode != null && edge.TargetNode.GeometryNode != null )
              return new Point(edge.TargetNode.BoundingBox.Right - edge.TargetNode.Width / 2.0, edge.TargetNode.BoundingBox.Top);
            return new Point();
          });
          // The source end uses the same centre x, but on the source box's bottom edge.
          edge.SourcePort = new RelativeFloatingPort(() =>
          {
            if ( edge != null && edge.SourceNode != null && edge.SourceNode.GeometryNode != null )
              return edge.SourceNode.GeometryNode.BoundaryCurve;
            return null;
          }, () =>
          {
            if ( edge != null && edge.SourceNode != null && edge.SourceNode.GeometryNode != null )
              return new Point(edge.SourceNode.BoundingBox.Right - edge.SourceNode.Width / 2.0, edge.SourceNode.BoundingBox.Bottom);
            return new Point();
          });
        }
      }
      catch ( Exception ex )
      {
        // A failure anywhere, including the ArgumentException for an unknown operator, yields an
        // empty graph rather than a partial one.
        ApplicationLogger.LogException(ex, false);
        graph = new Graph();
      }
      return graph;
    }

    private static void SetEdgeProperties(IEnumerable<Edge> edges)
    {
      foreach ( Edge edge in edges )
      {
        edge.Attr.ArrowheadAtSource = ArrowStyle.None;
        edge.Attr.ArrowheadAtTarget = ArrowStyle.None;
      }
    }

    /// <summary>
    /// Signal nodes keep a label margin of 2, whereas operator nodes use 0.
    /// </summary>
    private static void SetDefaultSignalStyle(Node signalNode)
    {
      signalNode.Attr.Shape = Shape.Circle;
      signalNode.Attr.LineWidth = 0.0;
      signalNode.Attr.LabelMargin = 2;
      signalNode.Attr.YRadius = 0.0;
      signalNode.Attr.XRadius = 0.0;
    }

    private static void SetDefaultOperatorStyle(Node opNode)
    {
      opNode.Attr.Shape = Shape.Circle;
      opNode.Attr.YRadius = 0.0;
      opNode.Attr.XRadius = 0.0;
      opNode.Attr.LineWidth = 0.0;
      opNode.Attr.LabelMargin = 0;
    }

    private static Node CreateOperatorNode<TOp>(
      int id,
      Graph graph,
      LogicOperatorViewModelBaseGeneric<TOp> userData)
      where TOp : ILogicOperator
    {
      // The node id is the numeric counter and the label is the view-model's HelpText, which is
      // the operator's ToString.
      Node node = new Node(id.ToString());
      GraphBuilder.SetDefaultOperatorStyle(node);
      node.UserData = userData;
      node.LabelText = userData.HelpText;
      graph.AddNode(node);
      return node;
    }

    /// <summary>
    /// Returns the node for this operator after building its subtree. Example: And(a, b) gives a id
    /// "0", b id "1", And id "2", with edges 0→2 and 1→2. For And(a, a), the second a reuses node
    /// "0" but still advances the counter, so And gets "2" and two edges 0→2.
    /// </summary>
    private static Node BuildGraph(
      ILogicOperator op,
      Graph graph,
      Dictionary<string, Node> createdSignals,
      ref int baseId)
    {
      if ( op == null )
        return null;
      List<Node> childNodes = new List<Node>();
      // Children are built first, so their nodes and ids exist before the parent's edges are
      // added.
      foreach ( ILogicOperator actuator in op.Actuators )
        childNodes.Add(GraphBuilder.BuildGraph(actuator, graph, createdSignals, ref baseId));
      Node node = null;
      // The type checks choose the view-model and symbol. Any other operator type throws, and the
      // public BuildGraph catches it.
      if ( op is And )
        node = GraphBuilder.CreateOperatorNode<And>(baseId, graph, new AndViewModel((And) op));
      else if ( op is Or )
        node = GraphBuilder.CreateOperatorNode<Or>(baseId, graph, new OrViewModel((Or) op));
      else if ( op is Xor )
        node = GraphBuilder.CreateOperatorNode<Xor>(baseId, graph, new XorViewModel((Xor) op));
      else if ( op is Invert )
        node = GraphBuilder.CreateOperatorNode<Invert>(baseId, graph, new InvertViewModel((Invert) op));
      else if ( op is SignalOp )
      {
        string name = ((SignalOp) op).Name;
        // A signal name that was seen before reuses its node, and no new node is added.
        if ( !createdSignals.TryGetValue(name, out node) )
        {
          node = new Node(baseId.ToString());
          node.UserData = new SignalOpViewModel((SignalOp) op);
          // The label is null when the SignalOp has no Signal.
          node.LabelText = ((SignalOp) op).Signal?.WriterReaderString;
          GraphBuilder.SetDefaultSignalStyle(node);
          graph.AddNode(node);
          createdSignals.Add(name, node);
        }
      }
      else if ( op is LogicEdge )
        node = GraphBuilder.CreateOperatorNode<LogicEdge>(baseId, graph, new EdgeViewModel((LogicEdge) op));
      else if ( op is Copy )
        node = GraphBuilder.CreateOperatorNode<Copy>(baseId, graph, new CopyViewModel((Copy) op));
      else
        throw new ArgumentException("Unknown operator" + op);
      // This runs for reused signal nodes too, so ids can skip numbers.
      ++baseId;
      // Edges run from child to parent, so with the LR layout the inputs flow toward the result.
      foreach ( Node childNode in childNodes )
        graph.AddEdge(childNode.Id, node.Id);
      return node;
    }
  }
}
