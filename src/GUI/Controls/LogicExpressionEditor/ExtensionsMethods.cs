/*
 * Adds a reader extension telling whether the character before the reader's position is
 * whitespace; it returns false at snapshot start.
 */
using ActiproSoftware.Text;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
  public static class ExtensionsMethods
  {
    public static bool PrevCharacterIsWhitespace(this ActiproSoftware.Text.ITextSnapshotReader reader)
    {
      if (reader.IsAtSnapshotStart)
        return false;
      return char.IsWhiteSpace(reader.PeekCharacterReverse());
    }
  }
}
