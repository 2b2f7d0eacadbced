/*
 * Builds small HTML snippets that serve as signature help for two logic functions. Each snippet is
 * an optional gray line with the escaped translated description, followed by a signature line with
 * a blue keyword, and the whole text sits in an outer span whose dark-gray color applies to any
 * uncolored text. GetHTMLHelpText picks the builder by MethodType.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using System;
using VisualSafeMoveCommon.GUI.Translation;

namespace SafeIOConfigurator.GUI.Controls.LogicExpressionEditor
{
    public static class HelpTextFormatter
    {
        public enum MethodType
        {
            Edge,
            Copy
        }

        /// <summary>
        /// Any MethodType value without a case yields an empty string rather than throwing.
        /// </summary>
        public static string GetHTMLHelpText(MethodType type, int parameterIndex = -1)
        {
            switch(type)
            {
                case MethodType.Edge:
                    return GetHTMLHelpTextEdge(parameterIndex);
                case MethodType.Copy:
                    return GetHTMLHelpTextCopy(parameterIndex);
            }
            return string.Empty;
        }

        public static string GetHTMLHelpTextEdge(int parameterIndex = -1)
        {
            String curveDetailsText = TranslatableStrings.Instance.HELPTEXT_EdgeOperator;

            // A null translation drops the description line entirely. Escaping keeps characters in
            // the translated text from being read as markup, and the trailing newline puts the
            // signature on its own line.
            string summary = curveDetailsText != null
                ? string.Format("<span style=\"color: gray;\">{0}</span>\n", HtmlContentProvider.Escape(curveDetailsText))
                : "";

            var lastParamDescription = "";

            // The index of the parameter being typed is shown in bold. For example, 0 gives
            // "<b>Trigger</b>, Reset", and any index other than 0 or 1 (including the default -1)
            // bolds nothing.
            if (parameterIndex == 0)
            {
                lastParamDescription = "<b>Trigger</b>, Reset";
            }
            else if (parameterIndex == 1)
            {
                lastParamDescription = "Trigger, <b>Reset</b>";
            }
            else
            {
                lastParamDescription = "Trigger, Reset";
            }
            var line1 = summary + string.Format("<span style=\"color: blue;\">{0}</span> {1} {2}({3})",
                "FUNC",
                "Signal", "Edge",
                lastParamDescription);
            

            return $"<span style=\"color: {"#202020"};\">{line1}</span>";
        }

        public static string GetHTMLHelpTextCopy(int parameterIndex = -1)
        {
            String curveDetailsText = TranslatableStrings.Instance.HELPTEXT_CopyOperator;

            string summary = curveDetailsText != null
                ? string.Format("<span style=\"color: gray;\">{0}</span>\n", HtmlContentProvider.Escape(curveDetailsText))
                : "";
            // The parameter list is fixed, so no parameter is ever bolded here.
            var lastParamDescription = "Source, Destination1";

            var line1 = summary + string.Format("<span style=\"color: blue;\">{0}</span> {1}({2})",
                "PROC",
                "Copy",
                lastParamDescription);

            return $"<span style=\"color: {"#202020"};\">{line1}</span>";
        }

    }
}
