using ABB.Robotics.RobotStudio.Diagnostics;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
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
  /// <summary>
  /// Builds an MSAGL graph that runs from a logic expression's input signals, through its
  /// operators, to its resultant signals.
  /// </summary>
  public static class GraphBuilder
  {
    public static Graph BuildGraph(LogicExpression expression)
    {
      Graph graph = new Graph();
      try
      {
        // Left-to-right layers put the inputs on the left and the resultants on the right.
        graph.Attr.LayerDirection = LayerDirection.LR;
        // The separations are in the units of the node sizes, so the nodes stay readable when the
        // graph is scaled to fit.
        graph.Attr.LayerSeparation = 40.0;
        graph.Attr.NodeSeparation = 10.0;
        
        int baseId = 0;
        Dictionary<string, Node> createdSignals = new Dictionary<string, Node>();
        // baseId is shared through the recursion, so every operator and input node gets a distinct
        // numeric id.
        Node resultNode = GraphBuilder.BuildGraph(expression.Operation, graph, createdSignals, ref baseId);
        IEnumerable<Node> source = graph.Nodes.Where<Node>((Func<Node, bool>) (n => n.UserData is SignalOpViewModel));
        // All input signal nodes are pinned to one layer. Resultant nodes are added afterwards, so
        // they are not included.
        graph.LayerConstraints.PinNodesToSameLayer(source.ToArray<Node>());
        foreach ( SignalOp resultant in expression.Resultants )
        {
          // Resultant nodes use the signal name as their id, which keeps them apart from the
          // numeric operator ids.
          Node node1 = new Node(resultant.SignalName);
          GraphBuilder.SetDefualtSignalStyle(node1);
          node1.UserData = (object) new SignalOpViewModel(resultant);
          graph.AddNode(node1);
          graph.AddEdge(resultNode.Id, node1.Id);
        }
        GraphBuilder.SetEdgeProperties(graph.Edges);
        foreach ( Edge edge in graph.Edges )
        {
          Edge edge1 = edge;
          // Ports are evaluated lazily, because GeometryNode exists only after layout. Before that
          // they return null and the origin.
          edge1.TargetPort = (Port) new RelativeFloatingPort((Func<ICurve>) (() =>
          {
            if ( edge1 != null && edge1.TargetNode != null && edge1.TargetNode.GeometryNode != null )
              return edge1.TargetNode.GeometryNode.BoundaryCurve;
            return (ICurve) null;
          }), (Func<Point>) (() =>
          {
            // The port sits at the top centre of the node. Example: Right 100 and Width 40 give x
            // = 80.
            if ( edge1 != null && edge1.TargetNode != null && edge1.TargetNode.GeometryNode != null )
              return new Point(edge1.TargetNode.BoundingBox.Right - edge1.TargetNode.Width / 2.0, edge1.TargetNode.BoundingBox.Top);
            return new Point();
          }));
          edge1.SourcePort = (Port) new RelativeFloatingPort((Func<ICurve>) (() =>
          {
            if ( edge1 != null && edge1.SourceNode != null && edge1.SourceNode.GeometryNode != null )
              return edge1.SourceNode.GeometryNode.BoundaryCurve;
            return (ICurve) null;
          }), (Func<Point>) (() =>
          {
            // The source port sits at the bottom centre of the node.
            if ( edge1 != null && edge1.SourceNode != null && edge1.SourceNode.GeometryNode != null )
              return new Point(edge1.SourceNode.BoundingBox.Right - edge1.SourceNode.Width / 2.0, edge1.SourceNode.BoundingBox.Bottom);
            return new Point();
          }));
        }
      }
      catch ( Exception ex )
      {
        // Any build failure is logged, and an empty graph is shown instead.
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

    private static void SetDefualtSignalStyle(Node signalNode)
    {
      signalNode.Attr.Shape = Shape.Circle;
      signalNode.Attr.LineWidth = 0.0;
      signalNode.Attr.LabelMargin = 2;
      signalNode.Attr.YRadius = 0.0;
      signalNode.Attr.XRadius = 0.0;
    }

    private static void SetDefualtOperatorStyle(Node opNode)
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
      Node node = new Node(id.ToString());
      GraphBuilder.SetDefualtOperatorStyle(node);
      node.UserData = (object) userData;
      node.LabelText = userData.HelpText;
      graph.AddNode(node);
      return node;
    }

    private static Node BuildGraph(
      ILogicOperator op,
      Graph graph,
      Dictionary<string, Node> createdSignals,
      ref int baseId)
    {
      // A null operator produces no node.
      if ( op == null )
        return (Node) null;
      List<Node> nodeList = new List<Node>();
      // Children are built first, so their ids are lower than their parent's.
      foreach ( ILogicOperator actuator in op.Actuators )
        nodeList.Add(GraphBuilder.BuildGraph(actuator, graph, createdSignals, ref baseId));
      Node node1 = (Node) null;
      if ( op is And )
        node1 = GraphBuilder.CreateOperatorNode<And>(baseId, graph, (LogicOperatorViewModelBaseGeneric<And>) new AndViewModel((And) op));
      else if ( op is Or )
        node1 = GraphBuilder.CreateOperatorNode<Or>(baseId, graph, (LogicOperatorViewModelBaseGeneric<Or>) new OrViewModel((Or) op));
      else if ( op is Xor )
        node1 = GraphBuilder.CreateOperatorNode<Xor>(baseId, graph, (LogicOperatorViewModelBaseGeneric<Xor>) new XorViewModel((Xor) op));
      else if ( op is Invert )
        node1 = GraphBuilder.CreateOperatorNode<Invert>(baseId, graph, (LogicOperatorViewModelBaseGeneric<Invert>) new InvertViewModel((Invert) op));
      else if ( op is SignalOp )
      {
        string name = ((SignalOp) op).Name;
        // Nodes are shared per signal name, so a signal read twice becomes one node with several
        // outgoing edges.
        if ( !createdSignals.TryGetValue(name, out node1) )
        {
          node1 = new Node(baseId.ToString());
          node1.UserData = (object) new SignalOpViewModel((SignalOp) op);
          node1.LabelText = ((SignalOp) op).Signal?.WriterReaderString;
          GraphBuilder.SetDefualtSignalStyle(node1);
          graph.AddNode(node1);
          createdSignals.Add(name, node1);
        }
      }
      else if ( op is LogicEdge )
        node1 = GraphBuilder.CreateOperatorNode<LogicEdge>(baseId, graph, (LogicOperatorViewModelBaseGeneric<LogicEdge>) new EdgeViewModel((LogicEdge) op));
      else if ( op is Copy )
        node1 = GraphBuilder.CreateOperatorNode<Copy>(baseId, graph, (LogicOperatorViewModelBaseGeneric<Copy>) new CopyViewModel((Copy) op));
      else
        throw new ArgumentException("Unknown operator" + (object) op);
      // Also incremented when a signal node is reused, so ids can skip numbers.
      ++baseId;
      foreach ( Node node3 in nodeList )
        graph.AddEdge(node3.Id, node1.Id);
      return node1;
    }
  }
}
