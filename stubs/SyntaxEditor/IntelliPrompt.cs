// Stand-in for the IntelliPrompt part of the commercial syntax-editor control library:
// completion, parameter info and quick info sessions and their providers. The sessions hold what
// they are given, but none is ever shown here.
using System;
using System.Collections.Generic;
using System.Net;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    public static class IntelliPromptSessionTypes
    {
        public static readonly object ParameterInfo = "ParameterInfo";
    }

    public interface IContentProvider
    {
        object GetContent();
    }

    public interface IParameterizedContentProvider : IContentProvider
    {
        int? ParameterIndex { get; set; }
    }

    public interface ISignatureItem
    {
        IContentProvider ContentProvider { get; }
    }

    public interface IParameterInfoProvider
    {
    }

    public interface IParameterInfoSession
    {
        bool IsOpen { get; }
        IEditorView View { get; }
        TextSnapshotRange SnapshotRange { get; }
        IList<ISignatureItem> Items { get; }
        void Refresh();
        void Close(bool cancelled);
    }

    public interface ICompletionItem
    {
        string Text { get; }
    }

    [Flags]
    public enum CompletionMatchOptions
    {
        None = 0,
        IsCaseInsensitive = 1,
    }

    public enum CompletionSelectionState
    {
        Selected,
    }

    public enum CommonImage
    {
        KeywordMethod,
        Routine,
        Record,
        Field,
        Snippet,
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>
    /// HTML content; here its content is the HTML text itself.
    /// </summary>
    public class HtmlContentProvider : IContentProvider
    {
        private readonly string html;

        public HtmlContentProvider(string html)
        {
            this.html = html;
        }

        public object GetContent() => html;

        public static string Escape(string text) => WebUtility.HtmlEncode(text);
    }

    public class SignatureItem : ISignatureItem
    {
        public IContentProvider ContentProvider { get; }

        public SignatureItem(IContentProvider contentProvider)
        {
            ContentProvider = contentProvider;
        }
    }

    public abstract class ParameterInfoProviderBase : IParameterInfoProvider
    {
        public abstract bool RequestSession(IEditorView view);
    }

    public class ParameterInfoSession : IParameterInfoSession
    {
        public bool IsOpen { get; private set; }
        public IEditorView View { get; private set; }
        public TextSnapshotRange SnapshotRange { get; private set; }
        public IList<ISignatureItem> Items { get; } = new List<ISignatureItem>();

        /// <summary>
        /// Open is empty in this stub, so IsOpen stays false and View and SnapshotRange keep their
        /// defaults; in the library, opening shows the session in the view and makes it open.
        /// </summary>
        public void Open(IEditorView view, TextRange range)
        {
        }

        public void Refresh()
        {
        }

        public void Close(bool cancelled)
        {
        }
    }

    public class CommonImageSourceProvider
    {
        public CommonImageSourceProvider(CommonImage image)
        {
        }
    }

    public class CompletionItem : ICompletionItem
    {
        public string Text { get; }

        /// <summary>
        /// The image and description providers are ignored in this stub, while the library's item
        /// keeps both for the completion list.
        /// </summary>
        public CompletionItem(string text, CommonImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider)
        {
            Text = text;
        }
    }

    public class CompletionSelection
    {
        public CompletionSelection(ICompletionItem item, CompletionSelectionState state)
        {
        }
    }

    public class CompletionSession
    {
        public bool CanCommitWithoutPopup { get; set; }
        public bool CanFilterUnmatchedItems { get; set; }
        public bool CanHighlightMatchedText { get; set; }
        public bool IsEnterKeyHandledOnCommit { get; set; }
        public CompletionMatchOptions MatchOptions { get; set; }
        public object Context { get; set; }
        public IList<ICompletionItem> Items { get; } = new List<ICompletionItem>();
        public CompletionSelection Selection { get; set; }
        public bool IsOpen { get; private set; }
        public string TypedText { get; private set; }

        /// <summary>
        /// Open is empty here, so IsOpen stays false and TypedText stays null, unlike the library,
        /// where the session opens in the view.
        /// </summary>
        public void Open(IEditorView view)
        {
        }
    }

    public abstract class CompletionProviderBase
    {
        public abstract bool RequestSession(IEditorView view, bool canCommitWithoutPopup);
    }

    public class QuickInfoSession
    {
        public object Context { get; set; }
        public double MaxWidth { get; set; }
        public object Content { get; set; }

        public void Open(IEditorView view, TextRange range)
        {
        }
    }

    public abstract class QuickInfoProviderBase
    {
        /// <summary>
        /// Whether the last context is reused for the next request at the same place. It is the
        /// first private field, which a derived provider may switch off.
        /// </summary>
        private bool isContextCached = true;

        protected QuickInfoProviderBase(string key, params Ordering[] orderings)
        {
        }

        protected abstract IEnumerable<Type> ContextTypes { get; }

        public abstract object GetContext(IEditorView view, int offset);

        protected abstract bool RequestSession(IEditorView view, object context);
    }

    public class SquiggleTagQuickInfoProvider
    {
    }
}
