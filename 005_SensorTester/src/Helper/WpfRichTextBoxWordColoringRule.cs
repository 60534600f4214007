/*
 * Describes one NLog word-coloring rule for a WPF rich text box: the text to match, plus the font
 * color, background color, style and weight to apply to it. CompiledRegex builds the match pattern
 * once, from either the raw Regex or the escaped Text, and then caches it.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using NLog.Config;
using System.Windows;

namespace SensorTester.Helper;

[NLogConfigurationItem]
public class WpfRichTextBoxWordColoringRule
{
    private Regex compiledRegex;

    public WpfRichTextBoxWordColoringRule()
    {
        // Sets only the two color strings; Style and Weight keep their default struct values.
        FontColor = "Empty";
        BackgroundColor = "Empty";
    }

    public WpfRichTextBoxWordColoringRule(string text, 
        string fontColor, string backgroundColor)
    {
        Text = text;
        FontColor = fontColor;
        BackgroundColor = backgroundColor;
        Style = FontStyles.Normal;
        Weight = FontWeights.Normal;
    }

    public WpfRichTextBoxWordColoringRule(string text, 
        string textColor, 
        string backgroundColor, 
        FontStyle fontStyle, 
        FontWeight fontWeight)
    {
        Text = text;
        FontColor = textColor;
        BackgroundColor = backgroundColor;
        Style = fontStyle;
        Weight = fontWeight;
    }

    public string Regex { get; set; }

    public string Text { get; set; }

    [DefaultValue(false)]
    public bool WholeWords { get; set; }

    [DefaultValue(false)]
    public bool IgnoreCase { get; set; }

    public FontStyle Style { get; set; }

    public FontWeight Weight { get; set; }

    public Regex? CompiledRegex {
        get {
            // Built on first read and cached, so later changes to Regex, Text, WholeWords or
            // IgnoreCase have no effect.
            if (compiledRegex == null)
            {
                string? textToCompile = Regex;

                // Regex takes priority over Text. Example: Text "a.b" with WholeWords gives
                // \ba\.b\b. If both are null, the Regex constructor receives null and throws
                // ArgumentNullException.
                if (textToCompile == null && Text != null)
                {
                    textToCompile = System.Text.RegularExpressions.Regex.Escape(Text);

                    if (WholeWords)
                    {
                        textToCompile = "\\b" + textToCompile + "\\b";
                    }
                }

                RegexOptions options = RegexOptions.Compiled;

                if (IgnoreCase)
                {
                    options |= RegexOptions.IgnoreCase;
                }

                compiledRegex = new Regex(textToCompile, options);
            }

            return compiledRegex;
        }
    }

    [DefaultValue("Empty")]
    public string FontColor { get; set; }

    [DefaultValue("Empty")]
    public string BackgroundColor { get; set; }
}
