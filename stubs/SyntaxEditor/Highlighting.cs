// Stand-in for the highlighting part of the commercial syntax-editor control library: the styles
// of classification types and their registry. It keeps the styles; nothing is drawn with them here.
using System.Collections.Generic;
using System.Windows.Media;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
    }

    public class AmbientHighlightingStyleRegistry
    {
        private readonly Dictionary<IClassificationType, IHighlightingStyle> styles = new Dictionary<IClassificationType, IHighlightingStyle>();

        public static AmbientHighlightingStyleRegistry Instance { get; } = new AmbientHighlightingStyleRegistry();

        public void Register(IClassificationType classificationType, IHighlightingStyle style, bool overwriteExisting)
        {
            if (overwriteExisting || !styles.ContainsKey(classificationType))
            {
                styles[classificationType] = style;
            }
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
        public HighlightingStyle(Brush foreground, Brush background, bool? bold, bool? italic)
        {
        }
    }
}
