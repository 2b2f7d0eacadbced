// Stand-in for the commercial syntax-editor control: a WPF control whose document holds its
// language and text. It does not edit, lex, parse or draw: ParseDataChanged is never raised here,
// and the editor has no view.
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Utility;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/syntaxeditor", "ActiproSoftware.Windows.Controls.SyntaxEditor")]

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    public class SyntaxEditor : Control
    {
        public EditorDocument Document { get; } = new EditorDocument();

        public string Text => Document.Text;

        public IEditorView ActiveView => null;

        public IntelliPromptManager IntelliPrompt { get; } = new IntelliPromptManager();
    }

    public class EditorDocument : ICodeDocument
    {
        public SyntaxLanguage Language { get; set; }

        public string Text { get; private set; } = string.Empty;

        public PropertyDictionary Properties { get; } = new PropertyDictionary();

        public event EventHandler<ParseDataPropertyChangedEventArgs> ParseDataChanged = (o, a) => { };

        public void SetText(string text)
        {
            Text = text ?? string.Empty;
        }
    }

    public interface IEditorView
    {
        SyntaxEditor SyntaxEditor { get; }
        ITextSnapshot CurrentSnapshot { get; }
        ITextSnapshotReader GetReader();
    }

    /// <summary>
    /// The open IntelliPrompt sessions of an editor, by session type; none is ever open here.
    /// </summary>
    public class IntelliPromptManager
    {
        public IntelliPromptSessionCollection Sessions { get; } = new IntelliPromptSessionCollection();
    }

    public class IntelliPromptSessionCollection
    {
        public object this[object sessionType] => null;
    }

    public class EditorSnapshotChangedEventArgs : EventArgs
    {
        public string TypedText { get; }
        public bool IsTypedWordStart { get; }
    }

    public class EditorSnapshotChangingEventArgs : EventArgs
    {
    }

    public class EditorViewSelectionEventArgs : EventArgs
    {
    }

    public interface IEditorDocumentTextChangeEventSink
    {
        void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e);
        void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e);
    }

    public interface IEditorViewSelectionChangeEventSink
    {
        void NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e);
    }
}
