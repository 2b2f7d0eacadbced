/*
 * Shows a hover popup over identifiers in the logic expression editor. GetContext turns the
 * hovered offset into a SafeMoveActivationCodeContext, which reads the token there with a snapshot
 * reader. That context is cached per snapshot offset in static fields shared by every instance.
 * RequestSession then opens a quick info session over the token's range, unless a parameter info
 * session is already open in the same view or no token was captured.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
  /// <summary>
  /// Hover popup for Identifier tokens; other tokens get no popup.
  /// </summary>
  internal class CLCreateSignalQuickInfoProvider : QuickInfoProviderBase
  {
    /// <summary>
    /// The only context type this provider reports through ContextTypes.
    /// </summary>
    private static IEnumerable<Type> ctxTypes = new Type[1]
    {
      typeof (SafeMoveActivationCodeContext)
    };

    /// <summary>
    /// Registers under the key "IOConfigQuickInfo", ordered before the collapsed-region and
    /// squiggle quick info providers.
    /// </summary>
    public CLCreateSignalQuickInfoProvider()
      : base("IOConfigQuickInfo", new Ordering("CollapsedRegion", OrderPlacement.Before), new Ordering("SquiggleTag", OrderPlacement.Before))
    {
    }

    protected override IEnumerable<Type> ContextTypes => ctxTypes;

    /// <summary>
    /// First sets to false, through reflection, the first non-public instance field that GetFields
    /// returns for QuickInfoProviderBase, and then builds or reuses the context for the offset.
    /// </summary>
    public override object GetContext(IEditorView view, int offset)
    {
      //HACK Accessing private field
      typeof (QuickInfoProviderBase).GetFields(
                                      BindingFlags.Instance | BindingFlags.NonPublic |
                                      BindingFlags.GetField)
                                    [0].SetValue(
                                      this, false);
      return SafeMoveActivationCodeContext.Create(
        new TextSnapshotOffset(view.CurrentSnapshot, offset));
    }

    protected override bool RequestSession(IEditorView view, object context)
    {
      // Quick info is suppressed while a parameter info popup is open in this same view.
      if (view.SyntaxEditor.IntelliPrompt.Sessions[
            IntelliPromptSessionTypes.ParameterInfo] is IParameterInfoSession session && session.IsOpen && session.View == view)
        return false;
      // A null context from Create, for example for an empty document or after a read error, also
      // ends here with false.
      if (!(context is SafeMoveActivationCodeContext myContext))
        return false;
      var quickInfoSession = new QuickInfoSession();
      quickInfoSession.Context = context;
      quickInfoSession.MaxWidth = 800.0;
      // Content is set only for an Identifier token; otherwise it stays null and no session opens.
      if (myContext.Token != null && myContext.Token.Id == CLTokenId.Identifier)
        quickInfoSession.Content = CreateControl();
     
      if (quickInfoSession.Content != null)
      {
        // Anchored to the identifier's text range rather than to the single hovered offset.
        quickInfoSession.Open(view, myContext.TextRange);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Builds a new button with fixed text on each call.
    /// </summary>
    private Control CreateControl()
    {
      return new Button(){Content = "Hej svejs"};
    }
  }
  /// <summary>
  /// Hover context: the token under the caret and its range, filled only for an Identifier token.
  /// </summary>
  public class SafeMoveActivationCodeContext
  {
    /// <summary>
    /// A repeated request for an equal snapshot offset returns this stored context without reading
    /// tokens again.
    /// </summary>
    private static SafeMoveActivationCodeContext _cachedCodeContext;
    private static TextSnapshotOffset _cachedCodeContextOffset;

    public IToken Token { get; private set; }

    public string TokenText { get; private set; }

    public TextRange TextRange { get; private set; }

    /// <summary>
    /// Returns null in three cases: the snapshot is empty, the document is not an ICodeDocument, or
    /// reading throws, in which case the exception is logged. Null results are never cached. Any
    /// other result is a context whose Token is set only when the token at the offset is an
    /// Identifier.
    /// </summary>
    internal static object Create(TextSnapshotOffset snapshotOffset)
    {
      if (SafeMoveActivationCodeContext._cachedCodeContext != null && SafeMoveActivationCodeContext._cachedCodeContextOffset == snapshotOffset)
        return SafeMoveActivationCodeContext._cachedCodeContext;
      try
      {
        if (snapshotOffset.Snapshot.Length == 0)
          return null;

        if (!(snapshotOffset.Snapshot.Document is ICodeDocument))
          return null;
        ITextSnapshotReader textSnapshotReader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);

        // The reader loads tokens in buffers of 50 characters at first and 100 afterwards.
        textSnapshotReader.Options.InitialTokenLoadBufferLength = 50;
        textSnapshotReader.Options.DefaultTokenLoadBufferLength = 100;
        // For a LineTerminator token the reader peeks at the previous token; the reader's
        // position is left where it was.
        if (textSnapshotReader.Token.Id == CLTokenId.LineTerminator)
          textSnapshotReader.PeekTokenReverse();
        var myContext = new SafeMoveActivationCodeContext();
        textSnapshotReader.PrevCharacterIsWhitespace();
        textSnapshotReader.BufferReader.Push();
        
        // For an identifier, the reader moves to the token's start before the token, its text and
        // its range are copied. For any other token, Token and TokenText stay null and TextRange
        // keeps its default.
        if (textSnapshotReader.Token.Id == CLTokenId.Identifier)
        {
          textSnapshotReader.GoToCurrentTokenStart();
          myContext.Token = textSnapshotReader.Token;
          myContext.TokenText = textSnapshotReader.TokenText;
          myContext.TextRange = textSnapshotReader.Token.TextRange;
        }
        
        
        // An empty context is cached too, so hovering again at the same offset returns it
        // directly.
        SafeMoveActivationCodeContext._cachedCodeContext = myContext;
        SafeMoveActivationCodeContext._cachedCodeContextOffset = snapshotOffset;
        return myContext;
      }
      catch (System.Exception ex)
      {
        ApplicationLogger.LogExceptionOnce("CLCodeContext: " + ex.Message, ex, false);
        return null;
      }
    }
  }
}
