/*
 * Supplies the code-completion popup for the logic expression editor. Each session lists the
 * operators AND, OR, XOR and NOT, the routines EDGE and COPY, and the names of the visible signals
 * from the collection given at construction. Text-change notifications do one of two things. If a
 * session is open, they select an item whose text matches the typed text. Otherwise they open a
 * new session when a word starts or a trigger character is typed. The last opened session is kept
 * in a field so that later edits can steer it.
 */
namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
  using ActiproSoftware.Text;
  using ActiproSoftware.Text.Lexing;
  using ActiproSoftware.Text.Utility;
  using ActiproSoftware.Windows.Controls.SyntaxEditor;
  using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
  using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  internal class CLCompletionProvider : CompletionProviderBase, IEditorDocumentTextChangeEventSink
  {
    private static CommonImageSourceProvider _keywordImage = new CommonImageSourceProvider(CommonImage.KeywordMethod);
    private static CommonImageSourceProvider _routineImage = new CommonImageSourceProvider(CommonImage.Routine);
    private static CommonImageSourceProvider _recordImage = new CommonImageSourceProvider(CommonImage.Record);
    private static CommonImageSourceProvider _fieldImage = new CommonImageSourceProvider(CommonImage.Field);
    private static CommonImageSourceProvider _snippetImage = new CommonImageSourceProvider(CommonImage.Snippet);
    private List<string> _lastCompletions = new List<string>();
    private static HashSet<string> _rapidRulesHiddenExceptions = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
    private CompletionSession _lastSession;
    private SafeIOConfigurator.DataModels.Signals signals;
    /// <summary>
    /// The signals collection is kept by reference, so each new session reads the current names and
    /// visibility of its items.
    /// </summary>
    public CLCompletionProvider(SafeIOConfigurator.DataModels.Signals signals)
    {
      this.signals = signals;
    }
    /// <summary>
    /// Builds a fresh item list on every call. Matching is left to the session: it ignores case,
    /// hides unmatched items and highlights the matched part of each name.
    /// </summary>
    public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
    {
      CompletionSession session = new CompletionSession();
      session.CanCommitWithoutPopup = canCommitWithoutPopup;
      session.CanFilterUnmatchedItems = true;
      session.CanHighlightMatchedText = true;
      session.IsEnterKeyHandledOnCommit = true;
      session.MatchOptions = CompletionMatchOptions.IsCaseInsensitive;
      session.Context = null;
      session.Items.Add(new CompletionItem("AND", _keywordImage, null));
      session.Items.Add(new CompletionItem("OR", _keywordImage, null));
      session.Items.Add(new CompletionItem("XOR", _keywordImage, null));
      session.Items.Add(new CompletionItem("NOT", _keywordImage, null));
      // Only the two routines carry HTML help popups, built by HelpTextFormatter; the keyword
      // items have no description.
      session.Items.Add(new CompletionItem("EDGE", _routineImage, new HtmlContentProvider(HelpTextFormatter.GetHTMLHelpTextEdge(-1))));
      session.Items.Add(new CompletionItem("COPY", _routineImage, new HtmlContentProvider(HelpTextFormatter.GetHTMLHelpTextCopy(-1))));
      // Signals appear after the fixed items, in collection order, and only those whose IsVisible
      // is set.
      foreach (SafeIOConfigurator.DataModels.Signal signal in this.signals.Items.Where(s => s.IsVisible))
        session.Items.Add(new CompletionItem(signal.Name, _fieldImage, null));
      ICompletionItem onlyItem = null;
      if (session.Items.Count == 0)
        return false;
      if (session.Items.Count == 1)
        onlyItem = session.Items[0];
      // Stored before Open so that NotifyDocumentTextChanged can reach this session while it stays
      // open.
      this._lastSession = session;
      session.Open(view);
      if (onlyItem != null)
        session.Selection = new CompletionSelection(onlyItem, CompletionSelectionState.Selected);
      return true;
    }
    /// <summary>
    /// While a session is open, the first item whose whole text equals TypedText ignoring case is
    /// selected; for example, typing "xor" selects "XOR". With no exact match, the selection is
    /// left to the session. With no open session, a new one that may not commit without a popup is
    /// opened at a typed word start, or after ".", "\\" or "[".
    /// </summary>
    public void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
    {
      if (this._lastSession != null && this._lastSession.IsOpen)
      {
        ICompletionItem completionItem = this._lastSession.Items.FirstOrDefault(item => string.Equals(item.Text, this._lastSession.TypedText, StringComparison.OrdinalIgnoreCase));
        if (completionItem != null)
          this._lastSession.Selection = new CompletionSelection(completionItem, CompletionSelectionState.Selected);
      }
      else if (e.IsTypedWordStart)
        this.RequestSession(editor.ActiveView, false);
      else if (e.TypedText == ".")
        this.RequestSession(editor.ActiveView, false);
      else if (e.TypedText == "\\")
        this.RequestSession(editor.ActiveView, false);
      else if (e.TypedText == "[")
        this.RequestSession(editor.ActiveView, false);
    }
    /// <summary>
    /// Nothing is done before a change; the interface only requires this member.
    /// </summary>
    public void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
    {
    }
  }
}
